/*
 * Hosts YouTube in a WebView2 browser inside a WPF window that stays on top by default, and keeps
 * one shared window behind static entry points. Toggle and ShowOrActivate first check a database
 * setting, then reuse, restore or create the window; ClosePlayer and Shutdown clear the shared
 * reference before closing it. On load the window applies theme colors, refreshes its buttons,
 * forces the native topmost z-order and creates the browser control, which the search box and the
 * Home and Back buttons then drive. Pinning, maximizing and state changes re-apply the z-order
 * through SetWindowPos, and closing disposes the browser and frees the shared slot.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>
    /// Fiyat etiketi / YouTube — Win32 ipucu çubuğu üzerinde görünür olsun diye WPF + WebView2.
    /// </summary>
    public partial class WpfYouTubePlayerWindow : Window
    {
        /// <summary>
        /// Read by IsFeatureEnabled; a missing or blank value counts as enabled.
        /// </summary>
        public const string SettingKey = "YOUTUBE_PLAYER_ENABLED";

        /// <summary>
        /// The one shared player window; ShowOrActivate reuses it only while it is still loaded,
        /// and ClosePlayer, Shutdown and Window_Closing null it.
        /// </summary>
        private static WpfYouTubePlayerWindow _instance;
        /// <summary>
        /// Raised while a close is under way; Window_Closing resets it to false when it finishes,
        /// and ShowOrActivate clears it before building a new window.
        /// </summary>
        private static bool _shuttingDown;

        /// <summary>
        /// True only after CoreWebView2 exists and the first navigation has started; until then
        /// InitWebViewAsync may run and the navigation handlers return early.
        /// </summary>
        private bool _webReady;
        /// <summary>
        /// Built in code on the first InitWebViewAsync call, then disposed and set to null in
        /// Window_Closing.
        /// </summary>
        private WebView2 _webView;
        /// <summary>
        /// The user's always-on-top choice; ApplyTopmostNative copies it into both the Win32
        /// z-order and the WPF Topmost property.
        /// </summary>
        private bool _pinned = true;
        /// <summary>
        /// Captured only by BtnMaximize_Click before maximizing; while it is still empty (width 0),
        /// restoring keeps WPF's own restored size.
        /// </summary>
        private Rect _restoreBounds;

        /// <summary>
        /// Combined flags change only the z-order: the current size and position are kept and the
        /// window is shown.
        /// </summary>
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_SHOWWINDOW = 0x0040;
        /// <summary>
        /// Special insert-after handles: -1 moves the window into the topmost band and -2 moves it
        /// out.
        /// </summary>
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
        /// <summary>
        /// Attribute id and value passed by TryEnableRoundedCorners to ask DWM for rounded window
        /// corners.
        /// </summary>
        private const int DWMWA_WINDOW_CORNER_PREFERENCE = 33;
        private const int DWMWCP_ROUND = 2;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter,
            int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        /// <summary>
        /// Theme dictionaries are merged before InitializeComponent, so they are already present
        /// when the XAML loads.
        /// </summary>
        public WpfYouTubePlayerWindow()
        {
            WpfToolWindowTheme.MergePresetDictionariesBeforeInitializeComponent(this);
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this);
            // Lets keyboard input reach this modeless WPF window while a Windows Forms message
            // loop is running, so typing in the search box works.
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);

            // Places the window in the work area's bottom-right corner with a 28-unit margin; for
            // example, a right edge of 1920 and a Width of 640 give Left = 1252.
            Left = SystemParameters.WorkArea.Right - Width - 28;
            Top = SystemParameters.WorkArea.Bottom - Height - 28;
            Topmost = true;
            _pinned = true;
        }

        /// <summary>
        /// A blank setting or a failed read both count as enabled; an explicit value enables the
        /// feature only if it is "1" or "true" in any case, so "0" or "yes" disable it.
        /// </summary>
        public static bool IsFeatureEnabled()
        {
            try
            {
                string v = new DBOperations().GetSetting(SettingKey);
                if (string.IsNullOrWhiteSpace(v)) return true;
                return v == "1" || string.Equals(v, "true", StringComparison.OrdinalIgnoreCase);
            }
            catch { return true; }
        }

        /// <summary>
        /// True only for a loaded, visible, non-minimized window; an exception while reading it
        /// reports closed.
        /// </summary>
        public static bool IsOpen
        {
            get
            {
                try
                {
                    return _instance != null && _instance.IsLoaded && _instance.IsVisible &&
                           _instance.WindowState != WindowState.Minimized;
                }
                catch { return false; }
            }
        }

        /// <summary>
        /// A visible window is closed; a missing, hidden or unloaded one falls through to
        /// ShowOrActivate.
        /// </summary>
        public static void Toggle()
        {
            if (!IsFeatureEnabled())
            {
                try
                {
                    ThemedMessageBox.Show(
                        "YouTube özelliği ayarlardan kapalı.\n\nAyarlar → Uygulama Modu bölümünden açabilirsiniz.",
                        "YouTube",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
                catch { }
                return;
            }

            if (_instance != null)
            {
                try
                {
                    if (_instance.IsLoaded && _instance.IsVisible)
                    {
                        ClosePlayer();
                        return;
                    }
                }
                catch { }
            }

            ShowOrActivate();
        }

        public static void ShowOrActivate()
        {
            if (!IsFeatureEnabled())
            {
                // Toggle shows the disabled message and returns without calling back here, so
                // there is no loop.
                Toggle();
                return;
            }

            // Makes sure the WPF application object exists before any window is created; failures
            // are ignored.
            try { Program.EnsureWpfApplicationForHybridHost(); } catch { }

            if (_instance != null)
            {
                try
                {
                    // A window that is no longer loaded cannot be shown again, so its reference is
                    // dropped and a new window is built below.
                    if (!_instance.IsLoaded) { _instance = null; }
                    else
                    {
                        if (!_instance.IsVisible) _instance.Show();
                        if (_instance.WindowState == WindowState.Minimized)
                            _instance.WindowState = WindowState.Normal;
                        _instance.Activate();
                        _instance.ApplyTopmostNative();
                        return;
                    }
                }
                catch { _instance = null; }
            }

            _shuttingDown = false;
            _instance = new WpfYouTubePlayerWindow();
            _instance.Show();
            // Runs after Show because the HWND exists only from then; before that
            // ApplyTopmostNative finds a zero handle and does nothing.
            _instance.ApplyTopmostNative();
        }

        /// <summary>
        /// Clears the static reference before Close, so that Toggle and IsOpen see no window while
        /// it is closing.
        /// </summary>
        public static void ClosePlayer()
        {
            _shuttingDown = true;
            var w = _instance;
            _instance = null;
            if (w == null) return;
            try { w.Close(); } catch { }
            _shuttingDown = false;
        }

        /// <summary>
        /// Unlike ClosePlayer, leaves the flag set and relies on Window_Closing to reset it.
        /// </summary>
        public static void Shutdown()
        {
            _shuttingDown = true;
            var w = _instance;
            _instance = null;
            if (w == null) return;
            try { w.Close(); } catch { }
        }

        /// <summary>
        /// Colors and button states are set first, then the z-order is applied, and the browser
        /// starts last because its start-up is slow.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try { WpfThemeRuntime.ApplyCurrentModalColorsToWindow(this); } catch { }
            UpdatePinButton();
            UpdateMaximizeButton();
            ApplyTopmostNative();
            await InitWebViewAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// The first point at which the HWND exists, so the DWM and z-order calls can take effect
        /// here.
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            TryEnableRoundedCorners();
            ApplyTopmostNative();
        }

        private async Task InitWebViewAsync()
        {
            // Guards against a second initialization; after a failure the flag stays false.
            if (_webReady) return;

            try
            {
                lblStatus.Text = "YouTube yükleniyor…";
                lblStatus.Visibility = Visibility.Visible;

                if (_webView == null)
                {
                    // Inserted at index 0 with a lower z-index than lblStatus, so the status text
                    // covers the browser until a navigation completes.
                    _webView = new WebView2
                    {
                        DefaultBackgroundColor = System.Drawing.Color.Black,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                        VerticalAlignment = System.Windows.VerticalAlignment.Stretch
                    };
                    Panel.SetZIndex(_webView, 0);
                    Panel.SetZIndex(lblStatus, 1);
                    webHost.Children.Insert(0, _webView);
                }

                // ConfigureAwait(true) resumes on the UI thread, which the following control and
                // label updates require.
                await _webView.EnsureCoreWebView2Async(null).ConfigureAwait(true);
                if (_webView.CoreWebView2 == null)
                    throw new InvalidOperationException("WebView2 başlatılamadı.");

                _webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = true;
                _webView.CoreWebView2.Settings.IsStatusBarEnabled = false;
                // Subscribed before Navigate so that the first completed navigation hides the
                // loading text.
                _webView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
                _webView.CoreWebView2.Navigate("https://www.youtube.com");
                _webReady = true;
            }
            catch (WebView2RuntimeNotFoundException)
            {
                lblStatus.Text =
                    "Microsoft Edge WebView2 Runtime bulunamadı.\n\nKurulum: https://go.microsoft.com/fwlink/p/?LinkId=2124703";
                ThemedMessageBox.Show(this,
                    "YouTube için Microsoft Edge WebView2 Runtime gerekli.\n\n" +
                    "İndirme: https://go.microsoft.com/fwlink/p/?LinkId=2124703",
                    "YouTube", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                // A null message becomes empty so the search for the loader DLL name cannot throw;
                // a match gets a specific hint, anything else shows the raw message.
                string msg = ex.Message ?? "";
                if (msg.IndexOf("WebView2Loader", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    lblStatus.Text =
                        "YouTube açılamadı: WebView2Loader.dll eksik.\n\n" +
                        "Uygulamayı yeniden derleyin / kurun. Hâlâ olmazsa Edge WebView2 Runtime kurun.";
                }
                else
                    lblStatus.Text = "YouTube açılamadı:\n" + msg;
            }
        }

        /// <summary>
        /// Raised for every navigation, whether it succeeds or fails; collapsing the label again is
        /// harmless, and BeginInvoke queues the change onto the UI thread.
        /// </summary>
        private void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (lblStatus != null)
                        lblStatus.Visibility = Visibility.Collapsed;
                }));
            }
            catch { }
        }

        /// <summary>
        /// A blank query goes back to the home page; any other query is escaped, so "lo fi &amp;
        /// jazz" becomes "lo%20fi%20%26%20jazz" in search_query.
        /// </summary>
        private void NavigateSearch()
        {
            if (!_webReady || _webView?.CoreWebView2 == null) return;
            string q = (txtSearch.Text ?? "").Trim();
            if (q.Length == 0)
            {
                _webView.CoreWebView2.Navigate("https://www.youtube.com");
                return;
            }
            _webView.CoreWebView2.Navigate(
                "https://www.youtube.com/results?search_query=" + Uri.EscapeDataString(q));
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e) => NavigateSearch();

        /// <summary>
        /// Only Return starts a search; marking the event handled stops further processing of that
        /// key.
        /// </summary>
        private void TxtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                NavigateSearch();
                e.Handled = true;
            }
        }

        private void BtnHome_Click(object sender, RoutedEventArgs e)
        {
            if (!_webReady || _webView?.CoreWebView2 == null) return;
            _webView.CoreWebView2.Navigate("https://www.youtube.com");
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // GoBack is called only when the history allows it; any exception is swallowed.
                if (!_webReady || _webView?.CoreWebView2 == null) return;
                if (_webView.CoreWebView2.CanGoBack) _webView.CoreWebView2.GoBack();
            }
            catch { }
        }

        /// <summary>
        /// Flips the pin state, then updates the WPF flag, the native z-order and the button look
        /// together.
        /// </summary>
        private void BtnPin_Click(object sender, RoutedEventArgs e)
        {
            _pinned = !_pinned;
            Topmost = _pinned;
            ApplyTopmostNative();
            UpdatePinButton();
        }

        /// <summary>
        /// Sets the Win32 z-order and then mirrors it into Topmost so the two agree; before the
        /// HWND exists this does nothing.
        /// </summary>
        private void ApplyTopmostNative()
        {
            try
            {
                IntPtr h = new WindowInteropHelper(this).Handle;
                if (h == IntPtr.Zero) return;
                SetWindowPos(h, _pinned ? HWND_TOPMOST : HWND_NOTOPMOST, 0, 0, 0, 0,
                    SWP_NOSIZE | SWP_NOMOVE | SWP_SHOWWINDOW);
                Topmost = _pinned;
            }
            catch { }
        }

        private void UpdatePinButton()
        {
            if (btnPin == null) return;
            // An unpinned state dims the button to 45% opacity.
            btnPin.Opacity = _pinned ? 1.0 : 0.45;
            btnPin.ToolTip = _pinned
                ? "Her zaman üstte (açık) — tıkla kapat"
                : "Her zaman üstte — tıkla aç";
        }

        /// <summary>
        /// Saves the normal bounds before maximizing and puts them back after restoring, but only
        /// if a saved rectangle with a positive size exists.
        /// </summary>
        private void BtnMaximize_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
                if (_restoreBounds.Width > 0 && _restoreBounds.Height > 0)
                {
                    Left = _restoreBounds.X;
                    Top = _restoreBounds.Y;
                    Width = _restoreBounds.Width;
                    Height = _restoreBounds.Height;
                }
            }
            else
            {
                _restoreBounds = new Rect(Left, Top, Width, Height);
                WindowState = WindowState.Maximized;
            }
            UpdateMaximizeButton();
            ApplyTopmostNative();
        }

        /// <summary>
        /// Catches state changes from any source, such as the title bar, Escape or the system; a
        /// minimized window skips the z-order call.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            UpdateMaximizeButton();
            if (WindowState != WindowState.Minimized)
                ApplyTopmostNative();
        }

        /// <summary>
        /// Drops the corner radius to 0 when maximized so the frame fills the screen edge to edge.
        /// </summary>
        private void UpdateMaximizeButton()
        {
            if (btnMaximize == null) return;
            bool max = WindowState == WindowState.Maximized;
            btnMaximize.Content = max ? "❐" : "☐";
            btnMaximize.ToolTip = max ? "Önceki boyuta dön" : "Tam ekran";
            if (rootChrome != null)
                rootChrome.CornerRadius = max ? new CornerRadius(0) : new CornerRadius(16);
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;

        private void BtnClose_Click(object sender, RoutedEventArgs e) => ClosePlayer();

        /// <summary>
        /// A double click toggles maximize; a single press drags the window unless it is maximized,
        /// and an exception from DragMove is ignored.
        /// </summary>
        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                BtnMaximize_Click(sender, e);
                return;
            }
            if (e.ChangedButton == MouseButton.Left && WindowState != WindowState.Maximized)
            {
                try { DragMove(); }
                catch { }
            }
        }

        /// <summary>
        /// Escape first restores a maximized window; only a normal-sized window is closed.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (WindowState == WindowState.Maximized) BtnMaximize_Click(sender, e);
                else ClosePlayer();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Disposes the browser control and clears the shared slot only if it still points at this
        /// window, so a newer window registered there is kept.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_shuttingDown)
                _shuttingDown = true;

            try
            {
                if (_webView != null)
                {
                    _webView.Dispose();
                    _webView = null;
                }
            }
            catch { }

            if (_instance == this)
                _instance = null;
            _shuttingDown = false;
        }

        /// <summary>
        /// The result of DwmSetWindowAttribute is ignored, and any exception is swallowed.
        /// </summary>
        private void TryEnableRoundedCorners()
        {
            try
            {
                IntPtr h = new WindowInteropHelper(this).Handle;
                if (h == IntPtr.Zero) return;
                int pref = DWMWCP_ROUND;
                DwmSetWindowAttribute(h, DWMWA_WINDOW_CORNER_PREFERENCE, ref pref, sizeof(int));
            }
            catch { }
        }
    }
}
