/*
 * Unit entity with an id, name and deleted flag, whose constructor starts an empty set of the
 * products measured in that unit.
 */
namespace MelsaFen.Data.utils
{
    using System.Collections.Generic;
    
    public partial class UNITDIMENSION
    {
        public UNITDIMENSION()
        {
            this.BARCODEDIMENSION = new HashSet<BARCODEDIMENSION>();
        }
    
        public int UNITID { get; set; }
        public string NAME { get; set; }
        public bool DELETED { get; set; }
    
        public virtual ICollection<BARCODEDIMENSION> BARCODEDIMENSION { get; set; }
    }
}
