/*
 * Entity for one product line of an order: provider and order ids, product id, code and name,
 * counts, prices with min and max bounds, and weights. It has a navigation property back to its
 * ORDER.
 */
namespace MelsaFen.Data.utils
{
    using System;
    
    public partial class ORDERPRODUCT
    {
        public int PROVIDERID { get; set; }
        public string ORDERID { get; set; }
        public string PRODUCTID { get; set; }
        public string PRODUCTCODE { get; set; }
        public string PRODUCTNAME { get; set; }
        public Nullable<double> TOTALCOUNT { get; set; }
        public Nullable<double> PRICE { get; set; }
        public Nullable<double> TOTALPRICE { get; set; }
        public bool HASBARCODE { get; set; }
        /// <summary>
        /// A single string, not a collection; this class gives no rule for how several barcodes are
        /// held in it.
        /// </summary>
        public string BARCODELIST { get; set; }
        public string TYPE { get; set; }
        public string NOTE { get; set; }
        public Nullable<double> MAXPOSSIBLEPRICE { get; set; }
        public Nullable<double> MINPOSSIBLEPRICE { get; set; }
        /// <summary>
        /// A string, not a bool, so its values are not limited to true and false.
        /// </summary>
        public string ISPROVISIONAVAILABLE { get; set; }
        public Nullable<double> MAXTOTALWEIGHT { get; set; }
        public Nullable<double> MINTOTALWEIGHT { get; set; }
        public Nullable<double> TOTALWEIGHT { get; set; }
        public Nullable<System.DateTime> CREATEDATE { get; set; }
    
        public virtual ORDER ORDER { get; set; }
    }
}
