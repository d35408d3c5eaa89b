/*
 * Holds one receipt detail row with every column, including quantity, date and price, kept as
 * strings, so any formatting happens before the values are assigned.
 */
using System.Windows;
using MelsaFen.Business;
using MelsaFen.utils;

namespace MelsaFen.Component.SaleOnCreditPages
{
    public sealed class ReceiptDetailRowVm
    {
        public string SlipNo { get; set; }
        public string Barcode { get; set; }
        public string Name { get; set; }
        public string Quantity { get; set; }
        public string SaleDate { get; set; }
        public string SalePrice { get; set; }
    }
}
