/*
 * Builds a code-only WPF window for an extra cash register that reaches the main register's stock
 * data through DesktopClientApi. The constructor lays out a company header, an info text, a login
 * box, a status line and a collapsed post-login panel that holds stock search and a button to
 * remove the pairing, then checks gateway health when the window loads. DoLoginAsync calls the
 * API, stores the token, user id and username in the shared config, saves it, and only then
 * reveals the post-login panel. SearchStockAsync queries the stock endpoint and lists each product
 * as text. Both methods report success and errors only through the status line.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Newtonsoft.Json.Linq;
using MelsaFen.utils;

namespace MelsaFen.DesktopClient
{
    /// <summary>Ek kasa (WPF): yapılandırılmış istemci; satış/stok TrendPosMobile API üzerinden ana kasaya gider.</summary>
    public sealed class WpfDesktopClientHomeWindow : Window
    {
        /// <summary>
        /// Loaded from disk when the caller passes null; DoLoginAsync writes the token, user id and
        /// last username into this object and saves it.
        /// </summary>
        private readonly DesktopClientConfig _cfg;
        private readonly DesktopClientApi _api;
        private readonly TextBox _txtUser;
        private readonly PasswordBox _txtPass;
        private readonly TextBlock _lblStatus;
        private readonly TextBlock _lblCompany;
        /// <summary>
        /// Collapsed until a login succeeds, so search and pairing removal can only be reached
        /// after login.
        /// </summary>
        private readonly StackPanel _panelAfterLogin;
        private readonly TextBox _txtSearch;
        private readonly ListBox _lstProducts;

        public WpfDesktopClientHomeWindow(DesktopClientConfig cfg)
        {
            _cfg = cfg ?? DesktopClientConfig.Load();
            _api = new DesktopClientApi(_cfg);
            // Runs before any resource lookup; when TryFindResource finds no Brush named
            // BaseBgBrush, a fixed dark color is used instead.
            WpfToolWindowTheme.MergePresetDictionariesBeforeInitializeComponent(this);

            Title = "TrendPOS · Ek kasa";
            Width = 900;
            Height = 700;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = TryFindResource("BaseBgBrush") as Brush
                ?? new SolidColorBrush(Color.FromRgb(22, 28, 40));

            var dock = new DockPanel { Margin = new Thickness(20) };
            // Shows the configured company name, or "Mağaza" when none is set, followed by the
            // store id.
            _lblCompany = new TextBlock
            {
                Text = (_cfg.CompanyName ?? "Mağaza") + " · " + _cfg.StoreId,
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 6)
            };
            // Top-docked children stack in the order they are added; the ScrollViewer added last
            // without a dock fills the remaining space, because DockPanel's LastChildFill defaults
            // to true.
            DockPanel.SetDock(_lblCompany, Dock.Top);
            dock.Children.Add(_lblCompany);

            var lblInfo = new TextBlock
            {
                Text = "Canlı bağlantı: stok / cari / satış API’si ana kasadaki SDF’ye yazar-okur (bu PC’de SDF yok). Market/Restoran modu ana kasadan gelir.",
                TextWrapping = TextWrapping.Wrap,
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromRgb(150, 160, 180)),
                Margin = new Thickness(0, 0, 0, 14)
            };
            DockPanel.SetDock(lblInfo, Dock.Top);
            dock.Children.Add(lblInfo);

            var boxLogin = new StackPanel { Margin = new Thickness(0, 0, 0, 16) };
            boxLogin.Children.Add(new TextBlock { Text = "Kullanıcı girişi (ana kasa USER)", Foreground = Brushes.LightGray, Margin = new Thickness(0, 0, 0, 8) });
            // Pre-filled with the username saved at the last successful login; this window never
            // writes the password to the config, so the password box starts empty.
            _txtUser = new TextBox { Height = 36, Padding = new Thickness(8), Margin = new Thickness(0, 0, 0, 8), Text = _cfg.LastUsername ?? "" };
            _txtPass = new PasswordBox { Height = 36, Padding = new Thickness(8), Margin = new Thickness(0, 0, 0, 8) };
            StyleInput(_txtUser);
            boxLogin.Children.Add(_txtUser);
            boxLogin.Children.Add(_txtPass);
            var btnLogin = new Button { Content = "Giriş", Height = 38, Width = 120, HorizontalAlignment = HorizontalAlignment.Left, Background = new SolidColorBrush(Color.FromRgb(64, 148, 255)), Foreground = Brushes.White, FontWeight = FontWeights.SemiBold, BorderThickness = new Thickness(0) };
            // DoLoginAsync catches every exception itself, so nothing escapes from this async
            // event handler.
            btnLogin.Click += async (s, e) => await DoLoginAsync();
            boxLogin.Children.Add(btnLogin);
            DockPanel.SetDock(boxLogin, Dock.Top);
            dock.Children.Add(boxLogin);

            _lblStatus = new TextBlock { Margin = new Thickness(0, 0, 0, 10), Foreground = new SolidColorBrush(Color.FromRgb(100, 180, 255)) };
            DockPanel.SetDock(_lblStatus, Dock.Top);
            dock.Children.Add(_lblStatus);

            _panelAfterLogin = new StackPanel { Visibility = Visibility.Collapsed };
            _panelAfterLogin.Children.Add(new TextBlock { Text = "Stok ara (ana kasa)", FontWeight = FontWeights.SemiBold, Foreground = Brushes.White, Margin = new Thickness(0, 8, 0, 8) });
            var searchRow = new DockPanel();
            var btnSearch = new Button { Content = "Ara", Width = 80, Height = 34, Margin = new Thickness(8, 0, 0, 0), Background = new SolidColorBrush(Color.FromRgb(60, 70, 90)), Foreground = Brushes.White, BorderThickness = new Thickness(0) };
            // The button is docked right and added before the text box, so the text box, as the
            // last child, fills the rest of the row.
            DockPanel.SetDock(btnSearch, Dock.Right);
            _txtSearch = new TextBox { Height = 34, Padding = new Thickness(8) };
            StyleInput(_txtSearch);
            searchRow.Children.Add(btnSearch);
            searchRow.Children.Add(_txtSearch);
            _panelAfterLogin.Children.Add(searchRow);
            btnSearch.Click += async (s, e) => await SearchStockAsync();
            _lstProducts = new ListBox
            {
                Height = 280,
                Margin = new Thickness(0, 10, 0, 10),
                Background = new SolidColorBrush(Color.FromRgb(30, 36, 50)),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0)
            };
            _panelAfterLogin.Children.Add(_lstProducts);
            _panelAfterLogin.Children.Add(new TextBlock
            {
                Text = "Satış ekranı (fiş kesme / mali) bir sonraki adımda eklenecek; API yolu desktop için açıldı (X-Client-Type).",
                TextWrapping = TextWrapping.Wrap,
                Foreground = new SolidColorBrush(Color.FromRgb(180, 160, 100)),
                Margin = new Thickness(0, 8, 0, 8)
            });
            var btnClear = new Button { Content = "Eşleşmeyi kaldır", Height = 34, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 12, 0, 0), Background = new SolidColorBrush(Color.FromRgb(180, 70, 70)), Foreground = Brushes.White, BorderThickness = new Thickness(0) };
            // Clears the stored pairing through DesktopClientConfig.Clear and closes the window;
            // the _cfg object held in memory is not changed.
            btnClear.Click += (s, e) =>
            {
                DesktopClientConfig.Clear();
                MessageBox.Show("Eşleşme silindi. Uygulamayı yeniden açıp Yeni Kayıt → Ek Kullanıcı ile bağlanın.", "Ek kasa");
                Close();
            };
            _panelAfterLogin.Children.Add(btnClear);

            var scroll = new ScrollViewer { Content = _panelAfterLogin, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            dock.Children.Add(scroll);

            Content = dock;
            WpfToolWindowTheme.Prepare(this, true);
            // Health is checked once when the window loads; the result only changes the status
            // text and does not block login.
            Loaded += async (s, e) =>
            {
                bool ok = await _api.HealthAsync();
                _lblStatus.Text = ok ? "Gateway erişilebilir." : "Gateway’e ulaşılamıyor — ana kasa açık ve köprü bağlı mı?";
            };
        }

        private async System.Threading.Tasks.Task DoLoginAsync()
        {
            try
            {
                _lblStatus.Text = "Giriş yapılıyor…";
                // The trimmed username and the raw password go to the API; if LoginAsync throws,
                // _cfg is left unchanged and the panel stays hidden.
                var res = await _api.LoginAsync(_txtUser.Text?.Trim(), _txtPass.Password);
                _cfg.LastUsername = _txtUser.Text?.Trim();
                // Accepts the token under any of three names and takes the first one present; if
                // none is present, the stored token becomes null.
                _cfg.UserBearerToken = res["token"]?.ToString()
                    ?? res["accessToken"]?.ToString()
                    ?? res["bearer"]?.ToString();
                // The user id is taken from user.id, user.ID, userId and id in that order; when
                // all are missing or blank, it falls back to the response's username and then to
                // the typed username.
                _cfg.UserId = res["user"]?["id"]?.ToString() ?? res["user"]?["ID"]?.ToString() ?? res["userId"]?.ToString() ?? res["id"]?.ToString();
                if (string.IsNullOrWhiteSpace(_cfg.UserId))
                    _cfg.UserId = res["username"]?.ToString() ?? _cfg.LastUsername;
                // Saved before the panel is shown, so if Save throws, the catch reports it as a
                // login error and the panel stays hidden.
                _cfg.Save();
                _panelAfterLogin.Visibility = Visibility.Visible;
                _lblStatus.Text = "Giriş OK · " + _cfg.LastUsername;
            }
            catch (Exception ex)
            {
                _lblStatus.Text = "Giriş hatası: " + ex.Message;
            }
        }

        private async System.Threading.Tasks.Task SearchStockAsync()
        {
            try
            {
                // The search text is URL-escaped before it goes into the query; an empty box
                // requests up to 40 products with no search term.
                string q = Uri.EscapeDataString(_txtSearch.Text?.Trim() ?? "");
                string path = string.IsNullOrEmpty(q) ? "stok?limit=40" : "stok?search=" + q + "&limit=40";
                JObject root = await _api.GetAsync(path);
                // Cleared only after the request returns, so if GetAsync throws, the previous
                // results stay on screen.
                _lstProducts.Items.Clear();
                // Products come from the first of items, data or products that holds an array.
                var items = root["items"] as JArray ?? root["data"] as JArray ?? root["products"] as JArray;
                // An error property becomes an exception only when no array was found and there is
                // no items key; the catch then shows its message in the status line.
                if (items == null && root["items"] == null)
                {
                    if (root.Property("error") != null)
                        throw new Exception(root["error"]?.ToString());
                }
                if (items != null)
                {
                    foreach (var t in items)
                    {
                        // Each field is looked up under English, upper-case and Turkish names; for
                        // example {barkod: "869", urunAdi: "Su", satisFiyati: 5} gives "869 · Su ·
                        // ₺5", a missing name shows "?" and a missing barcode or price shows
                        // empty.
                        string name = t["name"]?.ToString() ?? t["NAME"]?.ToString() ?? t["urunAdi"]?.ToString() ?? "?";
                        string bc = t["barcode"]?.ToString() ?? t["BARCODE"]?.ToString() ?? t["barkod"]?.ToString() ?? "";
                        string price = t["satisFiyati"]?.ToString() ?? t["salesPrice"]?.ToString() ?? t["SALESPRICE"]?.ToString() ?? "";
                        _lstProducts.Items.Add(bc + " · " + name + " · ₺" + price);
                    }
                }
                // When no array was found the count is 0, so an unrecognised response shows "0
                // ürün" rather than an error.
                _lblStatus.Text = _lstProducts.Items.Count + " ürün";
            }
            catch (Exception ex)
            {
                _lblStatus.Text = "Stok: " + ex.Message;
            }
        }

        private static void StyleInput(Control c)
        {
            c.Background = new SolidColorBrush(Color.FromRgb(40, 48, 64));
            c.Foreground = Brushes.White;
            c.BorderBrush = new SolidColorBrush(Color.FromRgb(70, 80, 100));
        }
    }
}
