/*
 * Keeps a per-category button style (two colors and a gradient flag) in a static cache, filled
 * lazily from one JSON string in the restaurant settings store and written back whole on each
 * change. Get reads through the cache and falls back to a rotating eight-color palette for ids
 * with no stored style. Set and SaveAll replace the cache before persisting. BuildBrush turns a
 * style into a frozen WPF brush, and InvalidateCache forces the next read to reload.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;
using Newtonsoft.Json;
using MelsaFen.Business;

namespace MelsaFen.utils.Restaurant
{
    /// <summary>Per-category button style persisted through the restaurant settings store.</summary>
    public static class RestaurantCategoryStyleStore
    {
        public sealed class CatStyle
        {
            public string Color1 { get; set; } = "#3B82F6";
            public string Color2 { get; set; } = "#1D4ED8";
            public bool Gradient { get; set; } = true;
        }

        private const string Key = "REST_CAT_COLORS";
        /// <summary>
        /// Null means not loaded yet; LoadAll hands out this same instance, so edits to the
        /// returned map change the cache directly.
        /// </summary>
        private static Dictionary<int, CatStyle> _cache;

        public static Dictionary<int, CatStyle> LoadAll()
        {
            // Once created, the cache is returned even if the load failed partway, so a bad read
            // stays empty or partial until InvalidateCache runs.
            if (_cache != null) return _cache;
            _cache = new Dictionary<int, CatStyle>();
            try
            {
                string raw = RestaurantSettingsStore.Load(Key);
                if (string.IsNullOrWhiteSpace(raw)) return _cache;
                // JSON object keys are strings, so ids are stored as invariant-culture text and
                // parsed back to int here.
                var dict = JsonConvert.DeserializeObject<Dictionary<string, CatStyle>>(raw);
                if (dict == null) return _cache;
                foreach (var kv in dict)
                {
                    // Entries with non-numeric keys or null values are dropped without a log
                    // entry.
                    if (int.TryParse(kv.Key, NumberStyles.Integer, CultureInfo.InvariantCulture, out int id) && kv.Value != null)
                        _cache[id] = kv.Value;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("RestaurantCategoryStyleStore.Load", ex.Message);
            }
            return _cache;
        }

        public static CatStyle Get(int catId)
        {
            if (LoadAll().TryGetValue(catId, out var st) && st != null) return st;
            // Example: catId -3 with no stored style gets palette entry 3.
            return DefaultForIndex(Math.Abs(catId));
        }

        public static void Set(int catId, CatStyle style)
        {
            // Non-positive ids are never stored, though Get still answers them with a palette
            // default.
            if (catId <= 0 || style == null) return;
            var all = LoadAll();
            all[catId] = style;
            SaveAll(all);
        }

        public static void SaveAll(Dictionary<int, CatStyle> map)
        {
            // A null map becomes an empty one, which is then saved as "{}".
            _cache = map ?? new Dictionary<int, CatStyle>();
            var outMap = new Dictionary<string, CatStyle>();
            foreach (var kv in _cache)
                outMap[kv.Key.ToString(CultureInfo.InvariantCulture)] = kv.Value;
            string json = JsonConvert.SerializeObject(outMap, Formatting.None);
            RestaurantSettingsStore.Save(Key, json);
        }

        public static void InvalidateCache() => _cache = null;

        public static CatStyle DefaultForIndex(int index)
        {
            var palette = new[]
            {
                Tuple.Create("#3B82F6", "#1D4ED8"),
                Tuple.Create("#10B981", "#047857"),
                Tuple.Create("#F59E0B", "#B45309"),
                Tuple.Create("#EF4444", "#B91C1C"),
                Tuple.Create("#8B5CF6", "#6D28D9"),
                Tuple.Create("#06B6D4", "#0E7490"),
                Tuple.Create("#EC4899", "#BE185D"),
                Tuple.Create("#84CC16", "#4D7C0F")
            };
            // Example: index 10 gives 10 % 8 = 2, the third color pair.
            var p = palette[Math.Abs(index) % palette.Length];
            return new CatStyle { Color1 = p.Item1, Color2 = p.Item2, Gradient = true };
        }

        public static Brush BuildBrush(CatStyle style, bool selected)
        {
            Color c1 = ParseColor(style?.Color1, Color.FromRgb(59, 130, 246));
            Color c2 = ParseColor(style?.Color2, Color.FromRgb(29, 78, 216));
            if (!selected)
            {
                // Unselected buttons get alpha 238 of 255, slightly see-through, so the selected
                // one looks stronger.
                c1 = Color.FromArgb(238, c1.R, c1.G, c1.B);
                c2 = Color.FromArgb(238, c2.R, c2.G, c2.B);
            }
            if ((style != null && !style.Gradient) || c1 == c2)
            {
                var solid = new SolidColorBrush(c1);
                // Freezing makes the brush immutable, so WPF can share it across threads without
                // copying.
                solid.Freeze();
                return solid;
            }
            var br = new LinearGradientBrush(c1, c2, 135);
            br.Freeze();
            return br;
        }

        public static Color ParseColor(string hex, Color fallback)
        {
            if (string.IsNullOrWhiteSpace(hex)) return fallback;
            try
            {
                string h = hex.Trim();
                // Accepts bare hex such as "3B82F6"; any text the converter rejects yields the
                // fallback color.
                if (!h.StartsWith("#")) h = "#" + h;
                return (Color)ColorConverter.ConvertFromString(h);
            }
            catch { return fallback; }
        }

        /// <summary>
        /// Writes only RGB, so the alpha that BuildBrush sets is not kept.
        /// </summary>
        public static string ToHex(Color c) => $"#{c.R:X2}{c.G:X2}{c.B:X2}";
    }
}
