/*
 * PrCustomerPoolResponse wraps a RESULT list of PrCustomerPoolJsonResponse entries. Each entry
 * carries a name, an installer and two TAPDK values, all as strings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelsaFen.Model.Api.Response
{
    public class PrCustomerPoolJsonResponse
    {
        public string NAME { get; set; }
        public string PRINSTALLER { get; set; }
        public string ALCOHOLTAPDK { get; set; }
        public string CIGARETTETAPDK { get; set; }
    }
    public class PrCustomerPoolResponse
    {
        public List<PrCustomerPoolJsonResponse> RESULT { get; set; }
    }
}
