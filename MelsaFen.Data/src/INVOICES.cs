/*
 * Invoice header entity with numbers, account id, type, waybill data, KDV, discount and dates. It
 * links to its account and holds a collection of its detail lines.
 */
namespace MelsaFen.Data.utils
{
    using System;
    using System.Collections.Generic;
    
    public partial class INVOICES
    {
        /// <summary>
        /// Starts the detail lines as an empty set, so lines can be added before saving.
        /// </summary>
        public INVOICES()
        {
            this.INVOICEDETAILS = new HashSet<INVOICEDETAILS>();
        }
    
        public int ID { get; set; }
        public string INVOICENO { get; set; }
        public string SERIALNO { get; set; }
        public int ACCOUNTID { get; set; }
        /// <summary>
        /// A byte, so type codes range from 0 to 255.
        /// </summary>
        public byte INVOICETYPE { get; set; }
        public string WAYBILLNO { get; set; }
        public Nullable<System.DateTime> WAYBILLDATE { get; set; }
        public double KDV { get; set; }
        public System.DateTime TIMESTAMP { get; set; }
        public System.DateTime CREATEDDATE { get; set; }
        public double DISCOUNT { get; set; }
        public string ETTN { get; set; }
        public string TAPDK { get; set; }
    
        public virtual ACCOUNTS ACCOUNTS { get; set; }
        public virtual ICollection<INVOICEDETAILS> INVOICEDETAILS { get; set; }
    }
}
