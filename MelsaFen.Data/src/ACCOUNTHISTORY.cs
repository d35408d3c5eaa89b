/*
 * Entity for one entry in an account's history: an amount, an integer type, a note, a payment
 * status and optional transaction and invoice links, with navigation to the owning account and the
 * user.
 */
namespace MelsaFen.Data.utils
{
    using System;
    
    public partial class ACCOUNTHISTORY
    {
        public int ID { get; set; }
        public int ACCOUNTID { get; set; }
        public System.DateTime TIMESTAMP { get; set; }
        public int TYPE { get; set; }
        public double PRICE { get; set; }
        public string NOTE { get; set; }
        /// <summary>
        /// Both links are nullable, so an entry can have no transaction or invoice; reading Value
        /// when HasValue is false throws.
        /// </summary>
        public Nullable<long> TRANSACTIONID { get; set; }
        public Nullable<int> INVOICEID { get; set; }
        public bool DELETED { get; set; }
        public int USERID { get; set; }
        public int PAYMENTSTATUS { get; set; }
    
        public virtual ACCOUNTS ACCOUNTS { get; set; }
        public virtual USER USER { get; set; }
    }
}
