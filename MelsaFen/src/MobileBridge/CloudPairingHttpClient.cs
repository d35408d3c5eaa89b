/*
 * Calls the gateway's HTTP pairing endpoints: it lists a store's paired devices, revokes one
 * device, and registers a QR pairing token. All requests share one static HttpClient with a
 * 10-second timeout and build their base URL through BridgeLanAddress. A normalized secret is
 * added as X-Bridge-Secret only when it is non-empty. Each method reports failure differently:
 * listing returns a result carrying error text, revoking logs and returns false, and token
 * registration throws.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelsaFen.MobileBridge
{
    /// <summary>Eşleşmiş cihaz (gateway /api/v1/stores/{id}/devices satırı + ekranda gösterilen alanlar).</summary>
    public sealed class PairedDeviceInfo
    {
        public string DeviceId { get; set; }
        /// <summary>
        /// Holds the gateway's deviceName field.
        /// </summary>
        public string DeviceModel { get; set; }
        public string ClientType { get; set; }
        public string PairedAtUtc { get; set; }
        public string LastSeenUtc { get; set; }
        public string LastUsername { get; set; }
        /// <summary>
        /// ListDevicesAsync leaves this field and the three display fields below it null.
        /// </summary>
        public string TypeLabel { get; set; }
        public string PairedAtText { get; set; }
        public string LastSeenText { get; set; }
        public string Status { get; set; }
    }

    public sealed class PairedDevicesResult
    {
        /// <summary>
        /// On failure, Error holds the text and Devices is null; on success, Devices is a list that
        /// may be empty.
        /// </summary>
        public bool Success { get; set; }
        public string Error { get; set; }
        public List<PairedDeviceInfo> Devices { get; set; }
    }

    /// <summary>Gateway'in eşleştirme uçları: QR belirteci kaydı, cihaz listesi ve cihaz iptali.</summary>
    internal sealed class CloudPairingHttpClient
    {
        /// <summary>
        /// One instance is shared so connections are reused; the timeout applies to each request
        /// separately.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public async Task<PairedDevicesResult> ListDevicesAsync(string gateway, string storeKey, string secret)
        {
            try
            {
                // The store key is trimmed and URL-escaped for the path. A null storeKey throws
                // here, and the catch below turns that into an error result.
                var req = new HttpRequestMessage(HttpMethod.Get, Base(gateway) + "/api/v1/stores/" + Uri.EscapeDataString(storeKey.Trim()) + "/devices");
                AddSecret(req, secret);
                using (var resp = await Http.SendAsync(req).ConfigureAwait(false))
                {
                    string json = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!resp.IsSuccessStatusCode)
                        return new PairedDevicesResult { Success = false, Error = ErrorText(json, resp) };
                    var list = new List<PairedDeviceInfo>();
                    // A missing or non-array "devices" field still counts as success, with an
                    // empty list.
                    var devices = JObject.Parse(json)["devices"] as JArray;
                    if (devices != null)
                        foreach (var d in devices)
                            list.Add(new PairedDeviceInfo
                            {
                                DeviceId = (string)d["deviceId"],
                                DeviceModel = (string)d["deviceName"],
                                ClientType = (string)d["clientType"],
                                PairedAtUtc = (string)(d["pairedAtUtc"] ?? d["pairedAt"]),
                                LastSeenUtc = (string)(d["lastSeenUtc"] ?? d["lastAccessAt"]),
                                LastUsername = (string)(d["lastUsername"] ?? d["username"])
                            });
                    return new PairedDevicesResult { Success = true, Devices = list };
                }
            }
            catch (Exception ex)
            {
                // Network errors, timeouts and malformed JSON all end up here as an error result.
                return new PairedDevicesResult { Success = false, Error = ex.Message };
            }
        }

        public async Task<bool> RevokeDeviceAsync(string gateway, string storeKey, string deviceId, string secret)
        {
            try
            {
                // The body carries storeKey exactly as given, without the trimming used in
                // ListDevicesAsync.
                using (var resp = await PostAsync(gateway, "/api/v1/pair/revoke", new { storeId = storeKey, deviceId }, secret).ConfigureAwait(false))
                {
                    if (!resp.IsSuccessStatusCode)
                        MobileBridgeTraceLog.Warn("pair", "Cihaz iptali reddedildi: HTTP " + (int)resp.StatusCode);
                    // Any non-2xx status returns false; transport errors return false from the
                    // catch.
                    return resp.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                MobileBridgeTraceLog.Warn("pair", "Cihaz iptali yazılamadı: " + ex.Message);
                return false;
            }
        }

        /// <summary>QR eşleştirme belirtecini gateway'e kaydeder; telefon/ek PC bu belirteçle /pair/complete çağırır.</summary>
        public async Task RegisterPairTokenAsync(string gateway, string storeId, string pairToken, string companyName, DateTime expiresUtc, string secret)
        {
            // expiresAt uses the round-trip "o" format, which writes a Z suffix only when
            // expiresUtc has Kind Utc.
            using (var resp = await PostAsync(gateway, "/api/v1/pair/register",
                new { pairToken, storeId, companyName, expiresAt = expiresUtc.ToString("o") }, secret).ConfigureAwait(false))
            {
                // Throws InvalidOperationException when the gateway rejects the token. Transport
                // exceptions are not caught here and reach the caller.
                if (!resp.IsSuccessStatusCode)
                    throw new InvalidOperationException("Eşleştirme kodu kaydedilemedi: " +
                        ErrorText(await resp.Content.ReadAsStringAsync().ConfigureAwait(false), resp));
            }
        }

        private static Task<HttpResponseMessage> PostAsync(string gateway, string path, object body, string secret)
        {
            // The body is serialized with Json.NET and sent as UTF-8 application/json.
            var req = new HttpRequestMessage(HttpMethod.Post, Base(gateway) + path)
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            AddSecret(req, secret);
            // The caller owns the returned response and disposes it.
            return Http.SendAsync(req);
        }

        private static void AddSecret(HttpRequestMessage req, string secret)
        {
            // The same normalization as BridgeStoreContext, so both channels send the secret in
            // one form.
            secret = BridgeCrypto.NormalizeSecret(secret);
            // TryAddWithoutValidation adds the header without .NET's header-format checks.
            if (secret.Length > 0) req.Headers.TryAddWithoutValidation("X-Bridge-Secret", secret);
        }

        private static string Base(string gateway)
        {
            return BridgeLanAddress.NormalizeForLocalHttpClient(gateway);
        }

        private static string ErrorText(string json, HttpResponseMessage resp)
        {
            // The "error" field is used only if the body parses and the field is not blank.
            // Example: a 403 with a non-JSON body gives "HTTP 403".
            try { var e = (string)JObject.Parse(json)["error"]; if (!string.IsNullOrWhiteSpace(e)) return e; } catch { }
            return "HTTP " + (int)resp.StatusCode;
        }
    }
}
