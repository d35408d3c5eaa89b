/*
 * Drives the main dashboard control: a sidebar built from menu groups, dashboard tiles whose
 * clicks raise events for the host window, theme colours pushed into the control's resources, and
 * a switch between the market dashboard and a restaurant table map. The constructor applies the
 * saved preset and subscribes to restaurant mode changes. Loaded and SizeChanged resize the
 * sidebar, and Loaded enters restaurant view if that mode is already on. ApplyCashierRestrictions
 * sets the navigation and hotkey flags that every tile click handler checks before raising its
 * event. PopulateMenu and SetRestaurantModeActive share _restaurantSidebarActive and
 * _marketSidebarGroups, so the market menu can be rebuilt after restaurant mode is turned off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using MelsaFen.Business;
using MelsaFen.utils;
using MelsaFen.Component.RestaurantPages;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfMainView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Static, so one value is shared by every instance. The constructor overwrites it from
        /// ThemeHelper.IsDark, and the theme toggle button flips it before persisting it through
        /// ThemeHelper.SetTheme.
        /// </summary>
        public static bool IsDarkMode = true;

        /// <summary>
        /// Appended untranslated after the translated support label in RefreshSupportFooter.
        /// </summary>
        private const string SupportPhone = "0000 000 00 00";

        /// <summary>
        /// Set once the five table-map request handlers are attached. Without it, every entry into
        /// restaurant mode would add another set of handlers, and one request would open the same
        /// window several times.
        /// </summary>
        private bool _restaurantQuickHooksWired;

        /// <summary>
        /// False until the first restaurant activation of this instance. That first activation
        /// always runs EnsureSeeded; later activations run it only when HasSeed reports no seed
        /// data.
        /// </summary>
        private bool _restaurantSeedEnsuredAtStartup;

        /// <summary>Son kurulan market sidebar grupları.</summary>
        private List<SidebarMenuGroup> _marketSidebarGroups;

        /// <summary>Restoran modu sidebar'ı aktif mi? PopulateMenu bunu takip eder.</summary>
        private bool _restaurantSidebarActive;

        // ─── Dashboard Sub-panel yönetimi ────────────────────────
        private Dictionary<string, StackPanel> _subPanels = new Dictionary<string, StackPanel>();
        /// <summary>
        /// Gate the top-products, bulk-price and online-price tile clicks in this control. They are
        /// written by ApplyCashierRestrictions and SetDashboardPriceTilesVisible, and whichever of
        /// the two runs last decides their value.
        /// </summary>
        private bool _allowHotkeyF5 = true;
        private bool _allowHotkeyF7 = true;
        private bool _allowHotkeyF8 = true;

        /// <summary>
        /// Each flag gates one tile click handler. The analytics tile has no flag of its own and
        /// reuses _navReports.
        /// </summary>
        private bool _navSales = true;
        private bool _navStock = true;
        private bool _navReports = true;
        private bool _navCredit = true;
        private bool _navInvoices = true;
        /// <summary>
        /// Checked by BtnSettings_Click only when the sender is a Button, so the request that comes
        /// from the restaurant table map does not depend on it.
        /// </summary>
        private bool _allowSettings = true;

        // ─── Olaylar ─────────────────────────────────────────────
        public event EventHandler CloseRequested;
        /// <summary>
        /// Raised only by the click handlers below. The host subscribes and decides what to open;
        /// the control itself opens no screen for these events.
        /// </summary>
        public event EventHandler MinimizeRequested;
        /// <summary>
        /// Each of these menu events is raised only after its handler's permission flag check
        /// passes; a false flag makes the click do nothing.
        /// </summary>
        public event EventHandler SalesMenuClicked;
        public event EventHandler StockMenuClicked;
        public event EventHandler ReportsMenuClicked;
        public event EventHandler AnalyticsMenuClicked;
        public event EventHandler CreditMenuClicked;
        /// <summary>Ana sayfa kisayol kutusu: F5 ile aynı akış.</summary>
        public event EventHandler TopProductsMenuClicked;
        public event EventHandler InvoicesMenuClicked;
        /// <summary>F7 ile aynı akış.</summary>
        public event EventHandler PricesMenuClicked;
        /// <summary>F8 ile aynı akış.</summary>
        public event EventHandler OnlinePricesMenuClicked;
        public event EventHandler SwitchUserRequested;
        /// <summary>
        /// Carries the MenuItemName of a clicked sidebar leaf, or the fixed key sent by
        /// BtnAbout_Click, so the host can map it to its own menu actions.
        /// </summary>
        public event Action<string> MenuItemClicked;

        /// <summary>Dashboard üzerindeki kısayol tuşlarını ana forma iletir.</summary>
        public Func<System.Windows.Forms.Keys, bool, bool, bool, bool> DashboardHotKeyBridge { get; set; }

        /// <summary>
        /// PreviewKeyDown tunnels from the root down, so this handler sees keys before the focused
        /// child control does. It converts the WPF key into a WinForms Keys value through the
        /// virtual-key code and marks the event handled only when the bridge reports that it used
        /// the key.
        /// </summary>
        private void MainView_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // With no bridge assigned, every key passes through to the children untouched.
            if (DashboardHotKeyBridge == null)
                return;
            // Modifiers are read from the global keyboard state when the event fires, not from the
            // event arguments.
            bool shift = (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) != 0;
            bool ctrl = (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) != 0;
            bool alt = (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Alt) != 0;
            // WPF reports Alt combinations as Key.System with the real key in SystemKey. Choosing
            // SystemKey in that case makes Alt+S reach the bridge as S with alt set to true,
            // rather than as the System key.
            System.Windows.Forms.Keys k;
            try
            {
                k = (System.Windows.Forms.Keys)System.Windows.Input.KeyInterop.VirtualKeyFromKey(
                    e.Key == System.Windows.Input.Key.System ? e.SystemKey : e.Key);
            }
            catch
            {
                // If the key cannot be converted it is ignored and left unhandled, so the children
                // still receive it.
                return;
            }

            // The bridge arguments are in the order key, shift, ctrl, alt. A true result stops the
            // key from reaching controls inside the dashboard.
            if (DashboardHotKeyBridge(k, shift, ctrl, alt))
                e.Handled = true;
        }

        // ─── Ctor ────────────────────────────────────────────────
        public WpfMainView()
        {
            // Must run first, because every named element used below, such as SidebarLogo and
            // TxtSupportLine, is created here.
            InitializeComponent();

            // The static flag is synced from ThemeHelper before the preset is applied, so later
            // toggles start from the stored mode.
            IsDarkMode = ThemeHelper.IsDark;
            // Uses the saved preset id, or the default one, so the first frame already shows the
            // chosen colours.
            ApplyUiPreset(WpfThemePreset.GetSavedPresetIdOrDefault());
            RefreshSupportFooter();

            // Winform resource'undan bitmap'i WPF ImageSource'a çevir
            try
            {
                // The embedded resource bitmap is re-encoded as PNG and decoded into a WPF image.
                // Any failure leaves the logo empty and does not stop the constructor.
                SidebarLogo.Source = BitmapToImageSource(Properties.Resources.welsavia_logo);
            }
            catch { /* logo yüklenemezse sessiz geç */ }

            // RestaurantMode.ModeChanged is a static event. The Unloaded handler detaches this
            // instance, so the static event no longer calls into a control that has left the
            // visual tree.
            RestaurantMode.ModeChanged += OnRestaurantModeChanged;
            this.Unloaded += (s, e) =>
            {
                try { RestaurantMode.ModeChanged -= OnRestaurantModeChanged; } catch { }
            };

            // The sidebar layout is recalculated on every size change, so the thresholds in
            // ApplyCompactSidebarLayout follow window resizing.
            this.SizeChanged += (s, e) => ApplyCompactSidebarLayout();
            // ActualWidth and ActualHeight are only known once the control is loaded. ModeChanged
            // reports only later changes, so restaurant view is entered here if the mode was
            // already on when the control was created.
            this.Loaded += (s, e) =>
            {
                ApplyCompactSidebarLayout();
                try
                {
                    // Restoran modu açıksa restoran görünümüne geç; aksi halde dashboard market ekranında kalır.
                    if (RestaurantMode.IsRestaurantMode)
                        SetRestaurantModeActive(true);
                }
                catch { }
            };
        }

        /// <summary>
        /// Chooses sidebar sizes from the current size. For example, a width of 1000 gives MinWidth
        /// 132, star weight 18 and button heights 34 and 30. A width of 1200 with a height of 650
        /// keeps MinWidth 140 and weight 22, but the logo drops to 28 and the buttons to 34 and 30.
        /// Any exception leaves the previous layout in place.
        /// </summary>
        private void ApplyCompactSidebarLayout()
        {
            try
            {
                // A size of zero, before layout has run, counts as not compact, so the control
                // starts with the full-size values.
                bool compact = ActualWidth > 0 && ActualWidth < 1100;
                bool veryCompact = ActualHeight > 0 && ActualHeight < 700;

                if (SidebarColumn != null)
                {
                    SidebarColumn.MinWidth = compact ? 132 : 140;
                    // The star value is a weight relative to the other grid columns, so 18 against
                    // 22 narrows the sidebar's share rather than setting a pixel width.
                    SidebarColumn.Width = new GridLength(compact ? 18 : 22, GridUnitType.Star);
                }

                if (SidebarLogo != null)
                    SidebarLogo.Height = veryCompact ? 28 : 40;

                // Either condition alone is enough to shrink the menu buttons; only the logo
                // height depends on height alone.
                double mainH = (veryCompact || compact) ? 34 : 44;
                double subH = (veryCompact || compact) ? 30 : 38;

                // Walks the whole menu tree, including collapsed category and sub-category panels,
                // so hidden buttons already have the right height when they are expanded.
                if (MenuContainer != null)
                    ApplyMenuButtonHeights(MenuContainer, mainH, subH);
            }
            catch { }
        }

        // Alt-menü butonları (Padding.Left >= 40) için kısa yükseklik, üst-menü için normal
        private static void ApplyMenuButtonHeights(Panel panel, double height, double subHeight)
        {
            // Buttons are resized directly. Any other Panel is searched recursively, and all other
            // elements are skipped.
            foreach (UIElement child in panel.Children)
            {
                if (child is Button b)
                {
                    // Whether a button counts as a sub item is judged only from its left padding.
                    // A sub style whose left padding drops below 40 would get the main button
                    // height.
                    bool isChild = b.Padding.Left >= 40;
                    b.Height = isChild ? subHeight : height;
                }
                else if (child is Panel childPanel)
                {
                    ApplyMenuButtonHeights(childPanel, height, subHeight);
                }
            }
        }

        /// <summary>
        /// The mode event may arrive on any thread, so the work is queued on the UI dispatcher. If
        /// there is no Application.Current, the change is ignored. Only the exact, case-sensitive
        /// value RESTAURANT selects restaurant view; every other value, including null, returns to
        /// the market dashboard.
        /// </summary>
        private void OnRestaurantModeChanged(object sender, string newMode)
        {
            try
            {
                Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        bool isRest = string.Equals(newMode, "RESTAURANT", StringComparison.Ordinal);
                        if (isRest)
                        {
                            try
                            {
                                // Seed data is ensured before the view switches, so the table map
                                // that SetRestaurantModeActive reloads can already show the seeded
                                // tables and products.
                                string seedLog = RestaurantSeedHelper.EnsureSeeded(true);
                                if (!string.IsNullOrEmpty(seedLog))
                                    Logger.Info("WpfMainView.OnRestaurantModeChanged.EnsureSeeded", seedLog);
                            }
                            catch (Exception seedEx)
                            {
                                // A seeding failure is logged by its message only, and the switch
                                // to restaurant view still goes ahead.
                                Logger.Error("WpfMainView.OnRestaurantModeChanged.EnsureSeeded", seedEx.Message);
                            }
                        }
                        SetRestaurantModeActive(isRest);
                    }
                    catch (Exception innerEx) { Logger.Error("WpfMainView.OnRestaurantModeChanged.UI", innerEx.Message); }
                }));
            }
            catch (Exception ex) { Logger.Error("WpfMainView.OnRestaurantModeChanged", ex.Message); }
        }

        /// <summary>
        /// Looks for images/odeal_logo.png first under the application base directory and then
        /// under the executing assembly's directory, and returns the full path of the first file
        /// found. Trailing separators are trimmed before combining. Null means neither place has
        /// the file.
        /// </summary>
        private static string TryFindOdealLogoPath()
        {
            var roots = new[]
            {
                AppDomain.CurrentDomain.BaseDirectory,
                System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) ?? ""
            };
            foreach (string root in roots)
            {
                // GetDirectoryName can give null, which was turned into an empty string above;
                // such a root is skipped instead of being resolved against the working directory.
                if (string.IsNullOrEmpty(root))
                    continue;
                string candidate = System.IO.Path.Combine(root.TrimEnd(
                    System.IO.Path.DirectorySeparatorChar,
                    System.IO.Path.AltDirectorySeparatorChar), "images", "odeal_logo.png");
                if (System.IO.File.Exists(candidate))
                    return System.IO.Path.GetFullPath(candidate);
            }

            return null;
        }

        /// <summary>
        /// OnLoad reads the whole file during EndInit, so the file is not kept open.
        /// IgnoreImageCache forces a fresh read instead of a cached copy. Freeze makes the image
        /// immutable. If no file is found, the current logo stays as it is.
        /// </summary>
        private void TryLoadOdealLogo()
        {
            try
            {
                string path = TryFindOdealLogoPath();
                if (path == null)
                    return;
                var bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.UriSource = new Uri(path, UriKind.Absolute);
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bmp.EndInit();
                bmp.Freeze();
                OdealLogo.Source = bmp;
            }
            catch
            {
                // Logo yüklenemezse sessiz geç.
            }
        }

        /// <summary>
        /// Returns null for a null bitmap. OnLoad makes the decoder read the whole stream during
        /// EndInit, which is why the using block can dispose the MemoryStream right after the image
        /// is returned.
        /// </summary>
        private System.Windows.Media.ImageSource BitmapToImageSource(System.Drawing.Bitmap bitmap)
        {
            if (bitmap == null)
                return null;

            using (var ms = new System.IO.MemoryStream())
            {
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                // Save leaves the stream positioned at its end; without rewinding, the decoder
                // would find no data.
                ms.Position = 0;
                var bi = new System.Windows.Media.Imaging.BitmapImage();
                bi.BeginInit();
                bi.StreamSource = ms;
                bi.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bi.EndInit();
                return bi;
            }
        }

        // ─── Kullanıcı bilgisi ────────────────────────────────────
        public void SetUserInfo(string username, string role)
        {
            // Null arguments fall back to default display texts. The avatar shows the first
            // character of the user name in upper case, and an empty or null name leaves the
            // avatar text unchanged.
            if (UserNameText  != null) UserNameText.Text  = username ?? "Admin";
            if (UserRoleText  != null) UserRoleText.Text  = role     ?? "Tam Yetki";
            if (UserAvatar  != null && !string.IsNullOrEmpty(username))
                UserAvatar.Text = username.Substring(0, 1).ToUpper();

            try
            {
                // Both elements are found by name. If either one is missing, the banner is left
                // exactly as it was.
                var banner = this.FindName("LifetimeBanner") as Border;
                var bannerText = this.FindName("LicenseBannerText") as TextBlock;
                if (banner != null && bannerText != null)
                {
                    // Only the first company row is read. A null or empty list leaves both name
                    // and key empty, which hides the banner.
                    var dbo = new DBOperations();
                    var companies = dbo.GetAllCompany();
                    MelsaFen.Data.utils.COMPANY c = null;
                    if (companies != null && companies.Count > 0)
                        c = companies[0];
                    string cName = "";
                    string lKey = "";
                    if (c != null)
                    {
                        if (c.COMPANYNAME != null)
                            cName = c.COMPANYNAME.Trim();
                        if (c.LICENSEKEY != null)
                            lKey = c.LICENSEKEY.Trim();
                    }

                    // A row counts as a placeholder if its trimmed name equals a fixed name,
                    // compared case-insensitively, or if BridgeStoreContext marks it as one.
                    // Either way, no license banner is shown for it.
                    bool placeholderRow = string.Equals(cName, "FENRIRA", System.StringComparison.OrdinalIgnoreCase)
                        || MelsaFen.MobileBridge.BridgeStoreContext.IsPlaceholderCompanyRow(c);

                    // All four conditions must hold. For example, a stored name of " Shop " with
                    // any non-empty key other than REVOKED, in any letter case, shows the banner
                    // with the trimmed name Shop in the sentence. An empty key or name hides it.
                    if (lKey.Length > 0
                        && !string.Equals(lKey, "REVOKED", System.StringComparison.OrdinalIgnoreCase)
                        && !placeholderRow
                        && cName.Length > 0)
                    {
                        bannerText.Text = "Bu uygulama \"" + cName + "\" için ömür boyu lisanslanmıştır.";
                        banner.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        banner.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch { }
        }

        /// <summary>Restoran modu görünümünü açar/kapatır.</summary>
        public void SetRestaurantModeBannerVisible(bool visible)
        {
            // Only forwards to SetRestaurantModeActive. That method always collapses
            // RestaurantModeBanner itself, whatever value is passed.
            SetRestaurantModeActive(visible);
        }

        /// <summary>
        /// Restoran modunda masa haritasını ve restoran sidebar'ını göster, market dashboard'u gizle.
        /// </summary>
        public void SetRestaurantModeActive(bool active)
        {
            // The restaurant host and the dashboard scroll viewer always take opposite
            // visibilities, so exactly one of them shows once both exist.
            if (RestaurantHostBorder != null)
                RestaurantHostBorder.Visibility = active ? Visibility.Visible : Visibility.Collapsed;
            if (DashboardScrollViewer != null)
                DashboardScrollViewer.Visibility = active ? Visibility.Collapsed : Visibility.Visible;
            if (RestaurantModeBanner != null)
                RestaurantModeBanner.Visibility = Visibility.Collapsed;

            try
            {
                // The flag is set before PopulateMenu runs. Any market groups the host sends while
                // restaurant mode is on are then stored, not shown; the restaurant groups still
                // render because their first header contains Restoran.
                if (active)
                {
                    _restaurantSidebarActive = true;
                    PopulateMenu(BuildRestaurantSidebarGroups());
                }
                else if (_restaurantSidebarActive)
                {
                    // The market menu is restored only when restaurant view was actually on. If no
                    // market groups were ever recorded, the sidebar keeps showing the restaurant
                    // entries.
                    _restaurantSidebarActive = false;
                    if (_marketSidebarGroups != null)
                        PopulateMenu(_marketSidebarGroups);
                }
            }
            catch { /* sidebar refresh hata verirse görsel regress ama app açık kalsın */ }

            // Oturumdaki ilk açılışta veya örnek veri yoksa restoran örnek verisi kontrol edilir.
            if (active)
            {
                bool hasSeed = false;
                // If HasSeed throws, the seed is treated as missing, so seeding is still
                // attempted.
                try { hasSeed = RestaurantSeedHelper.HasSeed(); } catch { }
                // Seeding runs on the first activation of this instance, or whenever seed data is
                // found to be missing.
                if (!_restaurantSeedEnsuredAtStartup || !hasSeed)
                {
                    // The flag is set before seeding, so a seeding failure on the first activation
                    // is retried later only if HasSeed reports no data.
                    _restaurantSeedEnsuredAtStartup = true;
                    try
                    {
                        string seedLog = RestaurantSeedHelper.EnsureSeeded(true);
                        if (!string.IsNullOrEmpty(seedLog))
                            Logger.Info("WpfMainView.SetRestaurantModeActive.EnsureSeeded", seedLog);
                    }
                    catch (Exception seedEx)
                    {
                        Logger.Error("WpfMainView.SetRestaurantModeActive.EnsureSeeded", seedEx.Message);
                    }
                }
            }

            if (active && RestaurantTableMap != null)
            {
                // Each request is routed to the same handler the dashboard tiles use, with null
                // event arguments. The sender is the table map rather than a Button, so
                // BtnSettings_Click skips its _allowSettings check on this route.
                if (!_restaurantQuickHooksWired)
                {
                    RestaurantTableMap.OpenStockRequested += (s, ev) => BtnStock_Click(s, null);
                    RestaurantTableMap.OpenReportsRequested += (s, ev) => BtnReports_Click(s, null);
                    RestaurantTableMap.OpenInvoicesRequested += (s, ev) => BtnInvoices_Click(s, null);
                    RestaurantTableMap.OpenSettingsRequested += (s, ev) => BtnSettings_Click(s, null);
                    RestaurantTableMap.OpenThemeRequested += (s, ev) => BtnThemeGallery_Click(s, null);
                    _restaurantQuickHooksWired = true;
                }

                // The map reloads on every activation, so tables and products changed while in
                // market view show up.
                try { RestaurantTableMap.ReloadAll(); } catch { }

                // Ürün fotoğrafları eksikse arka planda otomatik indir
                TryAutoDownloadRestaurantImagesIfMissing();
            }
        }

        /// <summary>
        /// Başlangıç yükleme katmanını gizler.
        /// </summary>
        public void HideStartupLoadingOverlay()
        {
            // Calling this again after the overlay has been collapsed has no further effect, and
            // any error is swallowed.
            try
            {
                if (StartupLoadingOverlay != null)
                    StartupLoadingOverlay.Visibility = Visibility.Collapsed;
            }
            catch { }
        }

        /// <summary>
        /// Oturumda yalnızca bir kez: RST-* ürünlerden fotoğrafı eksik olan varsa arka planda indirir.
        /// </summary>
        private static bool _autoImageDownloadStarted;
        /// <summary>
        /// Counts products whose barcode starts with RST- and is not deleted, and finds those
        /// without a stored image. If there are none, or none are missing, it returns without
        /// setting the static flag, so a later activation checks again. Otherwise it sets the flag
        /// and downloads in the background. The flag is static, so the download starts at most once
        /// per process, across all instances.
        /// </summary>
        private void TryAutoDownloadRestaurantImagesIfMissing()
        {
            if (_autoImageDownloadStarted)
                return;

            try
            {
                int missing = 0;
                int totalRst = 0;
                // The database context is disposed as soon as counting ends. ToList loads the rows
                // first, so the ProductImageStore calls do not run inside an open query.
                using (var stockDb = new MelsaFen.Data.utils.StockDatabaseEntities())
                {
                    var rstItems = stockDb.BARCODEDIMENSION
                        .Where(x => !x.DELETED && x.BARCODE != null && x.BARCODE.StartsWith("RST-"))
                        .ToList();
                    totalRst = rstItems.Count;
                    foreach (var it in rstItems)
                    {
                        if (string.IsNullOrEmpty(ProductImageStore.Get(it.BARCODE)))
                            missing++;
                    }
                }

                // For example, 12 RST items of which 3 have no image logs 3 / 12 and starts the
                // download. If all 12 have images, nothing happens and the flag stays false.
                if (totalRst == 0 || missing == 0)
                    return;

                // The flag is set before the task starts, so a second activation while the
                // download runs does not start another one.
                _autoImageDownloadStarted = true;
                Logger.Info("WpfMainView.AutoDownloadImages",
                    "Eksik foto sayısı=" + missing + " / toplam restoran ürünü=" + totalRst + " → arka planda indirme başladı");

                Task.Run(async () =>
                {
                    try
                    {
                        // ConfigureAwait(false) lets the continuation run on a pool thread, which
                        // is why the map reload below is sent back through the dispatcher.
                        var dl = await SampleProductImageDownloader.DownloadForSeedAsync(false, null).ConfigureAwait(false);
                        Logger.Info("WpfMainView.AutoDownloadImages",
                            "total=" + dl.Total + " downloaded=" + dl.Downloaded + " skipped=" + dl.Skipped + " failed=" + dl.Failed);

                        // The reload runs on the UI thread, so the table map picks up the newly
                        // stored images. A null map is skipped.
                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            try { RestaurantTableMap?.ReloadAll(); } catch { }
                        });
                    }
                    catch (Exception ex)
                    {
                        // A download failure is only logged. The static flag stays set, so no
                        // retry happens in this process.
                        Logger.Error("WpfMainView.AutoDownloadImages", ex.Message);
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Error("WpfMainView.TryAutoDownloadRestaurantImagesIfMissing", ex.Message);
            }
        }

        private void btnOpenRestaurantHome_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Does nothing until the footer text element exists. The label goes through translation;
        /// the number is appended as is.
        /// </summary>
        private void RefreshSupportFooter()
        {
            if (TxtSupportLine == null)
                return;
            TxtSupportLine.Text = TranslateHelper.checkAndTranslate("Destek Hattı: ") + SupportPhone;
        }

        /// <summary>
        /// Four branches, checked in priority order: waiter, manager (isCashier false), cashier
        /// with per-user flags, and cashier with the global settings. Each branch sets every
        /// navigation and hotkey flag plus the matching tile visibilities. Only the last branch
        /// reads dbo.
        /// </summary>
        public void ApplyCashierRestrictions(DBOperations dbo, bool isCashier,
            string userDashFlags = null, bool isGarson = false)
        {
            // VisG and Vis behave the same: a null element is skipped, true makes it visible and
            // false collapses it.
            void VisG(UIElement el, bool on)
            {
                if (el != null)
                    el.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
            }

            // Only the character 1 at that position turns a feature on. Any other character, a
            // position past the end or an empty string means off.
            bool UseFlag(string flags, int index)
            {
                return !string.IsNullOrEmpty(flags) && index < flags.Length && flags[index] == '1';
            }

            void Vis(UIElement el, bool on)
            {
                if (el != null)
                    el.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
            }

            // Garson: yalnızca satış kutucuğu ve tema açık; diğer kutucuklar ve ayarlar kapalı.
            if (isGarson)
            {
                // Waiters get only the sales tile and the theme button. Every other flag is false,
                // including settings and the three price hotkeys.
                _navSales = true;
                _navStock = false;
                _navReports = false;
                _navCredit = false;
                _navInvoices = false;
                _allowHotkeyF5 = _allowHotkeyF7 = _allowHotkeyF8 = false;

                VisG(TileSales,       true);
                VisG(TileStock,       false);
                VisG(TileReports,     false);
                VisG(TileAnalytics,   false);
                VisG(TileCredit,      false);
                VisG(TileInvoices,    false);
                VisG(TileTopProducts, false);
                VisG(TileTopluFiyat,  false);
                VisG(TileOnlineZam,   false);

                _allowSettings = false;
                VisG(BtnDashboardSettings, false);
                VisG(BtnDashboardTheme,    true);

                // The cashier banner is collapsed for waiters, and the method returns before any
                // cashier logic runs.
                if (CashierBanner != null)
                    CashierBanner.Visibility = Visibility.Collapsed;
                return;
            }

            // Yönetici: tüm kutucuklar görünür.
            if (!isCashier)
            {
                // Managers get every flag set to true and every tile shown, except that the
                // online-price tile may still be hidden by language.
                _navSales = true;
                _navStock = true;
                _navReports = true;
                _navCredit = true;
                _navInvoices = true;
                _allowHotkeyF5 = _allowHotkeyF7 = _allowHotkeyF8 = true;

                if (TileSales != null) TileSales.Visibility = Visibility.Visible;
                if (TileStock != null) TileStock.Visibility = Visibility.Visible;
                if (TileReports != null) TileReports.Visibility = Visibility.Visible;
                if (TileAnalytics != null) TileAnalytics.Visibility = Visibility.Visible;
                if (TileCredit != null) TileCredit.Visibility = Visibility.Visible;
                if (TileInvoices != null) TileInvoices.Visibility = Visibility.Visible;
                if (TileTopProducts != null) TileTopProducts.Visibility = Visibility.Visible;
                if (TileTopluFiyat != null) TileTopluFiyat.Visibility = Visibility.Visible;
                // With the chosen language AR, compared case-insensitively, only the tile's
                // visibility changes; _allowHotkeyF8 stays true.
                if (TileOnlineZam != null)
                    TileOnlineZam.Visibility = string.Equals(TranslateHelper.choosenLanguage, "AR", StringComparison.OrdinalIgnoreCase)
                        ? Visibility.Collapsed : Visibility.Visible;

                _allowSettings = true;
                if (BtnDashboardSettings != null) BtnDashboardSettings.Visibility = Visibility.Visible;
                if (BtnDashboardTheme != null) BtnDashboardTheme.Visibility = Visibility.Visible;

                if (CashierBanner != null) CashierBanner.Visibility = Visibility.Collapsed;
                return;
            }

            // Kasiyer: kullanıcıya özel kutucuk bayrakları varsa onlar kullanılır
            if (!string.IsNullOrEmpty(userDashFlags) && userDashFlags.Length >= 10)
            {
                // Example flags 1101000011: sales, stock and credit on; reports and analytics off;
                // top products with F5, invoices, bulk price with F7 and online price with F8 off;
                // settings and theme buttons on.
                string f = userDashFlags;
                _navSales = UseFlag(f, 0);
                _navStock = UseFlag(f, 1);
                _navReports = UseFlag(f, 2);
                _navCredit = UseFlag(f, 3);
                // Position map: 0 sales, 1 stock, 2 reports and analytics, 3 credit, 4 top
                // products and F5, 5 invoices, 6 bulk price and F7, 7 online price and F8, 8
                // settings, 9 theme button.
                _navInvoices = UseFlag(f, 5);
                _allowHotkeyF5 = UseFlag(f, 4);
                _allowHotkeyF7 = UseFlag(f, 6);
                _allowHotkeyF8 = UseFlag(f, 7);

                Vis(TileSales, UseFlag(f, 0));
                Vis(TileStock, UseFlag(f, 1));
                Vis(TileReports, UseFlag(f, 2));
                Vis(TileAnalytics, UseFlag(f, 2));
                Vis(TileCredit, UseFlag(f, 3));
                Vis(TileTopProducts, UseFlag(f, 4));
                Vis(TileInvoices, UseFlag(f, 5));
                Vis(TileTopluFiyat, UseFlag(f, 6));
                Vis(TileOnlineZam, UseFlag(f, 7)
                    && !string.Equals(TranslateHelper.choosenLanguage, "AR", StringComparison.OrdinalIgnoreCase));

                // Position 8 drives both the settings button's visibility and its click
                // permission. Position 9 only shows or hides the theme button; no flag gates the
                // theme click.
                _allowSettings = UseFlag(f, 8);
                Vis(BtnDashboardSettings, UseFlag(f, 8));
                Vis(BtnDashboardTheme, UseFlag(f, 9));

                // The banner tells the cashier that the visible tiles come from the per-user
                // choice; the text goes through translation.
                if (CashierBanner != null)
                {
                    CashierBanner.Visibility = Visibility.Visible;
                    if (CashierBannerText != null)
                        CashierBannerText.Text = MelsaFen.utils.TranslateHelper.checkAndTranslate(
                            "Kasiyer oturumu: Yöneticinin bu kullanıcı için seçtiği kutucuklar görünür. Değişiklik için Kullanıcı Yönetimi’nden düzenleyin.");
                }
                return;
            }

            // Each setting is on only when it equals the exact string 1. A missing value or
            // anything else means off.
            bool cs = dbo.GetSetting("CASHIERSTOCK") == "1";
            bool cr = dbo.GetSetting("CASHIERREPORT") == "1";
            bool cc = dbo.GetSetting("CASHIERONCREDIT") == "1";

            _navSales = true;
            _navStock = cs;
            _navReports = cr;
            _navCredit = cc;
            _navInvoices = false;   // faturalar kasiyere gösterilmiyor
            // Cashiers without per-user flags never get the three price shortcuts.
            _allowHotkeyF5 = _allowHotkeyF7 = _allowHotkeyF8 = false;

            // Sales is always visible for this kind of cashier. Stock, reports and analytics, and
            // credit follow the three settings, and the reports setting covers both reports and
            // analytics.
            Vis(TileSales, true);
            Vis(TileStock, cs);
            Vis(TileReports, cr);
            Vis(TileAnalytics, cr);
            Vis(TileCredit, cc);
            Vis(TileTopProducts, false);
            Vis(TileInvoices, false);
            Vis(TileTopluFiyat, false);
            Vis(TileOnlineZam, false);

            _allowSettings = false;
            Vis(BtnDashboardSettings, false);
            // The theme button stays visible for every cashier branch that has no per-user flags.
            Vis(BtnDashboardTheme, true);

            if (CashierBanner != null)
            {
                CashierBanner.Visibility = Visibility.Visible;
                if (CashierBannerText != null)
                    CashierBannerText.Text = MelsaFen.utils.TranslateHelper.checkAndTranslate(
                        "Kasiyer oturumu: «Kasiyerleri Yetkilendir» veya kullanıcıya özel kutucuk kaydı yoksa stok/rapor/cari buradan açılır. Kutucukları kullanıcı düzenlemeden de seçebilirsiniz.");
            }
        }

        // ─── Tema / Preset ───────────────────────────────────────
        public void ToggleTheme(bool isDark)
        {
            // The scheme in ApplyUiPreset is chosen from ThemeHelper.IsDark, not from isDark, so
            // ThemeHelper must already hold the new mode for the colours to match.
            IsDarkMode = isDark;
            ApplyUiPreset(WpfThemePreset.GetSavedPresetIdOrDefault());
        }

        public void ApplyUiPreset(string presetId)
        {
            // Returns hex colour strings for the preset in its dark or light variant.
            var s = WpfThemePreset.GetUiScheme(presetId, ThemeHelper.IsDark);

            // ConvertFromString throws on a malformed colour string. Only the table map step below
            // is wrapped in a try, so a bad preset value stops this method part way and the
            // exception reaches the caller.
            Func<string, Color> toColor = hex =>
                (Color)ColorConverter.ConvertFromString(hex);

            // Sidebar ve genel arka plan
            this.Resources["SidebarBg"]        = toColor(s.SidebarBg);
            this.Resources["SidebarHover"]     = toColor(s.SidebarHover);
            this.Resources["SidebarSelected"]  = toColor(s.SidebarSelected);
            this.Resources["AccentBlue"]       = toColor(s.AccentBlue);
            this.Resources["AccentBlueDim"]    = toColor(s.AccentBlueDim);
            this.Resources["TextPrimary"]      = toColor(s.TextPrimary);
            this.Resources["TextSecondary"]    = toColor(s.TextSecondary);
            this.Resources["TextMuted"]        = toColor(s.TextMuted);
            this.Resources["DividerColor"]     = toColor(s.DividerColor);
            this.Resources["DashboardBg"]      = toColor(s.DashboardBg);

            // Accent üzerindeki avatar metin rengi
            var avatarBrush = new SolidColorBrush(toColor(s.ModAccentFg));
            // The frozen brush is shared under two keys. ApplyDashboardTileGradients may copy the
            // second key into DashboardTileCaptionBrush.
            avatarBrush.Freeze();
            this.Resources["AvatarOnAccentFgBrush"] = avatarBrush;
            this.Resources["TextOnBrightAccentBrush"] = avatarBrush;

            // Tema ikonu
            ThemeIcon.Text = ThemeHelper.IsDark ? "🌙" : "☀️";

            // Must run after the avatar brushes are stored, because the fallback caption brush is
            // read back from TextOnBrightAccentBrush.
            ApplyDashboardTileGradients(s);

            // Restoran host görünürse masa haritasının renklerini yenile.
            try
            {
                // The map is recoloured only while its host is visible; when the host is hidden,
                // the ReloadAll in SetRestaurantModeActive reloads the map on the next activation.
                if (RestaurantTableMap != null && RestaurantHostBorder != null
                    && RestaurantHostBorder.Visibility == Visibility.Visible)
                {
                    MelsaFen.utils.WpfToolWindowTheme.ApplySalesAlignedBrushes(RestaurantTableMap);
                    try { RestaurantTableMap.ReloadAll(); } catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs diagonally from the top-left corner in hi to the bottom-right corner in lo. The
        /// brush is frozen so it can be shared as a resource.
        /// </summary>
        private static LinearGradientBrush MakeTileGradient(Color hi, Color lo)
        {
            var b = new LinearGradientBrush
            {
                StartPoint   = new Point(0, 0),
                EndPoint     = new Point(1, 1),
                GradientStops = { new GradientStop(hi, 0), new GradientStop(lo, 1) }
            };
            b.Freeze();
            return b;
        }

        /// <summary>Kutucuk üzerinde üstten aşağı sönen parlaklık katmanı.</summary>
        private static LinearGradientBrush MakeTileGlossBrush(Color chrome)
        {
            // Keeps the chrome colour's RGB but fades the alpha from 0x45 (about 27 percent) at
            // the top to 0x08 at 40 percent of the height, and to fully transparent at the bottom.
            var b = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(0, 1),
                GradientStops =
                {
                    new GradientStop(Color.FromArgb(0x45, chrome.R, chrome.G, chrome.B), 0.0),
                    new GradientStop(Color.FromArgb(0x08, chrome.R, chrome.G, chrome.B), 0.40),
                    new GradientStop(Color.FromArgb(0x00, chrome.R, chrome.G, chrome.B), 1.0)
                }
            };
            b.Freeze();
            return b;
        }

        /// <summary>
        /// A preset with at least eight flat tile colours gets one solid brush per tile, in the
        /// order sales, stock, reports, credit, top products, invoices, price, online price, with
        /// white captions. Any other preset gets diagonal gradients built from pairs of its accent
        /// colours, with the accent caption colour.
        /// </summary>
        private void ApplyDashboardTileGradients(WpfThemePreset.UiScheme s)
        {
            Func<string, Color> toColor = hex => (Color)ColorConverter.ConvertFromString(hex);

            Func<Color, SolidColorBrush> brush = col =>
            {
                var b = new SolidColorBrush(col);
                b.Freeze();
                return b;
            };

            this.Resources["MantelBgBrush"] = brush(toColor(s.SalesMantelBg));
            this.Resources["SurfaceBgBrush"] = brush(toColor(s.SalesSurfaceBg));

            // Entries after the eighth are ignored. A null array or fewer than eight entries
            // switches every tile to the gradient branch.
            if (s.DashboardNetTileHex != null && s.DashboardNetTileHex.Length >= 8)
            {
                this.Resources["SalesGradient"] = brush(toColor(s.DashboardNetTileHex[0]));
                this.Resources["StockGradient"] = brush(toColor(s.DashboardNetTileHex[1]));
                this.Resources["ReportsGradient"] = brush(toColor(s.DashboardNetTileHex[2]));
                this.Resources["CreditGradient"] = brush(toColor(s.DashboardNetTileHex[3]));
                this.Resources["TopProductsGradient"] = brush(toColor(s.DashboardNetTileHex[4]));
                this.Resources["InvoicesGradient"] = brush(toColor(s.DashboardNetTileHex[5]));
                this.Resources["PriceGradient"] = brush(toColor(s.DashboardNetTileHex[6]));
                this.Resources["OnlineZamGradient"] = brush(toColor(s.DashboardNetTileHex[7]));
            }
            else
            {
                this.Resources["SalesGradient"] = MakeTileGradient(toColor(s.ModSuccess), toColor(s.AccentBlue));
                this.Resources["StockGradient"] = MakeTileGradient(toColor(s.AccentBlue), toColor(s.AccentBlueDim));
                this.Resources["ReportsGradient"] = MakeTileGradient(toColor(s.ModDanger), toColor(s.ModMsgWarning));
                this.Resources["CreditGradient"] = MakeTileGradient(toColor(s.AccentBlue), toColor(s.ModDanger));
                this.Resources["TopProductsGradient"] = MakeTileGradient(toColor(s.ModMsgWarning), toColor(s.ModDanger));
                this.Resources["InvoicesGradient"] = MakeTileGradient(toColor(s.ModSuccess), toColor(s.AccentBlueDim));
                this.Resources["PriceGradient"] = MakeTileGradient(toColor(s.AccentBlueDim), toColor(s.AccentBlue));
                this.Resources["OnlineZamGradient"] = MakeTileGradient(toColor(s.ModDanger), toColor(s.ModSuccess));
            }

            this.Resources["SettingsTileBackground"] = brush(toColor(s.DashboardSettingsTileBg));
            this.Resources["SettingsTileForeground"] = brush(toColor(s.DashboardSettingsTileFg));
            this.Resources["ThemeTileBackground"] = brush(toColor(s.DashboardThemeTileBg));
            this.Resources["ThemeTileForeground"] = brush(toColor(s.DashboardThemeTileFg));

            // Kart üzerindeki yazı: net kareler üzerinde beyaz metin;
            // diğer kartlarda accent üstü metin rengi
            if (s.DashboardNetTileHex != null && s.DashboardNetTileHex.Length >= 8)
            {
                var captionBlack = new SolidColorBrush(Colors.White);
                captionBlack.Freeze();
                this.Resources["DashboardTileCaptionBrush"] = captionBlack;
            }
            else
            {
                // Reads the brush that ApplyUiPreset stored just before this call. Both keys then
                // refer to the same frozen instance.
                this.Resources["DashboardTileCaptionBrush"] = this.Resources["TextOnBrightAccentBrush"];
            }

            // Kutucuklar için ince parlak çerçeve — presetin ModChromeGlyph renginde
            Color chrome = toColor(s.ModChromeGlyph);
            // Alpha 0x33 is about 20 percent, so the border is a faint tint of the chrome colour.
            var tileBorder = new SolidColorBrush(Color.FromArgb(0x33, chrome.R, chrome.G, chrome.B));
            tileBorder.Freeze();
            this.Resources["DashboardTileBorderBrush"] = tileBorder;
            this.Resources["DashboardTileGlossBrush"] = MakeTileGlossBrush(chrome);
        }

        // ─── Sidebar dinamik MenuStrip ───────────────────────────
        public void PopulateMenu(List<SidebarMenuGroup> groups)
        {
            // A null list changes nothing, neither the visible menu nor the stored market groups.
            if (MenuContainer == null) return;
            // groups null → MenuContainer'a HİÇ dokunma
            if (groups == null) return;

            // Restoran modu açıkken sidebar'da yalnızca restoran grupları gösterilir.
            bool selfRestaurantGroup = groups.Count > 0 && groups[0].Header != null
                && groups[0].Header.IndexOf("Restoran", StringComparison.OrdinalIgnoreCase) >= 0;
            // A list counts as restaurant groups when its first header contains Restoran, compared
            // case-insensitively. For example, if the host sends market groups after a permission
            // change while restaurant view is on, they are only stored and appear when restaurant
            // mode is turned off.
            if (_restaurantSidebarActive && !selfRestaurantGroup)
            {
                // Sidebar'a dokunma; gelen grupları market grupları olarak sakla
                _marketSidebarGroups = groups;
                return;
            }

            // Clearing removes the old buttons together with their click handlers before the new
            // tree is built.
            MenuContainer.Children.Clear();

            // Şu anki market sidebar'ını son-bilinen olarak kaydet (restoran toggle sonrası geri gelsin)
            if (!_restaurantSidebarActive && !selfRestaurantGroup)
                _marketSidebarGroups = groups;

            // Each group adds a header button and a panel of its items right below it; every panel
            // starts collapsed. Header must not be null here, and ToUpper follows the current
            // culture.
            foreach (var group in groups)
            {
                // Kategori başlığı — tıklayınca collapse/expand
                var catBtn = new Button { Style = (Style)FindResource("SidebarBtn"), Height = 38 };
                var catSp = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
                // FindResource throws if the style or brush key is missing, so those resources
                // must exist before the menu is filled.
                var catArrow = new TextBlock { Text = "▸", FontSize = 13, Width = 18, VerticalAlignment = VerticalAlignment.Center, Foreground = (System.Windows.Media.Brush)FindResource("TextMutedBrush") };
                catSp.Children.Add(catArrow);
                catSp.Children.Add(new TextBlock { Text = group.Header.ToUpper(), FontSize = 11, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center, Foreground = (System.Windows.Media.Brush)FindResource("TextMutedBrush") });
                catBtn.Content = catSp;
                MenuContainer.Children.Add(catBtn);

                var catPanel = new StackPanel { Visibility = Visibility.Collapsed };
                // Items with children become expandable entries; the rest become leaves with the
                // sub-button style.
                foreach (var item in group.Items)
                {
                    if (item.Children != null && item.Children.Count > 0)
                        AddExpandableItem(item, catPanel);
                    else
                        AddLeafItem(item, (Style)FindResource("SidebarSubBtn"), catPanel);
                }
                MenuContainer.Children.Add(catPanel);
                var capturedPanel = catPanel;
                var capturedArrow = catArrow;
                // Each header toggles only its own panel and switches its arrow between the closed
                // and open glyphs.
                catBtn.Click += (s, e) =>
                {
                    capturedPanel.Visibility = capturedPanel.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                    capturedArrow.Text = capturedPanel.Visibility == Visibility.Visible ? "▾" : "▸";
                };
            }
        }

        // 2-level expandable: Category → SubItem → (optional SubSubItems)
        private void AddExpandableItem(SidebarMenuItem item, StackPanel parent = null)
        {
            // Adds a main button and then a collapsed panel of its children to dest, which is
            // MenuContainer when no parent is given. Children with their own children become a
            // third level. Third-level entries are added as leaves, so any deeper children they
            // have are not drawn.
            var dest = parent ?? MenuContainer;
            // A null icon falls back to a bullet glyph.
            string icon = item.Icon ?? "●";

            var mainBtn = new System.Windows.Controls.Button { Style = (Style)FindResource("SidebarBtn") };
            var mainSp = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            var mainIcon = new TextBlock { Text = icon, FontSize = 15, FontFamily = new System.Windows.Media.FontFamily("Segoe UI Symbol"), Width = 24, TextAlignment = TextAlignment.Center, Margin = new Thickness(0, 0, 10, 0), VerticalAlignment = VerticalAlignment.Center };
            mainSp.Children.Add(mainIcon);
            var mainTxt = new TextBlock { Text = item.Text, VerticalAlignment = VerticalAlignment.Center, FontWeight = FontWeights.SemiBold };
            mainSp.Children.Add(mainTxt);
            var arrowBlock = new TextBlock { Text = "▸", FontSize = 12, Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, Foreground = (System.Windows.Media.Brush)FindResource("TextMutedBrush") };
            mainSp.Children.Add(arrowBlock);
            mainBtn.Content = mainSp;
            dest.Children.Add(mainBtn);

            var subPanel = new StackPanel { Visibility = Visibility.Collapsed };
            foreach (var sub in item.Children)
            {
                // A second-level entry with children gets its own toggle button, followed directly
                // by a collapsed panel of third-level leaves.
                if (sub.Children != null && sub.Children.Count > 0)
                {
                    var subBtn = new System.Windows.Controls.Button { Style = (Style)FindResource("SidebarSubBtn") };
                    var subSp = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
                    subSp.Children.Add(new TextBlock { Text = "▸", FontSize = 11, Width = 16, TextAlignment = TextAlignment.Center, Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center, Foreground = (System.Windows.Media.Brush)FindResource("TextMutedBrush") });
                    subSp.Children.Add(new TextBlock { Text = sub.Text, VerticalAlignment = VerticalAlignment.Center });
                    subBtn.Content = subSp;

                    var subSubPanel = new StackPanel { Visibility = Visibility.Collapsed };
                    foreach (var leaf in sub.Children)
                        AddLeafItem(leaf, (Style)FindResource("SidebarSubSubBtn"), subSubPanel);

                    subPanel.Children.Add(subBtn);
                    subPanel.Children.Add(subSubPanel);

                    // The arrow is read back as the first child of the button's content, which
                    // depends on the arrow being added first when the content is built.
                    var ssArrow = (TextBlock)((StackPanel)subBtn.Content).Children[0];
                    var capturedSubSub = subSubPanel;
                    subBtn.Click += (s, e) =>
                    {
                        capturedSubSub.Visibility = capturedSubSub.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                        ssArrow.Text = capturedSubSub.Visibility == Visibility.Visible ? "▾" : "▸";
                    };
                }
                else
                {
                    // Second-level entries without children become leaves with the sub-button
                    // style.
                    AddLeafItem(sub, (Style)FindResource("SidebarSubBtn"), subPanel);
                }
            }
            // The child panel is added after the main button so that it expands directly below it.
            dest.Children.Add(subPanel);

            var capturedPanel = subPanel;
            mainBtn.Click += (s, e) =>
            {
                capturedPanel.Visibility = capturedPanel.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                arrowBlock.Text = capturedPanel.Visibility == Visibility.Visible ? "▾" : "▸";
            };

        }

        /// <summary>
        /// The icon is drawn only when no parent panel is passed. Every call in this control passes
        /// a parent, so leaves show text only.
        /// </summary>
        private void AddLeafItem(SidebarMenuItem item, Style style, StackPanel parent = null)
        {
            var dest = parent ?? MenuContainer;
            var btn  = new System.Windows.Controls.Button { Style = style };
            var sp   = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            if (item.Icon != null && parent == null)
                sp.Children.Add(new TextBlock
                {
                    Text = item.Icon, FontSize = 15, FontFamily = new System.Windows.Media.FontFamily("Segoe UI Symbol"), Width = 24,
                    TextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 0, 10, 0),
                    VerticalAlignment = VerticalAlignment.Center
                });
            sp.Children.Add(new TextBlock { Text = item.Text, VerticalAlignment = VerticalAlignment.Center });
            btn.Content = sp;
            // The key is captured when the button is built; the click sends that value, even if
            // null, through MenuItemClicked.
            var key = item.MenuItemName;
            btn.Click += (s, e) => MenuItemClicked?.Invoke(key);
            dest.Children.Add(btn);
        }

        // ─── Buton olayları ──────────────────────────────────────
        private void BtnThemeToggle_Click(object sender, RoutedEventArgs e)
        {
            // Flips the flag, persists it through ThemeHelper, and then asks the open WPF windows
            // to apply the new mode.
            IsDarkMode = !IsDarkMode;
            ThemeHelper.SetTheme(IsDarkMode);

            // Açık WPF pencereleri koyu/açık tema değişikliğini uygulasın.
            MelsaFen.utils.WpfThemeRuntime.RefreshAfterDarkLightToggle();
        }
        private void BtnCollapse_Click(object sender, RoutedEventArgs e)
        { }

        /// <summary>
        /// If the flag is false the click is silently ignored.
        /// </summary>
        private void BtnSales_Click(object sender, RoutedEventArgs e)
        { if (!_navSales) return; SalesMenuClicked?.Invoke(this, EventArgs.Empty); }

        private void BtnStock_Click(object sender, RoutedEventArgs e)
        { if (!_navStock) return; StockMenuClicked?.Invoke(this, EventArgs.Empty); }

        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            // The permission check applies only to clicks coming from a Button; the table map
            // route passes another sender and always opens the dialog.
            if (sender is System.Windows.Controls.Button && !_allowSettings)
                return;
            // Opens the settings dialog with a null section argument.
            WpfSettingsWindow.ShowDialogStandalone(null);
        }

        /// <summary>
        /// Opens the settings dialog at its Theme section; no permission flag is checked.
        /// </summary>
        private void BtnThemeGallery_Click(object sender, RoutedEventArgs e)
            => WpfSettingsWindow.ShowDialogStandalone("Theme");

        private void BtnReports_Click(object sender, RoutedEventArgs e)
        { if (!_navReports) return; ReportsMenuClicked?.Invoke(this, EventArgs.Empty); }

        /// <summary>
        /// Analytics shares the reports permission, so both tiles are allowed or blocked together.
        /// </summary>
        private void BtnAnalytics_Click(object sender, RoutedEventArgs e)
        { if (!_navReports) return; AnalyticsMenuClicked?.Invoke(this, EventArgs.Empty); }

        private void BtnCredit_Click(object sender, RoutedEventArgs e)
        { if (!_navCredit) return; CreditMenuClicked?.Invoke(this, EventArgs.Empty); }

        /// <summary>
        /// The top-products tile is gated by the F5 flag, the prices tile below by F7 and the
        /// online-prices tile by F8, so the tiles follow the same permissions as the hotkeys.
        /// </summary>
        private void BtnTopProducts_Click(object sender, RoutedEventArgs e)
        { if (!_allowHotkeyF5) return; TopProductsMenuClicked?.Invoke(this, EventArgs.Empty); }

        private void BtnInvoices_Click(object sender, RoutedEventArgs e)
        { if (!_navInvoices) return; InvoicesMenuClicked?.Invoke(this, EventArgs.Empty); }

        private void BtnPrices_Click(object sender, RoutedEventArgs e)
        { if (!_allowHotkeyF7) return; PricesMenuClicked?.Invoke(this, EventArgs.Empty); }

        private void BtnOnlineZam_Click(object sender, RoutedEventArgs e)
        { if (!_allowHotkeyF8) return; OnlinePricesMenuClicked?.Invoke(this, EventArgs.Empty); }

        /// <summary>Fiyat kısayol kutucuklarını ve F5/F7/F8 izinlerini açar/kapatır.</summary>
        public void SetDashboardPriceTilesVisible(bool visible)
        {
            // Sets all three price permissions and tiles together. Unlike ApplyCashierRestrictions
            // it ignores the per-user flags and the AR language rule, so whichever of the two is
            // called last decides the state.
            _allowHotkeyF5 = _allowHotkeyF7 = _allowHotkeyF8 = visible;
            var vis = visible ? Visibility.Visible : Visibility.Collapsed;
            if (TileTopProducts != null) TileTopProducts.Visibility = vis;
            if (TileTopluFiyat != null) TileTopluFiyat.Visibility = vis;
            if (TileOnlineZam != null) TileOnlineZam.Visibility = vis;
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
            => MinimizeRequested?.Invoke(this, EventArgs.Empty);

        private void BtnClose_Click(object sender, RoutedEventArgs e)
            => CloseRequested?.Invoke(this, EventArgs.Empty);

        private void BtnOdealApplication_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks this handler until the window is closed.
            var w = new WpfOdealLeadWindow();
            w.ShowDialog();
        }

        private void BtnYouTubePlayer_Click(object sender, RoutedEventArgs e)
        {
            // The label is refreshed after the toggle, so it reflects the new open state.
            WpfYouTubePlayerWindow.Toggle();
            RefreshYouTubeSidebarLabel();
        }

        /// <summary>Feature flag'e gore sidebar butonunu gorunur/gizli yapar.</summary>
        public void RefreshYouTubeFeatureVisibility()
        {
            try
            {
                // If the check throws, the button keeps its previous visibility.
                bool ready = WpfYouTubePlayerWindow.IsFeatureEnabled();
                if (BtnYouTubeSidebar != null)
                    BtnYouTubeSidebar.Visibility = ready ? Visibility.Visible : Visibility.Collapsed;
                RefreshYouTubeSidebarLabel();
            }
            catch { }
        }

        private void RefreshYouTubeSidebarLabel()
        {
            try
            {
                if (YouTubeSidebarText == null) return;
                // The label only adds an open marker while the player window is open.
                YouTubeSidebarText.Text = WpfYouTubePlayerWindow.IsOpen ? "YouTube (açık)" : "YouTube";
            }
            catch { }
        }

        /// <summary>
        /// Restoran modu sidebar grupları: "Restoran" (alanlar, menü, garsonlar, yazıcılar)
        /// ve "İşletme" (kategori/alt kategori/marka, stok, raporlar, faturalar, yedek, ayarlar).
        /// </summary>
        private static List<SidebarMenuGroup> BuildRestaurantSidebarGroups()
        {
            // Builds a new list on each call. The first header must keep containing Restoran,
            // because PopulateMenu uses that to tell restaurant groups from market groups and
            // would otherwise treat these groups as market groups while restaurant view is on.
            // Leaf keys reach the host through MenuItemClicked.
            return new List<SidebarMenuGroup>
            {
                new SidebarMenuGroup
                {
                    Header = "Restoran",
                    Items = new List<SidebarMenuItem>
                    {
                        new SidebarMenuItem { Text = "Alan & Masalar",     Icon = "📍", MenuItemName = "rst_setup_tables" },
                        new SidebarMenuItem { Text = "Menü Kategorileri",  Icon = "🍽️", MenuItemName = "rst_setup_menu" },
                        new SidebarMenuItem { Text = "Ürün Ekle",          Icon = "➕", MenuItemName = "rst_add_product" },
                        new SidebarMenuItem { Text = "Combo Menüler",      Icon = "📋", MenuItemName = "rst_combo" },
                        new SidebarMenuItem { Text = "Modifier Grupları",  Icon = "🧂", MenuItemName = "rst_setup_modifiers" },
                        new SidebarMenuItem { Text = "Reçete & Maliyet",   Icon = "🧾", MenuItemName = "rst_setup_recipes" },
                        new SidebarMenuItem { Text = "Saatlik Kampanya",   Icon = "🏷",  MenuItemName = "rst_campaigns" },
                        new SidebarMenuItem { Text = "Garson Yetkileri",   Icon = "👤", MenuItemName = "rst_perms" },
                        new SidebarMenuItem
                        {
                            Text = "Garson İşlemleri",
                            Icon = "👥",
                            MenuItemName = "userOperationsToolStripMenuItem",
                            Children = new List<SidebarMenuItem>
                            {
                                new SidebarMenuItem { Text = "Garson Ekleme",   Icon = "➕", MenuItemName = "AddUserToolStripMenuItem" },
                                new SidebarMenuItem { Text = "Garson Düzenleme", Icon = "✏", MenuItemName = "editUserToolStripMenuItem" },
                                new SidebarMenuItem { Text = "Garson Silme",     Icon = "🗑", MenuItemName = "DeleteUserToolStripMenuItem" }
                            }
                        },
                        new SidebarMenuItem { Text = "Mutfak Yazıcıları",  Icon = "🖨", MenuItemName = "rst_setup_printers" },
                        new SidebarMenuItem { Text = "Rezervasyonlar",     Icon = "📅", MenuItemName = "rst_reservations" }
                    }
                },
                new SidebarMenuGroup
                {
                    Header = "İşletme",
                    Items = new List<SidebarMenuItem>
                    {
                        new SidebarMenuItem
                        {
                            // Items with children here are drawn by AddExpandableItem, which adds
                            // its own arrow after the text.
                            Text = "Kategori İşlemleri",
                            Icon = "▸",
                            MenuItemName = "categoryOperationsStripMenuItem",
                            Children = new List<SidebarMenuItem>
                            {
                                new SidebarMenuItem { Text = "Kategori Ekleme",   Icon = "➕", MenuItemName = "addCategoryToolStripMenuItem" },
                                new SidebarMenuItem { Text = "Kategori Düzenleme", Icon = "✏", MenuItemName = "editCategoryToolStripMenuItem" },
                                new SidebarMenuItem { Text = "Kategori Silme",     Icon = "🗑", MenuItemName = "deleteCategoryToolStripMenuItem" }
                            }
                        },
                        new SidebarMenuItem
                        {
                            Text = "Alt Kategori İşlemleri",
                            Icon = "▸",
                            MenuItemName = "subCatOperationsToolStripMenuItem",
                            Children = new List<SidebarMenuItem>
                            {
                                new SidebarMenuItem { Text = "Alt Kategori Ekleme",    Icon = "➕", MenuItemName = "addSubCatToolStripMenuItem" },
                                new SidebarMenuItem { Text = "Alt Kategori Düzenleme",  Icon = "✏", MenuItemName = "editSubCatToolStripMenuItem" },
                                new SidebarMenuItem { Text = "Alt Kategori Silme",      Icon = "🗑", MenuItemName = "deleteSubCatToolStripMenuItem" }
                            }
                        },
                        new SidebarMenuItem
                        {
                            Text = "Marka İşlemleri",
                            Icon = "▸",
                            MenuItemName = "brandOperationsToolStripMenuItem",
                            Children = new List<SidebarMenuItem>
                            {
                                new SidebarMenuItem { Text = "Marka Ekleme",  Icon = "➕", MenuItemName = "addBrandToolStripMenuItem" },
                                new SidebarMenuItem { Text = "Marka Düzenleme", Icon = "✏", MenuItemName = "editBrandToolStripMenuItem" },
                                new SidebarMenuItem { Text = "Marka Silme",     Icon = "🗑", MenuItemName = "deleteBrandToolStripMenuItem" }
                            }
                        },
                        new SidebarMenuItem { Text = "Stok",                 Icon = "📦", MenuItemName = "stockToolStripMenuItem" },
                        new SidebarMenuItem { Text = "Raporlar",             Icon = "📊", MenuItemName = "reportsToolStripMenuItem" },
                        new SidebarMenuItem { Text = "Faturalar",            Icon = "📄", MenuItemName = "invoicesToolStripMenuItem" },
                        new SidebarMenuItem
                        {
                            Text = "Yedek Al",
                            Icon = "💾",
                            MenuItemName = "backupToolStripMenuItem",
                            Children = new List<SidebarMenuItem>
                            {
                                new SidebarMenuItem { Text = "İnternete Yedek Al",  Icon = "☁",  MenuItemName = "internetBackupToolStripMenuItem" },
                                new SidebarMenuItem { Text = "Bilgisayara Yedek Al", Icon = "💻", MenuItemName = "computerBackupToolStripMenuItem" }
                            }
                        },
                        new SidebarMenuItem { Text = "Ayarlar",              Icon = "♦",  MenuItemName = "settingsToolStripMenuItem" }
                    }
                }
            };
        }

        /// <summary>
        /// Only raises the event; the host performs the actual user switch.
        /// </summary>
        private void BtnSwitchUser_Click(object sender, RoutedEventArgs e)
            => SwitchUserRequested?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Sends a fixed key through the same event as the sidebar leaves, so the host handles it
        /// like a menu item.
        /// </summary>
        private void BtnAbout_Click(object sender, RoutedEventArgs e)
        {
            // "aboutToolStripMenuItem" anahtarı menü köprüsüne iletilir.
            MenuItemClicked?.Invoke("aboutToolStripMenuItem");
        }
    }
}
