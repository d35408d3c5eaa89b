/*
 * Runs up to two bridge channels: an in-process session with the embedded gateway, and a WebSocket
 * to the cloud relay. Each registers with a signature over the store id, machine name and UTC
 * timestamp text. EnsureStarted loads the settings and the store identity, then starts only the
 * channels that are enabled and not already running; Stop tears both down, and Restart chains the
 * two. Messages from either channel go through OnGatewayMessage, which marks that channel
 * registered, answers pairing requests, tracks paired and revoked devices, and routes requests.
 * Start and stop run under _gate; the registered flags are volatile, and each change is reported
 * through StateChanged.
 */
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelsaFen.utils;

namespace MelsaFen.MobileBridge
{
    /// <summary>
    /// Masaüstü köprüsü: gömülü gateway'e süreç içinden (ek kasa / LAN) ve mobil bulut açıksa
    /// bulut relay'ine giden WebSocket ile bağlanır; register imzası BridgeCrypto ile atılır.
    /// Gateway'den gelen pair_request / device_paired / device_revoked / request mesajlarını yanıtlar.
    /// </summary>
    internal sealed class CloudBridgeService
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds exactly one instance, on first access, even
        /// when several threads call it at once.
        /// </summary>
        private static readonly Lazy<CloudBridgeService> LazyInstance = new Lazy<CloudBridgeService>(() => new CloudBridgeService());
        public static CloudBridgeService Instance => LazyInstance.Value;

        /// <summary>
        /// Also raised from the thread-pool cloud loop, not only from the caller's thread.
        /// Exceptions thrown by handlers are swallowed in RaiseStateChanged.
        /// </summary>
        public event Action StateChanged;

        private readonly object _gate = new object();
        /// <summary>
        /// A null _local or _cloudCts means that channel is not running; EnsureStarted and Stop
        /// rely on these nulls.
        /// </summary>
        private EmbeddedGatewayBridgeSession _local;
        private CancellationTokenSource _cloudCts;
        private ClientWebSocket _cloudSocket;
        /// <summary>
        /// Volatile because the message callbacks set these flags on background threads while the
        /// public properties read them without taking the lock.
        /// </summary>
        private volatile bool _localRegistered;
        private volatile bool _cloudRegistered;

        public bool IsLocalLanConnected => _localRegistered;
        public bool IsMobileCloudConnected => _cloudRegistered;
        public bool IsConnected => _localRegistered || _cloudRegistered;
        public string LastError { get; private set; }
        public string PairedDeviceName { get; private set; }
        public DateTime? PairedDeviceAtUtc { get; private set; }

        private CloudBridgeService() { }

        /// <summary>Bağlı olmayan kanalları (LAN süreç içi, bulut) ayarlara göre başlatır; bağlı olana dokunmaz.</summary>
        public void EnsureStarted()
        {
            var cfg = CloudBridgeConfig.Load();
            var store = BridgeStoreContext.Load(cfg.RegisterSecret, true);
            lock (_gate)
            {
                // Without a store id, neither channel starts, including the LAN channel, which
                // does not need a license.
                if (!store.IsValid)
                {
                    SetError("Mağaza kimliği yok — firma kaydı / lisans kontrol edin.");
                    return;
                }
                if (cfg.EkKasaLanEnabled && _local == null)
                    StartLocal(cfg, store);
                if (cfg.MobileCloudEnabled && _cloudCts == null)
                {
                    // Only the cloud channel needs a real license. In that case _cloudCts stays
                    // null, so a later EnsureStarted tries again.
                    if (!store.HasRealLicense)
                        SetError("Mobil erişim için lisans gerekli.");
                    else
                    {
                        _cloudCts = new CancellationTokenSource();
                        var token = _cloudCts.Token;
                        // The loop runs outside the lock; its token belongs to this start, so
                        // Stop's Cancel ends exactly this loop.
                        Task.Run(() => CloudLoopAsync(cfg, store, token));
                    }
                }
            }
        }

        public void Restart()
        {
            // Stop must come first, because EnsureStarted skips any channel whose field is still
            // set.
            Stop();
            EnsureStarted();
        }

        public void Stop()
        {
            lock (_gate)
            {
                try { _local?.Dispose(); } catch { }
                _local = null;
                _localRegistered = false;
                try { _cloudCts?.Cancel(); } catch { }
                // Abort breaks a pending ReceiveAsync at once instead of waiting for the cancelled
                // token to be seen.
                try { _cloudSocket?.Abort(); } catch { }
                _cloudCts = null;
                _cloudSocket = null;
                _cloudRegistered = false;
            }
            // Raised after the lock is released, so handlers never run while _gate is held.
            RaiseStateChanged();
        }

