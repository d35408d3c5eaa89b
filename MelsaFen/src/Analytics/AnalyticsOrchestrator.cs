/*
 * Answers analysis questions for the UI. Ask routes free text to an intent using the session
 * memory, Drill builds a category or product intent directly, and both go through RunIntent.
 * RunIntent returns a cached response younger than 45 seconds or runs AnalyticsExecutors, then
 * updates the session memory and the recent-question list kept by AnalyticsPrefs. Failures come
 * back as AnalyticsResponse.Fail rather than as exceptions. The memory's last kind and date window
 * carry context from one question to the next, which is how drills reuse the previous range.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using MelsaFen.DataAccess;

namespace MelsaFen.Analytics
{
    /// <summary>
    /// Local, deterministic data-analysis engine ("Analiz" panel).
    /// Single entry point used by the UI. Falls back to MainPOS DataService when remote.
    /// </summary>
    public sealed class AnalyticsOrchestrator
    {
        private readonly DBOperations _dbo;
        /// <summary>
        /// Per-instance state that the intent router and Drill read and only RememberIntent writes.
        /// </summary>
        private readonly AnalyticsSessionMemory _memory = new AnalyticsSessionMemory();
        /// <summary>
        /// Keyed by the SHA1 hex of the intent's fields, and holds only successful responses.
        /// </summary>
        private readonly Dictionary<string, CacheEntry> _cache = new Dictionary<string, CacheEntry>(StringComparer.Ordinal);
        private static readonly TimeSpan CacheTtl = TimeSpan.FromSeconds(45);

        private sealed class CacheEntry
        {
            public AnalyticsResponse Response;
            public DateTime Utc;
        }

        public AnalyticsOrchestrator(DBOperations dbo)
        {
            // A null argument falls back to a new DBOperations, so members never see a null
            // instance.
            _dbo = dbo ?? new DBOperations();
        }

        public AnalyticsSessionMemory Memory { get { return _memory; } }
        public DBOperations Db { get { return _dbo; } }

        /// <summary>
        /// Builds a fresh list of ten questions on every read. The two stock questions are inserted
        /// at positions 4 and 5, ahead of the month-comparison question, with wording chosen by
        /// whether stock quantities appear to be tracked.
        /// </summary>
        public IList<string> SuggestedQuestions
        {
            get
            {
                var qs = new List<string>
                {
                    "Bugün işler nasıl?",
                    "Son 30 günün cirosunu grafikle göster",
                    "En çok satan 10 ürün",
                    "En çok kazandıran kategori hangisi?",
                    "Geçen aya göre neden düştüm?",
                    "Saatlik satış dağılımı",
                    "Zarar eden ürünler",
                    "Son 12 ay satış trendi"
                };
                bool tracks = false;
                // Any failure in the stock evaluation falls back to the non-tracking wording.
                try { tracks = AnalyticsStockUsage.Evaluate().TracksStock; } catch { }
                if (tracks)
                {
                    qs.Insert(4, "Hangi ürünlerin stoğu bitecek?");
                    qs.Insert(5, "Ne sipariş vermeliyim?");
                }
                else
                {
                    qs.Insert(4, "Ne sipariş vermeliyim?");
                    qs.Insert(5, "Stok durumu nasıl? (satış hızına göre)");
                }
                return qs;
            }
        }

        public IList<string> FavoriteQuestions
        {
            get { return AnalyticsPrefs.GetFavorites(_dbo); }
        }

        public IList<string> RecentQuestions
        {
            get { return AnalyticsPrefs.GetRecent(_dbo); }
        }

        /// <summary>
        /// An existing favorite is removed, otherwise the question is added.
        /// </summary>
        public void ToggleFavorite(string question)
        {
            if (AnalyticsPrefs.IsFavorite(_dbo, question))
                AnalyticsPrefs.RemoveFavorite(_dbo, question);
            else
                AnalyticsPrefs.AddFavorite(_dbo, question);
        }

        public bool IsFavorite(string question)
        {
            return AnalyticsPrefs.IsFavorite(_dbo, question);
        }

        /// <summary>
        /// A null or blank question is routed as "", and any exception from routing or execution
        /// becomes a Fail response carrying the message.
        /// </summary>
        public AnalyticsResponse Ask(string question)
        {
            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                string q = (question ?? "").Trim();
                AnalyticsIntent intent = AnalyticsIntentRouter.Route(q, _memory);
                return RunIntent(intent, q, sw);
            }
            catch (Exception ex)
            {
                return AnalyticsResponse.Fail("Analiz sırasında hata: " + ex.Message);
            }
        }

        /// <summary>Follow-up from a drill chip (category or product).</summary>
        public AnalyticsResponse Drill(AnalyticsDrillTarget target)
        {
            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                if (target == null || string.IsNullOrWhiteSpace(target.Key))
                    return AnalyticsResponse.Fail("Drill hedefi boş.");

                // With no earlier successful question, the drill covers the last 30 days up to
                // now. Otherwise it reuses the previous window.
                DateTime start = _memory.LastStart != default(DateTime) ? _memory.LastStart : DateTime.Today.AddDays(-30);
                DateTime end = _memory.LastEnd != default(DateTime) ? _memory.LastEnd : DateTime.Now;
                var intent = new AnalyticsIntent
                {
                    Start = start,
                    End = end,
                    TopN = 15,
                    ChartHint = "bar",
                    Confidence = 1,
                    FilterKey = target.Key,
                    RawQuestion = "drill:" + target.Kind + ":" + target.Key
                };

                // Kind is matched case-insensitively against "category" and "product", and
                // anything else fails before running.
                string k = (target.Kind ?? "").ToLowerInvariant();
                if (k == "category")
                    intent.Kind = AnalyticsIntentKind.CategoryDrill;
                else if (k == "product")
                    intent.Kind = AnalyticsIntentKind.ProductDrill;
                else
                    return AnalyticsResponse.Fail("Bilinmeyen drill türü: " + target.Kind);

                // The "↘" prefix marks a drill label, which RunIntent uses to keep drills out of
                // the recent-question list.
                string label = "↘ " + (target.Label ?? target.Key);
                return RunIntent(intent, label, sw);
            }
            catch (Exception ex)
            {
                return AnalyticsResponse.Fail("Drill hatası: " + ex.Message);
            }
        }

        private AnalyticsResponse RunIntent(AnalyticsIntent intent, string questionForPrefs, Stopwatch sw)
        {
            string cacheKey = BuildCacheKey(intent);
            CacheEntry hit;
            // An entry is reused only while younger than 45 seconds. An expired entry stays until
            // it is replaced or pruned.
            if (_cache.TryGetValue(cacheKey, out hit) && (DateTime.UtcNow - hit.Utc) < CacheTtl && hit.Response != null)
            {
                // A copy is returned so the new timing and the "(önbellek)" suffix are not added
                // to the stored response. Chart, Table and the other reference members are still
                // shared with it.
                AnalyticsResponse cached = CloneShallow(hit.Response);
                cached.ElapsedMs = sw.ElapsedMilliseconds;
                cached.Summary = cached.Summary + "  (önbellek)";
                RememberIntent(intent, questionForPrefs);
                if (!string.IsNullOrEmpty(questionForPrefs) && !questionForPrefs.StartsWith("↘"))
                    AnalyticsPrefs.PushRecent(_dbo, questionForPrefs);
                return cached;
            }

            // Elapsed time comes from the caller's stopwatch, so for Ask it includes routing time.
            AnalyticsResponse response = AnalyticsExecutors.Execute(_dbo, intent);
            response.ElapsedMs = sw.ElapsedMilliseconds;

            // Memory changes only on success, so a failed question does not move the window a
            // later drill uses.
            if (response.Ok)
                RememberIntent(intent, questionForPrefs);

            // Recent questions are recorded even when the answer failed, but not for Help intents
            // or drill labels.
            if (!string.IsNullOrEmpty(questionForPrefs) && intent.Kind != AnalyticsIntentKind.Help &&
                !questionForPrefs.StartsWith("↘"))
                AnalyticsPrefs.PushRecent(_dbo, questionForPrefs);

            if (response.Ok)
            {
                _cache[cacheKey] = new CacheEntry { Response = response, Utc = DateTime.UtcNow };
                // Above 32 entries, expired ones are dropped. If that is not enough, the whole
                // cache is cleared.
                if (_cache.Count > 32)
                    PruneCache();
            }

            return response;
        }

        private void RememberIntent(AnalyticsIntent intent, string questionForPrefs)
        {
            // Help and Unknown intents leave memory unchanged.
            if (intent.Kind != AnalyticsIntentKind.Help && intent.Kind != AnalyticsIntentKind.Unknown)
            {
                if (intent.Kind == AnalyticsIntentKind.CategoryDrill ||
                    intent.Kind == AnalyticsIntentKind.ProductDrill)
                {
                    // A drill sets the last kind only when none is stored yet: category drills
                    // count as PeriodRevenue and product drills as TopProducts. Otherwise the
                    // earlier kind is kept for follow-ups.
                    if (_memory.LastKind == AnalyticsIntentKind.Unknown)
                        _memory.LastKind = intent.Kind == AnalyticsIntentKind.CategoryDrill
                            ? AnalyticsIntentKind.PeriodRevenue
                            : AnalyticsIntentKind.TopProducts;
                }
                else
                {
                    // A comparison keeps the previous kind so follow-ups refer to the same metric.
                    // With no previous kind, it becomes PeriodRevenue.
                    _memory.LastKind = intent.Kind == AnalyticsIntentKind.PeriodCompare
                        ? (_memory.LastKind != AnalyticsIntentKind.Unknown ? _memory.LastKind : AnalyticsIntentKind.PeriodRevenue)
                        : intent.Kind;
                }
                // Drills also write the window back, though it is the one they already took from
                // memory, unless memory was empty.
                _memory.LastStart = intent.Start;
                _memory.LastEnd = intent.End;
                // The label is just the enum name of the intent kind.
                _memory.LastMetricLabel = intent.Kind.ToString();
                if (!string.IsNullOrEmpty(questionForPrefs))
                    _memory.LastQuestion = questionForPrefs;
            }
        }

        private void PruneCache()
        {
            DateTime now = DateTime.UtcNow;
            var remove = new List<string>();
            foreach (KeyValuePair<string, CacheEntry> kv in _cache)
            {
                if ((now - kv.Value.Utc) > CacheTtl)
                    remove.Add(kv.Key);
            }
            foreach (string k in remove)
                _cache.Remove(k);
            if (_cache.Count > 32)
                _cache.Clear();
        }

        /// <summary>
        /// Dates use the round-trip "o" format, so intents that differ by even a tick get separate
        /// entries. RawQuestion is not part of the key, so different wordings routed to the same
        /// intent share one entry. The 20-byte hash becomes a 40-character lowercase hex string.
        /// </summary>
        private static string BuildCacheKey(AnalyticsIntent intent)
        {
            string raw = string.Format("{0}|{1:o}|{2:o}|{3}|{4}|{5:o}|{6:o}|{7}",
                intent.Kind, intent.Start, intent.End, intent.TopN, intent.ChartHint,
                intent.CompareStart, intent.CompareEnd, intent.FilterKey ?? "");
            using (SHA1 sha = SHA1.Create())
            {
                byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes(raw));
                var sb = new StringBuilder(h.Length * 2);
                foreach (byte b in h)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Copies member references only, so lists and chart objects are the same instances as in
        /// the original.
        /// </summary>
        private static AnalyticsResponse CloneShallow(AnalyticsResponse r)
        {
            return new AnalyticsResponse
            {
                Ok = r.Ok,
                Error = r.Error,
                Summary = r.Summary,
                Chart = r.Chart,
                Table = r.Table,
                Insights = r.Insights,
                Actions = r.Actions,
                IntentId = r.IntentId,
                ElapsedMs = r.ElapsedMs,
                DrillTargets = r.DrillTargets
            };
        }
    }
}
