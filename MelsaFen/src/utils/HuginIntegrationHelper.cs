/*
 * Wraps the HTTP API of a receipt-printing cash device. The device is reached either directly on
 * the local network or through a token-authenticated gateway, chosen by the link-mode setting, and
 * every connection value is re-read from the database on each access. All calls go through
 * SendAsync, which checks settings, gets a cached bearer token in gateway mode, retries once on
 * 401 and passes the response to ReadHuginResponseAsync; failures return null and leave a
 * cashier-readable text in LastBasketPostError. A sale opens a document with
 * ProcessHuginPaymentAsync, then AwaitPaymentAsync builds items and payments, shows a wait dialog,
 * and cancels the document unless the dialog reports completion. The last error, receipt number
 * and EFT id, the token cache, the VAT-to-department map and the pending charge-account fields are
 * all static, so callers must read them right after the call that set them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelsaFen.Business;
using MelsaFen.Component.GeneralPages;
using MelsaFen.Data.utils;

namespace MelsaFen.utils
{
    /// <summary>
    /// Hugin S1 / TSM Gateway HTTP istemcisi.
    /// </summary>
    public static class HuginIntegrationHelper
    {
        // Belge iptal isteği için zaman aşımı (çağıran iptal edilebilir token vermediğinde).
        private const int CancelRequestTimeoutMs = 8000;

        /// <summary>
        /// Used by both Await* methods after the wait dialog closes. Swallowing any exception here
        /// keeps a failed owner restore from skipping the document cancellation that follows it.
        /// </summary>
        private static void ReleaseOwnerWindow(System.Windows.Forms.IWin32Window owner)
        {
            try { ThemedMessageBox.RestoreWinFormsOwner(owner); } catch { }
        }

        /// <summary>
        /// SslGate and _sslHooked make EnsureSslBypass add the certificate callback once, even if
        /// it is called again after the static constructor.
        /// </summary>
        private static readonly object SslGate = new object();
        private static bool _sslHooked;
        /// <summary>
        /// One client is reused for every request, including the token request. Per-call limits
        /// come from the cancellation tokens; the client-wide timeout set in the static constructor
        /// is the outer bound.
        /// </summary>
        private static readonly HttpClient SharedClient;

        // TSM access token önbelleği.
        private static readonly object TokenGate = new object();
        /// <summary>
        /// The token cache is guarded by TokenGate. A cached token is reused only while its
        /// recorded serial still equals the current SerialNo setting and the UTC expiry has not
        /// passed, so changing the serial in settings forces a fresh token on the next gateway
        /// call.
        /// </summary>
        private static string _cachedAccessToken;
        private static string _cachedAccessTokenSerial;
        private static DateTime _accessTokenExpiresUtc = DateTime.MinValue;

        /// <summary>Cihaz Wi‑Fi yerel IP’si DEĞİL — TSM için gateway URL’si (Hugin GMP desteğinden alınır).</summary>
        public const string TsmGatewayUrlHint = "https://…hugin…:4443";

        // KDV oranı -> cihaz departman numarası eşlemesi (Ayarlar'da kayıtlı ya da /settings yanıtından).
        private static readonly object DeptGate = new object();
        /// <summary>
        /// Null means "not loaded yet". EnsureDeptMapLoaded replaces null with a dictionary exactly
        /// once, so a map that loads empty stays empty until ApplyDepartmentsFromSettings swaps in
        /// a new one.
        /// </summary>
        private static Dictionary<int, int> _vatToDeptId; // KDV oranı (ör. 0,10,20) -> cihaz departman numarası
        /// <summary>
        /// Holds "settings" after ApplyDepartmentsFromSettings, the stored "source" value (or
        /// "disk") after loading from the database, and empty before either. It is only reported
        /// through GetDeptMapSnapshot.
        /// </summary>
        private static string _deptMapSource = "";

        // Cari hesap tahsilatı için SendCurrentAccountPaymentAsync'te hazırlanan ek alanlar.
        private static JObject _pendingChargeExtra;

        /// <summary>
        /// The certificate callback and the TLS 1.2 flag are installed before the shared client
        /// exists, so its first request already goes through them.
        /// </summary>
        static HuginIntegrationHelper()
        {
            EnsureSslBypass();
            SharedClient = new HttpClient();
            // A request running past three minutes throws TaskCanceledException. That type derives
            // from OperationCanceledException, so SendAsync reports it with the same
            // timeout/cancel message as an explicit cancellation.
            SharedClient.Timeout = TimeSpan.FromMinutes(3);
        }

        /// <summary>Son Hugin isteğinin hata açıklaması.</summary>
        public static string LastBasketPostError { get; private set; }

        /// <summary>Hugin'in döndürdüğü fiş no (data.receiptNo).</summary>
        public static string LastReceiptNo { get; private set; }

        /// <summary>Hugin EFT/POS işlem no (/pos/transactions/{id}/void için, data.eftPayment.transactionId).</summary>
        public static long LastEftTransactionId { get; private set; }

        /// <summary>206 = belge açık kaldı; kağıt (cover/paper) giderilince devam / yeniden dene.</summary>
        public static bool LastWasPartialFinalize { get; private set; }

        // --- Ayarlar okuyucular ---
        private static string GetDbSetting(string key, string fallback = "")
        {
            // A new DBOperations is created per read and there is no caching. That is why
            // LinkMode, BaseUrl and the header values take effect immediately after a settings
            // change, but it also means each property read is a database query.
            try
            {
                string v = new DBOperations().GetSetting(key);
                // A blank stored value counts as missing and yields the fallback; other values are
                // trimmed, so stray spaces around a URL or serial never reach the request.
                return string.IsNullOrWhiteSpace(v) ? fallback : v.Trim();
            }
            catch
            {
                // Only this exception path turns a null fallback into an empty string; the success
                // path returns the fallback as given.
                return fallback ?? "";
            }
        }

        // Bağlantı modu: "WIFI" (varsayılan), "WIRED" veya "TSM" (SIM → Gateway).
        public static string LinkMode
        {
            get
            {
                // Aliases fold into three modes. For example "4g", "sim" or "gateway" become
                // "TSM", "lan" or "dock" become "WIRED", and anything else, including a blank or
                // unknown value, becomes "WIFI".
                string v = (GetDbSetting("HUGIN_LINK_MODE", "WIFI") ?? "WIFI").Trim().ToUpperInvariant();
                if (v == "TSM" || v == "SIM" || v == "4G" || v == "GATEWAY")
                    return "TSM";
                if (v == "WIRED" || v == "LAN" || v == "DOCK")
                    return "WIRED";
                return "WIFI";
            }
        }

        /// <summary>
        /// Each read queries the database through LinkMode, so code that checks this several times
        /// in one request can see different answers if the setting changes in between.
        /// </summary>
        public static bool IsTsmMode => string.Equals(LinkMode, "TSM", StringComparison.OrdinalIgnoreCase);

        // Cihaz kök adresi (varsayılan: https://192.168.1.1:4443). TSM modunda varsayılan yoktur; gateway URL girilmeli.
        public static string BaseUrl
        {
            get
            {
                // Gateway mode has no default address. BaseUrl is then empty until configured, and
                // both SendAsync and EnsureAccessTokenAsync stop with a message instead of
                // sending.
                string fallback = IsTsmMode ? "" : "https://192.168.1.1:4443";
                string v = GetDbSetting("HUGIN_BASEURL", fallback);
                if (string.IsNullOrWhiteSpace(v)) v = fallback;
                return (v ?? "").Trim().TrimEnd('/');
            }
        }

        // X-SoftwareId: Hugin'in sözleşmede verdiği yazılım sağlayıcı VKN.
        public static string SoftwareId => GetDbSetting("HUGIN_SOFTWARE_ID", "");

        // X-SerialNo: cihaz mali sicili.
        public static string SerialNo => GetDbSetting("HUGIN_SERIAL_NO", "");

        // TSM refresh token — yalnız POST /v1/tsm/token gövdesinde gönderilir.
        public static string TsmRefreshToken => GetDbSetting("HUGIN_TSM_TOKEN", "");

        /// <summary>Sicil/token değiştiğinde yeniden Hugin token alınır.</summary>
        public static void ClearAccessTokenCache()
        {
            // Resetting the expiry to MinValue, as well as nulling the token, makes the next
            // EnsureAccessTokenAsync call request a new token. The token code calls this after a
            // failed token request, and SendAsync calls it on a 401.
            lock (TokenGate)
            {
                _cachedAccessToken = null;
                _cachedAccessTokenSerial = null;
                _accessTokenExpiresUtc = DateTime.MinValue;
            }
        }

        // X-HardwareId: MAC adresi. Ayarlarda verilmişse o kullanılır; yoksa otomatik tespit edilir (bkz. DetectMacAddress).
        public static string HardwareId
        {
            get
            {
                // A stored value is returned as-is without passing it through IsPlausibleMac. Only
                // when none is stored does adapter detection run, and its empty result makes
                // SendAsync refuse to send.
                string mac = GetDbSetting("HUGIN_HARDWARE_ID", "");
                if (!string.IsNullOrWhiteSpace(mac)) return mac;
                return DetectMacAddress();
            }
        }

        /// <summary>Ayırıcısı ne olursa olsun (":", "-", boşluk) 12 hanelik geçerli bir MAC olup olmadığını döndürür.</summary>
        public static bool IsPlausibleMac(string raw)
        {
            // Separators are ignored. For example "02:00:AA:BB:CC:DD" and "0200AABBCCDD" both
            // pass, while an all-zero or all-FF address fails.
            return TryParseMac(raw, out _);
        }

        /// <summary>
        /// Sanal/VPN adaptörleri hariç, en uygun fiziksel adaptörün MAC'ini "XX:XX:XX:XX:XX:XX" biçiminde döndürür. Bulamazsa boş döner.
        /// </summary>
        public static string DetectMacAddress()
        {
            // Walks every adapter, drops those that are down, loopback, tunnel, name-matched as
            // virtual, or carry an implausible address, and keeps the highest ScorePhysicalAdapter
            // result. Any exception during the walk yields an empty string.
            try
            {
                NetworkInterface best = null;
                // Starting below any possible score makes the first qualifying adapter win even
                // with a score of zero. Because the comparison is strict, the earlier adapter wins
                // a tie.
                int bestScore = int.MinValue;

                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus != OperationalStatus.Up) continue;
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel) continue;
                    // IsVirtualAdapter matches on the adapter's description and name, so a
                    // physical adapter whose description contains one of its markers is also
                    // skipped.
                    if (IsVirtualAdapter(nic)) continue;

                    PhysicalAddress pa = nic.GetPhysicalAddress();
                    if (pa == null) continue;
                    byte[] bytes = pa.GetAddressBytes();
                    if (bytes == null || !IsPlausibleMacBytes(bytes)) continue;

                    int score = ScorePhysicalAdapter(nic);
                    if (score > bestScore)
                    {
                        bestScore = score;
                        best = nic;
                    }
                }

                // The chosen adapter's address is read again at this point and formatted as six
                // colon-separated uppercase hex pairs.
                if (best != null)
                    return FormatMac(best.GetPhysicalAddress().GetAddressBytes());
            }
            catch { }
            return "";
        }

        private static bool TryParseMac(string raw, out byte[] bytes)
        {
            bytes = null;
            if (string.IsNullOrWhiteSpace(raw)) return false;
            // WMI/DB's legacy may return "23-45-67-89-AB-CD" or "02:00:AA:BB:CC:DD" or a 12-hex string.
            string hex = new string((raw ?? "").Where(char.IsLetterOrDigit).ToArray());
            // Non-alphanumeric characters are stripped first, so only the count of the remaining
            // characters matters here. A letter outside A–F survives the strip and then makes
            // Convert.ToByte throw, which returns false.
            if (hex.Length != 12) return false;
            try
            {
                // Each pair of characters becomes one byte, so "23456789ABCD" yields 0x23, 0x45,
                // 0x67, 0x89, 0xAB, 0xCD before the plausibility check.
                bytes = new byte[6];
                for (int i = 0; i < 6; i++)
                    bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            catch { return false; }
            return IsPlausibleMacBytes(bytes);
        }

        private static bool IsPlausibleMacBytes(byte[] bytes)
        {
            // Only the first six bytes are examined. Longer arrays are accepted, and FormatMac
            // also keeps just the first six.
            if (bytes == null || bytes.Length < 6) return false;
            bool allZero = true, allFF = true;
            int distinctish = 0;
            for (int i = 0; i < 6; i++)
            {
                // distinctish counts the non-zero bytes among the six.
                if (bytes[i] != 0) { allZero = false; distinctish++; }
                if (bytes[i] != 0xFF) allFF = false;
            }
            // Rejects the all-zero and broadcast patterns outright.
            if (allZero || allFF) return false;
            // Also rejects addresses with three leading zero bytes and at most one non-zero byte.
            // For example 00:00:00:00:00:05 fails, while 00:00:00:12:34:56 (three non-zero bytes)
            // passes.
            if (distinctish <= 1 && bytes[0] == 0x00 && bytes[1] == 0x00 && bytes[2] == 0x00)
                return false;
            return true;
        }

        private static string FormatMac(byte[] bytes)
        {
            // Each byte becomes two uppercase hex digits joined by colons; bytes 2, 171 and 16
            // become "02:AB:10".
            return string.Join(":", bytes.Take(6).Select(b => b.ToString("X2")));
        }

        private static bool IsVirtualAdapter(NetworkInterface nic)
        {
            // Description and name are upper-cased and joined so each marker is checked as a
            // case-insensitive substring of both at once. A single match excludes the adapter.
            string all = ((nic.Description ?? "") + " " + (nic.Name ?? "")).ToUpperInvariant();
            string[] virtualMarkers = new[]
            {
                "VMWARE", "VIRTUALBOX", "VBOX", "HYPER-V", "HYPERV", "VIRTUAL",
                "VPN", "TAP-", "TUN-", "WIREGUARD", "ZEROTIER", "HAMACHI",
                "BLUETOOTH", "TEREDO", "ISATAP", "MICROSOFT WI-FI DIRECT",
                "HOSTED NETWORK", "LOOPBACK", "PSEUDO", "NPCAP", "WAN MINIPORT"
            };
            foreach (string m in virtualMarkers)
            {
                if (all.Contains(m)) return true;
            }
            return false;
        }

        private static int ScorePhysicalAdapter(NetworkInterface nic)
        {
            // Wired adapters score 30 and Wi-Fi adapters 20, plus 15 for a non-loopback gateway
            // and 10 for an IPv4 address. A wired adapter with a gateway and IPv4 scores 55
            // against 45 for a similar Wi-Fi adapter, but a wired adapter without a gateway (40)
            // loses to a connected Wi-Fi adapter (45).
            int score = 0;
            if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet) score += 30;
            else if (nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) score += 20;

            try
            {
                var props = nic.GetIPProperties();
                if (props.GatewayAddresses != null &&
                    props.GatewayAddresses.Any(g => g.Address != null && !IPAddress.IsLoopback(g.Address)))
                    score += 15;
                if (props.UnicastAddresses != null &&
                    props.UnicastAddresses.Any(u => u.Address != null && u.Address.AddressFamily == AddressFamily.InterNetwork))
                    score += 10;
            }
            catch { }
            // If reading the IP properties throws, the adapter keeps just its type score.
            return score;
        }

        /// <summary>Cihaz/gateway adresine TCP ile ulaşılabiliyor mu bakar; ulaşılamıyorsa kasiyere gösterilecek açıklamayı, ulaşılıyorsa null döndürür.</summary>
        public static async Task<string> ProbeDeviceReachableAsync(string baseUrl, int timeoutMs = 2500)
        {
            // Returns null when a TCP connection succeeds and a cashier-facing explanation
            // otherwise. An unparsable address returns the example-format message without any
            // network attempt.
            Uri uri;
            try { uri = new Uri((baseUrl ?? "").Trim()); }
            catch { return "Cihaz adresi geçersiz. Örnek: https://192.168.1.110:4443"; }

            string host = uri.Host;
            // Uri.Port is already 443 for an https address with no explicit port. The 4443
            // fallback only applies when the parsed port is not positive, as with a scheme that
            // has no default port.
            int port = uri.Port > 0 ? uri.Port : 4443;
            // The "same local network" advice is chosen only for literal IP hosts.
            // IsPrivateOrLocal treats every DNS name as local, so without the TryParse check every
            // host name would get the local-network text.
            bool isPrivate = IPAddress.TryParse(host, out _) && IsPrivateOrLocal(uri);
            try
            {
                // The token source cancels the delay after the same interval, so the probe cannot
                // outlive timeoutMs.
                using (var cts = new CancellationTokenSource(timeoutMs))
                using (var client = new TcpClient())
                {
                    Task connect = client.ConnectAsync(host, port);
                    // Connect races the delay, and whichever finishes first decides the outcome. A
                    // connect that faults quickly also finishes first, which is why Connected is
                    // checked as well.
                    Task finished = await Task.WhenAny(connect, Task.Delay(timeoutMs, cts.Token)).ConfigureAwait(false);
                    if (finished != connect || !client.Connected)
                    {
                        return isPrivate
                            ? "PC, " + host + ":" + port + " adresine ulaşamıyor.\n\nSIM kart bu adresi açmaz. 192.168.x.x yerel ağdır; cihaz yalnızca hücresel (SIM) açıksa PC onu göremez.\n\nYapılacaklar:\n  • Cihazı mağaza Wi‑Fi’sine veya Ethernet / Dock’a alın (PC ile aynı ağ), veya\n  • Ayarlar → Hugin S1 → «SIM / 4G (TSM Gateway)» seçip Hugin’den aldığınız gateway + tsmToken girin."
                            : "PC, " + host + ":" + port + " adresine bağlanamadı. Gateway adresini, interneti ve güvenlik duvarını kontrol edin.";
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown while starting the connect, such as a name that does not
                // resolve, land here with the exception text. The same-network hint is added only
                // for private literal IPs.
                return "Cihaza TCP bağlantısı kurulamadı (" + host + ":" + port + "): " + ex.Message
                    + (isPrivate ? "\n\nSIM kart yerel ağı değiştirmez. Cihazı PC ile aynı Wi‑Fi / Ethernet’e alın." : "");
            }
            // Null signals "reachable"; SendAsync uses that to fall back to its own generic
            // connection message.
            return null;
        }

        /// <summary>Tutarı Hugin formatına (2 basamak, InvariantCulture) çevirir.</summary>
        public static string FormatAmount(double value)
        {
            // Rounds half away from zero and always writes two decimals with a dot, whatever the
            // machine culture. For example 12.345 becomes "12.35" and 7 becomes "7.00".
            return Math.Round(value, 2, MidpointRounding.AwayFromZero)
                .ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// KDV oranını (%) Hugin'e gönderilecek tamsayıya çevirir: %8 → 10, %18 → 20, negatif → 0; diğerleri olduğu gibi.
        /// </summary>
        public static int MapVatRate(object rawKdv)
        {
            // Convert.ToInt32 accepts numbers, numeric strings and numeric JSON values. It returns
            // 0 for null, and any conversion failure also gives 0.
            int raw = 0;
            try { raw = Convert.ToInt32(rawKdv); }
            catch { raw = 0; }

            // Fractional inputs are rounded to even by Convert.ToInt32 first, so 7.5 becomes 8 and
            // then maps to 10 here.
            if (raw == 8)  return 10;
            if (raw == 18) return 20;
            if (raw < 0)  return 0;
            return raw;
        }

        /// <summary>KDV → cihaz departman no eşlemesinin anlık kopyası.</summary>
        public sealed class HuginDeptMapSnapshot
        {
            public Dictionary<int, int> VatToDepartmentId { get; set; }
            public string Source { get; set; }      // "settings" | "disk" | ""
            public string Detail { get; set; }      // "%0→kısım 1, %10→kısım 9"
        }

        /// <summary>Geçerli KDV → departman eşlemesini (gerekirse Ayarlar'dan yükleyerek) döndürür.</summary>
        public static HuginDeptMapSnapshot GetDeptMapSnapshot()
        {
            // Loads the map if needed, then copies it under the lock so the caller can read or
            // change the snapshot without affecting the live map.
            EnsureDeptMapLoaded();
            lock (DeptGate)
            {
                // An empty map reports an empty Source even when _deptMapSource holds a value.
                if (_vatToDeptId == null || _vatToDeptId.Count == 0)
                    return new HuginDeptMapSnapshot { VatToDepartmentId = new Dictionary<int, int>(), Source = "", Detail = "henüz yok" };
                // The detail text is ordered by VAT rate; a map {10→9, 0→1} is shown as "%0→kısım
                // 1, %10→kısım 9".
                var copy = new Dictionary<int, int>(_vatToDeptId);
                string detail = string.Join(", ", copy.OrderBy(kv => kv.Key).Select(kv => "%" + kv.Key + "→kısım " + kv.Value));
                return new HuginDeptMapSnapshot { VatToDepartmentId = copy, Source = _deptMapSource ?? "", Detail = detail };
            }
        }

        /// <summary>
        /// KDV oranı için cihaz departman numarasını döndürür; eşlemede yoksa null (departmentId alanı gönderilmez, cihaz varsayılanı kullanılır).
        /// </summary>
        public static int? ResolveDepartmentId(int vatRate)
        {
            // Normalises the rate again with MapVatRate, so 18 finds the entry stored under 20.
            // BuildItems passes rates that are already mapped, and 10 and 20 map to themselves, so
            // mapping twice changes nothing.
            EnsureDeptMapLoaded();
            int key = MapVatRate(vatRate);
            lock (DeptGate)
            {
                // A stored department of zero or below is treated as absent, so the caller omits
                // departmentId and the device uses its own default.
                if (_vatToDeptId != null && _vatToDeptId.TryGetValue(key, out int d) && d > 0)
                    return d;
            }
            return null; // departman haritada yok -> departmentId alanı göndermeyelim
        }

        private static void EnsureDeptMapLoaded()
        {
            // The whole load runs under DeptGate, so a concurrent ResolveDepartmentId waits for it
            // instead of seeing a half-filled map.
            lock (DeptGate)
            {
                if (_vatToDeptId != null) return;
                // The empty dictionary is assigned before parsing, so a missing or broken setting
                // still counts as loaded and is not re-read on later calls.
                _vatToDeptId = new Dictionary<int, int>();

                // Ayarlar'da kayıtlı eşleme (HUGIN_DEPT_MAP JSON)
                try
                {
                    // The stored JSON is expected to look like
                    // {"source":"settings","map":{"10":9}}; ApplyDepartmentsFromSettings writes
                    // exactly this shape.
                    string json = GetDbSetting("HUGIN_DEPT_MAP", "");
                    if (!string.IsNullOrWhiteSpace(json))
                    {
                        JObject o = JObject.Parse(json);
                        JObject map = o["map"] as JObject;
                        if (map != null)
                        {
                            foreach (JProperty p in map.Properties())
                            {
                                // Keys that are not integers are skipped rather than aborting the
                                // load.
                                if (!int.TryParse(p.Name, NumberStyles.Integer, CultureInfo.InvariantCulture, out int vat))
                                    continue;
                                // Handles string values and numeric values alike. A value that
                                // cannot be cast to string throws into the outer catch, which
                                // stops the loop but keeps the entries already added.
                                string raw = (string)p.Value ?? p.Value?.ToString();
                                if (int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out int dep) && dep > 0)
                                    _vatToDeptId[vat] = dep;
                            }
                            // The source is recorded only when a "map" object exists; a missing
                            // "source" field is reported as "disk".
                            _deptMapSource = (string)o["source"] ?? "disk";
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// GET /settings yanıtındaki departments listesini KDV→cihaz departman eşlemesine uygular ve Ayarlar'a kaydeder.
        /// Aynı KDV birden fazla departmanda varsa ilk tanımlanan kullanılır.
        /// </summary>
        public static void ApplyDepartmentsFromSettings(JObject settingsResponse)
        {
            // Reads data.departments, takes each entry's id and normalised vatRate, and keeps the
            // first department per rate. For example ids 1 (VAT 0), 9 (VAT 10) and 12 (VAT 8) give
            // {0→1, 10→9}, because 8 maps to 10, which is already taken.
            JArray arr = settingsResponse?["data"]?["departments"] as JArray;
            if (arr == null || arr.Count == 0) return;

            var map = new Dictionary<int, int>();
            foreach (JToken d in arr)
            {
                int dept = 0;
                int vat = 0;
                try { dept = (int?)d["id"] ?? 0; } catch { dept = 0; }
                try { vat = MapVatRate(d["vatRate"]); } catch { vat = 0; }
                // A missing or non-numeric vatRate becomes 0, so such a department can claim the
                // zero-rate slot if no earlier one has.
                if (dept > 0 && !map.ContainsKey(vat)) // ilk departman kazanır
                    map[vat] = dept;
            }
            // If no entry had a positive id, the current map and the stored setting are left
            // untouched.
            if (map.Count == 0) return;

            // Memory is updated before the database write, so the new map takes effect for this
            // process even if the save fails.
            lock (DeptGate)
            {
                _vatToDeptId = new Dictionary<int, int>(map);
                _deptMapSource = "settings";
            }
            try
            {
                // savedUtc is stored but not read by EnsureDeptMapLoaded. The map values are
                // written as JSON numbers, which the loader's string/number handling accepts.
                JObject wrap = new JObject { ["source"] = "settings", ["savedUtc"] = DateTime.UtcNow.ToString("o"), ["map"] = new JObject() };
                foreach (KeyValuePair<int, int> kv in map)
                    ((JObject)wrap["map"])[kv.Key.ToString(CultureInfo.InvariantCulture)] = kv.Value;
                new DBOperations().UpdateSetting("HUGIN_DEPT_MAP", wrap.ToString(Newtonsoft.Json.Formatting.None));
            }
            catch { }
        }

        /// <summary>Ayarlar ekranından elle çağrılan "departman eşlemesini çek & kaydet" — GET /settings.</summary>
        public static async Task<HuginDeptMapSnapshot> FetchAndSaveDepartmentsAsync(CancellationToken ct = default)
        {
            // When the device returns nothing, the snapshot's Detail carries the error text and
            // Source stays null.
            JObject response = await GetSettingsAsync(false, ct).ConfigureAwait(false);
            if (response == null)
                return new HuginDeptMapSnapshot { VatToDepartmentId = new Dictionary<int, int>(), Detail = LastBasketPostError ?? "Yanıt yok" };
            // A response without usable departments leaves the old map, so the snapshot returned
            // afterwards may be the previous one.
            ApplyDepartmentsFromSettings(response);
            return GetDeptMapSnapshot();
        }

        /// <summary>
        /// Decides whether CreateDocumentAsync cancels open documents and tries again. The checks
        /// are case-insensitive substring matches, so any message containing "409", "conflict",
        /// "open" or "busy" anywhere qualifies, along with invalid-state and paper-out texts.
        /// </summary>
        private static bool IsRecoverableCreateError(string error)
        {
            string e = error ?? "";
            if (IsInvalidDeviceState(e) || IsPaperOutError(e))
                return true;
            return e.IndexOf("409", StringComparison.Ordinal) >= 0
                || e.IndexOf("Conflict", StringComparison.OrdinalIgnoreCase) >= 0
                || e.IndexOf("ERR_OPEN", StringComparison.OrdinalIgnoreCase) >= 0
                || e.IndexOf("already open", StringComparison.OrdinalIgnoreCase) >= 0
                || e.IndexOf("OPEN", StringComparison.OrdinalIgnoreCase) >= 0
                || e.IndexOf("BUSY", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>GET /v1/settings — cihaz ayarları ve departmanlar.</summary>
        public static async Task<JObject> GetSettingsAsync(bool pairWithoutSerial = false, CancellationToken ct = default)
        {
            // Pairing sends no serial header. BuildRequest also drops the header whenever the
            // stored serial is blank, even when includeSerial is true.
            return await SendAsync(HttpMethod.Get, "/v1/settings", null, includeSerial: !pairWithoutSerial, ct: ct).ConfigureAwait(false);
        }

        /// <summary>Sicilsiz GET /settings ile eşleşir; yanıttaki serialNo'yu HUGIN_SERIAL_NO olarak kaydeder ve departmanları uygular.</summary>
        public static async Task<string> PairAndSaveSerialAsync()
        {
            // In gateway mode SendAsync first needs an access token, and EnsureAccessTokenAsync
            // stops without a serial. Pairing therefore only gets a response over the direct link.
            JObject resp = await GetSettingsAsync(pairWithoutSerial: true).ConfigureAwait(false);
            if (resp == null) return null;
            // The serial is read from data.serialNo; a response without it leaves a message and
            // saves nothing.
            string serialNo = (string)resp["data"]?["serialNo"];
            if (string.IsNullOrWhiteSpace(serialNo))
            {
                LastBasketPostError = "Eşleşme yanıtında serialNo yok.";
                return null;
            }
            // A failed database write is swallowed, and the trimmed serial is still returned.
            try { new DBOperations().UpdateSetting("HUGIN_SERIAL_NO", serialNo.Trim()); } catch { }
            try { ApplyDepartmentsFromSettings(resp); } catch { }
            return serialNo.Trim();
        }

        /// <summary>GET /v1/status — cihaz durumu (açık belgeler dahil).</summary>
        public static async Task<JObject> GetStatusAsync(CancellationToken ct = default)
        {
            // Also used before resuming a document and by TryCancelOpenDocumentsAsync to find
            // documents that are still open.
            return await SendAsync(HttpMethod.Get, "/v1/status", null, includeSerial: true, ct: ct).ConfigureAwait(false);
        }

        /// <summary>Belgeyi Hugin'de iptal eder (POST /v1/documents/{id}/cancel). Önceki hata metni korunur.</summary>
        public static async Task<bool> CancelDocumentAsync(string documentId, CancellationToken ct = default)
        {
            // Returns true only when the device answered with a successful result. A blank id
            // returns false without touching LastBasketPostError.
            if (string.IsNullOrWhiteSpace(documentId)) return false;
            // SendAsync clears and overwrites LastBasketPostError. Saving it here lets the sale's
            // original error, rather than the cancel outcome, stay visible; when it was blank, the
            // cancel's own error remains.
            string keepError = LastBasketPostError;
            using (var linked = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                // Without a cancellable caller token the request gets an 8-second limit, so a
                // background cancel cannot wait for the shared client's three-minute timeout.
                if (!ct.CanBeCanceled)
                    linked.CancelAfter(CancelRequestTimeoutMs);
                try
                {
                    // SendAsync already turns cancellation and transport errors into a null
                    // result, so the catch blocks below only guard against anything thrown outside
                    // it.
                    JObject resp = await SendAsync(HttpMethod.Post, $"/v1/documents/{documentId.Trim()}/cancel", null, includeSerial: true, ct: linked.Token).ConfigureAwait(false);
                    if (!string.IsNullOrWhiteSpace(keepError))
                        LastBasketPostError = keepError;
                    return resp != null;
                }
                catch (OperationCanceledException)
                {
                    if (!string.IsNullOrWhiteSpace(keepError))
                        LastBasketPostError = keepError;
                    return false;
                }
                catch
                {
                    if (!string.IsNullOrWhiteSpace(keepError))
                        LastBasketPostError = keepError;
                    return false;
                }
            }
        }

        /// <summary>UI thread'ini bloklamadan Hugin’de açık belgeyi iptal eder.</summary>
        private static void CancelDocumentInBackground(string documentId)
        {
            // The task is not awaited, so the caller returns at once and any exception is dropped.
            // Because CancelDocumentAsync restores the saved error, a non-blank error shown to the
            // cashier is still in place when the cancel finishes.
            if (string.IsNullOrWhiteSpace(documentId)) return;
            string id = documentId.Trim();
            Task.Run(async () =>
            {
                try { await CancelDocumentAsync(id).ConfigureAwait(false); }
                catch { }
            });
        }

        /// <summary>Status yanıtındaki tüm açık belgeleri iptal eder.</summary>
        public static async Task TryCancelOpenDocumentsAsync()
        {
            // Status is read once and each open document is cancelled in turn, with no token, so
            // each cancel gets the 8-second limit. A null status yields an empty id list, and any
            // exception silently stops the remaining cancels.
            try
            {
                JObject status = await GetStatusAsync().ConfigureAwait(false);
                List<string> ids = CollectOpenDocumentIds(status);
                foreach (string id in ids)
                    await CancelDocumentAsync(id).ConfigureAwait(false);
            }
            catch { }
        }

        /// <summary>Hugin /status JObject'inden açık belge kimliklerini toplar (kapalı/iptal/tamamlandı atlanır).</summary>
        private static List<string> CollectOpenDocumentIds(JToken root)
        {
            var ids = new List<string>();
            CollectDocumentIdsWalk(root, ids);
            return ids;
        }

        private static bool LooksClosedDocumentStatus(string status)
        {
            // A missing or blank status counts as open, so documents the status response gives no
            // state for are still cancelled.
            string s = (status ?? "").Trim().ToUpperInvariant();
            return s == "CLOSED" || s == "CANCELLED" || s == "CANCELED" || s == "COMPLETED"
                || s == "PRINTED" || s == "SUCCESS" || s == "DONE";
        }

        private static void CollectDocumentIdsWalk(JToken token, List<string> ids)
        {
            // Recursively visits every object and array in the response, so open documents are
            // found at any nesting depth.
            if (token == null || ids == null) return;
            if (token is JObject jo)
            {
                // Accepts either spelling of the id and state fields.
                string did = (string)(jo["documentId"] ?? jo["documentID"]);
                string status = (string)(jo["documentStatus"] ?? jo["documentState"]);
                // Ids shorter than eight characters after trimming are skipped. In an array
                // holding {"documentId":"abcd1234","documentStatus":"OPEN"} and
                // {"documentId":"x"}, only the first is collected; duplicates are added once.
                if (!string.IsNullOrWhiteSpace(did) && did.Trim().Length >= 8 && !LooksClosedDocumentStatus(status))
                {
                    string v = did.Trim();
                    if (!ids.Contains(v)) ids.Add(v);
                }
                // The walk keeps descending after a match, so documents nested inside a matched
                // object are also found.
                foreach (JProperty p in jo.Properties())
                    CollectDocumentIdsWalk(p.Value, ids);
            }
            else if (token is JArray ja)
            {
                foreach (JToken item in ja)
                    CollectDocumentIdsWalk(item, ids);
            }
        }

        // Sertifika hatası yalnızca yerel ağdaki yapılandırılmış Hugin cihaz adresine giden isteklerde yoksayılır (TSM gateway için platform doğrulaması geçerlidir).
        private static void EnsureSslBypass()
        {
            // The callback is registered on ServicePointManager, which is process-wide. It is
            // therefore consulted for certificate errors on every connection that goes through it,
            // not only this class's requests.
            lock (SslGate)
            {
                if (_sslHooked) return;
                // ORs TLS 1.2 into the existing protocols instead of replacing them, so other
                // enabled versions stay on.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback += AcceptLocalHuginCert;
                _sslHooked = true;
            }
        }

        /// <summary>
        /// Runs only when the platform raises certificate errors. Such errors are accepted only
        /// outside gateway mode, for an HttpWebRequest whose host is private or local and equals
        /// the configured device host; every other case returns false.
        /// </summary>
        private static bool AcceptLocalHuginCert(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None) return true;
            try
            {
                // Each invocation reads the link mode and base URL from the database, so a mode
                // switch applies to the next connection.
                if (IsTsmMode) return false;
                var req = sender as HttpWebRequest;
                Uri baseUri = TryParseBaseUri();
                if (req != null && baseUri != null && IsPrivateOrLocal(req.RequestUri)
                    && string.Equals(req.RequestUri.Host, baseUri.Host, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            catch { }
            return false;
        }

        private static Uri TryParseBaseUri()
        {
            try { return new Uri(BaseUrl); } catch { return null; }
        }

        private static bool IsPrivateOrLocal(Uri u)
        {
            if (u == null) return false;
            string host = (u.Host ?? "").Trim();
            if (host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || host == "127.0.0.1") return true;
            if (!IPAddress.TryParse(host, out var ip)) return true; // DNS adı → Hugin modunda yerel alan adı
            if (ip.AddressFamily != AddressFamily.InterNetwork) return false;
            byte[] b = ip.GetAddressBytes();
            // IPv4 private ranges: first octet 10; 192.168; or 172 with a second octet from 16 to
            // 31. So 172.20.x.x is private and 172.32.x.x is not.
            if (b[0] == 10) return true;
            if (b[0] == 192 && b[1] == 168) return true;
            if (b[0] == 172 && b[1] >= 16 && b[1] <= 31) return true;
            return false;
        }

        /// <summary>
        /// Builds a fresh message per send, because an HttpRequestMessage cannot be sent twice; the
        /// 401 retry in SendAsync relies on this. Each header read queries the database, and
        /// HardwareId may re-run adapter detection.
        /// </summary>
        private static HttpRequestMessage BuildRequest(HttpMethod method, string path, object body, bool includeSerial, string bearerToken = null)
        {
            // The URL is plain concatenation, so path segments built by callers, such as document
            // ids, are used exactly as given.
            var req = new HttpRequestMessage(method, BaseUrl + path);
            req.Headers.TryAddWithoutValidation("X-SoftwareId", SoftwareId ?? "");
            req.Headers.TryAddWithoutValidation("X-HardwareId", HardwareId ?? "");
            // The serial header is sent only when requested and non-blank; an empty header is
            // never sent.
            if (includeSerial && !string.IsNullOrWhiteSpace(SerialNo))
                req.Headers.TryAddWithoutValidation("X-SerialNo", SerialNo);
            if (!string.IsNullOrWhiteSpace(bearerToken))
                req.Headers.TryAddWithoutValidation("Authorization", "Bearer " + bearerToken.Trim());
            req.Headers.Accept.ParseAdd("application/json");
            if (body != null)
            {
                // Anonymous objects and JObjects serialize the same way, so both the typed request
                // bodies and the finalize body built as a JObject go through here.
                string json = JsonConvert.SerializeObject(body);
                req.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }
            return req;
        }

        /// <summary>TSM modunda POST /v1/tsm/token ile access token alır ve süresi dolana dek önbellekte tutar.</summary>
        private static async Task<string> EnsureAccessTokenAsync(CancellationToken ct, bool forceRefresh = false)
        {
            // Outside gateway mode this returns null without setting an error, and SendAsync sends
            // no bearer. In gateway mode every null return comes with LastBasketPostError set.
            if (!IsTsmMode) return null;
            string serial = (SerialNo ?? "").Trim();
            if (string.IsNullOrWhiteSpace(serial))
            {
                LastBasketPostError = "SIM/4G (TSM) için mali sicil (X-SerialNo) zorunludur. Cihaz üzerindeki sicili Ayarlar → Hugin S1’e yazın.";
                return null;
            }
            string refreshToken = (TsmRefreshToken ?? "").Trim();
            if (string.IsNullOrWhiteSpace(refreshToken))
            {
                LastBasketPostError = "SIM/4G (TSM) için tsmToken boş. Hugin GMP destekten alınan refresh token’ı Ayarlar → Hugin S1’e yapıştırın.";
                return null;
            }
            if (string.IsNullOrWhiteSpace(BaseUrl))
            {
                LastBasketPostError = "TSM Gateway adresi boş. Hugin GMP destekten verilen gateway URL’sini «Cihaz / Gateway adresi» alanına yazın.";
                return null;
            }

            // Only the cache check holds the lock; the HTTP call runs outside it because a lock
            // body cannot contain an await. Concurrent callers may therefore each fetch a token,
            // and the last one stored wins.
            lock (TokenGate)
            {
                if (!forceRefresh && !string.IsNullOrWhiteSpace(_cachedAccessToken)
                    && string.Equals(_cachedAccessTokenSerial, serial, StringComparison.OrdinalIgnoreCase)
                    && DateTime.UtcNow < _accessTokenExpiresUtc)
                    return _cachedAccessToken;
            }

            try
            {
                // Sent straight on the shared client rather than through SendAsync, which would
                // itself call EnsureAccessTokenAsync. The refresh token goes in the body and the
                // serial in the header, with no bearer.
                using (HttpRequestMessage req = BuildRequest(HttpMethod.Post, "/v1/tsm/token", new
                {
                    refreshToken = refreshToken
                }, includeSerial: true))
                using (HttpResponseMessage resp = await SharedClient.SendAsync(req, ct).ConfigureAwait(false))
                {
                    string raw = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                    JObject jo = null;
                    try { jo = string.IsNullOrWhiteSpace(raw) ? new JObject() : JObject.Parse(raw); }
                    catch { jo = new JObject { ["raw"] = raw }; }
                    // A rejected refresh also clears the cache, so a stale token is not reused
                    // after the gateway refuses the refresh token.
                    if (!resp.IsSuccessStatusCode)
                    {
                        LastBasketPostError = DescribeError(resp.StatusCode, jo, raw);
                        ClearAccessTokenCache();
                        return null;
                    }

                    // Accepts the token under data or at the top level of the response.
                    string accessToken = (string)jo["data"]?["accessToken"] ?? (string)jo["accessToken"];
                    int expiresIn = 0;
                    try
                    {
                        // expiresIn may also sit under data or at the top level; a value that
                        // cannot be read as an int is treated as absent.
                        JToken et = jo["data"]?["expiresIn"] ?? jo["expiresIn"];
                        if (et != null) expiresIn = et.Value<int>();
                    }
                    catch { expiresIn = 0; }

                    if (string.IsNullOrWhiteSpace(accessToken))
                    {
                        LastBasketPostError = "TSM token yanıtında accessToken yok. tsmToken / gateway adresini Hugin ile doğrulayın.";
                        ClearAccessTokenCache();
                        return null;
                    }

                    // Token süresi dolmadan yenilemek için pay bırakılır; süre verilmemişse 10 dk.
                    int ttl = expiresIn > 120 ? expiresIn - 60 : (expiresIn > 0 ? Math.Max(30, expiresIn / 2) : 600);
                    // The lifetime is shortened before caching. For example 3600 seconds is cached
                    // for 3540, 100 for 50, 40 for 30, and a missing value for 600.
                    lock (TokenGate)
                    {
                        _cachedAccessToken = accessToken.Trim();
                        _cachedAccessTokenSerial = serial;
                        _accessTokenExpiresUtc = DateTime.UtcNow.AddSeconds(ttl);
                    }
                    return accessToken.Trim();
                }
            }
            catch (OperationCanceledException)
            {
                // Covers both caller cancellation and the shared client's timeout.
                LastBasketPostError = "TSM token isteği zaman aşımına uğradı veya iptal edildi.";
                return null;
            }
            catch (Exception ex)
            {
                // The full exception is logged, while the user-facing text carries only its
                // message plus setup advice.
                LastBasketPostError = "TSM token alınamadı: " + ex.Message
                    + "\n\nGateway adresi ve tsmToken’ı Hugin GMP destekten aldığınızdan emin olun. Cihazın SIM ile TSM’e bağlı olması gerekir.";
                try { Logger.Error("HuginTsmToken", ex.ToString()); } catch { }
                return null;
            }
        }

        /// <summary>GET /v1/tsm/devices/{serialNo} — TSM cihaz durumu sorgusu.</summary>
        public static async Task<JObject> QueryTsmDeviceStatusAsync(CancellationToken ct = default)
        {
            // Works in either link mode because it goes through SendAsync; the serial is
            // URL-escaped into the path, unlike the document ids used elsewhere.
            string serial = (SerialNo ?? "").Trim();
            if (string.IsNullOrWhiteSpace(serial))
            {
                LastBasketPostError = "Mali sicil boş — cihaz durumu sorgulanamaz.";
                return null;
            }
            return await SendAsync(HttpMethod.Get, "/v1/tsm/devices/" + Uri.EscapeDataString(serial), null, includeSerial: true, ct: ct)
                .ConfigureAwait(false);
        }

        private static async Task<JObject> SendAsync(HttpMethod method, string path, object body, bool includeSerial, CancellationToken ct)
        {
            // Clearing first means a successful call always leaves an empty error, and a null
            // result always comes with a fresh message.
            LastBasketPostError = "";
            // Settings are checked in order: address, software id, hardware id. Only the first
            // missing one is reported.
            if (string.IsNullOrWhiteSpace(BaseUrl))
            {
                LastBasketPostError = IsTsmMode
                    ? "TSM Gateway adresi boş. Ayarlar → Hugin S1’e Hugin’in verdiği gateway URL’sini yazın."
                    : "Hugin cihaz adresi (Base URL) boş.";
                return null;
            }
            if (string.IsNullOrWhiteSpace(SoftwareId))
            {
                LastBasketPostError = "Hugin yazılım VKN (X-SoftwareId) boş."
                    + " Ayarlar → Hugin S1 sekmesine entegrasyon sözleşmesindeki VKN’yi yazın.";
                return null;
            }
            if (string.IsNullOrWhiteSpace(HardwareId))
            {
                LastBasketPostError = "Hugin donanım kimliği (MAC) alınamadı. Ayarlar → Hugin S1’de MAC adresini girin.";
                return null;
            }

            // In gateway mode a failed token fetch stops here; EnsureAccessTokenAsync has already
            // written the reason.
            string token = null;
            if (IsTsmMode)
            {
                token = await EnsureAccessTokenAsync(ct).ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(token)) return null;
            }

            try
            {
                using (HttpRequestMessage req = BuildRequest(method, path, body, includeSerial, token))
                using (HttpResponseMessage resp = await SharedClient.SendAsync(req, ct).ConfigureAwait(false))
                {
                    // On a 401 in gateway mode the token is refreshed once and the request rebuilt
                    // and resent once. A second 401 is then read as an ordinary error, so there is
                    // no retry loop.
                    if (IsTsmMode && resp.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        ClearAccessTokenCache();
                        token = await EnsureAccessTokenAsync(ct, forceRefresh: true).ConfigureAwait(false);
                        if (string.IsNullOrWhiteSpace(token)) return null;
                        using (HttpRequestMessage req2 = BuildRequest(method, path, body, includeSerial, token))
                        using (HttpResponseMessage resp2 = await SharedClient.SendAsync(req2, ct).ConfigureAwait(false))
                        {
                            return await ReadHuginResponseAsync(method, path, resp2).ConfigureAwait(false);
                        }
                    }
                    return await ReadHuginResponseAsync(method, path, resp).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                // Includes the shared client's three-minute timeout and any caller cancellation.
                LastBasketPostError = "Hugin isteği zaman aşımına uğradı veya iptal edildi.";
                return null;
            }
            catch (Exception ex)
            {
                // On transport errors a 2-second TCP probe runs first. If the device or gateway is
                // unreachable, its more specific explanation replaces the generic message.
                string probe = null;
                try { probe = await ProbeDeviceReachableAsync(BaseUrl, 2000).ConfigureAwait(false); } catch { }

                if (IsTsmMode)
                {
                    LastBasketPostError = !string.IsNullOrWhiteSpace(probe)
                        ? probe
                        : "Hugin TSM Gateway bağlantı hatası: " + ex.Message
                          + "\n\nSIM/4G: cihaz TSM’e bağlı olmalı; PC internetten gateway’e (" + BaseUrl + ") ulaşmalı; tsmToken geçerli olmalı.";
                }
                else
                {
                    LastBasketPostError = !string.IsNullOrWhiteSpace(probe)
                        ? probe
                        : "Hugin S1 bağlantı hatası: " + ex.Message
                          + "\n\nSIM kart tek başına PC’nin cihaza ulaşmasını sağlamaz. Ya mağaza Wi‑Fi / Ethernet kullanın,"
                          + " ya da Ayarlar’da «SIM / 4G (TSM Gateway)» seçin.";
                }
                // Logged after the message is set, and a logging failure cannot change the null
                // result.
                try { Logger.Error("HuginHttp", ex.ToString()); } catch { }
                return null;
            }
        }

        /// <summary>
        /// Turns a response into a JObject or null. An empty body becomes an empty object, and a
        /// non-JSON body is wrapped under "raw" so DescribeError can still show it.
        /// </summary>
        private static async Task<JObject> ReadHuginResponseAsync(HttpMethod method, string path, HttpResponseMessage resp)
        {
                    string raw = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                    JObject jo = null;
                    try { jo = string.IsNullOrWhiteSpace(raw) ? new JObject() : JObject.Parse(raw); }
                    catch { jo = new JObject { ["raw"] = raw }; }

                    // A 206 is treated as failure (null) but flagged through
                    // LastWasPartialFinalize. This lets callers tell a paused, still-open document
                    // apart from a rejected one and resume it later.
                    if (resp.StatusCode == HttpStatusCode.PartialContent)
                    {
                        LastWasPartialFinalize = true;
                        LastBasketPostError = DescribeError(resp.StatusCode, jo, raw);
                        // A body-less 206 yields the 10-character prefix plus "HTTP 206", 18
                        // characters; even with a "{}" body appended it is only 20. Anything under
                        // 22 characters is replaced by the fixed paper-out text.
                        if (string.IsNullOrWhiteSpace(LastBasketPostError) || LastBasketPostError.Length < 22)
                            LastBasketPostError = "Hugin S1: Kâğıt yok veya fiş basılamadı (HTTP 206).";
                        try
                        {
                            // The EFT id is kept only when positive, so a 206 without one leaves
                            // the previous value.
                            long txId = (long?)jo["data"]?["eftPayment"]?["transactionId"] ?? 0;
                            if (txId > 0) LastEftTransactionId = txId;
                        }
                        catch { }
                        try { Logger.Error("HuginHttp", method + " " + path + " 206 " + LastBasketPostError); } catch { }
                        return null;
                    }

                    // Non-success codes are described and logged with method, path and numeric
                    // status.
                    if (!resp.IsSuccessStatusCode)
                    {
                        LastBasketPostError = DescribeError(resp.StatusCode, jo, raw);
                        try { Logger.Error("HuginHttp", method + " " + path + " " + (int)resp.StatusCode + " " + LastBasketPostError); } catch { }
                        return null;
                    }

                    // A 2xx reply can still fail. When a top-level status is present it must equal
                    // SUCCESS ignoring case; a missing status counts as success.
                    string status = (string)jo["status"];
                    if (!string.IsNullOrEmpty(status) && !status.Equals("SUCCESS", StringComparison.OrdinalIgnoreCase))
                    {
                        LastBasketPostError = DescribeError(resp.StatusCode, jo, raw);
                        return null;
                    }

                    return jo;
        }

        /// <summary>
        /// Builds "prefix + title, or HTTP code + ' — ' + description + ' (' + code + ')'". For
        /// example an error with title "Invalid state" and code ERR_INVALID_STATE gives the prefix
        /// plus "Invalid state (ERR_INVALID_STATE)". The Is* checks below match these texts, so the
        /// error code must stay in the message.
        /// </summary>
        private static string DescribeError(HttpStatusCode code, JObject jo, string raw)
        {
            string title = (string)jo?["error"]?["title"];
            string detail = (string)jo?["error"]?["description"];
            string errCode = (string)jo?["error"]?["code"];
            var sb = new StringBuilder();
            sb.Append("Hugin S1: ");
            if (!string.IsNullOrWhiteSpace(title)) sb.Append(title);
            else sb.Append("HTTP ").Append((int)code);
            if (!string.IsNullOrWhiteSpace(detail)) sb.Append(" — ").Append(detail);
            if (!string.IsNullOrWhiteSpace(errCode)) sb.Append(" (").Append(errCode).Append(")");
            // Raw text is appended only when no title, description or code was found, in practice
            // when the text is just the prefix plus "HTTP nnn". It is cut to 240 characters plus
            // an ellipsis.
            if (sb.Length < 20 && !string.IsNullOrWhiteSpace(raw))
                sb.Append(raw.Length > 240 ? raw.Substring(0, 240) + "…" : raw);
            return sb.ToString();
        }

        /// <summary>Cihazın mali servisi zaman aşımına uğradı mı.</summary>
        public static bool IsFiscalServiceTimeout(string error)
        {
            // Matches the device's error code or its English or Turkish wording anywhere in the
            // text, ignoring case.
            string e = error ?? "";
            return e.IndexOf("ERR_FISCAL_SERVICE_TIMEOUT", StringComparison.OrdinalIgnoreCase) >= 0
                || e.IndexOf("Fiscal service timeout", StringComparison.OrdinalIgnoreCase) >= 0
                || e.IndexOf("Fiscal servis zaman aşımı", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Cihaz şu an belge başlatamıyor (kâğıt, cihaz meşgul, açık/yarım fiş, satış ekranı dışında).
        /// </summary>
        public static bool IsInvalidDeviceState(string error)
        {
            // Any of these matches also makes IsRecoverableCreateError true, which triggers the
            // cancel-and-retry path when opening a document.
            string e = error ?? "";
            return e.IndexOf("ERR_INVALID_STATE", StringComparison.OrdinalIgnoreCase) >= 0
                || e.IndexOf("ÖKC durumu uygun değil", StringComparison.OrdinalIgnoreCase) >= 0
                || e.IndexOf("uygun durumda değil", StringComparison.OrdinalIgnoreCase) >= 0
                || e.IndexOf("invalid state", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>Hata metni kâğıt yok / kapak açık durumunu mu anlatıyor; kâğıt takılınca aynı sepet yeniden denenebilir.</summary>
        public static bool IsPaperOutError(string error)
        {
            // Empty text is never a paper error. ASCII tokens are matched on a lower-cased copy;
            // the localized phrases and the clear-required code are matched case-insensitively on
            // the original text.
            string e = error ?? "";
            if (e.Length == 0) return false;

            string low = e.ToLowerInvariant();
            if (low.IndexOf("err_printer_paper", StringComparison.Ordinal) >= 0
                || low.IndexOf("err_no_paper", StringComparison.Ordinal) >= 0
                || low.IndexOf("err_paper", StringComparison.Ordinal) >= 0
                || low.IndexOf("paper_end", StringComparison.Ordinal) >= 0
                || low.IndexOf("paper_out", StringComparison.Ordinal) >= 0
                || low.IndexOf("paperend", StringComparison.Ordinal) >= 0
                || low.IndexOf("no_paper", StringComparison.Ordinal) >= 0
                || low.IndexOf("out of paper", StringComparison.Ordinal) >= 0
                || low.IndexOf("paper out", StringComparison.Ordinal) >= 0
                || low.IndexOf("paper end", StringComparison.Ordinal) >= 0)
                return true;

            // The clear-required code and cover-open texts count as paper errors too, so they get
            // the "insert paper and continue" handling instead of cancellation.
            return e.IndexOf("kağıt yok", StringComparison.OrdinalIgnoreCase) >= 0
                || e.IndexOf("kagit yok", StringComparison.OrdinalIgnoreCase) >= 0
                || e.IndexOf("kâğıt yok", StringComparison.OrdinalIgnoreCase) >= 0
                || e.IndexOf("kağıt bitti", StringComparison.OrdinalIgnoreCase) >= 0
                || e.IndexOf("kagit bitti", StringComparison.OrdinalIgnoreCase) >= 0
                || e.IndexOf("kağıt takın", StringComparison.OrdinalIgnoreCase) >= 0
                || e.IndexOf("kağıt tak", StringComparison.OrdinalIgnoreCase) >= 0
                || e.IndexOf("ERR_CLEAR_REQUIRED", StringComparison.OrdinalIgnoreCase) >= 0
                || e.IndexOf("rulo kapa", StringComparison.OrdinalIgnoreCase) >= 0
                || e.IndexOf("kapak açık", StringComparison.OrdinalIgnoreCase) >= 0
                || e.IndexOf("cover open", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Decides in the Await* methods whether a failed document is cancelled in the background
        /// instead of being awaited.
        /// </summary>
        public static bool IsRetryablePrintWait(string error)
        {
            return IsPaperOutError(error);
        }

        /// <summary>Kasiyere gösterilecek Hugin hatası — gerçek sebebi + sepetin korunduğu açıkça.</summary>
        public static string FormatCashierError(string technical)
        {
            // Checks in priority order: paper out, fiscal timeout, invalid state, empty text, text
            // already carrying the basket-kept note, then anything else. Only the timeout branch
            // keeps the technical text; the paper and invalid-state branches replace it entirely.
            string t = (technical ?? "").Trim();

            if (IsPaperOutError(t))
            {
                return "Hugin S1’de kâğıt yok.\n\nKâğıdı takın, ardından «Kağıt Takıldı — Tamam»a basın. "
                    + "Fiş kaldığı yerden devam eder. Fişi cihazdan iptal etmeyin — sepet duruyor.\n\n"
                    + "Sepetiniz korundu — Tamam deyip tekrar deneyebilirsiniz.";
            }

            if (IsFiscalServiceTimeout(t))
            {
                return t
                    + "\n\nCihaz mali (fiscal) servisi yanıt vermedi. Kâğıt, GİB bağlantısı ve cihaz ekranını kontrol edin.\n\n"
                    + "Sepetiniz korundu — Tamam deyip tekrar deneyebilirsiniz.";
            }

            if (IsInvalidDeviceState(t))
            {
                return "Hugin S1 şu an yeni satış almıyor (cihaz meşgul, kâğıt uyarısı veya yarım fiş açık).\n\n"
                    + "Yapılacaklar:\n"
                    + "  • Kâğıdı takın; cihazdaki kırmızı «kâğıt yok» ekranını kapatın\n"
                    + "  • Cihazda açık / yarım fişi iptal edin veya tamamlayın\n"
                    + "  • Cihazı satış (ÖKC) ana ekranına alın\n\n"
                    + "\n\nSepetiniz korundu — Tamam deyip tekrar deneyebilirsiniz.";
            }

            if (string.IsNullOrEmpty(t))
                return "Hugin S1 belgesi gönderilemedi.\n\nSepetiniz korundu — Tamam deyip tekrar deneyebilirsiniz.";

            // Prevents the basket-kept note from being appended twice when the text has already
            // been through this method.
            if (t.IndexOf("Sepetiniz korundu", StringComparison.OrdinalIgnoreCase) >= 0)
                return t;

            // For example a message made of the prefix and "HTTP 500" is returned as that text, a
            // blank line and the basket-kept note.
            return t + "\n\nSepetiniz korundu — Tamam deyip tekrar deneyebilirsiniz.";
        }

        // --- Kalem ve ödeme JSON'ları ---

        /// <summary>Sepet satırlarından Hugin kalemlerini üretir; yuvarlama farkı son kaleme yansıtılır.</summary>
        public static List<JObject> BuildItems(IEnumerable<BARCODEDIMENSION> cartList, double fallbackTotal)
        {
            // Builds one item per usable cart line, then forces the item amounts to add up to
            // fallbackTotal by adjusting the last item. fallbackTotal is also the total used when
            // no line qualifies.
            var items = new List<JObject>();
            double sum = 0;
            if (cartList != null)
            {
                foreach (BARCODEDIMENSION line in cartList)
                {
                    if (line == null) continue;
                    double qty = line.QUANTITY;
                    // Zero or negative quantities are skipped, and so are lines whose rounded
                    // total is not positive, so negative-priced lines never become items.
                    if (qty <= 0.0001) continue;
                    double price = line.SALESPRICE;
                    double lineTotal = Math.Round(qty * price, 2, MidpointRounding.AwayFromZero);
                    if (lineTotal <= 0.0001) continue;

                    // Uses the name, else the barcode, else a fixed word, upper-cased with
                    // invariant rules and cut to 40 characters.
                    string name = (line.NAME ?? line.BARCODE ?? "URUN").Trim().ToUpperInvariant();
                    if (name.Length > 40) name = name.Substring(0, 40);
                    int vat = MapVatRate(line.KDV);
                    var item = new JObject { ["name"] = name, ["amount"] = FormatAmount(lineTotal), ["vatRate"] = vat };
                    // departmentId is added only when the VAT map has a positive department for
                    // this rate.
                    int? dept = ResolveDepartmentId(vat);
                    if (dept.HasValue)
                        item["departmentId"] = dept.Value;
                    items.Add(item);
                    sum += lineTotal;
                }
            }

            // When no line qualified but a total exists, one zero-VAT item carries the whole
            // amount, with no department.
            if (items.Count == 0 && fallbackTotal > 0.0001)
            {
                items.Add(new JObject { ["name"] = "SATIS", ["amount"] = FormatAmount(fallbackTotal), ["vatRate"] = 0 });
                sum = Math.Round(fallbackTotal, 2);
            }

            // The difference between the rounded target and the item sum goes entirely onto the
            // last item, whatever its VAT rate. Lines of 10.00 and 5.00 with a target of 14.90
            // give a difference of −0.10, so the last item becomes 4.90.
            double diff = Math.Round(Math.Round(fallbackTotal, 2, MidpointRounding.AwayFromZero) - sum, 2, MidpointRounding.AwayFromZero);
            // Differences under half a cent are treated as float noise and ignored.
            if (items.Count > 0 && Math.Abs(diff) >= 0.005)
            {
                JObject last = items[items.Count - 1];
                double.TryParse((string)last["amount"], NumberStyles.Any, CultureInfo.InvariantCulture, out double amount);
                amount = Math.Round(amount + diff, 2, MidpointRounding.AwayFromZero);
                // The last item never drops below 0.01, so a large discount on a small last line
                // leaves the item sum above the target.
                if (amount < 0.01) amount = 0.01;
                last["amount"] = FormatAmount(amount);
            }
            return items;
        }

        /// <summary>Ödeme geçmişinden Hugin ödemelerini üretir; hiç ödeme yoksa toplam nakit sayılır.</summary>
        public static List<JObject> BuildPayments(IEnumerable<PAYMENTHISTORY> phl, double fallbackTotal)
        {
            // Each positive entry becomes one payment, with its type code translated by
            // PaymentTypeCodes. Null entries, non-positive amounts and TYPE 2 entries are skipped.
            var payments = new List<JObject>();
            if (phl != null)
            {
                foreach (PAYMENTHISTORY p in phl)
                {
                    if (p == null || p.VALUE <= 0.0001 || p.TYPE == 2) continue;
                    payments.Add(new JObject { ["type"] = PaymentTypeCodes.ToHuginPaymentType(p.TYPE), ["amount"] = FormatAmount(p.VALUE) });
                }
            }
            // With no usable entries, the whole total is sent as one cash payment. The payment sum
            // is not reconciled with the item sum here.
            if (payments.Count == 0 && fallbackTotal > 0.0001)
                payments.Add(new JObject { ["type"] = "CASH", ["amount"] = FormatAmount(fallbackTotal) });
            return payments;
        }

        /// <summary>
        /// POST /v1/documents ile belge açar ve documentId döndürür. Cihazda açık belge/meşguliyet hatasında açık belgeler iptal edilip bir kez daha denenir.
        /// </summary>
        public static async Task<string> CreateDocumentAsync(string docCategory = "SALE", CancellationToken ct = default)
        {
            // The body is {"docCategory": ...}, defaulting to SALE.
            JObject r = await SendAsync(HttpMethod.Post, "/v1/documents", new
            {
                docCategory = docCategory ?? "SALE"
            }, includeSerial: true, ct: ct).ConfigureAwait(false);
            // Only one recovery attempt is made: cancel the open documents, wait 500 ms, then try
            // again. Errors that are not recoverable return straight away.
            if (r == null && IsRecoverableCreateError(LastBasketPostError))
            {
                string firstErr = LastBasketPostError;
                try { Logger.Info("HuginCreate", "recover " + firstErr); } catch { }

                // Cancelling leaves LastBasketPostError as the first failure, because
                // CancelDocumentAsync restores it.
                await TryCancelOpenDocumentsAsync().ConfigureAwait(false);
                // Cancellation during the pause is swallowed, so the second attempt still runs and
                // SendAsync reports the cancelled token.
                try { await Task.Delay(500, ct).ConfigureAwait(false); } catch { }
                r = await SendAsync(HttpMethod.Post, "/v1/documents", new
                {
                    docCategory = docCategory ?? "SALE"
                }, includeSerial: true, ct: ct).ConfigureAwait(false);

                // Keeps the first error if the retry left none.
                if (r == null && string.IsNullOrWhiteSpace(LastBasketPostError))
                    LastBasketPostError = firstErr;
            }

            // A successful reply without data.documentId returns null with LastBasketPostError
            // empty, because SendAsync cleared it.
            string docId = (string)r?["data"]?["documentId"];
            return string.IsNullOrWhiteSpace(docId) ? null : docId.Trim();
        }

        /// <summary>PUT /v1/documents/{id} — kalemleri ve ödemeleri belgeye gönderip belgeyi tamamlar.</summary>
        public static async Task<JObject> FinalizeDocumentAsync(string documentId, IList<JObject> items, IList<JObject> payments, CancellationToken ct, JObject extraFields = null)
        {
            // A blank id returns before any request, and LastWasPartialFinalize then keeps its
            // previous value.
            if (string.IsNullOrWhiteSpace(documentId))
            {
                LastBasketPostError = "Hugin belge kimliği boş.";
                return null;
            }

            // Reset before the call, so afterwards true means this finalize got a 206.
            LastWasPartialFinalize = false;
            // Payments are always sent, as an empty array when null. Items are sent only when
            // present, so charge-account documents carry no item list.
            var body = new JObject { ["payments"] = new JArray(payments ?? new List<JObject>()) };
            if (items != null && items.Count > 0)
                body["items"] = new JArray(items);
            // Extra fields are merged last, so a key such as "payments" in extraFields replaces
            // the one built above.
            if (extraFields != null)
            {
                foreach (JProperty p in extraFields.Properties())
                    body[p.Name] = p.Value;
            }

            JObject r = await SendAsync(HttpMethod.Put, "/v1/documents/" + documentId.Trim(), body, includeSerial: true, ct: ct).ConfigureAwait(false);
            // On success the receipt number and EFT id are overwritten, even with empty or zero.
            // On failure they are left as they were, apart from a 206 that carries an EFT id.
            if (r != null)
            {
                LastReceiptNo = (string)r["data"]?["receiptNo"] ?? "";
                long tx = 0;
                try { tx = (long?)r["data"]?["eftPayment"]?["transactionId"] ?? 0; }
                catch { tx = 0; }
                LastEftTransactionId = tx;
            }
            return r;
        }

        /// <summary>POST /v1/documents/{id}/resume — yarım kalan (206) belgeyi sürdürür; isteğe bağlı olarak önce /status sorgulanır.</summary>
        public static async Task<JObject> ResumeDocumentAsync(string documentId, CancellationToken ct = default, bool queryStatusFirst = true)
        {
            // The optional status query's result is ignored and its exceptions swallowed. Its
            // error text is cleared again by the resume request's SendAsync.
            if (string.IsNullOrWhiteSpace(documentId))
            {
                LastBasketPostError = "Hugin belge kimliği boş.";
                return null;
            }

            if (queryStatusFirst)
            {
                try { await GetStatusAsync(ct).ConfigureAwait(false); } catch { }
            }

            // A 206 on resume sets LastWasPartialFinalize again, so a still-paused document can be
            // resumed again.
            JObject r = await SendAsync(HttpMethod.Post, $"/v1/documents/{documentId.Trim()}/resume", null, includeSerial: true, ct: ct).ConfigureAwait(false);
            if (r != null)
            {
                string receipt = (string)r["data"]?["receiptNo"];
                // Unlike finalize, only a non-blank receipt number and a positive EFT id overwrite
                // the stored values.
                if (!string.IsNullOrWhiteSpace(receipt))
                    LastReceiptNo = receipt.Trim();
                try
                {
                    long tx = (long?)r["data"]?["eftPayment"]?["transactionId"] ?? 0;
                    if (tx > 0) LastEftTransactionId = tx;
                }
                catch { }
            }
            return r;
        }

        /// <summary>
        /// Satış için Hugin'de belge açar. Dönüş: documentId, entegrasyon kapalıysa veya tutar sıfırsa "SKIP", hatada null.
        /// </summary>
        public static async Task<string> ProcessHuginPaymentAsync(List<PAYMENTHISTORY> phl, List<BARCODEDIMENSION> cartList, double totalAmount)
        {
            // Clears the per-sale static results first, so a "SKIP" or an early failure never
            // reports a previous sale's receipt or EFT id.
            LastBasketPostError = "";
            LastReceiptNo = "";
            LastEftTransactionId = 0;
            // "SKIP" when the integration is disabled or the total is not positive.
            // AwaitPaymentAsync treats that value as success without showing any dialog.
            if (!PosIntegrationConfig.IsHuginEnabled())
                return "SKIP";
            if (totalAmount <= 0.0001)
                return "SKIP";
            // Without a stored serial, no document is opened and the message points to pairing.
            if (string.IsNullOrWhiteSpace(SerialNo))
            {
                LastBasketPostError = "Hugin mali sicil (X-SerialNo) boş. Ayarlar → Hugin S1’de «Eşleş / Bağlantı Testi» yapın.";
                return null;
            }

            // Only opens the document; items and payments are sent later, from the wait dialog
            // that AwaitPaymentAsync shows.
            string documentId = await CreateDocumentAsync("SALE").ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(documentId))
                return null;

            return documentId;
        }

        /// <summary>
        /// Must follow ProcessHuginPaymentAsync with its result. "SKIP" returns true and a blank id
        /// returns false, in both cases without a dialog.
        /// </summary>
        public static async Task<bool> AwaitPaymentAsync(System.Windows.Forms.IWin32Window owner, string documentId, List<PAYMENTHISTORY> phl, List<BARCODEDIMENSION> cartList, double totalAmount, bool isCard)
        {
            if (string.IsNullOrWhiteSpace(documentId) || documentId == "SKIP")
                return documentId == "SKIP";

            // totalAmount serves both as the target the items are adjusted to and as the fallback
            // item and payment amount.
            List<JObject> items = BuildItems(cartList, totalAmount);
            List<JObject> payments = BuildPayments(phl, totalAmount);
            // The modal dialog receives the document id, items, payments and card flag. Only a
            // PollResult of "COMPLETED" counts as a finished sale.
            using (HuginPaymentWaitDialog dlg = new HuginPaymentWaitDialog(documentId, items, payments, isCard, totalAmount, null))
            {
                dlg.ShowDialog(owner);
                if (dlg.PollResult == "COMPLETED")
                    return true;

                // The dialog's error detail, when present, replaces the current error, so the
                // cashier sees why the wait ended.
                LastBasketPostError = string.IsNullOrWhiteSpace(dlg.ErrorDetail) ? LastBasketPostError : dlg.ErrorDetail;
                ReleaseOwnerWindow(owner);
                // Outside a user cancel, a non-paper error has its document cancel awaited, up to
                // 8 seconds. A user cancel or paper wait is cancelled in the background so the UI
                // returns immediately. Either way, a document that did not complete gets a cancel
                // request.
                if (dlg.PollResult != "USER_CANCEL" && !IsRetryablePrintWait(LastBasketPostError))
                {
                    try { await CancelDocumentAsync(documentId).ConfigureAwait(false); } catch { }
                }
                else
                {
                    CancelDocumentInBackground(documentId);
                }
                return false;
            }
        }

        /// <summary>
        /// Ödeme bekleme penceresini açar; ödeme tamamlanınca belge bilgilerini iade için kaydeder.
        /// </summary>
        public static async Task<long?> AwaitPaymentAndRecordSaleAsync(System.Windows.Forms.IWin32Window owner, long transactionId,
            string documentId, List<PAYMENTHISTORY> phl, List<BARCODEDIMENSION> cartList, double totalAmount, bool isCard,
            TokenRefScope scope = TokenRefScope.Market, string restOrderId = null)
        {
            // Resumes on the calling context after the dialog. A false result (not completed)
            // returns null and records nothing.
            if (!await AwaitPaymentAsync(owner, documentId, phl, cartList, totalAmount, isCard).ConfigureAwait(true))
                return null;

            try
            {
                // The refund reference is built from the static receipt number and EFT id as they
                // stand when the dialog returns. A "SKIP" sale is also recorded, with "SKIP" as
                // its document id.
                HuginSaleRefStore.Save(scope, transactionId, new HuginSaleRefEntry
                {
                    DocumentId = documentId,
                    ReceiptNo = LastReceiptNo,
                    EftTransactionId = LastEftTransactionId,
                    TotalAmount = totalAmount,
                    IsCard = isCard,
                    SavedUtc = DateTime.UtcNow,
                    RestOrderId = restOrderId
                });
            }
            catch { }

            // The transaction id is returned even when saving the reference failed, because the
            // sale itself completed.
            return transactionId;
        }

        /// <summary>
        /// Records a sale completed outside AwaitPaymentAndRecordSaleAsync using the current static
        /// receipt and EFT values. It must run before any other request overwrites them.
        /// </summary>
        public static void RecordCompletedSale(TokenRefScope scope, long transactionId, string documentId,
            bool isCard, double amount, string restOrderId = null)
        {
            try
            {
                HuginSaleRefStore.Save(scope, transactionId, new HuginSaleRefEntry
                {
                    DocumentId = documentId,
                    ReceiptNo = LastReceiptNo,
                    EftTransactionId = LastEftTransactionId,
                    TotalAmount = amount,
                    IsCard = isCard,
                    SavedUtc = DateTime.UtcNow,
                    RestOrderId = restOrderId
                });
            }
            catch { }
        }

        /// <summary>
        /// Fiziksel iade: kartlı tam fiş iadesinde önce POS işlemi void edilir, sonra POS iadesi denenir; olmazsa REFUND belgesi kesilir.
        /// </summary>
        public static async Task<bool> ProcessHuginRefundAsync(long transactionId, List<BARCODEDIMENSION> cartItems, double amount, bool isCard, bool isFullReceiptVoid)
        {
            // Tries three routes in order and stops at the first success: void the original card
            // transaction, a card refund on the POS, then a REFUND document. Every request uses no
            // cancellation token, so only the shared client's timeout bounds it.
            LastBasketPostError = "";
            if (amount <= 0.0001)
            {
                LastBasketPostError = "İade tutarı geçersiz.";
                return false;
            }

            // The stored sale reference supplies the EFT id needed for a void; without it the void
            // step is skipped.
            HuginSaleRefEntry prior = HuginSaleRefStore.GetForRefundLookup(transactionId);

            // The void is tried only for card refunds of the full receipt whose original sale
            // recorded a positive EFT id.
            if (isCard && prior != null && prior.EftTransactionId > 0 && isFullReceiptVoid)
            {
                JObject voidResp = await SendAsync(HttpMethod.Post,
                    "/v1/pos/transactions/" + prior.EftTransactionId + "/void",
                    null, includeSerial: true, ct: CancellationToken.None).ConfigureAwait(false);
                if (voidResp != null)
                    return true;
            }

            // Sends only the formatted amount. Any failure here, or from the void above, is
            // overwritten by the next step's error.
            if (isCard)
            {
                JObject refundResp = await SendAsync(HttpMethod.Post, "/v1/pos/refunds", new
                {
                    amount = FormatAmount(amount)
                }, includeSerial: true, ct: CancellationToken.None).ConfigureAwait(false);
                if (refundResp != null)
                    return true;
            }

            // A REFUND document is opened for both card and cash refunds when the POS routes fail
            // or do not apply.
            string docId = await CreateDocumentAsync("REFUND").ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(docId))
            {
                if (string.IsNullOrWhiteSpace(LastBasketPostError))
                    LastBasketPostError = "Hugin iade belgesi açılamadı. Cihazdan manuel iade yapın.";
                return false;
            }

            // Items are rebuilt from the refunded cart lines and adjusted to the refund amount.
            var items = BuildItems(cartItems, amount);
            // A single payment covers the whole amount, card or cash as a whole, regardless of how
            // the original sale was split.
            var pays  = new List<JObject>
            {
                new JObject { ["type"] = isCard ? "EFT_POS" : "CASH", ["amount"] = FormatAmount(amount) }
            };
            JObject finResp = await FinalizeDocumentAsync(docId, items, pays, CancellationToken.None).ConfigureAwait(false);
            if (finResp != null)
                return true;

            // A document that opened but failed to finalize is cancelled; since it had an error,
            // that error stays visible.
            try { await CancelDocumentAsync(docId).ConfigureAwait(false); } catch { }
            return false;
        }

        /// <summary>
        /// Cari hesap tahsilatı için CHARGE_ACCOUNT belgesi açar; müşteri bilgileri AwaitChargeAccountAsync'te belgeye eklenir.
        /// </summary>
        public static async Task<string> SendCurrentAccountPaymentAsync(string customerName, double amount, bool isCreditCard, string customerId = null, string accountStatementCode = null, string accountStatementDate = null)
        {
            // Mirrors ProcessHuginPaymentAsync for account collections: clears static results,
            // returns "SKIP" when disabled or the amount is not positive, and needs a serial.
            LastBasketPostError = "";
            LastReceiptNo = "";
            LastEftTransactionId = 0;
            if (!PosIntegrationConfig.IsHuginEnabled())
                return "SKIP";
            if (amount <= 0.0001)
                return "SKIP";
            if (string.IsNullOrWhiteSpace(SerialNo))
            {
                LastBasketPostError = "Hugin mali sicil (X-SerialNo) boş. Ayarlar → Hugin S1’de eşleşme yapın.";
                return null;
            }

            string documentId = await CreateDocumentAsync("CHARGE_ACCOUNT").ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(documentId))
                return null;

            // Customer fields are kept in a static field only when a document opened.
            // AwaitChargeAccountAsync must be the next call, because another charge-account call
            // would overwrite them.
            _pendingChargeExtra = BuildChargeAccountExtra(customerName, customerId, accountStatementCode, accountStatementDate);
            return documentId;
        }

        /// <summary>
        /// Fills blanks with defaults: the name and statement code default to fixed words, the
        /// customer id to a fixed value, and the date to today's local date. The name is cut to 64
        /// characters.
        /// </summary>
        private static JObject BuildChargeAccountExtra(string customerName, string customerId, string accountStatementCode, string accountStatementDate)
        {
            string name = string.IsNullOrWhiteSpace(customerName) ? "CARI" : customerName.Trim();
            if (name.Length > 64) name = name.Substring(0, 64);
            // The default id is sent whenever no customer id is given.
            string cid = string.IsNullOrWhiteSpace(customerId) ? "11111111111" : customerId.Trim();
            string code = string.IsNullOrWhiteSpace(accountStatementCode) ? "CARI" : accountStatementCode.Trim();
            // A day-first date with dashes is reordered to year-month-day; a year-month-day value
            // passes the second parse unchanged. Unparsable text is sent as given.
            string rawDate = string.IsNullOrWhiteSpace(accountStatementDate) ? DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : accountStatementDate.Trim();
            // Tarih Hugin'e "yyyy-MM-dd" biçiminde gönderilir.
            if (DateTime.TryParseExact(rawDate, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime pStmt))
                rawDate = pStmt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            else if (DateTime.TryParse(rawDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out pStmt))
                rawDate = pStmt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            return new JObject
            {
                ["customer"] = new JObject { ["id"] = cid, ["name"] = name },
                ["accountStatementCode"] = code,
                ["accountStatementDate"] = rawDate
            };
        }

        /// <summary>
        /// Completes a document opened by SendCurrentAccountPaymentAsync through the same wait
        /// dialog and cancel rules as AwaitPaymentAsync. "SKIP" returns true and a blank id returns
        /// false.
        /// </summary>
        public static async Task<bool> AwaitChargeAccountAsync(System.Windows.Forms.IWin32Window owner, string documentId, double amount, bool isCard,
            string customerName = null, string customerId = null, string accountStatementCode = null, string accountStatementDate = null)
        {
            if (string.IsNullOrWhiteSpace(documentId) || documentId == "SKIP")
                return documentId == "SKIP";

            // Pending fields from SendCurrentAccountPaymentAsync take precedence, and the customer
            // arguments are used only when none are pending.
            JObject extra = _pendingChargeExtra ?? BuildChargeAccountExtra(customerName, customerId, accountStatementCode, accountStatementDate);
            // Cleared right away, so pending fields are used for one document only.
            _pendingChargeExtra = null;

            // A single card or cash payment covers the whole amount.
            var payments = new List<JObject>
            {
                new JObject { ["type"] = isCard ? "EFT_POS" : "CASH", ["amount"] = FormatAmount(amount) }
            };

            // No items are passed; the customer block, statement code and date travel as extra
            // fields.
            using (HuginPaymentWaitDialog dlg = new HuginPaymentWaitDialog(documentId, null, payments, isCard, amount, extra))
            {
                dlg.ShowDialog(owner);
                if (dlg.PollResult == "COMPLETED")
                    return true;

                LastBasketPostError = string.IsNullOrWhiteSpace(dlg.ErrorDetail) ? LastBasketPostError : dlg.ErrorDetail;
                ReleaseOwnerWindow(owner);

                // Same rule as for sales: errors other than a user cancel or paper wait have their
                // cancel awaited, and the rest are cancelled in the background.
                if (dlg.PollResult != "USER_CANCEL" && !IsRetryablePrintWait(LastBasketPostError))
                {
                    try { await CancelDocumentAsync(documentId).ConfigureAwait(false); } catch { }
                }
                else
                {
                    CancelDocumentInBackground(documentId);
                }
                return false;
            }
        }
    }
}
