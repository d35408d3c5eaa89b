/*
 * Keeps a reference record for each Hugin sale in one of two JSON files in the application folder,
 * one per scope, keyed by the transaction id written as a string. Each call reads the whole file.
 * Save writes the whole map back, and only if the read succeeded. All file access happens under
 * one static lock, so calls within this process do not interleave. Refund lookup tries market,
 * then restaurant, and the date listing merges both files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using MelsaFen.Business;

namespace MelsaFen.utils
{
    /// <summary>
    /// EFT-POS / ödeme servisi olmayan satışlarda Hugin bağlantı belgesi (fractionSale referansı).
    /// TPV çevrimiçi değilken iade—çoklu basket referansları bu dosyadan okunur.
    /// </summary>
    public sealed class HuginSaleRefEntry
    {
        public string DocumentId { get; set; }
        public string ReceiptNo { get; set; }
        public long EftTransactionId { get; set; }
        public double TotalAmount { get; set; }
        public bool IsCard { get; set; }
        public DateTime SavedUtc { get; set; }
        public string RestOrderId { get; set; }
        public string Scope { get; set; }
    }

    public static class HuginSaleRefStore
    {
        private static readonly object Gate = new object();

        private static string PathFor(TokenRefScope scope)
        {
            string appBase = AppDomain.CurrentDomain.BaseDirectory;
            return scope == TokenRefScope.Restaurant
                ? Path.Combine(appBase, "hugin_sale_refs_restaurant.json")
                : Path.Combine(appBase, "hugin_sale_refs_market.json");
        }

        public static void Save(TokenRefScope scope, long transactionId, HuginSaleRefEntry entry)
        {
            // Non-positive ids, a null entry or a blank DocumentId are ignored without any signal
            // to the caller.
            if (transactionId <= 0L || entry == null || string.IsNullOrWhiteSpace(entry.DocumentId))
                return;

            // Scope is overwritten from the argument, so the stored label always matches the file
            // the entry lands in.
            entry.Scope = scope == TokenRefScope.Restaurant ? "restaurant" : "market";
            // A caller-supplied SavedUtc is kept; only an unset value is stamped with the current
            // time.
            if (entry.SavedUtc == default(DateTime))
                entry.SavedUtc = DateTime.UtcNow;

            lock (Gate)
            {
                bool loaded;
                Dictionary<string, HuginSaleRefEntry> map = LoadMap(scope, out loaded);
                // If the file exists but could not be read or parsed, saving stops here. Writing
                // would otherwise replace the file with a map holding only this entry.
                if (!loaded)
                    return;
                // Saving the same transaction id again replaces the earlier entry.
                map[transactionId.ToString()] = entry;
                WriteMap(scope, map);
            }
        }

        public static HuginSaleRefEntry Get(TokenRefScope scope, long transactionId)
        {
            if (transactionId <= 0L)
                return null;
            lock (Gate)
            {
                Dictionary<string, HuginSaleRefEntry> map = LoadMap(scope);
                HuginSaleRefEntry e;
                return map.TryGetValue(transactionId.ToString(), out e) ? e : null;
            }
        }

        public static HuginSaleRefEntry GetForRefundLookup(long transactionId)
        {
            // Market wins: if both files hold the id, the restaurant entry is never returned.
            return Get(TokenRefScope.Market, transactionId) ?? Get(TokenRefScope.Restaurant, transactionId);
        }

        public static List<KeyValuePair<string, HuginSaleRefEntry>> ListInDateRange(DateTime begin, DateTime end)
        {
            List<KeyValuePair<string, HuginSaleRefEntry>> list = new List<KeyValuePair<string, HuginSaleRefEntry>>();
            lock (Gate)
            {
                AppendInRange(list, TokenRefScope.Market, begin, end);
                AppendInRange(list, TokenRefScope.Restaurant, begin, end);
            }
            return list;
        }

        private static void AppendInRange(
            List<KeyValuePair<string, HuginSaleRefEntry>> list,
            TokenRefScope scope,
            DateTime begin,
            DateTime end)
        {
            foreach (KeyValuePair<string, HuginSaleRefEntry> kv in LoadMap(scope))
            {
                HuginSaleRefEntry e = kv.Value;
                if (e == null)
                    continue;
                // An entry with no SavedUtc is treated as saved at begin, so it is listed whenever
                // begin is not after end. UTC-kind times are shifted to local time, and other
                // kinds are compared as they are.
                DateTime savedLocal = e.SavedUtc == default(DateTime)
                    ? begin
                    : e.SavedUtc.Kind == DateTimeKind.Utc
                        ? e.SavedUtc.ToLocalTime()
                        : e.SavedUtc;
                // Both ends are inclusive.
                if (savedLocal >= begin && savedLocal <= end)
                    list.Add(kv);
            }
        }

        private static Dictionary<string, HuginSaleRefEntry> LoadMap(TokenRefScope scope)
        {
            bool loaded;
            return LoadMap(scope, out loaded);
        }

        private static Dictionary<string, HuginSaleRefEntry> LoadMap(TokenRefScope scope, out bool loaded)
        {
            // A missing file counts as loaded and yields an empty map; only an exception clears
            // the flag.
            loaded = true;
            try
            {
                string path = PathFor(scope);
                if (!File.Exists(path))
                    return new Dictionary<string, HuginSaleRefEntry>(StringComparer.Ordinal);
                string json = File.ReadAllText(path);
                return JsonConvert.DeserializeObject<Dictionary<string, HuginSaleRefEntry>>(json)
                    ?? new Dictionary<string, HuginSaleRefEntry>(StringComparer.Ordinal);
            }
            catch
            {
                loaded = false;
                return new Dictionary<string, HuginSaleRefEntry>(StringComparer.Ordinal);
            }
        }

        private static void WriteMap(TokenRefScope scope, Dictionary<string, HuginSaleRefEntry> map)
        {
            try
            {
                // Any write exception is discarded, so Save cannot tell the caller whether the
                // entry reached disk.
                File.WriteAllText(PathFor(scope), JsonConvert.SerializeObject(map, Formatting.Indented));
            }
            catch
            {
            }
        }
    }
}
