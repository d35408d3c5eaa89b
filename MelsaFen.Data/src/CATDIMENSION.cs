/*
 * Category entity with an id, name and deleted flag. Its constructor starts empty sets of its
 * subcategories and of its products, so neither navigation collection is null on a new instance.
 */
namespace MelsaFen.Data.utils
{
    using System.Collections.Generic;
    
    public partial class CATDIMENSION
    {
        public CATDIMENSION()
        {
            this.SUBCATDIMENSION = new HashSet<SUBCATDIMENSION>();
            this.BARCODEDIMENSION = new HashSet<BARCODEDIMENSION>();
        }
    
        public int CATID { get; set; }
        public string NAME { get; set; }
        public bool DELETED { get; set; }
    
        public virtual ICollection<SUBCATDIMENSION> SUBCATDIMENSION { get; set; }
        public virtual ICollection<BARCODEDIMENSION> BARCODEDIMENSION { get; set; }
    }
}
