/*
 * Carries the uuid returned by a license refresh under a lower-case key.
 */
using Newtonsoft.Json;

namespace MelsaFen.Model.Api.Response
{
    public class RefreshLicenseResponse
    {
        [JsonProperty("uuid")]
        public string Uuid { get; set; }
    }
}
