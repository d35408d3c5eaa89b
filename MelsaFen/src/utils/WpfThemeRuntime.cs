/*
 * Carries a theme preset or a dark/light switch to every open surface of the app: the WinForms
 * main, sales, stock and login-style forms, every WPF window, and the customer display.
 * ApplyPreset normalizes and saves the id, sets ThemeHelper's dark flag from it and mirrors that
 * flag into WpfMainView. It then runs the same refresh sequence that RefreshAfterDarkLightToggle
 * runs with the saved id. Modal windows are colored through ApplyCurrentModalColorsTo, which
 * writes scheme colors and brushes into the element's resources and then overrides or clears
 * SystemColors keys in both the element's and the application's dictionaries. Most steps swallow
 * their own exceptions so that one failing surface does not stop the others.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MelsaFen.Component.GeneralPages;
using MediaBrush = System.Windows.Media.Brush;
using MediaColor = System.Windows.Media.Color;
using MediaColorConverter = System.Windows.Media.ColorConverter;
using MediaSolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace MelsaFen.utils
{
    public static class WpfThemeRuntime
    {
        /// <summary>
        /// Finds the MainPage to re-theme by scanning from the end of OpenForms. It returns the
        /// first page that is visible and not disposed, otherwise the first page that is only not
        /// disposed, otherwise null. An exception while enumerating also yields null. For example,
        /// with pages [A visible, B hidden], the first loop skips B and returns A.
        /// </summary>
        private static MainPage GetTargetMainPageForThemeSync()
        {
            try
            {
                var openPages = Application.OpenForms.OfType<MainPage>().ToList();
                for (int i = openPages.Count - 1; i >= 0; i--)
                {
                    var p = openPages[i];
                    if (p != null && !p.IsDisposed && p.Visible)
                        return p;
                }

                // Fallback pass, so that a live but hidden page still receives the preset.
                for (int i = openPages.Count - 1; i >= 0; i--)
                {
                    var p = openPages[i];
                    if (p != null && !p.IsDisposed)
                        return p;
                }
            }
            catch
            {
            }

            return null;
        }

        public static void ApplyPreset(string presetId)
        {
            // The id is normalized before it is saved, so the stored value and every later lookup
            // use the same canonical id.
            presetId = WpfThemePreset.NormalizePresetId(presetId);
            WpfThemePreset.SavePresetId(presetId);

            // Chrome is dark unless the preset prefers light chrome. This must run first because
            // every refresh below reads ThemeHelper.IsDark.
            ThemeHelper.SetTheme(!WpfThemePreset.PreferLightChrome(presetId));
            WpfMainView.IsDarkMode = ThemeHelper.IsDark;

            // If no usable MainPage exists, this step is skipped and the other surfaces are still
            // refreshed.
            GetTargetMainPageForThemeSync()?.ApplyGlobalThemePreset(presetId);
            RefreshSalesAndStockChrome();
            RefreshOpenWpfWindows();
            RefreshLoginPageWpfChrome();
            // A failure in the customer display is discarded so that it cannot abort the theme
            // change.
            try
            {
                MelsaFen.CustomerDisplay.CustomerDisplayService.Instance.RefreshTheme();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Dark/Light toggle: re-apply the saved WPF color preset and refresh all open chrome so both themes stay in sync.
        /// </summary>
        public static void RefreshAfterDarkLightToggle()
        {
            // Unlike ApplyPreset, this does not call SetTheme. It reads ThemeHelper.IsDark as it
            // currently stands, so the toggle must already have been applied.
            WpfMainView.IsDarkMode = ThemeHelper.IsDark;
            string pid = WpfThemePreset.GetSavedPresetIdOrDefault();
            GetTargetMainPageForThemeSync()?.ApplyGlobalThemePreset(pid);
            RefreshSalesAndStockChrome();
            RefreshOpenWpfWindows();
            RefreshLoginPageWpfChrome();
            try
            {
                MelsaFen.CustomerDisplay.CustomerDisplayService.Instance.RefreshTheme();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each login-style form has its own refresh method, and other forms are ignored. Because
        /// the catch wraps the whole loop, an exception in one form skips the forms after it.
        /// </summary>
        private static void RefreshLoginPageWpfChrome()
        {
            try
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form is LoginPage lp)
                        lp.RefreshWpfLoginTheme();
                    else if (form is RegisterPage rp)
                        rp.RefreshWpfRegisterTheme();
                    else if (form is AddFirstUser aus)
                        aus.RefreshWpfAddFirstUserTheme();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unlike the other refresh steps, this method catches nothing, so its exceptions reach the
        /// caller.
        /// </summary>
        private static void RefreshSalesAndStockChrome()
        {
            bool dark = ThemeHelper.IsDark;
            WpfThemePreset.GetSalesPageShellColors(
                WpfThemePreset.GetSavedPresetIdOrDefault(),
                dark,
                out Color shellBackColor);

            // Only the first open SalesPage and the first StockPage are refreshed.
            var sales = Application.OpenForms.OfType<SalesPage>().FirstOrDefault();
            if (sales != null)
            {
                sales.BackColor = shellBackColor;
                // The ElementHost gets the same shell color so that no old color shows around the
                // hosted WPF content.
                var elementHost = sales.Controls.OfType<System.Windows.Forms.Integration.ElementHost>().FirstOrDefault();
                if (elementHost != null)
                    elementHost.BackColor = shellBackColor;

                if (elementHost?.Child is MelsaFen.Component.SalesPages.WpfSalesView wpfSalesView)
                    wpfSalesView.ApplyTheme();

                // Passing true also invalidates child controls, so the whole page repaints with
                // the new colors.
                sales.Invalidate(true);
            }

            Application.OpenForms.OfType<StockPage>().FirstOrDefault()?.ApplyTheme();
        }

        /// <summary>
        /// Re-applies the current preset to every open top-level WPF window.
        /// </summary>
        private static void RefreshOpenWpfWindows()
        {
            try
            {
                // Current is null when no WPF Application object exists, and in that case there
                // are no WPF windows to walk.
                var app = System.Windows.Application.Current;
                if (app == null)
                    return;

                foreach (System.Windows.Window w in app.Windows)
                {
                    if (w == null)
                        continue;
                    // The settings window applies the preset through its own method, and every
                    // other window goes through the shared tool-window refresh.
                    if (w is WpfSettingsWindow settings)
                        settings.ApplyThemeFromPreset();
                    else
                        WpfToolWindowTheme.RefreshWindowChromeAfterPresetChange(w);
                }
            }
            catch
            {
            }
        }

        /// <summary>Applies the current modal brush keys to the given window.</summary>
        public static void ApplyCurrentModalColorsToWindow(System.Windows.Window w)
        {
            ApplyCurrentModalColorsTo(w);
        }

        /// <summary>Same as <see cref="ApplyCurrentModalColorsToWindow"/> for any framework element.</summary>
        public static void ApplyCurrentModalColorsTo(System.Windows.FrameworkElement fe)
        {
            if (fe == null)
                return;
            try
            {
                // The scheme comes from the saved preset combined with the current dark flag.
                var scheme = WpfThemePreset.GetUiScheme(WpfThemePreset.GetSavedPresetIdOrDefault(), ThemeHelper.IsDark);
                // Order matters here. ApplyModalColors stores ModalAccentBrush and
                // ModalAccentFgBrush, which the override step then looks up with TryFindResource.
                // Running it later would leave those lookups with stale or missing brushes.
                ApplyModalColors(fe, scheme);
                WpfToolWindowTheme.ApplySalesAlignedBrushes(fe);
                ApplyDarkChromeSystemColorOverrides(fe);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shared by ClearSystemColorChromeKeys and Push, so exactly these keys are removed before
        /// being rewritten.
        /// </summary>
        private static readonly object[] SystemColorChromeKeys =
        {
            System.Windows.SystemColors.WindowBrushKey,
            System.Windows.SystemColors.WindowTextBrushKey,
            System.Windows.SystemColors.ControlBrushKey,
            System.Windows.SystemColors.ControlTextBrushKey,
            System.Windows.SystemColors.ControlLightBrushKey,
            System.Windows.SystemColors.ControlDarkBrushKey,
            System.Windows.SystemColors.HighlightBrushKey,
            System.Windows.SystemColors.HighlightTextBrushKey,
            System.Windows.SystemColors.InactiveSelectionHighlightBrushKey,
            System.Windows.SystemColors.InactiveSelectionHighlightTextBrushKey,
        };

        /// <summary>Removes the <see cref="System.Windows.SystemColors"/> chrome keys from the given dictionary.</summary>
        private static void ClearSystemColorChromeKeys(System.Windows.ResourceDictionary rd)
        {
            if (rd == null)
                return;
            foreach (var sk in SystemColorChromeKeys)
            {
                // Each key is handled in its own try, so a failure on one key does not keep the
                // others from being removed.
                try
                {
                    if (rd.Contains(sk))
                        rd.Remove(sk);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// <para><b>Dark</b>: push dark-chrome colors into Application and the tool window's own
        /// <see cref="System.Windows.ResourceDictionary"/> dictionary so nested lists pick up the scheme.</para>
        /// <para><b>Light</b>: remove those local <see cref="System.Windows.SystemColors"/> keys so the
        /// Windows system palette is used.</para>
        /// </summary>
        private static void ApplyDarkChromeSystemColorOverrides(System.Windows.FrameworkElement fe)
        {
            if (fe == null)
                return;
            try
            {
                var presetId = WpfThemePreset.GetSavedPresetIdOrDefault();
                // Scheme colors replace system colors in dark mode, or whenever the preset does
                // not prefer light chrome. Only light mode combined with a light-chrome preset
                // clears them. Example: light mode with a dark-chrome preset still pushes the
                // scheme colors.
                bool useSchemeForSystemColors =
                    ThemeHelper.IsDark || !WpfThemePreset.PreferLightChrome(presetId);
                var local = fe.Resources;
                System.Windows.ResourceDictionary app = null;
                try
                {
                    app = System.Windows.Application.Current?.Resources;
                }
                catch
                {
                }

                if (!useSchemeForSystemColors)
                {
                    // Clearing the application dictionary as well affects every WPF window, not
                    // just fe.
                    ClearSystemColorChromeKeys(local);
                    ClearSystemColorChromeKeys(app);
                    return;
                }

                // The background is taken from the first of four brush keys that resolves from fe
                // upward.
                var windowBg =
                    fe.TryFindResource("InputBgBrush") as System.Windows.Media.Brush
                    ?? fe.TryFindResource("MantelBgBrush") as System.Windows.Media.Brush
                    ?? fe.TryFindResource("SurfaceBgBrush") as System.Windows.Media.Brush
                    ?? fe.TryFindResource("BaseBgBrush") as System.Windows.Media.Brush;
                var textFg = fe.TryFindResource("TextPrimaryBrush") as System.Windows.Media.Brush;
                var hi = fe.TryFindResource("ModalAccentBrush") as System.Windows.Media.Brush;
                var hiFg = fe.TryFindResource("ModalAccentFgBrush") as System.Windows.Media.Brush;

                // Push clears all chrome keys first. Control, ControlLight and ControlDark all
                // receive the window background, so bevels and borders blend with the surface.
                void Push(System.Windows.ResourceDictionary target)
                {
                    if (target == null)
                        return;
                    ClearSystemColorChromeKeys(target);
                    target[System.Windows.SystemColors.WindowBrushKey] = windowBg;
                    target[System.Windows.SystemColors.WindowTextBrushKey] = textFg;
                    target[System.Windows.SystemColors.ControlBrushKey] = windowBg;
                    target[System.Windows.SystemColors.ControlTextBrushKey] = textFg;
                    target[System.Windows.SystemColors.ControlLightBrushKey] = windowBg;
                    target[System.Windows.SystemColors.ControlDarkBrushKey] = windowBg;
                    // Highlight keys are written only when found. Otherwise they stay cleared, and
                    // lookups fall through to an outer dictionary or the system palette.
                    if (hi != null)
                        target[System.Windows.SystemColors.HighlightBrushKey] = hi;
                    if (hiFg != null)
                    {
                        target[System.Windows.SystemColors.HighlightTextBrushKey] = hiFg;
                        target[System.Windows.SystemColors.InactiveSelectionHighlightTextBrushKey] = hiFg;
                    }

                    if (hi != null)
                        target[System.Windows.SystemColors.InactiveSelectionHighlightBrushKey] = hi;
                }

                // Missing background or text is filled from the dark scheme regardless of
                // ThemeHelper.IsDark. This branch is also reached in light mode with a dark-chrome
                // preset.
                if (windowBg == null || textFg == null)
                {
                    var s = WpfThemePreset.GetUiScheme(presetId, isDark: true);
                    if (windowBg == null)
                        windowBg = ModalHexBrush(s.ModInputBg);
                    if (textFg == null)
                        textFg = ModalHexBrush(s.ModTextPrimary);
                }

                // Writing the application dictionary too makes the overrides global, so windows
                // that never receive this call still see the last pushed colors.
                Push(local);
                Push(app);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The first seven keys are stored as Color values, while the rest are brushes. An invalid
        /// hex throws and ends the method, and any keys already assigned keep their new values.
        /// </summary>
        private static void ApplyModalColors(System.Windows.FrameworkElement fe, WpfThemePreset.UiScheme s)
        {
            try
            {
                fe.Resources["WindowBg"] = (MediaColor)MediaColorConverter.ConvertFromString(s.ModWindowBg);
                fe.Resources["TextPrimary"] = (MediaColor)MediaColorConverter.ConvertFromString(s.ModTextPrimary);
                fe.Resources["TextMuted"] = (MediaColor)MediaColorConverter.ConvertFromString(s.ModTextMuted);
                fe.Resources["InputBg"] = (MediaColor)MediaColorConverter.ConvertFromString(s.ModInputBg);
                fe.Resources["InputBorder"] = (MediaColor)MediaColorConverter.ConvertFromString(s.ModInputBorder);
                fe.Resources["HeaderBg"] = (MediaColor)MediaColorConverter.ConvertFromString(s.ModHeaderBg);
                fe.Resources["FooterBg"] = (MediaColor)MediaColorConverter.ConvertFromString(s.ModFooterBg);
                // Brushes used by modal chrome.
                fe.Resources["ModalDangerBrush"] = ModalHexBrush(s.ModDanger);
                fe.Resources["ModalSuccessBrush"] = ModalHexBrush(s.ModSuccess);
                fe.Resources["ModalSuccessFgBrush"] = ModalHexBrush(s.ModSuccessFg);
                fe.Resources["ChromeGlyphBrush"] = ModalHexBrush(s.ModChromeGlyph);
                fe.Resources["ModalAccentBrush"] = ModalHexBrush(s.AccentBlue);
                fe.Resources["ModalAccentFgBrush"] = ModalHexBrush(s.ModAccentFg);
                // The danger foreground is fixed to white whatever the scheme says.
                fe.Resources["ModalDangerFgBrush"] = ModalHexBrush("#FFFFFF");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Freezing makes the brush read-only, so one instance can sit in several dictionaries. An
        /// unparsable hex throws, and the callers' catch blocks absorb it.
        /// </summary>
        private static MediaSolidColorBrush ModalHexBrush(string hex)
        {
            var b = new MediaSolidColorBrush((MediaColor)MediaColorConverter.ConvertFromString(hex));
            b.Freeze();
            return b;
        }
    }
}
