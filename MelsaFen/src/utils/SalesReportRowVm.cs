using System;

namespace MelsaFen.utils
{
    /// <summary>Satış raporu satırı (hesaplanmış değerler; grid ve dışa aktarma girdisi).</summary>
    public class SalesReportRowVm
    {
        public long TransactionId { get; set; }
        /// <summary>
        /// The token-sale receipt number when one was found, otherwise the transaction id as text.
        /// </summary>
        public string FisNoDisplay { get; set; }
        public string Barcode { get; set; }
        public string Name { get; set; }
        public double Quantity { get; set; }
        public DateTime Timestamp { get; set; }
        public double BuyingPrice { get; set; }
        /// <summary>
        /// Unit price after discount rows are made negative and "Tahsilat" rows positive.
        /// </summary>
        public double DisplaySalesPrice { get; set; }
        public double Price { get; set; }
        public double Profit { get; set; }
        public bool IsNegativeAmount { get; set; }
        public string BranchName { get; set; }
    }
}
