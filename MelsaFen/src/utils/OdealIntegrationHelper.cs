/*
 * Connects the point-of-sale to a remote card-terminal payment API: it turns cart lines or
 * account-payment lines into basket requests, pushes them to the terminal, and later decides
 * whether each basket was paid, cancelled or is still open. All HTTP goes through one shared
 * HttpClient via SendWithRetryAsync, and keys, base URL and webhook flags are read from database
 * settings on every access. A send takes the static semaphore, clears the device, posts the basket
 * and, on a 2044 error, rebuilds the items to VAT-compatible prices and posts once more. Status
 * comes from combining the basket list, the transaction report and a callback server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Configuration;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.Model.Api.Odeal;

namespace MelsaFen.utils
{
    /// <summary>
    /// Every member is static and the class keeps its shared state in static fields, so all callers
    /// in the process share one HTTP client, one basket semaphore, one outcome cache and one
    /// configuration-sync flag.
    /// </summary>
    public class OdealIntegrationHelper
    {
        /// <summary>
        /// One sale line handed to SendCurrentAccountPaymentAsync. Quantity and UnitGrossPrice are
        /// in currency units, not kuruş. VatPercent is the raw rate, passed through
        /// MapOdealVatRatio before use. Lines whose quantity is 0.0001 or less, or whose barcode is
        /// a discount code, are skipped when the basket is built.
        /// </summary>
        public sealed class OdealCariSaleLine
        {
            public string Name;
            public string Barcode;
            public double Quantity;
            public double UnitGrossPrice;
            public int VatPercent;
            public long TransactionId;
        }

        /// <summary>
        /// Returned by PaxPhysicalId when the ODEAL_PAXID setting is empty or cannot be read.
        /// </summary>
        public const string DefaultPaxPhysicalId = "PAX724001406";
        /// <summary>
        /// Returned by ExternalDeviceKey when the ODEAL_DEVICEKEY setting is empty or the database
        /// read throws. A basket sent with this value carries it in its externalDeviceKey field.
        /// </summary>
        public const string DefaultExternalDeviceKey = "YOUR_DEVICE_KEY";

        /// <summary>Tek bir HttpClient + tek bir SemaphoreSlim - Basket isteklerini sira ile isle.</summary>
        private static readonly HttpClient _sharedClient;
        /// <summary>
        /// A semaphore with one slot. SendCurrentAccountPaymentAsync and ProcessOdealPaymentAsync
        /// wait up to 25 seconds for it and return null if they do not get it. Holding it keeps one
        /// clear-device, send and 2044-retry sequence from interleaving with another, and keeps
        /// LastBasketPostError belonging to the send that just ran. It is released in a finally
        /// block.
        /// </summary>
        private static readonly SemaphoreSlim _basketSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Hosts whose ServicePoint has already been given a lease and idle timeout. Host names are
        /// compared without regard to case, and access is guarded by locking the set itself.
        /// </summary>
        private static readonly HashSet<string> _recycledHosts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Lock and three fields forming a one-entry cache for QueryPaymentOutcomeFastAsync: the
        /// last reference asked about, when it was asked, and what came back. The fields are read
        /// and written only inside this lock.
        /// </summary>
        private static readonly object _outcomeThrottleLock = new object();
        private static DateTime _lastFastOutcomeUtc = DateTime.MinValue;
        private static string _lastFastOutcomeRef;
        /// <summary>
        /// Starts as "NONE". A cached "NONE" is never handed back, so an unanswered query is always
        /// sent again.
        /// </summary>
        private static string _lastFastOutcomeValue = "NONE";

        /// <summary>
        /// Set by SendBasketAsync and the two payment methods: null after a successful post,
        /// otherwise a short text for the cashier. Callers look for "2044" in it right after a
        /// failed post to decide on the VAT-rule retry. The value is static, so it reflects the
        /// last send made by any caller.
        /// </summary>
        public static string LastBasketPostError { get; private set; }
        /// <summary>
        /// Cleared at the start of UpdateMerchantConfigurationAsync and filled with a readable
        /// reason when that method returns false.
        /// </summary>
        public static string LastConfigurationError { get; private set; }

        /// <summary>Şifre/anahtar alanı: "secretKey:" / "MerchantKey:" gibi etiketi siler, tırnak ve baş-son boşluk temizler.</summary>
        public static string NormalizeKeyInput(string raw)
        {
            // Empty or whitespace input gives an empty string. Worked example: the pasted text
            // "secretKey": "abc", is trimmed, and because it starts with a double quote but ends
            // with a comma the outer quotes are not stripped. The colon sits at index 11, inside
            // the allowed 1 to 23, and the text before it, with quotes trimmed, is secretKey. The
            // tail " "abc"," is then trimmed of spaces, commas and quotes, giving abc.
            if (string.IsNullOrWhiteSpace(raw))
                return "";
            string s = raw.Trim();
            if ((s.StartsWith("\"") && s.EndsWith("\"")) || (s.StartsWith("'") && s.EndsWith("'")))
                s = s.Substring(1, s.Length - 2).Trim();
            int colon = s.IndexOf(':');
            // A colon at index 0 or at 24 and beyond is not treated as a label, so values that
            // contain a colon further in are returned untouched apart from trimming.
            if (colon > 0 && colon < 24)
            {
                string head = s.Substring(0, colon).Trim().Trim('"', '\'');
                // The label is compared case-insensitively, so any casing of secretKey,
                // MerchantKey, externalDeviceKey or DeviceKey is removed. Any other label, or an
                // unknown word before the colon, leaves the whole string in place.
                if (head.Equals("secretKey", StringComparison.OrdinalIgnoreCase)
                    || head.Equals("SecretKey", StringComparison.OrdinalIgnoreCase)
                    || head.Equals("MerchantKey", StringComparison.OrdinalIgnoreCase)
                    || head.Equals("merchantKey", StringComparison.OrdinalIgnoreCase)
                    || head.Equals("externalDeviceKey", StringComparison.OrdinalIgnoreCase)
                    || head.Equals("DeviceKey", StringComparison.OrdinalIgnoreCase))
                {
                    s = s.Substring(colon + 1).Trim().Trim(',', ' ', '"', '\'');
                }
            }

            return s.Trim();
        }

        /// <summary>
        /// The static constructor runs once, before any member is used. ServicePointManager
        /// settings apply to the whole application domain, not only to this client: at most 10
        /// connections per host, and TLS 1.2 as the only protocol. If setting them throws, the
        /// client is still created, so _sharedClient is not left null.
        /// </summary>
        static OdealIntegrationHelper()
        {
            try
            {
                ServicePointManager.DefaultConnectionLimit = 10;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                _sharedClient = new HttpClient();
                // A 30-second timeout. When it expires HttpClient throws a TaskCanceledException,
                // which is an OperationCanceledException, so IsTimeoutException recognises it.
                _sharedClient.Timeout = TimeSpan.FromSeconds(30);
            }
            catch
            {
                _sharedClient = new HttpClient();
                _sharedClient.Timeout = TimeSpan.FromSeconds(30);
            }
        }
        // ====================================================================
        // SHARED HTTP CLIENT + RETRY
        // ====================================================================

        private static HttpRequestMessage CreateRequest(HttpMethod method, string url)
        {
            // Builds a fresh request each time. SecretKey and MerchantKey are read from the
            // database on every call, so keys changed in settings apply to the next request. It is
            // called inside the request factories passed to SendWithRetryAsync because a sent
            // HttpRequestMessage cannot be sent again.
            var request = new HttpRequestMessage(method, url);
            request.Headers.Add("X-ODEAL-SECRET-KEY", SecretKey);
            request.Headers.Add("X-ODEAL-MERCHANT-KEY", MerchantKey);
            return request;
        }

        /// <summary>
        /// Host başına bir kez bağlantı ömrünü sınırlar; bozuk kalan keep-alive bağlantılarının
        /// yeniden kullanılmasını önler.
        /// </summary>
        private static void EnsureConnectionRecycling(Uri uri)
        {
            // The first request to a host sets a 60-second connection lease and a 55-second idle
            // limit on its ServicePoint. The Add under the lock makes sure this happens once per
            // host. The host stays marked even if FindServicePoint or the assignments throw, and
            // that error is swallowed.
            if (uri == null) return;
            lock (_recycledHosts)
            {
                if (!_recycledHosts.Add(uri.Host)) return;
            }
            try
            {
                var sp = ServicePointManager.FindServicePoint(uri);
                sp.ConnectionLeaseTimeout = 60000; // 60s max bağlantı ömrü
                sp.MaxIdleTime = 55000;            // 55s boşta kalan bağlantıyı kapat
            }
            catch { }
        }

        private static bool IsConnectionException(Exception ex)
        {
            // Walks the exception and its whole InnerException chain. A match anywhere, for
            // example a SocketException wrapped in an IOException wrapped in an
            // HttpRequestException, makes the failure count as a connection error that
            // SendWithRetryAsync may retry.
            for (var cur = ex; cur != null; cur = cur.InnerException)
            {
                if (cur is HttpRequestException) return true;
                if (cur is System.Net.Sockets.SocketException) return true;
                if (cur is IOException) return true;
                if (cur is WebException) return true;
            }
            return false;
        }

        private static bool IsTimeoutException(Exception ex)
        {
            // OperationCanceledException also covers TaskCanceledException, which is how a
            // HttpClient timeout shows up, so this reports a timeout anywhere in the chain.
            for (var cur = ex; cur != null; cur = cur.InnerException)
                if (cur is OperationCanceledException) return true;
            return false;
        }

        /// <summary>
        /// Bağlantı / TLS reset / timeout hatalarını en fazla 3 denemeyle kurtarır.
        /// Kalıcı hatalarda null döner.
        /// </summary>
        private static async Task<HttpResponseMessage> SendWithRetryAsync(
            Func<HttpRequestMessage> requestFactory,
            string opName,
            bool retryOnTimeout)
        {
            // Makes up to 3 attempts. A null result means no HTTP response was obtained; a
            // non-null result may still carry an error status, because on the third attempt any
            // status is returned as it is. The caller owns the returned response. Waits are 350 ms
            // after the first failure and 700 ms after the second.
            Exception lastEx = null;
            for (int attempt = 1; attempt <= 3; attempt++)
            {
                try
                {
                    // A new request is built on every attempt, because HttpClient refuses to send
                    // the same HttpRequestMessage twice.
                    var req = requestFactory();
                    EnsureConnectionRecycling(req.RequestUri);
                    var resp = await _sharedClient.SendAsync(req);
                    int status = (int)resp.StatusCode;
                    // Status 429, 502, 503 and 504 are retried for every operation. 500 and 408
                    // are retried only when retryOnTimeout is true. SendBasketAsync passes false,
                    // so a 500 reaches it at once and it applies its own check of the body text.
                    bool transientHttp = status == 429 || status == 502 || status == 503 || status == 504;
                    bool serverError = status == 500;
                    bool timeout408 = status == 408;
                    if ((transientHttp || (retryOnTimeout && (serverError || timeout408))) && attempt < 3)
                    {
                        Logger.Error("OdealRetry", $"{opName}: HTTP {status} — deneme {attempt}/{3}, tekrar denenecek.");
                        // The discarded response is disposed before waiting so its connection is
                        // released.
                        resp.Dispose();
                        await Task.Delay(350 * attempt);
                        continue;
                    }
                    return resp;
                }
                catch (Exception ex)
                {
                    lastEx = ex;
                    // Connection-type exceptions are always retried. Timeouts are retried only
                    // with retryOnTimeout; otherwise, as for a basket POST, a timeout ends the
                    // call at once with null and the POST is not sent a second time from here.
                    bool retryable = IsConnectionException(ex) || (retryOnTimeout && IsTimeoutException(ex));
                    if (!retryable)
                    {
                        Logger.Error("OdealSend", $"{opName}: kalıcı hata: {ex.Message}");
                        return null;
                    }
                    Logger.Error("OdealRetry", $"{opName}: deneme {attempt}/{3} hata ({ex.Message}) — bağlantı yenilenip tekrar denenecek.");
                    // No wait after the third failure; the loop ends and the final summary is
                    // logged.
                    if (attempt < 3) await Task.Delay(350 * attempt);
                }
            }
            if (lastEx != null)
                Logger.Error("OdealSend", $"{opName}: {3} deneme sonrası başarısız: {lastEx.Message}");
            return null;
        }

        /// <summary>
        /// Reads an appSettings entry from the application configuration file. Both a missing or
        /// empty value and a read that throws give the fallback.
        /// </summary>
        private static string GetAppConfig(string key, string fallback)
        {
            try
            {
                string v = System.Configuration.ConfigurationManager.AppSettings[key];
                return string.IsNullOrEmpty(v) ? fallback : v;
            }
            catch { return fallback; }
        }

        /// <summary>
        /// Creates a new DBOperations for every read, with no caching, so each access to SecretKey,
        /// BaseUrl, ExternalDeviceKey or the callback flags is a separate database call. An empty
        /// value and any exception both give the fallback, so a database outage makes these
        /// properties return their default literals rather than fail.
        /// </summary>
        private static string GetDbSetting(string key, string fallback)
        {
            try
            {
                var db = new DBOperations();
                string v = db.GetSetting(key);
                return string.IsNullOrEmpty(v) ? fallback : v;
            }
            catch { return fallback; }
        }

        /// <summary>
        /// Read from the database on every access; see GetDbSetting for the fallback rule.
        /// </summary>
        public static string PaxPhysicalId => GetDbSetting("ODEAL_PAXID", DefaultPaxPhysicalId);
        /// <summary>
        /// Read on every access. Each request factory that adds the externalDeviceKey header reads
        /// it again, so a key saved between retries is picked up on the next attempt.
        /// </summary>
        public static string ExternalDeviceKey => GetDbSetting("ODEAL_DEVICEKEY", DefaultExternalDeviceKey);

        /// <summary>
        /// Setting that stores when the device key was last entered, as an ISO 8601 round-trip UTC
        /// string written by MarkDeviceKeyUpdatedNow.
        /// </summary>
        private const string DeviceKeyLastUpdatedSetting = "ODEAL_DEVICEKEY_LASTUPDATED";
        /// <summary>Kasiyere yaklaşan yenileme uyarısı için eşik (saat).</summary>
        public const double DeviceKeyRenewalWarningHours = 36.0;

        /// <summary>
        /// Stores the current UTC time with the "o" format and invariant culture, so
        /// GetDeviceKeyLastUpdatedUtc can read it back without depending on the local culture. A
        /// database error is logged and swallowed, and the logger call is itself wrapped so a
        /// logging failure cannot escape either.
        /// </summary>
        public static void MarkDeviceKeyUpdatedNow()
        {
            try
            {
                var db = new DBOperations();
                db.UpdateSetting(DeviceKeyLastUpdatedSetting,
                    DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
            }
            catch (Exception ex)
            {
                try { Logger.Error("OdealDeviceKey:MarkUpdated", ex.Message); } catch { }
            }
        }

        public static DateTime? GetDeviceKeyLastUpdatedUtc()
        {
            try
            {
                var db = new DBOperations();
                string raw = db.GetSetting(DeviceKeyLastUpdatedSetting);
                if (string.IsNullOrWhiteSpace(raw)) return null;
                // AssumeUniversal with AdjustToUniversal reads a value without an offset as UTC
                // and converts one with an offset to UTC; strings written with "o" end in Z and
                // come back unchanged. An empty, unparsable or unreadable value gives null.
                if (DateTime.TryParse(raw, CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var dt))
                    return dt.ToUniversalTime();
            }
            catch { }
            return null;
        }

        /// <summary>Son «Anahtarları Gir»den beri geçen süre (saat). Kayıt yoksa null.</summary>
        public static double? GetDeviceKeyAgeHours()
        {
            // Null when nothing has been recorded. Otherwise, for example, a key stored at 08:00
            // UTC and checked at 20:00 UTC the next day gives 36.0 hours.
            var last = GetDeviceKeyLastUpdatedUtc();
            if (last == null) return null;
            return (DateTime.UtcNow - last.Value).TotalHours;
        }

        public static bool IsDeviceKeyDueForRenewal()
        {
            // False when the integration is disabled, when that check throws, or when no timestamp
            // is stored. Otherwise true once the age reaches DeviceKeyRenewalWarningHours: 36.0
            // hours gives true and 35.9 gives false.
            try { if (!PosIntegrationConfig.IsOdealEnabled()) return false; }
            catch { return false; }

            var age = GetDeviceKeyAgeHours();
            if (age == null) return false;
            return age.Value >= DeviceKeyRenewalWarningHours;
        }

        /// <summary>Kasiyer ekranında gösterilecek kısa metin (tarih + yaş).</summary>
        public static string GetDeviceKeyAgeDisplayText()
        {
            // Returns "Henüz kaydedilmedi" when no timestamp is stored. Otherwise the stored UTC
            // time is shown in local time, followed by the age: under 1 hour gives "az önce",
            // under 24 hours the whole hours (5.7 gives 5), and above that whole days (30 hours
            // gives 30/24 = 1.25, shown as 1).
            var utc = GetDeviceKeyLastUpdatedUtc();
            if (utc == null) return "Henüz kaydedilmedi";

            double hours = (DateTime.UtcNow - utc.Value).TotalHours;
            string local = utc.Value.ToLocalTime().ToString("dd.MM.yyyy HH:mm");
            if (hours < 1)
                return $"{local} (az önce)";
            if (hours < 24)
                return $"{local} ({(int)hours} saat önce)";
            return $"{local} ({(int)(hours / 24)} gün önce)";
        }

        /// <summary>
        /// Both keys are read from the database on every access and sent as the X-ODEAL-SECRET-KEY
        /// and X-ODEAL-MERCHANT-KEY headers by CreateRequest. An empty setting sends the fallback
        /// literal.
        /// </summary>
        private static string SecretKey =>
            GetDbSetting("ODEAL_SECRETKEY", "YOUR_ODEAL_SECRET_KEY");
        private static string MerchantKey =>
            GetDbSetting("ODEAL_MERCHANTKEY", "YOUR_ODEAL_MERCHANT_KEY");
        private static string BaseUrl
        {
            get
            {
                // If the rewrite back to the database fails, the error is logged but the corrected
                // URL is still returned, so requests go to the corrected host. In that case the
                // rewrite is tried again on the next access, because the stored value has not
                // changed.
                string url = GetDbSetting("ODEAL_BASEURL", "https://stage.odealapp.com/api/v1");
                // Self-heal: eski kurulumlarda yanlis prod URL (api.odeal.io) kayitliydi — api.odeal.com'a duzelt.
                // DB'de de otomatik duzelt + logla.
                if (!string.IsNullOrEmpty(url) && url.IndexOf("api.odeal.io", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string fixedUrl = url.Replace("api.odeal.io", "api.odeal.com");
                    try
                    {
                        var db = new DBOperations();
                        db.UpdateSetting("ODEAL_BASEURL", fixedUrl);
                        Logger.Info("OdealBaseUrlMigration", "Hatalı prod URL (api.odeal.io) tespit edildi -> doğru adrese (api.odeal.com) otomatik düzeltildi: " + fixedUrl);
                    }
                    catch (Exception ex) { Logger.Error("OdealBaseUrlMigration", ex.Message); }
                    return fixedUrl;
                }
                return url;
            }
        }

        /// <summary>
        /// JSON object file in the application's base directory that maps a transaction id, written
        /// as a string, to the basket reference code sent for it.
        /// </summary>
        private static string RefMapPath => System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "odeal_refs.json");

        /// <summary>Ödeal log/config dosyaları — önce kurulum dizini, olmazsa yazılabilir yedekler.</summary>
        public static string LastLogDirectory { get; private set; }

        /// <summary>
        /// Kurulum dizininde izin hatası olsa bile log yazmak için sırayla dener.
        /// </summary>
        public static string ResolveLogDirectory()
        {
            // Tries the base directory, then a folder under local application data, then the temp
            // folder. A candidate counts only if a probe file can be written there and deleted, so
            // a read-only install folder falls through to the next one. The check runs on every
            // call, including every WriteLogFile and AppendLogFile, because the result in
            // LastLogDirectory is only recorded, never reused.
            string[] candidates = new[]
            {
                AppDomain.CurrentDomain.BaseDirectory ?? "",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TrendPOS", "Logs"),
                Path.GetTempPath()
            };
            foreach (var dir in candidates)
            {
                if (string.IsNullOrWhiteSpace(dir)) continue;
                try
                {
                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);
                    string probe = Path.Combine(dir, ".trendpos_write_probe");
                    File.WriteAllText(probe, "1");
                    File.Delete(probe);
                    LastLogDirectory = dir;
                    return dir;
                }
                catch { /* sonraki aday */ }
            }
            // If every probe fails, the temp path is returned without a write check.
            LastLogDirectory = Path.GetTempPath();
            return LastLogDirectory;
        }

        public static string GetLogFilePath(string fileName)
        {
            // A null file name becomes odeal.log.
            return Path.Combine(ResolveLogDirectory(), fileName ?? "odeal.log");
        }

        /// <summary>
        /// Overwrites the file, so logs written this way, such as odeal_request.log and
        /// odeal_poll.log, hold only the most recent content. AppendLogFile is used where history
        /// is wanted. A null content writes an empty file, and any I/O error is swallowed.
        /// </summary>
        public static void WriteLogFile(string fileName, string content)
        {
            try
            {
                File.WriteAllText(GetLogFilePath(fileName), content ?? "");
            }
            catch { }
        }

        public static void AppendLogFile(string fileName, string content)
        {
            try
            {
                // Appends without adding separators; callers put their own timestamps and "---"
                // lines into the content.
                File.AppendAllText(GetLogFilePath(fileName), content ?? "");
            }
            catch { }
        }

        /// <summary>
        /// Reads the whole map, sets or replaces the entry for this transaction id and writes the
        /// whole file back. If the file holds invalid JSON, LoadRefMap throws, the error is
        /// swallowed here and nothing is saved.
        /// </summary>
        private static void SaveRefCode(long tid, string refCode)
        {
            try
            {
                var map = LoadRefMap();
                map[tid.ToString()] = refCode;
                System.IO.File.WriteAllText(RefMapPath, JsonConvert.SerializeObject(map));
            }
            catch { }
        }

        /// <summary>
        /// Returns the stored reference code, or the transaction id as text when there is no entry
        /// or the file cannot be read.
        /// </summary>
        public static string GetRefCode(long tid)
        {
            try
            {
                var map = LoadRefMap();
                if (map.TryGetValue(tid.ToString(), out var r))
                    return r;
            }
            catch { }
            return tid.ToString();
        }

        /// <summary>Ödeal referenceCode'dan TRANSACTIONID'yi bulur.</summary>
        public static long? FindTidByRefCode(string refCode)
        {
            // Tries each lookup variant of the given code in turn, for example the full X_55 first
            // and then X when the underscore is past index 4, and scans the whole map for each
            // one. Stored values are trimmed and compared case-insensitively. The first entry
            // whose key parses to a positive long wins; empty input, an empty map or an unreadable
            // file gives null.
            if (string.IsNullOrWhiteSpace(refCode))
                return null;
            try
            {
                var map = LoadRefMap();
                if (map == null || map.Count == 0)
                    return null;
                foreach (var variant in RefCodeLookupVariants(refCode))
                {
                    foreach (var kv in map)
                    {
                        if (!string.IsNullOrWhiteSpace(kv.Value)
                            && string.Equals(kv.Value.Trim(), variant, StringComparison.OrdinalIgnoreCase)
                            && long.TryParse(kv.Key, out long tid)
                            && tid > 0)
                            return tid;
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// A missing file gives an empty map, and so does a file containing JSON null. Malformed
        /// JSON throws to the caller; every caller in this class catches it.
        /// </summary>
        private static Dictionary<string, string> LoadRefMap()
        {
            if (!System.IO.File.Exists(RefMapPath))
                return new Dictionary<string, string>();
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(System.IO.File.ReadAllText(RefMapPath))
                ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// Posts one basket and reports how it went: the success response, the last failing
        /// response with LastBasketPostError set from SummarizeOdealError, or null with
        /// LastBasketPostError describing the connection failure or exception. Up to 2 sends are
        /// made. The second happens only when the first returns 500 with one of three timeout-like
        /// phrases in the body. The response content has already been read into memory by
        /// HttpClient, so callers can read it again.
        /// </summary>
        public static async Task<HttpResponseMessage> SendBasketAsync(OdealBasketRequest request)
        {
            try
            {
                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };
                // Null properties are left out of the JSON, so optional parts such as ReceiptInfo
                // disappear when not set.
                string json = JsonConvert.SerializeObject(request, settings);
                // A null base URL becomes an empty string, and trailing slashes are trimmed so the
                // path is joined with exactly one slash.
                string cleanBaseUrl = (BaseUrl ?? "").TrimEnd('/');
                string url = $"{cleanBaseUrl}/basket";
                // The request log is overwritten on every send, so it shows only the latest
                // basket.
                WriteLogFile("odeal_request.log", json);
                Logger.Info("OdealSend", $"Basket gönderiliyor: {url}");

                HttpResponseMessage response = null;
                string respBody = null;
                const int maxSendAttempts = 2;
                for (int attempt = 1; attempt <= maxSendAttempts; attempt++)
                {
                    // The factory puts the same JSON into a fresh request each time, because
                    // SendWithRetryAsync may call it up to 3 times.
                    response = await SendWithRetryAsync(() =>
                    {
                        var req = CreateRequest(HttpMethod.Post, url);
                        req.Content = new StringContent(json, Encoding.UTF8, "application/json");
                        return req;
                    }, "SendBasket", retryOnTimeout: false);
                    if (response == null)
                    {
                        Logger.Error("OdealSendBasket", "Sepet gönderilemedi (bağlantı hatası, tüm denemeler başarısız).");
                        LastBasketPostError = "Bağlantı hatası — Ödeal sunucusuna ulaşılamadı.";
                        return null;
                    }

                    // The body is read here for the response log and for SummarizeOdealError.
                    // Because HttpClient buffers the content, reading it again later gives the
                    // same text.
                    respBody = await response.Content.ReadAsStringAsync();
                    WriteLogFile("odeal_response.log", $"[{DateTime.Now:HH:mm:ss}] Status={response.StatusCode}\r\n{respBody}");

                    Logger.Info("OdealSend", $"Response: {response.StatusCode} (deneme {attempt}/{maxSendAttempts})");

                    if (response.IsSuccessStatusCode)
                    {
                        LastBasketPostError = null;
                        return response;
                    }

                    // Treated as a temporary server-side fault: HTTP 500 whose body contains "Read
                    // timed out", "subscription" or "undefined message key", matched
                    // case-insensitively. A 500 without these phrases is not sent again.
                    bool kacTimeout = response.StatusCode == HttpStatusCode.InternalServerError
                        && respBody != null
                        && (respBody.IndexOf("Read timed out", StringComparison.OrdinalIgnoreCase) >= 0
                            || respBody.IndexOf("subscription", StringComparison.OrdinalIgnoreCase) >= 0
                            || respBody.IndexOf("undefined message key", StringComparison.OrdinalIgnoreCase) >= 0);
                    // Only the first attempt can wait and retry. If the second attempt meets the
                    // same 500, the loop breaks and that response is summarised and returned.
                    if (kacTimeout && attempt < maxSendAttempts)
                    {
                        Logger.Error("OdealSendBasket", $"Ödeal internal timeout (deneme {attempt}/{maxSendAttempts}) — 1.5sn sonra tekrar denenecek.");
                        response.Dispose();
                        await Task.Delay(1500);
                        continue;
                    }
                    break;
                }

                LastBasketPostError = SummarizeOdealError(response, respBody);
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error("OdealSendBasket", ex.Message);
                LastBasketPostError = "Beklenmedik hata: " + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Hata yanıtından kullanıcıya gösterilecek sade bir özet çıkarır.
        /// </summary>
        private static string SummarizeOdealError(HttpResponseMessage resp, string body)
        {
            try
            {
                // A null response gives a fixed text. Otherwise the body is parsed as JSON, taking
                // userMessage or else message, and a numeric code. Example: a body
                // {"code":2044,"userMessage":"x"} gives "Ödeal kodu 2044: x", and that "2044" is
                // what the payment methods search for. A body that is not JSON or has no message
                // gives the HTTP status with a pointer to the response log.
                if (resp == null) return "Ödeal yanıt vermedi.";
                int http = (int)resp.StatusCode;
                string userMsg = null;
                int? code = null;

                if (!string.IsNullOrWhiteSpace(body))
                {
                    try
                    {
                        var obj = JObject.Parse(body);
                        userMsg = obj["userMessage"]?.ToString() ?? obj["message"]?.ToString();
                        if (obj["code"] != null && int.TryParse(obj["code"].ToString(), out int c)) code = c;
                    }
                    catch { /* JSON değilse olduğu gibi aktar */ }
                }

                if (!string.IsNullOrEmpty(userMsg))
                {
                    // The same three phrases that SendBasketAsync treats as temporary are shown as
                    // a generic "try again in a few seconds" text, and the code number is left
                    // out.
                    if (userMsg.IndexOf("Read timed out", StringComparison.OrdinalIgnoreCase) >= 0
                        || userMsg.IndexOf("subscription", StringComparison.OrdinalIgnoreCase) >= 0
                        || userMsg.IndexOf("undefined message key", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return "Ödeal sunucusu geçici olarak yanıt veremedi (subscription servisi zaman aşımı). " +
                               "Lütfen birkaç saniye sonra tekrar deneyin.";
                    }
                }

                if (!string.IsNullOrEmpty(userMsg))
                    return (code.HasValue ? $"Ödeal kodu {code.Value}: " : "Ödeal: ") + userMsg;
                return $"Ödeal HTTP {http} yanıtı (detay için odeal_response.log).";
            }
            catch { return "Ödeal yanıtı çözümlenemedi (detay için odeal_response.log)."; }
        }

        /// <summary>KDV oranına göre kuruş böleni (%1 → 101, %10 → 11, %20 → 6).</summary>
        private static int OdealVatDivisor(int vat)
        {
            // The gross price in kuruş must be a multiple of this divisor for the VAT split to
            // come out in whole kuruş. At 20% the gross is net × 6/5, so the net is whole only
            // when the gross is divisible by 6: 120 kuruş gives net 100 and VAT 20. For 10% the
            // gross is net × 11/10, and for 1% it is net × 101/100. Any other rate gives 1, which
            // means no constraint.
            switch (vat)
            {
                case 1: return 101;
                case 10: return 11;
                case 20: return 6;
                default: return 1;
            }
        }

        private static decimal ToMoneyDecimal(double amount)
        {
            // Rounds to whole kuruş away from zero, sets negative amounts to 0 and returns a
            // decimal. Example: 7.125 gives 712.5 kuruş, rounded to 713, returned as 7.13; -3.20
            // gives 0.00.
            long kurus = (long)Math.Round(amount * 100.0, 0, MidpointRounding.AwayFromZero);
            if (kurus < 0L)
                kurus = 0L;
            return kurus / 100.0m;
        }

        /// <summary>
        /// Example at 10% VAT: 2.20 is 220 kuruş, and 220 % 11 = 0, so it complies; 2.25 is 225
        /// kuruş, 225 % 11 = 5, so it does not. Rates without a divisor always comply, and a
        /// negative amount never does.
        /// </summary>
        private static bool IsVatKurusCompliant(double gross, int vat)
        {
            int d = OdealVatDivisor(vat);
            if (d <= 1) return true;
            long kurus = (long)Math.Round(gross * 100.0, 0, MidpointRounding.AwayFromZero);
            if (kurus < 0L) return false;
            return kurus % d == 0L;
        }

        /// <summary>KDV-kuruş kuralına uyan en küçük brüt tutar.</summary>
        private static double MinVatCompliantGross(int vat)
        {
            // The smallest price that passes IsVatKurusCompliant: 0.06 at 20%, 0.11 at 10%, 1.01
            // at 1%, and 0.01 for any other rate.
            int d = OdealVatDivisor(vat);
            if (d <= 1) return 0.01;
            return d / 100.0;
        }

        private static double SnapGrossToVatFloor(double gross, int vat)
        {
            // Rounds the price down to the nearest compliant kuruş amount. Example at 20%: 10.00
            // is 1000 kuruş, 1000 % 6 = 4, so the result is 996 kuruş, 9.96. A small positive
            // price that floors to zero is raised to one divisor instead: 0.04 at 20% becomes
            // 0.06, and at a rate without a divisor it becomes 0.01. Prices below 0.005 give 0.
            long kurus = (long)Math.Round(gross * 100.0, 0, MidpointRounding.AwayFromZero);
            int d = OdealVatDivisor(vat);
            if (d > 1)
                kurus -= kurus % d;
            if (kurus < 0L)
                kurus = 0L;
            if (kurus > 0L && d > 1 && kurus < d)
                kurus = d;
            else if (kurus == 0L && gross >= 0.005)
                kurus = d > 1 ? d : 1L;
            return kurus / 100.0;
        }

        private static bool IsBalancingAdjustmentItem(OdealItem it)
        {
            // Adjustment rows are recognised only by their product reference code, ADJ or
            // YUVARLAMA in any casing. AddYuvarlamaItem creates rows with ADJ.
            string rc = it?.Product?.ReferenceCode;
            if (string.IsNullOrEmpty(rc)) return false;
            return string.Equals(rc, "ADJ", StringComparison.OrdinalIgnoreCase)
                || string.Equals(rc, "YUVARLAMA", StringComparison.OrdinalIgnoreCase);
        }

        private static void RemoveYuvarlamaItems(OdealBasketRequest req, List<int> itemVats)
        {
            if (req?.Items == null) return;
            // Walks backwards so removing a row does not shift the rows still to be checked. The
            // VAT entry at the same index is removed too, which keeps itemVats aligned with Items;
            // the rebuild and fold code depend on that alignment.
            for (int i = req.Items.Count - 1; i >= 0; i--)
            {
                if (!IsBalancingAdjustmentItem(req.Items[i])) continue;
                req.Items.RemoveAt(i);
                if (itemVats != null && i < itemVats.Count) itemVats.RemoveAt(i);
            }
        }

        /// <summary>Kalan farkı son ürün adıyla KDV0 "ADJ" kalemi olarak ekler.</summary>
        private static void AddYuvarlamaItem(OdealBasketRequest req, List<int> itemVats, decimal delta)
        {
            // Does nothing for a missing item list or a delta under 0.01, so negative deltas are
            // never added as rows. The new row has VAT 0, which has no kuruş divisor, so any
            // amount is accepted. It takes the name of the last ordinary item cut to 20
            // characters, or a single space if there is none, and a 0 is appended to itemVats to
            // keep the lists parallel.
            if (req?.Items == null || delta < 0.01m) return;
            string productName = null;
            for (int i = req.Items.Count - 1; i >= 0; i--)
            {
                if (IsBalancingAdjustmentItem(req.Items[i])) continue;
                productName = req.Items[i]?.Product?.Name;
                break;
            }
            if (string.IsNullOrWhiteSpace(productName))
                productName = " ";
            else if (productName.Length > 20)
                productName = productName.Substring(0, 20);
            req.Items.Add(new OdealItem
            {
                Quantity = 1m,
                Product = new OdealProduct
                {
                    UnitCode = "C62",
                    Name = productName,
                    ReferenceCode = "ADJ",
                    Price = new OdealProductPrice { GrossPrice = delta, VatRatio = 0, SctRatio = 0 }
                }
            });
            if (itemVats != null) itemVats.Add(0);
        }

        private static bool TryFoldDeltaIntoProduct(OdealBasketRequest req, List<int> itemVats, double delta,
            bool preferVatZero, bool requireVatCompliant)
        {
            // Returns false for an empty basket. A delta under half a kuruş counts as already
            // balanced and returns true without changes. The target is the last non-adjustment
            // item with VAT 0 or less when preferVatZero is set and one exists, otherwise the last
            // non-adjustment item.
            if (req?.Items == null || req.Items.Count == 0) return false;
            if (Math.Abs(delta) < 0.005) return true;
            int target = -1;
            if (preferVatZero && itemVats != null)
            {
                for (int i = req.Items.Count - 1; i >= 0; i--)
                {
                    if (IsBalancingAdjustmentItem(req.Items[i])) continue;
                    if (i < itemVats.Count && itemVats[i] <= 0) { target = i; break; }
                }
            }
            if (target < 0)
            {
                for (int i = req.Items.Count - 1; i >= 0; i--)
                {
                    if (IsBalancingAdjustmentItem(req.Items[i])) continue;
                    target = i; break;
                }
            }
            if (target < 0) return false;
            var item = req.Items[target];
            if (item?.Product?.Price == null) return false;
            // The delta is spread over the quantity, and a quantity of 0 is treated as 1. Example:
            // unit 5.00, quantity 2, delta +0.10 gives 5.05, so the line grows by 0.10. With unit
            // 3.33, quantity 3 and delta +0.01 the new unit rounds back to 3.33, so nothing
            // changes; callers re-add the lines afterwards when they need the true remainder.
            decimal qty = item.Quantity == 0 ? 1m : item.Quantity;
            double newGross = Math.Round(
                (double)item.Product.Price.GrossPrice + (double)delta / (double)qty,
                2, MidpointRounding.AwayFromZero);
            if (newGross < 0.01) newGross = 0.01;
            // The VAT rate comes from the parallel list when it has an entry for the target,
            // otherwise from the item's own VatRatio.
            int ratio = itemVats != null && target < itemVats.Count ? itemVats[target] : item.Product.Price.VatRatio;
            // With requireVatCompliant, a new price that breaks the kuruş rule is rejected and the
            // item is left untouched, so the caller can fall back to an adjustment row.
            if (requireVatCompliant && ratio > 0 && !IsVatKurusCompliant(newGross, ratio))
                return false;
            item.Product.Price.GrossPrice = ToMoneyDecimal(newGross);
            return true;
        }

        private static bool ItemsViolateVatKurusRule(OdealBasketRequest req, List<int> itemVats)
        {
            // Reports true as soon as one item's unit price breaks the VAT kuruş rule, or its
            // quantity times unit price has more than two decimals. Example: quantity 0.5 at 3.33
            // gives 1.665, which is not a whole kuruş.
            if (req?.Items == null) return false;
            for (int i = 0; i < req.Items.Count; i++)
            {
                var it = req.Items[i];
                if (it?.Product?.Price == null) continue;
                int vat = itemVats != null && i < itemVats.Count ? itemVats[i] : it.Product.Price.VatRatio;
                if (!IsVatKurusCompliant((double)it.Product.Price.GrossPrice, vat)) return true;
                decimal line = it.Quantity * it.Product.Price.GrossPrice;
                if (line != Math.Round(line, 2, MidpointRounding.AwayFromZero)) return true;
            }
            return false;
        }

        /// <summary>2044 yedeği — ondalık miktarı tek adede çevirir, fiyatları KDV-kuruş kuralına oturtur ve farkı ürünlere yedirir.</summary>
        private static bool TryRebuildItemsForVatRule(OdealBasketRequest req, List<int> itemVats, double lockedTotal)
        {
            // Removes earlier adjustment rows first, so repeated calls do not stack them. Each
            // price is then rounded down to a compliant value and the remainder is moved toward
            // lockedTotal. Example: one 20% item, quantity 1 at 10.00, target 10.00. The price
            // snaps to 9.96, leaving 0.04. Putting that back on the item gives 10.00, which fails
            // the rule, so a 0.04 ADJ row with VAT 0 is added instead. Returns false when an
            // overshoot cannot be removed or anything throws.
            try
            {
                if (req?.Items == null || req.Items.Count == 0) return false;
                RemoveYuvarlamaItems(req, itemVats);
                double sum = 0;
                for (int i = 0; i < req.Items.Count; i++)
                {
                    var it = req.Items[i];
                    // A missing VAT entry is treated as 0, which has no divisor, so that item's
                    // price only gets rounded.
                    int vat = itemVats != null && i < itemVats.Count ? itemVats[i] : 0;
                    double q = (double)it.Quantity;
                    bool decimalQty = Math.Abs(q - Math.Round(q)) > 0.0001;
                    double orig = (double)it.Product.Price.GrossPrice;
                    // A fractional quantity, for example 1.25 kg, cannot be multiplied by a
                    // compliant unit price and still give whole kuruş. So the line total, such as
                    // 1.25 × 8.00 = 10.00, becomes the unit price at quantity 1 and is then
                    // snapped: at 20% that gives 9.96.
                    if (decimalQty)
                    {
                        double raw = Math.Round(q * orig, 2, MidpointRounding.AwayFromZero);
                        double unit = SnapGrossToVatFloor(raw, vat);
                        // A line that had a real value is never left below the smallest compliant
                        // price. This can push the sum above the target, which the
                        // negative-remainder branch below handles.
                        if (unit < MinVatCompliantGross(vat) && raw >= 0.01)
                            unit = MinVatCompliantGross(vat);
                        it.Quantity = 1m;
                        it.Product.Price.GrossPrice = ToMoneyDecimal(unit);
                        sum += unit;
                    }
                    else
                    {
                        double unit = SnapGrossToVatFloor(orig, vat);
                        if (unit < MinVatCompliantGross(vat) && orig >= 0.01)
                            unit = MinVatCompliantGross(vat);
                        it.Product.Price.GrossPrice = ToMoneyDecimal(unit);
                        sum += q * unit;
                    }
                }
                sum = Math.Round(sum, 2, MidpointRounding.AwayFromZero);
                // Because snapping only rounds down, the remainder is usually zero or positive. It
                // goes negative only when the minimum-price bumps added more than the flooring
                // removed.
                double remain = Math.Round(lockedTotal - sum, 2, MidpointRounding.AwayFromZero);
                if (remain <= -0.01)
                {
                    // First tries to take the excess from a VAT-0 item, or else the last item,
                    // while keeping the price compliant. If that fails, the last item's price is
                    // lowered by the excess per unit, snapped down and held at the minimum. That
                    // can leave it under target, and the positive branch below then tops it up.
                    if (!TryFoldDeltaIntoProduct(req, itemVats, remain, preferVatZero: true, requireVatCompliant: true))
                    {
                        int folded = req.Items.Count - 1;
                        if (folded < 0) return false;
                        var it = req.Items[folded];
                        double qty = (double)(it.Quantity == 0 ? 1 : it.Quantity);
                        double newGross = Math.Round((double)it.Product.Price.GrossPrice + (remain / qty),
                            2, MidpointRounding.AwayFromZero);
                        int vat = itemVats != null && folded < itemVats.Count ? itemVats[folded] : 0;
                        newGross = SnapGrossToVatFloor(Math.Max(newGross, 0.0), vat);
                        if (newGross < MinVatCompliantGross(vat)) newGross = MinVatCompliantGross(vat);
                        it.Product.Price.GrossPrice = ToMoneyDecimal(newGross);
                    }
                    // Adds up the result again from the items themselves, because the forced
                    // adjustment may not remove the exact excess. If it is still over by a kuruş
                    // or more, the rebuild is reported as failed.
                    sum = 0;
                    foreach (var it in req.Items)
                        sum += (double)it.Quantity * (double)it.Product.Price.GrossPrice;
                    sum = Math.Round(sum, 2, MidpointRounding.AwayFromZero);
                    remain = Math.Round(lockedTotal - sum, 2, MidpointRounding.AwayFromZero);
                    if (remain <= -0.01) return false;
                }
                // A shortfall goes into a VAT-0 item if one can take it without breaking the rule,
                // otherwise into a new ADJ row. After this step the items add up to lockedTotal.
                if (remain >= 0.01)
                {
                    if (!TryFoldDeltaIntoProduct(req, itemVats, remain, preferVatZero: true, requireVatCompliant: true))
                        AddYuvarlamaItem(req, itemVats, ToMoneyDecimal(remain));
                }
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Rates outside the case labels go to the nearest bucket at or above them: 0 or less gives
        /// 0, 2 to 10 gives 10, anything above 10 gives 20. So 5 maps to 10 and 25 maps to 20.
        /// </summary>
        private static int MapOdealVatRatio(int rawKdv)
        {
            // Ödeal: tam sayı 20/10/1/0 — eski 18/8 oranları 20/10'a eşlenir.
            switch (rawKdv)
            {
                case 18: return 20;
                case 8: return 10;
                case 0: case 1: case 10: case 20: return rawKdv;
                default:
                    if (rawKdv <= 0) return 0;
                    if (rawKdv <= 1) return 1;
                    if (rawKdv <= 10) return 10;
                    return 20;
            }
        }

        private static bool IsDiscountBarcode(string bc)
        {
            // The match is exact, case-sensitive and without trimming. Discount rows are left out
            // of every basket; their effect reaches the basket only through scaling the remaining
            // lines to the amount actually charged.
            if (string.IsNullOrEmpty(bc)) return false;
            return bc == "%İ" || bc == "-İ" || bc == "%I" || bc == "-I";
        }

        private static bool IsMiscBarcode(string bc)
        {
            if (string.IsNullOrEmpty(bc)) return false;
            // Matched after trimming and without regard to case. ProcessOdealPaymentAsync sends
            // such lines with both name and reference code set to MUHTELIF.
            return string.Equals(bc.Trim(), "%M", StringComparison.OrdinalIgnoreCase);
        }

        // ====================================================================
        // CARİ (cari hesap) TAHSİLATI — terminale 'SIMPLE' sepet gönderir.
        // ====================================================================

        public static async Task<string> SendCurrentAccountPaymentAsync(
            string customerName,
            string customerSurname,
            string customerPhone,
            string city,
            string town,
            double amount,
            bool isCreditCard,
            string deviceKey,
            IList<OdealCariSaleLine> saleLines = null)
        {
            // Returns "SKIP" when the integration is off or the rounded amount is under 1, the
            // basket reference code on success, and null on any failure, with LastBasketPostError
            // set where it is known. The basket is SIMPLE with one payment option, cash or credit
            // card, for the whole amount.
            try
            {
                if (!PosIntegrationConfig.IsOdealEnabled())
                    return "SKIP";

                double amt = Math.Round(amount, 2, MidpointRounding.AwayFromZero);
                // Ödeal minimum tutar 1 TL. Altındaki cari tahsilatları gönderilmez.
                if (amt < 1.0)
                {
                    Logger.Error("OdealCariBasket", $"Tutar {amt} TL < 1 TL minimum, gönderilmedi.");
                    return "SKIP";
                }

                // Pushes the webhook configuration first; after the first successful sync in the
                // process this returns at once. Its result is not checked, so a failed sync does
                // not stop the payment.
                await UpdateMerchantConfigurationAsync(false);

                // 20 hex characters from a new GUID followed by "_CARI". The underscore sits at
                // index 20, so RefCodeLookupVariants also tries the bare 20-character part when
                // statuses are looked up later.
                string refCode = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 20) + "_CARI";
                string payType = isCreditCard ? "CREDITCARD" : "CASH";
                decimal money = ToMoneyDecimal(amt);

                var items = new List<OdealItem>();
                var itemVatList = new List<int>();
                if (saleLines != null && saleLines.Count > 0)
                {
                    // Adds up the usable lines so item prices can be scaled to the amount actually
                    // collected. Example: lines total 120.00 and amt is 100.00, so scale = 0.8333
                    // and a 12.00 unit becomes 10.00. Totals within 0.009 of amt, or a zero total,
                    // keep scale at 1.
                    double lineSourceTotal = 0;
                    foreach (var src in saleLines)
                    {
                        if (src == null || src.Quantity <= 0.0001) continue;
                        if (IsDiscountBarcode(src.Barcode)) continue;
                        double gp = Math.Max(0, src.UnitGrossPrice);
                        lineSourceTotal += src.Quantity * gp;
                    }
                    lineSourceTotal = Math.Round(lineSourceTotal, 2, MidpointRounding.AwayFromZero);
                    double scale = 1.0;
                    if (lineSourceTotal > 0.009 && Math.Abs(lineSourceTotal - amt) > 0.009)
                        scale = amt / lineSourceTotal;

                    foreach (var src in saleLines)
                    {
                        if (src == null || src.Quantity <= 0.0001) continue;
                        if (IsDiscountBarcode(src.Barcode)) continue;
                        int k = MapOdealVatRatio(src.VatPercent);
                        string name = string.IsNullOrWhiteSpace(src.Name) ? "URUN" : src.Name.Trim();
                        if (name.Length > 20) name = name.Substring(0, 20);
                        string bc = string.IsNullOrWhiteSpace(src.Barcode) ? "CARI" : src.Barcode.Trim();
                        if (bc.Length > 40) bc = bc.Substring(0, 40);
                        decimal qty;
                        decimal gross;
                        // A fractional quantity is sent as quantity 1 priced at the scaled line
                        // total. A line that rounds below 0.01, including one with a negative
                        // price, is dropped.
                        if (Math.Abs(src.Quantity - Math.Round(src.Quantity)) > 0.0001)
                        {
                            double lineGross = Math.Round(src.Quantity * src.UnitGrossPrice * scale, 2, MidpointRounding.AwayFromZero);
                            if (lineGross < 0.01) continue;
                            qty = 1m;
                            gross = ToMoneyDecimal(lineGross);
                        }
                        else
                        {
                            // A whole quantity keeps its count; the scaled unit price is held at a
                            // minimum of 0.01.
                            qty = (decimal)(long)Math.Round(src.Quantity);
                            if (qty <= 0) continue;
                            double unit = Math.Round(Math.Max(0, src.UnitGrossPrice) * scale, 2, MidpointRounding.AwayFromZero);
                            if (unit < 0.01) unit = 0.01;
                            gross = ToMoneyDecimal(unit);
                        }
                        items.Add(new OdealItem
                        {
                            Quantity = qty,
                            Product = new OdealProduct
                            {
                                UnitCode = "C62",
                                Name = name,
                                ReferenceCode = bc,
                                Price = new OdealProductPrice { GrossPrice = gross, VatRatio = k, SctRatio = 0 }
                            }
                        });
                        itemVatList.Add(k);
                    }

                    if (items.Count > 0)
                    {
                        // Rounding each scaled price can leave the items a few kuruş off amt. That
                        // difference is folded into an item, a VAT-0 one if present, without the
                        // VAT kuruş check. The wrapper request shares the same items list, so the
                        // change lands in items.
                        double itemSum = 0;
                        foreach (var it in items)
                            itemSum += (double)it.Quantity * (double)it.Product.Price.GrossPrice;
                        double delta = Math.Round(amt - itemSum, 2, MidpointRounding.AwayFromZero);
                        if (Math.Abs(delta) >= 0.005)
                            TryFoldDeltaIntoProduct(new OdealBasketRequest { Items = items }, itemVatList, delta,
                                preferVatZero: true, requireVatCompliant: false);
                    }
                }

                // When no usable sale line is left, or none were given, one VAT-0 "Cari Tahsilat"
                // row carries the whole amount. VAT 0 has no kuruş divisor, so this row cannot
                // trigger the 2044 rule.
                if (items.Count == 0)
                {
                    items.Add(new OdealItem
                    {
                        Quantity = 1m,
                        Product = new OdealProduct
                        {
                            UnitCode = "C62",
                            Name = "Cari Tahsilat",
                            ReferenceCode = "CARI",
                            Price = new OdealProductPrice { GrossPrice = money, VatRatio = 0, SctRatio = 0 }
                        }
                    });
                    itemVatList.Add(0);
                    Logger.Info("OdealCariBasket", "Satış kalemi yok — fallback Cari Tahsilat KDV0.");
                }
                else
                    Logger.Info("OdealCariBasket", $"Cari tahsilat ürün satırları: {items.Count} kalem, tutar={amt:0.00}");

                // Header price, item total and the single payment option are all set to the same
                // rounded amount. The customer block is a fixed anonymous record, and its
                // reference is "ANON_" plus the first 8 characters of the basket code.
                var odealRequest = new OdealBasketRequest
                {
                    ReferenceCode = refCode,
                    ExternalDeviceKey = string.IsNullOrEmpty(deviceKey) ? ExternalDeviceKey : deviceKey,
                    BasketType = "SIMPLE",
                    Customer = new OdealCustomer
                    {
                        ReferenceCode = "ANON_" + refCode.Substring(0, 8),
                        Type = "INDIVIDUAL",
                        Name = "Nihai",
                        Surname = "Tuketici",
                        IdentityNumber = "11111111111",
                        City = "Istanbul",
                        Town = "Merkez"
                    },
                    Price = new OdealPrice { GrossPrice = money },
                    Items = items,
                    PaymentOptions = new List<OdealPaymentOption>
                    {
                        new OdealPaymentOption { Amount = money, Type = payType }
                    }
                };

                string cariJson = JsonConvert.SerializeObject(odealRequest, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                WriteLogFile("odeal_cari_request.log", cariJson);

                // Waits at most 25 seconds for an earlier basket operation to finish before giving
                // up with null.
                if (!await _basketSemaphore.WaitAsync(TimeSpan.FromSeconds(25)))
                {
                    LastBasketPostError = "Önceki Ödeal işlemi bitmedi (zaman aşımı).";
                    Logger.Error("OdealCariBasket", "Semafor zaman aşımı.");
                    return null;
                }

                try
                {
                    // Any basket still on the device is removed before the new one is posted.
                    await ClearDeviceAsync();
                    var response = await SendBasketAsync(odealRequest);
                    if (response != null && !response.IsSuccessStatusCode)
                    {
                        // The VAT-rule retry runs only for baskets built from sale lines. The
                        // single CARI fallback row has VAT 0, so rebuilding it would change
                        // nothing.
                        if ((LastBasketPostError ?? "").Contains("2044")
                            && items.Count > 0
                            && !(items.Count == 1
                                 && string.Equals(items[0].Product?.ReferenceCode, "CARI", StringComparison.OrdinalIgnoreCase)))
                        {
                            Logger.Error("OdealCari2044Retry",
                                "Cari 2044 — KDV-kuruş uyumu ile yeniden denenecek.");
                            if (TryRebuildItemsForVatRule(odealRequest, itemVatList, amt))
                            {
                                // The rebuild keeps the item total at amt, so the header price and
                                // the first payment option are set to the same amount again before
                                // the second post.
                                odealRequest.Price.GrossPrice = money;
                                if (odealRequest.PaymentOptions != null && odealRequest.PaymentOptions.Count > 0)
                                    odealRequest.PaymentOptions[0].Amount = money;
                                await ClearDeviceAsync();
                                response = await SendBasketAsync(odealRequest);
                            }
                        }
                    }
                    if (response != null && response.IsSuccessStatusCode)
                    {
                        Logger.Info("OdealCariBasket", $"Cari SIMPLE sepet gönderildi: ref={refCode}, tutar={amt:0.00}, pay={payType}, kalem={items.Count}");
                        return refCode;
                    }

                    if (response != null)
                    {
                        // The failing response body is read again here for its own log file; the
                        // content was buffered when SendBasketAsync read it.
                        string respBody = await response.Content.ReadAsStringAsync();
                        WriteLogFile("odeal_cari_response.log", $"[{DateTime.Now:HH:mm:ss}] Status={response.StatusCode}\r\n{respBody}");
                        Logger.Error("OdealCariBasket", respBody);
                    }
                    return null;
                }
                finally
                {
                    // Released only after the whole clear-send-retry sequence, so the next waiting
                    // sender starts from a settled device.
                    _basketSemaphore.Release();
                }
            }
            catch (Exception ex)
            {
                LastBasketPostError = "Beklenmedik hata: " + ex.Message;
                Logger.Error("OdealCariBasket", ex.Message);
                return null;
            }
        }

        public static async Task<HttpResponseMessage> CancelPaymentAsync(string basketReferenceCode)
        {
            try
            {
                // Sends a PUT to payment/cancel with the body {"referenceCode": …}. Timeouts and
                // 500/408 are retried, unlike a basket post. This overload sends no
                // externalDeviceKey header. It returns the raw response, whatever its status, or
                // null when no response came or an exception was thrown.
                var requestModel = new ReferenceCodeRequest<string>(basketReferenceCode);
                string json = JsonConvert.SerializeObject(requestModel);
                string cleanBaseUrl = (BaseUrl ?? "").TrimEnd('/');
                string url = $"{cleanBaseUrl}/payment/cancel";
                WriteLogFile("odeal_cancel_req.log", json);
                var response = await SendWithRetryAsync(() =>
                {
                    var req = CreateRequest(HttpMethod.Put, url);
                    req.Content = new StringContent(json, Encoding.UTF8, "application/json");
                    return req;
                }, "CancelPayment", retryOnTimeout: true);
                if (response == null) return null;
                string respBody = await response.Content.ReadAsStringAsync();
                WriteLogFile("odeal_cancel_resp.log", $"[{DateTime.Now:HH:mm:ss}] Cancel Status={response.StatusCode}\r\n{respBody}");
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error("OdealCancelPayment", ex.Message);
                return null;
            }
        }
        /// <summary>Aktif Ödeal API adresi (DB'deki ODEAL_BASEURL).</summary>
        public static string ActiveBaseUrl => BaseUrl ?? "";

        /// <summary>
        /// Ödeal desteğe gönderilecek, kopyala-yapıştır hazır "curl" komutlarını üretir.
        /// Aktif ortam (Prod/Test) adresten belirlenir; anahtarlar komutlara dahil edilir.
        /// </summary>
        public static string BuildSupportCurlCommand()
        {
            // Builds ready-to-paste commands in cmd.exe syntax, using the base URL and the
            // merchant, secret and device key values currently in settings, so support can repeat
            // the list, delete-all and configuration calls outside the program. The environment
            // label depends only on which known host appears in the base URL; any other host is
            // reported as custom or unknown.
            string baseUrl = (BaseUrl ?? "").TrimEnd('/');
            string secret = SecretKey ?? "";
            string merchant = MerchantKey ?? "";
            string deviceKey = ExternalDeviceKey ?? "";

            string env;
            if (baseUrl.IndexOf("api.odeal.com", StringComparison.OrdinalIgnoreCase) >= 0)
                env = "PROD (Canlı)";
            else if (baseUrl.IndexOf("stage.odealapp.com", StringComparison.OrdinalIgnoreCase) >= 0)
                env = "TEST (Stage)";
            else if (baseUrl.IndexOf("api.odeal.io", StringComparison.OrdinalIgnoreCase) >= 0)
                env = "HATALI (.io — Ödeal sunucusu DEĞİL, .com olmalı)";
            else
                env = "Özel/Bilinmeyen";

            var sb = new StringBuilder();
            sb.AppendLine("# ─────────────────────────────────────────────────────────────");
            sb.AppendLine("# TrendPOS — Ödeal Destek için curl test komutları");
            sb.AppendLine("# Üretildi: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.AppendLine("# Aktif ortam:    " + env);
            sb.AppendLine("# BaseUrl:        " + baseUrl);
            sb.AppendLine("# MerchantKey:    " + merchant);
            sb.AppendLine("# SecretKey:      " + secret);
            sb.AppendLine("# DeviceKey:      " + deviceKey + "   (yalnız /basket/list ve /basket/delete için gerekli)");
            sb.AppendLine("# ─────────────────────────────────────────────────────────────");
            sb.AppendLine("# Ödeal resmi endpoint'leri (Haziran 2026 — destek ekibi tarafından doğrulanmış):");
            sb.AppendLine("#   PROD:  https://api.odeal.com/api/v1");
            sb.AppendLine("#   TEST:  https://stage.odealapp.com/api/v1");
            sb.AppendLine("# ─────────────────────────────────────────────────────────────");
            sb.AppendLine("# Çalıştırma:");
            sb.AppendLine("#   1) Windows: Komut İstemi (cmd.exe) aç — PowerShell DEĞİL.");
            sb.AppendLine("#      (PowerShell'de 'curl' alias'tır; gerçek curl için 'curl.exe' yazılmalı.)");
            sb.AppendLine("#   2) Aşağıdaki komutlardan birini KOMPLE kopyala, cmd'ye yapıştır, Enter.");
            sb.AppendLine();

            sb.AppendLine("REM ── (1) SEPETLERİ LİSTELE — kaç sepet var, hangi referenceCode'lar? ──");
            // The caret at each line end is the cmd.exe line-continuation character, which lets
            // the header lines be pasted as one command.
            sb.AppendLine("curl -X GET \"" + baseUrl + "/basket/list\" ^");
            sb.AppendLine("  -H \"X-ODEAL-MERCHANT-KEY: " + merchant + "\" ^");
            sb.AppendLine("  -H \"X-ODEAL-SECRET-KEY: " + secret + "\" ^");
            sb.AppendLine("  -H \"externalDeviceKey: " + deviceKey + "\"");
            sb.AppendLine();

            sb.AppendLine("REM ── (2) TÜM SEPETLERİ SİL — resmi tek-shot endpoint ──");
            sb.AppendLine("REM https://docs.odeal.com/entegrasyon/tr/api/d2d/sepet-sil-tum");
            sb.AppendLine("REM NOT: Doc'a göre yalnız merchant+secret yeterli; externalDeviceKey YOK.");
            sb.AppendLine("curl -X DELETE \"" + baseUrl + "/basket/delete-all-baskets\" ^");
            sb.AppendLine("  -H \"X-ODEAL-MERCHANT-KEY: " + merchant + "\" ^");
            sb.AppendLine("  -H \"X-ODEAL-SECRET-KEY: " + secret + "\"");
            sb.AppendLine();

            sb.AppendLine("REM ── (3) KONFIGÜRASYONU GETİR — merchant profil okuma testi ──");
            sb.AppendLine("REM \"2018 Belirtilen organizasyona ait profil bulunamadı\" hatasında EN ÖNEMLİ test:");
            sb.AppendLine("REM Bu çağrı 200 dönüyorsa key'ler doğru, sorun başka yerde.");
            sb.AppendLine("REM 2018 dönüyorsa key/URL kombinasyonu Ödeal panelinde tanımlı değil.");
            sb.AppendLine("curl -X GET \"" + baseUrl + "/configuration\" ^");
            sb.AppendLine("  -H \"X-ODEAL-MERCHANT-KEY: " + merchant + "\" ^");
            sb.AppendLine("  -H \"X-ODEAL-SECRET-KEY: " + secret + "\"");
            sb.AppendLine();
            sb.AppendLine("REM ── Linux/Mac/Bash kullanıyorsanız satır devamı için ^ yerine \\ kullanın. ──");

            return sb.ToString();
        }

        /// <summary>Aktif sepet sayısı — GET /basket/list.</summary>
        public static async Task<int> CountActiveBasketsAsync()
        {
            try
            {
                // Returns the number of baskets on the device, or -1 when this could not be
                // checked: no response, an error status or an exception. A body without "result"
                // or "baskets" counts as 0. The nested values are serialised and read back so each
                // level can be handled as a plain dictionary.
                string cleanBaseUrl = BaseUrl.TrimEnd('/');
                string listUrl = $"{cleanBaseUrl}/basket/list";
                var resp = await SendWithRetryAsync(() =>
                {
                    var req = CreateRequest(HttpMethod.Get, listUrl);
                    req.Headers.Add("externalDeviceKey", ExternalDeviceKey);
                    return req;
                }, "CountActiveBaskets/list", retryOnTimeout: true);
                if (resp == null || !resp.IsSuccessStatusCode) return -1;
                string resultStr = await resp.Content.ReadAsStringAsync();
                var resObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(resultStr);
                if (resObj == null || !resObj.ContainsKey("result")) return 0;
                var resultObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(resObj["result"]));
                if (resultObj == null || !resultObj.ContainsKey("baskets")) return 0;
                var basketsList = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(JsonConvert.SerializeObject(resultObj["baskets"]));
                return basketsList == null ? 0 : basketsList.Count;
            }
            catch (Exception ex)
            {
                Logger.Error("OdealCountActiveBaskets", ex.Message);
                return -1; // sinyal: kontrol edilemedi
            }
        }

        public static async Task DeleteAllBasketsAsync()
        {
            // Tries the single delete-all endpoint first. Only when it fails or gives no response
            // does it list the baskets and delete them one by one. Nothing is returned and every
            // error is logged, so the caller cannot tell whether the device is actually empty.
            string cleanBaseUrl = BaseUrl.TrimEnd('/');

            // ===== STRATEJİ A: RESMİ TEK-SHOT ENDPOINT =====
            // Yalnız merchant+secret key yeterli, externalDeviceKey header'ı YOK.
            try
            {
                string singleShotUrl = $"{cleanBaseUrl}/basket/delete-all-baskets";
                // This request carries only the merchant and secret headers from CreateRequest;
                // the per-basket calls below also send externalDeviceKey.
                var allResp = await SendWithRetryAsync(() => CreateRequest(HttpMethod.Delete, singleShotUrl),
                    "DeleteAll/single-shot", retryOnTimeout: true);
                if (allResp != null)
                {
                    string allBody = await allResp.Content.ReadAsStringAsync();
                    WriteLogFile("odeal_deleteall_singleshot_debug.log",
                        $"[{DateTime.Now:HH:mm:ss}] DELETE-ALL Status={allResp.StatusCode}\r\n{allBody}");

                    if (allResp.IsSuccessStatusCode)
                    {
                        Logger.Info("OdealDeleteAll", "Resmi tek-shot endpoint basarili: /basket/delete-all-baskets");
                        // Waits 1.5 seconds after a successful delete-all, the same as after the
                        // per-basket loop below, before returning to ClearDeviceAsync.
                        await Task.Delay(1500);
                        return;
                    }

                    int st = (int)allResp.StatusCode;
                    Logger.Error("OdealDeleteAll",
                        $"Tek-shot endpoint {st} dondu, fallback (list+iterate) deneniyor.");
                }
                else
                {
                    Logger.Error("OdealDeleteAll",
                        "Tek-shot endpoint baglanti hatasi, fallback (list+iterate) deneniyor.");
                }
            }
            catch (Exception exSingle)
            {
                Logger.Error("OdealDeleteAll/single-shot",
                    exSingle.Message + " → fallback deneniyor.");
            }

            // ===== STRATEJİ B: list → her sepeti tek tek sil (fallback) =====
            try
            {
                string listUrl = $"{cleanBaseUrl}/basket/list";
                var resp = await SendWithRetryAsync(() =>
                {
                    var req = CreateRequest(HttpMethod.Get, listUrl);
                    req.Headers.Add("externalDeviceKey", ExternalDeviceKey);
                    return req;
                }, "DeleteAll/list", retryOnTimeout: true);
                // If the list cannot be fetched the method simply returns; no baskets are deleted
                // and no error is raised.
                if (resp == null || !resp.IsSuccessStatusCode) return;

                string resultStr = await resp.Content.ReadAsStringAsync();
                WriteLogFile("odeal_list_debug.log", resultStr);
                var resObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(resultStr);
                if (resObj == null || !resObj.ContainsKey("result")) return;
                var resultObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(resObj["result"]));
                if (resultObj == null || !resultObj.ContainsKey("baskets")) return;
                var basketsList = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(JsonConvert.SerializeObject(resultObj["baskets"]));
                if (basketsList == null || basketsList.Count == 0) return;

                int deletedCount = 0;
                foreach (var basket in basketsList)
                {
                    // Baskets without a referenceCode, or with an empty one, are skipped because
                    // the delete call selects the basket by that header.
                    if (basket.TryGetValue("referenceCode", out var refCodeObj))
                    {
                        string refCode = refCodeObj?.ToString();
                        if (string.IsNullOrEmpty(refCode)) continue;

                        string delUrl = $"{cleanBaseUrl}/basket/delete";
                        var delResp = await SendWithRetryAsync(() =>
                        {
                            var req = CreateRequest(HttpMethod.Delete, delUrl);
                            req.Headers.Add("externalDeviceKey", ExternalDeviceKey);
                            req.Headers.Add("referenceCode", refCode);
                            return req;
                        }, "DeleteAll/delete", retryOnTimeout: true);

                        string delBody = delResp != null ? await delResp.Content.ReadAsStringAsync() : "(baglanti hatasi)";
                        string st = delResp != null ? delResp.StatusCode.ToString() : "NO_RESPONSE";
                        WriteLogFile("odeal_deleteall_debug.log", $"[{DateTime.Now:HH:mm:ss}] DELETE ref={refCode} Status={st}\r\n{delBody}");
                        Logger.Info("OdealDeleteAll", $"Silindi: {refCode} Status={st}");
                        // Counted whether or not the delete succeeded, so a positive count only
                        // means that deletes were attempted and the 1.5-second wait follows.
                        deletedCount++;
                    }
                }
                if (deletedCount > 0)
                {
                    await Task.Delay(1500);
                    Logger.Info("OdealDeleteAll", $"{deletedCount} sepet silindi, PAX kuyruk temizleme beklendi (1.5s)");
                }
            }
            catch (Exception ex) { Logger.Error("OdealDeleteAll", ex.Message); }
        }

        /// <summary>
        /// Terminal kuyruğunu temizler: tüm sepetleri siler, PAX'ın silmeyi işlemesi için bekler
        /// ve liste hâlâ dolu görünürse en fazla iki kez daha dener.
        /// </summary>
        public static async Task ClearDeviceAsync()
        {
            try
            {
                // The verification below calls PollBasketStatusAsync with a sentinel reference.
                // That call returns NOT_FOUND when the list parses and no basket has this exact
                // reference, and ACTIVE when the list request fails or throws. A further delete
                // round therefore runs when the list check itself fails, and there are at most
                // three rounds. Exceptions are logged, and the caller goes on to send its basket
                // anyway.
                await DeleteAllBasketsAsync();
                // PAX'in terminal ekranindaki sepetten cikma islemini bitirmesi icin 1 saniye bekle
                await Task.Delay(1000);

                // Eger hala kuyrukta bir seyler varsa tekrar silmeyi dene
                var recheck = await PollBasketStatusAsync("__VERIFY_EMPTY__");
                if (recheck != "NOT_FOUND")
                {
                    Logger.Error("OdealClearDevice", "İlk temizleme sonrası hala sepet var, 2. deneme...");
                    await DeleteAllBasketsAsync();
                    await Task.Delay(1000);

                    var recheck2 = await PollBasketStatusAsync("__VERIFY_EMPTY__");
                    if (recheck2 != "NOT_FOUND")
                    {
                        Logger.Error("OdealClearDevice", "2. deneme sonrası da hala sepet var — 3. kez deneniyor...");
                        await DeleteAllBasketsAsync();
                        await Task.Delay(1500);
                    }
                }

                Logger.Info("OdealClearDevice", "Cihaz kuyruğu temizlendi.");
            }
            catch (Exception ex)
            {
                Logger.Error("OdealClearDevice", ex.Message);
            }
        }

        private static string MapOdealStatusToken(string raw)
        {
            // Maps a status word to ACTIVE, COMPLETED or CANCELLED. Words such as UNPAID, NOT_ or
            // INCOMPLET block the success branch, because UNPAID would otherwise match PAID.
            // Success words are checked before cancel words. Examples: PAYMENT_COMPLETED gives
            // COMPLETED, UNPAID gives ACTIVE, DECLINED gives CANCELLED, and DELETED gives ACTIVE.
            // Empty and unknown words give ACTIVE.
            if (string.IsNullOrWhiteSpace(raw)) return "ACTIVE";
            string u = raw.Trim().ToUpperInvariant();
            bool negated = u.Contains("UNPAID") || u.Contains("NOT_") || u.Contains("INCOMPLET");
            if (!negated && (u.Contains("COMPLET") || u.Contains("PAID") || u.Contains("SUCCESS") || u.Contains("SUCCEEDED")
                || u.Contains("APPROVED") || u.Contains("AUTHORIZED") || u.Contains("SETTLED") || u == "CLOSED"
                || u.Contains("CLOSE")))
                return "COMPLETED";
            if (u.Contains("CANCEL") || u.Contains("VOID") || u.Contains("REJECT") || u.Contains("DECLIN")
                || u.Contains("FAIL") || u.Contains("ABORT") || u.Contains("REFUSED") || u.Contains("EXPIR")
                || u.Contains("TIMEOUT") || u.Contains("TERMINAT") || u == "ERROR")
                return "CANCELLED";
            if (u.Contains("DELET")) return "ACTIVE";
            if (u == "ACTIVE" || u.Contains("PENDING") || u.Contains("WAIT") || u.Contains("PROCESS")
                || u.Contains("IN_PROGRESS"))
                return "ACTIVE";
            return "ACTIVE";
        }

        /// <summary>
        /// Nakit ödemede liste "CANCELLED" dese bile gerçek sonucu tekrar okur:
        /// rapor veya callback'te başarı izi ya da terminalde sepetin kalmaması → tamamlandı;
        /// açık iptal/red kaydı → iptal.
        /// </summary>
        public static async Task<string> ResolveCashTerminalStatusAsync(string referenceCode, string listOrCombinedStatus)
        {
            // Only an input of exactly "CANCELLED" starts the re-check; empty gives ACTIVE, and
            // any other value, including COMPLETED and NOT_FOUND, is returned unchanged. The order
            // is: transaction report, callback outcome, basket list, and then any evidence of
            // cancellation. A basket that has left the device by then counts as completed for
            // cash. If nothing proves success, including when an exception occurs, the result
            // stays CANCELLED.
            if (string.IsNullOrEmpty(listOrCombinedStatus)) return "ACTIVE";
            if (listOrCombinedStatus == "COMPLETED" || listOrCombinedStatus == "NOT_FOUND")
                return listOrCombinedStatus;
            if (listOrCombinedStatus != "CANCELLED") return listOrCombinedStatus;
            try
            {
                string txnOutcome = await QueryTransactionReportOutcomeAsync(referenceCode);
                if (txnOutcome == "COMPLETED")
                    return "COMPLETED";

                string outcome = await QueryPaymentOutcomeFastAsync(referenceCode);
                if (string.Equals(outcome, "SUCCEEDED", StringComparison.OrdinalIgnoreCase))
                    return "COMPLETED";

                string listAfter = await PollBasketStatusAsync(referenceCode);
                if (listAfter == "NOT_FOUND" || listAfter == "COMPLETED")
                    return "COMPLETED";

                if (txnOutcome == "CANCELLED" || IsAnyCancelOrFailOutcome(outcome))
                    return "CANCELLED";
            }
            catch { }
            return "CANCELLED";
        }

        public static async Task<string> ResolveCardTerminalStatusAsync(string referenceCode, string cancelSignal)
        {
            // An empty cancelSignal means nothing needs resolving and gives ACTIVE. Success in the
            // report or callback wins first. A hard payment failure in either the outcome or the
            // signal gives CANCELLED. Unlike the cash version, an undecided case defaults to
            // ACTIVE, so polling carries on instead of closing the sale.
            if (string.IsNullOrEmpty(cancelSignal)) return "ACTIVE";
            try
            {
                string txnOutcome = await QueryTransactionReportOutcomeAsync(referenceCode);
                if (txnOutcome == "COMPLETED")
                    return "COMPLETED";

                string outcome = await QueryPaymentOutcomeFastAsync(referenceCode);
                if (string.Equals(outcome, "SUCCEEDED", StringComparison.OrdinalIgnoreCase))
                    return "COMPLETED";

                if (IsHardPaymentFailureOutcome(outcome) || IsHardPaymentFailureOutcome(cancelSignal))
                    return "CANCELLED";

                // Yalnız BASKET_CANCELLED geldiyse ödeme başarılı olmuş olabilir: sepet terminalde yoksa tamamlandı say.
                if (IsBasketOnlyCancelOutcome(outcome) || IsBasketOnlyCancelOutcome(cancelSignal))
                {
                    // A basket-only cancel does not by itself mean the payment failed. If the
                    // basket has gone from the device or shows completed, the sale counts as done;
                    // otherwise it stays ACTIVE for the next poll.
                    string listOnly = await PollBasketStatusAsync(referenceCode);
                    if (listOnly == "NOT_FOUND" || listOnly == "COMPLETED")
                        return "COMPLETED";
                    return "ACTIVE";
                }

                if (txnOutcome == "CANCELLED")
                    return "CANCELLED";

                string list = await PollBasketStatusAsync(referenceCode);
                if (list == "COMPLETED")
                    return "COMPLETED";

                // A missing basket counts as paid only when webhooks are on, so a payment cancel
                // or failure would have been reported, and the callback shows no hard failure.
                // Otherwise the result stays ACTIVE.
                if (list == "NOT_FOUND")
                {
                    // Kart: sepet terminalden silinmiş ve kesin red yoksa başarı say.
                    if (CancelWebhooksActive && !IsHardPaymentFailureOutcome(outcome))
                        return "COMPLETED";
                    return "ACTIVE";
                }
            }
            catch { }
            return "ACTIVE";
        }

        public static bool IsHardPaymentFailureOutcome(string outcome)
        {
            // True only for FAILED, PAYMENT_CANCELLED and PAYMENT_FAILED, after trimming and
            // upper-casing. Basket-level cancels and a plain CANCELLED do not count.
            if (string.IsNullOrEmpty(outcome)) return false;
            string u = outcome.Trim().ToUpperInvariant();
            return u == "FAILED" || u == "PAYMENT_CANCELLED" || u == "PAYMENT_FAILED";
        }

        public static bool IsBasketOnlyCancelOutcome(string outcome)
        {
            // True only for the basket cancel outcome in either spelling, BASKET_CANCELLED or
            // BASKET_CANCELED.
            if (string.IsNullOrEmpty(outcome)) return false;
            string u = outcome.Trim().ToUpperInvariant();
            return u == "BASKET_CANCELLED" || u == "BASKET_CANCELED";
        }

        public static bool IsAnyCancelOrFailOutcome(string outcome)
        {
            // The widest check: every cancel or failure outcome in either spelling, whether
            // payment-level, basket-level or generic, after trimming and upper-casing.
            if (string.IsNullOrEmpty(outcome)) return false;
            string u = outcome.Trim().ToUpperInvariant();
            return u == "CANCELLED" || u == "CANCELED" || u == "FAILED"
                || u == "PAYMENT_CANCELLED" || u == "PAYMENT_FAILED" || u == "BASKET_CANCELLED" || u == "BASKET_CANCELED";
        }

        /// <summary>
        /// Sepet satırındaki durum alanlarına, bayraklara ve ödeme bloklarına bakarak sepetin durumunu çıkarır.
        /// </summary>
        private static string InferBasketRowStatus(JObject basket)
        {
            // Looks for a clear answer in this order: top-level status strings, then true cancel
            // flags, then true paid flags, then status-like strings inside paymentOptions entries,
            // then a payment or lastPayment object, then a deep search for cancellation markers.
            // Each step returns only on COMPLETED or CANCELLED. Because cancel flags are checked
            // before paid flags, a row with both set to true is CANCELLED.
            if (basket == null) return "ACTIVE";

            string[] preferred = { "status", "basketStatus", "paymentStatus", "payment_status", "state", "paymentState" };
            foreach (string k in preferred)
            {
                var tok = basket[k];
                if (tok != null && tok.Type == JTokenType.String)
                {
                    string m = MapOdealStatusToken(tok.ToString());
                    if (m == "COMPLETED" || m == "CANCELLED")
                        return m;
                }
            }

            string[] flags = { "paymentCancelled", "isCancelled", "cancelled", "canceled", "paymentFailed", "isPaymentFailed" };
            foreach (string fk in flags)
            {
                var f = basket[fk];
                if (f != null && f.Type == JTokenType.Boolean && f.Value<bool>())
                    return "CANCELLED";
            }

            foreach (string fk in new[] { "paymentCompleted", "isPaid", "paid", "isPaymentCompleted" })
            {
                var f = basket[fk];
                if (f != null && f.Type == JTokenType.Boolean && f.Value<bool>())
                    return "COMPLETED";
            }

            // The array may arrive in camelCase or snake_case. Only string properties whose name
            // contains status, state or result are read, and matching is case-insensitive.
            var payArr = basket["paymentOptions"] as JArray ?? basket["payment_options"] as JArray;
            if (payArr != null)
            {
                foreach (JObject obj in payArr)
                {
                    if (obj == null) continue;
                    foreach (var prop in obj.Properties())
                    {
                        if (prop.Value == null || prop.Value.Type != JTokenType.String) continue;
                        string pk = prop.Name ?? "";
                        if (pk.IndexOf("status", StringComparison.OrdinalIgnoreCase) < 0
                            && pk.IndexOf("state", StringComparison.OrdinalIgnoreCase) < 0
                            && pk.IndexOf("result", StringComparison.OrdinalIgnoreCase) < 0) continue;
                        string m = MapOdealStatusToken(prop.Value.ToString());
                        if (m == "COMPLETED" || m == "CANCELLED")
                            return m;
                    }
                }
            }

            var pay = basket["payment"] as JObject ?? basket["lastPayment"] as JObject;
            if (pay != null)
            {
                foreach (string pk in new[] { "status", "paymentStatus", "state", "result" })
                {
                    var tok = pay[pk];
                    if (tok != null && tok.Type == JTokenType.String)
                    {
                        string m = MapOdealStatusToken(tok.ToString());
                        if (m == "COMPLETED" || m == "CANCELLED")
                            return m;
                    }
                }
            }

            if (HasCancellationMarkerDeep(basket, 0))
                return "CANCELLED";

            // Reached only when every earlier step found nothing clear, so mapping the plain
            // status here gives ACTIVE in practice.
            string generic = basket["status"]?.ToString();
            return MapOdealStatusToken(generic ?? "ACTIVE");
        }

        /// <summary>
        /// JSON ağacını sınırlı derinlikle tarayıp iptal/ret/silme izlerini arar.
        /// </summary>
        private static bool HasCancellationMarkerDeep(JToken node, int depth)
        {
            // Searches down to depth 5, six levels counting the root, and returns at the first
            // hit. Three kinds of hit count: a true boolean whose key contains a cancel-type word;
            // a string under a status, state, result, event, type, reason or code key whose value
            // contains such a word; and a non-empty date-type value whose key also names a
            // cancellation. Example: {"payment":{"status":"DECLINED"}} hits at depth 1, and
            // "cancelledAt": "x" hits through its key. A JSON null is skipped.
            if (node == null || depth > 5) return false;
            var obj = node as JObject;
            if (obj != null)
            {
                foreach (var prop in obj.Properties())
                {
                    string k = (prop.Name ?? "").ToLowerInvariant();
                    var v = prop.Value;
                    if (v == null) continue;
                    if (v.Type == JTokenType.Boolean)
                    {
                        if (v.Value<bool>())
                        {
                            if (k.Contains("cancel") || k.Contains("reject") || k.Contains("declin")
                                || k.Contains("fail") || k.Contains("void") || k.Contains("abort")
                                || k.Contains("delet") || k.Contains("expir") || k.Contains("refus"))
                                return true;
                        }
                    }
                    if (v.Type == JTokenType.String)
                    {
                        if (k.Contains("status") || k.Contains("state") || k.Contains("result") || k.Contains("event")
                            || k == "type" || k == "reason" || k == "code")
                        {
                            string s = (v.ToString() ?? "").ToUpperInvariant();
                            if (s.Length > 0
                                && (s.Contains("CANCEL") || s.Contains("REJECT") || s.Contains("DECLIN")
                                    || s.Contains("VOID") || s.Contains("FAIL") || s.Contains("ABORT")
                                    || s.Contains("REFUS") || s.Contains("DELET") || s.Contains("EXPIR")
                                    || s.Contains("TIMEOUT") || s.Contains("TERMINAT")))
                                return true;
                        }

                        if ((k.EndsWith("at") || k.EndsWith("date") || k.EndsWith("time"))
                            && (k.Contains("cancel") || k.Contains("reject") || k.Contains("delet")
                                || k.Contains("fail") || k.Contains("expir") || k.Contains("void")))
                        {
                            string s = (v.ToString() ?? "").Trim();
                            if (s.Length > 0 && s != "null" && s != "0")
                                return true;
                        }
                    }
                    if (v.Type == JTokenType.Object || v.Type == JTokenType.Array)
                    {
                        if (HasCancellationMarkerDeep(v, depth + 1))
                            return true;
                    }
                }
                return false;
            }

            var arr = node as JArray;
            if (arr != null)
            {
                foreach (var item in arr)
                {
                    if (HasCancellationMarkerDeep(item, depth + 1))
                        return true;
                }
            }
            return false;
        }

        /// <summary>Referans kodu ve '_' öncesi kısmı (varsa) eşleştirme varyantı olarak döner.</summary>
        private static IEnumerable<string> RefCodeLookupVariants(string referenceCode)
        {
            // Yields the trimmed code, then the part before the first underscore when that
            // underscore is past index 4. Example: "abc12_55" yields "abc12_55" and "abc12", while
            // "AB_1" yields only itself. The 20-character prefix used in this class's codes
            // therefore becomes a second lookup key.
            if (string.IsNullOrWhiteSpace(referenceCode))
                yield break;
            string r = referenceCode.Trim();
            yield return r;
            int us = r.IndexOf('_');
            if (us > 4)
                yield return r.Substring(0, us);
        }

        /// <summary>
        /// Callback sunucusundan ödeme sonucunu okur; aynı referans için 2 sn içinde tekrar sorulursa son sonucu döner.
        /// </summary>
        public static async Task<string> QueryPaymentOutcomeFastAsync(string referenceCode)
        {
            // Returns "NONE" when callbacks are off or the reference is empty. Within the lock, a
            // non-NONE answer for the same reference less than 2 seconds old is reused, which
            // spares the callback server when several status paths ask about the same payment in a
            // row. The lock is not held during the HTTP call, so two calls at the same moment may
            // both query.
            if (string.IsNullOrEmpty(referenceCode) || !AnyCallbackHookActive)
                return "NONE";

            lock (_outcomeThrottleLock)
            {
                if (_lastFastOutcomeRef == referenceCode
                    && (DateTime.UtcNow - _lastFastOutcomeUtc).TotalSeconds < 2
                    && _lastFastOutcomeValue != "NONE")
                    return _lastFastOutcomeValue;
            }

            string result = "NONE";
            foreach (string variant in RefCodeLookupVariants(referenceCode))
            {
                string encodedRef = Uri.EscapeDataString(variant);
                // Each lookup variant is asked in turn and the first non-NONE answer wins.
                result = await TryQueryCallbackPathAsync(
                    $"/api/OdealCallback/Outcome?refCode={encodedRef}");
                if (result != "NONE") break;
            }

            lock (_outcomeThrottleLock)
            {
                // The latest answer is stored even when it is NONE, but the check above never
                // reuses a NONE.
                _lastFastOutcomeUtc = DateTime.UtcNow;
                _lastFastOutcomeRef = referenceCode;
                _lastFastOutcomeValue = result;
            }
            return result;
        }

        // ==================== İŞLEM RAPORU ====================
        public sealed class OdealTxnReportItem
        {
            public string BasketReferenceCode { get; set; }
            /// <summary>
            /// Display label from MapOdealUserStatus, such as Başarılı or İptal, not the raw
            /// status.
            /// </summary>
            public string Status { get; set; }
            /// <summary>
            /// A Nakit, Kart or other payment label when a payment type is known, otherwise Ödendi,
            /// Ödenmedi or "-", from MapOdealPaymentLabel.
            /// </summary>
            public string PaymentStatus { get; set; }
            /// <summary>
            /// The invoice number when present, otherwise "PDF hazır" when there is a PDF link,
            /// otherwise "Belge yok".
            /// </summary>
            public string DocumentStatus { get; set; }
            public string PaymentType { get; set; }
            public string InvoiceNumber { get; set; }
            public string InvoicePdfUrl { get; set; }
            public string InvoiceEttn { get; set; }
            public string InvoiceQrUrl { get; set; }
            public string CurrentStatus { get; set; }
            public double Amount { get; set; }
            /// <summary>
            /// Local time taken from the first parsable date field; null when none parses.
            /// FetchTransactionReportAsync keeps rows with a null timestamp when filtering by day.
            /// </summary>
            public DateTime? Timestamp { get; set; }
            public string Summary { get; set; }
            /// <summary>
            /// The full row as indented JSON; Summary holds the same row as one line cut to 400
            /// characters.
            /// </summary>
            public string FullJson { get; set; }
        }

        /// <summary>
        /// Dashboard geçmişi ekranı için: seçilen aralıktaki Ödeal işlemlerini tam alanlarıyla çeker
        /// (fatura PDF/ETTN+QR dahil). Tarihler yyyy-MM-dd olarak gönderilir.
        /// </summary>
        public static async Task<List<OdealTxnReportItem>> FetchTransactionReportAsync(DateTime beginDate, DateTime endDate)
        {
            var res = new List<OdealTxnReportItem>();
            try
            {
                var beginD = beginDate.Date;
                var endD = endDate.Date;
                // An end date on or before the begin date is read as a single-day request. The API
                // is asked for the begin day through the following day, and the rows are then cut
                // back locally. Example: both dates on day D ask for D to D+1 and keep rows with D
                // 00:00 ≤ Timestamp < D+1 00:00.
                bool singleDay = endD <= beginD;
                if (singleDay)
                    endD = beginD.AddDays(1);
                string begin = beginD.ToString("yyyy-MM-dd");
                string end = endD.ToString("yyyy-MM-dd");
                string cleanBaseUrl = (BaseUrl ?? "").TrimEnd('/');

                // basketReferenceCode OLMADAN tarih aralığı raporu.
                string url = $"{cleanBaseUrl}/report/transactions?beginDate={begin}&endDate={end}";
                var resp = await SendWithRetryAsync(() =>
                {
                    var req = CreateRequest(HttpMethod.Get, url);
                    // Adding the device-key header is wrapped in its own try, so a header value
                    // the client rejects does not stop the report request.
                    try { req.Headers.Add("externalDeviceKey", ExternalDeviceKey); } catch { }
                    return req;
                }, "TxnReportList", retryOnTimeout: true);

                // Unlike most methods here, failures are thrown. They are logged in the catch
                // below and rethrown, so the caller can show the error.
                if (resp == null)
                    throw new InvalidOperationException("Ödeal rapor yanıtı alınamadı (ağ/timeout).");

                string body = await resp.Content.ReadAsStringAsync();
                try { AppendLogFile("odeal_txn_report_list.log", $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {begin}..{end} HTTP={( resp != null ? (int)resp.StatusCode : 0)}\r\n{body}\r\n---\r\n"); } catch { }

                if (!resp.IsSuccessStatusCode)
                    throw new InvalidOperationException("Ödeal rapor HTTP " + (int)resp.StatusCode + ": " + Trunc(body, 200));

                // Parsing problems are logged inside ParseTransactionReportItems, and whatever
                // rows were read before the problem are returned.
                res = ParseTransactionReportItems(body);
                if (singleDay && res != null && res.Count > 0)
                {
                    // Kayıtları seçili güne daralt.
                    var dayStart = beginDate.Date;
                    var dayEnd = dayStart.AddDays(1);
                    // Rows without a timestamp are kept, because they cannot be placed outside the
                    // selected day.
                    res = res.FindAll(x => x.Timestamp == null
                        || (x.Timestamp.Value >= dayStart && x.Timestamp.Value < dayEnd));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("OdealTxnReportList", ex.Message);
                throw;
            }
            return res;
        }

        /// <summary>
        /// Tek bir sepet için fatura/QR/PDF satırını tarih çevresinde geniş aralıkla çeker.
        /// </summary>
        public static async Task<OdealTxnReportItem> FetchSingleTransactionAsync(string basketReferenceCode, DateTime aroundDate)
        {
            if (string.IsNullOrWhiteSpace(basketReferenceCode))
                return null;
            try
            {
                // Asks for a window from the day before to two days after the given date, which
                // covers time-zone shifts and sales near midnight.
                var day = aroundDate.Date;
                var begin = day.AddDays(-1);
                var end = day.AddDays(2);
                if (end <= begin)
                    end = begin.AddDays(1);
                string b = begin.ToString("yyyy-MM-dd");
                string e = end.ToString("yyyy-MM-dd");
                string cleanBaseUrl = (BaseUrl ?? "").TrimEnd('/');

                // Each lookup variant of the code gets its own request. A failed request or one
                // with no rows moves on to the next variant.
                foreach (string refVariant in RefCodeLookupVariants(basketReferenceCode))
                {
                    string encodedRef = Uri.EscapeDataString(refVariant);
                    string url = $"{cleanBaseUrl}/report/transactions?basketReferenceCode={encodedRef}&beginDate={b}&endDate={e}";
                    var resp = await SendWithRetryAsync(() =>
                    {
                        var req = CreateRequest(HttpMethod.Get, url);
                        try { req.Headers.Add("externalDeviceKey", ExternalDeviceKey); } catch { }
                        return req;
                    }, "TxnReportSingle", retryOnTimeout: true);

                    if (resp == null || !resp.IsSuccessStatusCode)
                        continue;
                    string body = await resp.Content.ReadAsStringAsync();
                    try { AppendLogFile("odeal_txn_report_single.log", $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] ref={refVariant}\r\n{body}\r\n---\r\n"); } catch { }
                    var items = ParseTransactionReportItems(body);
                    if (items == null || items.Count == 0)
                        continue;
                    // Prefers the row whose basket reference equals the variant, ignoring case and
                    // surrounding spaces, and otherwise takes the first row returned.
                    return items.Find(x => !string.IsNullOrWhiteSpace(x.BasketReferenceCode)
                        && string.Equals(x.BasketReferenceCode.Trim(), refVariant, StringComparison.OrdinalIgnoreCase))
                        ?? items[0];
                }
            }
            catch (Exception ex)
            {
                Logger.Error("OdealTxnReportSingle", ex.Message);
            }
            return null;
        }

        private static string Trunc(string s, int max)
        {
            // Line breaks become spaces, so the text fits in one log or error line. Example with
            // max 5: "abcdefg" gives "abcde…", so the result can be one character longer than max.
            if (string.IsNullOrEmpty(s)) return "";
            s = s.Replace("\r", " ").Replace("\n", " ").Trim();
            return s.Length <= max ? s : s.Substring(0, max) + "…";
        }

        private static List<OdealTxnReportItem> ParseTransactionReportItems(string json)
        {
            var list = new List<OdealTxnReportItem>();
            if (string.IsNullOrWhiteSpace(json)) return list;
            try
            {
                // The rows may be a top-level array, an array under one of the listed keys
                // (FindToken also looks one level into nested objects), or a single transaction
                // object treated as a one-row list. Each field is taken from the first of several
                // possible names. A parse error is logged and the rows read so far are returned.
                var root = JToken.Parse(json);
                JArray arr = root as JArray;
                if (arr == null)
                {
                    var rootObj = root as JObject;
                    arr = (FindArrayProp(rootObj, "result", "transactions", "data", "items", "content", "list", "records"))
                        ?? FlattenSingleObjectAsArray(rootObj);
                }
                if (arr == null) return list;
                foreach (var t in arr)
                {
                    var tx = t as JObject;
                    if (tx == null) continue;
                    var it = new OdealTxnReportItem { FullJson = tx.ToString(Formatting.Indented) };
                    it.BasketReferenceCode = FindString(tx, "basketReferenceCode", "basketRefCode",
                        "referenceCode", "refCode", "basketId", "basket_reference_code", "basket_ref_code",
                        "reference_code", "ref_code", "basket_id");
                    it.CurrentStatus = FindString(tx, "currentStatus", "current_status");
                    string rawStatus = FindString(tx, "basketStatus", "basket_status", "status", "transactionStatus", "state", "orderStatus");
                    it.Status = MapOdealUserStatus(rawStatus, it.CurrentStatus);
                    it.PaymentType = FindString(tx, "paymentType", "payment_type", "paymentMethod", "payment_method", "payType", "cardType", "card_type");
                    if (string.IsNullOrWhiteSpace(it.PaymentType))
                        it.PaymentType = FindPaymentTypeFromNested(tx);
                    it.PaymentStatus = MapOdealPaymentLabel(it.PaymentType, it.CurrentStatus, rawStatus);
                    it.InvoiceNumber = FindString(tx,
                        "invoiceNumber", "invoice_number", "invoiceNo", "invoice_no", "eInvoiceNumber", "documentNumber");
                    it.InvoicePdfUrl = FindString(tx,
                        "invoicePdfUrl", "invoice_pdf_url", "pdfUrl", "pdf_url", "eInvoicePdfUrl", "documentUrl");
                    it.InvoiceEttn = FindString(tx,
                        "ettn", "ETTN", "uuid", "UUID", "invoiceUuid", "invoiceUUID", "documentUuid", "documentUUID", "eInvoiceUuid", "invoiceId");
                    it.InvoiceQrUrl = FindString(tx,
                        "invoiceQrUrl", "qrUrl", "qrCodeUrl", "qr_code_url", "eInvoiceQrUrl", "documentQrUrl",
                        "gibQrUrl", "qrCode", "qr");
                    // A QR value that is not an http(s) link is kept only when it contains
                    // vkntckn, the marker of raw tax-QR content; any other non-link value is
                    // cleared.
                    if (string.IsNullOrWhiteSpace(it.InvoiceQrUrl)
                        || !it.InvoiceQrUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    {
                        // URL olmayan ve GİB QR içeriği (vkntckn) taşımayan değeri QR sayma.
                        if (!string.IsNullOrWhiteSpace(it.InvoiceQrUrl)
                            && it.InvoiceQrUrl.IndexOf("vkntckn", StringComparison.OrdinalIgnoreCase) < 0)
                            it.InvoiceQrUrl = "";
                    }
                    it.DocumentStatus = !string.IsNullOrWhiteSpace(it.InvoiceNumber) ? it.InvoiceNumber
                        : (!string.IsNullOrWhiteSpace(it.InvoicePdfUrl) ? "PDF hazır" : "Belge yok");
                    // When no top-level amount is found, or it is 0 or negative, the amount is
                    // looked up inside a nested price object.
                    it.Amount = FindDouble(tx, "amount", "totalAmount", "basketAmount", "paidAmount", "value", "price", "total_amount", "basket_amount", "paid_amount", "grossAmount", "netAmount");
                    if (it.Amount <= 0)
                        it.Amount = FindDoubleNested(tx, "price", "amount", "totalAmount", "value");
                    it.Timestamp = FindDate(tx, "signedDate", "signed_date", "basketLastModifiedDate",
                        "basket_last_modified_date", "basketCreatedDate", "basket_created_date",
                        "transactionDate", "createdDate", "createdAt", "createDate", "paymentDate", "processDate", "saleDate", "date", "timestamp");
                    if (it.Timestamp == null)
                        it.Timestamp = FindAnyDateProperty(tx);
                    it.Summary = Trunc(tx.ToString(Formatting.None), 400);
                    list.Add(it);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ParseTransactionReportItems", ex.Message);
            }
            return list;
        }

        private static JArray FindArrayProp(JObject o, params string[] names)
        {
            // Returns the first listed name that resolves, through FindToken's fuzzy lookup, to an
            // array. A name that resolves to an object or a scalar is passed over.
            if (o == null) return null;
            foreach (var n in names)
            {
                var tok = FindToken(o, n);
                if (tok is JArray a) return a;
            }
            return null;
        }

        /// <summary>Tek işlem objesi dönerse tek elemanlı dizi say.</summary>
        private static JArray FlattenSingleObjectAsArray(JObject o)
        {
            if (o == null) return null;
            // A root object is treated as one transaction only if it carries a basket or reference
            // code under one of three names; otherwise there is no row list.
            if (FindToken(o, "basketReferenceCode") != null || FindToken(o, "referenceCode") != null
                || FindToken(o, "basket_reference_code") != null)
                return new JArray(o);
            return null;
        }

        private static string MapPaymentTypeLabel(string raw)
        {
            // Blank input comes back unchanged. Checks run in order: cash words or "0" give Nakit,
            // then credit, card or kart words or "1" give Kart, then food words give Yemek Kartı.
            // Anything else comes back trimmed.
            if (string.IsNullOrWhiteSpace(raw)) return raw;
            string u = raw.Trim().ToUpperInvariant();
            if (u.Contains("CASH") || u.Contains("NAKIT") || u == "0") return "Nakit";
            if (u.Contains("CREDIT") || u.Contains("CARD") || u.Contains("KART") || u == "1") return "Kart";
            if (u.Contains("FOOD") || u.Contains("YEMEK")) return "Yemek Kartı";
            return raw.Trim();
        }

        /// <summary>Ödeal raw alanlarını: Başarılı / İptal / Beklemede / İade</summary>
        public static string MapOdealUserStatus(string basketStatus, string currentStatus)
        {
            // Both fields are joined and upper-cased, then checked in order: cancel, void, reject,
            // fail or error gives İptal; UNPAID or INCOMPLET gives Beklemede, and this comes
            // before the success check because UNPAID contains PAID; success words give Başarılı;
            // pending-type words give Beklemede; refund gives İade; anything else gives Başarılı.
            // Example: ("ACTIVE", "UNPAID") gives Beklemede, and two blanks give "-".
            string u = ((basketStatus ?? "") + " " + (currentStatus ?? "")).Trim().ToUpperInvariant();
            if (string.IsNullOrWhiteSpace(u)) return "-";
            if (u.Contains("CANCEL") || u.Contains("VOID") || u.Contains("REJECT") || u.Contains("IPTAL")
                || u.Contains("FAIL") || u.Contains("ERROR") || (u.Contains("UNPAID") && u.Contains("CANCEL")))
                return "İptal";
            if (u.Contains("UNPAID") || u.Contains("INCOMPLET")) return "Beklemede";
            if (u.Contains("PAYMENT_COMPLETED") || u.Contains("PAID") || u.Contains("COMPLETED")
                || u.Contains("SUCCESS") || u.Contains("APPROV") || u.Contains("SIGNED"))
                return "Başarılı";
            if (u.Contains("PENDING") || u.Contains("ACTIVE") || u.Contains("WAITING")
                || u.Contains("PROCESSING") || u.Contains("OPEN"))
                return "Beklemede";
            if (u.Contains("REFUND") || u.Contains("IADE")) return "İade";
            return "Başarılı";
        }

        /// <summary>Ödendi / Ödenmedi — ödeme tipi varsa Nakit/Kart etiketi döner.</summary>
        public static string MapOdealPaymentLabel(string paymentType, string currentStatus, string basketStatus)
        {
            // A known payment type wins and is turned into a Nakit or Kart label. Otherwise status
            // words decide, with the unpaid checks first so that UNPAID is not read as PAID, and
            // "-" when neither kind is found.
            if (!string.IsNullOrWhiteSpace(paymentType))
                return MapPaymentTypeLabel(paymentType);
            string u = ((currentStatus ?? "") + " " + (basketStatus ?? "")).Trim().ToUpperInvariant();
            if (u.Contains("CANCEL") || u.Contains("VOID") || u.Contains("FAIL")
                || u.Contains("UNPAID") || u.Contains("INCOMPLET"))
                return "Ödenmedi";
            if (u.Contains("PAID") || u.Contains("PAYMENT_COMPLETED") || u.Contains("COMPLETED"))
                return "Ödendi";
            return "-";
        }

        private static string FindPaymentTypeFromNested(JObject row)
        {
            // Takes the first of the listed arrays, matched by name without regard to case, that
            // is non-empty, and reads a type-like field from its first entry only. Returns "" when
            // nothing is found.
            if (row == null) return "";
            string[] arrays = { "payments", "paymentList", "paymentOptions", "payment_list" };
            foreach (var name in arrays)
            {
                JArray arr = null;
                foreach (var p in row.Properties())
                {
                    if (p.Name == null || !p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) continue;
                    arr = p.Value as JArray;
                    break;
                }
                if (arr == null || arr.Count == 0) continue;
                if (arr[0] is JObject po)
                {
                    string s = FindString(po, "type", "paymentType", "payment_type", "method", "name");
                    if (!string.IsNullOrWhiteSpace(s)) return s;
                }
            }
            return "";
        }

        private static JToken FindToken(JObject row, string key)
        {
            // Lookup order: the exact key with a non-null value, then a case-insensitive name
            // match, then the snake_case and camelCase forms of the key, then the same key, or its
            // snake form, inside nested objects with names such as price, payment or data, one
            // level deep. Example: "basketReferenceCode" also finds "basket_reference_code". The
            // case-insensitive steps can return a JSON null token, so callers check for Null.
            if (row == null || string.IsNullOrEmpty(key)) return null;
            var direct = row[key];
            if (direct != null && direct.Type != JTokenType.Null) return direct;

            foreach (var p in row.Properties())
            {
                if (p.Name != null && p.Name.Equals(key, StringComparison.OrdinalIgnoreCase))
                    return p.Value;
            }

            string snake = ToSnakeCase(key);
            string camel = ToCamelCase(key);
            foreach (var p in row.Properties())
            {
                if (p.Name != null && (p.Name.Equals(snake, StringComparison.OrdinalIgnoreCase)
                                       || p.Name.Equals(camel, StringComparison.OrdinalIgnoreCase)))
                    return p.Value;
            }

            foreach (var nest in new[] { "price", "payment", "eInvoice", "einvoice", "document", "basket", "transaction", "data", "result" })
            {
                JObject sub = null;
                foreach (var p in row.Properties())
                {
                    if (p.Name != null && p.Name.Equals(nest, StringComparison.OrdinalIgnoreCase))
                    {
                        sub = p.Value as JObject;
                        break;
                    }
                }
                if (sub == null) continue;
                direct = sub[key];
                if (direct != null && direct.Type != JTokenType.Null) return direct;
                foreach (var sp in sub.Properties())
                {
                    if (sp.Name != null && (sp.Name.Equals(key, StringComparison.OrdinalIgnoreCase)
                                            || sp.Name.Equals(snake, StringComparison.OrdinalIgnoreCase)))
                        return sp.Value;
                }
            }
            return null;
        }

        private static string ToSnakeCase(string name)
        {
            // Puts an underscore before each capital letter after the first and lower-cases
            // everything: "totalAmount" gives "total_amount", while an all-capitals key such as
            // "ETTN" gives "e_t_t_n".
            if (string.IsNullOrEmpty(name)) return name;
            var sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (char.IsUpper(c) && i > 0) sb.Append('_');
                sb.Append(char.ToLowerInvariant(c));
            }
            return sb.ToString();
        }

        private static string ToCamelCase(string name)
        {
            // A name without underscores only gets its first letter lower-cased. Otherwise the
            // parts are joined in camelCase: "basket_id" gives "basketId" and "INVOICE_PDF_URL"
            // gives "invoicePdfUrl".
            if (string.IsNullOrEmpty(name)) return name;
            if (name.IndexOf('_') < 0)
                return char.ToLowerInvariant(name[0]) + name.Substring(1);
            var parts = name.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            var sb = new StringBuilder(parts[0].ToLowerInvariant());
            for (int i = 1; i < parts.Length; i++)
            {
                if (parts[i].Length == 0) continue;
                sb.Append(char.ToUpperInvariant(parts[i][0]));
                if (parts[i].Length > 1) sb.Append(parts[i].Substring(1).ToLowerInvariant());
            }
            return sb.ToString();
        }

        private static string FindString(JObject row, params string[] keys)
        {
            // Takes the first key whose value is usable. Booleans become "true" or "false",
            // strings are used as they are, and objects or arrays become their JSON text. Blank
            // values and "{}" are skipped. Returns "" when nothing matches.
            foreach (var k in keys)
            {
                var tok = FindToken(row, k);
                if (tok == null || tok.Type == JTokenType.Null) continue;
                if (tok.Type == JTokenType.Boolean)
                    return tok.Value<bool>() ? "true" : "false";
                string s = tok.Type == JTokenType.String ? tok.Value<string>() : tok.ToString();
                if (string.IsNullOrWhiteSpace(s) || s == "{}") continue;
                return s.Trim();
            }
            return "";
        }

        private static double FindDouble(JObject row, params string[] keys)
        {
            // JSON numbers are used directly. Text is parsed with the invariant culture after
            // commas become dots, so "12,50" gives 12.5, while "1.234,56" becomes "1.234.56",
            // fails to parse, and the next key is tried. Returns 0 when no key gives a number.
            foreach (var k in keys)
            {
                var tok = FindToken(row, k);
                if (tok == null || tok.Type == JTokenType.Null) continue;
                if (tok.Type == JTokenType.Float || tok.Type == JTokenType.Integer)
                    return tok.Value<double>();
                double d;
                if (double.TryParse(tok.ToString().Replace(',', '.'), System.Globalization.NumberStyles.Any,
                        System.Globalization.CultureInfo.InvariantCulture, out d))
                    return d;
            }
            return 0;
        }

        private static double FindDoubleNested(JObject row, string nestKey, params string[] keys)
        {
            // Reads the numbers from the object found under nestKey, and returns 0 when that is
            // missing or not an object.
            var sub = FindToken(row, nestKey) as JObject;
            if (sub == null) return 0;
            return FindDouble(sub, keys);
        }

        private static DateTime? FindDate(JObject row, params string[] keys)
        {
            // The first listed key whose value parses as a date wins; unparsable values move on to
            // the next key.
            foreach (var k in keys)
            {
                var tok = FindToken(row, k);
                if (tok == null || tok.Type == JTokenType.Null) continue;
                var t = TryParseDateToken(tok);
                if (t != null) return t;
            }
            return null;
        }

        private static DateTime? FindAnyDateProperty(JObject row)
        {
            // Any property name containing "date", "time" or "at" is tried, without regard to
            // case. That also takes in names such as status, whose values do not parse as dates,
            // so the scan simply goes on.
            if (row == null) return null;
            foreach (var p in row.Properties())
            {
                string n = p.Name ?? "";
                if (n.IndexOf("date", StringComparison.OrdinalIgnoreCase) < 0
                    && n.IndexOf("time", StringComparison.OrdinalIgnoreCase) < 0
                    && n.IndexOf("at", StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                var t = TryParseDateToken(p.Value);
                if (t != null) return t;
            }
            return null;
        }

        private static DateTime? TryParseDateToken(JToken t)
        {
            // JSON date tokens in UTC are converted to local time, and others are labelled local.
            // A number above 10^12 is read as Unix milliseconds, and one above 10^9 as Unix
            // seconds, so 13-digit and 10-digit timestamps are handled. Smaller numbers fall
            // through to text parsing. Text is tried against the exact formats, then Turkish
            // culture, then the invariant culture, and the result is always labelled local.
            if (t == null || t.Type == JTokenType.Null) return null;
            if (t.Type == JTokenType.Date)
            {
                var d = t.Value<DateTime>();
                return d.Kind == DateTimeKind.Utc ? d.ToLocalTime() : DateTime.SpecifyKind(d, DateTimeKind.Local);
            }
            if (t.Type == JTokenType.Integer || t.Type == JTokenType.Float)
            {
                long n = t.Value<long>();
                // epoch ms
                if (n > 1000000000000L)
                    return DateTimeOffset.FromUnixTimeMilliseconds(n).LocalDateTime;
                if (n > 1000000000L)
                    return DateTimeOffset.FromUnixTimeSeconds(n).LocalDateTime;
            }
            string s = (t.ToString() ?? "").Trim();
            if (s.Length == 0) return null;
            string[] exact = {
                "yyyy-MM-dd HH:mm:ss",
                "yyyy-MM-dd HH:mm:ss.fff",
                "yyyy-MM-dd'T'HH:mm:ss",
                "yyyy-MM-dd'T'HH:mm:ss.fff",
                "yyyy-MM-dd'T'HH:mm:ss'Z'",
                "dd.MM.yyyy HH:mm:ss",
                "dd.MM.yyyy HH:mm"
            };
            if (DateTime.TryParseExact(s, exact, System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AllowLeadingWhite | System.Globalization.DateTimeStyles.AllowTrailingWhite
                    | System.Globalization.DateTimeStyles.AllowInnerWhite | System.Globalization.DateTimeStyles.AssumeLocal,
                    out var dt))
                return DateTime.SpecifyKind(dt, DateTimeKind.Local);
            if (DateTime.TryParse(s, new System.Globalization.CultureInfo("tr-TR"),
                    System.Globalization.DateTimeStyles.AssumeLocal, out dt))
                return DateTime.SpecifyKind(dt, DateTimeKind.Local);
            if (DateTime.TryParse(s, System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AssumeLocal, out dt))
                return DateTime.SpecifyKind(dt, DateTimeKind.Local);
            return null;
        }

        /// <summary>
        /// Bugünün /report/transactions kaydından sepet sonucunu okur; başarısız olursa "NONE" döner.
        /// </summary>
        public static async Task<string> QueryTransactionReportOutcomeAsync(string referenceCode)
        {
            // Asks the report for today only, with both begin and end set to today. That is
            // narrower than FetchTransactionReportAsync, which widens a single day to the next
            // day. Each lookup variant is tried and the first COMPLETED or CANCELLED wins. Empty
            // input, no answer and exceptions all give "NONE".
            try
            {
                if (string.IsNullOrWhiteSpace(referenceCode))
                    return "NONE";
                string today = DateTime.Now.ToString("yyyy-MM-dd");
                string cleanBaseUrl = (BaseUrl ?? "").TrimEnd('/');

                foreach (string refVariant in RefCodeLookupVariants(referenceCode))
                {
                    string encodedRef = Uri.EscapeDataString(refVariant);
                    string url = $"{cleanBaseUrl}/report/transactions?basketReferenceCode={encodedRef}&beginDate={today}&endDate={today}";
                    var resp = await SendWithRetryAsync(() =>
                    {
                        var req = CreateRequest(HttpMethod.Get, url);
                        req.Headers.Add("externalDeviceKey", ExternalDeviceKey);
                        return req;
                    }, "TxnReport", retryOnTimeout: true);

                    if (resp != null && resp.IsSuccessStatusCode)
                    {
                        string body = await resp.Content.ReadAsStringAsync();
                        try { AppendLogFile("odeal_txn_report.log", $"[{DateTime.Now:HH:mm:ss}] ref={refVariant} HTTP={(int)resp.StatusCode}\r\n{body}\r\n---\r\n"); } catch { }
                        string outcome = ParseTransactionReportJson(body);
                        if (outcome != "NONE")
                            return outcome;
                    }
                }

                return "NONE";
            }
            catch (Exception ex)
            {
                Logger.Error("OdealTxnReport", ex.Message);
                return "NONE";
            }
        }

        private static string ParseTransactionReportJson(string json)
        {
            // Unlike FindArrayProp, only a root array or an array directly under result,
            // transactions, data or items is used. Within the rows, the last clear status seen
            // wins. Example: {"status":"ACTIVE","paymentStatus":"PAID"} gives COMPLETED from
            // paymentStatus. A cancellation marker turns a row's result into CANCELLED unless
            // COMPLETED has already been seen.
            if (string.IsNullOrWhiteSpace(json)) return "NONE";
            try
            {
                var root = JToken.Parse(json);
                JArray arr = root as JArray;
                if (arr == null)
                {
                    var rootObj = root as JObject;
                    var r2 = rootObj?["result"] as JArray;
                    if (r2 == null)
                        r2 = rootObj?["transactions"] as JArray ?? rootObj?["data"] as JArray
                            ?? rootObj?["items"] as JArray;
                    arr = r2;
                }

                if (arr == null || arr.Count == 0) return "NONE";

                string fromRows = "NONE";
                foreach (var t in arr)
                {
                    var tx = t as JObject;
                    if (tx == null) continue;
                    foreach (var k in new[] { "status", "paymentStatus", "transactionStatus", "result", "state" })
                    {
                        var tok = tx[k];
                        if (tok == null || tok.Type != JTokenType.String) continue;
                        string m = MapOdealStatusToken(tok.ToString());
                        if (m == "COMPLETED" || m == "CANCELLED")
                            fromRows = m;
                    }
                    if (fromRows != "COMPLETED" && HasCancellationMarkerDeep(tx, 0))
                        fromRows = "CANCELLED";
                }

                return fromRows;
            }
            catch
            {
                // A body that is not valid JSON is searched for keywords, with cancel words
                // checked before success words, so text containing both gives CANCELLED.
                string u = json.ToUpperInvariant();
                if (u.Contains("CANCEL") || u.Contains("VOID") || u.Contains("REJECT"))
                    return "CANCELLED";
                if (u.Contains("COMPLET") || u.Contains("SUCCESS") || u.Contains("APPROV"))
                    return "COMPLETED";
                return "NONE";
            }
        }

        public static async Task<string> PollCombinedCardStatusAsync(string referenceCode)
        {
            // The basket list decides first. A list CANCELLED is checked through
            // ResolveCardTerminalStatusAsync and stays ACTIVE unless that gives a clear answer. A
            // basket missing from the list is checked through the callback and then the report,
            // and stays NOT_FOUND otherwise. An ACTIVE basket is also checked through the callback
            // and the report, and the list status is returned only when neither of them decides.
            string listStatus = await PollBasketStatusAsync(referenceCode);
            if (listStatus == "COMPLETED")
                return listStatus;
            if (listStatus == "CANCELLED")
            {
                // Liste "iptal" dese bile sonucu callback/rapor ile doğrula.
                string resolved = await ResolveCardTerminalStatusAsync(referenceCode, "CANCELLED");
                if (resolved == "COMPLETED" || resolved == "CANCELLED")
                    return resolved;
                return "ACTIVE";
            }
            if (listStatus == "NOT_FOUND")
            {
                string outcomeTxn = await QueryPaymentOutcomeFastAsync(referenceCode);
                if (string.Equals(outcomeTxn, "SUCCEEDED", StringComparison.OrdinalIgnoreCase))
                    return "COMPLETED";
                if (IsAnyCancelOrFailOutcome(outcomeTxn))
                {
                    string resolved = await ResolveCardTerminalStatusAsync(referenceCode, outcomeTxn);
                    if (resolved == "COMPLETED" || resolved == "CANCELLED")
                        return resolved;
                }
                string txnReport = await QueryTransactionReportOutcomeAsync(referenceCode);
                if (txnReport == "COMPLETED" || txnReport == "CANCELLED")
                    return txnReport;
                return "NOT_FOUND";
            }

            // Önce callback sonucu, ardından rapor sorgulanır.
            string outcome = await QueryPaymentOutcomeFastAsync(referenceCode);
            if (string.Equals(outcome, "SUCCEEDED", StringComparison.OrdinalIgnoreCase))
                return "COMPLETED";

            if (IsAnyCancelOrFailOutcome(outcome))
            {
                string resolved = await ResolveCardTerminalStatusAsync(referenceCode, outcome);
                if (resolved == "COMPLETED" || resolved == "CANCELLED")
                    return resolved;
            }

            string reportOutcome = await QueryTransactionReportOutcomeAsync(referenceCode);
            if (reportOutcome == "COMPLETED" || reportOutcome == "CANCELLED")
                return reportOutcome;

            return listStatus;
        }

        public static async Task<string> PollCombinedCashStatusAsync(string referenceCode)
        {
            // The cash counterpart. Any cancellation sign goes through
            // ResolveCashTerminalStatusAsync, which returns CANCELLED unless it finds proof of
            // payment, whereas the card path falls back to ACTIVE. Here the report is asked before
            // the callback in each branch.
            string listStatus = await PollBasketStatusAsync(referenceCode);
            if (listStatus == "COMPLETED")
                return listStatus;

            if (listStatus == "CANCELLED")
                return await ResolveCashTerminalStatusAsync(referenceCode, "CANCELLED");

            if (listStatus == "NOT_FOUND")
            {
                string downTxn = await QueryTransactionReportOutcomeAsync(referenceCode);
                if (downTxn == "COMPLETED")
                    return "COMPLETED";
                string outcome = await QueryPaymentOutcomeFastAsync(referenceCode);
                if (string.Equals(outcome, "SUCCEEDED", StringComparison.OrdinalIgnoreCase))
                    return "COMPLETED";
                if (downTxn == "CANCELLED" || IsAnyCancelOrFailOutcome(outcome))
                    return await ResolveCashTerminalStatusAsync(referenceCode, "CANCELLED");
                return "NOT_FOUND";
            }

            string txnDown = await QueryTransactionReportOutcomeAsync(referenceCode);
            if (txnDown == "COMPLETED")
                return "COMPLETED";
            if (txnDown == "CANCELLED")
                return await ResolveCashTerminalStatusAsync(referenceCode, "CANCELLED");

            string outcomeFast = await QueryPaymentOutcomeFastAsync(referenceCode);
            if (string.Equals(outcomeFast, "SUCCEEDED", StringComparison.OrdinalIgnoreCase))
                return "COMPLETED";
            if (IsAnyCancelOrFailOutcome(outcomeFast))
                return await ResolveCashTerminalStatusAsync(referenceCode, "CANCELLED");

            return listStatus;
        }

        public static async Task<string> PollBasketStatusAsync(string referenceCode)
        {
            try
            {
                // Returns ACTIVE when the list cannot be fetched or read, so callers keep polling
                // rather than treat a network fault as an outcome. NOT_FOUND means the list
                // arrived but has no baskets array, or no basket matching the reference.
                string cleanBaseUrl = BaseUrl.TrimEnd('/');
                string url = $"{cleanBaseUrl}/basket/list";
                var resp = await SendWithRetryAsync(() =>
                {
                    var req = CreateRequest(HttpMethod.Get, url);
                    req.Headers.Add("externalDeviceKey", ExternalDeviceKey);
                    return req;
                }, "PollBasket", retryOnTimeout: true);
                if (resp == null || !resp.IsSuccessStatusCode) return "ACTIVE";
                string body = await resp.Content.ReadAsStringAsync();
                WriteLogFile("odeal_poll.log", $"[{DateTime.Now:HH:mm:ss}] ref={referenceCode}\r\n{body}");
                JObject doc = JObject.Parse(body);
                JToken bsk = doc["result"]?["baskets"] ?? doc["baskets"];
                if (bsk == null || bsk.Type != JTokenType.Array) return "NOT_FOUND";

                // The given reference and its underscore prefix both match, without regard to
                // case. Example: "A1B2C3_CARI" also matches a basket listed as "A1B2C3". The
                // reference stored on the basket is compared as a whole.
                var matchingSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (string v in RefCodeLookupVariants(referenceCode))
                    matchingSet.Add(v);
                foreach (JObject item in (JArray)bsk)
                {
                    if (item == null) continue;
                    string rc = item["referenceCode"]?.ToString() ?? item["reference_code"]?.ToString() ?? "";
                    if (string.IsNullOrEmpty(rc) || !matchingSet.Contains(rc)) continue;

                    // The first matching basket decides the result; the row and the inferred
                    // status are written to an overwritten log for diagnosis.
                    string mapped = InferBasketRowStatus(item);
                    try
                    {
                        WriteLogFile("odeal_poll_item.log",
                            $"[{DateTime.Now:HH:mm:ss}] ref={rc} inferred={mapped}\r\n{item.ToString(Formatting.None)}");
                    }
                    catch { }
                    return mapped;
                }
                return "NOT_FOUND";
            }
            catch (Exception ex)
            {
                Logger.Error("OdealPoll", ex.Message);
                return "ACTIVE";
            }
        }

        // ====================================================================
        // ODEAL CALLBACK SUNUCUSU + PAYMENT OUTCOME
        // ====================================================================

        private static string CallbackBaseUrl =>
            GetDbSetting("ODEAL_CALLBACK_BASEURL", "https://callback.example");

        /// <summary>
        /// Any stored value other than "0" turns full callbacks on, and the default is "1".
        /// CancelHooksOnly, below, needs exactly "1".
        /// </summary>
        private static bool CallbackEnabled =>
            GetDbSetting("ODEAL_CALLBACK_ENABLED", "1") != "0";

        /// <summary>Yalnız iptal/başarısızlık webhook'ları (PaymentCancelled, PaymentFailed, BasketCancelled) açık modu.</summary>
        private static bool CancelHooksOnly =>
            GetDbSetting("ODEAL_CANCEL_HOOKS_ONLY", "0") == "1";

        /// <summary>Tam callback veya yalnız-iptal hook modu açık mı.</summary>
        private static bool AnyCallbackHookActive => CallbackEnabled || CancelHooksOnly;

        /// <summary>
        /// The same test as AnyCallbackHookActive, made public. ResolveCardTerminalStatusAsync uses
        /// it to decide whether a basket missing from the device may count as paid.
        /// </summary>
        public static bool CancelWebhooksActive => CallbackEnabled || CancelHooksOnly;

        private static string ParseCallbackOutcomeJson(string json)
        {
            // An events or items array is handled one element at a time, and the highest-ranked
            // result from PreferCallbackOutcome wins. Example: BasketCancelled followed by
            // PaymentSucceeded ranks 10 against 40, so the result is SUCCEEDED. Without a clear
            // result from the array, the first recognised string among the listed keys decides. A
            // body that is not JSON is mapped as a plain word.
            if (string.IsNullOrWhiteSpace(json)) return "NONE";
            try
            {
                var obj = JObject.Parse(json);
                var arr = obj["events"] as JArray ?? obj["items"] as JArray;
                if (arr != null && arr.Count > 0)
                {
                    string best = "NONE";
                    for (int i = 0; i < arr.Count; i++)
                    {
                        // Each element is serialised and parsed again, so an element can itself
                        // contain an events array and be ranked the same way.
                        string row = ParseCallbackOutcomeJson(arr[i]?.ToString(Formatting.None) ?? "");
                        best = PreferCallbackOutcome(best, row);
                    }
                    if (best != "NONE") return best;
                }
                foreach (string k in new[] { "outcome", "eventType", "type", "status", "event", "callbackType" })
                {
                    var tok = obj[k];
                    if (tok == null || tok.Type != JTokenType.String) continue;
                    string mapped = MapCallbackOutcomeToken(tok.ToString());
                    if (mapped != "NONE")
                        return mapped;
                }
            }
            catch { return MapCallbackOutcomeToken(json); }
            return "NONE";
        }

        private static string MapCallbackOutcomeToken(string raw)
        {
            // Success words are checked first, so "PaymentSucceeded" gives SUCCEEDED. After that,
            // "BasketCancelled" gives BASKET_CANCELLED, "PaymentCancelled" gives
            // PAYMENT_CANCELLED, and fail, reject or decline words give FAILED. A cancel word
            // without BASKET or PAYMENT maps only when it is exactly CANCELLED or CANCELED, so
            // "ORDER_CANCELLED" gives NONE.
            if (string.IsNullOrWhiteSpace(raw)) return "NONE";
            string u = raw.Trim().ToUpperInvariant();
            if (u.Contains("SUCCEED") || u.Contains("SUCCESS") || u.Contains("COMPLET") || u.Contains("APPROV"))
                return "SUCCEEDED";
            if (u.Contains("BASKET") && u.Contains("CANCEL"))
                return "BASKET_CANCELLED";
            if (u.Contains("PAYMENT") && u.Contains("CANCEL"))
                return "PAYMENT_CANCELLED";
            if (u.Contains("FAIL") || u.Contains("REJECT") || u.Contains("DECLIN"))
                return "FAILED";
            if (u == "CANCELLED" || u == "CANCELED") return "CANCELLED";
            if (u == "FAILED") return "FAILED";
            if (u == "SUCCEEDED" || u == "SUCCESS") return "SUCCEEDED";
            return "NONE";
        }

        /// <summary>
        /// Aynı anda birden çok olay gelebildiği için öncelik: SUCCEEDED → PAYMENT_* iptal/red → CANCELLED → BASKET_CANCELLED.
        /// </summary>
        private static string PreferCallbackOutcome(string current, string candidate)
        {
            // Ranks: success 40, payment cancel or failure 30, generic cancel 20, basket cancel
            // 10, any other non-empty value 5, none 0.
            int Rank(string o)
            {
                if (string.IsNullOrEmpty(o) || o == "NONE") return 0;
                string x = o.ToUpperInvariant();
                if (x == "SUCCEEDED") return 40;
                if (x == "PAYMENT_CANCELLED" || x == "FAILED" || x == "PAYMENT_FAILED") return 30;
                if (x == "CANCELLED" || x == "CANCELED") return 20;
                if (x == "BASKET_CANCELLED" || x == "BASKET_CANCELED") return 10;
                return 5;
            }
            // An empty or NONE candidate keeps the current value. On equal ranks the candidate
            // replaces it, so the later of two equal events wins.
            if (string.IsNullOrEmpty(candidate) || candidate == "NONE")
                return string.IsNullOrEmpty(current) ? "NONE" : current;
            return Rank(candidate) < Rank(current) ? current : candidate;
        }

        private static async Task<string> TryQueryCallbackPathAsync(string pathAndQuery)
        {
            // Built as a plain request without the merchant and secret headers, because it goes to
            // the callback server rather than the payment API. No response or an error status
            // gives NONE, and each answer is appended to the outcome log.
            string url = $"{CallbackBaseUrl.TrimEnd('/')}{pathAndQuery}";
            var resp = await SendWithRetryAsync(() => new HttpRequestMessage(HttpMethod.Get, url),
                "PaymentOutcome", retryOnTimeout: true);
            if (resp == null || !resp.IsSuccessStatusCode) return "NONE";
            string body = await resp.Content.ReadAsStringAsync();
            try { AppendLogFile("odeal_outcome.log", $"[{DateTime.Now:HH:mm:ss}] GET {url}\r\n{body}\r\n---\r\n"); } catch { }
            return ParseCallbackOutcomeJson(body);
        }

        /// <summary>
        /// Callback sunucusundan bu ödemenin outcome'unu sorgular (en iyi çabayla).
        /// Döner: "SUCCEEDED"/"PAYMENT_CANCELLED"/"FAILED"/"BASKET_CANCELLED"/"NONE".
        /// </summary>
        public static async Task<string> QueryPaymentOutcomeAsync(string referenceCode)
        {
            try
            {
                // The general Outcome endpoint is asked first. Then, for each lookup variant, the
                // PaymentCancelled, PaymentFailed and BasketCancelled endpoints are asked in that
                // order. A generic CANCELLED, CANCELED or FAILED from one of them is relabelled
                // with that endpoint's own outcome, any other answer is returned unchanged, and
                // the first non-NONE answer ends the search.
                if (string.IsNullOrEmpty(referenceCode) || !AnyCallbackHookActive) return "NONE";

                string fast = await QueryPaymentOutcomeFastAsync(referenceCode);
                if (fast != "NONE") return fast;

                foreach (string variant in RefCodeLookupVariants(referenceCode))
                {
                    string encodedRef = Uri.EscapeDataString(variant);
                    var pathChecks = new[]
                    {
                        Tuple.Create($"/api/OdealCallback/PaymentCancelled?refCode={encodedRef}", "PAYMENT_CANCELLED"),
                        Tuple.Create($"/api/OdealCallback/PaymentFailed?refCode={encodedRef}", "FAILED"),
                        Tuple.Create($"/api/OdealCallback/BasketCancelled?refCode={encodedRef}", "BASKET_CANCELLED"),
                    };
                    foreach (var pathMap in pathChecks)
                    {
                        string o = await TryQueryCallbackPathAsync(pathMap.Item1);
                        if (o == "NONE") continue;
                        if (o == "CANCELLED" || o == "CANCELED" || o == "FAILED")
                            return pathMap.Item2;
                        return o;
                    }
                }
                return "NONE";
            }
            catch (Exception ex) { Logger.Error("OdealOutcome", ex.Message); return "NONE"; }
        }

        public static bool IsOdealIntegrationActive()
        {
            return PosIntegrationConfig.IsOdealEnabled();
        }

        /// <summary>Arka plan konfigürasyon senkronunun tek seferlik kilidi (0 = serbest).</summary>
        private static volatile int _configurationSyncState = 0;
        public static void ResetConfigurationSyncState()
        {
            // Clears the one-time sync flag, so the next non-forced
            // UpdateMerchantConfigurationAsync sends the configuration again.
            Interlocked.Exchange(ref _configurationSyncState, 0);
        }

        /// <summary>Ham GET /configuration gövdesi — Admin log için.</summary>
        public static async Task<string> GetConfigurationRawAsync()
        {
            // Returns the status name and body separated by a line break, or "(yanıt yok)" when
            // there is no response. It is used only to log the configuration after a POST.
            string url = $"{BaseUrl.TrimEnd('/')}/configuration";
            var resp = await SendWithRetryAsync(() => CreateRequest(HttpMethod.Get, url),
                "GetConfig", retryOnTimeout: true);
            if (resp == null) return "(yanıt yok)";
            string status = $"{resp.StatusCode}";
            string body = await resp.Content.ReadAsStringAsync();
            return $"{status}\r\n{body}";
        }

        /// <summary>Ödeal JSON gövdesi — {"result":{...}} / {"data":{...}} / düz nesne olabiliyor.</summary>
        private static JObject ParseConfigurationBody(string json)
        {
            // Takes the object under result, else under data, else the root itself, and returns a
            // deep copy that the caller can change without touching the parsed tree. Blank,
            // invalid or non-object JSON gives an empty object.
            if (string.IsNullOrWhiteSpace(json)) return new JObject();
            try
            {
                var root = JToken.Parse(json) as JObject;
                if (root == null) return new JObject();
                var inner = root["result"] as JObject;
                if (inner != null) return (JObject)inner.DeepClone();
                var data = root["data"] as JObject;
                if (data != null) return (JObject)data.DeepClone();
                return (JObject)root.DeepClone();
            }
            catch { return new JObject(); }
        }

        /// <summary>
        /// POST /configuration gövdesi: kullanılmayan URL'ler NULL, eInvoiceIntegrator ODEAL;
        /// webhook URL'leri moda göre (tam / yalnız-iptal / kapalı) doldurulur.
        /// </summary>
        private static JObject BuildMergedConfigurationPayload(JObject current)
        {
            // Builds the payload from scratch: unrelated URL fields are set to explicit nulls and
            // the e-invoice integrator is fixed. CallbackEnabled is checked before
            // CancelHooksOnly, so when both flags are on, all four webhook URLs are written. With
            // both off, every webhook URL and the request key are nulled.
            var merged = new JObject();
            merged["eCommerceUrl"] = JValue.CreateNull();
            merged["basketUrl"] = JValue.CreateNull();
            merged["customerGetUrl"] = JValue.CreateNull();
            merged["customerPostUrl"] = JValue.CreateNull();
            merged["intentUrl"] = JValue.CreateNull();
            merged["callbackPayoutUrl"] = JValue.CreateNull();
            merged["eInvoiceCreatedUrl"] = JValue.CreateNull();
            merged["eInvoiceCancelledUrl"] = JValue.CreateNull();
            merged["eInvoiceIntegrator"] = "ODEAL";

            string cleanBase = CallbackBaseUrl.TrimEnd('/');
            string key = GetDbSetting("ODEAL_REQUESTKEY", "YOUR_ODEAL_REQUEST_KEY");
            if (CallbackEnabled)
            {
                merged["paymentSucceededUrl"] = $"{cleanBase}/api/OdealCallback/PaymentSucceeded";
                merged["paymentCancelledUrl"] = $"{cleanBase}/api/OdealCallback/PaymentCancelled";
                merged["paymentFailedUrl"] = $"{cleanBase}/api/OdealCallback/PaymentFailed";
                merged["basketCancelledUrl"] = $"{cleanBase}/api/OdealCallback/BasketCancelled";
                merged["odealRequestKey"] = key;
            }
            else if (CancelHooksOnly)
            {
                // Yalnız BasketCancelled + PaymentCancelled + PaymentFailed açık.
                merged["paymentSucceededUrl"] = JValue.CreateNull();
                merged["paymentCancelledUrl"] = $"{cleanBase}/api/OdealCallback/PaymentCancelled";
                merged["paymentFailedUrl"] = $"{cleanBase}/api/OdealCallback/PaymentFailed";
                merged["basketCancelledUrl"] = $"{cleanBase}/api/OdealCallback/BasketCancelled";
                merged["odealRequestKey"] = key;
            }
            else
            {
                merged["paymentSucceededUrl"] = JValue.CreateNull();
                merged["paymentCancelledUrl"] = JValue.CreateNull();
                merged["paymentFailedUrl"] = JValue.CreateNull();
                merged["basketCancelledUrl"] = JValue.CreateNull();
                merged["odealRequestKey"] = JValue.CreateNull();
            }
            return merged;
        }

        public static async Task<bool> UpdateMerchantConfigurationAsync(bool force = false)
        {
            // The integration must be on. After that, only the first non-forced call in the
            // process does the work; later non-forced calls return true at once, even though
            // nothing is sent. The flow is GET, build, POST, then GET again for the log. Every
            // failure on the non-forced path clears the flag so the next call retries, while a
            // success leaves it set. A forced call neither sets nor clears the flag.
            LastConfigurationError = null;
            if (!IsOdealIntegrationActive())
            {
                LastConfigurationError = "Ödeal entegrasyonu etkin değil (önce «Ödeal PAX» kutusunu işaretleyip kaydedin).";
                try
                {
                    WriteLogFile("odeal_config.log",
                        $"[{DateTime.Now:HH:mm:ss}] Ödeal entegrasyonu etkin değil (POS_ENABLED_ODEAL).\r\nSenkron atlandı.\r\nlogDir={ResolveLogDirectory()}");
                }
                catch { }
                return false;
            }

            // Zorlanmadıkça senkron yalnız bir kez yapılır.
            if (!force
                && Interlocked.CompareExchange(ref _configurationSyncState, 1, 0) != 0)
            {
                return true;
            }

            string url = $"{BaseUrl.TrimEnd('/')}/configuration";
            string getBody = "";
            JObject current = new JObject();
            try
            {
                // 1) GET — Ödeal'deki mevcut konfigürasyonu oku.
                var getResp = await SendWithRetryAsync(() => CreateRequest(HttpMethod.Get, url),
                    "GetConfig", retryOnTimeout: true);
                if (getResp != null && getResp.IsSuccessStatusCode)
                {
                    getBody = await getResp.Content.ReadAsStringAsync();
                    current = ParseConfigurationBody(getBody);
                }
                else if (getResp != null)
                {
                    getBody = await getResp.Content.ReadAsStringAsync();
                    Logger.Error("OdealConfig", $"GET /configuration: {getResp.StatusCode} {getBody}");
                    // A 401 or 403, or a body that mentions 2018 or "profil", means the keys or
                    // the environment are wrong, so the POST is skipped. Any other failing GET, a
                    // 500 for example, still goes on to the POST with an empty current
                    // configuration.
                    if (getResp.StatusCode == HttpStatusCode.Unauthorized
                        || getResp.StatusCode == HttpStatusCode.Forbidden
                        || getBody.IndexOf("2018", StringComparison.Ordinal) >= 0
                        || getBody.IndexOf("profil", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        LastConfigurationError = SummarizeConfigHttpError("GET", getResp.StatusCode.ToString(), getBody, url);
                        WriteLogFile("odeal_config.log",
                            $"[{DateTime.Now:HH:mm:ss}] GET FAIL\r\nurl={url}\r\n{getResp.StatusCode}\r\n{getBody}");
                        if (!force)
                            Interlocked.Exchange(ref _configurationSyncState, 0);
                        return false; // yanlis key/endpoint → POST atla
                    }
                }
                else
                {
                    getBody = $"(GET yanıt yok — ağ / TLS / BaseUrl: {url})";
                    LastConfigurationError = getBody;
                    Logger.Error("OdealConfig", getBody);
                    if (!force)
                        Interlocked.Exchange(ref _configurationSyncState, 0);
                    return false;
                }

                // 2) Gövdeyi hazırla.
                var merged = BuildMergedConfigurationPayload(current);
                // Nulls are included on purpose, so the fields set to JValue null reach the API as
                // explicit nulls and clear the stored values. The basket serialiser does the
                // opposite and leaves nulls out.
                string postJson = JsonConvert.SerializeObject(merged, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Include
                });

                // 3) POST.
                var postResp = await SendWithRetryAsync(() =>
                {
                    var req = CreateRequest(HttpMethod.Post, url);
                    req.Content = new StringContent(postJson, Encoding.UTF8, "application/json");
                    return req;
                }, "UpdateConfig", retryOnTimeout: true);
                string postBody = postResp != null ? await postResp.Content.ReadAsStringAsync() : "(yanıt yok)";

                // 4) POST sonrası GET /configuration ile sonucu log'a yaz.
                string afterBody = "";
                // The GET after the POST is for the log only; its result, even an exception, does
                // not change the return value.
                try { afterBody = "\r\n--- GET (sonra) ---\r\n" + await GetConfigurationRawAsync(); }
                catch (Exception getEx) { afterBody = "\r\n--- GET (sonra) hata: " + getEx.Message; }
                string logPath = GetLogFilePath("odeal_config.log");
                WriteLogFile("odeal_config.log",
                    $"[{DateTime.Now:HH:mm:ss}] GET-merge-POST\r\nurl={url}\r\nlogPath={logPath}\r\n--- GET (önce) ---\r\n{getBody}\r\n--- POST gövde ---\r\n{postJson}\r\n--- POST yanıt ({(postResp != null ? postResp.StatusCode.ToString() : "NULL")}) ---\r\n{postBody}{afterBody}");

                if (postResp == null || !postResp.IsSuccessStatusCode)
                {
                    if (!force)
                        Interlocked.Exchange(ref _configurationSyncState, 0);
                    LastConfigurationError = SummarizeConfigHttpError("POST",
                        postResp != null ? postResp.StatusCode.ToString() : "NULL",
                        postBody, url);
                    Logger.Error("OdealConfig", "Konfigürasyon güncellenemedi: " + postBody);
                    return false;
                }
                else
                {
                    Logger.Info("OdealConfig", "Ödeal konfigürasyonu güncellendi (mevcut tanımlar korunarak).");
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (!force)
                    Interlocked.Exchange(ref _configurationSyncState, 0);
                LastConfigurationError = "İstisna: " + ex.Message + "\nURL: " + url;
                WriteLogFile("odeal_config.log", $"[{DateTime.Now:HH:mm:ss}] EXCEPTION\r\nurl={url}\r\n{ex.Message}\r\n{ex.StackTrace}");
                Logger.Error("OdealConfig", ex.Message);
                return false;
            }
        }

        private static string SummarizeConfigHttpError(string verb, string status, string body, string url)
        {
            // Keeps up to 400 characters of the body and adds a hint: one for a 2018 or profile
            // error, which points to a mismatch between keys and environment, and one for 401 or
            // 403, which points to wrong keys. The 2018 check comes first, so a 401 that mentions
            // 2018 gets the profile hint.
            string b = (body ?? "").Trim();
            if (b.Length > 400) b = b.Substring(0, 400) + "…";
            string hint = "";
            if (b.IndexOf("2018", StringComparison.Ordinal) >= 0
                || b.IndexOf("profil", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                hint = "\n\nOlası neden: Secret/Merchant key ile seçili ortam (Prod/Test) uyuşmuyor.\nCanlı key → «Prod (Canlı)» seçin. Stage key → «Test (Stage)» seçin.";
            }
            else if (status == "Unauthorized" || status == "401" || status == "403" || status == "Forbidden")
            {
                hint = "\n\nOlası neden: Secret Key / Merchant Key hatalı veya yanlış ortam (Prod↔Test).";
            }
            return $"{verb} /configuration → {status}\nURL: {url}\n{b}{hint}";
        }

        /// <summary>
        /// Non-forced, so after the first successful sync in this process it returns at once
        /// without contacting the API.
        /// </summary>
        public static Task EnsureCallbackConfigRegisteredAsync() => UpdateMerchantConfigurationAsync(force: false);

        /// <summary>
        /// D2D merchant profilini onarır: tüm webhook bayraklarını kapatır ve tüm URL alanlarını NULL olarak
        /// POST /configuration ile yazar.
        /// </summary>
        public static async Task<Tuple<bool, string, string>> RepairD2DMerchantProfileAsync()
        {
            // Writes both webhook flags as "0" before posting, so later runs of
            // UpdateMerchantConfigurationAsync also choose the all-null webhook branch. A failed
            // flag write is logged and the POST is still sent. The payload nulls every URL field,
            // the request key and the invoice integrator. The tuple holds success, the status
            // text, and the response body or error message. The sync flag is left as it is.
            if (!IsOdealIntegrationActive())
                return Tuple.Create(false, "INACTIVE", "Ödeal entegrasyonu açık değil.");

            string url = $"{BaseUrl.TrimEnd('/')}/configuration";
            try
            {
                new DBOperations().UpdateSetting("ODEAL_CALLBACK_ENABLED", "0");
                new DBOperations().UpdateSetting("ODEAL_CANCEL_HOOKS_ONLY", "0");
            }
            catch (Exception ex)
            {
                Logger.Error("OdealRepairD2D", "Bayrak yazımı: " + ex.Message);
            }

            var payload = new JObject();
            payload["eCommerceUrl"] = JValue.CreateNull();
            payload["basketUrl"] = JValue.CreateNull();
            payload["customerGetUrl"] = JValue.CreateNull();
            payload["customerPostUrl"] = JValue.CreateNull();
            payload["intentUrl"] = JValue.CreateNull();
            payload["callbackPayoutUrl"] = JValue.CreateNull();
            payload["eInvoiceCreatedUrl"] = JValue.CreateNull();
            payload["eInvoiceCancelledUrl"] = JValue.CreateNull();
            payload["paymentSucceededUrl"] = JValue.CreateNull();
            payload["paymentCancelledUrl"] = JValue.CreateNull();
            payload["paymentFailedUrl"] = JValue.CreateNull();
            payload["basketCancelledUrl"] = JValue.CreateNull();
            payload["odealRequestKey"] = JValue.CreateNull();
            payload["eInvoiceIntegrator"] = JValue.CreateNull();
            payload["basketType"] = "SIMPLE";
            payload["closeAfterPayment"] = false;

            string postJson = JsonConvert.SerializeObject(payload, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Include
            });

            try
            {
                var resp = await SendWithRetryAsync(() =>
                {
                    var req = CreateRequest(HttpMethod.Post, url);
                    req.Content = new StringContent(postJson, Encoding.UTF8, "application/json");
                    return req;
                }, "RepairD2DProfile", retryOnTimeout: true);
                string body = resp != null ? await resp.Content.ReadAsStringAsync() : "(yanıt yok)";
                string status = resp != null ? resp.StatusCode.ToString() : "NO_RESPONSE";
                string afterBody = "";
                try { afterBody = "\r\n--- GET (sonra) ---\r\n" + await GetConfigurationRawAsync(); }
                catch (Exception ge) { afterBody = "\r\n--- GET (sonra) hata: " + ge.Message; }
                WriteLogFile("odeal_repair_d2d.log",
                    $"[{DateTime.Now:HH:mm:ss}] RepairD2DProfile\r\n--- POST gövde ---\r\n{postJson}\r\n--- POST yanıt ({status}) ---\r\n{body}{afterBody}");

                bool ok = resp != null && resp.IsSuccessStatusCode;
                if (!ok)
                    Logger.Error("OdealRepairD2D", "Profil onarımı başarısız: " + status + " " + body);
                else
                    Logger.Info("OdealRepairD2D", "D2D profili onarıldı: authorizationType=EXTERNAL_DEVICE_KEY, closeAfterPayment=true, basketType=null");
                return Tuple.Create(ok, status, body);
            }
            catch (Exception ex)
            {
                Logger.Error("OdealRepairD2D", ex.Message);
                return Tuple.Create(false, "EXCEPTION", ex.Message);
            }
        }

        /// <summary>
        /// Yalnız iptal webhook'larını (PaymentCancelled, PaymentFailed, BasketCancelled) açık bırakan
        /// profili yazar ve ilgili ayarları günceller.
        /// </summary>
        public static async Task<Tuple<bool, string, string>> EnableCancelOnlyWebhooksAsync()
        {
            // Writes CALLBACK_ENABLED as "0" and CANCEL_HOOKS_ONLY as "1" first, so later runs of
            // BuildMergedConfigurationPayload produce the same cancel-only webhook set. It then
            // posts a payload with only the three cancel and failure URLs and the request key
            // filled in. The return tuple has the same shape as in RepairD2DMerchantProfileAsync.
            if (!IsOdealIntegrationActive())
                return Tuple.Create(false, "INACTIVE", "Ödeal entegrasyonu açık değil.");

            string url = $"{BaseUrl.TrimEnd('/')}/configuration";
            try
            {
                new DBOperations().UpdateSetting("ODEAL_CALLBACK_ENABLED", "0");
                new DBOperations().UpdateSetting("ODEAL_CANCEL_HOOKS_ONLY", "1");
            }
            catch (Exception ex)
            {
                Logger.Error("OdealCancelHooks", "Bayrak yazımı: " + ex.Message);
            }

            string cleanBase = CallbackBaseUrl.TrimEnd('/');
            string key = GetDbSetting("ODEAL_REQUESTKEY", "YOUR_ODEAL_REQUEST_KEY");

            var payload = new JObject();
            payload["eCommerceUrl"] = JValue.CreateNull();
            payload["basketUrl"] = JValue.CreateNull();
            payload["customerGetUrl"] = JValue.CreateNull();
            payload["customerPostUrl"] = JValue.CreateNull();
            payload["intentUrl"] = JValue.CreateNull();
            payload["callbackPayoutUrl"] = JValue.CreateNull();
            payload["eInvoiceCreatedUrl"] = JValue.CreateNull();
            payload["eInvoiceCancelledUrl"] = JValue.CreateNull();
            payload["paymentSucceededUrl"] = JValue.CreateNull();
            payload["paymentCancelledUrl"] = $"{cleanBase}/api/OdealCallback/PaymentCancelled";
            payload["paymentFailedUrl"] = $"{cleanBase}/api/OdealCallback/PaymentFailed";
            payload["basketCancelledUrl"] = $"{cleanBase}/api/OdealCallback/BasketCancelled";
            payload["odealRequestKey"] = key;
            payload["eInvoiceIntegrator"] = "ODEAL";
            payload["basketType"] = "SIMPLE";
            payload["closeAfterPayment"] = false;

            string postJson = JsonConvert.SerializeObject(payload, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Include
            });

            try
            {
                var resp = await SendWithRetryAsync(() =>
                {
                    var req = CreateRequest(HttpMethod.Post, url);
                    req.Content = new StringContent(postJson, Encoding.UTF8, "application/json");
                    return req;
                }, "EnableCancelHooks", retryOnTimeout: true);
                string body = resp != null ? await resp.Content.ReadAsStringAsync() : "(yanıt yok)";
                string status = resp != null ? resp.StatusCode.ToString() : "NO_RESPONSE";
                string afterBody = "";
                try { afterBody = "\r\n--- GET (sonra) ---\r\n" + await GetConfigurationRawAsync(); }
                catch (Exception ge) { afterBody = "\r\n--- GET (sonra) hata: " + ge.Message; }
                WriteLogFile("odeal_cancel_hooks.log",
                    $"[{DateTime.Now:HH:mm:ss}] EnableCancelOnlyWebhooks\r\n--- POST gövde ---\r\n{postJson}\r\n--- POST yanıt ({status}) ---\r\n{body}{afterBody}");

                bool ok = resp != null && resp.IsSuccessStatusCode;
                if (!ok)
                    Logger.Error("OdealCancelHooks", "İptal-only webhook profili yazılamadı: " + status + " " + body);
                else
                    Logger.Info("OdealCancelHooks", "Hibrit mod aktif: sadece iptal webhook'ları açık.");
                return Tuple.Create(ok, status, body);
            }
            catch (Exception ex)
            {
                Logger.Error("OdealCancelHooks", ex.Message);
                return Tuple.Create(false, "EXCEPTION", ex.Message);
            }
        }

        /// <summary>
        /// Returns the basket reference code on success, "SKIP" when there is nothing to send (no
        /// items after discounts, no usable payment rows, or a total under 1), and null on a send
        /// failure, a semaphore timeout or an exception. Payment rows of type 3 and 5 are ignored.
        /// Types 1 and 4 are sent to the terminal as card and food card, and type 0 is cash.
        /// </summary>
        public static async Task<string> ProcessOdealPaymentAsync(List<PAYMENTHISTORY> phl, List<BARCODEDIMENSION> cartList, double totalAmount, string deviceKey)
        {
            try
            {
                await UpdateMerchantConfigurationAsync();

                bool hasValidItem = false;
                // Parçalı ödemede nakit kısmı POS'ta kalır; Ödeal'a yalnız kart + yemek kartı kısmı gider.
                double cardPart = 0, foodPart = 0, mixedCashAmount = 0;
                if (phl != null)
                {
                    foreach (var ph in phl)
                    {
                        if (ph.TYPE == 3 || ph.TYPE == 5) continue; // iptal satırları Ödeal'a gönderilmez
                        if (ph.TYPE == 1) cardPart += ph.VALUE;
                        else if (ph.TYPE == 4) foodPart += ph.VALUE;
                        else if (ph.TYPE == 0) mixedCashAmount += ph.VALUE;
                    }
                }
                double odealPart = cardPart + foodPart;
                // With both a cash part and a card or food part, the cash stays at the till and
                // the basket covers only the card and food parts. Example: total 150.00 with 50.00
                // cash and 100.00 card gives a basket of 100.00 with one CREDITCARD option. With
                // no cash part, the basket is the full totalAmount.
                bool hasMixedPayment = mixedCashAmount > 0.001 && odealPart > 0.001;
                double effectiveAmount = hasMixedPayment ? odealPart : totalAmount;
                if (hasMixedPayment)
                {
                    Logger.Info("OdealMixedPayment", $"Parcali: toplam={totalAmount:0.00}, nakit={mixedCashAmount:0.00} (POS), kart={cardPart:0.00}, yemek={foodPart:0.00} (Odeal)");
                }

                string fiFin3 = null;
                if (phl != null && phl.Count > 0)
                {
                    var uid = Guid.NewGuid();
                    // 20 hex characters from a GUID, an underscore, then the first payment row's
                    // transaction id. The transaction id is also the key SaveRefCode uses, and the
                    // underscore lets lookups match the 20-character prefix. Without payment rows
                    // a full GUID with dashes is used instead.
                    fiFin3 = uid.ToString().Replace("-", "").Substring(0, 20) + "_" + phl[0].TRANSACTIONID.ToString();
                }
                else { var uid3 = Guid.NewGuid(); fiFin3 = uid3.ToString(); }
                string refCode = fiFin3;

                bool hasAnyFood = foodPart > 0.001;

                var odealRequest = new OdealBasketRequest
                {
                    ReferenceCode = refCode,
                    ExternalDeviceKey = deviceKey,
                    BasketType = "SIMPLE",
                    ReceiptInfo = hasAnyFood
                        ? new OdealReceiptInfo { FoodCardBrand = PaymentTypeCodes.GetOdealFoodCardBrand() }
                        : null,
                    Customer = new OdealCustomer
                    {
                        ReferenceCode = "ANON_" + refCode.Substring(0, 8),
                        Type = "INDIVIDUAL",
                        Name = "Nihai",
                        Surname = "Tuketici",
                        IdentityNumber = "11111111111",
                        City = "Istanbul",
                        Town = "Merkez"
                    },
                    Price = new OdealPrice { GrossPrice = Convert.ToDecimal(effectiveAmount) },
                    Items = new List<OdealItem>(),
                    PaymentOptions = new List<OdealPaymentOption>()
                };

                // Item toplamını Ödeal'a giden tutara ölçekle; Price/Payment ile tutarlı olsun.
                double rawSum = 0;
                // The raw cart total leaves out discount rows, whose value is already reflected in
                // the amount paid.
                foreach (var c in cartList)
                {
                	if (IsDiscountBarcode(c.BARCODE)) continue;
                	rawSum += c.QUANTITY * c.SALESPRICE;
                }
                double scale = 1.0;
                double itemsOdealTarget = Math.Round(effectiveAmount, 2, MidpointRounding.AwayFromZero);
                // In the mixed example the cart total is 150.00 and the target is 100.00, so scale
                // = 0.6667 and every price is scaled down to match the card part. A ratio within
                // 0.0001 of 1, or a total of 0.01 or less on either side, leaves the prices as
                // they are.
                if (rawSum > 0.01 && itemsOdealTarget > 0.01)
                {
                    double s = itemsOdealTarget / rawSum;
                    if (s > 0 && Math.Abs(s - 1.0) > 0.0001) scale = s;
                }
                if (Math.Abs(scale - 1.0) > 0.0001)
                    Logger.Info("OdealItemScale", $"Item fiyatlari olceklendirildi: urun toplami={rawSum:0.00} → cihaza giden net={itemsOdealTarget:0.00} (scale={scale:0.0000}){(hasMixedPayment ? " [parcali odeme: sadece kart kismi]" : "")}");

                double itemsSum = 0;
                int lastItemIdx = -1;
                int lastZeroVatIdx = -1;
                var itemVatList = new List<int>();
                foreach (var item in cartList)
                {
                    if (IsDiscountBarcode(item.BARCODE)) continue;

                    int kdvInt = 0;
                    // A KDV value that cannot be converted is treated as 0% VAT.
                    try { kdvInt = Convert.ToInt32(item.KDV); } catch { kdvInt = 0; }
                    int productVat = MapOdealVatRatio(kdvInt);

                    string itemName = string.IsNullOrWhiteSpace(item.NAME) ? "URUN" : item.NAME;
                    if (IsMiscBarcode(item.BARCODE)) itemName = "MUHTELIF";
                    // Ürün adı en fazla 20 karakter.
                    if (itemName.Length > 20) itemName = itemName.Substring(0, 20);

                    string pBarcode = IsMiscBarcode(item.BARCODE) ? "MUHTELIF" : item.BARCODE;

                    decimal itemQty;
                    decimal itemGross;
                    // A fractional quantity becomes quantity 1 priced at the scaled line total,
                    // for example 0.75 × 12.00 = 9.00. A negative amount is clamped to 0 before
                    // rounding.
                    if (Math.Abs(item.QUANTITY - Math.Round(item.QUANTITY)) > 0.0001)
                    {
                        // Ondalıklı miktar: quantity=1 + satır toplamı birim fiyat olarak.
                        double lineTotalOde = item.QUANTITY * item.SALESPRICE * scale;
                        if (lineTotalOde < 0) lineTotalOde = 0;
                        itemQty = 1m;
                        itemGross = ToMoneyDecimal(Math.Round(lineTotalOde, 2, MidpointRounding.AwayFromZero));
                    }
                    else
                    {
                        // A whole quantity keeps its integer count and sends the scaled unit price
                        // rounded to kuruş, with a negative price clamped to 0.
                        double unitOde = item.SALESPRICE * scale;
                        if (unitOde < 0) unitOde = 0;
                        itemQty = Convert.ToDecimal(Math.Round(item.QUANTITY, 3, MidpointRounding.AwayFromZero));
                        if (Math.Abs(item.QUANTITY - Math.Round(item.QUANTITY)) <= 0.0001)
                            itemQty = (decimal)(long)Math.Round(item.QUANTITY);
                        itemGross = ToMoneyDecimal(Math.Round(unitOde, 2, MidpointRounding.AwayFromZero));
                    }
                    // 0 tutarlı kalem → minimum 0.01
                    if (itemGross < 0.01m && (double)itemGross * (double)itemQty < 0.005)
                        itemGross = 0.01m;

                    odealRequest.Items.Add(new OdealItem
                    {
                        Quantity = itemQty,
                        Product = new OdealProduct
                        {
                            UnitCode = "C62",
                            Name = itemName,
                            ReferenceCode = string.IsNullOrWhiteSpace(pBarcode) ? "MISC" : pBarcode,
                            Price = new OdealProductPrice
                            {
                                GrossPrice = itemGross,
                                VatRatio = productVat,
                                SctRatio = 0
                            }
                        }
                    });
                    itemsSum += (double)itemQty * (double)itemGross;
                    lastItemIdx = odealRequest.Items.Count - 1;
                    itemVatList.Add(productVat);
                    // Only records whether a VAT-0 item exists; TryFoldDeltaIntoProduct finds the
                    // actual target on its own.
                    if (productVat <= 0) lastZeroVatIdx = lastItemIdx;
                }

                if (odealRequest.Items.Count == 0)
                {
                    // İndirim satırları ayrıldıktan sonra gönderilecek ürün kalmadı.
                    Logger.Info("OdealSkipEmptyItems", "İskonto satırları ayrıldıktan sonra ürün kalmadı; sepet gönderilmedi.");
                    return "SKIP";
                }

                // The items must add up to the rounded target. The per-item rounding difference is
                // folded into an item without the VAT kuruş check. The total is then computed
                // again and the remaining difference logged, because a small delta spread over a
                // quantity above 1 can round away.
                double basketLockedTotal = itemsOdealTarget;
                double remain = Math.Round(basketLockedTotal - itemsSum, 2, MidpointRounding.AwayFromZero);
                if (lastItemIdx >= 0 && Math.Abs(remain) >= 0.005)
                {
                    // Yuvarlama farkını ürüne yedir (KDV0 ürün varsa ona).
                    bool fold = TryFoldDeltaIntoProduct(odealRequest, itemVatList, remain,
                        preferVatZero: lastZeroVatIdx >= 0, requireVatCompliant: false);
                    double verificationSum = 0;
                    foreach (var it in odealRequest.Items)
                        verificationSum += (double)it.Quantity * (double)it.Product.Price.GrossPrice;
                    verificationSum = Math.Round(verificationSum, 2, MidpointRounding.AwayFromZero);
                    double remainAfter = Math.Round(basketLockedTotal - verificationSum, 2, MidpointRounding.AwayFromZero);
                    Logger.Info("OdealRoundingFix", $"Delta ürüne yedirildi={fold}, Items.Sum={itemsSum:0.00} → kasa={basketLockedTotal:0.00}, delta={remain:0.00}, remain={remainAfter:0.00}");
                }

                // The header price is set to the rounded target, replacing the unrounded
                // conversion used when the request was created.
                odealRequest.Price.GrossPrice = ToMoneyDecimal(basketLockedTotal);

                if (hasMixedPayment)
                {
                    // Parçalı: Ödeal'a yalnız kart ve yemek kartı kısımları gider.
                    hasValidItem = true;
                    if (cardPart > 0.001)
                    {
                        odealRequest.PaymentOptions.Add(new OdealPaymentOption
                        {
                            Amount = Convert.ToDecimal(Math.Round(cardPart, 2, MidpointRounding.AwayFromZero)),
                            Type = "CREDITCARD"
                        });
                    }
                    if (foodPart > 0.001)
                    {
                        odealRequest.PaymentOptions.Add(new OdealPaymentOption
                        {
                            Amount = Convert.ToDecimal(Math.Round(foodPart, 2, MidpointRounding.AwayFromZero)),
                            Type = "FOOD_CARD"
                        });
                    }
                }
                else
                {
                    // Without mixed payment, every non-cancel row is sent as its own option, with
                    // the type taken from PaymentTypeCodes and the amount rounded. hasValidItem
                    // becomes true only when at least one such row exists; otherwise the method
                    // returns "SKIP".
                    foreach (var pay in phl)
                    {
                        if (pay.TYPE == 3 || pay.TYPE == 5) continue; // iptal kaydı, ödeal'a gönderilmez
                        hasValidItem = true;
                        string pType = PaymentTypeCodes.ToOdealPaymentType(pay.TYPE);

                        odealRequest.PaymentOptions.Add(new OdealPaymentOption
                        {
                            Amount = Convert.ToDecimal(Math.Round(pay.VALUE, 2, MidpointRounding.AwayFromZero)),
                            Type = pType
                        });
                    }
                }

                if (hasValidItem)
                {
                    // PaymentOptions toplamını Price'a eşitle; fark son ödemeye yansıtılır.
                    if (odealRequest.PaymentOptions.Count > 0)
                    {
                        // The payment options are made to add up to the header price by moving the
                        // difference onto the last option, never below 0. Example: price 100.00
                        // with options 60.00 and 39.99 leaves a delta of 0.01, and the last option
                        // becomes 40.00.
                        decimal paySum = 0;
                        for (int i = 0; i < odealRequest.PaymentOptions.Count; i++)
                            paySum += odealRequest.PaymentOptions[i].Amount;
                        decimal payDelta = odealRequest.Price.GrossPrice - paySum;
                        if (Math.Abs(payDelta) >= 0.01m)
                        {
                            int pm = odealRequest.PaymentOptions.Count - 1;
                            decimal adj = odealRequest.PaymentOptions[pm].Amount + payDelta;
                            if (adj < 0) adj = 0;
                            odealRequest.PaymentOptions[pm].Amount = adj;
                            Logger.Info("OdealPaymentRoundingFix", $"PaymentOptions toplamı {paySum:0.00} → Price {odealRequest.Price.GrossPrice:0.00}, son ödemeye delta {payDelta:+0.00;-0.00} yansıtıldı (yeni {adj:0.00})");
                        }
                    }

                    try
                    {
                        decimal sumItems = 0, sumPays = 0;
                        foreach (var it in odealRequest.Items)
                            sumItems += it.Quantity * it.Product.Price.GrossPrice;
                        for (int i = 0; i < odealRequest.PaymentOptions.Count; i++)
                            sumPays += odealRequest.PaymentOptions[i].Amount;
                        Logger.Info("OdealFinalTotals", $"Price={odealRequest.Price.GrossPrice:0.00}, ItemsSum={sumItems:0.00}, PaymentOptionsSum={sumPays:0.00}, ItemCount={odealRequest.Items.Count}, PayCount={odealRequest.PaymentOptions.Count}");
                    }
                    catch { }

                    // 1 TL alti işlemler Ödeal'a gönderilmez.
                    if (odealRequest.Price.GrossPrice < 1.0m)
                    {
                        Logger.Error("OdealSkip", $"Tutar {odealRequest.Price.GrossPrice} TL < 1 TL minimum, Ödeal'a gönderilmedi.");
                        return "SKIP";
                    }

                    // Semafor: aynı anda sadece 1 basket işlemi
                    if (!await _basketSemaphore.WaitAsync(TimeSpan.FromSeconds(25)))
                    {
                        Logger.Error("OdealSemaphore", "Semafor zaman aşımı - önceki işlem hala devam ediyor.");
                        return null;
                    }
                    try
                    {
                        await ClearDeviceAsync();
                        var response = await SendBasketAsync(odealRequest);
                        if (response != null && !response.IsSuccessStatusCode)
                        {
                            // 2044: kalemleri KDV-kuruş kuralına göre yeniden kurup bir kez daha gönder.
                            if ((LastBasketPostError ?? "").Contains("2044"))
                            {
                                const string yuv2044 = "2044 Geçersiz satış fiyatı — KDV-kuruş uyumu için yeniden denenecek (YUVARLAMA etiketi yok).";
                                Logger.Error("Odeal2044Retry", yuv2044);
                                // The rebuild targets the same locked total as the header price
                                // and the payment options, so they stay unchanged for the second
                                // post.
                                if (TryRebuildItemsForVatRule(odealRequest, itemVatList, basketLockedTotal))
                                {
                                    await ClearDeviceAsync();
                                    response = await SendBasketAsync(odealRequest);
                                }
                            }
                        }
                        if (response != null && response.IsSuccessStatusCode)
                        {
                            // The reference-code mapping is saved only after a successful post,
                            // and only when there is a payment row to supply the transaction id.
                            if (phl != null && phl.Count > 0) SaveRefCode(phl[0].TRANSACTIONID, refCode);
                            Logger.Info("OdealSendBasket", $"Sepet başarıyla gönderildi: ref={refCode}, tutar={effectiveAmount}{(hasMixedPayment ? " (parcali; sepet brutu=" + totalAmount.ToString("0.00") + ", nakit POS'ta tahsil=" + mixedCashAmount.ToString("0.00") + ")" : "")}");
                            return refCode;
                        }
                        else if (response != null)
                        {
                            string respBody = await response.Content.ReadAsStringAsync();
                            WriteLogFile("odeal_error.log", respBody);
                            Logger.Error("OdealSendBasketError", respBody);
                        }
                        return null;
                    }
                    finally
                    {
                        _basketSemaphore.Release();
                    }
                }
                else
                {
                    return "SKIP";
                }
            }
            catch (Exception ex)
            {
                Logger.Error("OdealProcessPayment", ex.Message);
                return null;
            }
        }

        public static async Task<bool> CancelPaymentAsync(string paxId, string referenceCode)
        {
            try
            {
                // Sends the same cancel request as the one-argument overload, with the
                // externalDeviceKey header added, and reduces the result to true for a success
                // status and false otherwise. paxId is not sent.
                string cleanBaseUrl = BaseUrl.TrimEnd('/');
                string url = $"{cleanBaseUrl}/payment/cancel";
                var requestModel = new ReferenceCodeRequest<string>(referenceCode);
                string json = JsonConvert.SerializeObject(requestModel);
                var response = await SendWithRetryAsync(() =>
                {
                    var req = CreateRequest(HttpMethod.Put, url);
                    req.Headers.Add("externalDeviceKey", ExternalDeviceKey);
                    req.Content = new StringContent(json, Encoding.UTF8, "application/json");
                    return req;
                }, "CancelPayment2", retryOnTimeout: true);
                if (response == null) return false;
                string respBody = await response.Content.ReadAsStringAsync();
                WriteLogFile("odeal_cancel_resp2.log", $"[{DateTime.Now:HH:mm:ss}] Status={response.StatusCode}\r\n{respBody}");
                if (response.IsSuccessStatusCode) return true;
                Logger.Error("OdealCancelPayment", respBody);
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("OdealCancelPayment", ex.Message);
                return false;
            }
        }

        public static async Task<bool> DeleteBasketAsync(string referenceCode)
        {
            try
            {
                // Deletes one basket, selected by the referenceCode header. It returns true only
                // for a success status, and false for an error status, no response or an
                // exception, all of which are logged.
                string cleanBaseUrl = BaseUrl.TrimEnd('/');
                string url = $"{cleanBaseUrl}/basket/delete";
                var response = await SendWithRetryAsync(() =>
                {
                    var req = CreateRequest(HttpMethod.Delete, url);
                    req.Headers.Add("externalDeviceKey", ExternalDeviceKey);
                    req.Headers.Add("referenceCode", referenceCode);
                    return req;
                }, "DeleteBasket", retryOnTimeout: true);
                if (response == null)
                {
                    Logger.Error("OdealDeleteBasket", $"Silinemedi (bağlantı hatası): {referenceCode}");
                    return false;
                }
                string respBody = await response.Content.ReadAsStringAsync();
                WriteLogFile("odeal_delete_basket.log", $"[{DateTime.Now:HH:mm:ss}] ref={referenceCode} Status={response.StatusCode}\r\n{respBody}");
                if (response.IsSuccessStatusCode)
                {
                    Logger.Info("OdealDeleteBasket", $"Sepet silindi: {referenceCode}");
                    return true;
                }
                Logger.Error("OdealDeleteBasket", $"Silinemedi ({referenceCode}): {respBody}");
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("OdealDeleteBasket", ex.Message);
                return false;
            }
        }
    }

    /// <summary>Ödeal payment/cancel gövdesi: tek alan {"referenceCode": …}.</summary>
    public sealed class ReferenceCodeRequest<T>
    {
        /// <summary>
        /// The reference code is set only through the constructor. Json.NET serialises the get-only
        /// property under the name given by JsonProperty, so a string T produces a body of the form
        /// {"referenceCode": "…"}.
        /// </summary>
        public ReferenceCodeRequest(T referenceCode) { ReferenceCode = referenceCode; }

        [JsonProperty("referenceCode")]
        public T ReferenceCode { get; }
    }
}
