/*
 * Builds the settings window with a left sidebar of tab buttons and a content host. The
 * constructor picks the starting tab tag, writes the saved theme palette into the window's
 * resources and tries to set the window icon. On load it sizes the window, shows or hides
 * admin-only buttons, then selects the starting tab. Selecting a tab restyles every sidebar button
 * and loads that tab's form into the host. Escape or the chrome close button closes the window.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Forms.Integration;
using MelsaFen.utils;
using MelsaFen.Component;
using MelsaFen.MobileBridge;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>Ayarlar ana penceresi (WPF sol menü + içerik).</summary>
    public partial class WpfSettingsWindow : Window
    {
        private readonly string _initialTabTag;

        public WpfSettingsWindow(string initialTabTag = null)
        {
            // A null or blank tag falls back to "QuickSales"; otherwise it is trimmed so that, for
            // example, " StockTools " still matches a button tag in the exact ordinal comparison.
            _initialTabTag = string.IsNullOrWhiteSpace(initialTabTag) ? "QuickSales" : initialTabTag.Trim();
            InitializeComponent();
            // Runs after InitializeComponent, so the palette written into Resources replaces any
            // values with the same keys set during initialization.
            ApplyThemeFromPreset();
            try
            {
                // Any failure here is swallowed, so a missing or unreadable icon leaves the
                // default icon and the window still opens.
                string ico = AppIconFile.GetPath();
                if (File.Exists(ico))
                    Icon = BitmapFrame.Create(new Uri(Path.GetFullPath(ico), UriKind.Absolute));
            }
            catch { /* ignore */ }
        }

        /// <summary>Harici başlatıcılar için: pencereyi açmadan önce WPF uygulamasına bağla.</summary>
        public static void ShowDialogStandalone(string initialTabTag = null)
        {
            // The WPF application object must exist before the window is created; ShowDialog then
            // blocks until the window closes.
            Program.EnsureWpfApplicationForHybridHost();
            Window w = new WpfSettingsWindow(initialTabTag);
            w.ShowDialog();
        }

        private DispatcherTimer _qrCountdownTimer;
        private DispatcherTimer _deviceListRefreshTimer;
        private DispatcherTimer _bridgeStatusRefreshTimer;
        private DateTime _qrExpiresUtc;
        private bool _suppressTokenRadEvents;
        private bool _suppressHuginLinkEvents;
        private bool _suppressPosConfigPanelEvents;

        private const string TokenEnvTestBase = "https://test-api.devtokeninc.com/dtokc/integration";

        private const string TokenEnvTestAuth = "https://test-api.devtokeninc.com/app-store/external/v1/auth/token";
        private const string TokenEnvProdBase = "https://api.devtokeninc.com/dtokc/integration";
        private const string TokenEnvProdAuth = "https://api.devtokeninc.com/app-store/external/v1/auth/token";

        private CloudBridgeConfig _cachedMobileBridgeCfg;
        private DateTime _cachedMobileBridgeCfgUtc;
        private string _qrMobileApiHint = "";
        private string _lastPairPasteJson = "";
        private string _initialOdealDeviceKey = "";

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyWindowPlacement();
            if (btnTabKdvRates != null)
                btnTabKdvRates.Visibility = KdvRatesAccess.CanManage ? Visibility.Visible : Visibility.Collapsed;
            ApplyStockExportAdminVisibility();
            SelectSidebarTabByTag(_initialTabTag);
        }

        /// <summary>Stok Araçları Ayarları: Stok dışa aktar yalnızca KDV oranlarını yönetebilenlerle aynı erişim.</summary>
        private void ApplyStockExportAdminVisibility()
        {
            bool admin = KdvRatesAccess.CanManage;
            if (btnStockExportSettings != null)
            {
                btnStockExportSettings.Visibility = admin ? Visibility.Visible : Visibility.Collapsed;
                // Hidden and also disabled, so the button cannot act for non-admins even if its
                // visibility is changed later.
                btnStockExportSettings.IsEnabled = admin;
            }
        }

        private void SelectSidebarTabByTag(string tag)
        {
            // A "Pagination" request is redirected to "StockTools", so that request opens the
            // stock tools tab.
            if (string.Equals(tag, "Pagination", StringComparison.Ordinal))
                tag = "StockTools";
            foreach (var c in TabContainer.Children)
            {
                if (!(c is Button b))
                    continue;
                // The comparison is ordinal and case-sensitive, so "quicksales" would not match
                // and would fall through to the default tab.
                if (string.Equals(b.Tag?.ToString(), tag, StringComparison.Ordinal))
                {
                    // Passing null event args is fine because Tab_Click reads only the sender.
                    Tab_Click(b, null);
                    return;
                }
            }

            // When no button tag matches, the quick-sales tab is opened.
            Tab_Click(btnTabQuickSales, null);
        }

        private void ApplyWindowPlacement() =>
            WpfWindowPlacementHelper.FitSettingsStyle(this);

        /// <summary>ESC ile ayarlar penceresini kapatır.</summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                // Marking the key handled keeps Escape from reaching other handlers after the
                // window closes.
                e.Handled = true;
            }
        }

        private void BtnChromeClose_Click(object sender, RoutedEventArgs e) => Close();

        private void Tab_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button b))
                return;
            string tag = b.Tag?.ToString();
            foreach (var child in TabContainer.Children)
            {
                if (!(child is Button btn))
                    continue;
                // Every button is reset first, then only the clicked one gets the accent border,
                // so exactly one tab appears selected.
                btn.BorderBrush = Brushes.Transparent;
                btn.Foreground = (Brush)FindResource("TextMutedBrush");
            }

            b.BorderBrush = (Brush)FindResource("AccentBlueBrush");
            b.Foreground = (Brush)FindResource("TextPrimaryBrush");
            // The clicked button's tag picks the form; a button without a tag passes null.
            LoadFormIntoHost(tag);
        }

        /// <summary>UI Preset: ayar penceresi arka planlarını inceden aktif palete çeker.</summary>
        public void ApplyThemeFromPreset()
        {
            bool isDark = ThemeHelper.IsDark;
            var p = WpfThemePreset.GetUiScheme(WpfThemePreset.GetSavedPresetIdOrDefault(), isDark);
            // ConvertFromString throws on an unrecognized color string, and nothing here catches
            // it, so one bad preset value stops the rest of the theme from being applied.
            Func<string, Color> c = (hex) =>
                (Color)ColorConverter.ConvertFromString(hex);

            // Light: beyaz pencere arka planı
            Resources["MainWindowBgColor"] = c(isDark ? p.ModWindowBg : "#FFFFFF");
            Resources["DashboardBg"] = c(p.DashboardBg);
            Resources["DividerLine"] = c(p.DividerColor);
            Resources["SettingsInputBg"] = c(p.ModInputBg);
            Resources["SidebarBg"] = c(p.SidebarBg);
            Resources["SidebarHover"] = c(p.SidebarHover);
            Resources["SidebarSelected"] = c(p.SidebarSelected);
            Resources["TextPrimary"] = c(p.TextPrimary);
            Resources["TextMuted"] = c(p.TextMuted);
            Resources["AccentBlue"] = c(p.AccentBlue);
            // Inline Resources Brush oluştur (iç modal kart başlığı ve kenar çizgisi)
            var accentFgBrush = new SolidColorBrush(c(p.ModAccentFg));
            // Freezing makes the brush read-only and shareable across threads, and lets WPF skip
            // change tracking for it.
            accentFgBrush.Freeze();
            Resources["ModalAccentFgBrush"] = accentFgBrush;

            var borderBrush = new SolidColorBrush(c(p.ModInputBorder));
            borderBrush.Freeze();
            Resources["SettingsInputBorderBrush"] = borderBrush;
        }
    }
}
