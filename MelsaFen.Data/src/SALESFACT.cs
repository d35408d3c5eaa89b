/*
 * Entity for one sold line with transaction id, barcode, timestamp, quantity, sale and buying
 * prices, KDV and user. It links to both the user and the product row.
 */
namespace MelsaFen.Data.utils
{
    using System;
    
    public partial class SALESFACT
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
