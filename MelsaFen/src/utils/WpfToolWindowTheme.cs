/*
 * Applies the saved colour preset to WPF windows and controls in two layers. The first rebuilds an
 * element's merged dictionaries: the preset's dictionary URIs, then the modal form brushes, then
 * the dark combo dictionary. Because WPF searches merged dictionaries from last to first, later
 * entries win on shared keys. The second writes brushes computed from the preset's UiScheme
 * straight into an element's own Resources, which override any merged dictionary for that element
 * and its children. The private helpers blend, darken, lighten or re-alpha colours and return
 * frozen brushes. Public methods swallow their exceptions, so a theming failure leaves the element
 * as it was or only partly themed.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MelsaFen.utils
{
    /// <summary>
    /// Seçili renk şablonu için ayrı windows.xaml + ton gruplarını yükler.
    /// </summary>
    public static class WpfToolWindowTheme
    {
        /// <summary>XAML ayrıştırılmadan hemen önce: preset + form fırçaları + koyu combo sözlükleri.</summary>
        public static void MergePresetDictionariesBeforeInitializeComponent(Window window)
        {
            if (window == null) return;
            try
            {
                window.Resources.MergedDictionaries.Clear();
                foreach (var u in WpfThemePreset.GetMergedDictionaryUris(
                    WpfThemePreset.GetSavedPresetIdOrDefault()))
                    window.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = u });
                window.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = ModalFormBrushesUri });
                window.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = DarkComboStandaloneUri });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same dictionary rebuild as the pre-InitializeComponent variant, plus the runtime modal
        /// colours. When setWindowBackground is true, it also sets the background, the taskbar
        /// entry and the icon.
        /// </summary>
        public static void Prepare(Window window, bool setWindowBackground = true)
        {
            if (window == null) return;
            try
            {
                // Clearing first keeps repeated calls, such as those after a preset change, from
                // stacking duplicate dictionaries.
                window.Resources.MergedDictionaries.Clear();
                foreach (var u in WpfThemePreset.GetMergedDictionaryUris(
                    WpfThemePreset.GetSavedPresetIdOrDefault()))
                    window.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = u });
                // Added after the preset dictionaries so these two take precedence where keys
                // overlap.
                window.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = ModalFormBrushesUri });
                window.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = DarkComboStandaloneUri });
                WpfThemeRuntime.ApplyCurrentModalColorsToWindow(window);
                if (setWindowBackground)
                {
                    // A resource reference rather than a fixed brush, so the background follows
                    // later changes to BaseBgBrush.
                    window.SetResourceReference(Control.BackgroundProperty, "BaseBgBrush");
                    window.ShowInTaskbar = true;
                    TryApplyTaskbarIconToWindow(window);
                }
            }
            catch
            {
            }
        }

        /// <summary>Pencerenin simgesi yoksa uygulama simge dosyasını görev çubuğu simgesi olarak atar.</summary>
        private static void TryApplyTaskbarIconToWindow(Window window)
        {
            // An icon the window already has is kept.
            if (window == null || window.Icon != null) return;
            try
            {
                string iconPath = AppIconFile.TryFindIconFile();
                // A missing or empty path leaves the icon unset and does not throw.
                if (string.IsNullOrEmpty(iconPath) || !File.Exists(iconPath))
                    return;
                window.Icon = BitmapFrame.Create(new Uri(iconPath, UriKind.Absolute));
            }
            catch
            {
            }
        }

        /// <summary>Mesaj kutusu: saydam kabukta pencere arka planı atanmaz.</summary>
        public static void PrepareForMessageBox(Window window)
        {
            if (window == null) return;
            // A transparent shell is one that allows transparency and has a solid background with
            // alpha 0. A gradient or non-solid background does not count, so such a window still
            // gets BaseBgBrush.
            bool transparentShell = window.AllowsTransparency
                && window.Background is SolidColorBrush bg
                && bg.Color.A == 0;
            // Skipping the background for transparent shells keeps them see-through. Prepare would
            // otherwise paint BaseBgBrush over them.
            Prepare(window, !transparentShell);
        }

        /// <summary>Satış penceresiyle benzer koyu palet.</summary>
        public static void ApplySalesAlignedBrushes(FrameworkElement fe)
        {
            if (fe == null) return;
            try
            {
                // The scheme depends on both the saved preset and the current light/dark flag.
                // Calling this again after either changes yields new brushes.
                WpfThemePreset.UiScheme sp = WpfThemePreset.GetUiScheme(
                    WpfThemePreset.GetSavedPresetIdOrDefault(), ThemeHelper.IsDark);
                // These are set in the element's local Resources and override merged dictionaries.
                // If any hex string fails to parse, the catch stops the method there: keys already
                // set stay in place and the rest are not written.
                fe.Resources["BaseBgBrush"]         = HexBrush(sp.SalesBaseBg);
                fe.Resources["MantelBgBrush"]       = HexBrush(sp.SalesMantelBg);
                fe.Resources["SurfaceBgBrush"]      = HexBrush(sp.SalesSurfaceBg);
                fe.Resources["Surface1Brush"]       = HexBrush(sp.SalesSurface1);
                fe.Resources["OverlayBrush"]        = HexBrush(sp.SalesOverlay);
                fe.Resources["TextPrimaryBrush"]    = HexBrush(sp.SalesTextPrimary);
                fe.Resources["TextMutedBrush"]      = HexBrush(sp.SalesTextMuted);
                fe.Resources["AccentBlueBrush"]     = HexBrush(sp.AccentBlue);
                fe.Resources["AccentBlueDimBrush"]  = HexBrush(sp.AccentBlueDim);
                // Stored as a Color, not a Brush, for consumers that need a Color value.
                // TryGetBrush on this key would fall back, since it is not a Brush.
                fe.Resources["AccentYellow"]        = (Color)ColorConverter.ConvertFromString(sp.AccentYellow);
                fe.Resources["AccentYellowBrush"]   = HexBrush(sp.AccentYellow);
                // Renkli pill/rozet üstündeki metin (parlak zemin üzerinde okunaklı koyu).
                fe.Resources["ContrastCaptionBrush"] = HexBrush("#11111B");
                // Kırmızı/yeşil/turuncu/camgöbeği aksan zeminleri.
                fe.Resources["AccentRedBrush"]     = HexBrush(sp.ModDanger);
                fe.Resources["AccentGreenBrush"]   = HexBrush(sp.ModSuccess);
                fe.Resources["AccentOrange"]       = (Color)ColorConverter.ConvertFromString(sp.ModMsgWarning);
                fe.Resources["AccentOrangeBrush"]  = HexBrush(sp.ModMsgWarning);
                // Teal reuses the AccentBlueDim colour, so it matches AccentBlueDimBrush.
                fe.Resources["AccentTeal"]       = (Color)ColorConverter.ConvertFromString(sp.AccentBlueDim);
                fe.Resources["AccentTealBrush"]   = HexBrush(sp.AccentBlueDim);
                fe.Resources["TextOnBrightAccent"]=(Color)ColorConverter.ConvertFromString(sp.ModAccentFg);
                fe.Resources["TextOnBrightAccentBrush"] = HexBrush(sp.ModAccentFg);
                // Dashboard arka planı
                fe.Resources["DashboardBgBrush"]    = HexBrush(sp.DashboardBg);
                { Color dashboardBg = (Color)ColorConverter.ConvertFromString(sp.DashboardBg);
                  // Alpha 170 of 255 gives about 67% cover of the dashboard colour.
                  fe.Resources["LoadingOverlayBrush"] = OverlayBrush(dashboardBg, 170); }
                fe.Resources["JustUpdatedRowBgBrush"] = JustUpdatedRowBrush(sp);
                { Color _ch = (Color)ColorConverter.ConvertFromString(sp.ModChromeGlyph);
                  // Alpha 51 is about a 20% wash of the chrome glyph colour.
                  fe.Resources["ChromeWashBrush"] = OverlayBrush(_ch, 51); }
                // Alpha 128 gives a roughly half-opaque black scrim.
                fe.Resources["LoadingScrimBrush"] = OverlayBrush(Colors.Black, 128);
                { Color _red = (Color)ColorConverter.ConvertFromString(sp.ModDanger);
                  // The danger colour at alpha 96, about 38% opacity.
                  fe.Resources["AccentRedBorderMutedBrush"] = OverlayBrush(_red, 96);
                  fe.Resources["ReportNegativeRowBgBrush"] = ReportNegativeRowBgBrush(sp);
                  fe.Resources["ReportNegativeRowFgBrush"] = HexBrush("#FFE8E8");
                  // Darkens the danger colour 12%; for example, a red channel of 200 becomes 176.
                  fe.Resources["ReportCariSummaryBorderBrush"] = BlendTowardBlack(_red, 0.12);
                  fe.Resources["ReportCariSummaryTitleBrush"] = BlendTowardWhite(_red, 0.28);
                  Color _warn = (Color)ColorConverter.ConvertFromString(sp.ModMsgWarning);
                  fe.Resources["ReportPackageSummaryBorderBrush"] = HexBrush(sp.ModMsgWarning);
                  fe.Resources["ReportPackageSummaryTitleBrush"] = BlendTowardWhite(_warn, 0.22);
                  fe.Resources["RegisterCancelHoverBrush"] = BlendTowardBlack(_red, 0.18);
                  fe.Resources["RegisterSaveHoverBrush"] = BlendTowardBlack((Color)ColorConverter.ConvertFromString(sp.ModSuccess), 0.15);
                  Color _surf = (Color)ColorConverter.ConvertFromString(sp.SalesSurfaceBg);
                  Color _mant = (Color)ColorConverter.ConvertFromString(sp.SalesMantelBg);
                  // 42% of the way from the danger colour toward the surface colour.
                  fe.Resources["CreditRowBlockedBgBrush"] = MixRgb(_red, _surf, 0.42);
                  // Dark themes mix 40% warning into the surface colour. Light themes mix 28%
                  // warning into the mantel colour.
                  fe.Resources["CreditRowLimitWarningBgBrush"] = ThemeHelper.IsDark
                      ? MixRgb(_surf, _warn, 0.40)
                      : MixRgb(_mant, _warn, 0.28);
                }
                // Older key names get the very same brush instances. This block must stay after
                // the assignments above because it reads those keys back.
                fe.Resources["PrimaryColor"]      = fe.Resources["AccentBlueBrush"];
                fe.Resources["SuccessColor"]    = fe.Resources["AccentGreenBrush"];
                fe.Resources["DangerColor"]     = fe.Resources["AccentRedBrush"];
                fe.Resources["TextColor"]       = fe.Resources["TextPrimaryBrush"];
                fe.Resources["BgColor"]         = fe.Resources["MantelBgBrush"];
                fe.Resources["SubTextColor"]    = fe.Resources["TextMutedBrush"];
                fe.Resources["BgBrush"]         = fe.Resources["BaseBgBrush"];
                fe.Resources["TextBrush"]       = fe.Resources["TextPrimaryBrush"];
                fe.Resources["SurfaceBrush"]    = fe.Resources["SurfaceBgBrush"];
                fe.Resources["LightBg"]         = fe.Resources["BaseBgBrush"];
                fe.Resources["LightBoxBg"]      = fe.Resources["SurfaceBgBrush"];
                fe.Resources["PrimaryText"]     = fe.Resources["TextPrimaryBrush"];
                fe.Resources["BorderColor"]     = fe.Resources["OverlayBrush"];
                fe.Resources["AccentColor"]     = fe.Resources["AccentBlueBrush"];
            }
            catch { }
        }

        /// <summary>Login görünümü: şablon sözlükleri + varsayılan arka plan (açık/koyu preset uyumu).</summary>
        public static void PrepareLoginView(UserControl uc)
        {
            if (uc == null) return;
            try
            {
                // Same dictionary order as Prepare, applied to a UserControl. The background is
                // always set, since there is no transparent-shell case here.
                uc.Resources.MergedDictionaries.Clear();
                foreach (var u in WpfThemePreset.GetMergedDictionaryUris(
                    WpfThemePreset.GetSavedPresetIdOrDefault()))
                    uc.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = u });
                uc.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = ModalFormBrushesUri });
                uc.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = DarkComboStandaloneUri });
                WpfThemeRuntime.ApplyCurrentModalColorsTo(uc);
                uc.SetResourceReference(Control.BackgroundProperty, "BaseBgBrush");
            }
            catch
            {
            }
        }

        /// <summary>Kayıt formları için açık palet token değerleri.</summary>
        public static void ApplyRegisterFormLightPalette(FrameworkElement fe)
        {
            if (fe == null) return;
            try
            {
                // Fixed light values that ignore the saved preset and dark flag. Text, border and
                // background keys are each written under both their old and new names.
                fe.Resources["TextColor"]       = HexBrush("#1F2937");
                fe.Resources["TextPrimaryBrush"] = HexBrush("#1F2937");
                fe.Resources["SubTextColor"]    = HexBrush("#6B7280");
                fe.Resources["TextMutedBrush"]   = HexBrush("#6B7280");
                fe.Resources["BgColor"]         = HexBrush("#FFFFFF");
                fe.Resources["MantelBgBrush"]   = HexBrush("#FFFFFF");
                // Pano/kartlar — saf beyaz yerine hafif kırık zemin.
                fe.Resources["SurfaceBgBrush"]  = HexBrush("#F9FAFB");
                // Girdi / kenarlık çizgisi — açık gri.
                fe.Resources["BorderColor"]     = HexBrush("#D1D5DB");
                fe.Resources["OverlayBrush"]    = HexBrush("#D1D5DB");
                fe.Resources["BaseBgBrush"]      = HexBrush("#FFFFFF");
                // Control and Panel declare separate Background properties, so each is handled on
                // its own. These are fixed values, not resource references, so later changes to
                // BaseBgBrush do not affect them.
                if (fe is Control ctl)
                    ctl.Background = HexBrush("#FFFFFF");
                else if (fe is Panel panel)
                    panel.Background = HexBrush("#FFFFFF");
            }
            catch
            {
            }
        }

        /// <summary>Dashboard pencere arka planı: banner (öncelik), yoksa background.png; hata olursa görsel gizlenir.</summary>
        public static void TrySetMarketBackdropImage(Image target, double imageOpacity = 0.2)
        {
            if (target == null) return;
            // Set before the try, so the opacity applies even when loading fails and the image is
            // collapsed.
            target.Opacity = imageOpacity;
            try
            {
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                // banner.png is checked before background.png, and the first file found wins.
                foreach (string name in new[] { "banner.png", "background.png" })
                {
                    string path = Path.Combine(baseDir, "images", name);
                    if (!File.Exists(path))
                        continue;
                    var bmp = new BitmapImage();
                    bmp.BeginInit();
                    bmp.UriSource = new Uri(path, UriKind.Absolute);
                    // OnLoad decodes the whole file during EndInit, so the file is not held open
                    // and decode errors reach the catch. IgnoreImageCache makes a replaced file
                    // load fresh.
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    bmp.EndInit();
                    // Freezing makes the bitmap read-only and usable from other threads.
                    bmp.Freeze();
                    target.Source = bmp;
                    target.Visibility = Visibility.Visible;
                    return;
                }

                // Reached only when neither file exists in the images folder. The site-of-origin
                // pack URI is tried, and a failure there collapses the image.
                var banner = new Uri(
                    "pack://siteoforigin:,,,/images/banner.png",
                    UriKind.Absolute);
                var fb = new BitmapImage();
                fb.BeginInit();
                fb.UriSource = banner;
                fb.CacheOption = BitmapCacheOption.OnLoad;
                fb.EndInit();
                fb.Freeze();
                target.Source = fb;
                target.Visibility = Visibility.Visible;
            }
            catch
            {
                target.Source = null;
                target.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>Baz rengin verilen saydamlıkla donuk fırçası.</summary>
        private static SolidColorBrush OverlayBrush(Color baseRgb, byte alpha)
        {
            // Keeps the RGB of the base colour and replaces only its alpha.
            var b = new SolidColorBrush(Color.FromArgb(alpha, baseRgb.R, baseRgb.G, baseRgb.B));
            b.Freeze();
            return b;
        }

        /// <summary>Az önce güncellenen satırın hafif aksan zemini (Mantel ile başarı renginin opak harmanı).</summary>
        private static SolidColorBrush JustUpdatedRowBrush(WpfThemePreset.UiScheme s)
        {
            var m = (Color)ColorConverter.ConvertFromString(s.SalesMantelBg);
            var succ = (Color)ColorConverter.ConvertFromString(s.ModSuccess);
            // 38% success colour mixed into the mantel colour. For example, mantel R 30 and
            // success R 166 give 30×0.62 + 166×0.38 = 81.68, rounded to 82.
            const double k = 0.38d;
            byte r = (byte)Math.Min(255d, Math.Round(m.R * (1d - k) + succ.R * k, MidpointRounding.AwayFromZero));
            byte g = (byte)Math.Min(255d, Math.Round(m.G * (1d - k) + succ.G * k, MidpointRounding.AwayFromZero));
            byte b = (byte)Math.Min(255d, Math.Round(m.B * (1d - k) + succ.B * k, MidpointRounding.AwayFromZero));
            var br = new SolidColorBrush(Color.FromRgb(r, g, b));
            br.Freeze();
            return br;
        }

        /// <summary>Serbest hex metinden donuk fırça üretir.</summary>
        private static SolidColorBrush HexBrush(string hex)
        {
            var b = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
            b.Freeze();
            return b;
        }

        /// <summary>Rapor: negatif kâr satırı zemini — ModDanger ile Mantel harmanı.</summary>
        private static SolidColorBrush ReportNegativeRowBgBrush(WpfThemePreset.UiScheme scheme)
        {
            var den = (Color)ColorConverter.ConvertFromString(scheme.ModDanger);
            var bg = (Color)ColorConverter.ConvertFromString(scheme.SalesMantelBg);
            // 60% danger colour over the mantel background. For example, background R 30 and
            // danger R 243 give 12 + 145.8 = 157.8, rounded to 158.
            const double denWeight = 0.6;
            byte r = (byte)Math.Min(255d, Math.Round(bg.R * (1 - denWeight) + den.R * denWeight, MidpointRounding.AwayFromZero));
            byte g = (byte)Math.Min(255d, Math.Round(bg.G * (1 - denWeight) + den.G * denWeight, MidpointRounding.AwayFromZero));
            byte b = (byte)Math.Min(255d, Math.Round(bg.B * (1 - denWeight) + den.B * denWeight, MidpointRounding.AwayFromZero));
            var br = new SolidColorBrush(Color.FromRgb(r, g, b));
            br.Freeze();
            return br;
        }

        /// <summary>Baz rengi siyaha doğru harmanlar (0..1).</summary>
        private static SolidColorBrush BlendTowardBlack(Color baseRgb, double amount)
        {
            // The amount is clamped to 0..1. Each channel is scaled by 1 - amount; for example, R
            // 200 at 0.12 gives 176.
            amount = Math.Max(0, Math.Min(1, amount));
            double f = 1 - amount;
            byte r = (byte)Math.Max(0, Math.Min(255, Math.Round(baseRgb.R * f, MidpointRounding.AwayFromZero)));
            byte g = (byte)Math.Max(0, Math.Min(255, Math.Round(baseRgb.G * f, MidpointRounding.AwayFromZero)));
            byte b = (byte)Math.Max(0, Math.Min(255, Math.Round(baseRgb.B * f, MidpointRounding.AwayFromZero)));
            var br = new SolidColorBrush(Color.FromRgb(r, g, b));
            br.Freeze();
            return br;
        }

        /// <summary>Baz rengi beyaza doğru harmanlar (0..1) — metin kontrastı artırır.</summary>
        private static SolidColorBrush BlendTowardWhite(Color baseRgb, double amount)
        {
            amount = Math.Max(0, Math.Min(1, amount));
            // Moves each channel toward 255 by the amount. For example, R 200 at 0.28 gives 200 +
            // 55×0.28 = 215.4, rounded to 215.
            byte r = (byte)Math.Min(255, Math.Round(baseRgb.R + (255 - baseRgb.R) * amount, MidpointRounding.AwayFromZero));
            byte g = (byte)Math.Min(255, Math.Round(baseRgb.G + (255 - baseRgb.G) * amount, MidpointRounding.AwayFromZero));
            byte b = (byte)Math.Min(255, Math.Round(baseRgb.B + (255 - baseRgb.B) * amount, MidpointRounding.AwayFromZero));
            var br = new SolidColorBrush(Color.FromRgb(r, g, b));
            br.Freeze();
            return br;
        }

        /// <summary>Zemin parlaklığına göre okunaklı metin rengi.</summary>
        public static Brush ContrastingForeground(Color background)
        {
            // A weighted luma with weights 0.299, 0.587 and 0.114, scaled to 0..1. Pure yellow
            // gives 0.886 (at least 0.58) and gets the dark text; pure blue gives 0.114 and gets
            // white.
            double luminance = (0.299 * background.R + 0.587 * background.G + 0.114 * background.B) / 255d;
            var brush = new SolidColorBrush(luminance >= 0.58 ? Color.FromRgb(17, 17, 27) : Colors.White);
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// A gradient is judged by its first stop only. Null, empty gradients and other brush types
        /// fall back to Gray, which scores about 0.502 and so gets white.
        /// </summary>
        public static Brush ContrastingForegroundForBrush(Brush background)
        {
            if (background is SolidColorBrush sc)
                return ContrastingForeground(sc.Color);
            if (background is LinearGradientBrush lb && lb.GradientStops != null && lb.GradientStops.Count > 0)
                return ContrastingForeground(lb.GradientStops[0].Color);
            return ContrastingForeground(Colors.Gray);
        }

        public static Brush TryGetBrush(FrameworkElement fe, string key, Brush fallback)
        {
            try
            {
                if (fe != null)
                {
                    // TryFindResource searches up the element tree and then the application
                    // resources. A value under the key that is not a Brush counts as not found.
                    var brush = fe.TryFindResource(key) as Brush;
                    if (brush != null) return brush;
                }
            }
            catch { }
            // With a null fallback, the result is the contrast brush for Gray, which is white.
            return fallback ?? ContrastingForeground(Colors.Gray);
        }

        private static SolidColorBrush MixRgb(Color a, Color b, double tTowardB)
        {
            // t is clamped to 0..1: 0 returns a, 1 returns b. For example, at 0.42 a channel going
            // from 200 to 30 becomes 200 - 170×0.42 = 128.6, rounded to 129.
            tTowardB = Math.Max(0, Math.Min(1, tTowardB));
            byte r = (byte)Math.Min(255, Math.Round(a.R + (b.R - a.R) * tTowardB, MidpointRounding.AwayFromZero));
            byte g = (byte)Math.Min(255, Math.Round(a.G + (b.G - a.G) * tTowardB, MidpointRounding.AwayFromZero));
            byte blue = (byte)Math.Min(255, Math.Round(a.B + (b.B - a.B) * tTowardB, MidpointRounding.AwayFromZero));
            var br = new SolidColorBrush(Color.FromRgb(r, g, blue));
            br.Freeze();
            return br;
        }

        /// <summary>
        /// Renk şablonu değişince zaten açık olan pencerenin sözlüklerini ve arka planını yeniden uygular.
        /// </summary>
        public static void RefreshWindowChromeAfterPresetChange(Window window)
        {
            // Re-themes an already open window after a preset change. The type checks run before
            // the generic Prepare so that these window types are not given the default treatment.
            if (window == null)
                return;
            try
            {
                if (window is MelsaFen.Component.GeneralPages.WpfThemedMessageBox)
                {
                    PrepareForMessageBox(window);
                    return;
                }

                if (window is MelsaFen.Component.GeneralPages.WpfOdealLeadWindow)
                {
                    // This window type is re-themed without having BaseBgBrush set as its
                    // background.
                    Prepare(window, false);
                    return;
                }

                if (window is MelsaFen.Component.GeneralPages.WpfVersionInformationHostWindow infoShell)
                {
                    Prepare(infoShell, true);
                    // The hosted view is re-themed separately with the current dark flag, in
                    // addition to the window's dictionaries.
                    infoShell.RootView?.ApplyTheme(ThemeHelper.IsDark);
                    return;
                }

                Prepare(window, true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Modal form fırçaları ve bağımsız koyu combo sözlüklerinin adresleri.
        /// </summary>
        private static readonly Uri ModalFormBrushesUri = new Uri(
            "pack://application:,,,/MelsaFen;component/Component/Themes/WpfModalFormBrushes.xaml",
            UriKind.Absolute);
        /// <summary>
        /// Static URIs used, along with the modal brushes URI above, by every method that rebuilds
        /// merged dictionaries.
        /// </summary>
        private static readonly Uri DarkComboStandaloneUri = new Uri(
            "pack://application:,,,/MelsaFen;component/Component/Themes/WpfDarkComboStandalone.xaml",
            UriKind.Absolute);
    }
}
