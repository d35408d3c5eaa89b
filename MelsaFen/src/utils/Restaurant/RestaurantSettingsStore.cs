/*
 * Stores string values as database settings through DBOperations, split into 140-character chunks
 * under key__0, key__1 and so on, with the chunk count under key__N. A per-process cache holds
 * whole values and ignores key case. Load answers from the cache when it can; otherwise it
 * reassembles the chunks, or falls back to a single setting under the bare key when no count
 * exists. Save and Delete write through to the database and then drop the cached entry, so the
 * next Load rereads it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MelsaFen.utils.Restaurant
{
    public static class RestaurantSettingsStore
    {
        private const int ChunkSize = 140;
        private static readonly object CacheGate = new object();
        /// <summary>
        /// The lock guards only this dictionary; database reads and writes happen outside it.
        /// </summary>
        private static readonly Dictionary<string, string> Cache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static string Load(string key)
        {
            if (string.IsNullOrEmpty(key)) return "";
            lock (CacheGate)
                if (Cache.TryGetValue(key, out var hit)) return hit ?? "";

            var db = new DBOperations();
            string json;
            // No count means the value is stored as one setting under the bare key, and a count
            // that is not a positive number yields an empty value.
            var countRaw = db.GetSetting(key + "__N");
            if (string.IsNullOrWhiteSpace(countRaw))
            {
                json = db.GetSetting(key) ?? "";
            }
            else if (!int.TryParse(countRaw, out int n) || n <= 0)
            {
                json = "";
            }
            else
            {
                var sb = new StringBuilder(n * ChunkSize);
                for (int i = 0; i < n; i++)
                    sb.Append(db.GetSetting(key + "__" + i.ToString(CultureInfo.InvariantCulture)) ?? "");
                json = sb.ToString();
            }
            lock (CacheGate)
                Cache[key] = json ?? "";
            return json ?? "";
        }

        public static void Save(string key, string value)
        {
            if (string.IsNullOrEmpty(key)) return;
            value = value ?? "";
            var db = new DBOperations();

            // Var olan tek-kayıt şemasındaki eski anahtarı temizle (mükerrer kalmasın).
            try { db.DeleteSetting(key); } catch { }

            // The previous chunk count is needed to remove chunks the new value no longer uses.
            int oldCount = 0;
            try { int.TryParse(db.GetSetting(key + "__N") ?? "0", out oldCount); }
            catch { oldCount = 0; }

            // An empty value still writes one empty chunk; a 300-character value gives n = 3, with
            // chunks of 140, 140 and 20 characters.
            int n = value.Length == 0 ? 1 : (int)Math.Ceiling(value.Length / (double)ChunkSize);
            for (int i = 0; i < n; i++)
            {
                int start = i * ChunkSize;
                int len = Math.Min(ChunkSize, value.Length - start);
                string part = len > 0 ? value.Substring(start, len) : "";
                db.UpdateSetting(key + "__" + i.ToString(CultureInfo.InvariantCulture), part);
            }
            // If the old value had 5 chunks and the new one has 3, chunks 3 and 4 are deleted
            // here.
            for (int i = n; i < oldCount; i++)
            {
                try { db.DeleteSetting(key + "__" + i.ToString(CultureInfo.InvariantCulture)); } catch { }
            }
            db.UpdateSetting(key + "__N", n.ToString(CultureInfo.InvariantCulture));
            // The cache entry is removed rather than replaced, so the next Load reassembles the
            // value from the database.
            Invalidate(key);
        }

        public static void Invalidate(string key = null)
        {
            lock (CacheGate)
            {
                // A null or empty key clears the whole cache.
                if (string.IsNullOrEmpty(key)) { Cache.Clear(); return; }
                Cache.Remove(key);
            }
        }

        public static void Delete(string key)
        {
            if (string.IsNullOrEmpty(key)) return;
            var db = new DBOperations();
            try { db.DeleteSetting(key); } catch { }
            int n;
            // Chunks and the count are removed only when a positive count is stored; the
            // single-setting key is deleted either way.
            if (int.TryParse(db.GetSetting(key + "__N") ?? "0", out n) && n > 0)
            {
                for (int i = 0; i < n; i++)
                    try { db.DeleteSetting(key + "__" + i.ToString(CultureInfo.InvariantCulture)); } catch { }
                try { db.DeleteSetting(key + "__N"); } catch { }
            }
            Invalidate(key);
        }
    }
}
