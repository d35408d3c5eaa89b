/*
 * Returns a forgot-password outcome. Only Username has a JSON key set; the rest use their property
 * names.
 */
using Newtonsoft.Json;

namespace MelsaFen.Model.Api.Response
{
    public class ForgotPasswordModel
    {
        [JsonProperty("username")]
        public string Username { get; set; }
        public string Message { get; set; }
        public string Error { get; set; }
        public bool Success { get; set; }
    }
}
