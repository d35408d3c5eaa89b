/*
 * Reads typed values out of client JSON bodies and query dictionaries, using lenient matching and
 * fallbacks instead of errors. Every body accessor goes through Find, which tries the given keys
 * in order. Missing keys, JSON nulls and unparsable text return a default rather than throwing.
 * StringList and IntList accept several shapes of bulk-id payload and reduce them to a flat list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace MelsaFen.MobileBridge
{
    /// <summary>
    /// İstemci gövdelerinden alan okuma. Anahtarlar sırayla denenir; tam eşleşme yoksa büyük/küçük harf
    /// gözetmeden eşlenir (ek kasa gövdeyi camelCase yazar: SALESPRICE → "salesprice").
    /// </summary>
    internal static class BridgeJsonHelper
    {
        private static JToken Find(JObject o, string[] keys)
        {
            if (o == null || keys == null) return null;
            foreach (var k in keys)
            {
                // Tries the exact key first, then a case-insensitive match. A key holding JSON
                // null counts as missing, so with keys ("price","amount") and body
                // {"price":null,"amount":5} the result is 5.
                var t = o[k] ?? o.GetValue(k, StringComparison.OrdinalIgnoreCase);
                if (t != null && t.Type != JTokenType.Null) return t;
            }
            return null;
        }

        /// <summary>Bulunamazsa boş metin.</summary>
        public static string Str(JObject o, params string[] keys)
        {
            var t = Find(o, keys);
            // Non-string tokens come back as their JSON text; for example, the number 12 gives
            // "12".
            return t == null ? "" : t.ToString();
        }

        public static int Int(JObject o, params string[] keys)
        {
            return Int(o, 0, keys);
        }

        public static int Int(JObject o, int def, params string[] keys)
        {
            var t = Find(o, keys);
            if (t == null) return def;
            // Booleans map to 1 or 0; other values are parsed as a double and truncated toward
            // zero, so "3.9" gives 3 and "-2.5" gives -2.
            if (t.Type == JTokenType.Boolean) return (bool)t ? 1 : 0;
            double d;
            return double.TryParse(t.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? (int)d : def;
        }

        public static double Dbl(JObject o, params string[] keys)
        {
            return Dbl(o, 0d, keys);
        }

        /// <summary>Sayı metin gelirse önce nokta, olmazsa Türkçe virgül ondalığı denenir.</summary>
        public static double Dbl(JObject o, double def, params string[] keys)
        {
            var t = Find(o, keys);
            if (t == null) return def;
            if (t.Type == JTokenType.Float || t.Type == JTokenType.Integer) return t.Value<double>();
            var s = t.ToString().Trim();
            double d;
            if (double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d)) return d;
            return double.TryParse(s, NumberStyles.Any, CultureInfo.GetCultureInfo("tr-TR"), out d) ? d : def;
        }

        /// <summary>Bulunamaz veya çözülemezse şimdiki zaman.</summary>
        public static DateTime Date(JObject o, params string[] keys)
        {
            var t = Find(o, keys);
            // The fallback is DateTime.Now in local time, so a missing or bad date cannot be told
            // apart from the current moment.
            if (t == null) return DateTime.Now;
            if (t.Type == JTokenType.Date) return t.Value<DateTime>();
            DateTime d;
            // RoundtripKind keeps the kind given in the text, so a trailing Z yields a UTC value
            // and text without an offset yields an unspecified one.
            return DateTime.TryParse(t.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out d)
                ? d
                : DateTime.Now;
        }

        /// <summary>Sorgu parametresi; yoksa null.</summary>
        public static string Query(Dictionary<string, string> query, params string[] keys)
        {
            if (query == null || keys == null) return null;
            foreach (var k in keys)
            {
                string v;
                if (query.TryGetValue(k, out v)) return v;
                var hit = query.FirstOrDefault(p => string.Equals(p.Key, k, StringComparison.OrdinalIgnoreCase));
                // An unmatched search returns a default pair whose Key is null, which is how "no
                // case-insensitive match" is detected; a found key can still return a null value.
                if (hit.Key != null) return hit.Value;
            }
            return null;
        }

        /// <summary>
        /// Toplu işlem listesi: düz dizi, ya da nesnenin ilk dizi alanı ("barcodes", "ids", …).
        /// Nesne elemanlarında barcode/id alanı alınır.
        /// </summary>
        public static List<string> StringList(JToken body)
        {
            var arr = body as JArray;
            var obj = body as JObject;
            if (arr == null && obj != null)
                arr = obj.Properties().Select(p => p.Value).OfType<JArray>().FirstOrDefault();
            var list = new List<string>();
            if (arr == null) return list;
            foreach (var t in arr)
            {
                var o = t as JObject;
                // Example: [" 7 ", {"id":"9"}, null] gives ["7","9"]. Objects contribute their
                // barcode, id or code, nulls and blanks are dropped, and values are trimmed.
                var s = o != null ? Str(o, "barcode", "id", "code") : t.Type == JTokenType.Null ? "" : t.ToString();
                if (!string.IsNullOrWhiteSpace(s)) list.Add(s.Trim());
            }
            return list;
        }

        public static List<int> IntList(JToken body)
        {
            var list = new List<int>();
            foreach (var s in StringList(body))
            {
                int v;
                // Entries that are not plain integers, such as "7.5" or "x", are dropped without
                // error.
                if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v)) list.Add(v);
            }
            return list;
        }
    }
}
