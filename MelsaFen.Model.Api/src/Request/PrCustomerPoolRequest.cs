/*
 * Carries a single CUSTOMERCODE for a customer pool request, with no JSON attributes applied.
 */
using Newtonsoft.Json;

namespace MelsaFen.Model.Api.Request
{
    public class PrCustomerPoolRequest
    {
        public string CUSTOMERCODE { get; set; }
    }
}
