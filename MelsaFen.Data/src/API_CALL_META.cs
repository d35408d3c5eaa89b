/*
 * Entity describing an API by name, customer and active flag, whose constructor starts an empty
 * set of its call logs so new instances never hold a null collection.
 */
namespace MelsaFen.Data.utils
{
    using System.Collections.Generic;
    
    public partial class API_CALL_META
    {
        public API_CALL_META()
        {
            this.API_CALL_LOG = new HashSet<API_CALL_LOG>();
        }
    
        public int API_ID { get; set; }
        public string CUSTOMER_NAME { get; set; }
        public string API_NAME { get; set; }
        public bool ACTIVE { get; set; }
    
        public virtual ICollection<API_CALL_LOG> API_CALL_LOG { get; set; }
    }
}
