/*
 * Turns a SalesReportRowVm into a flat grid row of preformatted strings, copying the identifiers,
 * the branch name and the negative-amount flag unchanged.
 */
using MelsaFen.utils;

namespace MelsaFen.Component.ReportPages
{
    /// <summary>Satış raporu DataGrid'i için satır görünüm modeli.</summary>
    public sealed class SalesReportGridRow
    {
        public long TransactionId { get; set; }

        /// <summary>Fiş numarası; dolu değilse transaction kimliği.</summary>
        public string FisNoDisplay { get; set; }
        public string Barcode { get; set; }
        public string Name { get; set; }
        public string QuantityDisplay { get; set; }
        public string TimestampDisplay { get; set; }
        public string BuyingPriceDisplay { get; set; }
        public string SalesPriceDisplay { get; set; }
        public string AmountDisplay { get; set; }
        public string ProfitDisplay { get; set; }
        public bool IsNegativeAmount { get; set; }
        public string BranchName { get; set; }

        public static SalesReportGridRow From(SalesReportRowVm r)
        {
            // A blank or whitespace-only receipt number falls back to the transaction id, so this
            // column always has text.
            string fis = r.FisNoDisplay;
            if (string.IsNullOrWhiteSpace(fis))
            {
                fis = r.TransactionId.ToString();
            }

            // Quantities and prices get two fixed decimals and the timestamp a day-first format
            // with seconds; no culture is passed, so the current culture decides the separators.
            return new SalesReportGridRow
            {
                TransactionId = r.TransactionId,
                FisNoDisplay = fis,
                Barcode = r.Barcode,
                Name = r.Name,
                QuantityDisplay = r.Quantity.ToString("0.00"),
                TimestampDisplay = r.Timestamp.ToString("dd.MM.yyyy HH:mm:ss"),
                BuyingPriceDisplay = r.BuyingPrice.ToString("0.00"),
                SalesPriceDisplay = r.DisplaySalesPrice.ToString("0.00"),
                AmountDisplay = r.Price.ToString("0.00"),
                ProfitDisplay = r.Profit.ToString("0.00"),
                IsNegativeAmount = r.IsNegativeAmount,
                BranchName = r.BranchName
            };
        }
    }
}
