/*
 * Product entity keyed by its barcode string, holding the name, category, subcategory, brand and
 * unit ids, the quantity, prices, KDV and flags. It is the hub that the four dimension classes
 * point back to. It also gathers the sales and deleted-sales rows for that barcode. Its navigation
 * properties are virtual, which lets EF lazy-load them through proxies.
 */
namespace MelsaFen.Data.utils
{
    using System;
    using System.Collections.Generic;
    
    public partial class BARCODEDIMENSION
    {
        /// <summary>
        /// Starts both sales collections as empty sets, so a product built in code can collect
        /// sales rows before it is saved.
        /// </summary>
        public BARCODEDIMENSION()
        {
            this.DELETEDSALESFACT = new HashSet<DELETEDSALESFACT>();
            this.SALESFACT = new HashSet<SALESFACT>();
        }
    
        public string BARCODE { get; set; }
        public string PRODUCTCODE { get; set; }
        public string NAME { get; set; }
        public int CATID { get; set; }
        public int SUBCATID { get; set; }
        public int BRANDID { get; set; }
        public int UNITID { get; set; }
        public double QUANTITY { get; set; }
        public double SALESPRICE { get; set; }
        public double BUYINGPRICE { get; set; }
        public double KDV { get; set; }
        public bool DELETED { get; set; }
        public bool YERLI { get; set; }
        public int CRITICALSTOCK { get; set; }
        public int QUICKSALES { get; set; }
        public Nullable<System.DateTime> UPDATEDDATE { get; set; }
        /// <summary>
        /// SALESPRICE2 to SALESPRICE5 are nullable, unlike SALESPRICE. A product may have no
        /// alternative price, so readers must handle null.
        /// </summary>
        public Nullable<double> SALESPRICE2 { get; set; }
        public Nullable<double> SALESPRICE3 { get; set; }
        public Nullable<double> SALESPRICE4 { get; set; }
        public Nullable<double> SALESPRICE5 { get; set; }
        public string HqBranchName { get; set; }
    
        public virtual BRANDDIMENSION BRANDDIMENSION { get; set; }
        public virtual CATDIMENSION CATDIMENSION { get; set; }
        public virtual SUBCATDIMENSION SUBCATDIMENSION { get; set; }
        public virtual UNITDIMENSION UNITDIMENSION { get; set; }
        public virtual ICollection<DELETEDSALESFACT> DELETEDSALESFACT { get; set; }
        public virtual ICollection<SALESFACT> SALESFACT { get; set; }
    }
}
