/*
 * Entity for an account's contact, address, tax and limit details, which holds in-memory
 * collections of its history entries and invoices.
 */
namespace MelsaFen.Data.utils
{
    using System;
    using System.Collections.Generic;
    
    public partial class ACCOUNTS
    {
        /// <summary>
        /// Both collections start as empty sets, so history rows or invoices can be added to a new
        /// account without a null check.
        /// </summary>
        public ACCOUNTS()
        {
            this.ACCOUNTHISTORY = new HashSet<ACCOUNTHISTORY>();
            this.INVOICES = new HashSet<INVOICES>();
        }
    
        public int ID { get; set; }
        public int TYPE { get; set; }
        public string NAME { get; set; }
        public string CONTACT { get; set; }
        public string PHONE { get; set; }
        public string PHONE2 { get; set; }
        public string ADDRESS { get; set; }
        public string CITY { get; set; }
        public string DISTRICT { get; set; }
        public string VDAIRE { get; set; }
        public string VKN { get; set; }
        public string MAIL { get; set; }
        /// <summary>
        /// Null means no limit is stored; in C#, comparing a null LIMIT with &lt; or &gt; yields
        /// false, so a check like balance &gt; LIMIT never trips when it is null.
        /// </summary>
        public Nullable<double> LIMIT { get; set; }
        public int STATUS { get; set; }
        public System.DateTime UPDATEDDATE { get; set; }
    
        public virtual ICollection<ACCOUNTHISTORY> ACCOUNTHISTORY { get; set; }
        public virtual ICollection<INVOICES> INVOICES { get; set; }
    }
}
