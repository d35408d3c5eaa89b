/*
 * Validates a scanned barcode string: a blank input, or any input containing one of the
 * blacklisted words or characters (compared case-insensitively after trimming), is rejected. A
 * hyphen is tolerated only after an "RST-" prefix.
 */
using System;
using System.Linq;

namespace MelsaFen.utils
{
    class BarcodeFiltering
    {
        static string[] blacklist = {"HTTP", "WWW", "TPSŞ", "COM",
            "..", "'", "/", "\\", "┼", "}", "{", "[", "]", "~", "`", "!", "@", "#", "$", "^", "&", "*", "(", ")", "-", "+", "\"", "=", "|", ":", ";", "<", ">","?"};

        public static bool checkBarcode(string barcode)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(barcode)) return false;
                var normalized = barcode.Trim().ToUpperInvariant();
                // RST- ile başlayan kodlarda tireye izin verilir.
                var allowHyphen = normalized.StartsWith("RST-");
                foreach (var item in blacklist)
                {
                    // For example, "RST-123" skips the hyphen check and passes, while "AB-12"
                    // returns false.
                    if (allowHyphen && item == "-")
                        continue;
                    if (normalized.Contains(item))
                        return false;
                }
                return true;
            }
            catch
            {
                // Any unexpected error counts as an invalid barcode.
                return false;
            }
        }
    }
}
