/*
 * Pairs this desktop client with a main register over the LAN. It first probes the register's
 * health endpoint over plain HTTP and takes a store id and company name from it. It then sends a
 * freshly generated device id to DesktopClientApi.PairLanAsync. From the reply it builds the
 * returned config, preferring reply values for store and company and health values for app mode.
 * The optional setStatus callback receives a message before each network step.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelsaFen.DesktopClient
{
    internal static class DesktopClientPairHelper
    {
        /// <summary>
        /// Ana kasa IP'si ve TCP portu ile LAN eşleştirmesi — devam etmek için ana kasada Admin giriş şifresi gerekir.
        /// </summary>
        public static async Task<DesktopClientConfig> PairLanAsync(string ip, int port, Action<string> setStatus)
        {
            ip = (ip ?? string.Empty).Trim();
            if (ip.Length == 0)
                throw new InvalidOperationException("IP adresi gerekli.");
            // The port must be a TCP port, 1–65535; for example, 0 or 70000 throws before any
            // network call.
            if (port < 1 || port > 65535)
                throw new InvalidOperationException("Geçerli bir port girin (ör. 8443).");

            string api = $"http://{ip}:{port}/api/v1/";
            string healthUrl = $"http://{ip}:{port}/health";
            if (setStatus != null)
                setStatus("Ana kasaya bağlanılıyor…");

            JObject health;
            using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(8) })
            {
                var resp = await http.GetAsync(healthUrl).ConfigureAwait(true);
                string json = await resp.Content.ReadAsStringAsync().ConfigureAwait(true);
                if (!resp.IsSuccessStatusCode)
                    throw new Exception($"Ana kasaya ulaşılamadı (HTTP {(int)resp.StatusCode}). IP/port ve güvenlik duvarını kontrol edin.");
                // An empty body becomes an empty object, so later lookups yield null instead of
                // throwing.
                health = string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json);
            }

            // Only an explicit false blocks pairing; a missing or non-boolean storeOnline lets it
            // continue.
            if (health["storeOnline"]?.Type == JTokenType.Boolean &&
                !health["storeOnline"].Value<bool>())
                throw new InvalidOperationException(
                    "Port açık ama ana kasa köprüsü hazır değil. Ana PC’de Uzaktan Erişim → Bağlı olsun.");

            string storeId = health["firstStoreId"]?.ToString();
            // Falls back to the first "stores" entry when firstStoreId is absent or blank.
            if (string.IsNullOrWhiteSpace(storeId) && health["stores"] is JArray online && online.Count > 0)
                storeId = online[0]?.ToString();

            string healthCompany = health["companyName"]?.ToString() ?? health["CompanyName"]?.ToString();

            if (setStatus != null)
                setStatus("Ana kasadan onay bekleniyor (Admin giriş şifresi)…");

            // A new 32-hex-digit id without dashes ("N" format) is generated on every pairing
            // attempt.
            var deviceId = Guid.NewGuid().ToString("N");
            // A blank config is enough here because the API base URL is passed to the call
            // explicitly.
            var client = new DesktopClientApi(new DesktopClientConfig());
            var body = await client.PairLanAsync(api, deviceId, Environment.MachineName, storeId).ConfigureAwait(true);

            var resolved = new DesktopClientConfig
            {
                Enabled = true,
                ApiBaseUrl = api,
                StoreId = body["storeId"]?.ToString() ?? storeId,
                DeviceId = deviceId,
                DeviceToken = body["deviceToken"]?.ToString(),
                CompanyName = FirstNonEmpty(body["companyName"]?.ToString(), healthCompany),
                LocalHealthUrl = healthUrl,
                AppMode = FirstNonEmpty(health["appMode"]?.ToString(), body["appMode"]?.ToString()),
                RemoteSdfUncPath = "remote-api",
            };

            if (string.IsNullOrWhiteSpace(resolved.StoreId) || string.IsNullOrWhiteSpace(resolved.DeviceToken))
                throw new Exception("Eşleşme yanıtı eksik (storeId / deviceToken).");

            if (string.IsNullOrWhiteSpace(resolved.CompanyName))
                resolved.CompanyName = ip;

            return resolved;
        }

        /// <summary>
        /// Returns the first value that is not null or whitespace, trimmed, or null if there is
        /// none; (" ", " Acme ") gives "Acme".
        /// </summary>
        private static string FirstNonEmpty(params string[] values)
        {
            if (values == null) return null;
            foreach (var v in values)
            {
                if (!string.IsNullOrWhiteSpace(v)) return v.Trim();
            }

            return null;
        }
    }
}
