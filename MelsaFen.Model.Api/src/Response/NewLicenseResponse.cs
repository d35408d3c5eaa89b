/*
 * Holds a new license's ids and key, plus Revoked as a string, a rejection reason and the names of
 * any invalid fields.
 */
using Newtonsoft.Json;

namespace MelsaFen.Model.Api.Response
{
    public class NewLicenseResponse
    {
        public string CompanyId { get; set; }
        public string LicenseId { get; set; }
        public string LicenseKey { get; set; }
        public string Revoked { get; set; }
        public string RejectReason { get; set; }
        public string[] InvalidFields { get; set; }
    }
}
