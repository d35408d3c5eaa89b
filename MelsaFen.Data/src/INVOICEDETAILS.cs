/*
 * Entity for one invoice line, holding the barcode, quantity, buying price, unit id, discount and
 * KDV, with a navigation property back to its INVOICES row.
 */
namespace MelsaFen.Data.utils
{
    using System;
    
    public partial class INVOICEDETAILS
    {
        public int ID { get; set; }
        public int INVOICEID { get; set; }
        public string BARCODE { get; set; }
        public double QUANTITY { get; set; }
        public double BUYINGPRICE { get; set; }
        public int UNITID { get; set; }
        public System.DateTime CREATEDDATE { get; set; }
        public double DISCOUNT { get; set; }
        public double KDV { get; set; }
    
        public virtual INVOICES INVOICES { get; set; }
    }
}
