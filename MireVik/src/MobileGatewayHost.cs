/*
 * Runs a gateway that lets phones and extra PCs reach a store's desktop application through a
 * bridge connection, either as a standalone HttpListener process or embedded behind a TCP server
 * that feeds ProcessHttp. Every HTTP request is turned into a transport-neutral GatewayHttpRequest
 * and routed by DispatchHttp to local handlers for health, pairing, device listing and revocation,
 * or to the store proxy. The proxy serializes a "request" message, sends it over the store's
 * bridge (a WebSocket or an in-process channel), and parks a TaskCompletionSource under the
 * request id until a "response" message from ReceiveBridgeLoop or DeliverDesktopBridgeMessageAsync
 * completes it or a timeout fires. Pairing works the same way: a "pair_request" goes to the
 * desktop and a "pair_response" releases the waiting caller. All handlers share the static State
 * (bridges by store id, pair tokens, devices) and the per-key rate limiters, while start and stop
 * coordinate through Gate and the volatile running flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace MireVik
{
    public static class MobileGatewayHost
    {
        /// <summary>
        /// Loopback-only prefix. It is used when the caller supplies no prefixes, when none of the
        /// supplied prefixes is accepted, and as the single prefix the listener is rebuilt with if
        /// Start fails.
        /// </summary>
        private const string DefaultPrefix = "http://127.0.0.1:8443/";
        /// <summary>
        /// Shared by every outgoing JSON body and bridge message. Property names become camelCase
        /// and null members are dropped, so an anonymous object with firstStoreId = null produces
        /// no firstStoreId key at all.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
        };

        /// <summary>
        /// Process-wide state touched concurrently by every request thread and bridge session: the
        /// store-id to bridge map, issued pair tokens and the registered device list.
        /// </summary>
        private static readonly GatewayState State = new GatewayState();
        /// <summary>
        /// Each limiter allows the given count of acquisitions per key per minute, and callers
        /// prefix their keys ("pair:", "pairlan:", "login:", "api:", "reg:") to keep separate
        /// buckets. A LAN pairing draws one slot from "pairlan:ip" and then one from "pair:ip",
        /// because it runs the normal completion afterwards.
        /// </summary>
        private static readonly GatewayRateLimiter PairCompleteLimiter = new GatewayRateLimiter(5, TimeSpan.FromMinutes(1));
        private static readonly GatewayRateLimiter LoginLimiter = new GatewayRateLimiter(10, TimeSpan.FromMinutes(1));
        /// <summary>
        /// Budget for ordinary proxied store calls, keyed by X-Device-Id when present and by remote
        /// IP otherwise. Paths judged high-frequency skip it entirely.
        /// </summary>
        private static readonly GatewayRateLimiter ApiLimiter = new GatewayRateLimiter(600, TimeSpan.FromMinutes(1));
        private static readonly GatewayRateLimiter RegisterLimiter = new GatewayRateLimiter(30, TimeSpan.FromMinutes(1));
        /// <summary>
        /// Serializes EnsureStartedEmbedded and StopEmbedded so a start and a stop cannot
        /// interleave. StartListener does not take this lock.
        /// </summary>
        private static readonly object Gate = new object();

        private static HttpListener _listener;
        private static TcpGatewayServer _tcpServer;
        /// <summary>
        /// Port for the embedded TCP server. It has the same number as the port in DefaultPrefix.
        /// </summary>
        private const int EmbeddedTcpPort = 8443;
        private static Thread _listenThread;
        /// <summary>
        /// Volatile so that ListenLoop, on its own thread, sees the stop written by StopEmbedded
        /// without taking a lock.
        /// </summary>
        private static volatile bool _running;

        /// <summary>
        /// True only while the embedded TCP server is up. The health endpoint reports it as
        /// "embedded".
        /// </summary>
        public static bool UsesInProcessBridge { get; private set; }

        public static bool IsRunning
        {
            get { return _running; }
        }

        public static string ListenPrefix { get; private set; }
        public static string LastError { get; private set; }

        /// <summary>
        /// Read from GatewayCrypto.DefaultRegisterSecret on every access and never cached here.
        /// Register signatures from both bridge paths are checked against it.
        /// </summary>
        private static string RegisterSecret
        {
            get { return GatewayCrypto.DefaultRegisterSecret; }
        }

        /// <summary>
        /// Standalone entry point. It starts the listener on the prefix taken from the arguments,
        /// prints startup information, then blocks until the listen thread ends. It returns 0 after
        /// a normal end and 1 if startup throws.
        /// </summary>
        public static int RunStandalone(string[] args)
        {
            string prefix = GatewayConfig.ReadListenPrefix(args);
            try
            {
                StartListener(new[] { prefix }, null);
                Console.WriteLine("MireVik dinleniyor: " + ListenPrefix);
                GatewayConfig.PrintStartupBanner(ListenPrefix);
                Console.WriteLine("Register secret kaynak: TRENDPOS_BRIDGE_SECRET veya varsayılan (MobileBridgeRegisterSecret ile aynı olmalı)");
                // Only the length of the expected secret is printed, never its value.
                Console.WriteLine("Beklenen secret (gizli değil, sadece uzunluk): " + (RegisterSecret ?? "").Length + " karakter");
                Console.WriteLine("Health: GET " + ListenPrefix.TrimEnd('/') + "/health");
                Console.WriteLine("Durdurmak için Ctrl+C");
                // The listen thread is a background thread, so this join is what keeps the process
                // alive until ListenLoop exits.
                _listenThread.Join();
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Gateway başlatılamadı: " + ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// Starts the embedded TCP gateway at most once; later calls return true straight away. On
        /// failure it records LastError, clears both flags and stops the partly built server, so a
        /// later call can try again from a clean state.
        /// </summary>
        public static bool EnsureStartedEmbedded(string registerSecret, IEnumerable<string> extraPrefixes = null)
        {
            lock (Gate)
            {
                // This runs before the running check, so a repeat call with a new secret still
                // updates the environment variable even though the server is already up.
                if (!string.IsNullOrWhiteSpace(registerSecret))
                    Environment.SetEnvironmentVariable("TRENDPOS_BRIDGE_SECRET", GatewayCrypto.NormalizeSecret(registerSecret));
                if (_running)
                    return true;
                try
                {
                    _tcpServer = new TcpGatewayServer(EmbeddedTcpPort);
                    _tcpServer.Start();
                    UsesInProcessBridge = true;
                    _running = true;
                    ListenPrefix = "tcp://0.0.0.0:" + EmbeddedTcpPort + "/";
                    LastError = null;
                    // Any exception while loading persisted state is ignored. The gateway still
                    // reports that it started, with whatever State already held.
                    try { State.LoadPersisted(); } catch { /* ignore */ }
                    return true;
                }
                catch (Exception ex)
                {
                    LastError = ex.Message;
                    UsesInProcessBridge = false;
                    _running = false;
                    try { _tcpServer?.Stop(); } catch { /* ignore */ }
                    _tcpServer = null;
                    return false;
                }
            }
        }

        /// <summary>
        /// Registers a desktop bridge living in the same process, after checking its register
        /// signature like the WebSocket path does. Returns null for a blank store id or a failed
        /// signature. Any connection already held for the store is closed and replaced, and the new
        /// one is acknowledged with a "registered" message.
        /// </summary>
        public static EmbeddedBridgeConnection AttachInProcessBridge(
            string storeId,
            string machineId,
            string timestamp,
            long timestampUnix,
            string registerSignature,
            string companyName = null)
        {
            if (string.IsNullOrWhiteSpace(storeId)) return null;
            long ts = timestampUnix;
            string rawTs = timestamp;
            // A positive Unix timestamp takes precedence over the text form. It is reformatted to
            // the fixed "yyyy-MM-dd'T'HH:mm:ss'Z'" UTC pattern before validation.
            if (ts > 0)
                rawTs = DateTimeOffset.FromUnixTimeSeconds(ts).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
            // The two branches differ only in the final flag, which tells the validator whether
            // rawTs was built from the Unix seconds value.
            bool ok = ts > 0
                ? GatewayCrypto.ValidateRegisterFailureReason(RegisterSecret, storeId, machineId, rawTs, registerSignature, true) == null
                : GatewayCrypto.ValidateRegisterFailureReason(RegisterSecret, storeId, machineId, rawTs, registerSignature, false) == null;
            if (!ok)
                return null;

            var channel = new InProcessBridgeChannel { StoreId = storeId.Trim() };
            var connection = new BridgeConnection
            {
                StoreId = storeId.Trim(),
                CompanyName = (companyName ?? "").Trim(),
                InProcess = channel,
            };

            BridgeConnection existing;
            // The previous connection for this store id is closed whichever transport it uses, so
            // only the newest connection keeps receiving proxied requests.
            if (State.Bridges.TryGetValue(storeId, out existing) && existing != null)
            {
                try { existing.InProcess?.Close(); } catch { /* ignore */ }
                try { existing.Socket?.Abort(); } catch { /* ignore */ }
            }
            // The map key is storeId exactly as passed in. The connection's StoreId property is
            // the trimmed form.
            State.Bridges[storeId] = connection;

            // Acknowledges the registration to the desktop side with the same "registered" message
            // the WebSocket path sends.
            channel.SendToDesktop(JsonConvert.SerializeObject(new { type = "registered", storeId }, JsonSettings));
            return new EmbeddedBridgeConnection(connection, channel);
        }

        public static void DetachInProcessBridge(EmbeddedBridgeConnection connection)
        {
            if (connection == null) return;
            DetachInProcessBridgeCore(connection.Bridge);
        }

        /// <summary>
        /// Closes the in-process channel. The map entry is removed only when it still refers to
        /// this exact connection, so a newer connection that already replaced it for the same store
        /// stays registered.
        /// </summary>
        internal static void DetachInProcessBridgeCore(BridgeConnection bridge)
        {
            if (bridge == null) return;
            try { bridge.InProcess?.Close(); } catch { /* ignore */ }
            BridgeConnection current;
            if (!string.IsNullOrWhiteSpace(bridge.StoreId)
                && State.Bridges.TryGetValue(bridge.StoreId, out current)
                && ReferenceEquals(current, bridge))
            {
                BridgeConnection removed;
                State.Bridges.TryRemove(bridge.StoreId, out removed);
            }
        }

        /// <summary>
        /// Handles replies pushed by an in-process desktop, the same two message types
        /// ReceiveBridgeLoop handles for sockets. Work is done synchronously and an already
        /// completed task is returned. Blank text, invalid JSON, unknown types and unknown ids are
        /// all dropped silently.
        /// </summary>
        internal static Task DeliverDesktopBridgeMessageAsync(BridgeConnection bridge, string json)
        {
            if (bridge == null || string.IsNullOrWhiteSpace(json))
                return Task.FromResult(0);

            JObject message;
            try { message = JObject.Parse(json); }
            catch { return Task.FromResult(0); }

            if (string.Equals(message["type"]?.ToString(), "pair_response", StringComparison.OrdinalIgnoreCase))
            {
                string requestId = message["requestId"]?.ToString();
                // A missing "approved" field counts as a rejection.
                bool approved = message["approved"] != null && message["approved"].Value<bool>();
                TaskCompletionSource<bool> waiter;
                // The waiter is removed before it is completed. A duplicate reply, or one arriving
                // after DispatchPairCompleteAsync gave up and removed the id, finds nothing and is
                // ignored.
                if (!string.IsNullOrEmpty(requestId)
                    && bridge.PendingPairApprovals.TryRemove(requestId, out waiter))
                    waiter.TrySetResult(approved);
                return Task.FromResult(0);
            }

            if (string.Equals(message["type"]?.ToString(), "response", StringComparison.OrdinalIgnoreCase))
            {
                string id = message["id"]?.ToString();
                TaskCompletionSource<BridgeResponse> waiter;
                // A missing status becomes 500. The body is passed through as the raw JToken and
                // later serialized unchanged to the HTTP caller.
                if (!string.IsNullOrEmpty(id) && bridge.Pending.TryRemove(id, out waiter))
                    waiter.TrySetResult(new BridgeResponse
                    {
                        Status = message["status"] != null ? message["status"].Value<int>() : 500,
                        Body = message["body"],
                    });
            }

            return Task.FromResult(0);
        }

        /// <summary>
        /// Entry point for embedded mode. It runs the same router as the listener but writes into a
        /// buffering GatewayWriteContext and returns the buffered result. A null request yields
        /// 400, and any exception yields 500 carrying the exception message.
        /// </summary>
        internal static GatewayHttpResponse ProcessHttp(GatewayHttpRequest req)
        {
            if (req == null)
                return new GatewayHttpResponse { Status = 400, Body = new { error = "Geçersiz istek." } };
            try
            {
                var w = new GatewayWriteContext();
                DispatchHttp(req, w);
                return w.ToResponse();
            }
            catch (Exception ex)
            {
                return new GatewayHttpResponse { Status = 500, Body = new { error = ex.Message } };
            }
        }

        internal static void WriteJsonToListener(HttpListenerContext ctx, int status, object body)
        {
            WriteJson(ctx, status, body);
        }

        /// <summary>
        /// Stops whatever is running: the embedded TCP server, the HTTP listener and the listen
        /// thread. The running flag is cleared before the listener stops, so the exception
        /// GetContext then throws makes ListenLoop break instead of retrying.
        /// </summary>
        public static void StopEmbedded()
        {
            lock (Gate)
            {
                if (!_running)
                    return;
                _running = false;
                UsesInProcessBridge = false;
                try { _tcpServer?.Stop(); } catch { /* ignore */ }
                _tcpServer = null;
                try { _listener?.Stop(); } catch { /* ignore */ }
                try { _listener?.Close(); } catch { /* ignore */ }
                _listener = null;
                // The join is skipped when the listen thread itself calls this, because it would
                // otherwise wait on itself. Otherwise it waits at most three seconds.
                if (_listenThread != null && _listenThread.IsAlive && !ReferenceEquals(_listenThread, Thread.CurrentThread))
                {
                    try { _listenThread.Join(TimeSpan.FromSeconds(3)); } catch { /* ignore */ }
                }
                _listenThread = null;
            }
        }

        /// <summary>
        /// Builds an ordered prefix list: loopback first, then the all-hosts wildcard, then any
        /// extra prefixes. Entries are compared case-insensitively after normalization, so
        /// duplicates are dropped.
        /// </summary>
        private static IList<string> BuildEmbeddedPrefixes(IEnumerable<string> extraPrefixes)
        {
            var list = new List<string>();
            AddPrefix(list, DefaultPrefix);
            AddPrefix(list, "http://+:8443/");
            if (extraPrefixes != null)
            {
                foreach (var p in extraPrefixes)
                    AddPrefix(list, p);
            }
            if (list.Count == 0)
                list.Add(DefaultPrefix);
            return list;
        }

        /// <summary>
        /// Blank prefixes are ignored. Duplicate detection runs on the output of
        /// GatewayConfig.NormalizePrefix, not on the raw text.
        /// </summary>
        private static void AddPrefix(List<string> list, string prefix)
        {
            if (string.IsNullOrWhiteSpace(prefix))
                return;
            var normalized = GatewayConfig.NormalizePrefix(prefix);
            if (!list.Contains(normalized, StringComparer.OrdinalIgnoreCase))
                list.Add(normalized);
        }

        /// <summary>
        /// Registers every requested prefix the listener accepts and falls back to loopback if none
        /// is accepted. If Start fails for the whole set, the listener is rebuilt with loopback
        /// only; if that also fails, the exception reaches the caller, so RunStandalone prints it
        /// and returns 1. The shared fields are set before the thread starts, because ListenLoop
        /// reads _listener immediately.
        /// </summary>
        private static void StartListener(IEnumerable<string> requestedPrefixes, string registerSecret)
        {
            if (!string.IsNullOrWhiteSpace(registerSecret))
                Environment.SetEnvironmentVariable("TRENDPOS_BRIDGE_SECRET", GatewayCrypto.NormalizeSecret(registerSecret));
            var listener = new HttpListener();
            var prefixes = new List<string>();
            var candidates = requestedPrefixes ?? new[] { DefaultPrefix };
            foreach (var raw in candidates)
            {
                if (string.IsNullOrWhiteSpace(raw))
                    continue;
                var p = GatewayConfig.NormalizePrefix(raw);
                if (!prefixes.Contains(p, StringComparer.OrdinalIgnoreCase))
                {
                    try
                    {
                        // Prefixes.Add throws for a prefix it rejects. That prefix is skipped, and
                        // it is added to the local list only after Add succeeds, so the list
                        // always mirrors what the listener holds.
                        listener.Prefixes.Add(p);
                        prefixes.Add(p);
                    }
                    catch
                    {
                        // IP/yol reddedilirse (ör. +) varsayılan loopback kalır
                    }
                }
            }
            if (prefixes.Count == 0)
            {
                listener.Prefixes.Add(DefaultPrefix);
                prefixes.Add(DefaultPrefix);
            }
            try
            {
                // HttpListener can refuse to start when a prefix cannot be bound, for example a
                // wildcard host without the needed URL reservation. The catch below then retries
                // with loopback alone.
                listener.Start();
            }
            catch (HttpListenerException)
            {
                try { listener.Close(); } catch { /* ignore */ }
                listener = new HttpListener();
                listener.Prefixes.Add(DefaultPrefix);
                listener.Start();
                prefixes.Clear();
                prefixes.Add(DefaultPrefix);
            }

            _listener = listener;
            // Only the first accepted prefix is reported, even when several were registered.
            ListenPrefix = prefixes[0];
            _running = true;
            _listenThread = new Thread(ListenLoop)
            {
                IsBackground = true,
                Name = "TrendPosEmbeddedGateway",
            };
            _listenThread.Start();
        }

        /// <summary>
        /// Accept loop. Each context is handed to the thread pool, so a slow proxied call or a
        /// long-lived bridge socket never blocks accepting. HttpListenerException and other errors
        /// are ignored while running and the loop retries; ObjectDisposedException always ends it.
        /// </summary>
        private static void ListenLoop()
        {
            while (_running)
            {
                try
                {
                    var ctx = _listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => HandleRequest(ctx));
                }
                catch (HttpListenerException)
                {
                    if (!_running)
                        break;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch
                {
                    if (!_running)
                        break;
                }
            }
        }

        /// <summary>
        /// WebSocket upgrades on /bridge/connect become a bridge session that occupies this pool
        /// thread for the whole connection; everything else goes through the normal router. On an
        /// exception a 500 is attempted, and if the response was already closed that second write
        /// fails and is ignored.
        /// </summary>
        private static void HandleRequest(HttpListenerContext ctx)
        {
            try
            {
                if (ctx.Request.IsWebSocketRequest &&
                    string.Equals(ctx.Request.Url.AbsolutePath, "/bridge/connect", StringComparison.OrdinalIgnoreCase))
                {
                    HandleBridgeWebSocket(ctx);
                    return;
                }
                DispatchHttp(BuildRequest(ctx), new GatewayWriteContext(ctx));
            }
            catch (Exception ex)
            {
                try { WriteJson(ctx, 500, new { error = ex.Message }); } catch { /* ignore */ }
            }
        }

        /// <summary>
        /// Converts the listener request into the transport-neutral form, so listener and embedded
        /// traffic share one router. The method is trimmed and upper-cased, header names become
        /// case-insensitive, and the body is read eagerly. A body that is not a JSON object throws
        /// here and ends up as a 500 from HandleRequest.
        /// </summary>
        private static GatewayHttpRequest BuildRequest(HttpListenerContext ctx)
        {
            var path = ctx.Request.Url.AbsolutePath ?? "/";
            var query = ctx.Request.Url.Query ?? "";
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string key in ctx.Request.Headers.AllKeys)
            {
                if (key != null)
                    headers[key] = ctx.Request.Headers[key] ?? "";
            }
            return new GatewayHttpRequest
            {
                Method = (ctx.Request.HttpMethod ?? "GET").Trim().ToUpperInvariant(),
                Path = path,
                Query = query,
                RemoteIp = ctx.Request.RemoteEndPoint?.Address?.ToString() ?? "unknown",
                Headers = headers,
                Body = ReadJsonBody(ctx),
            };
        }

        /// <summary>
        /// Routes requests, and the order matters. Exact pairing routes come first, then upgrade
        /// attempts on /bridge/connect (answered 426), then device listing, then the generic store
        /// proxy, then the bare /api/ fallback, then 404. For example, GET
        /// /api/v1/stores/S1/devices is answered from local State and never reaches the bridge,
        /// because it matches before the generic store rule.
        /// </summary>
        private static void DispatchHttp(GatewayHttpRequest req, GatewayWriteContext w)
        {
            var path = req.Path ?? "/";
            var method = req.Method ?? "GET";

            if (method == "GET" && (path.Equals("/health", StringComparison.OrdinalIgnoreCase) || path.Equals("/api/v1/health", StringComparison.OrdinalIgnoreCase)))
            {
                WriteHealthJson(req, w);
                return;
            }
            if (method == "POST" && path.Equals("/api/v1/pair/register", StringComparison.OrdinalIgnoreCase))
            {
                DispatchPairRegister(req, w);
                return;
            }
            if (method == "POST" && path.Equals("/api/v1/pair/complete", StringComparison.OrdinalIgnoreCase))
            {
                DispatchPairComplete(req, w);
                return;
            }
            if (method == "POST" && path.Equals("/api/v1/pair/lan", StringComparison.OrdinalIgnoreCase))
            {
                DispatchPairLan(req, w);
                return;
            }
            if (method == "POST" && path.Equals("/api/v1/pair/revoke", StringComparison.OrdinalIgnoreCase))
            {
                DispatchPairRevoke(req, w);
                return;
            }
            // Genuine listener upgrades were already diverted in HandleRequest. Requests that
            // reach this rule, for example through ProcessHttp, are told that the bridge runs
            // in-process here.
            if (path.Equals("/bridge/connect", StringComparison.OrdinalIgnoreCase) &&
                req.Headers != null &&
                String.Equals(GetHeader(req.Headers, "Upgrade"), "websocket", StringComparison.OrdinalIgnoreCase))
            {
                w.Json(426, new { error = "Gömülü modda WebSocket köprüsü süreç içindedir." });
                return;
            }
            if (method == "GET" && path.EndsWith("/devices", StringComparison.OrdinalIgnoreCase) && path.StartsWith("/api/v1/stores/", StringComparison.OrdinalIgnoreCase))
            {
                DispatchListDevices(req, w);
                return;
            }
            if (path.StartsWith("/api/v1/stores/", StringComparison.OrdinalIgnoreCase) &&
                (method == "GET" || method == "POST" || method == "PUT" || method == "DELETE"))
            {
                // The async proxy is waited on synchronously. This worker thread stays blocked
                // until the bridge answers or the timeout fires.
                DispatchStoreProxy(req, path, method, w).GetAwaiter().GetResult();
                return;
            }
            if (TryDispatchDirectStoreApi(req, path, method, w))
                return;
            GatewayTraceLog.Warn("route", "404 " + method + " " + path + " remote=" + (req.RemoteIp ?? "-"));
            w.Json(404, new { error = "Not found", path });
        }

        /// <summary>
        /// Desktop köprüsü store id olmadan bağlıyken mobil eski yollar:
        /// /api/health, /api/stok/list, /api/login vb.
        /// Tek aktif köprü varsa /api/v1/stores/{id}/... olarak proxy eder.
        /// </summary>
        private static bool TryDispatchDirectStoreApi(GatewayHttpRequest req, string path, string method, GatewayWriteContext w)
        {
            if (req == null || w == null)
                return false;

            var p = path ?? "/";
            // Only paths under /api/ or exactly /login pass. Anything else returns false, and the
            // caller then answers 404.
            if (!p.StartsWith("/api/", StringComparison.OrdinalIgnoreCase) &&
                !p.Equals("/api/login", StringComparison.OrdinalIgnoreCase) &&
                !p.Equals("/login", StringComparison.OrdinalIgnoreCase))
                return false;

            if (method != "GET" && method != "POST" && method != "PUT" && method != "DELETE")
                return false;

            var activeBridges = State.Bridges
                .Where(kv => kv.Value != null && kv.Value.IsActive)
                .ToList();
            // Chooses a store only when the choice is unambiguous. With no store online, or with
            // two stores online, a call such as GET /api/stok/list is not proxied and ends as a
            // 404.
            if (activeBridges.Count != 1)
            {
                GatewayTraceLog.Warn("direct_api", "Reddedildi activeBridges=" + activeBridges.Count + " path=" + p + " remote=" + (req.RemoteIp ?? "-"));
                return false;
            }

            var storeId = activeBridges[0].Key;
            string bridgePath;
            // Worked example: "/api/stok/list" becomes "stok/list" and then
            // "/api/v1/stores/S1/stok/list", and "/login" becomes ".../S1/login".
            // TryParseStoreV1Path later turns the rest back into "/api/stok/list" for the bridge.
            if (p.StartsWith("/api/", StringComparison.OrdinalIgnoreCase))
                bridgePath = p.Substring("/api/".Length);
            else if (p.Equals("/login", StringComparison.OrdinalIgnoreCase))
                bridgePath = "login";
            else
                return false;

            var storePath = "/api/v1/stores/" + storeId + "/" + bridgePath;
            GatewayTraceLog.Info("direct_api", method + " " + p + " -> " + storePath + " remote=" + (req.RemoteIp ?? "-"));
            // The rewritten path goes through the full proxy, so rate limits, authorization and
            // revocation checks still apply.
            DispatchStoreProxy(req, storePath, method, w).GetAwaiter().GetResult();
            return true;
        }

        private static void WriteHealthJson(GatewayHttpRequest req, GatewayWriteContext w)
        {
            // storeOnline is true if any bridge is active, and direct_api reports the same value.
            // Because null members are dropped, firstStoreId and companyName disappear from the
            // JSON when no active store has them.
            var storeOnline = State.Bridges.Values.Any(b => b != null && b.IsActive);
            var stores = State.Bridges
                .Where(kv => kv.Value != null && kv.Value.IsActive)
                .Select(kv => kv.Key)
                .ToArray();
            GatewayTraceLog.Info("health", "remote=" + (req?.RemoteIp ?? "-")
                + " storeOnline=" + storeOnline
                + " activeBridges=" + stores.Length
                + (stores.Length > 0 ? " stores=" + String.Join(",", stores) : ""));
            w.Json(200, new
            {
                ok = true,
                storeOnline = storeOnline,
                direct_api = storeOnline,
                stores = stores,
                firstStoreId = stores.Length > 0 ? stores[0] : null,
                companyName = FirstActiveCompanyName(),
                embedded = UsesInProcessBridge,
                pairLanEndpoint = "/api/v1/pair/lan",
            });
        }

        /// <summary>
        /// Returns the trimmed company name of the first active bridge that has one, in the map's
        /// enumeration order. With several active stores, that order decides which name is shown.
        /// </summary>
        private static string FirstActiveCompanyName()
        {
            foreach (var kv in State.Bridges)
            {
                if (kv.Value != null && kv.Value.IsActive &&
                    !string.IsNullOrWhiteSpace(kv.Value.CompanyName))
                    return kv.Value.CompanyName.Trim();
            }

            return null;
        }

        /// <summary>
        /// Returns the first argument that is not blank, trimmed. If both are blank it returns an
        /// empty string, never null.
        /// </summary>
        private static string FirstNonEmpty(string a, string b)
        {
            if (!string.IsNullOrWhiteSpace(a))
                return a.Trim();
            if (!string.IsNullOrWhiteSpace(b))
                return b.Trim();
            return "";
        }

        /// <summary>
        /// Scans case-insensitively whatever comparer the dictionary was built with, so header
        /// lookups behave the same for listener-built and embedded requests. Returns null when the
        /// header is absent or the dictionary is null.
        /// </summary>
        private static string GetHeader(Dictionary<string, string> headers, string name)
        {
            if (headers == null)
                return null;
            foreach (var kv in headers)
            {
                if (String.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase))
                    return kv.Value;
            }
            return null;
        }

        /// <summary>Mobil köprü → desktop store API isteğinde kasiyer / tip başlığı.</summary>
        private static void CopyHeader(Dictionary<string, string> source, Dictionary<string, string> target, string name)
        {
            // Blank values are not copied, so the target has no entry for that header at all
            // rather than an empty one.
            if (source == null || target == null || string.IsNullOrWhiteSpace(name))
                return;
            var v = GetHeader(source, name);
            if (!string.IsNullOrWhiteSpace(v))
                target[name] = v.Trim();
        }

        /// <summary>
        /// Records a pair token supplied by a loopback caller or by one presenting the bridge
        /// secret, the same check used for revocation. Both pairToken and storeId are required. The
        /// expiry defaults to five minutes from now when it is absent or cannot be parsed.
        /// </summary>
        private static void DispatchPairRegister(GatewayHttpRequest req, GatewayWriteContext w)
        {
            if (!IsAuthorizedAdminRevoke(req, req.RemoteIp ?? ""))
            {
                w.Json(403, new { error = "Yetkisiz." });
                return;
            }
            var body = req.Body ?? new JObject();
            var pairToken = body["pairToken"]?.ToString();
            var storeId = body["storeId"]?.ToString();
            if (string.IsNullOrWhiteSpace(pairToken) || string.IsNullOrWhiteSpace(storeId))
            {
                w.Json(400, new { error = "pairToken ve storeId gerekli." });
                return;
            }
            var expiresAt = ParsePairExpiresUtc(body["expiresAt"]?.ToString());
            // A new entry object replaces any existing one under the same token. Re-registering a
            // token therefore also clears its used timestamp.
            State.PairTokens[pairToken] = new PairTokenEntry
            {
                StoreId = storeId.Trim(),
                CompanyName = body["companyName"]?.ToString() ?? "",
                ExpiresAtUtc = expiresAt
            };
            w.Json(200, new { ok = true });
        }

        private static void DispatchPairComplete(GatewayHttpRequest req, GatewayWriteContext w)
        {
            DispatchPairCompleteAsync(req, w).GetAwaiter().GetResult();
        }

        private static void DispatchPairLan(GatewayHttpRequest req, GatewayWriteContext w)
        {
            DispatchPairLanAsync(req, w).GetAwaiter().GetResult();
        }

        private static async Task DispatchPairLanAsync(GatewayHttpRequest req, GatewayWriteContext w)
        {
            var ip = req.RemoteIp ?? "unknown";
            int retry;
            // The LAN path has its own "pairlan:" bucket. The completion it runs afterwards also
            // draws from "pair:" for the same IP, so either bucket can produce the 429.
            if (!PairCompleteLimiter.TryAcquire("pairlan:" + ip, out retry))
            {
                w.Json(429, new { error = "Çok fazla eşleştirme denemesi.", retryAfterSeconds = retry });
                return;
            }
            var body = req.Body ?? new JObject();
            // A missing or blank deviceId gets a fresh random 32-hex id. A caller that never sends
            // an id is therefore treated as a new device on every call.
            var deviceId = (body["deviceId"]?.ToString() ?? Guid.NewGuid().ToString("N")).Trim();
            if (deviceId.Length == 0)
                deviceId = Guid.NewGuid().ToString("N");
            var deviceName = body["deviceName"]?.ToString();
            if (string.IsNullOrWhiteSpace(deviceName))
                deviceName = "Ek PC";
            // LAN pairing always registers a desktop client. Completion then requires PC approval
            // for every new device of this type.
            var clientType = "desktop";
            var storeId = (body["storeId"]?.ToString() ?? "").Trim();
            if (string.IsNullOrWhiteSpace(storeId))
            {
                var activeStores = State.Bridges
                    .Where(kv => kv.Value != null && kv.Value.IsActive)
                    .Select(kv => kv.Key)
                    .ToArray();
                if (activeStores.Length == 0)
                {
                    w.Json(503, new { error = "Ana kasa köprüsü çevrimdışı. Ana PC’de Uzaktan Erişim açık olsun.", ok = false });
                    return;
                }
                // With several active stores and no storeId in the body, the first store in
                // enumeration order is chosen.
                storeId = activeStores[0];
            }
            BridgeConnection bridge;
            // Checked again because an explicit storeId may name a store that is unknown or
            // currently offline.
            if (!State.Bridges.TryGetValue(storeId, out bridge) || bridge == null || !bridge.IsActive)
            {
                w.Json(503, new { error = "Mağaza bilgisayarına ulaşılamıyor.", ok = false });
                return;
            }
            // Mints a one-off five-minute token, so the shared completion logic below can
            // validate, consume and audit LAN pairings exactly like QR pairings.
            var pairToken = "lan-" + Guid.NewGuid().ToString("N");
            State.PairTokens[pairToken] = new PairTokenEntry
            {
                StoreId = storeId,
                CompanyName = FirstNonEmpty(body["companyName"]?.ToString(), bridge.CompanyName),
                ExpiresAtUtc = DateTime.UtcNow.AddMinutes(5),
            };
            // The original headers, query and remote IP are carried over, so the completion's rate
            // limiting and logging see the real caller.
            var completeReq = new GatewayHttpRequest
            {
                Method = "POST",
                Path = "/api/v1/pair/complete",
                Query = req.Query,
                RemoteIp = req.RemoteIp,
                Headers = req.Headers,
                Body = new JObject
                {
                    ["pairToken"] = pairToken,
                    ["storeId"] = storeId,
                    ["deviceId"] = deviceId,
                    ["deviceName"] = deviceName,
                    ["clientType"] = clientType,
                },
            };
            await DispatchPairCompleteAsync(completeReq, w).ConfigureAwait(false);
        }

        /// <summary>
        /// Completes a pairing. It rate-limits per IP, validates the token, lets a recent retry get
        /// its existing token back, enforces device limits, asks the desktop for approval over the
        /// bridge, then issues a device token and marks the pair token used.
        /// </summary>
        private static async Task DispatchPairCompleteAsync(GatewayHttpRequest req, GatewayWriteContext w)
        {
            var ip = req.RemoteIp ?? "unknown";
            int retry;
            if (!PairCompleteLimiter.TryAcquire("pair:" + ip, out retry))
            {
                w.Json(429, new { error = "Çok fazla eşleştirme denemesi.", retryAfterSeconds = retry });
                return;
            }
            var body = req.Body ?? new JObject();
            var pairToken = body["pairToken"]?.ToString();
            var deviceId = (body["deviceId"]?.ToString() ?? Guid.NewGuid().ToString("N")).Trim();
            var deviceName = body["deviceName"]?.ToString() ?? "Mobil cihaz";
            var clientType = body["clientType"]?.ToString() ?? "mobile";
            // The client type is normalized to exactly "desktop" or "mobile"; any other value, or
            // none, becomes mobile. An unnamed desktop takes the gateway host's machine name, not
            // the caller's.
            if (String.Equals(clientType, "desktop", StringComparison.OrdinalIgnoreCase))
            {
                clientType = "desktop";
                if (string.IsNullOrWhiteSpace(body["deviceName"]?.ToString()))
                    deviceName = Environment.MachineName;
            }
            else
            {
                clientType = "mobile";
            }
            deviceId = (deviceId ?? "").Trim();
            if (deviceId.Length == 0)
                deviceId = Guid.NewGuid().ToString("N");
            PairTokenEntry entry;
            if (string.IsNullOrWhiteSpace(pairToken) || !State.PairTokens.TryGetValue(pairToken, out entry))
            {
                w.Json(401, new { error = "Geçersiz veya süresi dolmuş QR." });
                return;
            }
            // Expiry is checked before the used flag, so an expired token returns the expiry
            // message even if it was already used.
            if (entry.ExpiresAtUtc < DateTime.UtcNow)
            {
                w.Json(401, new { error = "QR süresi dolmuş. TrendPOS'ta yeni QR oluşturun." });
                return;
            }
            // A used token succeeds again only for the same device, and only within five minutes
            // of first use; it returns the stored token. For example, first use at 10:00 and a
            // retry at 10:04 gives 200, while a retry at 10:06 or from another device gives 401.
            if (entry.UsedAtUtc.HasValue)
            {
                var existing = State.FindDevice(entry.StoreId, deviceId);
                if (existing != null && !string.IsNullOrWhiteSpace(existing.DeviceToken))
                {
                    if (entry.UsedAtUtc.Value > DateTime.UtcNow.AddMinutes(-5))
                    {
                        w.Json(200, new
                        {
                            storeId = entry.StoreId,
                            deviceToken = existing.DeviceToken,
                            companyName = entry.CompanyName,
                            approved = true,
                        });
                        return;
                    }
                }

                w.Json(401, new { error = "QR süresi dolmuş veya kullanılmış. TrendPOS'ta «QR Göster» ile yeni kod üretin." });
                return;
            }

            BridgeConnection bridge;
            // The bridge must be active now, because approval has to come from the desktop.
            if (!State.Bridges.TryGetValue(entry.StoreId, out bridge) || bridge == null || !bridge.IsActive)
            {
                w.Json(503, new { error = "Mağaza bilgisayarına ulaşılamıyor.", ok = false });
                return;
            }

            var existingDevice = State.FindDevice(entry.StoreId, deviceId);
            var deviceCount = State.CountDevices(entry.StoreId);
            var mobileCount = State.CountDevicesByType(entry.StoreId, "mobile");
            var desktopCount = State.CountDevicesByType(entry.StoreId, "desktop");
            var wantDesktop = String.Equals(clientType, "desktop", StringComparison.OrdinalIgnoreCase);
            // Count limits apply only to devices not yet registered for the store. An already
            // paired device id can re-pair at any time without being counted again.
            if (existingDevice == null)
            {
                if (deviceCount >= 3)
                {
                    w.Json(403, new { error = "En fazla " + 3 + " uzak cihaz bağlanabilir (mobil + ek PC).", maxDevices = 3 });
                    return;
                }
                if (wantDesktop && desktopCount >= 3)
                {
                    w.Json(403, new { error = "En fazla " + 3 + " ek bilgisayar bağlanabilir. Önce bir ek PC bağlantısını koparın.", maxDevices = 3 });
                    return;
                }
                if (!wantDesktop && mobileCount >= 3)
                {
                    w.Json(403, new { error = "En fazla " + 3 + " mobil cihaz bağlanabilir. Önce bir telefon bağlantısını koparın.", maxDevices = 3 });
                    return;
                }
            }
            // needsApproval is true for any new desktop, and for a new mobile when the store
            // already has at least one device. For example, the first phone on an empty store
            // sends false with currentCount 1. The flag is only reported to the desktop; this
            // method waits for a pair_response in every case.
            var needsApproval = existingDevice == null &&
                (wantDesktop || deviceCount >= 1);
            var requestId = Guid.NewGuid().ToString("N");
            var tcs = new TaskCompletionSource<bool>();
            // The waiter is registered before sending, so a reply delivered synchronously by an
            // in-process channel still finds it.
            bridge.PendingPairApprovals[requestId] = tcs;
            var approvalRequest = JsonConvert.SerializeObject(new
            {
                type = "pair_request",
                requestId,
                deviceId,
                deviceName,
                clientType,
                needsApproval,
                currentCount = deviceCount + 1,
                maxDevices = 3,
            }, JsonSettings);
            await SendWebSocketTextAsync(bridge, approvalRequest).ConfigureAwait(false);
            // Waits up to 90 seconds. The waiter is removed on both outcomes, so a late
            // pair_response finds nothing and is dropped, and a timeout answers 408.
            var approvalTask = await Task.WhenAny(tcs.Task, Task.Delay(TimeSpan.FromSeconds(90))).ConfigureAwait(false);
            TaskCompletionSource<bool> removedWaiter;
            bridge.PendingPairApprovals.TryRemove(requestId, out removedWaiter);
            if (!ReferenceEquals(approvalTask, tcs.Task))
            {
                w.Json(408, new { error = "PC onayı zaman aşımına uğradı." });
                return;
            }

            var approved = await tcs.Task.ConfigureAwait(false);
            if (!approved)
            {
                w.Json(403, new { error = "Eşleştirme PC tarafından reddedildi." });
                return;
            }

            // The token is the Base64 of "dev|deviceId|storeId|" followed by a random GUID, so it
            // carries both ids plus a part that differs on every pairing.
            var token = Convert.ToBase64String(Encoding.UTF8.GetBytes("dev|" + deviceId + "|" + entry.StoreId + "|" + Guid.NewGuid().ToString("N")));
            State.RegisterDevice(entry.StoreId, deviceId, deviceName, token, clientType);
            // Marking the token used only after the device is stored is what makes the five-minute
            // retry branch above return this same token.
            entry.UsedAtUtc = DateTime.UtcNow;
            GatewayAuditLog.Write("pair_complete", entry.StoreId, clientType + " " + deviceName + " (" + deviceId + ")");
            await NotifyBridgeDevicePaired(bridge, deviceId, deviceName, clientType).ConfigureAwait(false);
            // The desktop is told about the new device before the token is returned to the caller.
            w.Json(200, new { storeId = entry.StoreId, deviceToken = token, companyName = entry.CompanyName, clientType });
        }

        /// <summary>
        /// Lists devices from the gateway's own registry without contacting the bridge. Times are
        /// round-trip "o" strings, a device never seen falls back to its pairing time, and several
        /// values are repeated under a second field name.
        /// </summary>
        private static void DispatchListDevices(GatewayHttpRequest req, GatewayWriteContext w)
        {
            string storeId, rest;
            // The path must have at least five segments, so /api/v1/stores/S1/devices yields
            // storeId "S1".
            if (!TryParseStoreV1Path(req.Path ?? "", out storeId, out rest))
            {
                w.Json(400, new { error = "Geçersiz yol." });
                return;
            }
            var devices = State.ListDevices(storeId).Select(d =>
            {
                var deviceId = d.DeviceId;
                var deviceName = d.DeviceName;
                var clientType = string.IsNullOrWhiteSpace(d.ClientType) ? "mobile" : d.ClientType;
                var pairedAt = d.PairedAtUtc.ToString("o");
                var pairedAtUtc = d.PairedAtUtc.ToString("o");
                var lastSeenUtc = (d.LastSeenUtc ?? d.PairedAtUtc).ToString("o");
                var lastAccessAt = (d.LastSeenUtc ?? d.PairedAtUtc).ToString("o");
                return new
                {
                    deviceId = deviceId,
                    deviceName = deviceName,
                    clientType = clientType,
                    pairedAt = pairedAt,
                    pairedAtUtc = pairedAtUtc,
                    lastSeenUtc = lastSeenUtc,
                    lastAccessAt = lastAccessAt,
                    lastUsername = d.LastUsername,
                    username = d.LastUsername,
                };
            }).ToArray();
            w.Json(200, new { storeId, devices });
        }

        /// <summary>
        /// Revokes a device in local State and writes an audit entry. The caller must be a loopback
        /// address or present the bridge secret header. The store's bridge is notified afterwards,
        /// and the call answers 200 whether or not that store currently has a bridge.
        /// </summary>
        private static void DispatchPairRevoke(GatewayHttpRequest req, GatewayWriteContext w)
        {
            var ip = req.RemoteIp ?? "";
            if (!IsAuthorizedAdminRevoke(req, ip))
            {
                w.Json(403, new { error = "Cihaz iptali yetkisiz. Mağaza bilgisayarından veya geçerli köprü secret ile deneyin." });
                return;
            }

            var body = req.Body ?? new JObject();
            var storeId = body["storeId"]?.ToString();
            var deviceId = body["deviceId"]?.ToString();
            if (string.IsNullOrWhiteSpace(storeId) || string.IsNullOrWhiteSpace(deviceId))
            {
                w.Json(400, new { error = "storeId ve deviceId gerekli." });
                return;
            }
            State.RevokeDevice(storeId, deviceId);
            GatewayAuditLog.Write("pair_revoke", storeId, deviceId);
            BridgeConnection bridge;
            if (State.Bridges.TryGetValue(storeId, out bridge))
                NotifyBridgeDeviceRevoked(bridge, deviceId).GetAwaiter().GetResult();
            w.Json(200, new { ok = true });
        }

        /// <summary>
        /// Grants access to loopback callers. Other callers must send X-Bridge-Secret, or
        /// X-Register-Secret when that header is blank, whose trimmed value equals
        /// GatewayConfig.RegisterSecret in an exact, case-sensitive comparison.
        /// </summary>
        private static bool IsAuthorizedAdminRevoke(GatewayHttpRequest req, string ip)
        {
            if (IsLocalAdminCaller(ip))
                return true;
            var secret = GetHeader(req.Headers, "X-Bridge-Secret");
            if (string.IsNullOrWhiteSpace(secret))
                secret = GetHeader(req.Headers, "X-Register-Secret");
            if (string.IsNullOrWhiteSpace(secret))
                return false;
            return String.Equals(secret.Trim(), GatewayConfig.RegisterSecret, StringComparison.Ordinal);
        }

        /// <summary>
        /// Forwards a mobile or extra-PC call to the store's desktop. It applies the rate limit,
        /// parses the path, checks authorization and revocation, requires an active bridge, copies
        /// selected headers, sends a "request" message and waits for the matching "response". It
        /// then relays the status and body and updates the device's last-seen record.
        /// </summary>
        private static async Task DispatchStoreProxy(GatewayHttpRequest req, string path, string method, GatewayWriteContext w)
        {
            var ip = req.RemoteIp ?? "unknown";
            // Any path containing "/login", such as /api/v1/stores/S1/login, uses the stricter
            // login limiter (10 per minute per IP) instead of the API limiter.
            var isLogin = path.IndexOf("/login", StringComparison.OrdinalIgnoreCase) >= 0;
            int retry;
            if (isLogin)
            {
                if (!LoginLimiter.TryAcquire("login:" + ip, out retry))
                {
                    w.Json(429, new { error = "Çok fazla giriş denemesi.", retryAfterSeconds = retry });
                    return;
                }
            }
            else
            {
                // High-frequency bridge paths skip the API limiter. The key prefers X-Device-Id,
                // so several devices behind one IP address get separate budgets.
                var bridgePathForLimit = "";
                string _sid, rest;
                if (TryParseStoreV1Path(path, out _sid, out rest))
                    bridgePathForLimit = rest ?? "";
                if (!IsHighFrequencyBridgePath(bridgePathForLimit))
                {
                    var deviceHeader = GetHeader(req.Headers, "X-Device-Id");
                    var limitKey = !string.IsNullOrWhiteSpace(deviceHeader) ? deviceHeader : ip;
                    if (!ApiLimiter.TryAcquire("api:" + limitKey, out retry))
                    {
                        w.Json(429, new { error = "İstek limiti aşıldı.", retryAfterSeconds = retry });
                        return;
                    }
                }
            }

            string storeId, bridgePath;
            if (!TryParseStoreV1Path(path, out storeId, out bridgePath))
            {
                w.Json(400, new { error = "Geçersiz store yolu." });
                return;
            }

            if (isLogin)
                GatewayTraceLog.Info("login_proxy", "remote=" + ip + " storeId=" + storeId + " path=" + bridgePath);

            var authorization = GetHeader(req.Headers, "Authorization");
            string validateError;
            // Authorization depends on the Authorization header, the store id and the bridge path.
            // On failure, the validator's own message is returned with 401.
            if (!GatewayAuth.ValidateStoreAccess(State, authorization, storeId, bridgePath, out validateError))
            {
                GatewayTraceLog.Warn("login_proxy", "401 storeId=" + storeId + " " + (validateError ?? "Yetkisiz"));
                w.Json(401, new { error = validateError ?? "Yetkisiz." });
                return;
            }
            if (GatewayAuth.IsHeaderDeviceRevoked(State, req.Headers))
            {
                w.Json(401, new { error = "Cihaz erişimi iptal edildi." });
                return;
            }

            // Identifies which registered device to mark as seen: the X-Device-Id header, or the
            // id inside a device token issued for this same store.
            var touchDeviceId = ResolveTouchDeviceIdFromRequest(req, authorization, storeId);
            BridgeConnection bridge;
            if (!State.Bridges.TryGetValue(storeId, out bridge) || bridge == null || !bridge.IsActive)
            {
                GatewayTraceLog.Warn("store_proxy", "503 storeId=" + storeId + " bridgeMissing=" + (bridge == null) + " activeBridges=" + State.Bridges.Count + " isLogin=" + isLogin);
                w.Json(503, new { error = "Mağaza bilgisayarına ulaşılamıyor.", ok = false });
                return;
            }

            var query = ParseQuery(req.Query);
            // Only POST, PUT and DELETE forward a body. For GET it stays null, and the shared
            // settings drop the key from the message.
            var body = method == "POST" || method == "PUT" || method == "DELETE" ? req.Body ?? new JObject() : null;
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            CopyHeader(req.Headers, headers, "Authorization");
            CopyHeader(req.Headers, headers, "X-User-Token");
            CopyHeader(req.Headers, headers, "X-Device-Id");
            CopyHeader(req.Headers, headers, "X-User-Id");
            CopyHeader(req.Headers, headers, "X-Username");
            CopyHeader(req.Headers, headers, "X-User-Name");
            CopyHeader(req.Headers, headers, "X-Client-Type");
            CopyHeader(req.Headers, headers, "Content-Type");
            CopyHeader(req.Headers, headers, "Accept");
            // Whatever was read for authorization is forwarded even when the header copy produced
            // nothing.
            if (!string.IsNullOrWhiteSpace(authorization) && !headers.ContainsKey("Authorization"))
                headers["Authorization"] = authorization;
            // When the client did not say what it is, the type recorded at pairing is forwarded,
            // so the desktop can still tell phones from extra PCs.
            if (!headers.ContainsKey("X-Client-Type") && !string.IsNullOrWhiteSpace(touchDeviceId))
            {
                var dev = State.FindDevice(storeId, touchDeviceId);
                if (dev != null && !string.IsNullOrWhiteSpace(dev.ClientType))
                    headers["X-Client-Type"] = dev.ClientType;
            }

            var requestId = Guid.NewGuid().ToString("N");
            var tcs = new TaskCompletionSource<BridgeResponse>();
            // Registered before the send, because an in-process bridge may answer synchronously
            // inside SendToDesktop.
            bridge.Pending[requestId] = tcs;
            var payload = JsonConvert.SerializeObject(new
            {
                type = "request",
                id = requestId,
                method,
                path = bridgePath,
                headers,
                query,
                body,
            }, JsonSettings);

            await SendWebSocketTextAsync(bridge, payload).ConfigureAwait(false);
            // Calls to "ek-kasa/sdf" paths may wait five minutes; every other call waits thirty
            // seconds.
            var waitSeconds = !string.IsNullOrEmpty(bridgePath)
                && bridgePath.IndexOf("ek-kasa/sdf", StringComparison.OrdinalIgnoreCase) >= 0
                ? TimeSpan.FromMinutes(5)
                : TimeSpan.FromSeconds(30);
            var completed = await Task.WhenAny(tcs.Task, Task.Delay(waitSeconds)).ConfigureAwait(false);
            // On timeout the id is removed, so a late "response" from the bridge finds no waiter
            // and is ignored, and the caller gets 504.
            if (!ReferenceEquals(completed, tcs.Task))
            {
                TaskCompletionSource<BridgeResponse> removed;
                bridge.Pending.TryRemove(requestId, out removed);
                w.Json(504, new { error = "Köprü yanıt vermedi." });
                return;
            }

            var response = await tcs.Task.ConfigureAwait(false);
            if (isLogin)
                GatewayTraceLog.Info("login_proxy", "response status=" + response.Status + " storeId=" + storeId);
            // The username recorded for the device comes from the login request body, then the
            // login response body, then the X-Username or X-User-Name header. Non-login calls
            // still refresh last-seen, with the header name when one is sent.
            if (!string.IsNullOrWhiteSpace(touchDeviceId))
            {
                string username = null;
                if (isLogin && response.Status >= 200 && response.Status < 300)
                {
                    username = body?["username"]?.ToString() ?? body?["Username"]?.ToString();
                    if (string.IsNullOrWhiteSpace(username))
                        username = ExtractUsernameFromBridgeBody(response.Body);
                }
                if (string.IsNullOrWhiteSpace(username))
                    username = GetHeader(req.Headers, "X-Username") ?? GetHeader(req.Headers, "X-User-Name");
                State.TouchDevice(storeId, touchDeviceId, username);
            }
            // The bridge's status is passed through unchanged, and a missing body becomes an empty
            // object.
            w.Json(response.Status, response.Body ?? new { });
        }

        /// <summary>
        /// Looks for a username under user.username, user.Username, username, then Username. Any
        /// failure, for example indexing a plain string token, yields null.
        /// </summary>
        private static string ExtractUsernameFromBridgeBody(object body)
        {
            if (body == null)
                return null;
            try
            {
                var token = body as JToken ?? JToken.FromObject(body);
                return token.SelectToken("user.username")?.ToString()
                    ?? token.SelectToken("user.Username")?.ToString()
                    ?? token["username"]?.ToString()
                    ?? token["Username"]?.ToString();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Prefers the X-Device-Id header. Otherwise it accepts the device id parsed from a device
        /// token only when that token's store matches the requested store.
        /// </summary>
        private static string ResolveTouchDeviceIdFromRequest(GatewayHttpRequest req, string authorization, string storeId)
        {
            var device = GetHeader(req.Headers, "X-Device-Id");
            if (!string.IsNullOrWhiteSpace(device))
                return device.Trim();
            string parsedDevice, parsedStore;
            if (GatewayAuth.TryParseDeviceToken(authorization, out parsedDevice, out parsedStore) &&
                String.Equals(parsedStore, storeId, StringComparison.OrdinalIgnoreCase))
                return parsedDevice;
            return null;
        }

        /// <summary>Görsel okutma / WebView senkron çok sık istek; günlük rateLimit &lt;…&gt; seline yol açmasın.</summary>
        private static bool IsHighFrequencyBridgePath(string bridgePath)
        {
            if (string.IsNullOrWhiteSpace(bridgePath))
                return false;

            // Case-insensitive substring match. For example, "/api/stok/list" is exempt, while any
            // path containing "toplusil" or "miktar" is still limited; "/health" anywhere is
            // exempt.
            var p = bridgePath.ToLowerInvariant();
            if (p.Contains("/health"))
                return true;

            if (p.Contains("/stok") &&
                !p.Contains("toplusil") && !p.Contains("miktar"))
                return true;

            return false;
        }

        /// <summary>
        /// Splits on '/' with empty segments dropped. For example, "/api/v1/stores/S1/stok/list"
        /// gives storeId "S1" and bridge path "/api/stok/list", while ".../S1/api/health" keeps
        /// "/api/health". Fewer than five segments, as in "/api/v1/stores/S1", returns false.
        /// </summary>
        private static bool TryParseStoreV1Path(string path, out string storeId, out string bridgePath)
        {
            storeId = null;
            bridgePath = null;
            if (string.IsNullOrWhiteSpace(path))
                return false;

            var pathClean = path;
            var parts = pathClean.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 5 || !String.Equals(parts[0], "api", StringComparison.OrdinalIgnoreCase)
                || !String.Equals(parts[1], "v1", StringComparison.OrdinalIgnoreCase)
                || !String.Equals(parts[2], "stores", StringComparison.OrdinalIgnoreCase))
                return false;

            storeId = parts[3];
            if (string.IsNullOrWhiteSpace(storeId))
                return false;

            var rest = String.Join("/", parts.Skip(4));
            bridgePath = string.IsNullOrWhiteSpace(rest)
                ? "/api/health"
                : rest.StartsWith("api/", StringComparison.OrdinalIgnoreCase) ? "/" + rest : "/api/" + rest;
            return true;
        }

        /// <summary>
        /// With round-trip parsing, text ending in Z is kept as UTC, text with an offset is
        /// converted from local time, and text without a zone is taken as UTC unchanged. Blank or
        /// unparseable input expires five minutes from now.
        /// </summary>
        private static DateTime ParsePairExpiresUtc(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
                return DateTime.UtcNow.AddMinutes(5);
            DateTime dt;
            if (DateTime.TryParse(raw.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out dt))
            {
                if (dt.Kind == DateTimeKind.Utc)
                    return dt;
                if (dt.Kind == DateTimeKind.Local)
                    return dt.ToUniversalTime();
                return DateTime.SpecifyKind(dt, DateTimeKind.Utc);
            }
            return DateTime.UtcNow.AddMinutes(5);
        }

        private static bool IsLocalAdminCaller(string ip)
        {
            if (string.IsNullOrWhiteSpace(ip))
                return false;
            return ip == "127.0.0.1" || ip == "::1" || ip.StartsWith("127.") || ip == "0.0.0.1";
        }

        private static async Task NotifyBridgeDeviceRevoked(BridgeConnection bridge, string deviceId)
        {
            if (bridge == null || !bridge.IsActive)
                return;
            var msg = JsonConvert.SerializeObject(new { type = "device_revoked", deviceId }, JsonSettings);
            await SendWebSocketTextAsync(bridge, msg).ConfigureAwait(false);
        }

        /// <summary>
        /// The client type is normalized again, so the desktop only ever receives "desktop" or
        /// "mobile".
        /// </summary>
        private static async Task NotifyBridgeDevicePaired(BridgeConnection bridge, string deviceId, string deviceName,
            string clientType = "mobile")
        {
            if (bridge == null || !bridge.IsActive)
                return;
            var normalized = String.Equals(clientType, "desktop", StringComparison.OrdinalIgnoreCase)
                ? "desktop"
                : "mobile";
            var msg = JsonConvert.SerializeObject(new
            {
                type = "device_paired",
                deviceId,
                deviceName,
                clientType = normalized,
            }, JsonSettings);
            await SendWebSocketTextAsync(bridge, msg).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs one bridge session on the calling thread. It reads messages until a well-formed
        /// "register", ignoring other types and bad JSON, then verifies the signature and
        /// timestamp. On success it replaces any previous bridge for the store and stays in
        /// ReceiveBridgeLoop until the socket closes. The finally block removes the map entry only
        /// if it still holds this socket.
        /// </summary>
        private static void HandleBridgeWebSocket(HttpListenerContext ctx)
        {
            WebSocket socket = ctx.AcceptWebSocketAsync(null).GetAwaiter().GetResult().WebSocket;
            string storeId = null;
            BridgeConnection bridge = null;
            bool registeredBridge = false;
            try
            {
                var buffer = new byte[8192];
                while (socket.State == WebSocketState.Open)
                {
                    var text = ReceiveFullText(socket, buffer);
                    if (text == null)
                        break;
                    JObject json;
                    try
                    {
                        // Date parsing is turned off, so a timestamp string stays exactly as the
                        // client sent it instead of being converted to a DateTime and reformatted.
                        using (var jr = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                            json = JObject.Load(jr);
                    }
                    catch
                    {
                        Console.WriteLine("Bridge: geçersiz JSON register mesajı.");
                        continue;
                    }
                    var type = json["type"]?.ToString();
                    if (!string.Equals(type, "register", StringComparison.OrdinalIgnoreCase))
                        continue;
                    storeId = json["storeId"]?.ToString();
                    if (string.IsNullOrWhiteSpace(storeId))
                        continue;
                    var machineId = json["machineId"]?.ToString();
                    var rawTs = ExtractRawTimestamp(json["timestamp"]);
                    var unix = 0L;
                    var unixToken = json["timestampUnix"];
                    if (unixToken != null && unixToken.Type != JTokenType.Null)
                        long.TryParse(unixToken.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out unix);
                    // A positive Unix value replaces rawTs with the formatted UTC text. If a
                    // string timestamp was also sent, the condition at the next step restores that
                    // string, so the validator gets the client's own text whenever one exists.
                    if (unix > 0L)
                        rawTs = DateTimeOffset.FromUnixTimeSeconds(unix).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
                    var sig = json["registerSignature"]?.ToString();
                    if (unix > 0 && json["timestamp"] != null && json["timestamp"].Type == JTokenType.String)
                        rawTs = (string)json["timestamp"];
                    Console.WriteLine("Register denemesi store=" + storeId + " ts=" + (rawTs ?? "(null)") + " unix=" + unix.ToString());
                    int retry;
                    // Registrations are limited to 30 per minute per store id. Going over closes
                    // the socket with PolicyViolation and ends the session.
                    if (!RegisterLimiter.TryAcquire("reg:" + storeId, out retry))
                    {
                        Console.WriteLine("Register rate limit: " + storeId);
                        try { socket.CloseAsync(WebSocketCloseStatus.PolicyViolation, "rate limit", CancellationToken.None).GetAwaiter().GetResult(); }
                        catch { /* ignore */ }
                        break;
                    }
                    // When this environment variable is exactly "1", a failed verification is
                    // logged as a warning and the registration is accepted anyway.
                    var allowUnsigned = string.Equals(
                        Environment.GetEnvironmentVariable("TRENDPOS_BRIDGE_ALLOW_UNSIGNED"), "1", StringComparison.Ordinal);

                    string verifyError = null;
                    if (unix > 0)
                    {
                        // Unix timestamps more than 1800 seconds away from now in either direction
                        // are rejected before the signature is checked. For example, an age of
                        // 2000 seconds reports "yaş=33 dk" through integer division.
                        var ageSec = Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - unix);
                        const long tolSec = 1800L;
                        if (ageSec > tolSec)
                            verifyError = "timestamp süresi doldu (unix yaş=" + (ageSec / 60) + " dk)";
                        else
                            verifyError = GatewayCrypto.ValidateRegisterFailureReason(RegisterSecret, storeId, machineId, rawTs, sig, true);
                    }
                    else
                        verifyError = GatewayCrypto.ValidateRegisterFailureReason(RegisterSecret, storeId, machineId, rawTs, sig, false);

                    if (verifyError != null)
                    {
                        if (allowUnsigned)
                            Console.WriteLine("UYARI: imza geçersiz ama TRENDPOS_BRIDGE_ALLOW_UNSIGNED=1 — kabul ediliyor: " + verifyError);
                        else
                        {
                            Console.WriteLine("Register reddedildi: " + storeId + " — " + verifyError);
                            try { socket.CloseAsync(WebSocketCloseStatus.PolicyViolation, "invalid signature", CancellationToken.None).GetAwaiter().GetResult(); }
                            catch { /* ignore */ }
                            break;
                        }
                    }
                    BridgeConnection previous;
                    // The previous session for this store is aborted, which ends its receive loop.
                    // Its own finally block then sees that the map no longer points to its socket
                    // and leaves the new entry alone.
                    if (State.Bridges.TryGetValue(storeId, out previous) && previous != null && !ReferenceEquals(previous.Socket, socket))
                    {
                        try { previous.Socket?.Abort(); } catch { /* ignore */ }
                    }
                    bridge = new BridgeConnection { StoreId = storeId, Socket = socket };
                    State.Bridges[storeId] = bridge;
                    registeredBridge = true;
                    Console.WriteLine("Bridge bağlandı: " + storeId);
                    SendWebSocketTextAsync(bridge, JsonConvert.SerializeObject(new { type = "registered", storeId }, JsonSettings)).GetAwaiter().GetResult();
                    // Blocks for the life of the connection. The break that follows ends the
                    // registration loop once the bridge disconnects.
                    ReceiveBridgeLoop(bridge, buffer);
                    break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Bridge WS hata: " + ex.Message);
            }
            finally
            {
                // Removal only happens when this session did register. It also requires the map to
                // still hold this socket, so an old session closing after a reconnect cannot
                // remove the newer bridge.
                if (registeredBridge && !string.IsNullOrWhiteSpace(storeId))
                {
                    BridgeConnection current;
                    if (State.Bridges.TryGetValue(storeId, out current)
                        && current != null
                        && ReferenceEquals(current.Socket, socket))
                    {
                        BridgeConnection removed;
                        State.Bridges.TryRemove(storeId, out removed);
                        Console.WriteLine("Bridge ayrıldı: " + storeId);
                    }
                    else
                        Console.WriteLine("Bridge eski oturum kapandı (yenisi aktif): " + storeId);
                }
                try
                {
                    if (socket != null && socket.State == WebSocketState.Open)
                        socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None).GetAwaiter().GetResult();
                }
                catch { /* ignore */ }
                try { if (socket != null) socket.Dispose(); }
                catch { /* ignore */ }
            }
        }

        /// <summary>
        /// Date tokens are converted to UTC and formatted to the fixed pattern, other non-string
        /// tokens such as numbers use their JSON text, and strings are returned as they are. A
        /// missing or null token gives null.
        /// </summary>
        private static string ExtractRawTimestamp(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
                return null;
            if (token.Type == JTokenType.Date)
            {
                var dt = token.Value<DateTime>().ToUniversalTime();
                return dt.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
            }
            if (token.Type != JTokenType.String)
                return token.ToString();
            return token.Value<string>();
        }

        /// <summary>
        /// Joins frames until the end of a message. Returns null on a close frame, or if the socket
        /// leaves the Open state before the message is complete.
        /// </summary>
        private static string ReceiveFullText(WebSocket socket, byte[] buffer)
        {
            var builder = new StringBuilder();
            while (socket.State == WebSocketState.Open)
            {
                var result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).GetAwaiter().GetResult();
                if (result.MessageType == WebSocketMessageType.Close)
                    return null;
                builder.Append(System.Text.Encoding.UTF8.GetString(buffer, 0, result.Count));
                if (result.EndOfMessage)
                    return builder.ToString();
            }
            return null;
        }

        /// <summary>
        /// Reads whole messages for as long as the socket stays open, completing pairing and proxy
        /// waiters by id. Other types and invalid JSON are skipped, and a close frame ends the
        /// loop.
        /// </summary>
        private static void ReceiveBridgeLoop(BridgeConnection connection, byte[] buffer)
        {
            var sb = new StringBuilder();
            while (connection.Socket.State == WebSocketState.Open)
            {
                sb.Clear();
                WebSocketReceiveResult result;
                do
                {
                    result = connection.Socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).GetAwaiter().GetResult();
                    if (result.MessageType == WebSocketMessageType.Close)
                        return;
                    sb.Append(System.Text.Encoding.UTF8.GetString(buffer, 0, result.Count));
                }
                while (!result.EndOfMessage);

                var json = sb.ToString();
                JObject message;
                try
                {
                    message = JObject.Parse(json);
                }
                catch
                {
                    continue;
                }
                if (string.Equals(message["type"]?.ToString(), "pair_response", StringComparison.OrdinalIgnoreCase))
                {
                    var requestId = message["requestId"]?.ToString();
                    var approved = message["approved"] != null && message["approved"].Value<bool>();
                    TaskCompletionSource<bool> waiter;
                    if (!string.IsNullOrEmpty(requestId) && connection.PendingPairApprovals.TryRemove(requestId, out waiter))
                        waiter.TrySetResult(approved);
                }
                else if (string.Equals(message["type"]?.ToString(), "response", StringComparison.OrdinalIgnoreCase))
                {
                    var id = message["id"]?.ToString();
                    TaskCompletionSource<BridgeResponse> waiter;
                    if (!string.IsNullOrEmpty(id) && connection.Pending.TryRemove(id, out waiter))
                        waiter.TrySetResult(new BridgeResponse
                        {
                            Status = message["status"] != null ? message["status"].Value<int>() : 500,
                            Body = message["body"],
                        });
                }
            }
        }

        /// <summary>
        /// Proxies directly from a listener context. It differs from DispatchStoreProxy: it also
        /// sets a Retry-After header, applies the API limiter to every non-login path, forwards
        /// only the Authorization header, always waits thirty seconds, and only needs a map entry
        /// for the store to exist.
        /// </summary>
        private static async Task HandleStoreProxy(HttpListenerContext ctx, string path, string method)
        {
            var ip = ctx.Request.RemoteEndPoint?.Address?.ToString() ?? "unknown";
            var isLogin = path.IndexOf("/login", StringComparison.OrdinalIgnoreCase) >= 0;
            int retry;
            if (isLogin)
            {
                if (!LoginLimiter.TryAcquire("login:" + ip, out retry))
                {
                    // Setting the header can throw on a response in an unexpected state; that is
                    // ignored and the JSON 429 is still written.
                    try { ctx.Response.Headers["Retry-After"] = retry.ToString(); } catch { /* ignore */ }
                    WriteJson(ctx, 429, new { error = "Çok fazla giriş denemesi.", retryAfterSeconds = retry });
                    return;
                }
            }
            else
            {
                var deviceHeader = ctx.Request.Headers["X-Device-Id"];
                var limitKey = !string.IsNullOrWhiteSpace(deviceHeader) ? deviceHeader : ip;
                if (!ApiLimiter.TryAcquire("api:" + limitKey, out retry))
                {
                    try { ctx.Response.Headers["Retry-After"] = retry.ToString(); } catch { /* ignore */ }
                    WriteJson(ctx, 429, new { error = "İstek limiti aşıldı.", retryAfterSeconds = retry });
                    return;
                }
            }

            string storeId, bridgePath;
            if (!TryParseStoreV1Path(path, out storeId, out bridgePath))
            {
                WriteJson(ctx, 400, new { error = "Geçersiz store yolu." });
                return;
            }

            var authorization = ctx.Request.Headers["Authorization"];
            string validateError;
            if (!GatewayAuth.ValidateStoreAccess(State, authorization, storeId, bridgePath, out validateError))
            {
                WriteJson(ctx, 401, new { error = validateError ?? "Yetkisiz." });
                return;
            }

            var touchDeviceId = ResolveTouchDeviceId(ctx, authorization, storeId);

            BridgeConnection bridge;
            if (!State.Bridges.TryGetValue(storeId, out bridge))
            {
                WriteJson(ctx, 503, new { error = "Mağaza bilgisayarına ulaşılamıyor.", ok = false });
                return;
            }

            var query = ParseQuery(ctx.Request.Url.Query);
            var body = method == "POST" || method == "PUT" || method == "DELETE" ? ReadJsonBody(ctx) : null;
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (!string.IsNullOrWhiteSpace(authorization))
                headers["Authorization"] = authorization;
            var requestId = Guid.NewGuid().ToString("N");
            var tcs = new TaskCompletionSource<BridgeResponse>();
            bridge.Pending[requestId] = tcs;
            var payload = JsonConvert.SerializeObject(new
            {
                type = "request",
                id = requestId,
                method,
                path = bridgePath,
                headers,
                query,
                body
            }, JsonSettings);
            await SendWebSocketTextAsync(bridge, payload).ConfigureAwait(false);
            var completed = await Task.WhenAny(tcs.Task, Task.Delay(TimeSpan.FromSeconds(30))).ConfigureAwait(false);
            if (!ReferenceEquals(completed, tcs.Task))
            {
                TaskCompletionSource<BridgeResponse> removed;
                bridge.Pending.TryRemove(requestId, out removed);
                WriteJson(ctx, 504, new { error = "Köprü yanıt vermedi." });
                return;
            }

            var response = await tcs.Task.ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(touchDeviceId))
            {
                string username = null;
                if (isLogin && response.Status >= 200 && response.Status < 300)
                    username = body?["username"]?.ToString() ?? body?["Username"]?.ToString();
                State.TouchDevice(storeId, touchDeviceId, username);
            }

            WriteJson(ctx, response.Status, response.Body ?? new { });
        }

        /// <summary>
        /// Same resolution rule as ResolveTouchDeviceIdFromRequest, but it reads the header
        /// straight from the listener request.
        /// </summary>
        private static string ResolveTouchDeviceId(HttpListenerContext ctx, string authorization, string storeId)
        {
            string device = ctx.Request.Headers["X-Device-Id"];
            if (!string.IsNullOrWhiteSpace(device))
                return device.Trim();
            string parsedDevice, parsedStore;
            if (GatewayAuth.TryParseDeviceToken(authorization, out parsedDevice, out parsedStore) &&
                String.Equals(parsedStore, storeId, StringComparison.OrdinalIgnoreCase))
                return parsedDevice;
            return null;
        }

        /// <summary>
        /// An open in-process channel receives the text directly, without the lock. Otherwise the
        /// text is sent as one UTF-8 text frame under SendLock, because a WebSocket allows only one
        /// send in progress at a time and proxy requests and notifications can overlap. If the
        /// socket is not open the text is dropped silently, and a waiting caller then times out.
        /// </summary>
        private static async Task SendWebSocketTextAsync(BridgeConnection bridge, string text)
        {
            if (bridge?.InProcess != null && bridge.InProcess.IsOpen)
            {
                bridge.InProcess.SendToDesktop(text);
                return;
            }
            var bytes = Encoding.UTF8.GetBytes(text);
            await bridge.SendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (bridge?.Socket != null && bridge.Socket.State == WebSocketState.Open)
                    await bridge.Socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
            }
            finally
            {
                bridge.SendLock.Release();
            }
        }

        /// <summary>
        /// For example, "?a=1&amp;b&amp;c=x%20y" gives a="1", b="" and c="x y". Keys are
        /// case-insensitive, and a repeated key keeps its last value.
        /// </summary>
        private static Dictionary<string, string> ParseQuery(string query)
        {
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(query))
                return dict;
            foreach (var part in query.TrimStart('?').Split(new[] { '&' }))
            {
                if (string.IsNullOrEmpty(part))
                    continue;
                var idx = part.IndexOf('=');
                if (idx < 0)
                    dict[Uri.UnescapeDataString(part)] = "";
                else
                    dict[Uri.UnescapeDataString(part.Substring(0, idx))] = Uri.UnescapeDataString(part.Substring(idx + 1));
            }
            return dict;
        }

        /// <summary>
        /// Decodes with the request's declared encoding. A blank body becomes an empty object,
        /// while JSON that is not an object throws.
        /// </summary>
        private static JObject ReadJsonBody(HttpListenerContext ctx)
        {
            using (var reader = new StreamReader(ctx.Request.InputStream, ctx.Request.ContentEncoding))
            {
                var raw = reader.ReadToEnd();
                if (string.IsNullOrWhiteSpace(raw))
                    return new JObject();
                return JObject.Parse(raw);
            }
        }

        /// <summary>
        /// Closing the output stream completes the response, so each context can be written only
        /// once; a second write, such as HandleRequest's 500 after a partial reply, fails.
        /// </summary>
        private static void WriteJson(HttpListenerContext ctx, int status, object body)
        {
            var json = JsonConvert.SerializeObject(body, JsonSettings);
            var buffer = Encoding.UTF8.GetBytes(json);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = buffer.Length;
            ctx.Response.OutputStream.Write(buffer, 0, buffer.Length);
            ctx.Response.OutputStream.Close();
        }

        // --- Legacy HttpListenerContext wrappers (store IO uses GatewayHttpRequest) ---

        private static void HandlePairRegister(HttpListenerContext ctx)
        {
            // Each wrapper builds the neutral request and a write context bound to the listener,
            // so its behavior matches the routed endpoint.
            DispatchPairRegister(BuildRequest(ctx), new GatewayWriteContext(ctx));
        }

        private static void HandlePairComplete(HttpListenerContext ctx)
        {
            DispatchPairComplete(BuildRequest(ctx), new GatewayWriteContext(ctx));
        }

        private static void HandleListDevices(HttpListenerContext ctx, string path)
        {
            var req = BuildRequest(ctx);
            // Replaces the URL's path with the one passed in, and the device listing parses the
            // store id from that path.
            req.Path = path;
            DispatchListDevices(req, new GatewayWriteContext(ctx));
        }

        private static void HandlePairRevoke(HttpListenerContext ctx)
        {
            DispatchPairRevoke(BuildRequest(ctx), new GatewayWriteContext(ctx));
        }
    }
}
