using MelsaFen.Component.UpdateDatabasePage;
using MelsaFen.utils;

namespace MelsaFen.Component.ProductUpdate
{
    /// <summary>
    /// Fiyat artışı bildiriminde (PriceHikes) "Evet" ile açılan ekran: fiyat sunucusunun listesinden
    /// seçilen kategorilerdeki ürünlerin yükselen satış fiyatlarını alır (UpdatePricePage akışı).
    /// </summary>
    public class ProductPriceHikes : UpdatePricePage
    {
        public ProductPriceHikes()
        {
            Text = TranslateHelper.checkAndTranslate("Fiyat Artışları");
        }
    }
}
