/*
 * Keeps per-user lists of favorite and recently asked questions in a JSON file under local
 * application data. Every public call reloads the whole file, and every change writes the whole
 * file back, so there is no in-memory copy. Both lists are newest-first, deduplicated
 * case-insensitively after trimming, and capped in length. Read failures fall back to empty lists
 * and write failures are silently ignored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace MelsaFen.Analytics
{
    /// <summary>Sık sorular ve son sorular — PC başına cihaz yerelinde JSON (ağ paylaşımı/DB gerektirmez).</summary>
    internal static class AnalyticsPrefs
    {
        /// <summary>
        /// Serialized shape of the JSON file; either list may be null after deserialization, and
        /// Load replaces a null with an empty list.
        /// </summary>
        private sealed class PrefsFile
        {
            public List<string> Favorites { get; set; }
            public List<string> Recent { get; set; }
        }

        /// <summary>
        /// Adding past a cap drops the oldest entries from the end. With 12 favorites, a new one
        /// goes to the front and the twelfth is removed.
        /// </summary>
        private const int MaxFavorites = 12;
        private const int MaxRecent = 8;

        /// <summary>
        /// The directory is created on every access (a no-op if it exists), so the first Save can
        /// write without further checks.
        /// </summary>
        private static string FilePath
        {
            get
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TrendPOS");
                Directory.CreateDirectory(dir);
                return Path.Combine(dir, "analytics-prefs.json");
            }
        }

        public static List<string> GetFavorites(DBOperations dbo)
        {
            // Load always fills both lists, so the null fallback here is only defensive.
            return Load().Favorites ?? new List<string>();
        }

        public static List<string> GetRecent(DBOperations dbo)
        {
            return Load().Recent ?? new List<string>();
        }

        public static void AddFavorite(DBOperations dbo, string question)
        {
            string q = Normalize(question);
            // Blank or whitespace-only questions are ignored.
            if (q.Length == 0) return;
            PrefsFile file = Load();
            List<string> all = file.Favorites ?? new List<string>();
            // Re-adding an existing question moves it to the front with the new casing, e.g.
            // ["a","B"] plus "b" gives ["b","a"].
            all.RemoveAll(x => string.Equals(x, q, StringComparison.OrdinalIgnoreCase));
            all.Insert(0, q);
            if (all.Count > MaxFavorites) all = all.Take(MaxFavorites).ToList();
            file.Favorites = all;
            Save(file);
        }

        public static void RemoveFavorite(DBOperations dbo, string question)
        {
            // There is no blank check here, so a blank question just rewrites the file unchanged.
            string q = Normalize(question);
            PrefsFile file = Load();
            List<string> all = file.Favorites ?? new List<string>();
            all.RemoveAll(x => string.Equals(x, q, StringComparison.OrdinalIgnoreCase));
            file.Favorites = all;
            Save(file);
        }

        public static bool IsFavorite(DBOperations dbo, string question)
        {
            string q = Normalize(question);
            // Reads the file on every call.
            List<string> all = GetFavorites(dbo);
            return all.Any(x => string.Equals(x, q, StringComparison.OrdinalIgnoreCase));
        }

        public static void PushRecent(DBOperations dbo, string question)
        {
            string q = Normalize(question);
            // Recent entries are also rejected when longer than 200 characters after trimming;
            // favorites have no length limit.
            if (q.Length == 0 || q.Length > 200) return;
            PrefsFile file = Load();
            List<string> all = file.Recent ?? new List<string>();
            all.RemoveAll(x => string.Equals(x, q, StringComparison.OrdinalIgnoreCase));
            all.Insert(0, q);
            if (all.Count > MaxRecent) all = all.Take(MaxRecent).ToList();
            file.Recent = all;
            Save(file);
        }

        private static string Normalize(string q)
        {
            return (q ?? "").Trim();
        }

        private static PrefsFile Load()
        {
            try
            {
                // A missing file yields empty lists, and nothing is written until a change calls
                // Save.
                if (!File.Exists(FilePath)) return new PrefsFile { Favorites = new List<string>(), Recent = new List<string>() };
                string json = File.ReadAllText(FilePath);
                // JSON text of "null" deserializes to null, which is replaced by an empty
                // instance.
                PrefsFile p = JsonConvert.DeserializeObject<PrefsFile>(json) ?? new PrefsFile();
                if (p.Favorites == null) p.Favorites = new List<string>();
                if (p.Recent == null) p.Recent = new List<string>();
                return p;
            }
            catch
            {
                // After any read or parse error the caller sees empty lists, so the next Save
                // replaces the file with only the new content.
                return new PrefsFile { Favorites = new List<string>(), Recent = new List<string>() };
            }
        }

        private static void Save(PrefsFile file)
        {
            // Write errors are swallowed, so the change is lost without the caller being told.
            try
            {
                string json = JsonConvert.SerializeObject(file ?? new PrefsFile(), Formatting.Indented);
                File.WriteAllText(FilePath, json);
            }
            catch
            {
            }
        }
    }
}
