/*
 * Entity with the same fields as SALESFACT: transaction, barcode, timestamp, quantity, prices, KDV
 * and user. It is kept in its own set and links to the user and the product.
 */
namespace MelsaFen.Data.utils
{
    using System;
    
    public partial class DELETEDSALESFACT
    {
        public long TRANSACTIONID { get; set; }
        public string BARCODE { get; set; }
        public System.DateTime TIMESTAMP { get; set; }
        public double QUANTITY { get; set; }
        public double SALESPRICE { get; set; }
        public double BUYINGPRICE { get; set; }
        public double KDV { get; set; }
        public int USERID { get; set; }
    
        public virtual USER USER { get; set; }
        public virtual BARCODEDIMENSION BARCODEDIMENSION { get; set; }
    }
}