        private void StartLocal(CloudBridgeConfig cfg, BridgeStoreContext store)
        {
            if (!EmbeddedGatewayBridge.IsAvailable)
            {
                SetError("Gömülü gateway çalışmıyor.");
                return;
            }
            try
            {
                // One instant is sent two ways: the unix seconds travel alongside the formatted
                // text, and that text is what gets signed.
                long unix = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                string ts = FormatTimestamp(unix);
                string machine = Environment.MachineName;
                string sig = BridgeCrypto.ComputeRegisterSignatureV10(cfg.RegisterSecret, store.StoreId, machine, ts);
                EmbeddedGatewayBridgeSession session = null;
                // The callback captures the session variable, which is assigned once Connect
                // returns; replies then go back over that same session.
                session = EmbeddedGatewayBridge.Connect(store.StoreId, machine, ts, unix, sig,
                    msg => OnGatewayMessage(msg, cfg, store, true, json => session.SendAsync(json)), store.CompanyName);
                _local = session;
                MobileBridgeTraceLog.Info("bridge", "Yerel köprü bağlandı store=" + store.StoreId);
            }
            catch (Exception ex)
            {
                // A signature-mismatch failure is shown with a user-facing message instead of the
                // raw exception text.
                SetError(BridgeCrypto.LooksLikeSignatureMismatch(ex.Message) ? BridgeCrypto.SignatureMismatchUserMessage : ex.Message);
            }
        }

