/*
 * Holds a uuid, a new company id and both the new and the old license keys from a verification
 * step.
 */
using Newtonsoft.Json;

namespace MelsaFen.Model.Api.Response
{
    public class CheckVerifyResponse
    {
        public string Uuid { get; set; }
        public string NewCompanyId { get; set; }
        public string LicenseKey { get; set; }
        public string OldLicenseKey { get; set; }
    }
}
