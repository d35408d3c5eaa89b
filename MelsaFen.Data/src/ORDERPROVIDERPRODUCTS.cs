/*
 * Entity for a product listed by a provider, with name, price, old price, quantity, status,
 * percentage, provider unit, active barcode and update date. It holds the barcodes matched to that
 * product.
 */
namespace MelsaFen.Data.utils
{
    using System;
    using System.Collections.Generic;
    
    public partial class ORDERPROVIDERPRODUCTS
    {
        /// <summary>
        /// Starts the barcode collection as an empty set, so barcodes can be added to a new product
        /// without a null check.
        /// </summary>
        public ORDERPROVIDERPRODUCTS()
        {
            this.ORDERPROVIDERBARCODES = new HashSet<ORDERPROVIDERBARCODES>();
        }
    
        public string PRODUCTID { get; set; }
        public Nullable<int> PROVIDERID { get; set; }
        public string NAME { get; set; }
        public Nullable<double> PRICE { get; set; }
        public Nullable<double> OLDPRICE { get; set; }
        public Nullable<int> QUANTITY { get; set; }
        public Nullable<int> STATUS { get; set; }
        public Nullable<double> PERCENTAGE { get; set; }
        public Nullable<double> PROVIDERUNIT { get; set; }
        public string ACTIVEBARCODE { get; set; }
        /// <summary>
        /// A nullable int rather than a bool, so code must decide how to treat null as well as zero
        /// and nonzero.
        /// </summary>
        public Nullable<int> AUTOPRICEUPDATE { get; set; }
        public Nullable<System.DateTime> UPDATEDDATE { get; set; }
    
        public virtual ICollection<ORDERPROVIDERBARCODES> ORDERPROVIDERBARCODES { get; set; }
    }
}
