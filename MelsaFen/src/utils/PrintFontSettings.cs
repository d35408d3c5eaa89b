/*
 * Caches the receipt print settings read from the settings store (header, body and footer font
 * sizes and characters per line) and formats money amounts for receipts. Each property loads
 * lazily: reading one whose cache is empty calls Load, which refills all four at once, and
 * Invalidate empties them so the next read picks up saved changes. Missing or out-of-range values
 * fall back to the defaults, and any failure while loading sets all four to defaults.
 */
using MelsaFen.Business;

namespace MelsaFen.utils
{
    /// <summary>
    /// Yazdırma çıktısı için body/footer/header font ayarlarını
    /// DB'den yükler; Ayarlar'da change yapılırsa Invalidate ile yeniden yüklenir.
    /// </summary>
    public static class PrintFontSettings
    {
        // Varsayılan
        public const int DEFAULT_HEADER_SIZE = 10;
        public const int DEFAULT_BODY_SIZE = 8;
        public const int DEFAULT_FOOTER_SIZE = 12;
        public const int DEFAULT_CHAR_PER_LINE = 32;

        private static int? _headerFontSize;
        private static int? _bodyFontSize;
        private static int? _footerFontSize;
        private static int? _charPerLine;

        /// <summary>
        /// GetValueOrDefault matters only if Load left the field empty; after a normal or failed
        /// Load the cached value is returned as is.
        /// </summary>
        public static int HeaderFontSize { get { if (!_headerFontSize.HasValue) Load(); return _headerFontSize.GetValueOrDefault(DEFAULT_HEADER_SIZE); } }
        public static int BodyFontSize { get { if (!_bodyFontSize.HasValue) Load(); return _bodyFontSize.GetValueOrDefault(DEFAULT_BODY_SIZE); } }
        public static int FooterFontSize { get { if (!_footerFontSize.HasValue) Load(); return _footerFontSize.GetValueOrDefault(DEFAULT_FOOTER_SIZE); } }
        public static int CharPerLine { get { if (!_charPerLine.HasValue) Load(); return _charPerLine.GetValueOrDefault(DEFAULT_CHAR_PER_LINE); } }

        /// <summary>Ayarları veritabanından yeniden yükle.</summary>
        public static void Load()
        {
            try
            {
                // A new DBOperations is created on each load and the four reads run in sequence,
                // so an exception on any of them lands in the catch and resets every value,
                // including ones already read.
                var dbo = new DBOperations();
                _headerFontSize = ParseOrDefault(dbo.GetSetting("PRINT_HEADER_FONTSIZE"), DEFAULT_HEADER_SIZE);
                _bodyFontSize = ParseOrDefault(dbo.GetSetting("PRINT_BODY_FONTSIZE"), DEFAULT_BODY_SIZE);
                _footerFontSize = ParseOrDefault(dbo.GetSetting("PRINT_FOOTER_FONTSIZE"), DEFAULT_FOOTER_SIZE);
                _charPerLine = ParseOrDefault(dbo.GetSetting("PRINT_CHAR_PER_LINE"), DEFAULT_CHAR_PER_LINE, int.MaxValue);
            }
            catch
            {
                _headerFontSize = DEFAULT_HEADER_SIZE;
                _bodyFontSize = DEFAULT_BODY_SIZE;
                _footerFontSize = DEFAULT_FOOTER_SIZE;
                _charPerLine = DEFAULT_CHAR_PER_LINE;
            }
        }

        /// <summary>Ayarlar modülü kaydedildiğinde çağırın, bir sonraki erişimde yeniden yüklensin.</summary>
        public static void Invalidate()
        {
            _headerFontSize = null;
            _bodyFontSize = null;
            _footerFontSize = null;
            _charPerLine = null;
        }

        /// <summary>
        /// Font-size overload with an upper bound of 30, so a stored "50" for PRINT_HEADER_FONTSIZE
        /// falls back to 10 and a "3" for PRINT_BODY_FONTSIZE falls back to 8.
        /// </summary>
        private static int ParseOrDefault(string value, int defaultValue)
        {
            return ParseOrDefault(value, defaultValue, 30);
        }

        private static int ParseOrDefault(string value, int defaultValue, int maxValue)
        {
            if (string.IsNullOrEmpty(value)) return defaultValue;
            int result;
            // Font sizes use the 4..30 range; CharPerLine only needs to be at least 4. For example,
            // a stored "40" for PRINT_CHAR_PER_LINE yields 40.
            if (int.TryParse(value, out result) && result >= 4 && result <= maxValue)
                return result;
            return defaultValue;
        }

        /// <summary>
        /// Yazdırma fiş çıktısı için tutar formatlama: Türkiye kültürü (tr-TR), ondalık virgüllü.
        /// Örnek: 60,45
        /// </summary>
        public static string FormatReceiptMoney(double value)
        {
            // N2 with tr-TR groups thousands with '.' and uses ',' for decimals, so 1234.5 becomes
            // "1.234,50".
            return value.ToString("N2", System.Globalization.CultureInfo.GetCultureInfo("tr-TR"));
        }
    }
}
