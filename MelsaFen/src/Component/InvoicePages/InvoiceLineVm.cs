/*
 * Holds one invoice row as a display model. It has an integer line number, and every other value,
 * quantities and prices included, is already stored as text. The class has no logic of its own.
 */
using MelsaFen.Business;
using MelsaFen.Component.GeneralPages;
using MelsaFen.Data.utils;
using MelsaFen.utils;

namespace MelsaFen.Component.InvoicePages
{
    public class InvoiceLineVm
    {
        public int LineNo { get; set; }
        public string Barcode { get; set; }
        public string ProductName { get; set; }
        public string Quantity { get; set; }
        public string UnitName { get; set; }
        public string DiscountCell { get; set; }
        public string KdvCell { get; set; }
        public string AddedTime { get; set; }
        public string BuyingPrice { get; set; }
        public string SalesPrice { get; set; }
        public string LineTotal { get; set; }
    }
}
