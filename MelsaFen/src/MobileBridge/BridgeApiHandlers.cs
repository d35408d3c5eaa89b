/*
 * Serves the mobile bridge's HTTP API over the local stock database, settings, customer accounts,
 * invoices, users and the fiscal-device job queue. Dispatch normalizes the path by dropping a
 * leading "/api" and handles health, login and app-mode without authentication. Everything else
 * goes to DispatchProtected, an ordered chain of path and verb tests in which the first match
 * wins. Matched routes run inside WithAuth, which authorizes the headers against an optional
 * permission, fetches the session and turns any exception into a 500. Most handlers open a fresh
 * DBOperations per call, and several swap the static DBOperations.activeUser for the call and
 * restore it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.DesktopClient;
using MelsaFen.Props;
using MelsaFen.utils;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.MobileBridge
{
    /// <summary>
    /// Holds no per-request state: the store context and auth service are set once, and every
    /// request reads them through Dispatch.
    /// </summary>
    internal sealed class BridgeApiHandlers
    {
        /// <summary>
        /// Read only by the health, company and SDF snapshot responses, which report its StoreId
        /// and CompanyName.
        /// </summary>
        private readonly BridgeStoreContext _store;
        /// <summary>
        /// Used by WithAuth for every protected route and by HandleLogin; every permission decision
        /// in this class goes through it.
        /// </summary>
        private readonly BridgeAuthService _auth;

        public BridgeApiHandlers(BridgeStoreContext store, BridgeAuthService auth)
        {
            _store = store;
            _auth = auth;
        }

        /// <summary>
        /// Entry point for one request. The path is normalized before any test, so "/api/stok" and
        /// "/stok" reach the same handler. The verb defaults to GET and is upper-cased, so "post"
        /// matches "POST".
        /// </summary>
        public BridgeHttpResult Dispatch(string method, string path, JObject body, Dictionary<string, string> headers,
            Dictionary<string, string> query, string authHeader, JToken rawBody)
        {
            var normalized = NormalizePath(path);
            // A null method counts as GET, and surrounding spaces are trimmed before comparison.
            var verb = (method ?? "GET").Trim().ToUpperInvariant();
            var segments = Segments(normalized);
            // WithAuth and the fiscal-device handlers read headers without null checks, so a
            // missing dictionary is replaced by an empty one that ignores key case.
            headers = headers ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // Health has no verb check and no authentication, so any method on "/health" gets the
            // status document.
            if (IsPath(normalized, "/health"))
                return HandleHealth();
            // Login is reachable without a session; only POST is accepted, and any other verb gets
            // 405 before the body is read.
            if (IsPath(normalized, "/api/login", "/login"))
            {
                if (verb != "POST")
                    return BridgeHttpResult.Text(405, "POST gerekli.");
                return HandleLogin(body);
            }

            // App-mode needs no session but only answers GET; other verbs fall through to
            // DispatchProtected, which has no app-mode route and ends in 404.
            if (IsPath(normalized, "/api/app-mode", "/app-mode") && verb == "GET")
                return HandleAppMode();

            // Any verb is accepted here, but a valid session is still required; the null
            // permission is passed to Authorize as is.
            if (IsPath(normalized, "/api/analiz/company", "/analiz/company"))
            {
                return WithAuth(headers, null, _ => HandleCompany());
            }

            // Segments is computed once in Dispatch and shared by every test in DispatchProtected,
            // so the two always describe the same normalized path.
            return DispatchProtected(verb, normalized, segments, body, rawBody, query, headers);
        }

        /// <summary>
        /// Tests run top to bottom and the first match returns, so order decides which handler gets
        /// an ambiguous path. For example, PUT "/stok/hizlisatis" reaches HandleStockUpdate with
        /// barcode "hizlisatis", because the quick-sales routes only test POST and GET. A path that
        /// matches nothing ends in the 404 at the bottom.
        /// </summary>
        private BridgeHttpResult DispatchProtected(string verb, string normalized, string[] segments, JObject body,
            JToken rawBody, Dictionary<string, string> query, Dictionary<string, string> headers)
        {
            // Stock + terminal
            if (IsPath(normalized, "/api/stok", "/stok") && verb == "GET")
                return WithAuth(headers, "CanViewStock", _ => HandleStockList(query));
            // Creating stock is gated by the same CanViewStock permission as listing it; no
            // separate write permission is checked here.
            if (IsPath(normalized, "/api/stok", "/stok") && verb == "POST")
                return WithAuth(headers, "CanViewStock", s => HandleStockCreate(body, s));
            // IsSeg matches when the segment equals any of the listed names, so the first segment
            // may be "api" or "stok". With three segments, the barcode is taken from the third.
            if (segments.Length == 3 && IsSeg(segments, 0, "api", "stok") && verb == "PUT")
                return WithAuth(headers, "CanViewStock", s => HandleStockUpdate(segments[2], body, s));
            // Because NormalizePath strips "/api/", "/api/stok/ABC" arrives as "/stok/ABC" with
            // two segments and is handled here, with barcode "ABC".
            if (segments.Length == 2 && IsSeg(segments, 0, "stok") && verb == "PUT")
                return WithAuth(headers, "CanViewStock", s => HandleStockUpdate(segments[1], body, s));
            // rawBody is preferred because the barcode list may be a bare JSON array, which cannot
            // be held in the JObject body.
            if (IsPath(normalized, "/api/stok/toplusil", "/stok/toplusil") && verb == "POST")
                return WithAuth(headers, "CanViewStock", s => HandleStockBulkDelete(rawBody ?? body, s));
            // Sets each listed product's quantity to an absolute value; ApplyQuantityUpdates turns
            // it into a delta against the stored quantity.
            if (IsPath(normalized, "/api/stok/miktar-guncelle", "/stok/miktar-guncelle") && verb == "POST")
                return WithAuth(headers, "CanViewStock",
                    s => HandleStockSetQuantity(rawBody ?? body, s));
            // Subtracts the magnitude of each given quantity, whatever its sign.
            if (IsPath(normalized, "/api/stok/miktar-eksilt", "/stok/miktar-eksilt") && verb == "POST")
                return WithAuth(headers, "CanViewStock",
                    s => HandleStockDecreaseQuantity(rawBody ?? body, s));
            // Adds each given quantity as is, so negative values reduce stock; the session is not
            // used on this route.
            if (IsPath(normalized, "/api/stok/miktar-delta", "/stok/miktar-delta") && verb == "POST")
                return WithAuth(headers, "CanViewStock",
                    s => ApplyQuantityUpdates(rawBody ?? body, false, false));

            // Assigns or removes a product's quick-sales slot; the GET on the same path lists the
            // slots.
            if (IsPath(normalized, "/api/stok/hizlisatis", "/stok/hizlisatis") && verb == "POST")
                return WithAuth(headers, "CanViewStock", s => HandleQuickSalesAssign(body, s));
            // At least three segments are needed; only the third is used as the barcode, so any
            // further segments are ignored.
            if (segments.Length >= 3 && IsSeg(segments, 0, "stok") && IsSeg(segments, 1, "barkod") && verb == "GET")
                return WithAuth(headers, "CanViewStock", _ => HandleProductByBarcode(segments[2], query));
            if (IsPath(normalized, "/api/stok/hizlisatis", "/stok/hizlisatis") && verb == "GET")
                return WithAuth(headers, "CanViewStock", _ => HandleQuickSales());

            // Settings
            if (IsPath(normalized, "/api/ayarlar/pos", "/ayarlar/pos") && verb == "GET")
                return WithAuth(headers, null, _ => HandlePosSettings());

            // Any key under "/ayarlar" other than "pos" is read from segments[1]; further segments
            // are ignored. The "pos" exclusion keeps "/ayarlar/pos" on its own handler for every
            // verb.
            if (segments.Length >= 2 && IsSeg(segments, 0, "ayarlar") && verb == "GET" && !IsSeg(segments, 1, "pos"))
                return WithAuth(headers, null, _ => HandleSettingByKey(segments[1]));
            // No permission is required at route level; HandleSettingUpdate itself blocks
            // non-admins from permission-related keys.
            if (segments.Length >= 2 && IsSeg(segments, 0, "ayarlar") && verb == "PUT" && !IsSeg(segments, 1, "pos"))
                return WithAuth(headers, null, s => HandleSettingUpdate(segments[1], body, s));
            if (segments.Length >= 2 && IsSeg(segments, 0, "ayarlar") && verb == "DELETE" && !IsSeg(segments, 1, "pos"))
                return WithAuth(headers, null, s => HandleSettingDelete(segments[1], s));

            // Sales
            if (IsPath(normalized, "/api/satis/yeni-fis", "/satis/yeni-fis") && verb == "GET")
                return WithAuth(headers, null, s => HandleSaleNewTransaction(s));
            // Sales commit needs only a valid session; no named permission is passed.
            if (IsPath(normalized, "/api/satis/yap", "/satis/yap") && verb == "POST")
                return WithAuth(headers, null, s => HandleSaleCommit(body, s));

            // Accounts
            if (IsPath(normalized, "/api/cari", "/cari") && verb == "GET")
                return WithAuth(headers, "CanViewAccounts", _ => HandleCariList(query));
            if (IsPath(normalized, "/api/cari", "/cari") && verb == "POST")
                return WithAuth(headers, "CanViewAccounts", s => HandleCariCreate(body, s));
            // Matches PUT "/cari/{id}" with any further segments, except where the second segment
            // is exactly "hareket" or "toplusil" (case-sensitive). Because it runs first, the
            // two-segment test below only sees paths this one did not take.
            if (segments.Length >= 2 && IsSeg(segments, 0, "api", "cari") && segments[1] != "hareket" &&
                segments[1] != "toplusil" && verb == "PUT")
                return WithAuth(headers, "CanViewAccounts", s => HandleCariUpdate(segments[1], body, s));
            // Compares "cari" case-sensitively, unlike the IsSeg tests.
            if (segments.Length == 2 && segments[0] == "cari" && verb == "PUT")
                return WithAuth(headers, "CanViewAccounts", s => HandleCariUpdate(segments[1], body, s));
            // Bulk delete is tested after the PUT routes, but only matches POST, so the PUT
            // exclusions above cannot catch it.
            if (IsPath(normalized, "/api/cari/toplusil", "/cari/toplusil") && verb == "POST")
                return WithAuth(headers, "CanViewAccounts",
                    s => HandleCariBulkDelete(rawBody ?? body, s));
            if (IsPath(normalized, "/api/cari/hareket", "/cari/hareket") && verb == "POST")
                return WithAuth(headers, "CanViewAccounts", s => HandleCariMovementCreate(body, s));
            // Tested after "/cari/hareket", and both use exact path equality, so the longer path
            // is not shadowed.
            if (IsPath(normalized, "/api/cari/hareket/toplusil", "/cari/hareket/toplusil") && verb == "POST")
                return WithAuth(headers, "CanViewAccounts",
                    s => HandleCariMovementBulkDelete(rawBody ?? body, s));
            // The first segment may be "api", "cari" or "hareket"; the third segment is taken as
            // the account id. With the "/api" prefix stripped, "/api/cari/hareket/7" becomes
            // "/cari/hareket/7" and lists account 7.
            if (segments.Length >= 3 && IsSeg(segments, 0, "api", "cari", "hareket") && verb == "GET")
                return WithAuth(headers, "CanViewAccounts",
                    _ => HandleCariMovementList(segments[2], query));
            if (segments.Length == 3 && segments[0] == "cari" && segments[1] == "hareket" && verb == "GET")
                return WithAuth(headers, "CanViewAccounts",
                    _ => HandleCariMovementList(segments[2], query));

            // Dimensions CRUD
            if (normalized.StartsWith("/api/kategoriler", StringComparison.OrdinalIgnoreCase) ||
                normalized.StartsWith("/kategoriler", StringComparison.OrdinalIgnoreCase))
                return HandleDimensionRoutes(verb, normalized, segments, body, headers, "kategoriler");
            // The bare path and the slash prefix are tested separately, so a longer word that only
            // starts with "altkategoriler" is not taken. The other three kinds use a plain prefix
            // test instead.
            if (IsPath(normalized, "/api/altkategoriler", "/altkategoriler") ||
                normalized.StartsWith("/api/altkategoriler/", StringComparison.OrdinalIgnoreCase) ||
                normalized.StartsWith("/altkategoriler/", StringComparison.OrdinalIgnoreCase))
                return HandleDimensionRoutes(verb, normalized, segments, body, headers, "altkategoriler");
            if (normalized.StartsWith("/api/markalar", StringComparison.OrdinalIgnoreCase) ||
                normalized.StartsWith("/markalar", StringComparison.OrdinalIgnoreCase))
                return HandleDimensionRoutes(verb, normalized, segments, body, headers, "markalar");
            if (normalized.StartsWith("/api/birimler", StringComparison.OrdinalIgnoreCase) ||
                normalized.StartsWith("/birimler", StringComparison.OrdinalIgnoreCase))
                return HandleDimensionRoutes(verb, normalized, segments, body, headers, "birimler");

            // Users CRUD
            if (normalized.StartsWith("/api/users", StringComparison.OrdinalIgnoreCase) ||
                normalized.StartsWith("/users", StringComparison.OrdinalIgnoreCase))
                return HandleUserRoutes(verb, normalized, segments, body, headers);

            // Online yazarkasa
            if (IsPath(normalized, "/api/ek-kasa/session", "/ek-kasa/session") && verb == "POST")
                return WithAuth(headers, null, s => HandleEkKasaSession(body, headers, s));
            if (IsPath(normalized, "/api/ek-kasa/session/offline", "/ek-kasa/session/offline") && verb == "POST")
                return WithAuth(headers, null, s => HandleEkKasaOffline(body, headers, s));
            if (IsPath(normalized, "/api/ek-kasa/jobs/claim", "/ek-kasa/jobs/claim") && verb == "POST")
                return WithAuth(headers, null, s => HandleEkKasaClaim(body, headers, s));
            if (IsPath(normalized, "/api/ek-kasa/jobs/complete", "/ek-kasa/jobs/complete") && verb == "POST")
                return WithAuth(headers, null, s => HandleEkKasaComplete(body, headers, s));
            if (IsPath(normalized, "/api/ek-kasa/jobs", "/ek-kasa/jobs") && verb == "POST")
                return WithAuth(headers, null, s => HandleEkKasaEnqueue(body, headers, s));
            // Lists sessions straight from EkKasaFiscalStore, with no device id required.
            if (IsPath(normalized, "/api/ek-kasa/sessions", "/ek-kasa/sessions") && verb == "GET")
                return WithAuth(headers, null,
                    _ => BridgeHttpResult.Ok(new { sessions = EkKasaFiscalStore.ListOnlineSessions() }));
            if (IsPath(normalized, "/api/ek-kasa/sdf", "/ek-kasa/sdf") && verb == "GET")
                return WithAuth(headers, null, s => HandleEkKasaSdfSnapshot(headers, s));

            // Reports / invoices
            if (IsPath(normalized, "/api/satislar", "/satislar") && verb == "GET")
                return WithAuth(headers, null, _ => HandleSalesReport(query));
            if (IsPath(normalized, "/api/satislar/sil", "/satislar/sil") && verb == "POST")
                return WithAuth(headers, null, s => HandleSalesTransactionDelete(body, s));
            if (IsPath(normalized, "/api/invoices", "/invoices") && verb == "GET")
                return WithAuth(headers, "CanViewInvoices", _ => HandleInvoiceList(query));
            if (IsPath(normalized, "/api/invoices/create", "/invoices/create") && verb == "POST")
                return WithAuth(headers, "CanViewInvoices", s => HandleInvoiceCreate(body, s));
            // "invoicedetails" is compared ignoring case; exactly two segments are required, and
            // the second is the invoice id.
            if (segments.Length == 2 && string.Equals(segments[0], "invoicedetails", StringComparison.OrdinalIgnoreCase) &&
                verb == "GET")
                return WithAuth(headers, "CanViewInvoices", _ => HandleInvoiceDetails(segments[1]));
            // A substring test, so the path may have any prefix before "/invoices/detail/".
            if (normalized.Contains("/invoices/detail/") && verb == "GET")
            {
                // The id is whatever follows the last slash. For example, "/invoices/detail/42"
                // gives "42"; a trailing slash gives an empty string, which
                // HandleInvoiceFullDetail rejects with 400.
                var idStr = normalized.Substring(normalized.LastIndexOf('/') + 1);
                return WithAuth(headers, "CanViewInvoices", _ => HandleInvoiceFullDetail(idStr));
            }

            // Every "/rest/..." path is handed to a new BridgeRestApiHandlers with the verb, path,
            // segments, body, query and session.
            if (segments.Length >= 1 && string.Equals(segments[0], "rest", StringComparison.OrdinalIgnoreCase))
                return WithAuth(headers, null, s => new BridgeRestApiHandlers().Handle(verb, normalized, segments, body, query, s));

            // Reports the normalized path, so a client sees it without any "/api" prefix.
            return BridgeHttpResult.Text(404, "Endpoint bulunamadı: " + normalized);
        }

        /// <summary>
        /// Authorization happens before the action, so a handler never runs for a request Authorize
        /// rejects. Any non-null result from Authorize (the rejection) is returned unchanged.
        /// </summary>
        private BridgeHttpResult WithAuth(Dictionary<string, string> headers, string permission,
            Func<BridgeSession, BridgeHttpResult> action)
        {
            var auth = _auth.Authorize(headers, permission);
            if (auth != null) return auth;
            // The session is read again from the same headers after authorization succeeds, and
            // each handler gets it as its argument.
            var session = _auth.GetSession(headers);
            try
            {
                return action(session);
            }
            catch (Exception ex)
            {
                Logger.Error("BridgeApiHandlers", ex.Message);
                return BridgeHttpResult.Text(500, ex.Message);
            }
        }

        /// <summary>
        /// Reads mode flags from RestaurantMode on each call, so a mode change shows up in the next
        /// health response.
        /// </summary>
        private BridgeHttpResult HandleHealth()
        {
            return BridgeHttpResult.Ok(new
            {
                name = "WelsaVia Cloud Bridge",
                status = "ok",
                availability = true,
                serviceAvailability = true,
                storeId = _store.StoreId,
                companyName = _store.CompanyName ?? "",
                applicationMode = RestaurantMode.CurrentMode,
                restaurantMode = RestaurantMode.IsRestaurantMode,
                marketMode = RestaurantMode.IsMarketMode,
                serverTimeUtc = DateTime.UtcNow.ToString("o")
            });
        }

        /// <summary>
        /// The body's deviceId wins; the header is only read when the body value is missing or
        /// blank. The lower-case lookup matters when the dictionary compares keys by case. The
        /// result is trimmed and is never null, so callers only need a length check.
        /// </summary>
        private static string ResolveEkDeviceId(JObject body, Dictionary<string, string> headers)
        {
            var deviceId = body?["deviceId"]?.ToString();
            if (string.IsNullOrWhiteSpace(deviceId) && headers != null)
                if (headers.TryGetValue("X-Device-Id", out var h) || headers.TryGetValue("x-device-id", out h))
                    deviceId = h;
            return (deviceId ?? "").Trim();
        }

        private BridgeHttpResult HandleEkKasaSession(JObject body, Dictionary<string, string> headers, BridgeSession session)
        {
            // The only fiscal-device handler that calls EnsureTables, and it does so before the
            // upsert.
            EkKasaFiscalStore.EnsureTables();
            var deviceId = ResolveEkDeviceId(body, headers);
            if (deviceId.Length == 0) return BridgeHttpResult.Text(400, "deviceId gerekli.");
            // A session user id above zero wins; otherwise a numeric "userId" in the body is used,
            // and if neither is present the session is stored with no user.
            int? uid = null;
            if (session != null && session.UserId > 0)
                uid = session.UserId;
            else if (body?["userId"] != null && int.TryParse(body["userId"].ToString(), out var bu))
                uid = bu;
            // deviceName and capabilities are passed as raw strings, or null when absent; a
            // capabilities object is passed as its JSON text.
            EkKasaFiscalStore.UpsertSession(deviceId, body?["deviceName"]?.ToString(), uid,
                body?["capabilities"]?.ToString());
            return BridgeHttpResult.Ok(new { ok = true, deviceId, offlineState = "Online" });
        }

        private BridgeHttpResult HandleEkKasaOffline(JObject body, Dictionary<string, string> headers, BridgeSession session)
        {
            var deviceId = ResolveEkDeviceId(body, headers);
            if (deviceId.Length == 0) return BridgeHttpResult.Text(400, "deviceId gerekli.");
            // Only marks the device offline; it does not create the fiscal tables first, unlike
            // the session route.
            EkKasaFiscalStore.MarkOffline(deviceId);
            return BridgeHttpResult.Ok(new { ok = true, deviceId, offlineState = "Offline" });
        }

        /// <summary>
        /// Returns the whole local database file to an admin session, gzip-compressed and
        /// Base64-encoded inside the JSON response, so the payload grows with the file size.
        /// </summary>
        private BridgeHttpResult HandleEkKasaSdfSnapshot(Dictionary<string, string> headers, BridgeSession session)
        {
            if (!session.IsAdmin)
                return BridgeHttpResult.Text(403, "SDF kopyası için admin yetkisi gerekir.");
            try
            {
                var orig = FileProps.GetStockDatabasePath();
                if (!System.IO.File.Exists(orig))
                    return BridgeHttpResult.Text(404, "Ana kasada StockDatabase.sdf bulunamadı: " + orig);

                // The full file is read into memory at once.
                var raw = System.IO.File.ReadAllBytes(orig);
                if (raw == null || raw.Length == 0)
                    return BridgeHttpResult.Text(500, "SDF boş.");

                byte[] gz;
                // The GZipStream is created with leaveOpen true and disposed before ms.ToArray().
                // Disposing flushes the last compressed block, and leaveOpen keeps the
                // MemoryStream readable afterwards; reading the array inside the inner using could
                // return an incomplete gzip stream.
                using (var ms = new System.IO.MemoryStream())
                {
                    using (var gzip =
                           new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress,
                               true))
                        gzip.Write(raw, 0, raw.Length);
                    gz = ms.ToArray();
                }

                // Logs sizes and the path, not the data, so the trace shows how much was sent.
                MobileBridgeTraceLog.Info("ek_sdf",
                    "http-snapshot user=" + (session != null ? session.UserId.ToString() : "?") +
                    " path=" + orig + " raw=" + raw.Length + " gz=" + gz.Length);

                return BridgeHttpResult.Ok(new
                {
                    ok = true,
                    source = "http-snapshot",
                    fileName = "StockDatabase.sdf",
                    sourcePath = orig,
                    encoding = "gzip+base64",
                    rawBytes = raw.Length,
                    gzipBytes = gz.Length,
                    sdfBase64 = Convert.ToBase64String(gz),
                    applicationMode = RestaurantMode.CurrentMode,
                    restaurantMode = RestaurantMode.IsRestaurantMode,
                    storeId = _store != null ? _store.StoreId : null
                });
            }
            catch (Exception ex)
            {
                Logger.Error("BridgeApiHandlers.EkKasaSdf", ex.Message);
                return BridgeHttpResult.Text(500, "SDF okunamadı: " + ex.Message);
            }
        }

        /// <summary>
        /// Asks the store for the next job this device may take, holding it for the lease period.
        /// </summary>
        private BridgeHttpResult HandleEkKasaClaim(JObject body, Dictionary<string, string> headers, BridgeSession session)
        {
            var deviceId = ResolveEkDeviceId(body, headers);
            if (deviceId.Length == 0) return BridgeHttpResult.Text(400, "deviceId gerekli.");
            // Defaults to 120 seconds. If leaseSeconds is present but not an integer, int.TryParse
            // writes 0 into lease, so the claim is made with a zero lease.
            var lease = 120;
            if (body?["leaseSeconds"] != null)
                int.TryParse(body["leaseSeconds"].ToString(), out lease);
            var job = EkKasaFiscalStore.ClaimNextJob(deviceId, lease);
            // "No job" is a normal 200 with job null, not an error, so a polling device can tell
            // an empty queue from a failure.
            if (job == null)
                return BridgeHttpResult.Ok(new { ok = true, job = (object)null });
            return BridgeHttpResult.Ok(new { ok = true, job });
        }

        private BridgeHttpResult HandleEkKasaComplete(JObject body, Dictionary<string, string> headers, BridgeSession session)
        {
            var deviceId = ResolveEkDeviceId(body, headers);
            if (deviceId.Length == 0) return BridgeHttpResult.Text(400, "deviceId gerekli.");
            // jobId must be present and parse as a long; the body is then known to be non-null for
            // the reads below.
            if (body?["jobId"] == null || !long.TryParse(body["jobId"].ToString(), out var jobId))
                return BridgeHttpResult.Text(400, "jobId gerekli.");
            // An explicit boolean "success" wins; without it, success means "status" equals
            // "Succeeded" ignoring case, and any other status counts as failure.
            var success = body["success"]?.ToObject<bool?>() ?? string.Equals(body["status"]?.ToString(), "Succeeded", StringComparison.OrdinalIgnoreCase);
            // resultJson is preferred over result; either is stored as its text.
            var resultJson = body["resultJson"]?.ToString() ?? body["result"]?.ToString();
            // Returns whatever CompleteJob reports with 200, so the client must read ok rather
            // than the status code.
            var ok = EkKasaFiscalStore.CompleteJob(jobId, deviceId, success, resultJson);
            return BridgeHttpResult.Ok(new { ok, jobId });
        }

        private BridgeHttpResult HandleEkKasaEnqueue(JObject body, Dictionary<string, string> headers, BridgeSession session)
        {
            var deviceId = ResolveEkDeviceId(body, headers);
            if (deviceId.Length == 0) return BridgeHttpResult.Text(400, "deviceId gerekli.");
            // payloadJson wins over payload, and both are taken as text; an object under payload
            // becomes its JSON text.
            var payload = body?["payloadJson"]?.ToString() ?? body?["payload"]?.ToString();
            if (string.IsNullOrWhiteSpace(payload) && body?["payload"] is JObject po)
                payload = po.ToString(Newtonsoft.Json.Formatting.None);
            if (string.IsNullOrWhiteSpace(payload))
                return BridgeHttpResult.Text(400, "payloadJson gerekli.");
            // Provider defaults to 1; a value that is present but not a byte (for example 300 or
            // "x") leaves it at 0 through byte.TryParse.
            byte provider = 1;
            if (body?["provider"] != null) byte.TryParse(body["provider"].ToString(), out provider);
            long? transactionId = null;
            if (body?["transactionId"] != null && long.TryParse(body["transactionId"].ToString(), out var tx))
                transactionId = tx;
            var amount = 0d;
            // Parsed with the invariant culture, so "12.50" means twelve and a half whatever the
            // server's culture; an unparsable value leaves amount at 0.
            if (body?["amount"] != null) double.TryParse(body["amount"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out amount);
            var isCard = body?["isCard"]?.ToObject<bool?>() ?? false;
            // jobType defaults to "Sale", and transactionId and correlationId go in as null when
            // absent.
            var jobId = EkKasaFiscalStore.EnqueueJob(deviceId, provider,
                body?["jobType"]?.ToString() ?? "Sale", transactionId, amount, isCard, payload,
                body?["correlationId"]?.ToString());
            // A null id from EnqueueJob is reported as 409, meaning the target device is not
            // online and no job was written.
            if (jobId == null)
                return BridgeHttpResult.Text(409, "Ek kasa online değil; yazarkasa işi yazılmadı.");
            return BridgeHttpResult.Ok(new { ok = true, jobId = jobId.Value });
        }

        private BridgeHttpResult HandleAppMode()
        {
            return BridgeHttpResult.Ok(BuildAppModeDto());
        }

        /// <summary>
        /// marketMode is the negation of the restaurant flag here, while the health and company
        /// responses read RestaurantMode.IsMarketMode.
        /// </summary>
        private static object BuildAppModeDto()
        {
            var mode = RestaurantMode.CurrentMode;
            var restaurant = RestaurantMode.IsRestaurantMode;
            // The note text is chosen by the current mode and tells the client which products the
            // stock and category lists hide.
            return new
            {
                applicationMode = mode,
                restaurantMode = restaurant,
                marketMode = !restaurant,
                mockProductPrefix = "RST-",
                modeSource = "SETTINGS.APP_MODE",
                productVisibilityNote = restaurant
                    ? "Restoran modu: stok/kategori listeleri market ürünlerini (RST- olmayan / whitelist dışı) gizler; garson akışı /api/rest/*."
                    : "Market modu: RST- mock/restoran ürünleri gizlenir; hızlı satış /api/satis/yap mobilde kapalı kalır."
            };
        }

        /// <summary>
        /// Accepts either camel-case or Pascal-case keys; TryLogin builds the whole response,
        /// success or failure.
        /// </summary>
        private BridgeHttpResult HandleLogin(JObject body)
        {
            var user = BridgeJsonHelper.Str(body, "username", "Username");
            var pass = BridgeJsonHelper.Str(body, "password", "Password");
            return _auth.TryLogin(user, pass);
        }

        /// <summary>
        /// Only the first COMPANY row is used; with no rows the answer is 404.
        /// </summary>
        private BridgeHttpResult HandleCompany()
        {
            var row = new DBOperations().GetAllCompany().FirstOrDefault();
            if (row == null) return BridgeHttpResult.Text(404, "COMPANY kaydı bulunamadı.");
            var lic = row.LICENSEKEY ?? "";
            return BridgeHttpResult.Ok(new
            {
                id = row.ID ?? "",
                companyName = row.COMPANYNAME ?? "",
                contactMobile = row.CONTACTMOBILE ?? "",
                licenceId = row.LICENSEID ?? "",
                licenceKey = lic,
                hasLicenceKey = !string.IsNullOrWhiteSpace(lic),
                storeId = _store.StoreId,
                applicationMode = RestaurantMode.CurrentMode,
                restaurantMode = RestaurantMode.IsRestaurantMode,
                marketMode = RestaurantMode.IsMarketMode
            });
        }

        /// <summary>
        /// The path segment is URL-decoded first, so "%20" becomes a space before trimming and
        /// validation.
        /// </summary>
        private BridgeHttpResult HandleProductByBarcode(string barcodeRaw, Dictionary<string, string> query)
        {
            var barcode = Uri.UnescapeDataString(barcodeRaw ?? "").Trim();
            if (barcode.Length == 0) return BridgeHttpResult.Text(400, "Barkod gerekli.");
            if (!BridgeInputValidation.IsSafeBarcode(barcode)) return BridgeHttpResult.Text(400, "Geçersiz barkod.");
            // The scales flag is read from "scales" or "terazi" and is on only for "1" or "true"
            // (any case).
            var scales = string.Equals(BridgeJsonHelper.Query(query, "scales", "terazi"), "1",
                             StringComparison.OrdinalIgnoreCase)
                         || string.Equals(BridgeJsonHelper.Query(query, "scales", "terazi"), "true",
                             StringComparison.OrdinalIgnoreCase);
            var db = new DBOperations();
            // In scales mode only the scales lookup runs; otherwise the normal lookup runs first
            // and the scales lookup is the fallback, so a scales-only product is still found
            // without the flag.
            var p = scales ? db.GetBarcodeScalesProductLocal(barcode) : db.GetProductLocal(barcode);
            if (p == null && !scales)
                p = db.GetBarcodeScalesProductLocal(barcode);
            if (p == null) return BridgeHttpResult.Text(404, "Ürün bulunamadı.");
            return BridgeHttpResult.Ok(MapProductForTerminal(p));
        }

        private BridgeHttpResult HandleQuickSales()
        {
            // A null result becomes an empty list, so the client gets [] rather than an error.
            var rows = new DBOperations().FastSalesLocal() ?? new List<BARCODEDIMENSION>();
            // MapProductForTerminal opens its own context per product to read the unit name, so
            // this makes one unit query per quick-sales row.
            return BridgeHttpResult.Ok(rows.Select(MapProductForTerminal).Cast<object>().ToList());
        }

        private BridgeHttpResult HandleQuickSalesAssign(JObject body, BridgeSession session)
        {
            var barcode = BridgeJsonHelper.Str(body, "barcode", "Barcode").Trim();
            // The slot number may come from "index", "Index", "quickSales" or "QuickSales" and
            // defaults to 0.
            var index = BridgeJsonHelper.Int(body, 0, "index", "Index", "quickSales", "QuickSales");
            if (barcode.Length == 0) return BridgeHttpResult.Text(400, "Barkod gerekli.");
            // Negative slots are treated as 0, which means remove. For example, index -3 deletes
            // the barcode's slot, and index 4 assigns slot 4.
            if (index < 0) index = 0;
            var db = new DBOperations();
            if (index == 0)
                db.DeleteQuickSalesProductLocal(barcode);
            else
                db.AddQuickSalesProductLocal(barcode, index);
            return BridgeHttpResult.Ok(new { ok = true, barcode, index });
        }

        private BridgeHttpResult HandlePosSettings()
        {
            var db = new DBOperations();
            // Both unit lookups are optional; a missing row becomes null in the response rather
            // than an error.
            var kg = db.GetKGLocal();
            var scales = db.GetBarcodeScalesLocal();
            return BridgeHttpResult.Ok(new
            {
                settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    ["BSCALESTYPE"] = db.GetSettingLocal("BSCALESTYPE") ?? "",
                    ["BSCALESBEGINCOUNT"] = NullToZero(db.GetSettingLocal("BSCALESBEGINCOUNT")),
                    ["BSCALESENDCOUNT"] = NullToZero(db.GetSettingLocal("BSCALESENDCOUNT")),
                    ["PRINTTITLE"] = db.GetSettingLocal("PRINTTITLE") ?? "",
                    ["PRINTSUBTITLE"] = db.GetSettingLocal("PRINTSUBTITLE") ?? "",
                    ["PRINTTYPE"] = db.GetSettingLocal("PRINTTYPE") ?? "",
                    ["PRINTNAME"] = db.GetSettingLocal("PRINTNAME") ?? "",
                    ["PRINTCONTROL"] = db.GetSettingLocal("PRINTCONTROL") ?? "",
                    ["MULTISALESPRICESTATUS"] = db.GetSettingLocal("MULTISALESPRICESTATUS") ?? "0",
                    ["SALESPRICETYPE"] = db.GetSettingLocal("SALESPRICETYPE") ?? "0",
                    ["PACKAGESERVICERECEIPT"] = db.GetSettingLocal("PACKAGESERVICERECEIPT") ?? "",
                    ["ACTIVE_INTEGRATION"] = db.GetSettingLocal("ACTIVE_INTEGRATION") ?? "",
                    ["multi_sales_price"] = db.GetSettingLocal("multi_sales_price") ?? ""
                },
                kgUnit = kg == null ? null : new { id = kg.UNITID, name = kg.NAME ?? "KG" },
                scalesBarcodeUnit = scales == null ? null : new { id = scales.UNITID, name = scales.NAME ?? "" }
            });
        }

        /// <summary>
        /// Payment keys are answered from PosPaymentSettings, not the SETTINGS table; any other key
        /// is read from the table, and a missing one returns an empty value.
        /// </summary>
        private BridgeHttpResult HandleSettingByKey(string keyRaw)
        {
            var key = Uri.UnescapeDataString(keyRaw ?? "").Trim();
            if (key.Length == 0) return BridgeHttpResult.Text(400, "Ayar anahtarı gerekli.");
            if (PosPaymentSettings.IsPaymentKey(key))
            {
                var pv = PosPaymentSettings.Get(key) ?? "";
                return BridgeHttpResult.Ok(new { key, value = pv });
            }

            var db = new DBOperations();
            var v = db.GetSettingLocal(key) ?? "";
            return BridgeHttpResult.Ok(new { key, value = v });
        }

        /// <summary>
        /// The admin check uses session.IsAdmin directly, so a non-admin can still change ordinary
        /// keys but not the permission keys listed in IsPermissionSetting.
        /// </summary>
        private BridgeHttpResult HandleSettingUpdate(string keyRaw, JObject body, BridgeSession session)
        {
            var key = Uri.UnescapeDataString(keyRaw ?? "").Trim();
            if (key.Length == 0) return BridgeHttpResult.Text(400, "Ayar anahtarı gerekli.");
            if (!session.IsAdmin && IsPermissionSetting(key))
                return BridgeHttpResult.Text(403, "Yetki ayarları için admin yetkisi gerekir.");
            var value = BridgeJsonHelper.Str(body, "value", "Value") ?? "";
            // Payment keys are answered with ok but nothing is written; posReadOnly tells the
            // client the value was not stored.
            if (PosPaymentSettings.IsPaymentKey(key))
                return BridgeHttpResult.Ok(new
                {
                    ok = true,
                    key,
                    value,
                    paymentSettings = true,
                    posReadOnly = true
                });

            // Values longer than 150 characters are cut to 150 before saving; the response echoes
            // the cut value.
            if (value.Length > 150) value = value.Substring(0, 150);
            try
            {
                using (var db = new StockDatabaseEntities())
                {
                    // An exact key match is tried in the database first. Only if that fails is the
                    // whole table loaded and searched ignoring case, so "printtitle" updates an
                    // existing "PRINTTITLE" row instead of adding a second one.
                    var row = db.SETTINGS.FirstOrDefault(x => x.KEY == key)
                              ?? db.SETTINGS.ToList().FirstOrDefault(x =>
                                  string.Equals(x.KEY, key, StringComparison.OrdinalIgnoreCase));
                    // An unknown key is inserted as a new row, so PUT also creates settings.
                    if (row == null)
                        db.SETTINGS.Add(new SETTINGS { KEY = key, VALUE = value });
                    else
                        row.VALUE = value;
                    db.SaveChanges();
                }

                return BridgeHttpResult.Ok(new { ok = true, key, value });
            }
            catch (Exception ex)
            {
                var msg = ex.Message ?? "Ayar kaydedilemedi.";
                // Walks the whole InnerException chain and keeps the deepest non-blank message,
                // which for database errors is usually the most specific one.
                for (var inner = ex.InnerException; inner != null; inner = inner.InnerException)
                    if (!string.IsNullOrWhiteSpace(inner.Message)) msg = inner.Message;
                return BridgeHttpResult.Text(500, msg);
            }
        }

        /// <summary>
        /// Uses the same admin guard as update. Payment keys get no special handling here and go
        /// straight to DeleteSettingLocal.
        /// </summary>
        private BridgeHttpResult HandleSettingDelete(string keyRaw, BridgeSession session)
        {
            var key = Uri.UnescapeDataString(keyRaw ?? "").Trim();
            if (key.Length == 0) return BridgeHttpResult.Text(400, "Ayar anahtarı gerekli.");
            if (!session.IsAdmin && IsPermissionSetting(key))
                return BridgeHttpResult.Text(403, "Yetki ayarları için admin yetkisi gerekir.");
            var db = new DBOperations();
            db.DeleteSettingLocal(key);
            return BridgeHttpResult.Ok(new { ok = true, key, cleared = true });
        }

        // The settings BridgeAuthService builds a cashier's rights from.
        private static bool IsPermissionSetting(string key)
        {
            return key.StartsWith(DBOperations.UserDashboardSettingPrefix, StringComparison.OrdinalIgnoreCase) ||
                   new[] { "CASHIERSTOCK", "CASHIERREPORT", "CASHIERONCREDIT" }.Contains(key, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Blank and null both become "0"; any other text, even a non-number, passes through
        /// unchanged.
        /// </summary>
        private static string NullToZero(string s)
        {
            return string.IsNullOrWhiteSpace(s) ? "0" : s;
        }

        private static object MapProductForTerminal(BARCODEDIMENSION p)
        {
            // p comes from a closed context: its unit's name is read in an open one ("" when the unit row is missing).
            string unit;
            using (var db = new StockDatabaseEntities())
                unit = db.UNITDIMENSION.Where(u => u.UNITID == p.UNITID).Select(u => u.NAME).FirstOrDefault() ?? "";
            // Several fields appear under two names (name and productName, quantity and qty, the
            // two price pairs, unitName and salesType), each pair built from the same value, so a
            // change to one should be mirrored in its twin.
            return new
            {
                barcode = p.BARCODE ?? "",
                productCode = p.PRODUCTCODE ?? "",
                name = p.NAME ?? "",
                productName = p.NAME ?? "",
                catId = p.CATID,
                subCatId = p.SUBCATID,
                brandId = p.BRANDID,
                unitId = p.UNITID,
                unitName = unit,
                salesType = unit,
                quantity = p.QUANTITY,
                qty = p.QUANTITY,
                salesPrice = p.SALESPRICE,
                sellPrice = p.SALESPRICE,
                buyingPrice = p.BUYINGPRICE,
                buyPrice = p.BUYINGPRICE,
                kdv = p.KDV,
                criticalStock = p.CRITICALSTOCK,
                quickSales = p.QUICKSALES,
                salesPrice2 = p.SALESPRICE2,
                salesPrice3 = p.SALESPRICE3,
                salesPrice4 = p.SALESPRICE4,
                salesPrice5 = p.SALESPRICE5
            };
        }

        /// <summary>
        /// Only reserves an id; no sales rows are written until "/satis/yap" is called.
        /// </summary>
        private BridgeHttpResult HandleSaleNewTransaction(BridgeSession session)
        {
            var db = new DBOperations();
            var id = db.NewTransactionIdLocal();
            return BridgeHttpResult.Ok(new
                { ok = true, transactionId = id, userId = session != null ? session.UserId : 0 });
        }

        /// <summary>
        /// Builds every sale line and payment in memory first and writes them in one
        /// AddSalesfactListLocal call, so a bad line returns 400 before anything is stored.
        /// </summary>
        private BridgeHttpResult HandleSaleCommit(JObject body, BridgeSession session)
        {
            if (body == null) return BridgeHttpResult.Text(400, "Gövde gerekli.");
            long transactionId = 0;
            var tidTok = body["transactionId"] ?? body["TransactionId"];
            if (tidTok != null)
                long.TryParse(tidTok.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out transactionId);
            // A missing, non-numeric or non-positive transactionId gets a fresh id from the
            // database; the reply returns the id that was used.
            if (transactionId <= 0)
                transactionId = new DBOperations().NewTransactionIdLocal();

            // Lines may be sent as "lines" or "kalemler"; an empty array is rejected just like a
            // missing one.
            var linesArr = body["lines"] as JArray ?? body["kalemler"] as JArray;
            if (linesArr == null || linesArr.Count == 0)
                return BridgeHttpResult.Text(400, "Satış kalemi yok.");

            var sf = new List<SALESFACT>();
            foreach (var tok in linesArr)
            {
                var line = tok as JObject;
                var barcode = BridgeJsonHelper.Str(line, "barcode", "Barcode", "barkod").Trim();
                if (barcode.Length == 0) return BridgeHttpResult.Text(400, "Kalemde barkod eksik.");
                var qty = BridgeJsonHelper.Dbl(line, "quantity", "Quantity", "miktar");
                var selP = BridgeJsonHelper.Dbl(line, "salesPrice", "SalesPrice", "satisFiyati");
                var buyP = BridgeJsonHelper.Dbl(line, "buyingPrice", "BuyingPrice", "alisFiyati");
                var kdv = BridgeJsonHelper.Dbl(line, "kdv", "KDV");
                // Each line defaults to the current local time. If a timestamp string is given but
                // fails to parse, TryParse sets ts to DateTime's default value, and the check
                // below replaces that with the current time again.
                var ts = DateTime.Now;
                var tsStr = BridgeJsonHelper.Str(line, "timestamp", "Timestamp");
                if (!string.IsNullOrWhiteSpace(tsStr))
                    DateTime.TryParse(tsStr, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out ts);
                sf.Add(new SALESFACT
                {
                    TRANSACTIONID = transactionId,
                    BARCODE = barcode,
                    TIMESTAMP = ts == default ? DateTime.Now : ts,
                    QUANTITY = qty,
                    SALESPRICE = selP,
                    BUYINGPRICE = buyP,
                    KDV = kdv
                });
            }

            // Payments are optional; when absent, ph stays null and is passed to the database call
            // as null.
            List<PAYMENTHISTORY> ph = null;
            var payArr = body["payments"] as JArray ?? body["odemeler"] as JArray;
            if (payArr != null && payArr.Count > 0)
            {
                ph = new List<PAYMENTHISTORY>();
                foreach (var tok in payArr)
                {
                    var o = tok as JObject;
                    var type = BridgeJsonHelper.Int(o, "type", "Type", "tip");
                    var val = BridgeJsonHelper.Dbl(o, "value", "Value", "tutar");
                    // A payment may name its own transaction id; a missing, unparsable (TryParse
                    // gives 0) or non-positive one falls back to the sale's id.
                    long txPay = transactionId;
                    var ptid = o?["transactionId"] ?? o?["TransactionId"];
                    if (ptid != null)
                        long.TryParse(ptid.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out txPay);
                    if (txPay <= 0) txPay = transactionId;
                    ph.Add(new PAYMENTHISTORY
                    {
                        TRANSACTIONID = txPay,
                        TYPE = (byte)Math.Max(0, Math.Min(255, type)),
                        VALUE = val
                    });
                }
            }

            // DBOperations.activeUser is a process-wide static. It is set to the session user only
            // for the write and restored in finally even if the write throws; a session with user
            // id 0 or less keeps the current value.
            var prev = DBOperations.activeUser;
            try
            {
                if (session != null && session.UserId > 0)
                    DBOperations.activeUser = session.UserId;
                new DBOperations().AddSalesfactListLocal(sf, ph, true);
            }
            finally
            {
                DBOperations.activeUser = prev;
            }

            MobileBridgeTraceLog.Info("satis_yap",
                "desktop-sale tid=" + transactionId + " lines=" + sf.Count + " user=" +
                (session != null ? session.UserId.ToString() : "?"));

            return BridgeHttpResult.Ok(new
                { ok = true, transactionId, linesSaved = sf.Count });
        }

        /// <summary>
        /// A null result from SanitizeSearchOrEmpty means the search was rejected, while an empty
        /// string means no filter.
        /// </summary>
        private BridgeHttpResult HandleStockList(Dictionary<string, string> query)
        {
            var search = BridgeInputValidation.SanitizeSearchOrEmpty(
                BridgeJsonHelper.Query(query, "search", "arama"));
            if (search == null)
                return BridgeHttpResult.Text(400, "Geçersiz arama.");
            var full = string.Equals(BridgeJsonHelper.Query(query, "full"), "1", StringComparison.OrdinalIgnoreCase)
                       || string.Equals(BridgeJsonHelper.Query(query, "full"), "true",
                           StringComparison.OrdinalIgnoreCase);
            var thumbs = string.Equals(BridgeJsonHelper.Query(query, "thumbs"), "1",
                             StringComparison.OrdinalIgnoreCase)
                         || string.Equals(BridgeJsonHelper.Query(query, "thumbs"), "true",
                             StringComparison.OrdinalIgnoreCase);
            // limit defaults to -1 (not given) and offset to 0; a negative offset is treated as 0.
            var limit = QueryInt(query, "limit", -1);
            var offset = QueryInt(query, "offset", 0);
            if (offset < 0) offset = 0;

            // full with no positive limit returns every product in one response, filtered by app
            // mode and without thumbnails. full with a limit takes the paged path instead.
            if (full && limit <= 0)
            {
                var db = new DBOperations();
                var text = string.IsNullOrWhiteSpace(search) ? null : search.Trim().ToUpperInvariant();
                var all = RestaurantMenuFilter.FilterByMode(
                    db.GetAllProducts(null, text, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, false, false));
                return BridgeHttpResult.Ok(BridgeStockMapper.Map(all.ToList(), includeThumbnail: false));
            }

            // A paged request with no positive limit gets 40 rows; the cap is 500. For example,
            // limit=1000 returns at most 500 rows starting at offset.
            if (limit <= 0) limit = 40;
            if (limit > 500) limit = 500;
            var pageRows = QueryStockPage(search, limit, offset);
            return BridgeHttpResult.Ok(BridgeStockMapper.Map(pageRows, includeThumbnail: thumbs));
        }

        /// <summary>
        /// Builds one Entity Framework query: a deletion and special-barcode filter, then a mode
        /// filter, then an optional search, then a stable order by name and barcode so skip and
        /// take give consistent pages.
        /// </summary>
        private static List<BARCODEDIMENSION> QueryStockPage(string search, int limit, int offset)
        {
            var s = (search ?? "").Trim();
            var sUpper = s.ToUpperInvariant();
            // An all-digit search also tries a variant that toggles one leading zero, so scanned
            // codes match with or without it.
            var isDigits = s.Length > 0 && s.All(char.IsDigit);
            var sAlt = s;
            if (isDigits)
            {
                // "0123" tries "123", and "123" tries "0123". TrimStart removes every leading
                // zero, so "00123" tries "123". An all-zero search such as "000" would trim to
                // empty and falls back to itself below.
                sAlt = s.StartsWith("0") ? s.TrimStart('0') : "0" + s;
                if (sAlt.Length == 0) sAlt = s;
            }

            using (var db = new StockDatabaseEntities())
            {
                var q = db.BARCODEDIMENSION
                    .Include("UNITDIMENSION")
                    .Include("CATDIMENSION")
                    .Include("SUBCATDIMENSION")
                    .Include("BRANDDIMENSION")
                    .Where(x => x.DELETED == false && x.BARCODE != "%İ" && x.BARCODE != "%M" && x.BARCODE != "-İ");

                // In restaurant mode only products whose barcode starts with "RST-" are shown,
                // plus any product in an enabled menu category when that list is non-empty. In
                // market mode every "RST-" product is hidden.
                var restaurantMode = RestaurantMode.IsRestaurantMode;
                var rstPrefix = "RST-";
                if (restaurantMode)
                {
                    var enabled = RestaurantMenuFilter.GetEnabledCategoryIds() ?? new List<int>();
                    if (enabled.Count == 0)
                        q = q.Where(x => x.BARCODE.StartsWith(rstPrefix));
                    else
                        q = q.Where(x => x.BARCODE.StartsWith(rstPrefix) || enabled.Contains(x.CATID));
                }
                else
                {
                    q = q.Where(x => !x.BARCODE.StartsWith(rstPrefix));
                }

                // Names are compared against the upper-cased search, while barcodes use the search
                // as typed; digit searches also accept exact matches on either zero variant.
                if (s.Length > 0)
                    if (isDigits)
                        q = q.Where(x => x.BARCODE == s || x.BARCODE == sAlt ||
                                         x.BARCODE.Contains(s) || x.NAME.Contains(sUpper));
                    else
                        q = q.Where(x => x.NAME.Contains(sUpper) || x.BARCODE.Contains(s));

                return q.OrderBy(x => x.NAME).ThenBy(x => x.BARCODE)
                    .Skip(offset).Take(limit).ToList();
            }
        }

        /// <summary>
        /// A blank value or one that fails invariant integer parsing gives the default, so "abc" or
        /// "1.5" act as if the key were absent.
        /// </summary>
        private static int QueryInt(Dictionary<string, string> query, string key, int def)
        {
            var raw = BridgeJsonHelper.Query(query, key);
            if (string.IsNullOrWhiteSpace(raw)) return def;
            if (!int.TryParse(raw.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v)) return def;
            return v;
        }

        /// <summary>
        /// Unlike the stock list, these lists are returned whole when no positive limit is given;
        /// only a positive limit turns on paging, capped at 500, with a negative offset treated as
        /// 0.
        /// </summary>
        private static List<T> ApplyPage<T>(List<T> rows, Dictionary<string, string> query)
        {
            if (rows == null) return new List<T>();
            var limit = QueryInt(query, "limit", -1);
            if (limit <= 0) return rows;
            if (limit > 500) limit = 500;
            var offset = QueryInt(query, "offset", 0);
            if (offset < 0) offset = 0;
            return rows.Skip(offset).Take(limit).ToList();
        }

        /// <summary>
        /// A barcode that exists but is marked deleted is not treated as a conflict, so
        /// AddBarcodeDimension is called for it again.
        /// </summary>
        private BridgeHttpResult HandleStockCreate(JObject body, BridgeSession session)
        {
            var db = new DBOperations();
            var barcode = BridgeJsonHelper.Str(body, "barcode", "Barcode").Trim();
            if (barcode.Length == 0) return BridgeHttpResult.Text(400, "Barkod gerekli.");
            var existing = db.GetProduct(barcode);
            if (existing != null && !existing.DELETED)
                return BridgeHttpResult.Text(409, "Bu barkod zaten kayıtlı.");
            // Defaults for missing fields: unit 1, KDV 20, critical level 5. Any non-zero "yerli"
            // counts as true.
            db.AddBarcodeDimension(barcode,
                BridgeJsonHelper.Str(body, "name", "Name"),
                BridgeJsonHelper.Int(body, "catId", "CatId"),
                BridgeJsonHelper.Int(body, "subCatId", "SubCatId"),
                BridgeJsonHelper.Int(body, "brandId", "BrandId"),
                BridgeJsonHelper.Int(body, 1, "unitId", "UnitId"),
                BridgeJsonHelper.Dbl(body, "quantity", "Quantity"),
                BridgeJsonHelper.Dbl(body, "salePrice", "SalePrice"),
                BridgeJsonHelper.Dbl(body, "buyingPrice", "BuyingPrice"),
                BridgeJsonHelper.Dbl(body, 20.0, "kdv", "Kdv"),
                BridgeJsonHelper.Int(body, "yerli", "Yerli") != 0,
                BridgeJsonHelper.Int(body, 5, "criticalLevel", "CriticalLevel"), BridgeJsonHelper.Dbl(body, "salesPrice2"),
                BridgeJsonHelper.Dbl(body, "salesPrice3"), BridgeJsonHelper.Dbl(body, "salesPrice4"), BridgeJsonHelper.Dbl(body, "salesPrice5"));
            return BridgeHttpResult.Ok(new { ok = true });
        }

        /// <summary>
        /// Fields missing from the body keep the stored product's values, so a partial body changes
        /// only what it names. The barcode is passed as both old and new value, so this route never
        /// renames it.
        /// </summary>
        private BridgeHttpResult HandleStockUpdate(string barcode, JObject body, BridgeSession session)
        {
            var db = new DBOperations();
            var bc = barcode?.Trim();
            var cur = db.GetProduct(bc);
            // Deleted products are reported as not found, so they cannot be edited through this
            // route.
            if (cur == null || cur.DELETED) return BridgeHttpResult.Text(404, "Ürün bulunamadı.");
            var name = BridgeJsonHelper.Str(body, "name", "Name");
            var ok = db.UpdateBarcodeDimension(bc, bc,
                name.Length > 0 ? name : cur.NAME,
                BridgeJsonHelper.Int(body, cur.CATID, "catId", "CatId"),
                BridgeJsonHelper.Int(body, cur.SUBCATID, "subCatId", "SubCatId"),
                BridgeJsonHelper.Int(body, cur.BRANDID, "brandId", "BrandId"),
                BridgeJsonHelper.Int(body, cur.UNITID, "unitId", "UnitId"),
                BridgeJsonHelper.Dbl(body, cur.QUANTITY, "quantity", "Quantity"),
                BridgeJsonHelper.Dbl(body, cur.SALESPRICE, "salePrice", "SalePrice"),
                BridgeJsonHelper.Dbl(body, cur.BUYINGPRICE, "buyingPrice", "BuyingPrice"),
                BridgeJsonHelper.Dbl(body, cur.KDV, "kdv", "Kdv"),
                BridgeJsonHelper.Int(body, cur.YERLI ? 1 : 0, "yerli", "Yerli") != 0,
                BridgeJsonHelper.Int(body, cur.CRITICALSTOCK, "criticalLevel", "CriticalLevel"),
                BridgeJsonHelper.Dbl(body, cur.SALESPRICE2 ?? 0, "salesPrice2"), BridgeJsonHelper.Dbl(body, cur.SALESPRICE3 ?? 0, "salesPrice3"),
                BridgeJsonHelper.Dbl(body, cur.SALESPRICE4 ?? 0, "salesPrice4"), BridgeJsonHelper.Dbl(body, cur.SALESPRICE5 ?? 0, "salesPrice5"));
            // A false result from UpdateBarcodeDimension becomes a 500 with a generic message.
            if (!ok) return BridgeHttpResult.Text(500, "Güncelleme başarısız.");
            return BridgeHttpResult.Ok(new { ok = true });
        }

        /// <summary>
        /// Only the session's IsAdmin flag allows this, on top of the route's CanViewStock
        /// permission.
        /// </summary>
        private BridgeHttpResult HandleStockBulkDelete(JToken body, BridgeSession session)
        {
            if (!session.IsAdmin)
                return BridgeHttpResult.Text(403, "Stok silme için admin yetkisi gerekir.");
            var items = BridgeJsonHelper.StringList(body);
            // The emptiness check counts entries before blank ones are dropped, so a list of only
            // blank strings passes it and deletes nothing.
            if (items.Count == 0) return BridgeHttpResult.Text(400, "Silinecek barkod listesi boş.");
            var db = new DBOperations();
            // Each barcode is removed on its own; an exception for one is swallowed and the rest
            // continue, so the reply is ok even if some deletions failed.
            foreach (var code in items.Where(b => !string.IsNullOrWhiteSpace(b)))
                try
                {
                    db.RemoveBarcodeDimension(code.Trim());
                }
                catch
                {
                    // ignore
                }

            return BridgeHttpResult.Ok(new { ok = true });
        }

        private BridgeHttpResult HandleStockSetQuantity(JToken body, BridgeSession session)
        {
            return ApplyQuantityUpdates(body, true, false);
        }

        private BridgeHttpResult HandleStockDecreaseQuantity(JToken body, BridgeSession session)
        {
            return ApplyQuantityUpdates(body, false, true);
        }

        /// <summary>
        /// Accepts a bare array, or an object whose first array-valued property holds the items.
        /// Each item gives a barcode and newQuantity, which is turned into a delta for
        /// UpdateQuantity. Items that are not objects, have no barcode or name an unknown product
        /// are skipped silently, and the reply is ok either way.
        /// </summary>
        private BridgeHttpResult ApplyQuantityUpdates(JToken body, bool absolute, bool negate = false)
        {
            var db = new DBOperations();
            var arr = body as JArray;
            var obj = body as JObject;
            if (arr == null && obj != null)
                foreach (var p in obj.Properties())
                    if (p.Value is JArray a)
                    {
                        arr = a;
                        break;
                    }

            if (arr == null) return BridgeHttpResult.Text(400, "Geçersiz miktar listesi.");
            foreach (var item in arr)
            {
                var o = item as JObject;
                if (o == null) continue;
                var barcode = BridgeJsonHelper.Str(o, "barcode", "Barcode").Trim();
                if (barcode.Length == 0) continue;
                var cur = db.GetProduct(barcode);
                if (cur == null) continue;
                var newQty = BridgeJsonHelper.Dbl(o, "newQuantity", "NewQuantity");
                // In absolute mode the delta is target minus current: with 10 in stock and
                // newQuantity 4 the delta is -6. Otherwise the value itself is the delta.
                var delta = absolute ? newQty - cur.QUANTITY : newQty;
                // Decrease mode forces the delta negative, so both 3 and -3 subtract 3.
                if (negate) delta = -Math.Abs(delta);
                db.UpdateQuantity(barcode, delta);
            }

            return BridgeHttpResult.Ok(new { ok = true });
        }

        /// <summary>
        /// The search is upper-cased before GetAccountsReport runs, and paging is applied in memory
        /// afterwards through ApplyPage.
        /// </summary>
        private BridgeHttpResult HandleCariList(Dictionary<string, string> query)
        {
            var search = BridgeJsonHelper.Query(query, "search", "arama");
            var db = new DBOperations();
            var text = string.IsNullOrWhiteSpace(search) ? "" : search.Trim().ToUpperInvariant();
            var rows = db.GetAccountsReport(-1, text, -1, "", -1);
            return BridgeHttpResult.Ok(ApplyPage(rows, query).Select(r => new
            {
                id = r.ID.ToString(CultureInfo.InvariantCulture),
                type = r.TYPE,
                name = r.NAME,
                phone = r.PHONE,
                limit = (double)r.LIMIT,
                status = r.STATUS,
                balance = (double)r.ACCOUNTHISTORYPRICE
            }).Cast<object>().ToList());
        }

        private BridgeHttpResult HandleCariCreate(JObject body, BridgeSession session)
        {
            var db = new DBOperations();
            // Defaults when missing: type 1, limit 1000, status 1. The address is read from
            // "adress" or "address" in either case.
            var ok = db.AddAccount(
                BridgeJsonHelper.Int(body, 1, "type", "Type"),
                BridgeJsonHelper.Str(body, "name", "Name"),
                BridgeJsonHelper.Str(body, "contact", "Contact"),
                BridgeJsonHelper.Str(body, "phone", "Phone"),
                BridgeJsonHelper.Str(body, "phone2", "Phone2"),
                BridgeJsonHelper.Str(body, "adress", "Adress", "address", "Address"),
                BridgeJsonHelper.Str(body, "city", "City"),
                BridgeJsonHelper.Str(body, "district", "District"),
                BridgeJsonHelper.Str(body, "vdaire", "Vdaire"),
                BridgeJsonHelper.Str(body, "vkn", "Vkn"),
                BridgeJsonHelper.Str(body, "mail", "Mail"),
                BridgeJsonHelper.Dbl(body, 1000d, "limit", "Limit"),
                BridgeJsonHelper.Int(body, 1, "status", "Status"),
                out var msg);
            // The message from AddAccount is returned as a 400; a null message becomes a generic
            // one.
            if (!ok) return BridgeHttpResult.Text(400, msg ?? "Cari eklenemedi.");
            return BridgeHttpResult.Ok(new { ok = true });
        }

        /// <summary>
        /// Unlike the stock update, fields missing from the body are not kept from the stored
        /// account. They are sent as empty values or as the defaults (type 1, limit 1000, status
        /// 1), so a client must send the full record.
        /// </summary>
        private BridgeHttpResult HandleCariUpdate(string code, JObject body, BridgeSession session)
        {
            if (!int.TryParse(code, out var accountId)) return BridgeHttpResult.Text(400, "Geçersiz cari kodu.");
            var db = new DBOperations();
            var ok = db.UpdateAccount(accountId,
                BridgeJsonHelper.Int(body, 1, "type", "Type"),
                BridgeJsonHelper.Str(body, "name", "Name"),
                BridgeJsonHelper.Str(body, "contact", "Contact"),
                BridgeJsonHelper.Str(body, "phone", "Phone"),
                BridgeJsonHelper.Str(body, "phone2", "Phone2"),
                BridgeJsonHelper.Str(body, "adress", "Adress", "address", "Address"),
                BridgeJsonHelper.Str(body, "city", "City"),
                BridgeJsonHelper.Str(body, "district", "District"),
                BridgeJsonHelper.Str(body, "vdaire", "Vdaire"),
                BridgeJsonHelper.Str(body, "vkn", "Vkn"),
                BridgeJsonHelper.Str(body, "mail", "Mail"),
                BridgeJsonHelper.Dbl(body, 1000d, "limit", "Limit"),
                BridgeJsonHelper.Int(body, 1, "status", "Status"),
                out var msg);
            if (!ok) return BridgeHttpResult.Text(400, msg ?? "Cari güncellenemedi.");
            return BridgeHttpResult.Ok(new { ok = true });
        }

        /// <summary>
        /// Needs an admin session. Non-integer codes are skipped and per-account errors are
        /// swallowed, and an empty list still returns ok.
        /// </summary>
        private BridgeHttpResult HandleCariBulkDelete(JToken body, BridgeSession session)
        {
            if (!session.IsAdmin)
                return BridgeHttpResult.Text(403, "Cari silme için admin yetkisi gerekir.");
            var items = BridgeJsonHelper.StringList(body);
            var db = new DBOperations();
            foreach (var code in items)
                if (int.TryParse(code, out var id))
                    try
                    {
                        db.DeleteAccount(id);
                    }
                    catch
                    {
                        // ignore
                    }

            return BridgeHttpResult.Ok(new { ok = true });
        }

        /// <summary>
        /// The account id comes from the path and must be an integer; the history is loaded whole
        /// and then paged by ApplyPage.
        /// </summary>
        private BridgeHttpResult HandleCariMovementList(string accountIdStr, Dictionary<string, string> query)
        {
            if (!int.TryParse(accountIdStr, out var accountId))
                return BridgeHttpResult.Text(400, "Geçersiz cari id.");
            var db = new DBOperations();
            var rows = db.GetAccountHistory(accountId, -1);
            return BridgeHttpResult.Ok(ApplyPage(rows, query).Select(h => new
            {
                id = h.ID,
                accountId = h.ACCOUNTID.ToString(CultureInfo.InvariantCulture),
                timestamp = h.TIMESTAMP.ToString("o"),
                type = h.TYPE,
                price = (double)h.PRICE,
                note = h.NOTE ?? "",
                transactionId = h.TRANSACTIONID?.ToString(),
                invoiceId = h.INVOICEID?.ToString(),
                deleted = h.DELETED ? 1 : 0,
                userId = h.USERID,
                paymentstatus = h.PAYMENTSTATUS
            }).Cast<object>().ToList());
        }

        private BridgeHttpResult HandleCariMovementCreate(JObject body, BridgeSession session)
        {
            if (!int.TryParse(BridgeJsonHelper.Str(body, "accountid", "accountId", "AccountId"),
                    out var accountId))
                return BridgeHttpResult.Text(400, "accountId gerekli.");
            var db = new DBOperations();
            // transactionId stays -1 when absent. A value that is present but not an integer
            // becomes 0, because TryParse writes 0 on failure.
            long transactionId = -1;
            var txStr = BridgeJsonHelper.Str(body, "transactionId", "TransactionId", "transactionid");
            if (!string.IsNullOrWhiteSpace(txStr))
                long.TryParse(txStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out transactionId);
            var invoiceId = BridgeJsonHelper.Int(body, -1, "invoiceId", "InvoiceId", "invoiceid");
            var prev = DBOperations.activeUser;
            // Any non-null session supplies its user id, even 0, unlike the sale commit, which
            // only switches for ids above zero. The previous value is restored in finally.
            DBOperations.activeUser = session?.UserId ?? DBOperations.activeUser;
            try
            {
                db.AddAccountHistory(accountId,
                    BridgeJsonHelper.Date(body, "timestamp", "Timestamp"),
                    BridgeJsonHelper.Int(body, 1, "type", "Type"),
                    BridgeJsonHelper.Int(body, 0, "paymentstatus", "paymentStatus", "PaymentStatus"),
                    BridgeJsonHelper.Dbl(body, "price", "Price"),
                    BridgeJsonHelper.Str(body, "note", "Note"),
                    transactionId,
                    invoiceId);
            }
            finally
            {
                DBOperations.activeUser = prev;
            }
            return BridgeHttpResult.Ok(new { ok = true });
        }

        /// <summary>
        /// Guarded only by the route's CanViewAccounts permission; no admin check runs here. Per-id
        /// errors are swallowed and the reply is ok.
        /// </summary>
        private BridgeHttpResult HandleCariMovementBulkDelete(JToken body, BridgeSession session)
        {
            var items = BridgeJsonHelper.IntList(body);
            var db = new DBOperations();
            foreach (var id in items)
                try
                {
                    db.RemoveAccountHistory(id);
                }
                catch
                {
                    // ignore
                }

            return BridgeHttpResult.Ok(new { ok = true });
        }

        /// <summary>
        /// One permission, CanManageCategories, covers writes to all four catalog kinds, while
        /// listing needs only a session. POST with "delete" as the next-to-last segment deletes the
        /// id in the last segment. Any other POST creates, and PUT with at least two segments
        /// updates the last segment's id.
        /// </summary>
        private BridgeHttpResult HandleDimensionRoutes(string verb, string normalized, string[] segments,
            JObject body, Dictionary<string, string> headers, string kind)
        {
            var perm = "CanManageCategories";
            // A GET anywhere under the kind's path returns the whole list; ids in the path are
            // ignored.
            if (verb == "GET")
                return WithAuth(headers, null, _ => HandleDimensionList(kind));

            if (verb == "POST" && segments.Length >= 3 &&
                string.Equals(segments[segments.Length - 2], "delete", StringComparison.OrdinalIgnoreCase))
            {
                var idStr = segments[segments.Length - 1];
                return WithAuth(headers, perm, s => HandleDimensionDelete(kind, idStr, s));
            }

            if (verb == "POST")
                return WithAuth(headers, perm, s => HandleDimensionCreate(kind, body, s));

            if (verb == "PUT" && segments.Length >= 2)
            {
                var idStr = segments[segments.Length - 1];
                return WithAuth(headers, perm, s => HandleDimensionUpdate(kind, idStr, body, s));
            }

            // DELETE and other verbs are refused without checking the session.
            return BridgeHttpResult.Text(405, "Method not allowed.");
        }

        private BridgeHttpResult HandleDimensionList(string kind)
        {
            var db = new DBOperations();
            switch (kind)
            {
                case "kategoriler":
                    // Only categories are filtered by the app mode; rows with id 0 or below are
                    // left out of every kind.
                    return BridgeHttpResult.Ok(
                        RestaurantMenuFilter.FilterCategoriesByMode(
                                db.GetAllCategories(null, true).Where(c => c.CATID > 0).ToList())
                            .Select(c => new { id = c.CATID, name = c.NAME, deleted = c.DELETED }).Cast<object>().ToList());
                case "altkategoriler":
                    return BridgeHttpResult.Ok(db.GetAllSubCat(null).Where(c => c.SUBCATID > 0)
                        .Select(c => new { id = c.SUBCATID, catId = c.CATID, name = c.NAME, deleted = c.DELETED })
                        .Cast<object>().ToList());
                case "markalar":
                    return BridgeHttpResult.Ok(
                        db.GetAllBrands(null, true).Where(c => c.BRANDID > 0)
                            .Select(c => new { id = c.BRANDID, name = c.NAME, deleted = c.DELETED }).Cast<object>()
                            .ToList());
                case "birimler":
                    return BridgeHttpResult.Ok(db.GetAllUnits().Where(c => c.UNITID > 0)
                        .Select(c => new { id = c.UNITID, name = c.NAME, deleted = c.DELETED }).Cast<object>()
                        .ToList());
            }

            // Reached only for a kind other than the four that Dispatch passes in.
            return BridgeHttpResult.Text(404, "Bilinmeyen katalog.");
        }

        /// <summary>
        /// The name is passed through without a blank check; subcategories also take "catId", which
        /// defaults to whatever BridgeJsonHelper.Int returns for a missing key.
        /// </summary>
        private BridgeHttpResult HandleDimensionCreate(string kind, JObject body, BridgeSession session)
        {
            var db = new DBOperations();
            var name = BridgeJsonHelper.Str(body, "name", "Name");
            switch (kind)
            {
                case "kategoriler":
                    db.AddCategory(name);
                    break;
                case "altkategoriler":
                    db.AddSubCat(name, BridgeJsonHelper.Int(body, "catId", "CatId"));
                    break;
                case "markalar":
                    db.AddBrand(name);
                    break;
                case "birimler":
                    db.AddUnit(name);
                    break;
            }

            return BridgeHttpResult.Ok(new { ok = true });
        }

        /// <summary>
        /// Renames are keyed by the current name: the row is found by id, then its stored name is
        /// passed as the old name to the Edit call along with the new one. An unknown id gives 404.
        /// </summary>
        private BridgeHttpResult HandleDimensionUpdate(string kind, string idStr, JObject body, BridgeSession session)
        {
            if (!int.TryParse(idStr, out var id)) return BridgeHttpResult.Text(400, "Geçersiz id.");
            var db = new DBOperations();
            var name = BridgeJsonHelper.Str(body, "name", "Name");
            switch (kind)
            {
                case "kategoriler":
                {
                    var cur = db.GetAllCategories(null, true).FirstOrDefault(c => c.CATID == id);
                    if (cur == null) return BridgeHttpResult.Text(404, "Kayıt yok.");
                    db.EditCatName(name, cur.NAME);
                    break;
                }
                case "altkategoriler":
                {
                    var cur = db.GetAllSubCat(null).FirstOrDefault(c => c.SUBCATID == id);
                    if (cur == null) return BridgeHttpResult.Text(404, "Kayıt yok.");
                    db.EditSubCatName(name, cur.NAME);
                    break;
                }
                case "markalar":
                {
                    var cur = db.GetAllBrands(null, true).FirstOrDefault(c => c.BRANDID == id);
                    if (cur == null) return BridgeHttpResult.Text(404, "Kayıt yok.");
                    db.EditBrandName(name, cur.NAME);
                    break;
                }
                case "birimler":
                {
                    var cur = db.GetAllUnits().FirstOrDefault(c => c.UNITID == id);
                    if (cur == null) return BridgeHttpResult.Text(404, "Kayıt yok.");
                    db.EditUnitName(name, cur.NAME);
                    break;
                }
            }

            return BridgeHttpResult.Ok(new { ok = true });
        }

        /// <summary>
        /// Needs an admin session in addition to CanManageCategories. An id with no matching row
        /// returns ok without deleting anything.
        /// </summary>
        private BridgeHttpResult HandleDimensionDelete(string kind, string idStr, BridgeSession session)
        {
            if (!session.IsAdmin)
                return BridgeHttpResult.Text(403, "Silme için admin yetkisi gerekir.");
            if (!int.TryParse(idStr, out var id)) return BridgeHttpResult.Text(400, "Geçersiz id.");
            var db = new DBOperations();
            switch (kind)
            {
                case "kategoriler":
                {
                    var cur = db.GetAllCategories(null, true).FirstOrDefault(c => c.CATID == id);
                    if (cur != null) db.DeleteCategory(cur.NAME, cur.CATID);
                    break;
                }
                case "altkategoriler":
                {
                    var cur = db.GetAllSubCat(null).FirstOrDefault(c => c.SUBCATID == id);
                    // DeleteSubCat returning false is reported as the last-subcategory case.
                    if (cur != null && !db.DeleteSubCat(cur.NAME, cur.SUBCATID))
                        return BridgeHttpResult.Text(400, "Son alt kategori silinemez.");
                    break;
                }
                case "markalar":
                {
                    var cur = db.GetAllBrands(null, true).FirstOrDefault(c => c.BRANDID == id);
                    if (cur != null) db.DeleteBrand(cur.NAME, cur.BRANDID);
                    break;
                }
                case "birimler":
                {
                    var cur = db.GetAllUnits().FirstOrDefault(c => c.UNITID == id);
                    if (cur != null) db.DeleteUnit(cur.NAME, cur.UNITID);
                    break;
                }
            }

            return BridgeHttpResult.Ok(new { ok = true });
        }

        /// <summary>
        /// Listing needs only a session and only answers the exact "/users" path; writes need
        /// CanManageUsers, and each write handler also requires an admin session.
        /// </summary>
        private BridgeHttpResult HandleUserRoutes(string verb, string normalized, string[] segments, JObject body,
            Dictionary<string, string> headers)
        {
            if (verb == "GET" && IsPath(normalized, "/api/users", "/users"))
                return WithAuth(headers, null, _ => HandleUserList());

            if (verb == "POST" && segments.Length >= 3 &&
                string.Equals(segments[segments.Length - 2], "delete", StringComparison.OrdinalIgnoreCase))
                return WithAuth(headers, "CanManageUsers",
                    s => HandleUserDelete(segments[segments.Length - 1], s));

            if (verb == "POST")
                return WithAuth(headers, "CanManageUsers", s => HandleUserCreate(body, s));

            // The id is the last segment, so "/users/5" and "/users/anything/5" both update user
            // 5.
            if (verb == "PUT" && segments.Length >= 2)
                return WithAuth(headers, "CanManageUsers",
                    s => HandleUserUpdate(segments.Last(), body, s));

            return BridgeHttpResult.Text(405, "Method not allowed.");
        }

        /// <summary>
        /// Deleted users are left out. Admins, recognized by STATUS "Admin" in any case, report
        /// every permission as true.
        /// </summary>
        private BridgeHttpResult HandleUserList()
        {
            var db = new DBOperations();
            return BridgeHttpResult.Ok(db.GetCompanyUser().Where(u => !u.DELETED).Select(u =>
            {
                var isAdmin = string.Equals(u.STATUS, "Admin", StringComparison.OrdinalIgnoreCase);
                var flags = isAdmin ? null : db.GetUserDashboardFlags(u.ID);
                bool perStock = true, perReport = true, perCredit = true, perNotCount = true;
                if (!isAdmin)
                {
                    // A stored flag string of at least 10 characters is read by position: index 1
                    // stock, 2 reports, 3 credit, 5 shortage edit. For example, "0110010000" gives
                    // stock true, reports true, credit false and shortage edit true.
                    if (!string.IsNullOrEmpty(flags) && flags.Length >= 10)
                    {
                        perStock = flags[1] == '1';
                        perReport = flags[2] == '1';
                        perCredit = flags[3] == '1';
                        perNotCount = flags[5] == '1';
                    }
                    else
                    {
                        // Without a usable flag string, the shared CASHIER settings decide the
                        // first three permissions, and shortage edit is off.
                        perStock = db.GetSetting("CASHIERSTOCK") == "1";
                        perReport = db.GetSetting("CASHIERREPORT") == "1";
                        perCredit = db.GetSetting("CASHIERONCREDIT") == "1";
                        perNotCount = false;
                    }
                }
                return (object)new
                {
                    id = u.ID,
                    username = u.USERNAME,
                    status = u.STATUS ?? "Kasiyer",
                    perReportVisible = perReport,
                    perOnStockPage = perStock,
                    perCreditCart = perCredit,
                    perNotCountShortageEdit = perNotCount,
                    isAdmin
                };
            }).ToList());
        }

        private BridgeHttpResult HandleUserCreate(JObject body, BridgeSession session)
        {
            if (!session.IsAdmin)
                return BridgeHttpResult.Text(403, "Kullanıcı ekleme için admin yetkisi gerekir.");
            var username = BridgeJsonHelper.Str(body, "username", "Username");
            var password = BridgeJsonHelper.Str(body, "password", "Password");
            var status = BridgeJsonHelper.Str(body, "status", "Status");
            if (string.IsNullOrWhiteSpace(status)) status = "Kasiyer";
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
                return BridgeHttpResult.Text(400, "Kullanıcı adı ve şifre gerekli.");
            var db = new DBOperations();
            // The duplicate check uses the name as sent, while the saved name is trimmed.
            if (db.AddUserCheck(username).Count > 0)
                return BridgeHttpResult.Text(409, "Kullanıcı adı kullanımda.");
            // The password is stored only as the output of HashHelper.passToHash.
            db.AddUsers(username.Trim(), HashHelper.passToHash(password), status);
            return BridgeHttpResult.Ok(new { ok = true });
        }

        private BridgeHttpResult HandleUserUpdate(string idStr, JObject body, BridgeSession session)
        {
            if (!session.IsAdmin)
                return BridgeHttpResult.Text(403, "Kullanıcı güncelleme için admin yetkisi gerekir.");
            if (!int.TryParse(idStr, out var id)) return BridgeHttpResult.Text(400, "Geçersiz kullanıcı id.");
            var db = new DBOperations();
            var cur = db.GetCompanyUser().FirstOrDefault(u => u.ID == id);
            if (cur == null) return BridgeHttpResult.Text(404, "Kullanıcı bulunamadı.");
            var newName = BridgeJsonHelper.Str(body, "username", "Username");
            var newStatus = BridgeJsonHelper.Str(body, "status", "Status");
            var newPass = BridgeJsonHelper.Str(body, "password", "Password");
            // The rename runs first and cur.USERNAME is updated to the new name, because the
            // status and password edits below look the user up by name. Reversing the order would
            // aim them at the old name.
            if (!string.IsNullOrWhiteSpace(newName) &&
                !string.Equals(newName, cur.USERNAME, StringComparison.Ordinal))
            {
                db.EditUserName(newName.Trim(), cur.USERNAME);
                cur.USERNAME = newName.Trim();
            }
            if (!string.IsNullOrWhiteSpace(newStatus))
                db.EditUserStatu(cur.USERNAME, newStatus);
            if (!string.IsNullOrWhiteSpace(newPass))
                db.EditUserPassword(cur.USERNAME, HashHelper.passToHash(newPass));
            return BridgeHttpResult.Ok(new { ok = true });
        }

        private BridgeHttpResult HandleUserDelete(string idStr, BridgeSession session)
        {
            if (!session.IsAdmin)
                return BridgeHttpResult.Text(403, "Kullanıcı silme için admin yetkisi gerekir.");
            if (!int.TryParse(idStr, out var id)) return BridgeHttpResult.Text(400, "Geçersiz kullanıcı id.");
            var db = new DBOperations();
            var cur = db.GetCompanyUser().FirstOrDefault(u => u.ID == id);
            if (cur == null) return BridgeHttpResult.Text(404, "Kullanıcı bulunamadı.");
            // DeleteUser returning false becomes a 400 whose message points to linked records.
            if (!db.DeleteUser(cur.USERNAME))
                return BridgeHttpResult.Text(400, "Kullanıcı silinemedi (bağlı kayıt olabilir).");
            return BridgeHttpResult.Ok(new { ok = true });
        }

        /// <summary>
        /// Only the user whose name is "Administrator" (trimmed, any case) may delete a receipt;
        /// being an admin through IsAdmin is not enough.
        /// </summary>
        private BridgeHttpResult HandleSalesTransactionDelete(JObject body, BridgeSession session)
        {
            const string masterAdminUsername = "Administrator";
            if (session == null ||
                !string.Equals((session.Username ?? "").Trim(), masterAdminUsername, StringComparison.OrdinalIgnoreCase))
                return BridgeHttpResult.Text(403, "Yalnızca Admin kullanıcısı raporlardan fiş silebilir.");

            long tid = 0;
            var txStr = BridgeJsonHelper.Str(body, "transactionId", "TransactionId", "transactionid", "tid");
            // The id may come from four keys; it must be a positive integer or the request is
            // refused before any database work.
            if (string.IsNullOrWhiteSpace(txStr) ||
                !long.TryParse(txStr.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out tid) || tid <= 0)
                return BridgeHttpResult.Text(400, "transactionId gerekli.");

            var db = new DBOperations();
            var prev = DBOperations.activeUser;
            // The session user is used for the deletion only when its id is positive, and the
            // previous value is restored in finally.
            DBOperations.activeUser = session.UserId > 0 ? session.UserId : DBOperations.activeUser;
            string err;
            bool deleted;
            try { deleted = db.DeleteSalesTransactionLocal(tid, out err); }
            finally { DBOperations.activeUser = prev; }
            // The error text from DeleteSalesTransactionLocal is returned when present; otherwise
            // a generic message is sent.
            if (!deleted)
                return BridgeHttpResult.Text(400, string.IsNullOrWhiteSpace(err) ? "Fiş silinemedi." : err);
            return BridgeHttpResult.Ok(new { ok = true, transactionId = tid });
        }

        private BridgeHttpResult HandleSalesReport(Dictionary<string, string> query)
        {
            var bas = BridgeJsonHelper.Query(query, "baslangic", "Baslangic");
            var bit = BridgeJsonHelper.Query(query, "bitis", "Bitis");
            var search = BridgeJsonHelper.Query(query, "arama", "search");
            // By default the report covers today from 00:00:00 to 23:59:59.
            var t0 = DateTime.Today;
            var t1 = DateTime.Today.AddDays(1).AddSeconds(-1);
            // The start date is used as parsed, time included, in the server's culture. If the
            // text fails to parse, TryParse sets t0 to DateTime.MinValue, so the report starts
            // from the earliest date.
            if (!string.IsNullOrWhiteSpace(bas)) DateTime.TryParse(bas, out t0);
            if (!string.IsNullOrWhiteSpace(bit) && DateTime.TryParse(bit, out var bitDt))
            {
                // The end is moved to the last second of its day, so an end of 14:30 on a day
                // becomes 23:59:59 of that same day.
                t1 = bitDt.Date.AddDays(1).AddSeconds(-1);
            }

            var catId = ParseQueryInt(query, "catId", -1);
            var subCatId = ParseQueryInt(query, "subCatId", -1);
            var brandId = ParseQueryInt(query, "brandId", -1);
            var salesStatus = ParseQueryInt(query, "salesStatus", -1);
            var userId = ParseQueryInt(query, "userId", -1);

            var db = new DBOperations();
            var rows = db.GetSalesFact(t0, t1, catId, subCatId, brandId, search ?? "", salesStatus, userId);
            return BridgeHttpResult.Ok(rows.Select(r =>
            {
                // Totals are computed per row: quantity 2, sales price 15 and buying price 10 give
                // price 30 and profit 10.
                var price = r.QUANTITY * r.SALESPRICE;
                var profit = (r.SALESPRICE - r.BUYINGPRICE) * r.QUANTITY;
                return (object)new
                {
                    transactionId = r.TRANSACTIONID,
                    barcode = r.BARCODE,
                    productName = r.NAME,
                    quantity = r.QUANTITY,
                    timestamp = r.TIMESTAMP.ToString("o"),
                    buyingPrice = r.BUYINGPRICE,
                    salesPrice = r.SALESPRICE,
                    price,
                    profit,
                    cashValue = r.CASHVALUE,
                    creditValue = r.CREDITVALUE,
                    onSalesValue = r.ONSALESVALUE,
                    foodValue = r.FOODVALUE
                };
            }).ToList());
        }

        /// <summary>
        /// Unlike QueryInt, this reads the dictionary directly, does not trim, and parses in the
        /// current culture; a missing dictionary, key or number gives the default.
        /// </summary>
        private static int ParseQueryInt(Dictionary<string, string> query, string key, int def)
        {
            if (query == null) return def;
            if (!query.TryGetValue(key, out var s)) return def;
            if (!int.TryParse(s, out var v)) return def;
            return v;
        }

        private BridgeHttpResult HandleInvoiceList(Dictionary<string, string> query)
        {
            var search = BridgeJsonHelper.Query(query, "search", "arama");
            var db = new DBOperations();
            // The search goes to GetInvoices, and paging is applied afterwards in memory.
            var rows = db.GetInvoices("", search ?? "");
            return BridgeHttpResult.Ok(ApplyPage(rows, query).Select(r => new
            {
                invoiceId = r.ID,
                invoiceNo = r.INVOICENO,
                customerName = r.OWNERNAME,
                date = r.TIMESTAMP.ToString("o"),
                item = r.QUANTITY,
                price = r.PRICE
            }).Cast<object>().ToList());
        }

        private BridgeHttpResult HandleInvoiceDetails(string idStr)
        {
            if (!int.TryParse(idStr, out var id)) return BridgeHttpResult.Text(400, "Geçersiz fatura id.");
            var db = new DBOperations();
            var rows = db.GetInvoiceDetails(id);
            // The sira counter is advanced as each row is projected; ToList runs straight away, so
            // the lines are numbered 1, 2, 3 in the order GetInvoiceDetails returns them.
            var sira = 1;
            return BridgeHttpResult.Ok(rows.Select(r => new
            {
                sira = sira++,
                barcode = r.BARCODE,
                productName = r.PRODUCTNAME,
                quantity = r.QUANTITY,
                unitName = r.UNITNAME ?? "ADET",
                price = r.PRICE,
                salesPrice = r.PRICE,
                discount = r.DISCOUNT,
                kdv = (int)r.KDV
            }).Cast<object>().ToList());
        }

        private BridgeHttpResult HandleInvoiceFullDetail(string idStr)
        {
            if (!int.TryParse(idStr, out var id)) return BridgeHttpResult.Text(400, "Geçersiz fatura id.");
            var db = new DBOperations();
            // Loads every invoice and picks the matching id in memory.
            var inv = db.GetInvoices("", "").FirstOrDefault(i => i.ID == id);
            if (inv == null) return BridgeHttpResult.Text(404, "Fatura bulunamadı.");
            var items = db.GetInvoiceDetails(id);
            return BridgeHttpResult.Ok(new
            {
                invoiceId = inv.ID,
                invoiceNo = inv.INVOICENO,
                customerName = inv.OWNERNAME,
                date = inv.TIMESTAMP.ToString("o"),
                totalPrice = inv.PRICE,
                items = items.Select((r, idx) => new
                {
                    sira = idx + 1,
                    barcode = r.BARCODE,
                    productName = r.PRODUCTNAME,
                    quantity = r.QUANTITY,
                    price = r.PRICE,
                    kdv = (int)r.KDV
                }).ToList()
            });
        }

        /// <summary>
        /// First validates the account, the detail lines, the invoice number and every barcode.
        /// Then it writes the invoice, one detail row per line with the product's price and stock
        /// updates, and finally a type-3 account movement for the total.
        /// </summary>
        private BridgeHttpResult HandleInvoiceCreate(JObject body, BridgeSession session)
        {
            var db = new DBOperations();
            var invoiceNo = BridgeJsonHelper.Str(body, "invoiceNo", "InvoiceNo");
            var serialNo = BridgeJsonHelper.Str(body, "serialNo", "SerialNo");
            if (!int.TryParse(BridgeJsonHelper.Str(body, "accountId", "AccountId"), out var accountId))
                return BridgeHttpResult.Text(400, "accountId gerekli.");
            var createDate = BridgeJsonHelper.Date(body, "createDate", "CreateDate");
            var detailsTok = body?["details"] ?? body?["Details"];
            var details = detailsTok as JArray;
            if (details == null || details.Count == 0)
                return BridgeHttpResult.Text(400, "Fatura satırı gerekli.");
            // A duplicate invoice number for the same account gives 409 before any line is
            // checked.
            if (db.InvoiceAlreadyExistCheck(invoiceNo, null, accountId, 0))
                return BridgeHttpResult.Text(409, "Bu fatura numarası zaten kayıtlı.");
            // As on the desktop invoice page, every line is checked before anything is written.
            var unknown = details.OfType<JObject>().Select(o => BridgeJsonHelper.Str(o, "barcode", "Barcode").Trim())
                .FirstOrDefault(b => db.GetProduct(b) == null);
            // The unknown barcode is named in the 400 response. Non-object items are skipped both
            // here and in the loop below.
            if (unknown != null) return BridgeHttpResult.Text(400, "Bilinmeyen barkod: " + unknown);
            // newId links every detail row and the account movement to the new invoice.
            var newId = db.AddInvoices(invoiceNo, accountId, createDate, serialNo, null, null, 0, 0, null, null, 0);
            double total = 0;
            foreach (var item in details)
            {
                var o = item as JObject;
                if (o == null) continue;
                var barcode = BridgeJsonHelper.Str(o, "barcode", "Barcode").Trim();
                var qty = BridgeJsonHelper.Dbl(o, "quantity", "Quantity");
                var price = BridgeJsonHelper.Dbl(o, "price", "Price");
                var discount = BridgeJsonHelper.Dbl(o, "discount", "Discount");
                var kdv = BridgeJsonHelper.Dbl(o, 20.0, "kdv", "Kdv");
                var cur = db.GetProduct(barcode);
                if (cur == null) return BridgeHttpResult.Text(400, "Bilinmeyen barkod: " + barcode);
                // onceki is read before the update and sonra after it, and both go to
                // AddBarcodeHistroy so the change is recorded; if either read fails, no history
                // row is added.
                var onceki = db.GetProduct(barcode);
                db.AddInvoiceDetails(newId, barcode, qty, price, kdv, discount, cur.UNITID, createDate);
                // Writes the line price as the buying price and keeps the current sales price
                // while applying the quantity and KDV.
                db.UpdateBarcodeBuyingSalesPriceAndQuantity(barcode, price, cur.SALESPRICE, qty, kdv);
                var sonra = db.GetProduct(barcode);
                if (sonra != null && onceki != null) db.AddBarcodeHistroy(onceki, sonra, 1);
                // The total is quantity times price only, without discount or KDV: lines of 2×5
                // and 3×4 give 22.
                total += qty * price;
            }

            var prev = DBOperations.activeUser;
            // The movement is attributed to the session user if a session exists, and the previous
            // value is restored in finally.
            DBOperations.activeUser = session?.UserId ?? DBOperations.activeUser;
            try { db.AddAccountHistory(accountId, createDate, 3, 0, total, "", -1, newId); }
            finally { DBOperations.activeUser = prev; }
            return BridgeHttpResult.Ok(new { ok = true, invoiceId = newId });
        }

        /// <summary>
        /// Empty input becomes "/". A leading slash is added if missing, and a leading "/api" is
        /// dropped case-insensitively: "api/Stok" becomes "/Stok". "/api" alone has no following
        /// slash and is kept, and a trailing slash is not removed.
        /// </summary>
        private static string NormalizePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return "/";
            var p = path.Trim();
            if (!p.StartsWith("/")) p = "/" + p;
            if (p.StartsWith("/api/", StringComparison.OrdinalIgnoreCase))
                p = p.Substring(4);
            return p;
        }

        /// <summary>
        /// Empty parts are dropped, so "/stok//123/" gives ["stok", "123"].
        /// </summary>
        private static string[] Segments(string path)
        {
            return path.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Both sides go through NormalizePath, so listing "/api/x" and "/x" as candidates is
        /// equivalent. Comparison ignores case but is otherwise exact, so "/stok/" does not equal
        /// "/stok".
        /// </summary>
        private static bool IsPath(string normalized, params string[] candidates)
        {
            var n = NormalizePath(normalized);
            return candidates.Any(c => string.Equals(NormalizePath(c), n, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns false when the index is past the end, so callers may test later segments without
        /// checking the length first; a match with any of the allowed names, ignoring case, returns
        /// true.
        /// </summary>
        private static bool IsSeg(string[] segments, int index, params string[] allowed)
        {
            if (segments == null || index >= segments.Length) return false;
            return allowed.Any(a => string.Equals(segments[index], a, StringComparison.OrdinalIgnoreCase));
        }
    }
}
