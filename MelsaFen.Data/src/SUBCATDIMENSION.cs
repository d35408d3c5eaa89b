/*
 * Subcategory entity with its own id, its parent CATID, name and deleted flag. It navigates to its
 * category and starts an empty set of the products using it.
 */
namespace MelsaFen.Data.utils
{
    using System.Collections.Generic;
    
    public partial class SUBCATDIMENSION
    {
        public SUBCATDIMENSION()
        {
            this.BARCODEDIMENSION = new HashSet<BARCODEDIMENSION>();
        }
    
        public int SUBCATID { get; set; }
        public int CATID { get; set; }
        public string NAME { get; set; }
        public bool DELETED { get; set; }
    
        public virtual CATDIMENSION CATDIMENSION { get; set; }
        public virtual ICollection<BARCODEDIMENSION> BARCODEDIMENSION { get; set; }
    }
}
