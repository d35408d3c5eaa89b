using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelsaFen.utils;

namespace MelsaFen.Integration
{
    /// <summary>Ödeal üye işyeri başvurusu (geçmiş kaydı için gönderilen alanlar).</summary>
    public sealed class LeadRequest
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Mobile { get; set; }
        public string TcNumber { get; set; }
        public string TaxNumber { get; set; }
        public LeadOptionalFields OptionalFields { get; set; }
    }

    public sealed class LeadOptionalFields
    {
        public string CompanyTitle { get; set; }
    }

    public sealed class LeadResponse
    {
        public bool Success { get; set; }
        public string LeadId { get; set; }
        public string Message { get; set; }
    }

    /// <summary>SMS paneline giden başvuru gövdesi.</summary>
    public sealed class SmsLeadRequest
    {
        [JsonProperty("firstName")] public string FirstName { get; set; }
        [JsonProperty("lastName")] public string LastName { get; set; }
        [JsonProperty("mobile")] public string Mobile { get; set; }
        [JsonProperty("tcNumber")] public string TcNumber { get; set; }
        [JsonProperty("taxNumber")] public string TaxNumber { get; set; }
        [JsonProperty("companyTitle")] public string CompanyTitle { get; set; }
        [JsonProperty("appName")] public string AppName { get; set; }
        [JsonProperty("locationId")] public string LocationId { get; set; }
        [JsonProperty("locationName")] public string LocationName { get; set; }
    }

    public sealed class SmsLeadResult
    {
        public bool Success { get; set; }
        public bool SmsPanelRegistered { get; set; }
        public string RefCode { get; set; }
        public string Error { get; set; }
        public string StatusDetail { get; set; }
    }

    /// <summary>
    /// Başvuruyu SMS paneli üzerinden Ödeal'a iletir (Submit → refCode), ardından panelde SMS takip
    /// kaydını açar (Create). Adres: ODEAL_LEAD_BASEURL (boşsa kayıt panelinin OdealLead uçları).
    /// </summary>
    public sealed class SmsLeadApi
    {
        /// <summary>
        /// Used when ODEAL_LEAD_BASEURL is empty or only whitespace.
        /// </summary>
        private const string DefaultBaseUrl = "https://sms.registration-panel.example/api/OdealLead/";
        /// <summary>
        /// One client is shared by every call. A request running past 20 seconds throws, and
        /// SubmitAsync does not catch that on the Submit step.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        private static string BaseUrl
        {
            get
            {
                string v = (PosPaymentSettings.Get("ODEAL_LEAD_BASEURL") ?? "").Trim();
                return (v.Length == 0 ? DefaultBaseUrl : v).TrimEnd('/') + "/";
            }
        }

        private static async Task<JObject> PostAsync(string endpoint, object body)
        {
            var resp = await Http.PostAsync(BaseUrl + endpoint,
                new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).ConfigureAwait(false);
            string txt = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
            JObject jo;
            // A non-JSON or empty body becomes an empty object. Callers still get the status code
            // and read every missing field as null.
            try { jo = JObject.Parse(txt); } catch { jo = new JObject(); }
            jo["_http"] = (int)resp.StatusCode;
            return jo;
        }

        public async Task<SmsLeadResult> SubmitAsync(SmsLeadRequest request)
        {
            JObject submit = await PostAsync("Submit", request).ConfigureAwait(false);
            // Success needs both a status below 300 and "success": true in the body. With no
            // message, StatusDetail falls back to something like "HTTP 502".
            var result = new SmsLeadResult
            {
                Success = (int)submit["_http"] < 300 && (bool?)submit["success"] == true,
                RefCode = (string)submit["refCode"] ?? "",
                Error = (string)submit["error"],
                StatusDetail = (string)submit["message"] ?? "HTTP " + (int)submit["_http"]
            };
            // The SMS panel record is opened only after a successful submit, because it needs the
            // returned refCode.
            if (!result.Success) return result;
            // A failed Create does not undo the submit. Success stays true, SmsPanelRegistered
            // stays false, and the exception text replaces StatusDetail.
            try
            {
                JObject create = await PostAsync("Create", new { refCode = result.RefCode, mobile = request.Mobile, locationId = request.LocationId }).ConfigureAwait(false);
                result.SmsPanelRegistered = (int)create["_http"] < 300 && (bool?)create["success"] == true;
            }
            catch (Exception ex)
            {
                result.StatusDetail = "SMS paneli kaydı: " + ex.Message;
            }
            return result;
        }
    }
}
