/*
 * Creates, polls and cancels payment baskets on an integrator's HTTP API and reduces its varied
 * JSON replies to a few outcome strings. PollTokenBasketAsync is the centre. It returns early for
 * skip IDs, hub IDs and an active rate-limit cooldown, and in wireless cloud mode it first checks
 * for a webhook outcome. It then GETs the basket inside BasketPollGate and maps the status code
 * and body through TryInferBasketPollOutcome, ExtractStatusDeep and MapStatus, and in wireless
 * mode it periodically cross-checks the terminal's open-basket list, tracked in shared fields.
 * WaitForBasketCancelledOrGoneAsync repeats that poll until a final state or a deadline, and
 * TryCancelTokenBasketAsync deletes a basket, unlocking it once and retrying if needed.
 * Current-account collections run under BasketSemaphore and go either to the wired hub library or
 * to the cloud POST endpoints.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelsaFen;

namespace MelsaFen.utils
{
    /// <summary>
    /// Token entegratör API — POST /v1/basket ile sepet açmak,
    /// GET /v1/basket/{id} ile sonucunu okumak.
    /// </summary>
    public static partial class TokenIntegrationHelper
    {
        /// <summary>
        /// Returns the basket IDs from the first candidate URL that answers with a success status.
        /// Null means no token, base URL or terminal ID, or that every URL failed or threw. Callers
        /// must tell that apart from an empty list, which means the list was fetched and contains
        /// no baskets.
        /// </summary>
        private static async System.Threading.Tasks.Task<List<string>> FetchOpenBasketIdsAsync(string token, string baseUrl)
        {
            if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(baseUrl))
                return null;

            var termId = Get("TOKEN_TERMINAL_ID").Trim();
            // Without a terminal ID none of the URLs can be built, so the method gives up with
            // null.
            if (string.IsNullOrEmpty(termId))
                return null;

            // The ID is escaped once and reused, so every URL template receives the same encoded
            // value.
            var esc = Uri.EscapeDataString(termId);
            var urls = new List<string>();
            // An optional configured URL is tried first, with its {terminalId} placeholder
            // replaced by the escaped ID; the two built-in forms, singular and plural "terminal",
            // follow as fallbacks.
            var custom = Get("TOKEN_OPEN_BASKET_GET_URL").Trim();
            if (!string.IsNullOrEmpty(custom))
                urls.Add(custom.Replace("{terminalId}", esc));
            urls.Add(baseUrl + "/v1/terminal/" + esc + "/open-baskets");
            urls.Add(baseUrl + "/v1/terminals/" + esc + "/open-baskets");

            // Deduplication ignores case, so a custom URL equal to a built-in one is requested
            // only once.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var url in urls)
            {
                if (string.IsNullOrWhiteSpace(url) || !seen.Add(url))
                    continue;
                try
                {
                    using (var hr = new HttpRequestMessage(HttpMethod.Get, url))
                    {
                        ApplyIntegrationHeaders(hr, token, requiresJsonAccept: false, wirelessOpenBasket: true);
                        var resp = await Http.SendAsync(hr).ConfigureAwait(false);
                        var txt = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // A non-success status moves on to the next candidate instead of
                        // returning.
                        if (!resp.IsSuccessStatusCode)
                            continue;
                        // The first successful response wins even when it yields zero IDs, so
                        // later URLs are not tried.
                        var ids = ExtractBasketIdsFromOpenBasketsListJson(txt);
                        Log("open_basket_poll", url + " -> count=" + ids.Count);
                        return ids;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged per URL and swallowed so the remaining candidates
                    // still get a chance.
                    Log("open_basket_poll_ex", url + " " + ex.Message);
                }
            }

            return null;
        }

        /// <summary>COMPLETED | CANCELLED | ACTIVE | NOT_FOUND | RATE_LIMITED | POLL_ERROR</summary>
        public static async System.Threading.Tasks.Task<string> PollTokenBasketAsync(string basketId)
        {
            // Returns one of COMPLETED, CANCELLED, ACTIVE, NOT_FOUND, RATE_LIMITED or POLL_ERROR.
            // Blank or "SKIP" IDs give NOT_FOUND without any network call.
            if (string.IsNullOrWhiteSpace(basketId) || basketId == "SKIP")
                return "NOT_FOUND";

            // Hub basket IDs have no cloud record to query, so they are always reported ACTIVE
            // here.
            if (IsHubWireBasketId(basketId))
                return "ACTIVE";

            // The cooldown is checked both here and again after the gate is acquired, because a
            // poll already holding the gate may hit a 429 and start the cooldown while this call
            // waits.
            if (IsTokenBasketPollCoolingDown())
                return "RATE_LIMITED";

            if (IsWirelessCloudMode())
            {
                // Only a final webhook outcome short-circuits; any other answer falls through to
                // the HTTP poll.
                var hook = await QueryTokenWebhookOutcomeAsync(basketId).ConfigureAwait(false);
                if (hook == "COMPLETED" || hook == "CANCELLED")
                    return hook;
            }

            // From here on, every path, including the early returns inside the try, releases the
            // gate in the finally block.
            await BasketPollGate.WaitAsync().ConfigureAwait(false);
            try
            {
                if (IsTokenBasketPollCoolingDown())
                    return "RATE_LIMITED";

                // A missing access token yields POLL_ERROR rather than an exception.
                var token = await ObtainAccessTokenAsync(force: false).ConfigureAwait(false);
                if (string.IsNullOrEmpty(token))
                    return "POLL_ERROR";

                var baseUrl = Get("TOKEN_API_BASEURL").Trim().TrimEnd('/');
            var url = baseUrl + "/v1/basket/" + Uri.EscapeDataString(basketId);

            // Starts as POLL_ERROR, so an unlisted failure status, or a success whose parsed body
            // jo is null, ends as POLL_ERROR.
            var primary = "POLL_ERROR";
            try
            {
                using (var hr = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    ApplyIntegrationHeaders(hr, token, requiresJsonAccept: false, wirelessOpenBasket: IsWirelessCloudMode());
                    var resp = await Http.SendAsync(hr).ConfigureAwait(false);
                    var txt = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                    Log("poll", string.Format("{0} -> {1} {2}", url, (int)resp.StatusCode, Truncate(txt, 2000)));

                    var jo = SafeParse(txt);
                    int sc = (int)resp.StatusCode;
                    // 404 means NOT_FOUND. 409 is mapped from the body, defaulting to ACTIVE. 429
                    // starts the shared cooldown through MarkTokenBasketRateLimited.
                    if (sc == 404)
                        primary = "NOT_FOUND";
                    else if (sc == 409)
                    {
                        var mapped = MapPollBodyToState(jo, sc);
                        primary = !string.IsNullOrEmpty(mapped) ? mapped : "ACTIVE";
                    }
                    else if (sc == 429)
                    {
                        MarkTokenBasketRateLimited(45);
                        primary = "RATE_LIMITED";
                    }
                    else if (resp.IsSuccessStatusCode && jo != null)
                    {
                        // The body-based inference wins when it decides. Otherwise a top-level
                        // numeric status of 1111 or 1112 means ACTIVE, and anything else goes
                        // through ExtractStatusDeep and MapStatus. For example, {"status":1111}
                        // gives no inferred outcome and ends ACTIVE, while {"status":1} is already
                        // COMPLETED from the inference.
                        var inferred = TryInferBasketPollOutcome(jo);
                        if (!string.IsNullOrEmpty(inferred))
                            primary = inferred;
                        else
                        {
                            long? liveCode = (jo["status"]?.Type == JTokenType.Integer || jo["status"]?.Type == JTokenType.Float)
                                ? jo["status"].Value<long?>() : null;
                            if (liveCode == 1111 || liveCode == 1112)
                                primary = "ACTIVE";
                            else
                            {
                                var raw = ExtractStatusDeep(jo);
                                primary = !string.IsNullOrEmpty(raw) ? MapStatus(raw) : "ACTIVE";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while sending, reading or parsing returns POLL_ERROR at once and
                // skips the open-list check.
                Log("poll_ex", ex.Message);
                return "POLL_ERROR";
            }

            // Final outcomes and RATE_LIMITED skip the open-list cross-check. POLL_ERROR also
            // skips it, because the check below only runs for ACTIVE or NOT_FOUND.
            if (primary == "COMPLETED" || primary == "CANCELLED" || primary == "RATE_LIMITED")
                return primary;

            if (IsWirelessCloudMode() && (primary == "ACTIVE" || primary == "NOT_FOUND"))
            {
                // The counter is shared by all baskets, so the open list is fetched on the first
                // such call in the process and then on ticks 5, 10, 15 and so on, which limits the
                // extra requests.
                int tick = Interlocked.Increment(ref _openListPollCounter);
                if (tick == 1 || tick % 5 == 0)
                {
                    var openIds = await FetchOpenBasketIdsAsync(token, baseUrl).ConfigureAwait(false);
                    // A null list, meaning the fetch failed, leaves primary unchanged.
                    if (openIds != null)
                    {
                        // IDs are compared without regard to case, and a basket found in the list
                        // is remembered as seen.
                        bool inList = openIds.Exists(id => string.Equals(id, basketId, StringComparison.OrdinalIgnoreCase));
                        if (inList)
                            _basketSeenInOpenList[basketId] = 1;
                        else
                        {
                            bool wasSeen = _basketSeenInOpenList.ContainsKey(basketId);
                            // Leaving the list counts as COMPLETED if the basket was seen there
                            // before, or if the GET said NOT_FOUND on a tick after the first. For
                            // example, tick 5 with NOT_FOUND and the basket absent gives
                            // COMPLETED, while the same result on tick 1 stays NOT_FOUND.
                            if (wasSeen || (primary == "NOT_FOUND" && tick >= 2))
                            {
                                byte _;
                                // The entry is dropped so later polls of the same ID start from
                                // scratch.
                                _basketSeenInOpenList.TryRemove(basketId, out _);
                                Log("open_basket_gone", "basketId=" + basketId + " primary=" + primary +
                                                            " openCount=" + openIds.Count + " sawBefore=" + wasSeen + " tick=" + tick);
                                return "COMPLETED";
                            }
                        }
                    }
                }
            }

            return primary;

            }
            finally
            {
                BasketPollGate.Release();
            }
        }

        /// <summary>
        /// Reads status from result, else data, else the root; only the first wrapper present is
        /// searched. A string status is returned as is and a number becomes "CODE_&lt;n&gt;" for
        /// MapStatus, so 99 gives "CODE_99"; other types give "".
        /// </summary>
        static string ExtractStatusDeep(JObject jo)
        {
            if (jo == null) return "";
            var wrap = jo["result"] ?? jo["data"] ?? jo;
            var tok = wrap["status"];
            if (tok == null) return "";
            if (tok.Type == JTokenType.String) return (string)tok;
            if (tok.Type == JTokenType.Integer || tok.Type == JTokenType.Float)
                return "CODE_" + tok.Value<long>();
            return "";
        }

        static string MapStatus(string raw)
        {
            // Numeric codes are matched first. 1111 and 1112 match as prefixes; the other codes
            // must match exactly.
            if (string.IsNullOrEmpty(raw)) return "ACTIVE";
            if (raw.StartsWith("CODE_1111", StringComparison.Ordinal) || raw.StartsWith("CODE_1112", StringComparison.Ordinal))
                return "ACTIVE";
            if (raw.Equals("CODE_1", StringComparison.Ordinal)) return "COMPLETED";
            if (raw.Equals("CODE_-1", StringComparison.Ordinal) || raw.Equals("CODE_99", StringComparison.Ordinal))
                return "CANCELLED";
            if (raw.Equals("CODE_0", StringComparison.Ordinal)) return "ACTIVE";

            string u = raw.ToUpperInvariant();
            // Keywords are plain substring tests. "UNPAID", "NOT_..." and "INCOMPLETE" are excluded
            // from the completion words, and completion words are checked before cancellation words.
            if (!u.Contains("UNPAID") && !u.Contains("NOT_") && !u.Contains("INCOMPLET") &&
                (u.Contains("COMPLET") || u.Contains("PAID") || u.Contains("SUCCESS") || u.Contains("CLOSED") ||
                u.Contains("DONE") || u.Contains("APPROVED") || u.Contains("AUTHORIZED") || u.Contains("SETTLED") ||
                u.Contains("CAPTURED")))
                return "COMPLETED";
            // The keyword tests are not combined with the numeric rules, so an unlisted code such
            // as "CODE_2" falls through to ACTIVE. For example, "UNPAID" fails the completion test
            // and matches no cancellation word, so it ends ACTIVE, while "PAYMENT_FAILED" becomes
            // CANCELLED.
            if (u.Contains("CANCEL") || u.Contains("VOID") || u.Contains("REJECT") || u.Contains("FAIL") ||
                u.Contains("ABORT"))
                return "CANCELLED";

            return "ACTIVE";
        }

        /// <summary>
        /// GET /v1/basket/{id} yanıtından ödeme sonucunu çıkarır: fiş numarası, ödeme satırları,
        /// durum kodları ve durum metinleri sırayla denenir.
        /// </summary>
        static string TryInferBasketPollOutcome(JObject jo)
        {
            // Returns null when no rule decides, so the caller can fall back to the raw status.
            // The rules are tried in a fixed order and the first match wins.
            if (jo == null) return null;
            // Uses the same result, data, root choice as ExtractStatusDeep; only "operation" is
            // read from the root jo.
            var b = jo["result"] ?? jo["data"] ?? jo;
            var pi = b["paymentItems"] as JArray;
            var docNo = b["receiptNo"] ?? b["ReceiptNo"] ?? b["documentNo"] ?? b["DocumentNo"];
            bool receiptOk = false;
            if (docNo != null && docNo.Type != JTokenType.Null)
            {
                if (docNo.Type == JTokenType.Integer || docNo.Type == JTokenType.Float)
                    receiptOk = docNo.Value<long>() > 0;
                else if (docNo.Type == JTokenType.String)
                {
                    string ds = ((string)docNo).Trim();
                    // A string receipt counts if it is non-blank and either not numeric or
                    // positive. "15" and "A12" count; "0" and "-3" do not.
                    receiptOk = ds.Length > 0 && (!long.TryParse(ds, out long drn) || drn > 0);
                }
            }
            var completedByTok = b["completedBy"];
            bool completedByOk = completedByTok != null && completedByTok.Type == JTokenType.String &&
                                 !string.IsNullOrWhiteSpace(((string)completedByTok));
            var saleTok = b["sale"] as JObject;
            var payCountTok = b["paymentCount"];
            bool payCountOk = payCountTok != null &&
                              (payCountTok.Type == JTokenType.Integer || payCountTok.Type == JTokenType.Float) &&
                              payCountTok.Value<long>() > 0;
            bool paymentRowsOk = PaymentItemsLookSettled(pi);

            // Any non-blank deletedAt returns COMPLETED before every other signal, including the
            // cancellation checks.
            var deletedAt = b["deletedAt"];
            if (deletedAt != null && deletedAt.Type != JTokenType.Null &&
                !string.IsNullOrWhiteSpace(deletedAt.ToString()))
                return "COMPLETED";

            // With payment rows present, any one sale signal is enough; rows without any signal
            // decide nothing here.
            if (pi != null && pi.Count > 0)
            {
                bool looksSale = receiptOk || completedByOk || saleTok != null || payCountOk || paymentRowsOk;
                if (looksSale) return "COMPLETED";
            }

            // A receipt number or a positive paymentCount decides even when there are no payment
            // rows.
            if (receiptOk) return "COMPLETED";
            if (payCountOk) return "COMPLETED";

            string postMsgInf = ((string)b["message"] ?? "").Trim();
            if (string.Equals(postMsgInf, "OK", StringComparison.OrdinalIgnoreCase) &&
                ((pi != null && pi.Count > 0) || receiptOk))
                return "COMPLETED";

            // Within a BASKET_COMPLETED operation, status 0 also counts as COMPLETED, unlike the
            // general status check below, where only 1 does.
            string op = ((string)jo["operation"] ?? "").Trim();
            if (string.Equals(op, "BASKET_COMPLETED", StringComparison.OrdinalIgnoreCase))
            {
                var bs = (b["status"]?.Type == JTokenType.Integer || b["status"]?.Type == JTokenType.Float)
                    ? b["status"].Value<long?>() : null;
                var pi2 = b["paymentItems"] as JArray;
                if (pi2 != null && pi2.Count > 0)
                    return "COMPLETED";
                if (bs == 0 || bs == 1)
                    return "COMPLETED";
                if (bs == -1 || bs == 99)
                    return "CANCELLED";
            }

            // Top-level numeric status 1 is COMPLETED and -1 or 99 is CANCELLED; other codes such
            // as 0 or 1111 fall through.
            var statusTok = b["status"];
            if (statusTok != null)
            {
                if (statusTok.Type == JTokenType.Integer || statusTok.Type == JTokenType.Float)
                {
                    long code = statusTok.Value<long>();
                    if (code == 1)
                        return "COMPLETED";
                    if (code == -1 || code == 99)
                        return "CANCELLED";
                }
            }

            if (completedByOk)
                return "COMPLETED";

            // Only a real JSON boolean true counts as void; the string "true" is ignored.
            var isVoid = b["isVoid"];
            if (isVoid != null && isVoid.Type == JTokenType.Boolean && isVoid.Value<bool>())
                return "CANCELLED";

            // Any sale object decides the result: status -1 or 99 gives CANCELLED, and everything
            // else, including a missing status, gives COMPLETED.
            var saleObj = b["sale"] as JObject;
            if (saleObj != null)
            {
                var st = saleObj["status"];
                if (st != null && (st.Type == JTokenType.Integer || st.Type == JTokenType.Float))
                {
                    long sc = st.Value<long>();
                    if (sc == 0)
                        return "COMPLETED";
                    if (sc == -1 || sc == 99)
                        return "CANCELLED";
                }

                return "COMPLETED";
            }

            // Payment rows with none of the signals above return null before the text fields are
            // read, so rows plus paymentStatus "PAID" stay undecided.
            if (pi != null && pi.Count > 0)
                return null;

            // String payment-status fields are passed through MapStatus, and only final outcomes
            // are accepted; ACTIVE is ignored.
            var paymentStatusTok = b["paymentStatus"] ?? b["payment_status"] ?? b["basketPaymentStatus"] ?? b["PaymentStatus"];
            if (paymentStatusTok != null && paymentStatusTok.Type == JTokenType.String)
            {
                var m = MapStatus(((string)paymentStatusTok).ToString());
                if (m == "COMPLETED" || m == "CANCELLED")
                    return m;
            }

            // Only JSON boolean true values are accepted here.
            foreach (var key in new[] { "paymentCompleted", "isPaid", "paid", "paymentSuccess", "success" })
            {
                var tok = b[key];
                if (tok != null && tok.Type == JTokenType.Boolean && (bool)tok)
                    return "COMPLETED";
            }

            // The text fields are checked in the listed order, and the first final mapping wins.
            foreach (var key in new[] { "basketStatus", "orderStatus", "paymentState", "statusText", "state" })
            {
                var sVal = b[key];
                if (sVal != null && sVal.Type == JTokenType.String)
                {
                    var m = MapStatus(((string)sVal).ToString());
                    if (m == "COMPLETED" || m == "CANCELLED")
                        return m;
                }
            }

            // Only the first nested object among basket, order and payment is examined. Here the
            // receipt must be a positive number; strings are not accepted as they are at the top
            // level.
            var inner = b["basket"] as JObject ?? (b["order"] as JObject) ?? (b["payment"] as JObject);
            if (inner != null)
            {
                var pi2 = inner["paymentItems"] as JArray;
                var dn = inner["receiptNo"] ?? inner["ReceiptNo"];
                bool dn2 = dn != null && (dn.Type == JTokenType.Integer || dn.Type == JTokenType.Float) && dn.Value<long>() > 0;
                var cb = inner["completedBy"];
                bool cb2 = cb != null && cb.Type == JTokenType.String && !string.IsNullOrWhiteSpace(((string)cb));
                if (pi2 != null && pi2.Count > 0 && (dn2 || cb2 || inner["sale"] != null))
                    return "COMPLETED";
                var s2 = inner["status"];
                if (s2 != null && (s2.Type == JTokenType.Integer || s2.Type == JTokenType.Float))
                {
                    long c = s2.Value<long>();
                    if (c == 1) return "COMPLETED";
                    if (c == -1 || c == 99) return "CANCELLED";
                }
                if (cb2)
                    return "COMPLETED";
                foreach (var kk in new[] { "paymentStatus", "basketStatus", "state" })
                {
                    var tk = inner[kk];
                    if (tk != null && tk.Type == JTokenType.String)
                    {
                        string m2 = MapStatus(((string)tk).ToString());
                        if (m2 == "COMPLETED" || m2 == "CANCELLED")
                            return m2;
                    }
                }
            }

            return null;
        }

        /// <summary>TxnNo / BatchNo &gt; 0 veya açıklamalı satır -> ödeme satırı gerçekten oluşmuş olabilir.</summary>
        static bool PaymentItemsLookSettled(JArray pi)
        {
            // Non-object rows are skipped. A single row with a non-blank description or a positive
            // TxnNo or BatchNo, in either casing, is enough to return true.
            if (pi == null || pi.Count == 0) return false;
            foreach (var row in pi)
            {
                var pj = row as JObject;
                if (pj == null) continue;
                if (((string)pj["description"] ?? (string)pj["Description"] ?? "").Trim().Length > 0)
                    return true;
                var tx = pj["TxnNo"]?.Value<long?>() ?? pj["txnNo"]?.Value<long?>() ?? 0;
                if (tx > 0) return true;
                var bn = pj["BatchNo"]?.Value<long?>() ?? pj["batchNo"]?.Value<long?>() ?? 0;
                if (bn > 0) return true;
            }

            return false;
        }

        /// <summary>Entegratör iptal ettikten sonra terminalde ödeme hâlâ akıyorsa kasa ödemeye geçmemeli.</summary>
        public static async System.Threading.Tasks.Task<string> WaitForBasketCancelledOrGoneAsync(
            string basketId,
            int maxWaitMs = 12000)
        {
            // Blank, "SKIP" and hub IDs return "SKIP" without polling.
            if (string.IsNullOrWhiteSpace(basketId) || basketId == "SKIP" || IsHubWireBasketId(basketId))
                return "SKIP";

            // The wait is at least 500 ms. With the default 12000 ms and 2000 ms pauses, that
            // allows roughly six polls, fewer when the polls themselves are slow.
            int deadline = Environment.TickCount + Math.Max(500, maxWaitMs);
            while (Environment.TickCount < deadline)
            {
                var st = await PollTokenBasketAsync(basketId).ConfigureAwait(false);
                // NOT_FOUND and CANCELLED both mean the cancellation took effect.
                if (st == "NOT_FOUND" || st == "CANCELLED")
                {
                    Log("cancel_sync", "Sepet durumu: " + st);
                    return st;
                }

                // COMPLETED is returned so the caller learns that the payment finished despite the
                // cancel.
                if (st == "COMPLETED")
                {
                    Log("cancel_sync", "İptal sonrası poll COMPLETED — ödeme cihazda tamamlanmış olabilir.");
                    return "COMPLETED";
                }

                // RATE_LIMITED waits longer; ACTIVE and POLL_ERROR both retry after 2000 ms.
                if (st == "RATE_LIMITED")
                    await System.Threading.Tasks.Task.Delay(3000).ConfigureAwait(false);
                else
                    await System.Threading.Tasks.Task.Delay(2000).ConfigureAwait(false);
            }

            // Reached only when the deadline passes without a decisive state.
            Log("cancel_sync", "Zaman aşımı — son durum API’de hâlâ ACTIVE olabilir.");
            return "TIMEOUT";
        }

        /// <summary>Bulut sepetini siler; kilitliyse önce kilidi açıp yeniden dener.</summary>
        public static async System.Threading.Tasks.Task<bool> TryCancelTokenBasketAsync(string basketId)
        {
            // Returns true only when a DELETE succeeds or finds the basket already gone.
            if (string.IsNullOrWhiteSpace(basketId))
                return false;

            // Hub baskets are never deleted in the cloud, and the method reports false for them.
            if (IsHubWireBasketId(basketId))
            {
                Log("cancel", "HUB sepet — bulut iptal atlandı (cihaz tarafı).");
                return false;
            }

            var token = await ObtainAccessTokenAsync(force: false).ConfigureAwait(false);
            if (string.IsNullOrEmpty(token))
                return false;

            var baseUrl = Get("TOKEN_API_BASEURL").Trim().TrimEnd('/');
            var deleteUrl = baseUrl + "/v1/basket/" + Uri.EscapeDataString(basketId);
            // A plain DELETE is tried first. If it fails, one unlock and one retry follow; if the
            // unlock fails, the result is false.
            if (await TryDeleteBasketOnceAsync(token, deleteUrl, "direct").ConfigureAwait(false))
                return true;

            if (await TryUnlockBasketAsync(token, baseUrl, basketId).ConfigureAwait(false))
            {
                if (await TryDeleteBasketOnceAsync(token, deleteUrl, "after-unlock").ConfigureAwait(false))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A 404 counts as success because the basket is already gone. Other statuses and any
        /// exception return false, and logTag tells the two attempts apart in the log.
        /// </summary>
        static async System.Threading.Tasks.Task<bool> TryDeleteBasketOnceAsync(string token, string deleteUrl, string logTag)
        {
            try
            {
                using (var hr = new HttpRequestMessage(HttpMethod.Delete, deleteUrl))
                {
                    ApplyIntegrationHeaders(hr, token, requiresJsonAccept: false, wirelessOpenBasket: false);
                    var resp = await Http.SendAsync(hr).ConfigureAwait(false);
                    var txt = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                    Log("cancel", string.Format("DELETE {0} ({1}) -> {2} {3}", deleteUrl, logTag,
                        (int)resp.StatusCode, Truncate(txt, 400)));
                    if (resp.IsSuccessStatusCode)
                        return true;
                    if (resp.StatusCode == HttpStatusCode.NotFound)
                        return true;
                }
            }
            catch (Exception ex)
            {
                Log("cancel_ex", ex.Message);
            }

            return false;
        }

        public static System.Threading.Tasks.Task<bool> DeleteBasketAsync(string basketId)
        {
            // Kept as a plain alias so both names share the same unlock-and-retry behaviour.
            return TryCancelTokenBasketAsync(basketId);
        }

        /// <summary>
        /// Cari tahsilatı (9002).
        /// <see cref="ProcessTokenCariCollectionAsync"/>.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> SendCurrentAccountPaymentAsync(
            string customerName,
            string customerSurname,
            string customerPhone,
            string city,
            string town,
            double amount,
            bool isCreditCard,
            string referenceCode,
            string taxId = null,
            string documentDate = null,
            string documentNo = null)
        {
            // Skips when the integration is off or the amount is below one cent;
            // ProcessTokenCariCollectionAsync repeats both checks.
            if (!IsTokenIntegrationActive())
                return "SKIP";

            if (amount < 0.01)
                return "SKIP";

            // Name and surname are joined with one space. Either may be missing, and an empty
            // result is logged as "(?)".
            string fullName = string.Empty;
            if (!string.IsNullOrWhiteSpace(customerName))
                fullName += customerName.Trim();
            if (!string.IsNullOrWhiteSpace(customerSurname))
            {
                if (fullName.Length > 0) fullName += " ";
                fullName += customerSurname.Trim();
            }

            // The document number falls back from documentNo to referenceCode to the literal
            // "CARI".
            string docNo = !string.IsNullOrWhiteSpace(documentNo)
                                        ? documentNo.Trim()
                                       : !string.IsNullOrWhiteSpace(referenceCode)
                                       ? referenceCode.Trim()
                                       : "CARI";
            // The default date is today as day-month-year with dashes, in invariant culture.
            string date = !string.IsNullOrWhiteSpace(documentDate)
                                     ? documentDate.Trim()
                                     : DateTime.Now.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);

            Log("cari_send", string.Format("Cari tahsilat 9002 (cust={0}, tutar={1:0.00}, kart={2}, docNo={3})",
                                          fullName.Length > 0 ? fullName : "(?)", amount, isCreditCard, docNo));

            return await ProcessTokenCariCollectionAsync(
                customerName: fullName,
                taxId:        taxId,
                amount:       amount,
                isCreditCard: isCreditCard,
                documentDate: date,
                documentNo:   docNo).ConfigureAwait(false);
        }

        public static async System.Threading.Tasks.Task<string> ProcessTokenCariCollectionAsync(
            string customerName,
            string taxId,
            double amount,
            bool isCreditCard,
            string documentDate,
            string documentNo)
        {
            // Returns "SKIP", null on failure, "HUB-" plus the basket ID in hub mode, or the
            // result of PostBasketUrlsAsync.
            if (!IsTokenIntegrationActive())
                return "SKIP";

            if (amount < 0.01) return "SKIP";

            // The context is captured before the first await, because after ConfigureAwait(false)
            // the continuation may run without it, and the hub call needs the caller's thread.
            var uiSync = SynchronizationContext.Current;
            // Waits up to 20 seconds. A timeout returns null before the try, so the semaphore is
            // released only when it was acquired, and _lastBasketPostError is left unchanged.
            if (!await BasketSemaphore.WaitAsync(TimeSpan.FromSeconds(20)).ConfigureAwait(false))
            {
                Log("sem", "Cari 9002 zaman aşımı");
                return null;
            }

            try
            {
                // Cleared so an error from an earlier basket is not reported for this one.
                _lastBasketPostError = "";

                JObject body = TokenWiredHubHelper.BuildWireCariCollectionJson(
                    customerName, taxId, amount, isCreditCard, documentDate, documentNo);
                string wireJson = body.ToString(Formatting.None);
                // Takes the body's "basketID", or a new GUID if it has none. The cloud path later
                // also writes it under "basketId".
                string innerToUse = (string)body["basketID"] ?? Guid.NewGuid().ToString();

                // Hub mode never reaches the cloud endpoints.
                if (IsWiredIntegrationHubMode())
                {
                    if (!TokenWiredHubHelper.IsDllPresent())
                    {
                        _lastBasketPostError = "TokenHub\\IntegrationHub.dll yok.";
                        return null;
                    }
                    string hubName = Get("TOKEN_HUB_COMPANY_NAME").Trim();
                    if (string.IsNullOrEmpty(hubName)) hubName = "TrendPOS";

                    int sendOk = 0;
                    Exception hubEx = null;
                    // SendBasket runs synchronously on the caller's context when one exists,
                    // otherwise on the current thread; both paths capture exceptions the same way.
                    if (uiSync != null)
                        uiSync.Send(delegate {
                            try { sendOk = TokenWiredHubHelper.SendBasket(hubName, wireJson, innerToUse); }
                            catch (Exception ex) { hubEx = ex; }
                        }, null);
                    else
                    {
                        try { sendOk = TokenWiredHubHelper.SendBasket(hubName, wireJson, innerToUse); }
                        catch (Exception ex) { hubEx = ex; }
                    }
                    if (hubEx != null)
                    {
                        _lastBasketPostError = hubEx.Message;
                        return null;
                    }
                    // Any return value other than 1 is a failure. The sales-screen hint is taken
                    // (consumed) so it does not carry over to the next attempt.
                    if (sendOk != 1)
                    {
                        string le = TokenWiredHubHelper.LastError;
                        if (TokenWiredHubHelper.PeekSalesScreenClosedHint() ||
                            (!string.IsNullOrEmpty(le) &&
                             le.IndexOf("satış ekranında değil", StringComparison.OrdinalIgnoreCase) >= 0))
                        {
                            TokenWiredHubHelper.TakeSalesScreenClosedHint();
                            _lastBasketPostError = "Cihaz satış ekranında değil. ÖKC’de satış ekranını " +
                                "(TokenX Connect kablolu) açıp tekrar deneyin.";
                        }
                        else
                            _lastBasketPostError = string.IsNullOrEmpty(le)
                                ? "Yazarkasaya ödeme gönderilemedi.\n\n" +
                                  "USB kablosunu, cihazın açık olduğunu ve ÖKC’de satış ekranının açık olduğunu kontrol edip tekrar deneyin."
                                : UserFacingAlert.FormatTokenDeviceError(le);
                        return null;
                    }
                    return "HUB-" + innerToUse;
                }

                var token = await ObtainAccessTokenAsync(force: false).ConfigureAwait(false);
                if (string.IsNullOrEmpty(token)) return null;

                var baseUrl = Get("TOKEN_API_BASEURL").Trim().TrimEnd('/');
                if (string.IsNullOrEmpty(baseUrl)) return null;

                body["basketId"] = innerToUse;
                // grossTotal is written in hundredths of the amount, rounded; for example, 19.99
                // becomes 1999.
                body["grossTotal"] = (long)Math.Round(amount * 100);

                string payloadCari = body.ToString(Formatting.None);
                // Both endpoints are passed to PostBasketUrlsAsync in this order: instant-basket
                // first, then basket.
                var urlsCari = new[] {
                    baseUrl + "/v1/instant-basket",
                    baseUrl + "/v1/basket"
                };

                var idCari = await PostBasketUrlsAsync(token, innerToUse, payloadCari, true, urlsCari).ConfigureAwait(false);
                return idCari;
            }
            finally
            {
                // Released on every path after a successful wait, including the early returns from
                // hub mode.
                BasketSemaphore.Release();
            }
        }
    }


}
