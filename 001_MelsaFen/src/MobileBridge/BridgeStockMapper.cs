using System.Collections.Generic;
using System.Linq;
using MelsaFen.Data.utils;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.MobileBridge
{
    /// <summary>
    /// /stok listesinin satır biçimi: ek kasanın (RemoteApiDataService.MapProduct) ve telefonun okuduğu alanlar;
    /// kategori/marka/birim adları sorguda Include edilmiş olmalıdır. İstenirse ürün fotoğrafının JPEG
    /// miniatürü (ProductImageThumbHelper) "thumbnail" alanında veri URI'si olarak eklenir.
    /// </summary>
    internal static class BridgeStockMapper
    {
        public static List<object> Map(List<BARCODEDIMENSION> rows, bool includeThumbnail)
        {
            return (rows ?? new List<BARCODEDIMENSION>()).Where(p => p != null).Select(p => (object)new
            {
                barcode = p.BARCODE ?? "",
                productCode = p.PRODUCTCODE ?? "",
                name = p.NAME ?? "",
                catId = p.CATID,
                categoryName = p.CATDIMENSION != null ? p.CATDIMENSION.NAME ?? "" : "",
                subCatId = p.SUBCATID,
                subCategoryName = p.SUBCATDIMENSION != null ? p.SUBCATDIMENSION.NAME ?? "" : "",
                brandId = p.BRANDID,
                brandName = p.BRANDDIMENSION != null ? p.BRANDDIMENSION.NAME ?? "" : "",
                unitId = p.UNITID,
                unitName = p.UNITDIMENSION != null ? p.UNITDIMENSION.NAME ?? "" : "",
                quantity = p.QUANTITY,
                salesPrice = p.SALESPRICE,
                buyingPrice = p.BUYINGPRICE,
                kdv = p.KDV,
                criticalStock = p.CRITICALSTOCK,
                quickSales = p.QUICKSALES,
                salesPrice2 = p.SALESPRICE2,
                salesPrice3 = p.SALESPRICE3,
                salesPrice4 = p.SALESPRICE4,
                salesPrice5 = p.SALESPRICE5,
                thumbnail = includeThumbnail ? ProductImageThumbHelper.GetJpegDataUri(p.BARCODE) : null
            }).ToList();
        }
    }
}
