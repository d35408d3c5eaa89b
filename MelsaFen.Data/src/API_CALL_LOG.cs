/*
 * Entity for one logged API call, holding the API id, company and identity strings, the response
 * code and date, and linking to its API_CALL_META row.
 */
namespace MelsaFen.Data.utils
{
    using System;
    
    public partial class API_CALL_LOG
    {
        public int ID { get; set; }
        public int API_ID { get; set; }
        public string COMPANY_ID { get; set; }
        public string NATIONALIDENTITYNUMBER { get; set; }
        public string RESPONSE_CODE { get; set; }
        public System.DateTime DATE { get; set; }
    
        public virtual API_CALL_META API_CALL_META { get; set; }
    }
}
