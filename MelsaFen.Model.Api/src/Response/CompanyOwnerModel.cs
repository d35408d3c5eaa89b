/*
 * Reports a message and a success flag; the lower-case names serialize as written.
 */
using Newtonsoft.Json;

namespace MelsaFen.Model.Api.Response
{
    public class CompanyOwnerModel
    {
        public string message { get; set; }
        public bool is_success { get; set; }
    }
}
