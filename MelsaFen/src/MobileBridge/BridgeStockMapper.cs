/*
 * Converts stock rows into anonymous objects for the bridge's stock list, replacing each category,
 * subcategory, brand and unit id with its name. Map reads the four id-to-name tables once, in a
 * short-lived database context, and then projects each non-null row. Null strings become "", and a
 * JPEG thumbnail data URI looked up by barcode is added only when asked for.
 */
using System.Collections.Generic;
using System.Linq;
using MelsaFen.Data.utils;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.MobileBridge
{
    /// <summary>
    /// /stok listesinin satır biçimi: ek kasanın (RemoteApiDataService.MapProduct) ve telefonun okuduğu alanlar;
    /// satırların bağlamı kapalı geldiğinden kategori/marka/birim adları burada açık bir bağlamda okunur. İstenirse
    /// ürün fotoğrafının JPEG miniatürü (ProductImageThumbHelper) "thumbnail" alanında veri URI'si olarak eklenir.
    /// </summary>
    internal static class BridgeStockMapper
    {
        /// <summary>
        /// A null rows list gives an empty list rather than an exception; with includeThumbnail
        /// false, every thumbnail field is null.
        /// </summary>
        public static List<object> Map(List<BARCODEDIMENSION> rows, bool includeThumbnail)
        {
            Dictionary<int, string> cat, sub, brand, unit;
            // The names are copied into in-memory dictionaries before the projection, because the
            // context is disposed when this block ends. The Select below therefore never queries
            // the database per row.
            using (var db = new StockDatabaseEntities())
            {
                // Each lookup table is read whole, so the cost depends on the table sizes and not
                // on how many rows are mapped. ToDictionary would throw if two rows shared an id.
                cat = db.CATDIMENSION.ToDictionary(x => x.CATID, x => x.NAME);
                sub = db.SUBCATDIMENSION.ToDictionary(x => x.SUBCATID, x => x.NAME);
                brand = db.BRANDDIMENSION.ToDictionary(x => x.BRANDID, x => x.NAME);
                unit = db.UNITDIMENSION.ToDictionary(x => x.UNITID, x => x.NAME);
            }
            // Satırı eksik olan ad "" olur.
            string Name(Dictionary<int, string> names, int id) => names.TryGetValue(id, out var n) ? n ?? "" : "";
            // ToList runs the projection right away, so thumbnails are built here. Example: a row
            // with CATID 7 that has no CATDIMENSION entry keeps catId 7 and gets categoryName "".
            return (rows ?? new List<BARCODEDIMENSION>()).Where(p => p != null).Select(p => (object)new
            {
                barcode = p.BARCODE ?? "",
                productCode = p.PRODUCTCODE ?? "",
                name = p.NAME ?? "",
                catId = p.CATID,
                categoryName = Name(cat, p.CATID),
                subCatId = p.SUBCATID,
                subCategoryName = Name(sub, p.SUBCATID),
                brandId = p.BRANDID,
                brandName = Name(brand, p.BRANDID),
                unitId = p.UNITID,
                unitName = Name(unit, p.UNITID),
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
