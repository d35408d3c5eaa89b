/*
 * Brand entity with an id, name and deleted flag, whose constructor starts an empty set of the
 * products that refer to it.
 */
namespace MelsaFen.Data.utils
{
    using System.Collections.Generic;
    
    public partial class BRANDDIMENSION
    {
        public BRANDDIMENSION()
        {
            this.BARCODEDIMENSION = new HashSet<BARCODEDIMENSION>();
        }
    
        public int BRANDID { get; set; }
        public string NAME { get; set; }
        public bool DELETED { get; set; }
    
        public virtual ICollection<BARCODEDIMENSION> BARCODEDIMENSION { get; set; }
    }
}
