/*
 * Defines the gateway's shared model types. A transport-neutral request and response pair is
 * paired with a write context that either writes JSON straight to an HttpListener context or
 * stores it for a TCP server. Desktop bridge connections run over a WebSocket or an in-process
 * queue. GatewayState keeps bridges and pairing tokens in concurrent maps and guards the device
 * list with one lock. It loads that list lazily from a JSON file and rewrites the whole file
 * through a temporary file after changes. Revoked devices stay in the list with a revocation time,
 * so lookups filter them out and re-registration clears the mark. A per-key sliding-window rate
 * limiter completes the set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MireVik
{
    /// <summary>HttpListener ya da TCP sunucusundan gelen isteğin taşıma bağımsız hali.</summary>
    internal sealed class GatewayHttpRequest
    {
        public string Method { get; set; }
        public string Path { get; set; }
        /// <summary>"?" ile başlar (HttpListener Url.Query gibi) ya da boştur.</summary>
        public string Query { get; set; }
        public Dictionary<string, string> Headers { get; set; }
        public JObject Body { get; set; }
        public string RemoteIp { get; set; }
    }

    internal sealed class GatewayHttpResponse
    {
        public int Status { get; set; }
        public object Body { get; set; }
    }

    /// <summary>Yanıtı ya doğrudan HttpListener'a yazar ya da TCP sunucusu için saklar.</summary>
    internal sealed class GatewayWriteContext
    {
        /// <summary>
        /// Null when the parameterless constructor is used, which is the TCP path where the
        /// response is only stored.
        /// </summary>
        private readonly HttpListenerContext _ctx;
        private GatewayHttpResponse _response;

        public GatewayWriteContext()
        {
        }

        public GatewayWriteContext(HttpListenerContext ctx)
        {
            _ctx = ctx;
        }

        public void Json(int status, object body)
        {
            // The response is stored for ToResponse even when it is also written to the listener;
            // a second call replaces it and writes again.
            _response = new GatewayHttpResponse { Status = status, Body = body };
            if (_ctx != null)
                MobileGatewayHost.WriteJsonToListener(_ctx, status, body);
        }

        public GatewayHttpResponse ToResponse()
        {
            // A 500 with an error body is returned when no handler called Json, so the TCP server
            // always has a response to send.
            return _response ?? new GatewayHttpResponse { Status = 500, Body = new { error = "Yanıt üretilmedi." } };
        }
    }

    internal sealed class BridgeResponse
    {
        public int Status { get; set; }
        public object Body { get; set; }
    }

    /// <summary>Aynı süreçteki Desktop köprüsü: gateway → desktop mesaj kuyruğu.</summary>
    internal sealed class InProcessBridgeChannel
    {
        /// <summary>
        /// Unbounded queue of JSON texts going from gateway to desktop, so adding never blocks.
        /// </summary>
        private readonly BlockingCollection<string> _toDesktop = new BlockingCollection<string>();
        private volatile bool _closed;

        public string StoreId { get; set; }

        public bool IsOpen => !_closed;

        public void SendToDesktop(string json)
        {
            // After Close, and for null text, messages are silently dropped.
            if (!_closed && json != null)
                _toDesktop.Add(json);
        }

        /// <summary>Desktop tarafının okuduğu, gateway'den desktop'a giden mesajlar.</summary>
        public bool TryReceiveFromDesktop(out string json, int timeoutMs)
        {
            json = null;
            if (_closed)
            {
                // Kapalı kanal okuyan döngüyü boşa döndürmesin
                Thread.Sleep(Math.Max(0, timeoutMs));
                return false;
            }
            // Waits up to timeoutMs and returns false with json null on timeout; once closed,
            // queued messages are no longer handed out.
            return _toDesktop.TryTake(out json, timeoutMs);
        }

        public void Close()
        {
            _closed = true;
        }
    }

    internal sealed class BridgeConnection
    {
        public string StoreId { get; set; }
        public string CompanyName { get; set; }
        public WebSocket Socket { get; set; }
        public InProcessBridgeChannel InProcess { get; set; }
        /// <summary>
        /// A single permit, so only one send runs on the socket at a time, since WebSocket allows
        /// only one outstanding send.
        /// </summary>
        public SemaphoreSlim SendLock { get; } = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Completion sources, keyed by string, for responses still awaited from this bridge.
        /// </summary>
        public ConcurrentDictionary<string, TaskCompletionSource<BridgeResponse>> Pending { get; } =
            new ConcurrentDictionary<string, TaskCompletionSource<BridgeResponse>>();
        public ConcurrentDictionary<string, TaskCompletionSource<bool>> PendingPairApprovals { get; } =
            new ConcurrentDictionary<string, TaskCompletionSource<bool>>();

        public bool IsActive
        {
            get
            {
                // When an in-process channel is set, it alone decides activity; otherwise only an
                // open WebSocket counts.
                if (InProcess != null)
                    return InProcess.IsOpen;
                return Socket != null && Socket.State == WebSocketState.Open;
            }
        }
    }

    internal sealed class PairTokenEntry
    {
        public string StoreId { get; set; }
        public string CompanyName { get; set; }
        public DateTime ExpiresAtUtc { get; set; }
        public DateTime? UsedAtUtc { get; set; }
    }

    /// <summary>Eşleşmiş (ya da iptal edilmiş) uzak cihaz kaydı.</summary>
    internal sealed class GatewayDevice
    {
        public string StoreId { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string ClientType { get; set; }
        public string DeviceToken { get; set; }
        public DateTime PairedAtUtc { get; set; }
        public DateTime? LastSeenUtc { get; set; }
        public string LastUsername { get; set; }
        /// <summary>
        /// A non-null value marks the record revoked; the record stays in the file and is hidden
        /// from lookups until RegisterDevice clears it.
        /// </summary>
        public DateTime? RevokedAtUtc { get; set; }
    }

    /// <summary>Köprüler, QR eşleme kodları ve cihazlar; cihazlar program klasöründeki dosyada kalıcıdır.</summary>
    internal sealed class GatewayState
    {
        private const string DevicesFileName = "mobile-gateway-devices.json";
        /// <summary>
        /// Guards _devices and _loaded; Bridges and PairTokens are concurrent maps used outside
        /// this lock.
        /// </summary>
        private readonly object _sync = new object();
        private readonly List<GatewayDevice> _devices = new List<GatewayDevice>();
        private bool _loaded;

        public ConcurrentDictionary<string, BridgeConnection> Bridges { get; } =
            new ConcurrentDictionary<string, BridgeConnection>(StringComparer.OrdinalIgnoreCase);
        public ConcurrentDictionary<string, PairTokenEntry> PairTokens { get; } =
            new ConcurrentDictionary<string, PairTokenEntry>(StringComparer.Ordinal);

        public static string DevicesFilePath => Path.Combine(GatewayConfig.DataDirectory, DevicesFileName);

        public void LoadPersisted()
        {
            lock (_sync)
            {
                if (_loaded)
                    return;
                // Set before reading so that FindAny's EnsureLoaded call inside the loop returns
                // at once instead of recursing; a failed read is also not retried.
                _loaded = true;
                if (!File.Exists(DevicesFilePath))
                    return;
                // Read or parse exceptions propagate; EnsureLoaded logs them, and the list stays
                // empty or partly filled.
                var list = JsonConvert.DeserializeObject<List<GatewayDevice>>(File.ReadAllText(DevicesFilePath));
                foreach (var d in list ?? new List<GatewayDevice>())
                {
                    // Drops records without a store or device id, and keeps only the first of
                    // duplicate store/device pairs.
                    if (d != null && !string.IsNullOrWhiteSpace(d.StoreId) && !string.IsNullOrWhiteSpace(d.DeviceId)
                        && FindAny(d.StoreId, d.DeviceId) == null)
                        _devices.Add(d);
                }
            }
        }

        public GatewayDevice FindDevice(string storeId, string deviceId)
        {
            lock (_sync)
            {
                var d = FindAny(storeId, deviceId);
                // Revoked records count as not found.
                return d != null && d.RevokedAtUtc == null ? d : null;
            }
        }

        public void RegisterDevice(string storeId, string deviceId, string deviceName, string token, string clientType)
        {
            lock (_sync)
            {
                // Reuses an existing record, revoked or not, so re-pairing replaces its name,
                // token and type, resets the pairing time and lifts any revocation.
                var d = FindAny(storeId, deviceId);
                if (d == null)
                {
                    d = new GatewayDevice { StoreId = storeId, DeviceId = deviceId };
                    _devices.Add(d);
                }
                d.DeviceName = deviceName;
                d.DeviceToken = token;
                d.ClientType = clientType;
                d.PairedAtUtc = DateTime.UtcNow;
                d.RevokedAtUtc = null;
                Save();
            }
        }

        public void TouchDevice(string storeId, string deviceId, string username)
        {
            lock (_sync)
            {
                var d = FindAny(storeId, deviceId);
                if (d == null || d.RevokedAtUtc != null)
                    return;
                var now = DateTime.UtcNow;
                // A change counts only when the trimmed, non-blank name differs exactly from the
                // stored one.
                var changed = !string.IsNullOrWhiteSpace(username) && !string.Equals(d.LastUsername, username.Trim(), StringComparison.Ordinal);
                // Staleness is measured from the previous touch, not from the last save. Touches
                // at 0:00, 0:30 and 2:00 save on the first (no earlier touch) and on the third (90
                // s gap), but not on the second.
                var stale = !d.LastSeenUtc.HasValue || now - d.LastSeenUtc.Value > TimeSpan.FromMinutes(1);
                d.LastSeenUtc = now;
                if (changed)
                    d.LastUsername = username.Trim();
                // Sık stok isteklerinde dosyayı her seferinde yazma
                if (changed || stale)
                    Save();
            }
        }

        public List<GatewayDevice> ListDevices(string storeId)
        {
            lock (_sync)
                return Active(storeId).OrderBy(d => d.PairedAtUtc).ToList();
        }

        public int CountDevices(string storeId)
        {
            lock (_sync)
                return Active(storeId).Count();
        }

        public int CountDevicesByType(string storeId, string clientType)
        {
            lock (_sync)
                return Active(storeId).Count(d => string.Equals(
                    string.IsNullOrWhiteSpace(d.ClientType) ? "mobile" : d.ClientType, clientType, StringComparison.OrdinalIgnoreCase));
        }

        public bool RevokeDevice(string storeId, string deviceId)
        {
            lock (_sync)
            {
                var d = FindAny(storeId, deviceId);
                // Returns false when the device is unknown in that store or is already revoked, so
                // the first revocation time is kept.
                if (d == null || d.RevokedAtUtc != null)
                    return false;
                d.RevokedAtUtc = DateTime.UtcNow;
                Save();
                return true;
            }
        }

        /// <summary>Cihaz bir mağazada iptal edilmiş ve hiçbir yerde yeniden eşleşmemişse true.</summary>
        public bool IsDeviceRevoked(string deviceId)
        {
            lock (_sync)
            {
                EnsureLoaded();
                var id = (deviceId ?? "").Trim();
                // Searches all stores: true only when some record is revoked and no record with
                // the same id is active, so a device still active elsewhere is not reported as
                // revoked.
                return _devices.Any(d => d.DeviceId == id && d.RevokedAtUtc != null)
                    && !_devices.Any(d => d.DeviceId == id && d.RevokedAtUtc == null);
            }
        }

        private IEnumerable<GatewayDevice> Active(string storeId)
        {
            EnsureLoaded();
            return _devices.Where(d => d.RevokedAtUtc == null
                && string.Equals(d.StoreId, (storeId ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
        }

        private GatewayDevice FindAny(string storeId, string deviceId)
        {
            EnsureLoaded();
            var sid = (storeId ?? "").Trim();
            var did = (deviceId ?? "").Trim();
            // Both ids are trimmed; store ids match ignoring case, device ids must match exactly.
            return _devices.FirstOrDefault(d => d.DeviceId == did
                && string.Equals(d.StoreId, sid, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Bağımsız başlatmada LoadPersisted çağrılmaz; ilk cihaz erişiminde dosya okunur.</summary>
        private void EnsureLoaded()
        {
            if (_loaded)
                return;
            // The lock taken in LoadPersisted is re-entrant, so callers that already hold _sync
            // can trigger the load.
            try { LoadPersisted(); }
            catch (Exception ex) { GatewayTraceLog.Warn("state", "Cihaz dosyası okunamadı: " + ex.Message); }
        }

        private void Save()
        {
            try
            {
                Directory.CreateDirectory(GatewayConfig.DataDirectory);
                // Writes to a temporary file first and then moves it into place; the existing file
                // is deleted only after the new text is fully written.
                var tmp = DevicesFilePath + ".tmp";
                File.WriteAllText(tmp, JsonConvert.SerializeObject(_devices, Formatting.Indented));
                if (File.Exists(DevicesFilePath))
                    File.Delete(DevicesFilePath);
                File.Move(tmp, DevicesFilePath);
            }
            catch (Exception ex)
            {
                // Errors are only logged; the in-memory change stays, and the next save writes the
                // whole list again.
                GatewayTraceLog.Warn("state", "Cihaz dosyası yazılamadı: " + ex.Message);
            }
        }
    }

    /// <summary>Kayan pencere: anahtar başına window içinde en fazla limit istek.</summary>
    internal sealed class GatewayRateLimiter
    {
        private readonly int _limit;
        private readonly TimeSpan _window;
        /// <summary>
        /// Per-key times of accepted requests, oldest first; each queue is locked on its own, so
        /// different keys do not contend.
        /// </summary>
        private readonly ConcurrentDictionary<string, Queue<DateTime>> _hits =
            new ConcurrentDictionary<string, Queue<DateTime>>(StringComparer.Ordinal);

        public GatewayRateLimiter(int limit, TimeSpan window)
        {
            _limit = limit;
            _window = window;
        }

        public bool TryAcquire(string key, out int retryAfterSeconds)
        {
            var now = DateTime.UtcNow;
            // A null key shares the "" bucket.
            var q = _hits.GetOrAdd(key ?? "", _ => new Queue<DateTime>());
            lock (q)
            {
                // A hit exactly one window old no longer counts.
                while (q.Count > 0 && now - q.Peek() >= _window)
                    q.Dequeue();
                // Rejected requests are not recorded, so retrying while blocked does not extend
                // the block.
                if (q.Count >= _limit)
                {
                    // Gives the seconds until the oldest counted hit leaves the window, rounded up
                    // and at least 1. With a limit of 5 per 60 s and the oldest hit 42.3 s ago,
                    // ceil(17.7) = 18.
                    retryAfterSeconds = Math.Max(1, (int)Math.Ceiling((_window - (now - q.Peek())).TotalSeconds));
                    return false;
                }
                q.Enqueue(now);
                retryAfterSeconds = 0;
                return true;
            }
        }
    }
}
