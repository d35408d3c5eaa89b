/*
 * Keeps label layout settings and point-of-sale device settings behind static accessors with lazy
 * in-memory caches. Label values are read from the settings store through DBOperations on the
 * first property access, clamped to fixed ranges, and kept until Invalidate clears them. Device
 * selection reads on/off flags and a store-wide primary from the same store, converts the older
 * single-integration key once per process, and lets a per-machine JSON file override the primary
 * for this PC. Payment-device key/value settings live in a second per-machine JSON file that is
 * seeded once from the store when missing, then read and written only locally.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using Newtonsoft.Json;
using MelsaFen.Business;
using MelsaFen.Component.GeneralPages;

namespace MelsaFen.utils
{
    /// <summary>
    /// Etiket boyut / biçim ayarları (TEXTSETTINGS tablosu).
    /// </summary>
    public static class LabelFontSettings
    {
        // ── Varsayılanlar ──
        public const int DEFAULT_HEADER_SIZE = 12;
        public const int DEFAULT_PRODUCT_SIZE = 10;
        public const int DEFAULT_PRICE_SIZE = 12;
        public const int DEFAULT_BARCODE_HEIGHT = 50;
        public const int DEFAULT_LABEL_WIDTH = 50;
        public const int DEFAULT_LABEL_HEIGHT = 40;
        public const int DEFAULT_TEXT_ALIGN = 0;       // 0=Left,1=Center,2=Right
        public const int DEFAULT_VERTICAL_ALIGN = 0;   // 0=Top,1=Middle,2=Bottom

        // ── Bellekteki cache ──
        private static int? _headerFontSize;
        /// <summary>
        /// Every cache field stays null until Load runs; both the success path and the catch path
        /// of Load assign all fifteen fields, so after the first property access none is null until
        /// Invalidate.
        /// </summary>
        private static int? _productFontSize;
        private static int? _priceFontSize;
        private static int? _barcodeHeight;
        private static int? _labelWidth;
        private static int? _labelHeight;
        private static bool? _showYerliUretim;
        private static int? _textAlign;       // 0=Left,1=Center,2=Right
        private static int? _verticalAlign;   // 0=Top,1=Middle,2=Bottom
        /// <summary>
        /// Load also falls back to this value when the stored orientation is missing, non-numeric
        /// or outside 0..1.
        /// </summary>
        public const int ORIENTATION_UNSET = -1; // -1: ayarlanmamış, 0 veya 1: kayıtlı yön
        private static int? _orientation;
        private static bool? _hasCustomSize;
        private static bool? _showHeader;     // LABEL_HIDE_HEADER
        private static bool? _showProduct;    // LABEL_HIDE_PRODUCT
        private static bool? _showPrice;      // LABEL_HIDE_PRICE
        private static bool? _showBarcode;    // LABEL_HIDE_BARCODE

        /// <summary>
        /// Each getter checks only its own field but triggers a full Load, which fills every field
        /// at once; the ?? fallback in each getter matches the default Load uses for that field.
        /// </summary>
        public static int HeaderFontSize { get { if (!_headerFontSize.HasValue) Load(); return _headerFontSize ?? 12; } }
        public static int ProductFontSize { get { if (!_productFontSize.HasValue) Load(); return _productFontSize ?? DEFAULT_PRODUCT_SIZE; } }
        public static int PriceFontSize { get { if (!_priceFontSize.HasValue) Load(); return _priceFontSize ?? 12; } }
        public static int BarcodeHeight { get { if (!_barcodeHeight.HasValue) Load(); return _barcodeHeight ?? 50; } }
        public static bool ShowHeader { get { if (!_showHeader.HasValue) Load(); return _showHeader ?? true; } }
        public static bool ShowProduct { get { if (!_showProduct.HasValue) Load(); return _showProduct ?? true; } }
        public static bool ShowPrice { get { if (!_showPrice.HasValue) Load(); return _showPrice ?? true; } }
        public static bool ShowBarcode { get { if (!_showBarcode.HasValue) Load(); return _showBarcode ?? true; } }
        public static int LabelWidth { get { if (!_labelWidth.HasValue) Load(); return _labelWidth ?? 50; } }
        public static int LabelHeight { get { if (!_labelHeight.HasValue) Load(); return _labelHeight ?? DEFAULT_LABEL_HEIGHT; } }
        public static bool ShowYerliUretim { get { if (!_showYerliUretim.HasValue) Load(); return _showYerliUretim ?? true; } }
        public static int TextAlign { get { if (!_textAlign.HasValue) Load(); return _textAlign ?? 0; } }
        public static int VerticalAlign { get { if (!_verticalAlign.HasValue) Load(); return _verticalAlign ?? 0; } }
        public static int Orientation { get { if (!_orientation.HasValue) Load(); return _orientation ?? ORIENTATION_UNSET; } }
        public static bool HasCustomSize { get { if (!_hasCustomSize.HasValue) Load(); return _hasCustomSize ?? false; } }

        /// <summary>
        /// Tüm ayarları yükler; hata olursa varsayılanlara döner. Lazy pattern.
        /// </summary>
        public static void Load()
        {
            // Any exception from DBOperations or GetSetting drops whatever was already parsed in
            // this block and the catch applies the full set of defaults instead.
            try
            {
                var ops = new DBOperations();
                // Font sizes are limited to an inclusive range, 6..36 here, so a stored "40" or
                // "abc" gives 12 while "7" gives 7.
                _headerFontSize   = ParseOrDefault(ops.GetSetting("LABEL_HEADER_FONTSIZE"),  12, 6, 36);
                _productFontSize  = ParseOrDefault(ops.GetSetting("LABEL_PRODUCT_FONTSIZE"),  DEFAULT_PRODUCT_SIZE, 6, 36);
                _priceFontSize    = ParseOrDefault(ops.GetSetting("LABEL_PRICE_FONTSIZE"),    12, 6, 72);
                // Barcode height accepts 8..120; values outside that range give 50.
                _barcodeHeight    = ParseOrDefault(ops.GetSetting("LABEL_BARCODE_HEIGHT"),    50, 8, 120);
                var lw = ops.GetSetting("LABEL_WIDTH");
                // HasCustomSize depends only on whether any text is stored, so a stored "200"
                // marks the size as custom even though ParseOrDefault then gives a width of 50
                // (range 30..100).
                _hasCustomSize    = !string.IsNullOrWhiteSpace(lw);
                _labelWidth       = ParseOrDefault(lw,                                        50, 30, 100);
                _labelHeight      = ParseOrDefault(ops.GetSetting("LABEL_HEIGHT"),            DEFAULT_LABEL_HEIGHT, 20, 100);
                var yu = ops.GetSetting("LABEL_YERLI_URETIM");
                // Apart from a missing or empty value, only the exact text "1" turns this on; "0"
                // or any other text turns it off.
                _showYerliUretim  = string.IsNullOrEmpty(yu) || yu == "1";   // boş ise varsayılan true
                _textAlign        = ParseOrDefault(ops.GetSetting("LABEL_TEXT_ALIGN"),      0,  0, 2);
                _verticalAlign    = ParseOrDefault(ops.GetSetting("LABEL_VERTICAL_ALIGN"), 0,  0, 2);
                // Orientation accepts only 0 or 1; a missing value or something like "2" yields
                // ORIENTATION_UNSET (-1).
                _orientation      = ParseOrDefault(ops.GetSetting("LABEL_ORIENTATION"),    ORIENTATION_UNSET, 0, 1);
                // Each part stays visible unless its hide key holds exactly "1"; a missing key
                // (null) or "0" leaves it shown.
                _showHeader       = (ops.GetSetting("LABEL_HIDE_HEADER")  != "1");
                _showProduct      = (ops.GetSetting("LABEL_HIDE_PRODUCT") != "1");
                _showPrice        = (ops.GetSetting("LABEL_HIDE_PRICE")   != "1");
                _showBarcode      = (ops.GetSetting("LABEL_HIDE_BARCODE") != "1");
            }
            catch
            {
                // These fallbacks are the same values the property getters use, so a failing store
                // behaves like an empty one.
                _headerFontSize = 12;
                _productFontSize = DEFAULT_PRODUCT_SIZE;
                _priceFontSize = 12;
                _barcodeHeight = 50;
                _labelWidth = 50;
                _labelHeight = DEFAULT_LABEL_HEIGHT;
                _showYerliUretim = true;
                _textAlign = 0;
                _verticalAlign = 0;
                _orientation = ORIENTATION_UNSET;
                _hasCustomSize = false;
                _showHeader = true;
                _showProduct = true;
                _showPrice = true;
                _showBarcode = true;
            }
        }

        /// <summary>
        /// Clears every cached field so the next property access reloads all values from the store,
        /// making values written there after the first load visible.
        /// </summary>
        public static void Invalidate()
        {
            _headerFontSize = null;
            _productFontSize = null;
            _priceFontSize = null;
            _barcodeHeight = null;
            _labelWidth = null;
            _labelHeight = null;
            _showYerliUretim = null;
            _textAlign = null;
            _verticalAlign = null;
            _orientation = null;
            _hasCustomSize = null;
            _showHeader = null;
            _showProduct = null;
            _showPrice = null;
            _showBarcode = null;
        }

        /// <summary>
        /// Returns defaultValue for null or empty text, for text that is not an integer, and for
        /// integers outside the inclusive [min, max] range; every caller in this class passes its
        /// own min and max.
        /// </summary>
        private static int ParseOrDefault(string value, int defaultValue, int min = 4, int max = 30)
        {
            if (string.IsNullOrEmpty(value))
                return defaultValue;

            int result;
            if (int.TryParse(value, out result) && result >= min && result <= max)
                return result;

            return defaultValue;
        }
    }

    /// <summary>POS entegrasyon profilleri — ayarlar üzerinde saklanır (çoklu seçim).</summary>
    public static class PosIntegrationConfig
    {
        /// <summary>
        /// Each enable flag is stored as "1" or "0"; ReadFlag treats only "1" as on.
        /// </summary>
        public const string KeyEnabledOdeal  = "POS_ENABLED_ODEAL";
        public const string KeyEnabledToken  = "POS_ENABLED_TOKEN";
        public const string KeyEnabledHugin  = "POS_ENABLED_HUGIN";
        public const string KeyEnabledIngenico = "POS_ENABLED_INGENICO";
        public const string KeyPrimary       = "POS_PRIMARY";
        /// <summary>
        /// The older single-integration key holds one integer; EnsureMigrated maps 1 to 4 onto the
        /// four enable flags, and Save keeps it updated with the primary's enum value.
        /// </summary>
        public const string LegacyActiveKey  = "ACTIVE_INTEGRATION";

        /// <summary>
        /// These are the stored forms of the primary setting: GetStorePrimary compares the trimmed,
        /// upper-cased stored value against them, and ToProviderKey returns them.
        /// </summary>
        public const string PrimaryOdeal = "ODEAL";
        public const string PrimaryToken = "TOKEN";
        public const string PrimaryHugin = "HUGIN";
        public const string PrimaryIngenico = "INGENICO";

        /// <summary>
        /// Gate guards _migrated so the one-time migration runs at most once per process even with
        /// concurrent callers.
        /// </summary>
        private static readonly object Gate = new object();
        private static bool _migrated;

        /// <summary>
        /// Any kind without its own case, including None, gets the fallback label.
        /// </summary>
        public static string GetDisplayName(PosProviderKind kind)
        {
            switch (kind)
            {
                case PosProviderKind.Odeal: return "Ödeal PAX";
                case PosProviderKind.Token: return "Beko / Token";
                case PosProviderKind.Hugin: return "Hugin S1";
                case PosProviderKind.Ingenico: return "Ingenico GMP3";
                default: return "Yok";
            }
        }

        /// <summary>
        /// Each Is*Enabled check runs the migration first, so a store that only has the legacy key
        /// still reports the flag derived from it.
        /// </summary>
        public static bool IsOdealEnabled()
        {
            EnsureMigrated();
            return ReadFlag(KeyEnabledOdeal);
        }

        public static bool IsTokenEnabled()
        {
            EnsureMigrated();
            return ReadFlag(KeyEnabledToken);
        }

        public static bool IsHuginEnabled()
        {
            EnsureMigrated();
            return ReadFlag(KeyEnabledHugin);
        }

        public static bool IsIngenicoEnabled()
        {
            EnsureMigrated();
            return ReadFlag(KeyEnabledIngenico);
        }

        /// <summary>
        /// The list always follows the same fixed order, and its first item is the fallback primary
        /// in GetStorePrimary, Save and TryResolvePaymentRoute; every call reads the four flags
        /// from the store again, with no caching.
        /// </summary>
        public static List<PosProviderKind> GetEnabledProviders()
        {
            EnsureMigrated();
            var list = new List<PosProviderKind>();
            if (ReadFlag(KeyEnabledOdeal)) list.Add(PosProviderKind.Odeal);
            if (ReadFlag(KeyEnabledToken)) list.Add(PosProviderKind.Token);
            if (ReadFlag(KeyEnabledHugin)) list.Add(PosProviderKind.Hugin);
            if (ReadFlag(KeyEnabledIngenico)) list.Add(PosProviderKind.Ingenico);
            return list;
        }

        /// <summary>
        /// Re-reads all four flags through GetEnabledProviders on each call.
        /// </summary>
        public static int GetEnabledCount()
        {
            return GetEnabledProviders().Count;
        }

        /// <summary>
        /// Önce yerel PC ayarı (bu PC için seçilmiş POS),
        /// yoksa store-wide POS_PRIMARY.
        /// </summary>
        public static PosProviderKind GetPrimary()
        {
            // With no enabled device the answer is None and with exactly one it is that device, so
            // the local file and the stored primary are consulted only when two or more are
            // enabled.
            var enabled = GetEnabledProviders();
            if (enabled.Count == 0) return PosProviderKind.None;
            if (enabled.Count == 1) return enabled[0];

            // Errors while reading the local file are ignored and the store-wide primary is used
            // instead.
            try
            {
                var local = PosLocalConfig.Load();
                if (local.UseLocalPreferred)
                {
                    // The local choice wins only if it names a device that is enabled right now; a
                    // local choice of a disabled device is skipped silently.
                    var localKind = local.GetPreferredKind();
                    if (localKind != PosProviderKind.None && enabled.Contains(localKind))
                        return localKind;
                }
            }
            catch
            {
            }

            // No usable local override, so the store-wide primary among the already-read enabled
            // list decides.
            return GetStorePrimary(enabled);
        }

        /// <summary>Store tarafındaki POS_PRIMARY (yerel override yok).</summary>
        public static PosProviderKind GetStorePrimary()
        {
            return GetStorePrimary(GetEnabledProviders());
        }

        /// <summary>
        /// Takes the enabled list from the caller so GetPrimary does not read the flags a second
        /// time.
        /// </summary>
        static PosProviderKind GetStorePrimary(List<PosProviderKind> enabled)
        {
            if (enabled == null || enabled.Count == 0) return PosProviderKind.None;
            if (enabled.Count == 1) return enabled[0];

            // The stored value is trimmed and upper-cased, so " hugin" matches its primary
            // constant; a null or failed read becomes an empty string and matches nothing.
            var primary = (GetSetting(KeyPrimary) ?? "").Trim().ToUpperInvariant();
            if (primary == PrimaryToken && enabled.Contains(PosProviderKind.Token))
                return PosProviderKind.Token;
            if (primary == PrimaryHugin && enabled.Contains(PosProviderKind.Hugin))
                return PosProviderKind.Hugin;
            if (primary == PrimaryIngenico && enabled.Contains(PosProviderKind.Ingenico))
                return PosProviderKind.Ingenico;
            if (primary == PrimaryOdeal && enabled.Contains(PosProviderKind.Odeal))
                return PosProviderKind.Odeal;
            // A stored primary that is empty, unknown or names a disabled device falls back to the
            // first enabled device, e.g. enabled [second, third] with a primary naming the first
            // gives second.
            return enabled[0];
        }

        /// <summary>
        /// None in either field means no device is used for that part of the payment.
        /// </summary>
        public struct PosPaymentRoute
        {
            public PosProviderKind CashProvider;
            public PosProviderKind CardProvider;
        }

        /// <summary>
        /// Kredi kartı ödemesi varsa cihaz seçimi gösterir; yoksa birincil cihaz.
        /// false → iptal (POS çağrılmaz).
        /// </summary>
        public static bool TryResolvePaymentRoute(bool hasCash, bool hasCard,
            out PosPaymentRoute route,
            out bool cancelled,
            System.Windows.Window ownerWpf = null,
            System.Windows.Forms.IWin32Window ownerForms = null)
        {
            // Both providers start as None so every early return leaves a defined route.
            route = new PosPaymentRoute { CashProvider = PosProviderKind.None, CardProvider = PosProviderKind.None };
            cancelled = false;
            var enabled = GetEnabledProviders();
            // With no enabled device the method still succeeds, returning None for both parts so
            // the sale proceeds without a device.
            if (enabled.Count == 0)
                return true;

            // GetPrimary re-reads the flags, so the None check keeps a device assigned even if the
            // flags changed between the two reads.
            var primary = GetPrimary();
            if (primary == PosProviderKind.None)
                primary = enabled[0];

            // The cash part always goes to the primary device without asking the user.
            if (hasCash)
                route.CashProvider = primary;

            if (!hasCard)
                return true;

            // A single enabled device takes the card part without showing the dialog.
            if (enabled.Count == 1)
            {
                route.CardProvider = enabled[0];
                return true;
            }

            // The picker gets every enabled device plus the primary; a null result is treated as
            // cancellation.
            var picked = WpfPosDevicePickerDialog.ShowPick(enabled, primary, ownerWpf, ownerForms);
            if (picked == null)
            {
                // On cancel the method returns false while route.CashProvider keeps any value set
                // above.
                cancelled = true;
                return false;
            }

            route.CardProvider = picked.Value;
            return true;
        }

        /// <summary>
        /// Returns one device for the whole sale; cancelled tells a user cancellation apart from
        /// the None returned when nothing is enabled.
        /// </summary>
        public static PosProviderKind ResolveForSale(bool hasCreditCard,
            out bool cancelled,
            System.Windows.Window ownerWpf = null,
            System.Windows.Forms.IWin32Window ownerForms = null)
        {
            cancelled = false;
            var enabled = GetEnabledProviders();
            if (enabled.Count == 0)
                return PosProviderKind.None;
            // One enabled device is used whatever the payment type.
            if (enabled.Count == 1)
                return enabled[0];
            // Without a card payment the primary is used and no dialog is shown.
            if (!hasCreditCard)
                return GetPrimary();

            var primary = GetPrimary();
            var picked = WpfPosDevicePickerDialog.ShowPick(enabled, primary, ownerWpf, ownerForms);
            if (picked == null)
            {
                cancelled = true;
                return PosProviderKind.None;
            }
            return picked.Value;
        }

        /// <summary>
        /// Delegates to PaymentTypeCodes.HasDevicePayment; the result is whatever that method
        /// reports for the given payments.
        /// </summary>
        public static bool HasCreditCardPayment(System.Collections.Generic.IEnumerable<MelsaFen.Data.utils.PAYMENTHISTORY> payments)
        {
            return PaymentTypeCodes.HasDevicePayment(payments);
        }

        /// <summary>
        /// The shorter overloads read the current stored flags for the devices they do not take, so
        /// those flags are written back unchanged.
        /// </summary>
        public static void Save(bool enableOdeal, bool enableToken, PosProviderKind primary)
        {
            Save(enableOdeal, enableToken, IsHuginEnabled(), IsIngenicoEnabled(), primary);
        }

        public static void Save(bool enableOdeal, bool enableToken, bool enableHugin, PosProviderKind primary)
        {
            Save(enableOdeal, enableToken, enableHugin, IsIngenicoEnabled(), primary);
        }

        /// <summary>
        /// Writes all four flags, then stores a primary that is always consistent with them.
        /// </summary>
        public static void Save(bool enableOdeal, bool enableToken, bool enableHugin, bool enableIngenico, PosProviderKind primary)
        {
            var db = new DBOperations();
            db.UpdateSetting(KeyEnabledOdeal, enableOdeal ? "1" : "0");
            db.UpdateSetting(KeyEnabledToken, enableToken ? "1" : "0");
            db.UpdateSetting(KeyEnabledHugin, enableHugin ? "1" : "0");
            db.UpdateSetting(KeyEnabledIngenico, enableIngenico ? "1" : "0");

            var enabled = new List<PosProviderKind>();
            if (enableOdeal) enabled.Add(PosProviderKind.Odeal);
            if (enableToken) enabled.Add(PosProviderKind.Token);
            if (enableHugin) enabled.Add(PosProviderKind.Hugin);
            if (enableIngenico) enabled.Add(PosProviderKind.Ingenico);

            // The requested primary is corrected before storing: none enabled gives None, one
            // enabled gives that one, and a disabled request gives the first enabled, e.g.
            // enabling the first two with the third as primary stores the first.
            if (enabled.Count == 0)
                primary = PosProviderKind.None;
            else if (enabled.Count == 1)
                primary = enabled[0];
            else if (!enabled.Contains(primary))
                primary = enabled[0];

            // None, or any kind not listed, is stored as an empty primary string.
            string primaryStr = "";
            if (primary == PosProviderKind.Token) primaryStr = PrimaryToken;
            else if (primary == PosProviderKind.Hugin) primaryStr = PrimaryHugin;
            else if (primary == PosProviderKind.Ingenico) primaryStr = PrimaryIngenico;
            else if (primary == PosProviderKind.Odeal) primaryStr = PrimaryOdeal;

            db.UpdateSetting(KeyPrimary, primaryStr);
            // Eski tekli sistemin anahtarı da birincil cihazla güncel tutulur.
            db.UpdateSetting(LegacyActiveKey, ((int)primary).ToString());
            lock (Gate) { _migrated = true; } // kaydedilen ayar sonradan yeniden taşınmasın
        }

        /// <summary>
        /// Runs once per process: if none of the four flags has a value, it derives them and the
        /// primary from the legacy integer; otherwise it writes nothing.
        /// </summary>
        public static void EnsureMigrated()
        {
            lock (Gate)
            {
                if (_migrated) return;
                try
                {
                    var enabledO = GetSetting(KeyEnabledOdeal);
                    var enabledT = GetSetting(KeyEnabledToken);
                    var enabledH = GetSetting(KeyEnabledHugin);
                    var enabledI = GetSetting(KeyEnabledIngenico);
                    // A single non-blank flag is enough to treat the store as already converted.
                    bool hasFlags = !string.IsNullOrWhiteSpace(enabledO)
                        || !string.IsNullOrWhiteSpace(enabledT)
                        || !string.IsNullOrWhiteSpace(enabledH)
                        || !string.IsNullOrWhiteSpace(enabledI);

                    if (!hasFlags)
                    {
                        // A missing or non-numeric legacy value parses as 0, which writes all four
                        // flags as "0" and an empty primary.
                        var legacyRaw = (GetSetting(LegacyActiveKey) ?? "").Trim();
                        int legacy = 0;
                        int.TryParse(legacyRaw, out legacy);
                        var db = new DBOperations();
                        db.UpdateSetting(KeyEnabledOdeal, legacy == 1 ? "1" : "0");
                        db.UpdateSetting(KeyEnabledToken, legacy == 2 ? "1" : "0");
                        db.UpdateSetting(KeyEnabledHugin, legacy == 3 ? "1" : "0");
                        db.UpdateSetting(KeyEnabledIngenico, legacy == 4 ? "1" : "0");
                        if (legacy == 1) db.UpdateSetting(KeyPrimary, PrimaryOdeal);
                        else if (legacy == 2) db.UpdateSetting(KeyPrimary, PrimaryToken);
                        else if (legacy == 3) db.UpdateSetting(KeyPrimary, PrimaryHugin);
                        else if (legacy == 4) db.UpdateSetting(KeyPrimary, PrimaryIngenico);
                        else db.UpdateSetting(KeyPrimary, "");
                    }
                }
                catch { }
                // Set even when reading or writing failed, so a failing store is not retried for
                // the rest of the process.
                _migrated = true;
            }
        }

        /// <summary>
        /// Only an exact "1" after trimming counts as on; "true", "yes" or an empty value are off.
        /// </summary>
        static bool ReadFlag(string key)
        {
            var v = (GetSetting(key) ?? "").Trim();
            return string.Equals(v, "1", StringComparison.Ordinal);
        }

        /// <summary>
        /// Store errors become an empty string, which callers read as off or unset.
        /// </summary>
        static string GetSetting(string key)
        {
            try
            {
                return new DBOperations().GetSetting(key);
            }
            catch
            {
                return "";
            }
        }
    }

    // ─────────────────────────────────────────────────────────────────
    //  PosLocalConfig — Yerel PC kapsamı (pos-local.json).
    //
    //  UseLocalPreferred: true ve PreferredProvider etkin bir cihazı gösteriyorsa
    //  bu PC o cihazı kullanır; aksi halde store-wide POS_PRIMARY.
    // ─────────────────────────────────────────────────────────────────
    public sealed class PosLocalConfig
    {
        // true = bu PC için sabit cihaz; false = store-wide POS_PRIMARY
        public bool UseLocalPreferred { get; set; }

        /// <summary>HUGIN | TOKEN | ODEAL | INGENICO</summary>
        public string PreferredProvider { get; set; }

        public bool HasLocalPaymentSettings { get; set; }

        /// <summary>Anahtar→değer ödeme ayarları.</summary>
        public System.Collections.Generic.Dictionary<string, string> PaymentSettings { get; set; }

        /// <summary>
        /// Builds the path under the local application data folder and creates the folder on every
        /// access, so both Load and Save can rely on it existing.
        /// </summary>
        static string ConfigPath
        {
            get
            {
                var dir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "TrendPOS");
                Directory.CreateDirectory(dir);
                return Path.Combine(dir, "pos-local.json");
            }
        }

        /// <summary>
        /// Never throws: a missing, unreadable or malformed file gives a default instance with
        /// UseLocalPreferred false, so GetPrimary falls back to the store-wide primary.
        /// </summary>
        public static PosLocalConfig Load()
        {
            try
            {
                // The default instance returned here has PaymentSettings null; only the
                // deserialized path fills it.
                if (!File.Exists(ConfigPath))
                    return new PosLocalConfig();
                var json = File.ReadAllText(ConfigPath);
                // A file holding the JSON literal null deserializes to null and is replaced by a
                // default instance.
                var dto = Newtonsoft.Json.JsonConvert.DeserializeObject<PosLocalConfig>(json)
                          ?? new PosLocalConfig();
                // The case-insensitive dictionary is created only when the file had no settings
                // object; a deserialized one keeps whatever comparer the deserializer gives it.
                if (dto.PaymentSettings == null)
                    dto.PaymentSettings = new System.Collections.Generic.Dictionary<string, string>(
                        System.StringComparer.OrdinalIgnoreCase);
                return dto;
            }
            catch
            {
                // A corrupt file behaves exactly like a missing one.
                return new PosLocalConfig();
            }
        }

        /// <summary>
        /// Overwrites the whole file with every public property; unlike Load, IO and serialization
        /// errors propagate to the caller.
        /// </summary>
        public void Save()
        {
            if (PaymentSettings == null)
                PaymentSettings = new System.Collections.Generic.Dictionary<string, string>(
                    System.StringComparer.OrdinalIgnoreCase);
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(ConfigPath, json);
        }

        /// <summary>
        /// Unknown or empty text gives None, which GetPrimary ignores.
        /// </summary>
        public PosProviderKind GetPreferredKind()
        {
            return ParseProviderKey(PreferredProvider);
        }

        public void SetPreferredKind(PosProviderKind kind)
        {
            PreferredProvider = ToProviderKey(kind);
        }

        /// <summary>
        /// None and any kind without its own case map to an empty string, which ParseProviderKey
        /// turns back into None.
        /// </summary>
        public static string ToProviderKey(PosProviderKind kind)
        {
            switch (kind)
            {
                case PosProviderKind.Odeal: return PosIntegrationConfig.PrimaryOdeal;
                case PosProviderKind.Token: return PosIntegrationConfig.PrimaryToken;
                case PosProviderKind.Hugin: return PosIntegrationConfig.PrimaryHugin;
                case PosProviderKind.Ingenico: return PosIntegrationConfig.PrimaryIngenico;
                default: return "";
            }
        }

        /// <summary>
        /// Matching is trimmed and case-insensitive and accepts several spellings per device,
        /// including the digits 1 to 4 in the same order as the legacy codes in EnsureMigrated;
        /// every output of ToProviderKey parses back to the same kind.
        /// </summary>
        public static PosProviderKind ParseProviderKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) return PosProviderKind.None;
            switch (key.Trim().ToUpperInvariant())
            {
                case "ODEAL":
                case "1":
                    return PosProviderKind.Odeal;
                case "TOKEN":
                case "BEKO":
                case "2":
                    return PosProviderKind.Token;
                case "HUGIN":
                case "HUGIN_S":
                case "HUGIN_S1":
                case "S1":
                case "3":
                    return PosProviderKind.Hugin;
                case "GMP3":
                case "INGENICO":
                case "4":
                    return PosProviderKind.Ingenico;
                default: return PosProviderKind.None;
            }
        }
    }

    // ─────────────────────────────────────────────────────────────────
    //  PosPaymentSettings — POS/Hugin/Token ayarları bu makinedeki
    //  pos-payment.json dosyasında tutulur. Dosya yoksa ilk açılışta
    //  değerler mevcut ayar kaynağından bir kez okunup dosyaya yazılır.
    //
    //  Tipik anahtarlar:
    //    POS_ENABLED_ODEAL/TOKEN/HUGIN, POS_PRIMARY,
    //    HUGIN_BASEURL, HUGIN_SERIAL_NO, HUGIN_FOOD_TYPE, HUGIN_TSM_TOKEN, HUGIN_DEPT_MAP,
    //    TOKEN_* , ODEAL_*, INGENICO_*
    // ─────────────────────────────────────────────────────────────────
    public static class PosPaymentSettings
    {
        /// <summary>
        /// Gate guards _cache, _loaded and every write of the file.
        /// </summary>
        static readonly object Gate = new object();
        static System.Collections.Generic.Dictionary<string, string> _cache;
        static bool _loaded;

        /// <summary>
        /// Only these keys are copied from the store when the file is first created; other keys get
        /// values only through Set or SetMany.
        /// </summary>
        static readonly string[] SeedKeys = new[]
        {
            "POS_ENABLED_ODEAL", "POS_ENABLED_TOKEN", "POS_ENABLED_HUGIN", "POS_PRIMARY", "ACTIVE_INTEGRATION",
            "ODEAL_DEVICEKEY", "ODEAL_PAXID", "ODEAL_BASEURL", "ODEAL_SECRETKEY", "ODEAL_MERCHANTKEY", "ODEAL_FOOD_CARD_BRAND",
            "ODEAL_DEVICEKEY_LASTUPDATED", "ODEAL_CALLBACK_ENABLED", "ODEAL_CANCEL_HOOKS_ONLY", "ODEAL_CALLBACK_BASEURL",
            "ODEAL_REQUESTKEY", "ODEAL_EBELGE_USER", "ODEAL_EBELGE_PASSWORD", "ODEAL_EBELGE_BASEURL",
            "TOKEN_CLIENT_ID", "TOKEN_CLIENT_SECRET", "TOKEN_API_BASEURL", "TOKEN_AUTH_URL", "TOKEN_MERCHANT_ID", "TOKEN_BRANCH_ID", "TOKEN_TERMINAL_ID",
            "TOKEN_DEVICE_SERIAL", "TOKEN_BASKET_MODE", "TOKEN_USE_INTEGRATION_HUB", "TOKEN_HUB_COMPANY_NAME",
            "TOKEN_RECEIPT_LIMIT_TL", "TOKEN_FOOD_OPERATOR_ID", "TOKEN_SECTION_NO", "TOKEN_FISCAL_MAP", "TOKEN_CREATE_INVOICE",
            "TOKEN_PRINT_RECEIPT", "TOKEN_INSTANT_INCLUDE_MERCHANT_ID", "TOKEN_INSTANT_INCLUDE_BRANCH_ID",
            "TOKEN_OPEN_BASKET_GET_URL", "TOKEN_SKIP_TERMINAL_MODE_CHECK", "TOKEN_MIXED_PAYMENT_MODE",
            "HUGIN_BASEURL", "HUGIN_SOFTWARE_ID", "HUGIN_HARDWARE_ID", "HUGIN_SERIAL_NO", "HUGIN_FOOD_TYPE", "HUGIN_LINK_MODE",
            "HUGIN_TSM_TOKEN", "HUGIN_DEPT_MAP"
        };

        /// <summary>
        /// Like ConfigPath in PosLocalConfig, creates the folder on each access.
        /// </summary>
        static string FilePath
        {
            get
            {
                var dir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "TrendPOS");
                Directory.CreateDirectory(dir);
                return Path.Combine(dir, "pos-payment.json");
            }
        }

        /// <summary>
        /// Reading this creates the folder as a side effect of FilePath.
        /// </summary>
        public static string StoragePath { get { return FilePath; } }

        /// <summary>
        /// A key counts as a payment key if it has one of the ODEAL_, TOKEN_, HUGIN_, INGENICO_ or
        /// POS_ENABLED_ prefixes, or is exactly POS_PRIMARY or ACTIVE_INTEGRATION, ignoring case.
        /// </summary>
        public static bool IsPaymentKey(string key)
        {
            // Blank keys are rejected and surrounding spaces are ignored before the prefix and
            // exact-name checks.
            if (string.IsNullOrWhiteSpace(key)) return false;
            var k = key.Trim();
            if (k.StartsWith("ODEAL_", StringComparison.OrdinalIgnoreCase)) return true;
            if (k.StartsWith("TOKEN_", StringComparison.OrdinalIgnoreCase)) return true;
            if (k.StartsWith("HUGIN_", StringComparison.OrdinalIgnoreCase)) return true;
            if (k.StartsWith("INGENICO_", StringComparison.OrdinalIgnoreCase)) return true;
            if (k.StartsWith("POS_ENABLED_", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(k, "POS_PRIMARY", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(k, "ACTIVE_INTEGRATION", StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>
        /// Never returns null: a blank key, a missing key or a stored null all give an empty
        /// string; the first call loads or seeds the file.
        /// </summary>
        public static string Get(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) return "";
            key = key.Trim();
            EnsureLoaded();
            lock (Gate)
            {
                string val;
                if (_cache.TryGetValue(key, out val))
                    return val ?? "";
                foreach (var kv in _cache)
                {
                    if (string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase))
                        return kv.Value ?? "";
                }
                return "";
            }
        }

        /// <summary>
        /// Blank keys are ignored, the key is trimmed and a null value is stored as an empty
        /// string; each call rewrites the whole file.
        /// </summary>
        public static void Set(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key)) return;
            key = key.Trim();
            if (value == null) value = "";
            EnsureLoaded();
            lock (Gate)
            {
                // The cache changes before the write, so if Persist_NoLock throws, the new value
                // stays in memory for this process and the exception reaches the caller.
                _cache[key] = value;
                Persist_NoLock();
            }
            // Logging runs outside the lock and its failures are ignored.
            try { MelsaFen.Business.Logger.Info("PosPaymentSettings:Set", key + " → local " + FilePath); } catch { }
        }

        /// <summary>
        /// Applies the whole batch to the cache and writes the file once; blank keys are skipped,
        /// keys trimmed and null values stored as empty strings.
        /// </summary>
        public static void SetMany(System.Collections.Generic.IDictionary<string, string> values)
        {
            if (values == null || values.Count == 0) return;
            EnsureLoaded();
            lock (Gate)
            {
                foreach (var kv in values)
                {
                    if (string.IsNullOrWhiteSpace(kv.Key)) continue;
                    _cache[kv.Key.Trim()] = kv.Value ?? "";
                }
                Persist_NoLock();
            }
        }

        /// <summary>
        /// Loads the cache at most once per process: from the file when it exists, otherwise by
        /// seeding from the store and writing a new file.
        /// </summary>
        static void EnsureLoaded()
        {
            lock (Gate)
            {
                // The _cache check means a missing cache forces a reload even if _loaded is set.
                if (_loaded && _cache != null) return;
                _cache = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    if (File.Exists(FilePath))
                    {
                        var json = File.ReadAllText(FilePath);
                        var file = Newtonsoft.Json.JsonConvert.DeserializeObject<PaymentFile>(json);
                        // A file with no settings object still counts as loaded, leaving an empty
                        // cache that is not reseeded.
                        if (file != null && file.Settings != null)
                        {
                            foreach (var kv in file.Settings)
                            {
                                if (string.IsNullOrWhiteSpace(kv.Key)) continue;
                                _cache[kv.Key.Trim()] = kv.Value ?? "";
                            }
                        }
                        _loaded = true;
                        try
                        {
                            MelsaFen.Business.Logger.Info(
                                "PosPaymentSettings",
                                "Yüklendi: " + FilePath + " keys=" + _cache.Count);
                        }
                        catch { }
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // A read or parse error falls through to seeding, which overwrites the
                    // unreadable file with values taken from the store.
                    try { MelsaFen.Business.Logger.Error("PosPaymentSettings:Load", ex.Message); } catch { }
                }

                foreach (var k in SeedKeys)
                {
                    // A key that cannot be read is stored as an empty string so every seed key
                    // exists in the cache.
                    try { _cache[k] = ReadFromStoreRaw(k) ?? ""; }
                    catch { _cache[k] = ""; }
                }
                // If this write fails the cache still serves the process, and the next process
                // seeds again because no file exists.
                try { Persist_NoLock(); } catch { }
                _loaded = true;
                try
                {
                    MelsaFen.Business.Logger.Info(
                        "PosPaymentSettings",
                        "İlk seed yazıldı: " + FilePath);
                }
                catch { }
            }
        }

        /// <summary>
        /// Callers must already hold Gate; the file always receives a full snapshot of the cache,
        /// never a partial update.
        /// </summary>
        static void Persist_NoLock()
        {
            var dto = new PaymentFile
            {
                Version = 1,
                SavedAtUtc = DateTime.UtcNow.ToString("o"),
                Settings = new System.Collections.Generic.Dictionary<string, string>(_cache, StringComparer.OrdinalIgnoreCase)
            };
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(dto, Newtonsoft.Json.Formatting.Indented);
            var path = FilePath;
            var temp = path + ".tmp";
            // Writing to a temporary file first leaves the old file intact if serialization or the
            // write fails.
            File.WriteAllText(temp, json);
            // The old file is deleted first because File.Move throws when the destination already
            // exists.
            if (File.Exists(path)) File.Delete(path);
            File.Move(temp, path);
        }

        /// <summary>
        /// Reads one key from the remote API when remote data access is on, otherwise from the
        /// local database; any error or an unpaired client gives an empty string.
        /// </summary>
        static string ReadFromStoreRaw(string key)
        {
            try
            {
                if (MelsaFen.DataAccess.DataServiceFactory.UseRemote)
                {
                    var cfg = MelsaFen.DesktopClient.DesktopClientRuntime.Config
                              ?? MelsaFen.DesktopClient.DesktopClientConfig.Load();
                    // An unpaired or missing client configuration yields no value, so the seeded
                    // key stays empty.
                    if (cfg == null || !cfg.IsPaired) return "";
                    var api = new MelsaFen.DesktopClient.DesktopClientApi(cfg);
                    // The key is URL-escaped and the asynchronous call is waited on synchronously
                    // while the caller holds Gate.
                    var jo = api.GetAsync("ayarlar/" + Uri.EscapeDataString(key)).GetAwaiter().GetResult();
                    // Accepts the value under either property casing; a missing property or null
                    // response gives an empty string.
                    return jo?["value"]?.ToString() ?? jo?["VALUE"]?.ToString() ?? "";
                }
                return new DBOperations().GetSettingLocal(key) ?? "";
            }
            catch { return ""; }
        }

        /// <summary>
        /// Shape of the JSON file: a format number, the save time in round-trip ISO 8601 form, and
        /// the case-insensitive settings map.
        /// </summary>
        sealed class PaymentFile
        {
            public int Version { get; set; }
            public string SavedAtUtc { get; set; }
            public System.Collections.Generic.Dictionary<string, string> Settings { get; set; }
        }
    }
}
