/*
 * Entity for one barcode matched to a provider product. The matching and deleted flags are
 * nullable ints, not bools, so null, zero and other values are all possible.
 */
namespace MelsaFen.Data.utils
{
    using System;
    
    public partial class ORDERPROVIDERBARCODES
    {
        public string ID { get; set; }
        public string BARCODE { get; set; }
        public string PRODUCTID { get; set; }
        public Nullable<int> ISMANUELMATCHINGPRODUCT { get; set; }
        public Nullable<int> ISMATCHING { get; set; }
        public Nullable<int> DELETED { get; set; }
    
        public virtual ORDERPROVIDERPRODUCTS ORDERPROVIDERPRODUCTS { get; set; }
    }
}