        private async Task CloudLoopAsync(CloudBridgeConfig cfg, BridgeStoreContext store, CancellationToken ct)
        {
            // Backoff: the delay is reset to the minimum after each received message and doubled
            // after each wait, up to the maximum. Example: min 2 and max 30 give waits of 2, 4, 8,
            // 16, 30, 30 seconds.
            int delay = Math.Max(1, cfg.ReconnectMinSeconds);
            while (!ct.IsCancellationRequested)
            {
                var ws = new ClientWebSocket();
                // Kept in a field so Stop can abort whichever socket is current.
                _cloudSocket = ws;
                try
                {
                    await ws.ConnectAsync(new Uri(cfg.GatewayWebSocketUrl), ct).ConfigureAwait(false);
                    long unix = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    string ts = FormatTimestamp(unix);
                    string machine = Environment.MachineName;
                    // Bound to this socket and this token, and handed to OnGatewayMessage so that
                    // replies leave on the channel the message came from.
                    Func<string, Task> send = json => ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(json)),
                        WebSocketMessageType.Text, true, ct);
                    await send(JsonConvert.SerializeObject(new
                    {
                        type = "register", storeId = store.StoreId, machineId = machine, timestamp = ts, timestampUnix = unix,
                        registerSignature = BridgeCrypto.ComputeRegisterSignatureV10(cfg.RegisterSecret, store.StoreId, machine, ts),
                        companyName = store.CompanyName
                    })).ConfigureAwait(false);
                    // Messages larger than 64 KB arrive in several frames; the do-while appends
                    // them until EndOfMessage.
                    var buffer = new byte[64 * 1024];
                    while (ws.State == WebSocketState.Open && !ct.IsCancellationRequested)
                    {
                        var sb = new StringBuilder();
                        WebSocketReceiveResult r;
                        do
                        {
                            r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), ct).ConfigureAwait(false);
                            if (r.MessageType == WebSocketMessageType.Close) break;
                            sb.Append(Encoding.UTF8.GetString(buffer, 0, r.Count));
                        } while (!r.EndOfMessage);
                        // A Close frame ends the inner loop; the finally block and the retry wait
                        // then follow.
                        if (r.MessageType == WebSocketMessageType.Close) break;
                        delay = Math.Max(1, cfg.ReconnectMinSeconds);
                        OnGatewayMessage(sb.ToString(), cfg, store, false, send);
                    }
                }
                catch (Exception ex)
                {
                    // Errors raised after cancellation come from Stop and are not reported.
                    if (!ct.IsCancellationRequested) SetError("Mobil bulut: " + ex.Message);
                }
                finally
                {
                    // Cleared on every exit from the inner loop, so IsMobileCloudConnected never
                    // reports a closed socket as connected.
                    _cloudRegistered = false;
                    try { ws.Dispose(); } catch { }
                    RaiseStateChanged();
                }
                // Cancellation during the wait throws here, and the catch ends the loop.
                try { await Task.Delay(TimeSpan.FromSeconds(delay), ct).ConfigureAwait(false); } catch { return; }
                delay = Math.Min(Math.Max(delay * 2, 1), Math.Max(1, cfg.ReconnectMaxSeconds));
            }
        }

        private void OnGatewayMessage(string json, CloudBridgeConfig cfg, BridgeStoreContext store, bool local, Func<string, Task> send)
        {
            JObject msg;
            // Text that is not JSON is ignored, and unknown types fall through the switch without
            // any reply.
            try { msg = JObject.Parse(json); } catch { return; }
            string type = (string)msg["type"] ?? "";
            switch (type)
            {
                case "registered":
                    // The local argument chooses which channel's flag is set. Only this message
                    // clears LastError.
                    if (local) _localRegistered = true; else _cloudRegistered = true;
                    LastError = null;
                    RaiseStateChanged();
                    break;
                case "pair_request":
                    // The decision is written to the audit log together with the device name, and
                    // then returned with the gateway's requestId.
                    bool approved = DecidePairRequest(msg, cfg);
                    BridgeAuditLog.WritePairing(store.StoreId, (string)msg["deviceName"], approved, approved ? "pair_request_approved" : "pair_request_rejected");
                    send(JsonConvert.SerializeObject(new { type = "pair_response", requestId = (string)msg["requestId"], approved }));
                    break;
                case "device_paired":
                    PairedDeviceName = (string)msg["deviceName"];
                    PairedDeviceAtUtc = DateTime.UtcNow;
                    // Pairing clears any earlier revoked mark for this device id in
                    // BridgeDeviceGuard.
                    BridgeDeviceGuard.ClearRevoked((string)msg["deviceId"]);
                    RaiseStateChanged();
                    break;
                case "device_revoked":
                    BridgeDeviceGuard.MarkRevoked((string)msg["deviceId"]);
                    RaiseStateChanged();
                    break;
                case "request":
                    // The request is handled synchronously, and the JSON reply is sent without
                    // indentation.
                    send(BridgeRequestRouter.Handle(msg, store).ToString(Formatting.None));
                    break;
            }
        }

        /// <summary>
        /// Onay gerekmiyorsa veya ayarlarda otomatik onay açıksa kabul. Aksi halde yalnızca Admin (süper yönetici)
        /// oturumu açıkken bu bilgisayarda sorulur; oturum yoksa veya WPF uygulaması yoksa reddedilir.
        /// </summary>
        private static bool DecidePairRequest(JObject msg, CloudBridgeConfig cfg)
        {
            // A missing needsApproval is treated as true.
            bool needsApproval = msg["needsApproval"] == null || (bool)msg["needsApproval"];
            // Example: needsApproval true, AutoApprovePair false and RequirePairConfirmation true
            // pass this check, so the user is asked.
            if (!needsApproval || cfg.AutoApprovePair || !cfg.RequirePairConfirmation) return true;
            // If KdvRatesAccess.CanManage is false, the request is rejected without asking.
            if (!KdvRatesAccess.CanManage) return false;
            var app = Application.Current;
            if (app == null) return false;
            // A clientType of "desktop", in any letter case, is labelled as an extra PC; anything
            // else, including null, is labelled as a mobile device.
            string kind = string.Equals((string)msg["clientType"], "desktop", StringComparison.OrdinalIgnoreCase) ? "Ek PC" : "Mobil cihaz";
            string text = kind + " «" + (string)msg["deviceName"] + "» bu mağazaya bağlanmak istiyor (" +
                          (string)msg["currentCount"] + "/" + (string)msg["maxDevices"] + ").\n\nOnaylıyor musunuz?";
            // Dispatcher.Invoke shows the dialog on the UI thread and blocks this thread until the
            // user answers; only Yes approves.
            return app.Dispatcher.Invoke(() => ThemedMessageBox.Show(text, "Cihaz eşleştirme", MessageBoxButton.YesNo, MessageBoxImage.Question)) == MessageBoxResult.Yes;
        }

        private static string FormatTimestamp(long unix)
        {
            // Example: unix 0 gives "1970-01-01T00:00:00Z". The invariant culture keeps the digits
            // and separators fixed regardless of locale.
            return DateTimeOffset.FromUnixTimeSeconds(unix).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture);
        }

        private void SetError(string error)
        {
            LastError = error;
            MobileBridgeTraceLog.Warn("bridge", error);
            RaiseStateChanged();
        }

        private void RaiseStateChanged()
        {
            // Handler exceptions are swallowed so they cannot escape into the cloud loop or into
            // Stop.
            try { StateChanged?.Invoke(); } catch { }
        }
    }
}
