/*
 * Stores Token sale references per transaction id in a market file and a restaurant file, keyed by
 * the id as a string, with every read and write under one static lock. Before any market access,
 * an older single-file store is copied once into the market file. Each LoadMap call records in a
 * shared static flag whether it failed. Save checks that flag right after loading, inside the same
 * lock, and refuses to overwrite an unreadable file. ListInDateRange widens the requested range to
 * whole local days and compares in UTC.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using MelsaFen.Business;

namespace MelsaFen.utils
{
    /// <summary>
    /// Algınan Token satışına ait cloud sale-barcode ve fiş bilgisi (iade/raporda çakışma yok).
    /// Pazar ve Restoran/BO için ayrı dosya: token_sale_refs_market.json / token_sale_refs_restaurant.json.
    /// </summary>
    public sealed class TokenSaleRefEntry
    {
        public string BasketId { get; set; }
        public bool IsHub { get; set; }
        public string WireBasketJson { get; set; }
        public string CloudBasketJson { get; set; }
        public string ReceiptNo { get; set; }
        public double TotalAmount { get; set; }
        public bool IsCard { get; set; }
        public DateTime SavedUtc { get; set; }
        public string RestOrderId { get; set; }
        public string Scope { get; set; }
    }

    public static class TokenSaleRefStore
    {
        private static readonly object Gate = new object();
        /// <summary>
        /// Set before the copy is attempted, so migration runs at most once per process even when
        /// the copy throws.
        /// </summary>
        private static bool _legacyMigrated;
        /// <summary>
        /// Reset by every LoadMap call, so it only describes the load that ran just before it,
        /// inside the same lock.
        /// </summary>
        private static bool _lastLoadFailed;

        private static string PathFor(TokenRefScope scope)
        {
            string appBase = AppDomain.CurrentDomain.BaseDirectory;
            return scope == TokenRefScope.Restaurant
                ? Path.Combine(appBase, "token_sale_refs_restaurant.json")
                : Path.Combine(appBase, "token_sale_refs_market.json");
        }

        private static string LegacyPath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "token_sale_refs.json");
        }

        private static void EnsureLegacyMigrated()
        {
            if (_legacyMigrated)
                return;
            _legacyMigrated = true;
            try
            {
                string legacy = LegacyPath();
                string market = PathFor(TokenRefScope.Market);
                // Does nothing when there is no legacy file or a market file already exists, so
                // existing market data is never overwritten; the legacy file itself is left in
                // place.
                if (!File.Exists(legacy) || File.Exists(market))
                    return;
                File.Copy(legacy, market);
            }
            catch {}
        }

        public static void Save(TokenRefScope scope, long transactionId, TokenSaleRefEntry entry)
        {
            // Non-positive ids, a null entry or a blank BasketId are ignored without any signal.
            if (transactionId <= 0L || entry == null || string.IsNullOrWhiteSpace(entry.BasketId))
                return;

            entry.Scope = scope == TokenRefScope.Restaurant ? "restaurant" : "market";
            lock (Gate)
            {
                // Migration runs before the market read, so the first access already sees the
                // legacy data.
                if (scope == TokenRefScope.Market)
                    EnsureLegacyMigrated();
                Dictionary<string, TokenSaleRefEntry> map = LoadMap(scope);
                if (_lastLoadFailed)
                {
                    // The store could not be read; writing now would replace its existing contents.
                    try { Logger.Error("TokenSaleRefStore.Save", scope + ": store could not be read, entry not saved"); } catch {}
                    return;
                }
                // Saving the same transaction id again replaces the earlier entry; SavedUtc is
                // stored as the caller set it.
                map[transactionId.ToString()] = entry;
                WriteMap(scope, map);
            }
        }

        public static TokenSaleRefEntry Get(TokenRefScope scope, long transactionId)
        {
            if (transactionId <= 0L)
                return null;
            lock (Gate)
            {
                if (scope == TokenRefScope.Market)
                    EnsureLegacyMigrated();
                Dictionary<string, TokenSaleRefEntry> map = LoadMap(scope);
                TokenSaleRefEntry e;
                return map.TryGetValue(transactionId.ToString(), out e) ? e : null;
            }
        }

        /// <summary>Önce Pazar, sonra Restoran — iade çakışmasını böler.</summary>
        public static TokenSaleRefEntry GetForRefundLookup(long transactionId)
        {
            // Market is checked first, so when both files hold the id the restaurant entry is
            // never returned.
            TokenSaleRefEntry e = Get(TokenRefScope.Market, transactionId);
            if (e != null)
                return e;
            return Get(TokenRefScope.Restaurant, transactionId);
        }

        public static string GetBasketId(TokenRefScope scope, long transactionId)
        {
            TokenSaleRefEntry e = Get(scope, transactionId);
            return e != null ? e.BasketId : null;
        }

        public static List<KeyValuePair<long, TokenSaleRefEntry>> ListInDateRange(DateTime beginLocal, DateTime endLocal)
        {
            List<KeyValuePair<long, TokenSaleRefEntry>> list = new List<KeyValuePair<long, TokenSaleRefEntry>>();
            // Times of day are dropped. For example, a begin of 14:30 becomes local midnight of
            // that day, and an end of 09:00 becomes the last tick of its day; both are then
            // converted to UTC.
            DateTime beginUtc = beginLocal.Date.ToUniversalTime();
            DateTime endUtc = endLocal.Date.AddDays(1).AddTicks(-1).ToUniversalTime();

            foreach (TokenRefScope scope in new[] { TokenRefScope.Market, TokenRefScope.Restaurant })
            {
                Dictionary<string, TokenSaleRefEntry> map;
                // The lock covers only the load. The filtering below works on the map just read,
                // so other callers are not held up.
                lock (Gate)
                {
                    if (scope == TokenRefScope.Market)
                        EnsureLegacyMigrated();
                    map = LoadMap(scope);
                }
                foreach (KeyValuePair<string, TokenSaleRefEntry> kv in map)
                {
                    long tid;
                    // Keys that do not parse as a long are skipped.
                    if (!long.TryParse(kv.Key, out tid) || kv.Value == null)
                        continue;
                    DateTime savedUtc = kv.Value.SavedUtc;
                    // Entries with no SavedUtc are listed whatever the range.
                    if (savedUtc == default(DateTime))
                    {
                        list.Add(new KeyValuePair<long, TokenSaleRefEntry>(tid, kv.Value));
                        continue;
                    }
                    // Non-UTC kinds are relabelled as UTC without shifting the clock value.
                    DateTime s = savedUtc.Kind == DateTimeKind.Utc ? savedUtc : DateTime.SpecifyKind(savedUtc, DateTimeKind.Utc);
                    // Both bounds are inclusive.
                    if (s < beginUtc || s > endUtc)
                        continue;
                    list.Add(new KeyValuePair<long, TokenSaleRefEntry>(tid, kv.Value));
                }
            }
            return list;
        }

        private static Dictionary<string, TokenSaleRefEntry> LoadMap(TokenRefScope scope)
        {
            string path = PathFor(scope);
            // Cleared before the attempt, so a successful load, or a missing file, reports no
            // failure.
            _lastLoadFailed = false;
            try
            {
                if (!File.Exists(path))
                    return new Dictionary<string, TokenSaleRefEntry>();
                string json = File.ReadAllText(path);
                return JsonConvert.DeserializeObject<Dictionary<string, TokenSaleRefEntry>>(json)
                       ?? new Dictionary<string, TokenSaleRefEntry>();
            }
            catch
            {
                _lastLoadFailed = true;
                return new Dictionary<string, TokenSaleRefEntry>();
            }
        }

        private static void WriteMap(TokenRefScope scope, Dictionary<string, TokenSaleRefEntry> map)
        {
            try
            {
                File.WriteAllText(PathFor(scope), JsonConvert.SerializeObject(map, Formatting.Indented));
            }
            catch (Exception ex)
            {
                // The logging call is wrapped too, so a logging failure cannot escape WriteMap or
                // the lock in Save.
                try { Logger.Error("TokenSaleRefStore.WriteMap", scope + ": " + ex.Message); } catch {}
            }
        }
    }
}
