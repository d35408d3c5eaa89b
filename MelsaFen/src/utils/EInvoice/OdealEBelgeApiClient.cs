/*
 * Talks to the e-document portal over HTTP. It logs in with stored settings to obtain a bearer
 * token, caches that token per base URL and user, and lists outgoing and incoming invoices for a
 * date range as EInvoiceDocumentRow objects. QueryInvoicesAsync calls QueryOneAsync once per
 * direction. QueryOneAsync gets a token through GetTokenAsync, which logs in only when the cache
 * is empty, expired or keyed to another URL or user, then sends the request and parses the reply
 * leniently. Str, Num and Date read the first usable field among several candidate names and are
 * also used by the receipt builder.
 */
namespace MelsaFen.utils.EInvoice
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Ödeal e-Belge portalı istemcisi: ODEAL_EBELGE_BASEURL / _USER / _PASSWORD (PosPaymentSettings)
    /// ile giriş yapar (JWT), giden / gelen faturaları tarih aralığında listeler.
    /// </summary>
    public static class OdealEBelgeApiClient
    {
        public const string DefaultBaseUrl = "https://fatura-stg.odeal.com";

        /// <summary>
        /// One client is shared by every request; the 30-second timeout applies to each call
        /// separately.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        /// <summary>
        /// The token, its key and its expiry are written together under this lock in LoginAsync and
        /// read together in GetTokenAsync, so a reader never sees a token paired with another key.
        /// </summary>
        private static readonly object TokenLock = new object();
        private static string _tokenKey;
        private static string _token;
        private static DateTime _tokenUntilUtc;

        /// <summary>Kayıtlı portal adresi (sondaki "/" olmadan); boşsa hazırlık (staging) adresi.</summary>
        public static string ActiveBaseUrl
        {
            get
            {
                // Settings are read on every access, so a changed URL takes effect on the next
                // call; the trailing "/" is removed because paths are appended as "/api/...".
                string url = (PosPaymentSettings.Get("ODEAL_EBELGE_BASEURL") ?? "").Trim().TrimEnd('/');
                return url.Length == 0 ? DefaultBaseUrl : url;
            }
        }

        /// <summary>
        /// Kullanıcı ve şifre dolu olmalı; e-Fatura penceresinin boş alanlara yazdığı
        /// "&lt;EBELGE_API_USER&gt;" gibi yer tutucular tanımsız sayılır (liste POS raporuna düşer).
        /// </summary>
        public static bool HasCredentials()
        {
            // Both settings must pass IsReal, so a blank value or a "<...>" placeholder counts as
            // not configured.
            return IsReal(PosPaymentSettings.Get("ODEAL_EBELGE_USER")) && IsReal(PosPaymentSettings.Get("ODEAL_EBELGE_PASSWORD"));
        }

        public static string DescribeReady()
        {
            return "Ödeal e-Belge portalı hazır · " + (PosPaymentSettings.Get("ODEAL_EBELGE_USER") ?? "").Trim() + " · " + ActiveBaseUrl;
        }

        /// <summary>Null verilen alanlar kayıtlı ayarlardan okunur. Başarıda JWT döner, aksi halde hata fırlatır.</summary>
        public static async Task<string> LoginAsync(string url, string user, string pass)
        {
            // An explicit URL is normalised the same way as ActiveBaseUrl, so the cache key built
            // below matches the one GetTokenAsync builds.
            url = string.IsNullOrWhiteSpace(url) ? ActiveBaseUrl : url.Trim().TrimEnd('/');
            // The user is trimmed only when it comes from settings; the password is never trimmed.
            user = user ?? (PosPaymentSettings.Get("ODEAL_EBELGE_USER") ?? "").Trim();
            pass = pass ?? PosPaymentSettings.Get("ODEAL_EBELGE_PASSWORD") ?? "";
            if (!IsReal(user) || !IsReal(pass))
                throw new InvalidOperationException("e-Belge API kullanıcı adı / şifre tanımlı değil.");

            string body = JsonConvert.SerializeObject(new { username = user, password = pass });
            using (var content = new StringContent(body, Encoding.UTF8, "application/json"))
            using (HttpResponseMessage resp = await Http.PostAsync(url + "/api/v1/auth/login", content).ConfigureAwait(false))
            {
                string text = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                // Non-success statuses throw here, before the body is parsed as JSON.
                EnsureOk(resp, text, "e-Belge giriş");
                JObject o = ParseObject(text);
                string token = Str(o, "token", "accessToken", "access_token", "jwt", "idToken");
                if (string.IsNullOrWhiteSpace(token))
                    throw new InvalidOperationException("e-Belge giriş yanıtında token yok.");
                // A missing or unparseable expiry reads as 0.
                int seconds = (int)Num(o, "expiresIn", "expires_in");
                lock (TokenLock)
                {
                    // The key format "url|user" must stay identical to GetTokenAsync's, otherwise
                    // every call would log in again.
                    _tokenKey = url + "|" + user;
                    _token = token;
                    // Expiry keeps a 30-second margin when the server gives more than a minute
                    // (3600 s → cached 3570 s); otherwise, including when it is missing, 600
                    // seconds is assumed.
                    _tokenUntilUtc = DateTime.UtcNow.AddSeconds(seconds > 60 ? seconds - 30 : 600);
                }
                return token;
            }
        }

        /// <summary>Both: giden ve gelen ayrı sorgulanıp birleştirilir; en yeni belge üstte.</summary>
        public static async Task<List<EInvoiceDocumentRow>> QueryInvoicesAsync(DateTime begin, DateTime end, EBelgeDirection direction)
        {
            var rows = new List<EInvoiceDocumentRow>();
            // Both directions run one after another, outgoing first; if either call throws, no
            // rows are returned.
            if (direction == EBelgeDirection.Both || direction == EBelgeDirection.Outgoing)
                rows.AddRange(await QueryOneAsync(begin, end, "OUTGOING").ConfigureAwait(false));
            if (direction == EBelgeDirection.Both || direction == EBelgeDirection.Incoming)
                rows.AddRange(await QueryOneAsync(begin, end, "INCOMING").ConfigureAwait(false));
            // Rows without a date carry DateTime.MinValue, so they sort to the bottom.
            return rows.OrderByDescending(r => r.SortDate).ToList();
        }

        private static async Task<List<EInvoiceDocumentRow>> QueryOneAsync(DateTime begin, DateTime end, string dir)
        {
            string token = await GetTokenAsync().ConfigureAwait(false);
            // Only the date part is sent, formatted invariantly, so a time of day in begin or end
            // does not narrow the range.
            string url = ActiveBaseUrl + "/api/v1/invoices?direction=" + dir
                + "&startDate=" + begin.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                + "&endDate=" + end.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            using (var req = new HttpRequestMessage(HttpMethod.Get, url))
            {
                req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                using (HttpResponseMessage resp = await Http.SendAsync(req).ConfigureAwait(false))
                {
                    string text = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // A 401 drops the cached token before EnsureOk throws, so the next query logs
                    // in again instead of reusing a rejected token.
                    if ((int)resp.StatusCode == 401)
                        lock (TokenLock) { _token = null; }
                    EnsureOk(resp, text, "e-Belge fatura listesi");
                    return ParseInvoices(text, dir == "INCOMING");
                }
            }
        }

        private static async Task<string> GetTokenAsync()
        {
            // The settings are read outside the lock; login happens after the lock is released,
            // because await is not allowed inside a lock.
            string key = ActiveBaseUrl + "|" + (PosPaymentSettings.Get("ODEAL_EBELGE_USER") ?? "").Trim();
            lock (TokenLock)
            {
                if (_token != null && _tokenKey == key && DateTime.UtcNow < _tokenUntilUtc)
                    return _token;
            }
            return await LoginAsync(null, null, null).ConfigureAwait(false);
        }

        internal static List<EInvoiceDocumentRow> ParseInvoices(string json, bool incoming)
        {
            var list = new List<EInvoiceDocumentRow>();
            // Blank input gives an empty list; invalid JSON throws out of this method.
            JToken root = string.IsNullOrWhiteSpace(json) ? null : JToken.Parse(json);
            JArray arr = root as JArray;
            // An array root is used directly; otherwise the first of these property names that
            // holds an array is used, with exact-case lookup.
            if (arr == null && root is JObject ro)
                arr = new[] { "content", "invoices", "data", "items", "result" }.Select(n => ro[n] as JArray).FirstOrDefault(a => a != null);
            if (arr == null) return list;
            // The amount text uses Turkish grouping, e.g. 1234.5 → "1.234,50 ₺".
            CultureInfo tr = CultureInfo.GetCultureInfo("tr-TR");
            foreach (JObject inv in arr.OfType<JObject>())
            {
                DateTime? date = Date(inv, "issueDate", "invoiceDate", "date", "createdDate");
                double amount = Num(inv, "payableAmount", "totalAmount", "grandTotal", "amount");
                string number = Str(inv, "invoiceNumber", "documentNumber", "number");
                string party = incoming ? Str(inv, "senderName", "supplierName", "sender") : Str(inv, "receiverName", "customerName", "receiver");
                string status = Str(inv, "status", "documentStatus");
                // Incoming rows show the sender and outgoing rows the receiver. Reference falls
                // back from ettn/uuid to the invoice number. The whole invoice object is kept as
                // indented JSON for the receipt builder.
                list.Add(new EInvoiceDocumentRow
                {
                    Provider = "Ödeal e-Belge",
                    Reference = Str(inv, "ettn", "uuid") ?? number ?? "",
                    DateText = date.HasValue ? date.Value.ToString("dd.MM.yyyy HH:mm") : "",
                    Amount = amount,
                    AmountText = amount.ToString("N2", tr) + " ₺",
                    Status = string.IsNullOrWhiteSpace(status) ? "-" : status,
                    PaymentStatus = incoming ? "Gelen" : "Giden",
                    DocumentStatus = string.IsNullOrWhiteSpace(number) ? "Belge yok" : number,
                    InvoiceNumber = number ?? "",
                    InvoicePdfUrl = Str(inv, "pdfUrl", "invoicePdfUrl") ?? "",
                    InvoiceEttn = Str(inv, "ettn", "uuid") ?? "",
                    InvoiceQrUrl = Str(inv, "qrUrl", "invoiceQrUrl") ?? "",
                    Detail = (Str(inv, "profile", "type", "invoiceType") ?? "") + (string.IsNullOrWhiteSpace(party) ? "" : " · " + party),
                    FullJson = inv.ToString(Formatting.Indented),
                    SortDate = date ?? DateTime.MinValue
                });
            }
            return list;
        }

        /// <summary>
        /// The message is chosen in order: a readable text for an HTML error page, then the JSON
        /// message/error/detail field, then the trimmed raw body, always prefixed with the
        /// operation and status code.
        /// </summary>
        private static void EnsureOk(HttpResponseMessage resp, string text, string operation)
        {
            if (resp.IsSuccessStatusCode) return;
            string msg = ApiResponseParseHelper.FriendlyHtmlBodyMessage(text, operation);
            if (msg == null)
            {
                JObject o = null;
                // An unparseable body leaves o null, and Str then returns null so the raw text is
                // shown.
                try { o = ParseObject(text); } catch { }
                msg = operation + " HTTP " + (int)resp.StatusCode + ": " + (Str(o, "message", "error", "detail") ?? (text ?? "").Trim());
            }
            throw new InvalidOperationException(msg);
        }

        /// <summary>
        /// A value wrapped in angle brackets, like "&lt;EBELGE_API_USER&gt;", is treated as a
        /// placeholder and not as a real credential.
        /// </summary>
        private static bool IsReal(string v)
        {
            if (string.IsNullOrWhiteSpace(v)) return false;
            v = v.Trim();
            return !(v.StartsWith("<") && v.EndsWith(">"));
        }

        private static JObject ParseObject(string text)
        {
            // Blank text or a non-object root gives an empty object; invalid JSON still throws.
            return string.IsNullOrWhiteSpace(text) ? new JObject() : (JToken.Parse(text) as JObject ?? new JObject());
        }

        /// <summary>
        /// Names are matched case-insensitively and tried in order; null, object, array and blank
        /// values are skipped, so the first scalar with text wins, returned trimmed.
        /// </summary>
        internal static string Str(JObject o, params string[] names)
        {
            if (o == null) return null;
            foreach (string n in names)
            {
                JToken t = o.GetValue(n, StringComparison.OrdinalIgnoreCase);
                if (t != null && t.Type != JTokenType.Null && t.Type != JTokenType.Object && t.Type != JTokenType.Array && !string.IsNullOrWhiteSpace(t.ToString()))
                    return t.ToString().Trim();
            }
            return null;
        }

        internal static double Num(JObject o, params string[] names)
        {
            double d;
            string s = Str(o, names);
            // The comma is turned into a dot so "12,5" and "12.5" both read as 12.5; a missing or
            // unparseable value gives 0, which callers treat as absent.
            return s != null && double.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        /// <summary>
        /// Native date tokens are returned as they are. Strings are parsed invariantly and taken as
        /// local time when they carry no offset. An unparseable candidate falls through to the next
        /// name.
        /// </summary>
        private static DateTime? Date(JObject o, params string[] names)
        {
            foreach (string n in names)
            {
                JToken t = o.GetValue(n, StringComparison.OrdinalIgnoreCase);
                if (t == null || t.Type == JTokenType.Null) continue;
                if (t.Type == JTokenType.Date) return t.Value<DateTime>();
                DateTime d;
                if (DateTime.TryParse(t.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out d)) return d;
            }
            return null;
        }
    }
}
