/*
 * Keeps an in-memory table of exchange rates, each stored as the number of Turkish lira one unit
 * of a currency is worth, and uses it to convert amounts to and from lira. EnsureFreshAsync
 * decides whether the table is older than an hour and, if so, calls RefreshAsync. RefreshAsync
 * tries the TCMB daily XML feed first and the Frankfurter JSON API second. Each source builds a
 * complete new dictionary that replaces the old one in a single step under _lock, together with
 * the fetch time and source name. The table is left untouched when both sources fail. Both
 * downloads go through HttpGetAsync, which never throws and reports every failure or timeout as a
 * null result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MelsaFen.Business;

namespace MelsaFen.utils.Restaurant
{
    /// <summary>
    /// TCMB gunluk doviz kuru yardimcisi (1 saatlik cache).
    /// TCMB erisilemezse Frankfurter yedek kaynak olarak kullanilir.
    /// Kur "1 birim = X TRY" formatinda tutulur (today.xml satis icin ForexSelling).
    /// </summary>
    public static class ExchangeRateHelper
    {
        /// <summary>
        /// Guards _rates, _lastFetch and _lastSource. The dictionary is only swapped for a new one
        /// under this lock and is never edited in place, so a reader holding the lock sees a
        /// consistent set.
        /// </summary>
        private static readonly object _lock = new object();
        private static Dictionary<string, double> _rates = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// MinValue means nothing has been fetched yet. Together with an empty _rates, this makes
        /// the first EnsureFreshAsync call go to the network.
        /// </summary>
        private static DateTime _lastFetch = DateTime.MinValue;
        private static string _lastSource = "";
        private static readonly TimeSpan CacheLifetime = TimeSpan.FromHours(1);

        /// <summary>Son cekilen kur tarihi.</summary>
        public static DateTime LastFetch { get { lock (_lock) return _lastFetch; } }
        /// <summary>
        /// Holds "TCMB" or "Frankfurter" after a successful refresh, and is empty before one.
        /// </summary>
        public static string LastSource { get { lock (_lock) return _lastSource; } }
        /// <summary>Tum TRY kurlari. 1 USD = rates["USD"] TL.</summary>
        public static Dictionary<string, double> CurrentRates { get { lock (_lock) return new Dictionary<string, double>(_rates, StringComparer.OrdinalIgnoreCase); } }

        /// <summary>
        /// Only looks up the cache and never triggers a download. Callers that need current data
        /// should await EnsureFreshAsync first.
        /// </summary>
        public static bool TryGet(string currency, out double rateToTry)
        {
            lock (_lock)
            {
                // A null currency is looked up as an empty string so the dictionary does not
                // throw; codes are matched case-insensitively.
                return _rates.TryGetValue(currency ?? "", out rateToTry);
            }
        }

        /// <summary>Verilen TRY tutari, hedef paraya cevrilir (orn. 100 TL → 2.85 USD).</summary>
        public static bool TryConvertFromTry(double tryAmount, string targetCurrency, out double convertedAmount)
        {
            convertedAmount = 0;
            // A missing code and a non-positive rate are both reported as failure, which prevents
            // a division by zero below.
            if (!TryGet(targetCurrency, out double rate) || rate <= 0) return false;
            // Dividing lira by the lira price of one unit gives foreign units. For example, 100
            // TRY at a USD rate of 35 gives about 2.857 USD.
            convertedAmount = tryAmount / rate;
            return true;
        }

        /// <summary>Farkli para birimindeki tutar TL'ye cevrilir.</summary>
        public static bool TryConvertToTry(double foreignAmount, string sourceCurrency, out double tryAmount)
        {
            tryAmount = 0;
            if (!TryGet(sourceCurrency, out double rate) || rate <= 0) return false;
            // For example, 10 USD at a rate of 35 gives 350 TRY.
            tryAmount = foreignAmount * rate;
            return true;
        }

        /// <summary>Cache yenile (1 saatte bir / force=true ile her zaman).</summary>
        public static async Task<bool> EnsureFreshAsync(bool force = false)
        {
            // The time and count are copied out under the lock so the age check below runs without
            // holding it during the network call.
            DateTime lastLocal;
            int count;
            lock (_lock)
            {
                lastLocal = _lastFetch;
                count = _rates.Count;
            }
            // A cache filled at 10:00 is reused until 11:00 local time. An empty cache always
            // refreshes, even inside that hour.
            if (!force && count > 0 && (DateTime.Now - lastLocal) < CacheLifetime)
                return true;

            // Returns false only when both sources fail; the previous rates then stay in place and
            // the next call tries again.
            return await RefreshAsync().ConfigureAwait(false);
        }

        private static async Task<bool> RefreshAsync()
        {
            // ── 1) TCMB ──
            try
            {
                var xmlBytes = await HttpGetAsync("https://www.tcmb.gov.tr/kurlar/today.xml", 8000).ConfigureAwait(false);
                if (xmlBytes != null && xmlBytes.Length > 0)
                {
                    var doc = new XmlDocument();
                    // Removes a leading byte order mark left in the decoded text, because
                    // XmlDocument.LoadXml rejects content that has one.
                    var xml = StripBom(Encoding.UTF8.GetString(xmlBytes));
                    doc.LoadXml(xml);
                    var ratesFromTcmb = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
                    var nodes = doc.SelectNodes("/Tarih_Date/Currency");
                    if (nodes != null)
                    {
                        foreach (XmlNode node in nodes)
                        {
                            // Uses the Kod attribute and falls back to CurrencyCode; nodes with
                            // neither are skipped.
                            string code = node.Attributes?["Kod"]?.Value ?? node.Attributes?["CurrencyCode"]?.Value;
                            if (string.IsNullOrEmpty(code)) continue;
                            var sell = node.SelectSingleNode("ForexSelling")?.InnerText;
                            var buy = node.SelectSingleNode("ForexBuying")?.InnerText;
                            // ForexSelling is preferred, and ForexBuying is used only when the
                            // selling price is blank.
                            var val = !string.IsNullOrWhiteSpace(sell) ? sell : buy;
                            if (string.IsNullOrWhiteSpace(val)) continue;
                            // Invariant culture is needed because the feed uses '.' as the decimal
                            // point, which a Turkish system culture would misread.
                            if (!double.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out double r)) continue;
                            // Unit tells how many currency units the price covers. A missing,
                            // unparsable or non-positive value is treated as 1.
                            if (!double.TryParse(node.SelectSingleNode("Unit")?.InnerText ?? "1", NumberStyles.Any, CultureInfo.InvariantCulture, out double u) || u <= 0)
                                u = 1;
                            // Normalises the price to one unit. For example, a price of 25.0
                            // quoted for a Unit of 100 is stored as 0.25.
                            ratesFromTcmb[code] = r / u;
                        }
                    }
                    // A document that yields no usable rates counts as a failure and falls through
                    // to the backup source.
                    if (ratesFromTcmb.Count > 0)
                    {
                        lock (_lock)
                        {
                            _rates = ratesFromTcmb;
                            _lastFetch = DateTime.Now;
                            _lastSource = "TCMB";
                        }
                        Logger.Info("ExchangeRate.TCMB", $"Cekildi: {ratesFromTcmb.Count} para birimi · USD={(ratesFromTcmb.ContainsKey("USD") ? ratesFromTcmb["USD"].ToString("0.0000", CultureInfo.InvariantCulture) : "?")}");
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Network, XML and parse errors are logged and then fall through to the backup
                // source rather than failing the refresh.
                Logger.Error("ExchangeRate.TCMB", ex.Message);
            }

            // ── 2) Frankfurter (yedek) - api.frankfurter.app/latest?from=TRY ──
            try
            {
                // Asks for rates from TRY to eight fixed codes, so after a fallback only the codes
                // returned for those are in the table.
                var fankBytes = await HttpGetAsync("https://api.frankfurter.app/latest?from=TRY&to=USD,EUR,GBP,CHF,RUB,SAR,AED,QAR", 8000).ConfigureAwait(false);
                if (fankBytes != null && fankBytes.Length > 0)
                {
                    var json = Encoding.UTF8.GetString(fankBytes);
                    var token = JObject.Parse(json);
                    var ratesObj = token["rates"] as JObject;
                    if (ratesObj != null)
                    {
                        var ofRates = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
                        foreach (var prop in ratesObj.Properties())
                        {
                            // Frankfurter quotes how much foreign currency one lira buys, which is
                            // the inverse of the TCMB form.
                            var foreignPerTry = prop.Value.Value<double>();   // 1 TRY = X yabanci para biriminde
                            // Zero and negative values are skipped so the inversion cannot divide
                            // by zero. For example, 0.025 becomes 40 TRY per unit.
                            if (foreignPerTry > 0)
                                ofRates[prop.Name] = 1.0 / foreignPerTry;     // 1 yabanci = 1/X TL
                        }
                        if (ofRates.Count > 0)
                        {
                            lock (_lock)
                            {
                                _rates = ofRates;
                                _lastFetch = DateTime.Now;
                                _lastSource = "Frankfurter";
                            }
                            Logger.Info("ExchangeRate.Frankfurter", $"Yedek kaynak kullanildi: {ofRates.Count} para birimi");
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ExchangeRate.Frankfurter", ex.Message);
            }

            // Reached when both sources failed or produced no rates; _lastFetch stays unchanged.
            return false;
        }

        private static string StripBom(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            // 0xFEFF is the Unicode byte order mark character.
            return s[0] == 0xFEFF ? s.Substring(1) : s;
        }

        /// <summary>Zaman asimli HttpWebRequest sarimi; hata veya zaman asiminda null doner.</summary>
        private static Task<byte[]> HttpGetAsync(string url, int timeoutMs)
        {
            // Bridges the callback-based HttpWebRequest API to a Task. Every path finishes it with
            // TrySetResult, so the first outcome wins and later attempts do nothing.
            var tcs = new TaskCompletionSource<byte[]>();
            try
            {
                // Both call sites pass their URL through this lookup with the same
                // EXCHANGE_RATE_SOURCE_URL key before the request is built.
                url = LicenseHelper.ServerUrl("EXCHANGE_RATE_SOURCE_URL", url);
                // Adds TLS 1.2 to the process-wide set of allowed protocols, which also affects
                // every other request in the process.
                System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "GET";
                req.UserAgent = "MelsaFen/Restaurant (Windows)";
                req.Accept = "*/*";
                req.AllowAutoRedirect = true;
                req.Timeout = timeoutMs;
                req.ReadWriteTimeout = timeoutMs;
                req.KeepAlive = false;
                req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

                // HttpWebRequest.Timeout does not govern BeginGetResponse, so a thread-pool wait
                // on the operation's handle acts as a watchdog. It fires once after timeoutMs plus
                // 2000 ms if the response has not completed.
                ThreadPool.RegisterWaitForSingleObject(req.BeginGetResponse(iar =>
                {
                    try
                    {
                        // Reads the whole body into memory before completing the task. The reads
                        // are bounded by ReadWriteTimeout.
                        using (var resp = (HttpWebResponse)req.EndGetResponse(iar))
                        using (var s = resp.GetResponseStream())
                        using (var ms = new MemoryStream())
                        {
                            if (s != null) s.CopyTo(ms);
                            tcs.TrySetResult(ms.ToArray());
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("ExchangeRate.Http", url + " err=" + ex.Message);
                        // Errors, including the one raised after an Abort from the watchdog,
                        // resolve the task with null instead of faulting it.
                        tcs.TrySetResult(null);
                    }
                }, null).AsyncWaitHandle, (state, timedOut) =>
                {
                    if (timedOut)
                    {
                        // Aborting makes the pending EndGetResponse throw. The catch above then
                        // tries to complete the already finished task, which has no effect.
                        try { req.Abort(); } catch { }
                        Logger.Error("ExchangeRate.Http.Timeout", url);
                        tcs.TrySetResult(null);
                    }
                }, null, timeoutMs + 2000, true);
            }
            catch (Exception ex)
            {
                Logger.Error("ExchangeRate.Http.Setup", url + " err=" + ex.Message);
                // Setup failures such as an invalid URL also come back as null, so callers only
                // ever have to check the result for null.
                tcs.TrySetResult(null);
            }
            return tcs.Task;
        }
    }
}
