using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelsaFen.utils.Restaurant
{
    /// <summary>Malzeme — paket fiyatından alınır, reçetede tüketilir.</summary>
    public class RecipeIngredient
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        /// <summary>Birim: g, kg, ml, l, adet, dilim, porsiyon</summary>
        public string Unit { get; set; } = "g";
        /// <summary>Bir paketin ağırlığı (ör: 1000 g = 1 kg)</summary>
        public double PackQty { get; set; } = 1;
        /// <summary>Paketin alış fiyatı</summary>
        public double PackPrice { get; set; }
        /// <summary>Mevcut stok (aynı birimde)</summary>
        public double StockQty { get; set; }
        /// <summary>Kritik eşik — stok bunun altına inerse uyarı</summary>
        public double CriticalQty { get; set; }
        public bool Active { get; set; } = true;
        /// <summary>
        /// Derived values are not saved to JSON; a zero or negative pack size gives zero unit cost
        /// instead of dividing by zero.
        /// </summary>
        [JsonIgnore] public double UnitCost => PackQty > 0 ? PackPrice / PackQty : 0;
        /// <summary>
        /// A threshold of 0 or less turns warnings off; reaching the threshold exactly already
        /// counts as critical, e.g. stock 200 with threshold 200.
        /// </summary>
        [JsonIgnore] public bool IsCritical => CriticalQty > 0 && StockQty <= CriticalQty;
    }

    /// <summary>Bir reçetede malzemenin tüketilen miktarı.</summary>
    public class RecipeLine
    {
        public int IngredientId { get; set; }
        /// <summary>
        /// Quantity of the ingredient used for one unit sold, in the ingredient's unit; zero or
        /// negative lines are skipped when stock is deducted.
        /// </summary>
        public double Qty { get; set; }
    }

    /// <summary>Ürün-malzeme reçetesi.</summary>
    public class ProductRecipe
    {
        public string Barcode { get; set; } = "";
        public List<RecipeLine> Lines { get; set; } = new List<RecipeLine>();
        public double TargetFoodCostPercent { get; set; } = 30;
    }
}
