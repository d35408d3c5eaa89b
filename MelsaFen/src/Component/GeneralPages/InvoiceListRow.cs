namespace MelsaFen.Component.GeneralPages
{
    /// <summary>WpfInvoiceWindow liste satırı.</summary>
    public class InvoiceListRow
    {
        public int Id { get; set; }
        public string InvoiceNo { get; set; }
        public string OwnerName { get; set; }
        public string TimestampText { get; set; }
        /// <summary>
        /// Double so it can be summed directly into the footer quantity.
        /// </summary>
        public double Quantity { get; set; }
        /// <summary>
        /// Preformatted with sign applied; type 1 values are negative.
        /// </summary>
        public string AmountText { get; set; }
        /// <summary>
        /// 1 marks the invoices whose amounts are negated in the list and total.
        /// </summary>
        public int InvoiceType { get; set; }
        /// <summary>Genel faturalar: hangi şubeye ait olduğu (Şube Seç modu dışı boş).</summary>
        public string BranchName { get; set; }
    }
}
