/*
 * Talks to the registration panel over HTTP POST with JSON bodies for four operations: duplicate
 * check, install telemetry, install-code lookup and document upload. Each operation goes through
 * PostAsync, which returns the response's "Result" or "result" object (otherwise the root object)
 * or null on any failure. The public methods turn that null into Available=false or false, so a
 * missing network never raises. An endpoint that answers 404 or 405 is recorded in a static set
 * guarded by Gate and skipped for the rest of the process. Str, Bool and FindToken read response
 * fields tolerantly of letter case and JSON null.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelsaFen.Model.Api.Response;
using MelsaFen.utils;

namespace MelsaFen.utils.Register
{
    /// <summary>
    /// Kayıt paneli çağrıları:
    /// çift-kayıt kontrolü → CheckExistingRegistration,
    /// kurulum telemetrisi → InstallTelemetry,
    /// kurucu numarası → ResolveInstallCode,
    /// belgeler → UploadDocument (base64 JSON, en fazla 8 MB).
    ///
    /// Hepsi "ağ olmazsa sessizce geçilir". Uçlardan biri panelde yoksa (HTTP 404/405)
    /// aynı süreçte bir daha denenmez.
    /// </summary>
    public static class RegistrationPanelClient
    {
        /// <summary>
        /// Expression-bodied, so every request rebuilds its address from whatever
        /// LicenseHelper.ServerUrl returns at that moment. Endpoint names are appended directly,
        /// which relies on the base ending in a slash.
        /// </summary>
        private static string BaseUrl => LicenseHelper.ServerUrl("REGISTRATION_PANEL_BASEURL", "https://sms.registration-panel.example/api/InventoryRegistration/");
        /// <summary>
        /// The same 8000 ms bounds both the cancellation token and HttpClient.Timeout for each
        /// request.
        /// </summary>
        private const int TimeoutMs = 8000;
        /// <summary>
        /// Shared by every call in the process and never emptied, so an endpoint once seen as
        /// missing stays skipped until restart.
        /// </summary>
        private static readonly HashSet<string> UnavailableEndpoints =
            new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Guards UnavailableEndpoints, because calls can resume on pool threads after
        /// ConfigureAwait(false) and a HashSet is not safe for concurrent use.
        /// </summary>
        private static readonly object Gate = new object();

        /// <summary>
        /// When Available is false the panel was not reached, and every other property keeps its
        /// default (false or null).
        /// </summary>
        public sealed class DuplicateResult
        {
            public bool Available { get; internal set; }
            public bool Found { get; internal set; }
            public string CompanyName { get; internal set; }
            public string CompanyId { get; internal set; }
            public string RegisteredAt { get; internal set; }
            public bool IsActive { get; internal set; }

            /// <summary>
            /// The company name and registration date appear only when they aren't blank. The rest
            /// is fixed warning text ending in a yes/no question.
            /// </summary>
            public string BuildMessage()
            {
                var sb = new StringBuilder();
                sb.Append("Bu bilgilerle daha önce bir kayıt yapılmış");
                if (!string.IsNullOrWhiteSpace(CompanyName))
                    sb.Append(": ").Append(CompanyName.Trim());
                sb.Append('.');
                if (!string.IsNullOrWhiteSpace(RegisteredAt))
                    sb.Append("\nKayıt tarihi: ").Append(RegisteredAt.Trim());
                sb.AppendLine().AppendLine();
                sb.AppendLine("Bu bilgisayar aynı işletmenin YENİ CİHAZI ise yeni kayıt AÇMAYIN —");
                sb.AppendLine("ikinci bir lisans oluşur ve verileriniz iki ayrı yerde kalır.");
                sb.AppendLine("Cihaz değişikliği için destek ekibiyle görüşün.");
                sb.AppendLine();
                sb.Append("Yine de yeni kayıt oluşturulsun mu?");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Aynı T.C./vergi no veya işletmeci telefonuyla önceki kayıt var mı.
        /// Panel cevap vermezse Available=false döner.
        /// </summary>
        public static async Task<DuplicateResult> CheckDuplicateAsync(string phone10, string taxNo)
        {
            // Anonymous property names become the JSON keys "phone" and "taxNo"; the values are
            // normalized before sending.
            var payload = new
            {
                phone = PhoneDisplayFormat.ToInternational(phone10),
                taxNo = TurkishIdentityValidator.OnlyDigits(taxNo),
            };
            var result = await PostAsync("CheckExistingRegistration", payload).ConfigureAwait(false);
            // Null covers a skipped endpoint, a network error, a timeout, a non-success status and
            // an empty body, so callers can go on without the check.
            if (result == null) return new DuplicateResult { Available = false };
            // Fields the panel omits read as "" or false rather than failing.
            return new DuplicateResult
            {
                Available = true,
                Found = Bool(result, "found"),
                CompanyName = Str(result, "companyName"),
                CompanyId = Str(result, "companyId"),
                RegisteredAt = Str(result, "registeredAt"),
                IsActive = Bool(result, "isActive"),
            };
        }

        /// <summary>
        /// Serialized directly by Json.NET, so the panel receives these property names as the JSON
        /// keys.
        /// </summary>
        public sealed class InstallTelemetry
        {
            public string ProvisionalId { get; set; }
            public string CompanyId { get; set; }
            public string AppVersion { get; set; }
            public string WindowsVersion { get; set; }
            public string MachineName { get; set; }
            public string PublicIp { get; set; }
            public string GeoProvince { get; set; }
            public string GeoDistrict { get; set; }
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            public string CoordSource { get; set; }
            public string CountryCode { get; set; }
            public double GeoDistanceKm { get; set; }
            public bool GeoProvinceMatches { get; set; }
            public bool AddressPickedFromList { get; set; }
            public bool OwnerPhoneVerified { get; set; }
            public bool InstallerPhoneVerified { get; set; }
            public bool SelfInstall { get; set; }
            public bool TaxNoProvided { get; set; }
            public bool TaxNoValid { get; set; }
            public double ClockSkewSeconds { get; set; }
            public string InstallMode { get; set; }
        }

        /// <summary>Kurulum telemetrisi — fire-and-forget.</summary>
        public static async Task SendTelemetryAsync(InstallTelemetry telemetry)
        {
            if (telemetry == null) return;
            // The reply is ignored; failures only reach the log inside PostAsync. Once
            // InstallTelemetry has answered 404 or 405, later sends return at once.
            await PostAsync("InstallTelemetry", telemetry).ConfigureAwait(false);
        }

        public sealed class PreRegistration
        {
            public bool Available { get; internal set; }
            public bool Valid { get; internal set; }
            public string CompanyName { get; internal set; }
            public string ContactName { get; internal set; }
            public string ContactSurname { get; internal set; }
            public string Phone { get; internal set; }
            public string TaxNo { get; internal set; }
            public string Province { get; internal set; }
            public string District { get; internal set; }
            public string Message { get; internal set; }
        }

        /// <summary>
        /// Kurucu numarasıyla ön kayıt bilgilerini getirir. Numara boşsa ya da panel
        /// cevap vermezse Available=false döner.
        /// </summary>
        public static async Task<PreRegistration> FetchPreRegistrationAsync(string installCode)
        {
            // An input that has no digits left after OnlyDigits is never sent.
            string digits = TurkishIdentityValidator.OnlyDigits(installCode);
            if (digits.Length == 0)
                return new PreRegistration { Available = false };
            var result = await PostAsync("ResolveInstallCode",
                new { installCode = digits }).ConfigureAwait(false);
            if (result == null)
                return new PreRegistration { Available = false };
            return new PreRegistration
            {
                Available = true,
                Valid = Bool(result, "valid"),
                CompanyName = Str(result, "companyName"),
                ContactName = Str(result, "contactName"),
                ContactSurname = Str(result, "contactSurname"),
                Phone = Str(result, "phone"),
                TaxNo = Str(result, "taxNo"),
                Province = Str(result, "province"),
                District = Str(result, "district"),
                Message = Str(result, "message"),
            };
        }

        /// <summary>
        /// Belge yükleme. 8 MB üstü dosya istemcide reddedilir.
        /// </summary>
        public static async Task<bool> UploadDocumentAsync(string companyId, string documentType, string filePath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filePath) || !System.IO.File.Exists(filePath))
                    return false;
                var fi = new System.IO.FileInfo(filePath);
                // The limit is 8 × 1024 × 1024 = 8388608 bytes, and a file of exactly that size
                // passes. Base64 grows the data by about a third, so such a file makes a JSON body
                // of roughly 11.2 MB.
                if (fi.Length > 8388608L)
                {
                    Business.Logger.Error("RegistrationPanelClient:Upload",
                        "Dosya 8 MB sınırını aşıyor: " + fi.Length);
                    return false;
                }
                // The whole file is read into memory and then encoded, so peak memory is about the
                // file size plus its base64 text.
                var bytes = System.IO.File.ReadAllBytes(filePath);
                // The panel receives the keys companyId, belgeTipi, dosyaAdi and dosyaIcerik. A
                // null id or type is sent as "".
                var payload = new
                {
                    companyId = companyId ?? "",
                    belgeTipi = documentType ?? "",
                    dosyaAdi = fi.Name,
                    dosyaIcerik = Convert.ToBase64String(bytes),
                };
                var result = await PostAsync("UploadDocument", payload).ConfigureAwait(false);
                // True only when the panel replied with an object whose "success" reads as true.
                return result != null && Bool(result, "success");
            }
            catch (Exception ex)
            {
                Business.Logger.Error("RegistrationPanelClient:Upload", ex.Message);
                return false;
            }
        }

        private static async Task<JObject> PostAsync(string endpoint, object payload)
        {
            // The lock covers only the lookup and is released before any await, since C# does not
            // allow awaiting inside a lock.
            lock (Gate)
            {
                if (UnavailableEndpoints.Contains(endpoint)) return null;
            }

            try
            {
                // ServicePointManager is process-wide, so each call resets the allowed protocols
                // to TLS 1.0, 1.1 and 1.2 for every HTTP connection made afterwards.
                System.Net.ServicePointManager.SecurityProtocol =
                    System.Net.SecurityProtocolType.Tls |
                    System.Net.SecurityProtocolType.Tls11 |
                    System.Net.SecurityProtocolType.Tls12;
                using (var cts = new CancellationTokenSource(TimeoutMs))
                using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(TimeoutMs) })
                {
                    client.DefaultRequestHeaders.UserAgent.ParseAdd("MelsaFen/1.0");
                    string body = JsonConvert.SerializeObject(payload);
                    using (var content = new StringContent(body, Encoding.UTF8, "application/json"))
                    using (var response = await client.PostAsync(BaseUrl + endpoint, content, cts.Token).ConfigureAwait(false))
                    {
                        // Only 404 and 405 disable an endpoint, logged at Info level. Other
                        // failing statuses are logged as errors and retried on the next call.
                        if (response.StatusCode == System.Net.HttpStatusCode.NotFound ||
                            response.StatusCode == System.Net.HttpStatusCode.MethodNotAllowed)
                        {
                            lock (Gate) { UnavailableEndpoints.Add(endpoint); }
                            Business.Logger.Info("RegistrationPanelClient", endpoint + " ucu panelde yok — özellik devre dışı.");
                            return null;
                        }
                        // The body is read before the status check, but an error body is not used.
                        string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        if (!response.IsSuccessStatusCode)
                        {
                            Business.Logger.Error("RegistrationPanelClient", endpoint + " HTTP " + (int)response.StatusCode);
                            return null;
                        }
                        if (string.IsNullOrWhiteSpace(json)) return null;
                        // Invalid JSON throws and is caught below. Valid JSON that isn't an
                        // object, such as an array, gives a null root and so returns null.
                        var root = JToken.Parse(json) as JObject;
                        // The JObject indexer is case-sensitive, hence the two lookups.
                        // {"Result":{"found":true}} yields the inner object, while {"found":true}
                        // falls through to the root.
                        var inner = root != null ? root["Result"] as JObject : null;
                        if (inner != null) return inner;
                        var innerLower = root != null ? root["result"] as JObject : null;
                        return innerLower ?? root;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception, including the 8 s timeout, is logged at Info level and turned
                // into null.
                Business.Logger.Info("RegistrationPanelClient", endpoint + " çağrısı başarısız: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// A missing field or JSON null gives "". Any other token is converted with ToString, so
        /// the number 5 becomes "5".
        /// </summary>
        private static string Str(JObject o, string name)
        {
            var t = FindToken(o, name);
            return t != null && t.Type != JTokenType.Null ? t.ToString() : "";
        }

        /// <summary>
        /// Real booleans are read directly, while strings go through bool.TryParse, so "True" works
        /// but "1" or the number 1 give false.
        /// </summary>
        private static bool Bool(JObject o, string name)
        {
            var t = FindToken(o, name);
            if (t == null || t.Type == JTokenType.Null) return false;
            if (t.Type == JTokenType.Boolean) return t.Value<bool>();
            bool parsed;
            return bool.TryParse(t.ToString(), out parsed) && parsed;
        }

        /// <summary>
        /// JSON alan adları farklı büyük/küçük harfle gelebilir: önce tam ad,
        /// sonra ordinal-ignore-case eşleşmesi.
        /// </summary>
        private static JToken FindToken(JObject o, string name)
        {
            // An exact-case match wins; otherwise the first property whose name matches ignoring
            // case is used.
            if (o == null) return null;
            var direct = o[name];
            if (direct != null) return direct;
            foreach (var p in o.Properties())
            {
                if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                    return p.Value;
            }
            return null;
        }
    }
}
