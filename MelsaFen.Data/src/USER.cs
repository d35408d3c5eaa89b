/*
 * User entity with id, username, password, a string status and a deleted flag. It gathers the
 * account history entries, barcode text and value changes, and sales and deleted-sales rows
 * recorded under that user.
 */
namespace MelsaFen.Data.utils
{
    using System.Collections.Generic;
    
    public partial class USER
    {
        /// <summary>
        /// Starts all five collections as empty sets, so a new user never exposes a null navigation
        /// collection.
        /// </summary>
        public USER()
        {
            this.ACCOUNTHISTORY = new HashSet<ACCOUNTHISTORY>();
            this.BARCODETEXTHISTORY = new HashSet<BARCODETEXTHISTORY>();
            this.BARCODEVALUEHISTORY = new HashSet<BARCODEVALUEHISTORY>();
            this.SALESFACT = new HashSet<SALESFACT>();
            this.DELETEDSALESFACT = new HashSet<DELETEDSALESFACT>();
        }
    
        public int ID { get; set; }
        public string USERNAME { get; set; }
        public string PASSWORD { get; set; }
        /// <summary>
        /// STATUS is a string, not a number or enum, so any text can be stored.
        /// </summary>
        public string STATUS { get; set; }
        public bool DELETED { get; set; }
    
        public virtual ICollection<ACCOUNTHISTORY> ACCOUNTHISTORY { get; set; }
        public virtual ICollection<BARCODETEXTHISTORY> BARCODETEXTHISTORY { get; set; }
        public virtual ICollection<BARCODEVALUEHISTORY> BARCODEVALUEHISTORY { get; set; }
        public virtual ICollection<SALESFACT> SALESFACT { get; set; }
        public virtual ICollection<DELETEDSALESFACT> DELETEDSALESFACT { get; set; }
    }
}
