/*
 * Holds one preview row for a bulk price update, with every value already formatted as display
 * text: current, increase and new buying and sales prices, plus their difference.
 */
namespace MelsaFen.Component.GeneralPages
{
    /// <summary>Toplu fiyat güncelleme / önizleme satırı.</summary>
    public sealed class BulkPriceRowVm
    {
        public string Barcode { get; set; }
        public string Name { get; set; }
        public string CurrentBuyingText { get; set; }
        public string BuyingIncreaseDisplay { get; set; }
        public string NewBuyingText { get; set; }
        public string CurrentSalesText { get; set; }
        public string SalesIncreaseDisplay { get; set; }
        public string NewSalesText { get; set; }
        public string DifferenceText { get; set; }
    }
}
