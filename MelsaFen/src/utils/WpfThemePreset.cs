/*
 * Supplies the app's colour themes to WPF and, through helpers, to WinForms: sixteen preset ids,
 * eight base palettes plus eight Solid variants that reuse a base palette through
 * SolidPresetToCore. The chosen id is stored as a database setting, and the public entry points
 * pass ids through NormalizePresetId, so blank, unknown or legacy values collapse to a known
 * preset. GetUiScheme turns an id and a dark flag into a fresh UiScheme of hex strings and packed
 * ARGB ints. It picks a dark or light builder, adds flat dashboard tile colours for Solid ids,
 * then fills the bottom-row tile colours by surface brightness. The remaining helpers build
 * gallery previews, convert scheme colours for WinForms shells and pick extra XAML resource
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using MelsaFen.Business;
using System.Windows;
using System.Windows.Media;

namespace MelsaFen.utils
{
    /// <summary>
    /// WPF tema presetleri — seçim DB'de <see cref="SettingKey"/> altında saklanır; renk şemaları presete göre üretilir.
    /// </summary>
    public static class WpfThemePreset
    {
        /// <summary>
        /// Database setting name that GetSavedPresetIdOrDefault reads and SavePresetId writes. The
        /// stored value is a preset id string, normalized before it is written.
        /// </summary>
        public const string SettingKey = "APP_THEME_PRESET";

        /// <summary>Catppuccin Mocha (koyu).</summary>
        public const string CatppuccinMocha = "CatppuccinMocha";
        /// <summary>Okyanus — soğuk mavi koyu.</summary>
        public const string OceanNight = "OceanNight";
        /// <summary>Amber — sıcak koyu.</summary>
        public const string EmberWarm = "EmberWarm";
        /// <summary>
        /// These four ids are the only ones IsLightChromePreset treats as light. In dark mode they,
        /// and their Solid counterparts, are drawn with the Mocha dark palette.
        /// </summary>
        public const string LatteSoft = "LatteSoft";
        public const string PaperDawn = "PaperDawn";
        public const string FrostLite = "FrostLite";
        public const string SageLite = "SageLite";
        /// <summary>
        /// MonoDrift counts as a dark preset, yet BuildLightScheme has its own light palette for
        /// it. In light mode it therefore keeps a grey look instead of falling back to Latte.
        /// </summary>
        public const string MonoDrift = "MonoDrift";
        /// <summary>Mocha paleti — ana ekran kutucukları tek renk.</summary>
        public const string SolidMocha = "SolidMocha";
        /// <summary>
        /// Every Solid id maps to one base id in SolidPresetToCore. The pairs are SolidOcean with
        /// OceanNight, SolidAmber with EmberWarm, and so on, and the Solid id only adds the flat
        /// dashboard tile colours on top of that palette.
        /// </summary>
        public const string SolidOcean = "SolidOcean";
        public const string SolidAmber = "SolidAmber";
        public const string SolidLatte = "SolidLatte";
        public const string SolidPaper = "SolidPaper";
        public const string SolidFrost = "SolidFrost";
        public const string SolidSage = "SolidSage";
        public const string SolidMono = "SolidMono";

        /// <summary>
        /// Returned whenever an id is blank or unknown, or when the database read fails, so a fresh
        /// install starts on the light FrostLite theme.
        /// </summary>
        public const string DefaultId = FrostLite;

        /// <summary>Galeri sayfası: gradyan temalar ve net (düz) temalar — ayrı bölümler.</summary>
        public static GallerySection[] GetThemeGallerySections()
        {
            // Two sections of eight tiles each, in the same order as SelectablePresetIds. Each
            // tile's Strip is a six-colour preview built by Strip. All eight Solid tiles share one
            // strip, the first six colours of ApplyStandardNetDashboardTiles, because they differ
            // only by the base palette behind them.
            return new[]
            {
                new GallerySection
                {
                    // Titles, hints and subtitles are Turkish UI text shown as is in the gallery.
                    Title = "Renk geçişli temalar",
                    Hint = "Kutucuklarda yumuşak geçişler; mavi-beyaz, yeşil-mor vb. preset tonları.",
                    Tiles = new[]
                    {
                        new GalleryTile { Id = CatppuccinMocha, Title = "Catppuccin Mocha", Subtitle = "Mor-gri koyu", Strip = Strip("#1E1E2E", "#313244", "#89B4FA", "#CDD6F4", "#45475A", "#11111B") },
                        new GalleryTile { Id = OceanNight, Title = "Okyanus", Subtitle = "Mavi-beyaz geçiş", Strip = Strip("#0F172A", "#1E293B", "#38BDF8", "#E2E8F0", "#334155", "#020617") },
                        new GalleryTile { Id = EmberWarm, Title = "Amber", Subtitle = "Turuncu sıcak", Strip = Strip("#1C1917", "#292524", "#F97316", "#FAFAF9", "#44403C", "#0C0A09") },
                        new GalleryTile { Id = MonoDrift, Title = "Duman", Subtitle = "Siyah–beyaz yumuşak", Strip = Strip("#09090B", "#27272A", "#A1A1AA", "#FAFAFA", "#3F3F46", "#18181B") },
                        new GalleryTile { Id = LatteSoft, Title = "Latte", Subtitle = "Açık nötr", Strip = Strip("#EFF1F5", "#DCE0E8", "#1E66F5", "#4C4F69", "#CCD0DA", "#FFFFFF") },
                        new GalleryTile { Id = PaperDawn, Title = "Kağıt", Subtitle = "Bej sıcak", Strip = Strip("#F5F0E8", "#E8DFD4", "#2563EB", "#292524", "#D4C9BB", "#FFFCF9") },
                        new GalleryTile { Id = FrostLite, Title = "Buz", Subtitle = "Açık mavi-beyaz", Strip = Strip("#E8EEF4", "#D8E2EC", "#0284C7", "#0F172A", "#CBD5E1", "#F8FAFC") },
                        new GalleryTile { Id = SageLite, Title = "Adaçay", Subtitle = "Yeşil-beyaz", Strip = Strip("#E8EDE9", "#D8E4DC", "#0F766E", "#134E4A", "#C4D4C8", "#F4F9F6") }
                    }
                },
                new GallerySection
                {
                    Title = "Net renkli temalar",
                    Hint = "Aynı arayüz paleti; ana ekran kutucukları tek renk, metinler her zaman net.",
                    Tiles = new[]
                    {
                        new GalleryTile { Id = SolidMocha, Title = "Net Mocha", Subtitle = "Düz kutucuk + Mocha", Strip = Strip("#16A34A", "#2563EB", "#DC2626", "#9333EA", "#EA580C", "#0D9488") },
                        new GalleryTile { Id = SolidOcean, Title = "Net Okyanus", Subtitle = "Düz + Okyanus", Strip = Strip("#16A34A", "#2563EB", "#DC2626", "#9333EA", "#EA580C", "#0D9488") },
                        new GalleryTile { Id = SolidAmber, Title = "Net Amber", Subtitle = "Düz + Amber", Strip = Strip("#16A34A", "#2563EB", "#DC2626", "#9333EA", "#EA580C", "#0D9488") },
                        new GalleryTile { Id = SolidMono, Title = "Net Duman", Subtitle = "Düz + Duman", Strip = Strip("#16A34A", "#2563EB", "#DC2626", "#9333EA", "#EA580C", "#0D9488") },
                        new GalleryTile { Id = SolidLatte, Title = "Net Latte", Subtitle = "Düz + Latte", Strip = Strip("#16A34A", "#2563EB", "#DC2626", "#9333EA", "#EA580C", "#0D9488") },
                        new GalleryTile { Id = SolidPaper, Title = "Net Kağıt", Subtitle = "Düz + Kağıt", Strip = Strip("#16A34A", "#2563EB", "#DC2626", "#9333EA", "#EA580C", "#0D9488") },
                        new GalleryTile { Id = SolidFrost, Title = "Net Buz", Subtitle = "Düz + Buz", Strip = Strip("#16A34A", "#2563EB", "#DC2626", "#9333EA", "#EA580C", "#0D9488") },
                        new GalleryTile { Id = SolidSage, Title = "Net Adaçay", Subtitle = "Düz + Adaçay", Strip = Strip("#16A34A", "#2563EB", "#DC2626", "#9333EA", "#EA580C", "#0D9488") }
                    }
                }
            };
        }

        /// <summary>Tüm kutucuklar (geriye dönük sıra) — bölüm başlıkları olmadan.</summary>
        public static GalleryTile[] GetGalleryTiles()
        {
            // A new section array and new brushes are built on every call, so callers may keep or
            // alter the result without affecting later calls.
            var sections = GetThemeGallerySections();
            var all = new List<GalleryTile>();
            foreach (var s in sections)
            {
                // Sections with a null Tiles array are skipped rather than throwing. The flattened
                // order is all gradient tiles first, then all solid tiles, 16 in total with the
                // shown data.
                if (s.Tiles != null)
                    all.AddRange(s.Tiles);
            }

            // Only the tiles are returned; the section titles and hints are dropped.
            return all.ToArray();
        }

        /// <summary>
        /// Turns hex strings into one SolidColorBrush each, in the same order. An empty call yields
        /// an empty array.
        /// </summary>
        private static Brush[] Strip(params string[] hex)
        {
            // The array size equals the number of hex strings passed, so index i of the result
            // always matches hex[i].
            var b = new Brush[hex.Length];
            for (int i = 0; i < hex.Length; i++)
            {
                // ColorConverter accepts "#RRGGBB" and "#AARRGGBB" forms and throws on text it
                // cannot parse, so a bad literal here fails the whole gallery build.
                b[i] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex[i]));
            }

            return b;
        }

        /// <summary>
        /// Tells whether a preset uses the light chrome. The id is normalized first, and a Solid id
        /// is judged by its base palette. For example, SolidSage maps to SageLite and gives true;
        /// an unknown id becomes FrostLite and also gives true.
        /// </summary>
        public static bool PreferLightChrome(string presetId)
        {
            // Normalizing here matters because an unknown id then becomes the default, FrostLite,
            // which is light, rather than falling through as a non-light string.
            presetId = NormalizePresetId(presetId);
            // Net* temalar taban paleti ile aynı açık/koyu ayrımını kullanır.
            if (SolidPresetToCore.TryGetValue(presetId, out var core))
                return IsLightChromePreset(core);
            // Reached for base ids, which are checked directly against the four light presets.
            return IsLightChromePreset(presetId);
        }

        /// <summary>
        /// Exact, case-sensitive comparison against the four light base ids. Solid ids never match
        /// here, so callers must map them to their base id first, as PreferLightChrome and
        /// GetUiScheme do.
        /// </summary>
        private static bool IsLightChromePreset(string presetId)
        {
            // MonoDrift is deliberately absent, so it counts as dark.
            return presetId == LatteSoft || presetId == PaperDawn || presetId == FrostLite || presetId == SageLite;
        }

        /// <summary>
        /// Reads the stored preset and always returns a valid id. A missing or blank setting, an
        /// unknown value and any exception from the database layer all yield DefaultId.
        /// </summary>
        public static string GetSavedPresetIdOrDefault()
        {
            try
            {
                // A new DBOperations is created on each call, so every caller, including
                // GetStockWinFormsColors, triggers its own settings read.
                var dbo = new DBOperations();
                var raw = dbo.GetSetting(SettingKey);
                // Covers a null, empty or whitespace-only stored value before any string work is
                // done.
                if (string.IsNullOrWhiteSpace(raw))
                    return DefaultId;

                // Legacy values such as "SalesDialogsMocha" are turned into CatppuccinMocha here,
                // and anything else unknown becomes DefaultId.
                return NormalizePresetId(raw.Trim());
            }
            catch
            {
                // The exception is swallowed without logging, unlike in SavePresetId.
                return DefaultId;
            }
        }

        /// <summary>
        /// Persists the chosen preset under SettingKey. Since the id is normalized first, an
        /// unknown or blank id is stored as DefaultId instead of being rejected.
        /// </summary>
        public static void SavePresetId(string presetId)
        {
            try
            {
                var dbo = new DBOperations();
                // Passes the setting name first and the normalized id second.
                dbo.UpdateSetting(SettingKey, NormalizePresetId(presetId));
            }
            catch (Exception ex)
            {
                // Failures are only logged with the message text and are not rethrown, so the
                // caller cannot tell that the choice was not saved.
                Logger.Error(nameof(WpfThemePreset) + ".SavePresetId", ex.Message);
            }
        }

        /// <summary>Presete ve açık/koyu moda göre arayüz renk şeması.</summary>
        public static UiScheme GetUiScheme(string presetId, bool isDark)
        {
            // Every path below works on the normalized id, so the switch statements only ever see
            // one of the sixteen known ids.
            presetId = NormalizePresetId(presetId);
            // explicitSolid records whether the user picked a Solid variant. It is kept separately
            // because corePreset loses that distinction, yet the flat tile colours must still be
            // added.
            var explicitSolid = SolidPresetToCore.TryGetValue(presetId, out var solidCore);
            var corePreset = explicitSolid ? solidCore : presetId;
            // Light mode uses the base id as is. CatppuccinMocha, OceanNight and EmberWarm have no
            // light branch in BuildLightScheme and get the Latte palette there.
            if (!isDark)
            {
                // BuildLightScheme returns a new instance, so the two steps below change only this
                // result.
                var light = BuildLightScheme(corePreset);
                if (explicitSolid)
                    ApplyStandardNetDashboardTiles(light);
                // Runs after the tile step and on every result, so DashboardSettingsTile* and
                // DashboardThemeTile* are never left empty for a scheme that passes through here.
                EnsureDashboardBottomRowContrast(light);
                return light;
            }

            // Açık temalar koyu modda Mocha paletine düşer
            if (IsLightChromePreset(corePreset))
                corePreset = CatppuccinMocha;

            // Example: SolidFrost with isDark true maps to FrostLite, which is light, so it
            // becomes CatppuccinMocha. The Mocha dark palette is built and the flat tile colours
            // are added because explicitSolid is true.
            var dark = GetDarkUiSchemeInner(corePreset);
            if (explicitSolid)
                ApplyStandardNetDashboardTiles(dark);
            EnsureDashboardBottomRowContrast(dark);
            return dark;
        }

        /// <summary>
        /// Builds a new dark UiScheme for a base id. Only OceanNight, EmberWarm and MonoDrift have
        /// their own branches; every other id falls to the Mocha palette in the default branch.
        /// </summary>
        private static UiScheme GetDarkUiSchemeInner(string presetId)
        {
            // GetUiScheme has already remapped the light ids, so from there the default branch
            // receives only CatppuccinMocha.
            switch (presetId)
            {
                // The Stock* values repeat colours of the hex fields as packed ints. For example,
                // ToArgb(15, 23, 42) is the same colour as SidebarBg "#0F172A", with full alpha.
                case OceanNight:
                    // Mavi-siyah tonları
                    return new UiScheme
                    {
                        ChromeFormEdge = "#020617",
                        SidebarBg = "#0F172A",
                        SidebarHover = "#1E293B",
                        SidebarSelected = "#334155",
                        AccentBlue = "#38BDF8",
                        AccentBlueDim = "#0EA5E9",
                        TextPrimary = "#F1F5F9",
                        TextSecondary = "#CBD5E1",
                        TextMuted = "#94A3B8",
                        DividerColor = "#1E293B",
                        DashboardBg = "#020617",
                        SalesBaseBg = "#0F172A",
                        SalesMantelBg = "#020617",
                        SalesSurfaceBg = "#1E293B",
                        SalesSurface1 = "#334155",
                        SalesOverlay = "#475569",
                        SalesTextPrimary = "#F8FAFC",
                        SalesTextMuted = "#94A3B8",
                        ModWindowBg = "#0F172A",
                        ModTextPrimary = "#F1F5F9",
                        ModTextMuted = "#94A3B8",
                        ModInputBg = "#020617",
                        ModInputBorder = "#334155",
                        ModHeaderBg = "#020617",
                        ModFooterBg = "#020617",
                        ModDanger = "#FB7185",
                        ModSuccess = "#4ADE80",
                        ModSuccessFg = "#022C22",
                        ModChromeGlyph = "#F8FAFC",
                        ModAccentFg = "#0F172A",
                        ModMsgWarning = "#FBBF24",
                        ModMsgTitleDefault = "#334155",
                        AccentYellow = "#FBBF24",
                        StockBaseBg = ToArgb(15, 23, 42),
                        StockSurfaceBg = ToArgb(30, 41, 59),
                        StockTextPrimary = ToArgb(241, 245, 249),
                        StockGridAltBg = ToArgb(2, 6, 23),
                        StockHeaderBg = ToArgb(51, 65, 85)
                    };

                // AccentBlue holds an orange here. The field name is a role slot shared by all
                // presets, not a promise of a blue hue.
                case EmberWarm:
                    // Koyu kahve / sıcak amber
                    return new UiScheme
                    {
                        ChromeFormEdge = "#0C0A09",
                        SidebarBg = "#1C1917",
                        SidebarHover = "#292524",
                        SidebarSelected = "#44403C",
                        AccentBlue = "#F97316",
                        AccentBlueDim = "#EA580C",
                        TextPrimary = "#FAFAF9",
                        TextSecondary = "#D6D3D1",
                        TextMuted = "#A8A29E",
                        DividerColor = "#292524",
                        DashboardBg = "#0C0A09",
                        SalesBaseBg = "#1C1917",
                        SalesMantelBg = "#0C0A09",
                        SalesSurfaceBg = "#292524",
                        SalesSurface1 = "#44403C",
                        SalesOverlay = "#57534E",
                        SalesTextPrimary = "#FAFAF9",
                        SalesTextMuted = "#A8A29E",
                        ModWindowBg = "#1C1917",
                        ModTextPrimary = "#FAFAF9",
                        ModTextMuted = "#A8A29E",
                        ModInputBg = "#0C0A09",
                        ModInputBorder = "#44403C",
                        ModHeaderBg = "#0C0A09",
                        ModFooterBg = "#0C0A09",
                        ModDanger = "#F87171",
                        ModSuccess = "#86EFAC",
                        ModSuccessFg = "#0C0A09",
                        ModChromeGlyph = "#FAFAF9",
                        ModAccentFg = "#0C0A09",
                        ModMsgWarning = "#FACC15",
                        ModMsgTitleDefault = "#44403C",
                        AccentYellow = "#FACC15",
                        StockBaseBg = ToArgb(28, 25, 23),
                        StockSurfaceBg = ToArgb(41, 37, 36),
                        StockTextPrimary = ToArgb(250, 250, 249),
                        StockGridAltBg = ToArgb(12, 10, 9),
                        StockHeaderBg = ToArgb(68, 64, 60)
                    };

                // Here AccentBlue is a grey, so nothing keyed to the accent turns blue in this
                // preset.
                case MonoDrift:
                    // Siyah–beyaz, mavi yok
                    return new UiScheme
                    {
                        ChromeFormEdge = "#09090B",
                        SidebarBg = "#18181B",
                        SidebarHover = "#27272A",
                        SidebarSelected = "#3F3F46",
                        AccentBlue = "#A1A1AA",
                        AccentBlueDim = "#71717A",
                        TextPrimary = "#FAFAFA",
                        TextSecondary = "#D4D4D8",
                        TextMuted = "#A1A1AA",
                        DividerColor = "#27272A",
                        DashboardBg = "#09090B",
                        SalesBaseBg = "#18181B",
                        SalesMantelBg = "#09090B",
                        SalesSurfaceBg = "#27272A",
                        SalesSurface1 = "#3F3F46",
                        SalesOverlay = "#52525B",
                        SalesTextPrimary = "#FAFAFA",
                        SalesTextMuted = "#A1A1AA",
                        ModWindowBg = "#18181B",
                        ModTextPrimary = "#FAFAFA",
                        ModTextMuted = "#A1A1AA",
                        ModInputBg = "#09090B",
                        ModInputBorder = "#3F3F46",
                        ModHeaderBg = "#09090B",
                        ModFooterBg = "#09090B",
                        ModDanger = "#F87171",
                        ModSuccess = "#4ADE80",
                        ModSuccessFg = "#052E16",
                        ModChromeGlyph = "#FAFAFA",
                        ModAccentFg = "#09090B",
                        ModMsgWarning = "#FBBF24",
                        ModMsgTitleDefault = "#3F3F46",
                        AccentYellow = "#FBBF24",
                        StockBaseBg = ToArgb(24, 24, 27),
                        StockSurfaceBg = ToArgb(39, 39, 42),
                        StockTextPrimary = ToArgb(250, 250, 250),
                        StockGridAltBg = ToArgb(9, 9, 11),
                        StockHeaderBg = ToArgb(63, 63, 70)
                    };

                // Also the fallback for any id without its own branch, so every call gets a fully
                // filled scheme.
                default:
                    // Catppuccin Mocha
                    return new UiScheme
                    {
                        ChromeFormEdge = "#0A0A0C",
                        SidebarBg = "#1E1E2E",
                        SidebarHover = "#313244",
                        SidebarSelected = "#45475A",
                        AccentBlue = "#89B4FA",
                        AccentBlueDim = "#74C7EC",
                        TextPrimary = "#CDD6F4",
                        TextSecondary = "#A6ADC8",
                        TextMuted = "#6C7086",
                        DividerColor = "#313244",
                        DashboardBg = "#11111B",
                        SalesBaseBg = "#1E1E2E",
                        SalesMantelBg = "#181825",
                        SalesSurfaceBg = "#313244",
                        SalesSurface1 = "#45475A",
                        SalesOverlay = "#585B70",
                        SalesTextPrimary = "#CDD6F4",
                        SalesTextMuted = "#A6ADC8",
                        ModWindowBg = "#1E1E2E",
                        ModTextPrimary = "#CDD6F4",
                        ModTextMuted = "#A6ADC8",
                        ModInputBg = "#181825",
                        ModInputBorder = "#313244",
                        ModHeaderBg = "#181825",
                        ModFooterBg = "#11111B",
                        ModDanger = "#F38BA8",
                        ModSuccess = "#A6E3A1",
                        ModSuccessFg = "#11111B",
                        ModChromeGlyph = "#FFFFFF",
                        ModAccentFg = "#11111B",
                        ModMsgWarning = "#FAB387",
                        ModMsgTitleDefault = "#45475A",
                        AccentYellow = "#F9E2AF",
                        StockBaseBg = ToArgb(30, 30, 46),
                        StockSurfaceBg = ToArgb(49, 50, 68),
                        StockTextPrimary = ToArgb(205, 214, 244),
                        StockGridAltBg = ToArgb(24, 24, 37),
                        StockHeaderBg = ToArgb(69, 71, 90)
                    };
            }
        }

        /// <summary>Net* temalar: ana ekran kutucukları tek renk.</summary>
        private static void ApplyStandardNetDashboardTiles(UiScheme s)
        {
            // Eight flat colours for the main-screen tiles, set only for Solid ids. For other
            // presets DashboardNetTileHex stays null, so readers must check for null. The first
            // six entries are the ones shown in the gallery strip for Solid tiles.
            s.DashboardNetTileHex = new[] { "#16A34A", "#2563EB", "#DC2626", "#9333EA", "#EA580C", "#0D9488", "#0369A1", "#DB2777" };
        }

        /// <summary>Dashboard alt satırı: yüzey parlaklığına göre Ayarlar / Tema kutusu renkleri.</summary>
        private static void EnsureDashboardBottomRowContrast(UiScheme s)
        {
            // A scheme whose settings tile background is already filled is left unchanged. Only
            // the background field is tested, so the three other colours are assumed to have been
            // set with it.
            if (!string.IsNullOrEmpty(s.DashboardSettingsTileBg))
                return;

            // SalesSurfaceBg must be a string ColorConverter can parse, otherwise the conversion
            // throws and GetUiScheme fails.
            var surface = (Color)ColorConverter.ConvertFromString(s.SalesSurfaceBg);
            // Weighted brightness on a 0–255 scale, with green weighted most. Example: Mocha dark
            // "#313244" gives 49*0.299 + 50*0.587 + 68*0.114 ≈ 51.8, which takes the else branch.
            // Frost light "#FFFFFF" gives 255, which takes the first branch.
            var luma = surface.R * 0.299 + surface.G * 0.587 + surface.B * 0.114;
            // Above 155 the surface counts as bright, so darker navy and violet tile backgrounds
            // are chosen to stand out against it. Foregrounds are white in both branches.
            if (luma > 155)
            {
                s.DashboardSettingsTileBg = "#1E3A5F";
                s.DashboardSettingsTileFg = "#FFFFFF";
                s.DashboardThemeTileBg = "#5B21B6";
                s.DashboardThemeTileFg = "#FFFFFF";
            }
            else
            {
                // Dim surfaces get a lighter slate and a brighter violet so the tiles still stand
                // out from the dark dashboard.
                s.DashboardSettingsTileBg = "#4C4F69";
                s.DashboardSettingsTileFg = "#FFFFFF";
                s.DashboardThemeTileBg = "#6D28D9";
                s.DashboardThemeTileFg = "#FFFFFF";
            }
        }

        /// <summary>
        /// Builds a new light UiScheme for a base id. PaperDawn, FrostLite, SageLite and MonoDrift
        /// have their own palettes; LatteSoft and all the dark ids share the Latte palette from the
        /// default branch.
        /// </summary>
        private static UiScheme BuildLightScheme(string presetId)
        {
            switch (presetId)
            {
                // The Stock* ints again mirror colours of this scheme; for example, ToArgb(247,
                // 245, 242) equals SalesBaseBg "#F7F5F2".
                case PaperDawn:
                    // A new instance on each call lets GetUiScheme change it in place without
                    // affecting other callers.
                    return new UiScheme
                    {
                        ChromeFormEdge = "#FAFAF9",
                        SidebarBg = "#EDE6DC",
                        SidebarHover = "#E0D8CC",
                        SidebarSelected = "#D4C9BB",
                        AccentBlue = "#2563EB",
                        AccentBlueDim = "#1D4ED8",
                        TextPrimary = "#1C1917",
                        TextSecondary = "#57534E",
                        TextMuted = "#78716C",
                        DividerColor = "#D6D3D1",
                        DashboardBg = "#FAFAF9",
                        SalesBaseBg = "#F7F5F2",
                        SalesMantelBg = "#FFFFFF",
                        SalesSurfaceBg = "#FFFCF9",
                        SalesSurface1 = "#E8E0D5",
                        SalesOverlay = "#D4CDC4",
                        SalesTextPrimary = "#1C1917",
                        SalesTextMuted = "#57534E",
                        ModWindowBg = "#FFFFFF",
                        ModTextPrimary = "#1C1917",
                        ModTextMuted = "#57534E",
                        ModInputBg = "#FAFAF9",
                        ModInputBorder = "#D6D3D1",
                        ModHeaderBg = "#F5F5F4",
                        ModFooterBg = "#FAFAF9",
                        ModDanger = "#BE123C",
                        ModSuccess = "#15803D",
                        ModSuccessFg = "#FFFFFF",
                        ModChromeGlyph = "#1C1917",
                        ModAccentFg = "#FFFFFF",
                        ModMsgWarning = "#B45309",
                        ModMsgTitleDefault = "#78716C",
                        AccentYellow = "#CA8A04",
                        StockBaseBg = ToArgb(247, 245, 242),
                        StockSurfaceBg = ToArgb(232, 224, 213),
                        StockTextPrimary = ToArgb(28, 25, 23),
                        StockGridAltBg = ToArgb(255, 252, 249),
                        StockHeaderBg = ToArgb(212, 201, 188)
                    };

                // FrostLite is DefaultId, so this palette is what a fresh install or an unreadable
                // setting shows in light mode.
                case FrostLite:
                    // SalesSurfaceBg "#FFFFFF" has brightness 255, so
                    // EnsureDashboardBottomRowContrast gives this scheme the darker bottom-row
                    // tiles.
                    return new UiScheme
                    {
                        ChromeFormEdge = "#F8FAFC",
                        SidebarBg = "#E2E8F0",
                        SidebarHover = "#CBD5E1",
                        SidebarSelected = "#94A3B8",
                        AccentBlue = "#0284C7",
                        AccentBlueDim = "#0369A1",
                        TextPrimary = "#0F172A",
                        TextSecondary = "#334155",
                        TextMuted = "#64748B",
                        DividerColor = "#CBD5E1",
                        DashboardBg = "#F1F5F9",
                        SalesBaseBg = "#F1F5F9",
                        SalesMantelBg = "#FFFFFF",
                        SalesSurfaceBg = "#FFFFFF",
                        SalesSurface1 = "#E2E8F0",
                        SalesOverlay = "#CBD5E1",
                        SalesTextPrimary = "#0F172A",
                        SalesTextMuted = "#475569",
                        ModWindowBg = "#FFFFFF",
                        ModTextPrimary = "#0F172A",
                        ModTextMuted = "#475569",
                        ModInputBg = "#F8FAFC",
                        ModInputBorder = "#CBD5E1",
                        ModHeaderBg = "#E2E8F0",
                        ModFooterBg = "#F1F5F9",
                        ModDanger = "#DC2626",
                        ModSuccess = "#059669",
                        ModSuccessFg = "#FFFFFF",
                        ModChromeGlyph = "#0F172A",
                        ModAccentFg = "#FFFFFF",
                        ModMsgWarning = "#D97706",
                        ModMsgTitleDefault = "#64748B",
                        AccentYellow = "#D97706",
                        StockBaseBg = ToArgb(241, 245, 249),
                        StockSurfaceBg = ToArgb(226, 232, 240),
                        StockTextPrimary = ToArgb(15, 23, 42),
                        StockGridAltBg = ToArgb(248, 250, 252),
                        StockHeaderBg = ToArgb(203, 213, 225)
                    };

                // Here the accent slots hold teal and the text uses deep green tones instead of
                // neutral grey.
                case SageLite:
                    // SalesSurfaceBg "#FAFDFB" is well above the 155 brightness cut, so the darker
                    // bottom-row tile colours apply.
                    return new UiScheme
                    {
                        ChromeFormEdge = "#F4F9F6",
                        SidebarBg = "#DDE8E0",
                        SidebarHover = "#CDDED2",
                        SidebarSelected = "#B8CFC0",
                        AccentBlue = "#0F766E",
                        AccentBlueDim = "#115E59",
                        TextPrimary = "#134E4A",
                        TextSecondary = "#2D6A4F",
                        TextMuted = "#52796F",
                        DividerColor = "#C4D4C8",
                        DashboardBg = "#EDF4EF",
                        SalesBaseBg = "#F0F6F2",
                        SalesMantelBg = "#FFFFFF",
                        SalesSurfaceBg = "#FAFDFB",
                        SalesSurface1 = "#D8E8DD",
                        SalesOverlay = "#BFD8C8",
                        SalesTextPrimary = "#134E4A",
                        SalesTextMuted = "#52796F",
                        ModWindowBg = "#FFFFFF",
                        ModTextPrimary = "#134E4A",
                        ModTextMuted = "#52796F",
                        ModInputBg = "#F4F9F6",
                        ModInputBorder = "#C4D4C8",
                        ModHeaderBg = "#E8F0EB",
                        ModFooterBg = "#EDF4EF",
                        ModDanger = "#BE123C",
                        ModSuccess = "#047857",
                        ModSuccessFg = "#FFFFFF",
                        ModChromeGlyph = "#134E4A",
                        ModAccentFg = "#FFFFFF",
                        ModMsgWarning = "#B45309",
                        ModMsgTitleDefault = "#52796F",
                        AccentYellow = "#CA8A04",
                        StockBaseBg = ToArgb(240, 246, 242),
                        StockSurfaceBg = ToArgb(216, 232, 221),
                        StockTextPrimary = ToArgb(19, 78, 74),
                        StockGridAltBg = ToArgb(250, 253, 251),
                        StockHeaderBg = ToArgb(191, 216, 200)
                    };

                // Only reached in light mode for MonoDrift or SolidMono. In dark mode the same ids
                // use the MonoDrift branch of GetDarkUiSchemeInner.
                case MonoDrift:
                    // All colours are neutral greys, including the accent slots.
                    return new UiScheme
                    {
                        ChromeFormEdge = "#FAFAFA",
                        SidebarBg = "#E4E4E7",
                        SidebarHover = "#D4D4D8",
                        SidebarSelected = "#A1A1AA",
                        AccentBlue = "#52525B",
                        AccentBlueDim = "#3F3F46",
                        TextPrimary = "#18181B",
                        TextSecondary = "#3F3F46",
                        TextMuted = "#71717A",
                        DividerColor = "#D4D4D8",
                        DashboardBg = "#F4F4F5",
                        SalesBaseBg = "#F4F4F5",
                        SalesMantelBg = "#FFFFFF",
                        SalesSurfaceBg = "#FFFFFF",
                        SalesSurface1 = "#E4E4E7",
                        SalesOverlay = "#D4D4D8",
                        SalesTextPrimary = "#18181B",
                        SalesTextMuted = "#52525B",
                        ModWindowBg = "#FFFFFF",
                        ModTextPrimary = "#18181B",
                        ModTextMuted = "#52525B",
                        ModInputBg = "#FAFAFA",
                        ModInputBorder = "#D4D4D8",
                        ModHeaderBg = "#F4F4F5",
                        ModFooterBg = "#FAFAFA",
                        ModDanger = "#DC2626",
                        ModSuccess = "#16A34A",
                        ModSuccessFg = "#FFFFFF",
                        ModChromeGlyph = "#18181B",
                        ModAccentFg = "#FFFFFF",
                        ModMsgWarning = "#CA8A04",
                        ModMsgTitleDefault = "#71717A",
                        AccentYellow = "#CA8A04",
                        StockBaseBg = ToArgb(244, 244, 245),
                        StockSurfaceBg = ToArgb(228, 228, 231),
                        StockTextPrimary = ToArgb(24, 24, 27),
                        StockGridAltBg = ToArgb(250, 250, 250),
                        StockHeaderBg = ToArgb(212, 212, 216)
                    };

                // Catches LatteSoft, CatppuccinMocha, OceanNight and EmberWarm, so the three dark
                // base presets look like Latte in light mode.
                default:
                    // Kept as a separate method, but reached only through this branch.
                    return BuildLatteLightScheme();
            }
        }

        /// <summary>
        /// The Latte light palette. Its surface "#FFFFFF" gives the bright branch of
        /// EnsureDashboardBottomRowContrast.
        /// </summary>
        private static UiScheme BuildLatteLightScheme()
        {
            // Unlike the other light schemes, SalesTextPrimary and TextPrimary differ here
            // ("#212529" against "#11111B").
            return new UiScheme
            {
                ChromeFormEdge = "#FFFFFF",
                SidebarBg = "#E6E9EF",
                SidebarHover = "#D9DCE3",
                SidebarSelected = "#CCD0D9",
                AccentBlue = "#1E66F5",
                AccentBlueDim = "#1D4ED8",
                TextPrimary = "#11111B",
                TextSecondary = "#4C4F69",
                TextMuted = "#6C6F85",
                DividerColor = "#CCD0DA",
                DashboardBg = "#EFF1F5",
                SalesBaseBg = "#F8F9FA",
                SalesMantelBg = "#FFFFFF",
                SalesSurfaceBg = "#FFFFFF",
                SalesSurface1 = "#E9ECEF",
                SalesOverlay = "#CED4DA",
                SalesTextPrimary = "#212529",
                SalesTextMuted = "#495057",
                ModWindowBg = "#FFFFFF",
                ModTextPrimary = "#11111B",
                ModTextMuted = "#4C4F69",
                ModInputBg = "#F8F9FA",
                ModInputBorder = "#CCD0DA",
                ModHeaderBg = "#E6E9EF",
                ModFooterBg = "#EFF1F5",
                ModDanger = "#D20F39",
                ModSuccess = "#40A02B",
                ModSuccessFg = "#FFFFFF",
                ModChromeGlyph = "#11111B",
                ModAccentFg = "#FFFFFF",
                ModMsgWarning = "#DF8E1D",
                ModMsgTitleDefault = "#585B70",
                AccentYellow = "#DF8E1D",
                StockBaseBg = ToArgb(239, 241, 245),
                StockSurfaceBg = ToArgb(204, 208, 218),
                StockTextPrimary = ToArgb(76, 79, 105),
                StockGridAltBg = ToArgb(230, 233, 239),
                StockHeaderBg = ToArgb(188, 192, 204)
            };
        }

        /// <summary>
        /// Packs RGB into the signed 32-bit ARGB int of System.Drawing with alpha 255, so the top
        /// byte is always 0xFF and the result is negative. Example: (15, 23, 42) packs as
        /// 0xFF0F172A. Each component must be 0–255, or System.Drawing throws.
        /// </summary>
        private static int ToArgb(int r, int g, int b)
        {
            // GetStockWinFormsColors later unpacks these ints with Color.FromArgb(int).
            return System.Drawing.Color.FromArgb(r, g, b).ToArgb();
        }

        /// <summary>
        /// Parses a WPF hex colour and copies it into a System.Drawing.Color for WinForms. Unlike
        /// ToArgb, the alpha of an "#AARRGGBB" input is kept.
        /// </summary>
        public static System.Drawing.Color HexToDrawingColor(string hex)
        {
            // Throws if the string cannot be parsed, so scheme fields passed here must be valid
            // colour strings.
            var c = (Color)ColorConverter.ConvertFromString(hex);
            // Alpha is passed first to match the four-argument FromArgb overload.
            return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
        }

        /// <summary>
        /// Gives a WinForms host two colours from the same scheme the WPF side uses: the form edge
        /// from ChromeFormEdge and the host fill from DashboardBg. The full UiScheme is built just
        /// to read these two fields.
        /// </summary>
        public static void GetWinFormsShellColors(string presetId, bool isDark, out System.Drawing.Color formEdge, out System.Drawing.Color hostFill)
        {
            var s = GetUiScheme(presetId, isDark);
            formEdge = HexToDrawingColor(s.ChromeFormEdge);
            // For the default FrostLite in light mode, this yields "#F8FAFC" for the edge and
            // "#F1F5F9" for the fill.
            hostFill = HexToDrawingColor(s.DashboardBg);
        }

        /// <summary>FormSales ve satış alt pencereleri: ana SalesBaseBg (taban) ile aynı kabuk rengi.</summary>
        public static void GetSalesPageShellColors(string presetId, bool isDark, out System.Drawing.Color formAndHostFill)
        {
            // Same preset and dark-flag rules as GetUiScheme, including the light-to-Mocha
            // fallback in dark mode.
            var s = GetUiScheme(presetId, isDark);
            // One colour serves both the form and its host, so the sales windows show no visible
            // edge between them.
            formAndHostFill = HexToDrawingColor(s.SalesBaseBg);
        }

        /// <summary>
        /// Unlike the other helpers, this one takes no preset id. It reads the saved preset from
        /// the database on every call, so it follows the stored choice rather than one not yet
        /// saved.
        /// </summary>
        public static void GetStockWinFormsColors(bool isDark, out System.Drawing.Color baseBg, out System.Drawing.Color surfaceBg, out System.Drawing.Color textPrimary, out System.Drawing.Color gridAltBg, out System.Drawing.Color headerBg)
        {
            // If the setting cannot be read, GetSavedPresetIdOrDefault returns DefaultId, so stock
            // colours still come back, just from FrostLite or its dark fallback.
            var s = GetUiScheme(GetSavedPresetIdOrDefault(), isDark);
            // The ints already carry alpha 255 from ToArgb, so FromArgb(int) restores opaque
            // colours.
            baseBg = System.Drawing.Color.FromArgb(s.StockBaseBg);
            surfaceBg = System.Drawing.Color.FromArgb(s.StockSurfaceBg);
            textPrimary = System.Drawing.Color.FromArgb(s.StockTextPrimary);
            gridAltBg = System.Drawing.Color.FromArgb(s.StockGridAltBg);
            headerBg = System.Drawing.Color.FromArgb(s.StockHeaderBg);
        }

        /// <summary>Kaydedilmiş veya eski parametreli ID'yi geçerli presete çevirir (ör. SharedToolWindowsDark → CatppuccinMocha).</summary>
        public static string NormalizePresetId(string presetId)
        {
            // Null, empty and whitespace-only ids all become DefaultId.
            if (string.IsNullOrWhiteSpace(presetId))
                return DefaultId;

            // Surrounding spaces are ignored, but the comparisons below are exact and
            // case-sensitive, so "frostlite" is not recognized and becomes DefaultId.
            var p = presetId.Trim();
            // This list must match SelectablePresetIds: an id missing here is silently turned into
            // DefaultId on save and on load.
            if (p == CatppuccinMocha || p == OceanNight || p == EmberWarm || p == MonoDrift || p == LatteSoft || p == PaperDawn || p == FrostLite || p == SageLite
                || p == SolidMocha || p == SolidOcean || p == SolidAmber || p == SolidMono || p == SolidLatte || p == SolidPaper || p == SolidFrost || p == SolidSage)
                return p;

            // Eski sürümlerden kalan DB değeri (satış alt tonları)
            if (p == "SharedToolWindowsDark" || p == "SalesDialogsMocha")
                return CatppuccinMocha;

            // Any other unknown value falls back to the default theme rather than raising an
            // error.
            return DefaultId;
        }

        /// <summary>Presete göre birleştirilecek XAML kaynak sözlükleri (Okyanus: Shared, Amber: Catppuccin satış fırçaları).</summary>
        public static Uri[] GetMergedDictionaryUris(string presetId)
        {
            // Which dictionaries are used does not depend on light or dark mode; only the base
            // preset decides.
            presetId = NormalizePresetId(presetId);
            // Solid variants get the same dictionaries as their base, so SolidOcean also loads the
            // shared theme.
            if (SolidPresetToCore.TryGetValue(presetId, out var solidCore))
                presetId = solidCore;

            switch (presetId)
            {
                case OceanNight:
                    // A one-element array is built on each call; the Uri instances themselves are
                    // shared static fields.
                    return new[] { SharedThemeUri };
                case EmberWarm:
                    return new[] { CatppuccinSalesBrushesUri };
                default:
                    // All other presets merge no extra dictionary, and the empty array lets
                    // callers loop over the result without a null check.
                    return Array.Empty<Uri>();
            }
        }

        /// <summary>
        /// Pack URIs point to XAML resources compiled into the MelsaFen assembly. They are resolved
        /// only when the caller loads the dictionary, so a wrong path surfaces there, not here.
        /// </summary>
        private static readonly Uri SharedThemeUri = new Uri("pack://application:,,,/MelsaFen;component/Component/Themes/WpfSharedTheme.xaml", UriKind.Absolute);
        private static readonly Uri CatppuccinSalesBrushesUri = new Uri("pack://application:,,,/MelsaFen;component/Component/Themes/WpfCatppuccinSalesBrushes.xaml", UriKind.Absolute);

        /// <summary>
        /// Ordinal comparison matches the exact, case-sensitive checks in NormalizePresetId.
        /// Lookups are made only after normalization, so a miss means the id is a base preset.
        /// </summary>
        private static readonly Dictionary<string, string> SolidPresetToCore =
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                { SolidMocha, CatppuccinMocha },
                { SolidOcean, OceanNight },
                { SolidAmber, EmberWarm },
                { SolidLatte, LatteSoft },
                { SolidPaper, PaperDawn },
                { SolidFrost, FrostLite },
                { SolidSage, SageLite },
                { SolidMono, MonoDrift },
            };

        /// <summary>Seçilebilir WPF tema kimlikleri (gradyan + net).</summary>
        public static string[] SelectablePresetIds { get; } = { CatppuccinMocha, OceanNight, EmberWarm, MonoDrift, LatteSoft, PaperDawn, FrostLite, SageLite, SolidMocha, SolidOcean, SolidAmber, SolidMono, SolidLatte, SolidPaper, SolidFrost, SolidSage };

        /// <summary>
        /// Data for one gallery entry. Id is the preset id to save when the tile is chosen, and
        /// Strip holds the preview brushes from Strip.
        /// </summary>
        public sealed class GalleryTile
        {
            public string Id { get; set; }
            public string Title { get; set; }
            public string Subtitle { get; set; }
            public Brush[] Strip { get; set; }
        }

        /// <summary>
        /// A titled group of gallery tiles. Tiles may be null, which GetGalleryTiles skips.
        /// </summary>
        public sealed class GallerySection
        {
            public string Title { get; set; }
            public string Hint { get; set; }
            public GalleryTile[] Tiles { get; set; }
        }

        /// <summary>
        /// Public fields rather than properties. Colours are "#RRGGBB" strings, except the Stock*
        /// fields, which are packed ARGB ints for WinForms.
        /// </summary>
        public sealed class UiScheme
        {
            /// <summary>
            /// Outer edge colour of the form, which GetWinFormsShellColors converts for WinForms.
            /// </summary>
            public string ChromeFormEdge;
            public string SidebarBg;
            public string SidebarHover;
            public string SidebarSelected;
            /// <summary>
            /// The main accent of the preset. The name is historical to the field only: Ember uses
            /// orange, MonoDrift grey, SageLite teal.
            /// </summary>
            public string AccentBlue;
            public string AccentBlueDim;
            public string TextPrimary;
            public string TextSecondary;
            public string TextMuted;
            public string DividerColor;
            /// <summary>
            /// Used as the WinForms host fill by GetWinFormsShellColors.
            /// </summary>
            public string DashboardBg;
            /// <summary>
            /// Shell colour of the sales windows, returned by GetSalesPageShellColors.
            /// </summary>
            public string SalesBaseBg;
            public string SalesMantelBg;
            /// <summary>
            /// Its brightness decides which bottom-row tile colours
            /// EnsureDashboardBottomRowContrast chooses.
            /// </summary>
            public string SalesSurfaceBg;
            public string SalesSurface1;
            public string SalesOverlay;
            public string SalesTextPrimary;
            public string SalesTextMuted;
            public string ModWindowBg;
            public string ModTextPrimary;
            public string ModTextMuted;
            public string ModInputBg;
            public string ModInputBorder;
            public string ModHeaderBg;
            public string ModFooterBg;
            public string ModDanger;
            public string ModSuccess;
            public string ModSuccessFg;
            public string ModChromeGlyph;
            public string ModAccentFg;
            public string ModMsgWarning;
            public string ModMsgTitleDefault;
            public string AccentYellow;
            /// <summary>
            /// Packed ARGB from ToArgb, read back with System.Drawing.Color.FromArgb(int). A value
            /// of 0 would be fully transparent black, which the shown builders never produce.
            /// </summary>
            public int StockBaseBg;
            public int StockSurfaceBg;
            public int StockTextPrimary;
            public int StockGridAltBg;
            public int StockHeaderBg;

            /// <summary>Net* temalarda 8 ana ekran kutucuğunun düz renkleri.</summary>
            public string[] DashboardNetTileHex;

            /// <summary>Ayarlar / Tema kutusu — zemin parlaklığına göre seçilen renkler.</summary>
            public string DashboardSettingsTileBg;

            /// <summary>
            /// Always set together with DashboardSettingsTileBg; in both branches of
            /// EnsureDashboardBottomRowContrast it is white.
            /// </summary>
            public string DashboardSettingsTileFg;
            /// <summary>
            /// Violet background of the theme tile. Its shade depends on the same brightness check
            /// as the settings tile.
            /// </summary>
            public string DashboardThemeTileBg;
            /// <summary>
            /// Set to white in both branches, like the settings tile foreground.
            /// </summary>
            public string DashboardThemeTileFg;
        }
    }
}
