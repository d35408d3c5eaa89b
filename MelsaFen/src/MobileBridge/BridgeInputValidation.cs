/*
 * Checks user-supplied barcodes, search text and usernames against character whitelists. Blank
 * input is handled differently: barcodes and usernames require content, while empty search text is
 * accepted. SanitizeSearchOrEmpty has three outcomes: "" for blank input, null for rejected input,
 * and the trimmed text otherwise.
 */
using System;
using System.Text.RegularExpressions;

namespace MelsaFen.MobileBridge
{
    /// <summary>
    /// SQL metin düzeyinde birleştirilmiyor; ek olarak whitelist.
    /// </summary>
    internal static class BridgeInputValidation
    {
        /// <summary>
        /// Accepts letters and digits of any script plus '-', '_', '.' and '/', from 1 to 64
        /// characters. The anchors make the whole string match the pattern.
        /// </summary>
        private static readonly Regex BarcodeOk = new Regex(@"^[\p{L}\p{N}\-_./]{1,64}$", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        private static readonly Regex SearchOk = new Regex(@"^[\p{L}\p{N}\s\-_./+*&]{0,80}$", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        private static readonly Regex UsernameOk = new Regex(@"^[\p{L}\p{N}\-_@.]{1,64}$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public static bool IsSafeBarcode(string barcode)
        {
            if (string.IsNullOrWhiteSpace(barcode)) return false;
            string t = barcode.Trim();
            if (t.IndexOf('\'') >= 0 || t.IndexOf('"') >= 0 || t.IndexOf(';') >= 0) return false;
            return BarcodeOk.IsMatch(t);
        }

        public static bool IsSafeSearch(string search)
        {
            if (string.IsNullOrEmpty(search)) return true;
            // The length is checked before any trimming. Through SanitizeSearchOrEmpty the limit
            // applies to the trimmed text, and for a direct caller it applies to the raw input.
            if (search.Length > 80) return false;
            // "--" is rejected even though a single '-' is allowed, so "a-b" passes and "a--b"
            // does not.
            if (search.IndexOf('\'') >= 0 || search.IndexOf('"') >= 0 || search.IndexOf(';') >= 0 || search.IndexOf("--", StringComparison.Ordinal) >= 0)
                return false;
            return SearchOk.IsMatch(search);
        }

        public static bool IsSafeUsername(string username)
        {
            if (string.IsNullOrWhiteSpace(username)) return false;
            return UsernameOk.IsMatch(username.Trim());
        }

        public static string SanitizeSearchOrEmpty(string search)
        {
            if (string.IsNullOrWhiteSpace(search)) return "";
            string t = search.Trim();
            // null signals rejection, unlike "", which means no search filter. Callers must test
            // for null.
            if (!IsSafeSearch(t)) return null;
            return t;
        }
    }
}
