namespace MelsaFen.utils
{
    /// <summary>Satış raporu toplamları (genel, cari ve paket servis blokları).</summary>
    public class SalesReportTotalsVm
    {
        public double TotalCash { get; set; }
        public double TotalCredit { get; set; }
        public double TotalFood { get; set; }
        public double TotalPrice { get; set; }
        public double TotalProfit { get; set; }
        public double TotalQuantity { get; set; }
        /// <summary>
        /// The three counts are whole numbers, while every amount and quantity is a double, so sums
        /// of prices can carry binary rounding; 0.1 + 0.2, for example, is not exactly 0.3.
        /// </summary>
        public int TransactionCount { get; set; }

        public double TotalCariQuantity { get; set; }
        public int CariReceiptCount { get; set; }
        public double TotalCariCash { get; set; }
        public double TotalCariKK { get; set; }
        public double TotalCariPrice { get; set; }
        public double TotalCariProfit { get; set; }

        public double TotalPaketServisQuantity { get; set; }
        public int PaketReceiptCount { get; set; }
        public double TotalPaketServisPrice { get; set; }
        public double TotalPaketServisProfit { get; set; }
        public double TotalPaketCash { get; set; }
        public double TotalPaketCredit { get; set; }
    }
}
