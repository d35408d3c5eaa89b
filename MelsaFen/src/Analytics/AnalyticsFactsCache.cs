using System;
using System.Collections.Generic;
using System.Linq;
using MelsaFen.DataAccess;
using MelsaFen.utils;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.Analytics
{
    /// <summary>Offline cache for raw sales rows by date range (per mode). Shared across Analiz modules.</summary>
    internal static class AnalyticsFactsCache
    {
        private static readonly object Gate = new object();
        private static readonly Dictionary<string, Entry> Map = new Dictionary<string, Entry>(StringComparer.Ordinal);
        private static readonly TimeSpan Ttl = TimeSpan.FromSeconds(90);

        private sealed class Entry
        {
            public List<ReportSalesDimension> Facts;
            public DateTime Utc;
        }

        public static List<ReportSalesDimension> GetOrLoad(DBOperations dbo, DateTime start, DateTime end)
        {
            string mode = RestaurantMode.IsRestaurantMode ? "R" : "M";
            // The key includes the mode, so restaurant and market rows for the same range never
            // share an entry; times are cut to the minute, so calls within one minute share one
            // load.
            string key = string.Format("{0}|{1:yyyyMMddHHmm}|{2:yyyyMMddHHmm}", mode, start, end);
            lock (Gate)
            {
                Entry e;
                if (Map.TryGetValue(key, out e) && (DateTime.UtcNow - e.Utc) < Ttl && e.Facts != null)
                    return e.Facts;
            }
            // The load runs outside the lock, so two callers can both miss and both load; the
            // later write wins, and the result is the same data either way.
            // Only a receipt's lines are kept: the account movements GetSalesFact appends carry
            // receipt 0, which the sales report does not count as a receipt either.
            List<ReportSalesDimension> fresh = (dbo.GetSalesFact(start, end, -1, -1, -1, "", -1, -1)
                                               ?? new List<ReportSalesDimension>()).Where(f => f.TRANSACTIONID != 0).ToList();
            lock (Gate)
            {
                Map[key] = new Entry { Facts = fresh, Utc = DateTime.UtcNow };
                // The size bound of 24 is checked only on insert, so expired entries can sit in
                // the map until it grows past that.
                if (Map.Count > 24)
                    PruneUnlocked();
            }
            return fresh;
        }

        /// <summary>Clear after mutations (new sale, void, restore).</summary>
        public static void Clear()
        {
            lock (Gate) Map.Clear();
        }

        /// <summary>
        /// Must be called with Gate held; it mutates Map directly.
        /// </summary>
        private static void PruneUnlocked()
        {
            DateTime now = DateTime.UtcNow;
            var stale = new List<string>();
            foreach (KeyValuePair<string, Entry> kv in Map)
            {
                if ((now - kv.Value.Utc) > Ttl)
                    stale.Add(kv.Key);
            }
            foreach (string k in stale)
                Map.Remove(k);
            // If more than 24 entries are still fresh after expired ones are dropped, everything
            // is cleared instead of evicting selectively.
            if (Map.Count > 24)
                Map.Clear();
        }
    }
}
