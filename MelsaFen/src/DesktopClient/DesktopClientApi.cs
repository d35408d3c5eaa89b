/*
 * Wraps the desktop till's HTTP calls to a central REST API. Request bodies are serialized to
 * camelCase JSON and responses are folded into a JObject. The pairing calls take an explicit base
 * address and send no bearer token. Every other call first checks the config's paired flag, then
 * builds a store-scoped URL from the configured base address and store id. Each request creates
 * and disposes its own HttpClient, with device and user headers read from the shared config, and a
 * non-success status becomes an exception carrying the server's error text or the truncated body;
 * HealthAsync alone turns failures into false.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace MelsaFen.DesktopClient
{
    /// <summary>
    /// Masaüstü kasa — ana kasanın REST API'si (SDF kopyalanmaz).
    /// Satış ve stok mağaza veritabanına anlık yazılır.
    /// </summary>
    public sealed class DesktopClientApi
    {
        /// <summary>
        /// Read at each call rather than copied, so token, store id or base address changes made to
        /// this same instance apply to the next request.
        /// </summary>
        private readonly DesktopClientConfig _cfg;

        public DesktopClientApi(DesktopClientConfig cfg)
        {
            // A null config falls back to a default instance instead of leaving the field null.
            _cfg = cfg ?? new DesktopClientConfig();
        }

        public async Task<JObject> PairLanAsync(string apiBase, string deviceId, string deviceName, string storeId = null)
        {
            var url = NormalizeApi(apiBase) + "pair/lan";
            var body = new
            {
                deviceId = deviceId,
                deviceName = deviceName,
                clientType = "desktop",
                storeId = string.IsNullOrWhiteSpace(storeId) ? null : storeId.Trim()
            };
            // With a null token and no user, CreateClient sends only the client type and device id
            // headers, with no Authorization.
            return await PostJsonAsync(url, body, deviceToken: null, deviceId: deviceId).ConfigureAwait(false);
        }

        public async Task<JObject> PairCompleteAsync(string apiBase, string storeId, string pairToken,
            string deviceId, string deviceName)
        {
            var url = NormalizeApi(apiBase) + "pair/complete";
            var body = new
            {
                pairToken = pairToken,
                storeId = storeId,
                deviceId = deviceId,
                deviceName = deviceName,
                clientType = "desktop"
            };
            return await PostJsonAsync(url, body, deviceToken: null, deviceId: deviceId).ConfigureAwait(false);
        }

        public async Task<JObject> LoginAsync(string username, string password)
        {
            EnsurePaired();
            var url = StoreUrl("login");
            var body = new { username = username, password = password };
            // Goes through PostJsonAsync with the device token, so any user bearer already in the
            // config is not sent on login.
            return await PostJsonAsync(url, body, _cfg.DeviceToken, _cfg.DeviceId).ConfigureAwait(false);
        }

        public async Task<JObject> GetProductByBarcodeAsync(string barcode, bool scalesOnly = false)
        {
            EnsurePaired();
            var q = scalesOnly ? "?scales=1" : "";
            // The barcode is trimmed and escaped as one path segment, e.g. " 8690 12 " becomes
            // "stok/barkod/8690%2012"; a null barcode leaves the segment empty.
            var path = "stok/barkod/" + Uri.EscapeDataString((barcode ?? "").Trim()) + q;
            try
            {
                return await GetAsync(path).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Not found is recognized by "404" in the message GetAsync builds as "HTTP <code>:
                // <body>"; any other failure is rethrown.
                if (ex.Message != null && ex.Message.IndexOf("404", StringComparison.Ordinal) >= 0)
                    return null;
                throw;
            }
        }

        /// <summary>Satış endpointleri audit için id istiyor — merkez üretir.</summary>
        public async Task<JObject> NewTransactionIdAsync()
        {
            EnsurePaired();
            return await GetAsync("satis/yeni-fis").ConfigureAwait(false);
        }

        public async Task<JObject> SaleAsync(object body)
        {
            EnsurePaired();
            var url = StoreUrl("satis/yap");
            return await PostUserJsonAsync(url, body).ConfigureAwait(false);
        }

        public async Task<JObject> GetAsync(string relativePath)
        {
            EnsurePaired();
            // Throws if relativePath is null, because TrimStart is called before any null check.
            var url = StoreUrl(relativePath.TrimStart('/'));
            using (var client = CreateClient(_cfg.DeviceToken, _cfg.DeviceId, _cfg.UserBearerToken, _cfg.UserId))
            {
                // Paths containing "ek-kasa/sdf" get five minutes instead of the 30-second timeout
                // CreateClient sets.
                if (relativePath != null && relativePath.IndexOf("ek-kasa/sdf", StringComparison.OrdinalIgnoreCase) >= 0)
                    client.Timeout = TimeSpan.FromMinutes(5);
                var resp = await client.GetAsync(url).ConfigureAwait(false);
                var raw = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!resp.IsSuccessStatusCode)
                    throw new Exception("HTTP " + (int)resp.StatusCode + ": " + Trunc(raw));
                if (string.IsNullOrWhiteSpace(raw))
                    return new JObject();
                // Unlike SendUserJsonAsync, invalid JSON here throws from Parse. A valid array
                // such as "[1,2]" becomes {"items":[1,2]}, and a scalar is wrapped under "value".
                var token = JToken.Parse(raw);
                if (token is JObject o) return o;
                if (token is JArray arr)
                    return new JObject { ["items"] = arr };
                return new JObject { ["value"] = token };
            }
        }

        public async Task<JObject> PostUserAsync(string relativePath, object body)
        {
            EnsurePaired();
            var url = StoreUrl(relativePath.TrimStart('/'));
            return await PostUserJsonAsync(url, body).ConfigureAwait(false);
        }

        public async Task<JObject> PutUserAsync(string relativePath, object body)
        {
            EnsurePaired();
            var url = StoreUrl(relativePath.TrimStart('/'));
            return await SendUserJsonAsync("PUT", url, body).ConfigureAwait(false);
        }

        /// <summary>Genel HTTP (DELETE/PATCH/POST) — kullanıcı Bearer ile.</summary>
        public async Task<JObject> SendUserAsync(string method, string relativePath, object body)
        {
            EnsurePaired();
            var url = StoreUrl(relativePath.TrimStart('/'));
            return await SendUserJsonAsync(method, url, body).ConfigureAwait(false);
        }

        private async Task<JObject> SendUserJsonAsync(string method, string url, object body)
        {
            using (var client = CreateClient(_cfg.DeviceToken, _cfg.DeviceId, _cfg.UserBearerToken, _cfg.UserId))
            {
                // The method string becomes the HTTP verb as given, e.g. "DELETE" or "PATCH". A
                // null body is sent as "{}".
                var req = new HttpRequestMessage(new HttpMethod(method), url)
                {
                    Content = new StringContent(
                        JsonConvert.SerializeObject(body ?? new { }, JsonSettings),
                        Encoding.UTF8,
                        "application/json")
                };
                var resp = await client.SendAsync(req).ConfigureAwait(false);
                var raw = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                JObject o;
                // An unparsable body is kept under "raw" instead of throwing, so the status check
                // below can still report it.
                try
                {
                    if (string.IsNullOrWhiteSpace(raw))
                        o = new JObject();
                    else
                    {
                        var tok = JToken.Parse(raw);
                        o = tok as JObject ?? (tok is JArray arr ? new JObject { ["items"] = arr }
                            : new JObject { ["value"] = tok });
                    }
                }
                catch
                {
                    o = new JObject { ["raw"] = raw };
                }
                if (!resp.IsSuccessStatusCode)
                {
                    // The error text prefers the "error" field, then "message", then the truncated
                    // body. The exception reads e.g. "400 POST <url>: <err>".
                    var err = o["error"]?.ToString() ?? o["message"]?.ToString() ?? Trunc(raw);
                    throw new Exception((int)resp.StatusCode + " " + method + " " + Trunc(url) + ": " + err);
                }
                return o;
            }
        }

        private async Task<JObject> PostUserJsonAsync(string url, object body)
        {
            return await SendUserJsonAsync("POST", url, body).ConfigureAwait(false);
        }

        /// <summary>
        /// Plan A: ana kasa SDF'i ağdan çekilmez. Ek kullanıcı HTTP (8443) ile merkeze bağlanır (remote-api).
        /// </summary>
        public Task PullMainDatabaseAsync(string targetSdfPath)
        {
            // Always throws; no database file is ever fetched.
            throw new NotSupportedException(
                "Plan A: SDF kopyası yok. Ek kullanıcı ana kasaya HTTP (8443) ile bağlanır (remote-api).");
        }

        public async Task<bool> HealthAsync()
        {
            try
            {
                // A configured LocalHealthUrl is used as given; otherwise the URL is derived from
                // ApiBaseUrl.
                var healthUrl = _cfg.LocalHealthUrl;
                if (string.IsNullOrWhiteSpace(healthUrl))
                {
                    var n = NormalizeApi(_cfg.ApiBaseUrl).TrimEnd('/');
                    if (n.EndsWith("/api/v1", StringComparison.OrdinalIgnoreCase))
                        healthUrl = n.Substring(0, n.Length - "/api/v1".Length) + "/health";
                    else
                        healthUrl = n + "/health";
                }
                // Uses its own client with a five-second timeout and no auth headers. Any
                // exception, including an empty base address, yields false.
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
                {
                    var r = await client.GetAsync(healthUrl).ConfigureAwait(false);
                    return r.IsSuccessStatusCode;
                }
            }
            catch
            {
                return false;
            }
        }

        private void EnsurePaired()
        {
            if (!_cfg.IsPaired)
                throw new InvalidOperationException("Önce ana kasaya eşleştirin.");
        }

        private string StoreUrl(string relative)
        {
            var baseUrl = NormalizeApi(_cfg.ApiBaseUrl);
            return baseUrl + "stores/" + Uri.EscapeDataString(_cfg.StoreId) + "/api/" + relative.TrimStart('/');
        }

        private static string NormalizeApi(string apiBase)
        {
            var b = (apiBase ?? "").Trim().TrimEnd('/');
            if (b.Length == 0)
                throw new InvalidOperationException("API adresi boş.");
            if (!b.EndsWith("/api/v1", StringComparison.OrdinalIgnoreCase))
            {
                if (b.EndsWith("/api/v1/", StringComparison.OrdinalIgnoreCase))
                    return b;
                return b + "/api/v1/";
            }
            return b + "/";
        }

        /// <summary>
        /// Static and token-explicit, so it works before pairing. Only a JSON object parses: an
        /// array body lands under "raw". The error message carries no status code.
        /// </summary>
        private static async Task<JObject> PostJsonAsync(string url, object body, string deviceToken, string deviceId)
        {
            using (var client = CreateClient(deviceToken, deviceId, null, null))
            {
                var content = new StringContent(
                    JsonConvert.SerializeObject(body, JsonSettings),
                    Encoding.UTF8,
                    "application/json");
                var resp = await client.PostAsync(url, content).ConfigureAwait(false);
                var raw = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                JObject o;
                try { o = string.IsNullOrWhiteSpace(raw) ? new JObject() : JObject.Parse(raw); }
                catch { o = new JObject { ["raw"] = raw }; }
                if (!resp.IsSuccessStatusCode)
                    throw new Exception(o["error"]?.ToString() ?? Trunc(raw));
                return o;
            }
        }

        private static HttpClient CreateClient(string deviceToken, string deviceId, string userBearer, string userId)
        {
            // 30 seconds is the default timeout for every API call except the SDF path in
            // GetAsync.
            var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
            client.DefaultRequestHeaders.TryAddWithoutValidation("X-Client-Type", "desktop");
            if (!string.IsNullOrWhiteSpace(deviceId))
                client.DefaultRequestHeaders.TryAddWithoutValidation("X-Device-Id", deviceId);
            // At most one Authorization header is sent: the user bearer wins over the device
            // token. X-User-Id is added only alongside a user bearer.
            if (!string.IsNullOrWhiteSpace(userBearer))
                client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer " + userBearer.Trim());
            else if (!string.IsNullOrWhiteSpace(deviceToken))
                client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer " + deviceToken.Trim());
            if (!string.IsNullOrWhiteSpace(userBearer) && !string.IsNullOrWhiteSpace(userId))
                client.DefaultRequestHeaders.TryAddWithoutValidation("X-User-Id", userId);
            return client;
        }

        private static string Trunc(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            s = s.Trim();
            // Error texts are capped at 240 characters plus an ellipsis.
            return s.Length > 240 ? s.Substring(0, 240) + "…" : s;
        }

        /// <summary>
        /// Caller objects with PascalCase properties go out camelCased, and null members are
        /// omitted rather than sent as null.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };
    }
}
