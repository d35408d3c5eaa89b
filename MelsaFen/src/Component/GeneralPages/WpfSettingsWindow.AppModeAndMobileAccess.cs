/*
 * Runs the settings window's cancel-password, application-mode (market or restaurant) and
 * mobile/extra-terminal access sections. Every change that alters stored state is gated on
 * KdvRatesAccess.CanManage and a Yes/No prompt. InitMobileAccessPanel subscribes to the bridge
 * service's StateChanged event, fills the controls from the saved config and starts
 * EnsureEmbeddedGatewayAndBridgeAsync without waiting for it. That method starts the gateway and
 * the bridge, then starts two timers: one repaints status every 2 s and one refreshes the device
 * list every 30 s. State changes arriving off the UI thread are passed to the Dispatcher, and
 * status repaints share a config copy cached for 15 seconds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MelsaFen.MobileBridge;
using MelsaFen.Model;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfSettingsWindow : Window
    {
        /// <summary>
        /// Any exception from the clear or the panel refresh is shown in an error box instead of
        /// propagating out of the click handler.
        /// </summary>
        private void btnClearCancelPassword_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only sessions for which CanManage is true may continue; any other session gets a
                // warning and nothing is changed.
                if (!utils.KdvRatesAccess.CanManage)
                {
                    ThemedMessageBox.Show(this,
                        "İptal şifresini yalnızca Administrator oturumu kaldırabilir.",
                        "Yetki Yetersiz",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                var r = ThemedMessageBox.Show(this,
                    "İptal şifresi kaldırılacak. Sonraki iptallerde Admin kullanıcı onayı istenir. Devam?",
                    "Onay", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (r != MessageBoxResult.Yes) return;

                // The panel is refreshed only after Clear returns; if Clear throws, the catch
                // shows the message and the panel keeps showing the old state.
                utils.Restaurant.RestCancelPassword.Clear();
                RefreshCancelPasswordPanel(true);
                ThemedMessageBox.Show(this,
                    "İptal şifresi kaldırıldı.",
                    "Tamam",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                ThemedMessageBox.Show(this, ex.Message, "Hata",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // ---------- UYGULAMA MODU (Market / Restoran) ----------
        private void btnSaveAppMode_Click(object sender, RoutedEventArgs e)
        {
            // This check runs outside the try, so an exception from it is not caught here; when it
            // returns true, the handler exits without any message of its own.
            if (DataAccess.TerminalGuard.Block(null, "Uygulama modu (Market/Restoran) değişikliği.")) return;
            try
            {
                if (!utils.KdvRatesAccess.CanManage)
                {
                    ThemedMessageBox.Show(this,
                        "Uygulama modu değişikliğini yalnızca Administrator hesabıyla " +
                        "giriş yapılmış oturum yapabilir.\n\nLütfen Administrator hesabıyla yeniden giriş yapın.",
                        "Yetki Yetersiz",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Only an explicit true selects RESTAURANT; an unchecked or null (indeterminate)
                // radio state falls back to MARKET.
                string target = (radAppModeRestaurant.IsChecked == true)
                    ? "RESTAURANT"
                    : "MARKET";

                // The comparison is ordinal, so case must match exactly; for example a stored
                // "restaurant" does not equal "RESTAURANT", and the change would go ahead.
                if (string.Equals(utils.Restaurant.RestaurantMode.CurrentMode, target, StringComparison.Ordinal))
                {
                    ThemedMessageBox.Show(this,
                        target == "RESTAURANT"
                            ? "Uygulama zaten Restoran modunda."
                            : "Uygulama zaten Market modunda.",
                        "Bilgi",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                var confirm = ThemedMessageBox.Show(this,
                    "Uygulama modu \"" + (target == "RESTAURANT" ? "RESTORAN" : "MARKET") +
                    "\" olarak değiştirilecek.\n\n" +
                    "Değişiklik anında uygulanır — uygulamayı yeniden başlatmaya gerek yoktur. " +
                    "SDF veritabanı yapısı değişmez; ürünler, cari ve satış geçmişi korunur.\n\n" +
                    "Devam edilsin mi?",
                    "Uygulama modu değişikliği",
                    MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (confirm != MessageBoxResult.Yes) return;

                // UpdateMode is the persisting step; if it throws, the outer catch shows "Mod
                // kaydedilemedi" and the customer display is not notified.
                utils.Restaurant.RestaurantMode.UpdateMode(target);

                // Customer Display'e de yayınla
                try
                {
                    // A failure here is swallowed, so a closed or failing customer display cannot
                    // block or undo the mode change already saved above.
                    CustomerDisplay.CustomerDisplayService.Instance.ApplyAppMode(target);
                }
                catch { /* vitrin açık değil — yoksay */ }

                ThemedMessageBox.Show(this,
                    target == "RESTAURANT"
                        ? "Restoran moduna geçildi.\n\nAna ekranda masa haritası görüntülenecek."
                        : "Market moduna geçildi.\n\nAna ekranda klasik dashboard görüntülenecek.",
                    "Mod değiştirildi",
                    MessageBoxButton.OK, MessageBoxImage.Information);

                // The window closes only after a successful change; an exception from Close is
                // ignored so it cannot fall into the save-error box.
                try { Close(); } catch { }
            }
            catch (Exception ex)
            {
                ThemedMessageBox.Show(this,
                    "Mod kaydedilemedi:\n" + ex.Message,
                    "Hata",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void InitMobileAccessPanel(DBOperations dbo)
        {
            // Removing the handler first is a no-op when it is absent, so exactly one subscription
            // stays attached even if the panel is initialised again on this window.
            CloudBridgeService.Instance.StateChanged -= MobileBridge_StateChanged;
            CloudBridgeService.Instance.StateChanged += MobileBridge_StateChanged;

            // The config is loaded fresh rather than taken from the cache, so the controls show
            // the current stored values; each control is null-checked and skipped when missing.
            var cfg = CloudBridgeConfig.Load();
            if (chkMobileCloudEnabled != null) chkMobileCloudEnabled.IsChecked = cfg.MobileCloudEnabled;
            // When no cloud base URL is stored, the fixed default address is shown in the box
            // instead.
            if (txtMobileCloudGatewayUrl != null)
                txtMobileCloudGatewayUrl.Text = cfg.MobileCloudHttpBaseUrl ?? "https://mobile.pos-gateway.example";
            if (chkMobileBridgeEnabled != null) chkMobileBridgeEnabled.IsChecked = cfg.EkKasaLanEnabled;
            // The local gateway box always shows the fixed loopback address on port 8443, whatever
            // the config holds.
            if (txtMobileGatewayUrl != null)
                txtMobileGatewayUrl.Text = "http://127.0.0.1:8443";

            UpdateLocalLanHintLabel();

            // Gateway ve köprü bağlantısı arka planda başlatılır; beklenmez.
            _ = EnsureEmbeddedGatewayAndBridgeAsync(dbo);
        }

        /// <summary>
        /// If the hint label is missing, the method returns at once, so the override box and the
        /// lock checkbox are not updated either.
        /// </summary>
        private void UpdateLocalLanHintLabel()
        {
            if (lblLocalLanHint == null) return;
            string ip = BridgeLanAddress.TryGetPreferredIPv4();
            var candidates = BridgeLanAddress.ListCandidateIPv4();
            // At most four candidates are shown, each as its IP followed by the adapter name in
            // parentheses when one is known; a null or empty list leaves extra null, and the
            // "Adaylar" line is dropped.
            string extra = candidates == null || candidates.Count == 0
                ? null
                : string.Join("  ·  ", candidates.Take(4).Select(c =>
                    c.Ip + (string.IsNullOrWhiteSpace(c.AdapterName) ? "" : " (" + c.AdapterName + ")")));

            if (string.IsNullOrWhiteSpace(ip))
            {
                lblLocalLanHint.Text = "LAN IP bulunamadı — aşağıya elle yazın. Port: 8443";
            }
            else
            {
                // The tag shows whether the address was locked by the user or detected
                // automatically; port 8443 is fixed in the text.
                string tag = BridgeLanAddress.IsLanIpLocked() ? " [sabit]" : " [otomatik]";
                lblLocalLanHint.Text = "Ek PC hedefi: http://" + ip.Trim() + ":8443" + tag +
                    (string.IsNullOrEmpty(extra) ? "" : "\nAdaylar: " + extra);
            }

            if (txtLanIpOverride != null)
            {
                // The override box is overwritten with the detected IP only while it lacks
                // keyboard focus, so the 2-second status refresh does not replace text being
                // typed; a null IP gives an empty box.
                if (string.IsNullOrWhiteSpace(txtLanIpOverride.Text) || !txtLanIpOverride.IsKeyboardFocusWithin)
                {
                    if (!txtLanIpOverride.IsKeyboardFocusWithin)
                        txtLanIpOverride.Text = ip ?? "";
                }
            }

            // The checkbox is reset to the stored lock state on every call, so an unsaved toggle
            // is reverted by the next timer tick.
            if (chkLockLanIp != null)
                chkLockLanIp.IsChecked = BridgeLanAddress.IsLanIpLocked();
        }

        /// <summary>
        /// Returns to automatic detection by clearing both the manual IP and the lock, then
        /// redetecting and repainting.
        /// </summary>
        private void btnRefreshLanIp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Kilidi ve elle girilen IP'yi temizleyip IP'yi yeniden tespit et.
                BridgeLanAddress.SetManualLanIp(null, false);
                if (chkLockLanIp != null) chkLockLanIp.IsChecked = false;

                // Detection is repeated after the reset so the box shows the automatically chosen
                // address.
                string ip = BridgeLanAddress.TryGetPreferredIPv4();
                if (txtLanIpOverride != null) txtLanIpOverride.Text = ip ?? "";
                UpdateLocalLanHintLabel();
                // RefreshMobileBridgeStatusUi also calls UpdateLocalLanHintLabel, so the hint is
                // rebuilt a second time here.
                RefreshMobileBridgeStatusUi();
            }
            catch (Exception ex)
            {
                ThemedMessageBox.Show(this, ex.Message, "LAN IP", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Runs on the UI thread from InitMobileAccessPanel and is not awaited there; its outcome
        /// is visible only through the labels, the grid and the timers it sets.
        /// </summary>
        private async Task EnsureEmbeddedGatewayAndBridgeAsync(DBOperations dbo)
        {
            // The result is kept until the end so that a startup error can replace the bridge
            // status text after the refreshes below.
            bool gatewayOk = EmbeddedMobileGateway.EnsureStarted();

            // Mobil erişim ve ek kasa ikisi de kapalıysa ek kasa otomatik açılır.
            if (chkMobileBridgeEnabled != null && !chkMobileBridgeEnabled.IsChecked.GetValueOrDefault()
                && chkMobileCloudEnabled != null && !chkMobileCloudEnabled.IsChecked.GetValueOrDefault())
            {
                // Only the checkbox and the EK_KASA_LAN_ENABLED setting are changed; a database
                // failure is ignored, leaving the box checked while the stored value may still be
                // off.
                chkMobileBridgeEnabled.IsChecked = true;
                try { dbo.UpdateSetting("EK_KASA_LAN_ENABLED", "1"); } catch { /* db */ }
            }

            // Kilitli değilse kayıtlı LAN IP ayarlarını temizle
            try
            {
                // When the address is not locked, the stored address and lock flag are cleared, so
                // detection starts fresh each time the panel opens.
                if (!BridgeLanAddress.IsLanIpLocked())
                {
                    dbo.UpdateSetting("MOBILE_BRIDGE_LAN_IP", "");
                    dbo.UpdateSetting("MOBILE_BRIDGE_LAN_IP_LOCKED", "0");
                }
            }
            catch { /* db */ }

            UpdateLocalLanHintLabel();

            // A service that is already connected is only ensured running; otherwise Restart is
            // called.
            if (CloudBridgeService.Instance.IsConnected)
                CloudBridgeService.Instance.EnsureStarted();
            else
                CloudBridgeService.Instance.Restart();
            // ConfigureAwait(true) resumes on the UI thread, which the control updates below
            // require; the first status read happens after the 400 ms pause.
            await System.Threading.Tasks.Task.Delay(400).ConfigureAwait(true);
            RefreshMobileBridgeStatusUi();
            ApplyMobileDevicesAdminUi();
            RefreshPairedDeviceLabel();
            // Calling this again only restarts the timers, because each one is created only while
            // its field is null.
            StartDeviceListRefreshTimer();
            await RefreshPairedDevicesListAsync().ConfigureAwait(true);

            // This runs after RefreshMobileBridgeStatusUi, so the gateway error replaces the
            // status text; when no error was recorded, the status text stays as it is.
            if (!gatewayOk && lblBridgeStatus != null)
            {
                var err = EmbeddedMobileGateway.LastError;
                if (!string.IsNullOrWhiteSpace(err))
                    lblBridgeStatus.Text = "Gömülü gateway başlatılamadı: " + err;
            }
        }

        /// <summary>
        /// The hint depends on the admin flag, with the limit of 3 written into the text; the fifth
        /// column is made visible only when the grid has more than four columns.
        /// </summary>
        private void ApplyMobileDevicesAdminUi()
        {
            bool admin = KdvRatesAccess.CanManage;
            if (lblPairedDevicesHint != null)
            {
                lblPairedDevicesHint.Text = admin
                    ? "En fazla " + 3 + " uzak cihaz (mobil + ek PC). Ek cihaz onayı Admin giriş şifresi ister."
                    : "En fazla " + 3 + " uzak cihaz. Ek cihaz ve koparma için Admin oturumu (süper yönetici) gerekir.";
            }
            // Sütun her zaman görünür.
            if (dgPairedDevices != null && dgPairedDevices.Columns.Count > 4)
                dgPairedDevices.Columns[4].Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Start on a DispatcherTimer that is already running keeps it running, so repeated calls
        /// share the same two timers and attach no extra Tick handlers.
        /// </summary>
        private void StartDeviceListRefreshTimer()
        {
            // Durum etiketi 2 sn'de bir yenilenir.
            if (_bridgeStatusRefreshTimer == null)
            {
                _bridgeStatusRefreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
                _bridgeStatusRefreshTimer.Tick += (s, ev) => RefreshMobileBridgeStatusUi();
            }
            _bridgeStatusRefreshTimer.Start();

            // Cihaz listesi ağ isteği gerektirdiğinden 30 sn'de bir yenilenir.
            if (_deviceListRefreshTimer == null)
            {
                _deviceListRefreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
                _deviceListRefreshTimer.Tick += MobileAccessRefreshTimer_Tick;
            }
            _deviceListRefreshTimer.Start();
        }

        /// <summary>
        /// Queries the cloud gateway and then the local gateway, merges the devices by DeviceId,
        /// and binds the result to the grid, with a hint describing it.
        /// </summary>
        private async System.Threading.Tasks.Task RefreshPairedDevicesListAsync()
        {
            if (dgPairedDevices == null) return;
            try
            {
                var cfg = CloudBridgeConfig.Load();
                // An invalid store context clears the grid and stops before any network call is
                // made.
                var store = BridgeStoreContext.Load(cfg.RegisterSecret, false);
                if (!store.IsValid)
                {
                    dgPairedDevices.ItemsSource = null;
                    if (lblPairedDevicesHint != null)
                        lblPairedDevicesHint.Text = "Mağaza kimliği yok — firma kaydı / lisans kontrol edin.";
                    return;
                }

                // The same normalised loopback address is also used by the disconnect handler.
                string localGateway = BridgeLanAddress.NormalizeForLocalHttpClient("http://127.0.0.1:8443");
                var client = new CloudPairingHttpClient();
                var merged = new System.Collections.Generic.List<PairedDeviceInfo>();
                // The set ignores case, so the same id reported by both gateways, such as "AB12"
                // and "ab12", appears only once; the first gateway queried keeps its entry.
                var seenIds = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
                PairedDevicesResult lastResult = null;
                string lastError = null;

                // This local helper shares merged, seenIds, lastResult and lastError; each call
                // overwrites lastResult, so only the last gateway queried decides Success below. A
                // blank gateway or key returns without touching any of them.
                async Task addFromGateway(string gateway, string storeKey)
                {
                    if (string.IsNullOrWhiteSpace(gateway) || string.IsNullOrWhiteSpace(storeKey)) return;
                    var r = await client.ListDevicesAsync(gateway, storeKey, cfg.RegisterSecret).ConfigureAwait(true);
                    lastResult = r;
                    if (!r.Success) { lastError = r.Error; return; }
                    if (r.Devices == null) return;
                    foreach (var d in r.Devices)
                    {
                        var id = d?.DeviceId ?? "";
                        // Null entries and empty ids are skipped, and Enrich runs only on devices
                        // that are kept.
                        if (id.Length == 0 || !seenIds.Add(id)) continue;
                        BridgeDeviceGuard.Enrich(d);
                        merged.Add(d);
                    }
                }

                // Bulut gateway'i yalnız mobil erişim açıksa ve adres yerel değilse sorgulanır.
                if (cfg.MobileCloudEnabled)
                {
                    string cloudGw = (cfg.MobileCloudHttpBaseUrl ?? "https://mobile.pos-gateway.example").Trim().TrimEnd('/');
                    if (!CloudBridgeConfig.IsLocalGatewayUrl(cloudGw))
                    {
                        // LicenseId is tried as a second key only when nothing has been merged yet
                        // and it differs from StoreId, ignoring case.
                        await addFromGateway(cloudGw, store.StoreId).ConfigureAwait(true);
                        if (merged.Count == 0 && !string.IsNullOrWhiteSpace(store.LicenseId)
                            && !string.Equals(store.LicenseId, store.StoreId, StringComparison.OrdinalIgnoreCase))
                            await addFromGateway(cloudGw, store.LicenseId).ConfigureAwait(true);
                    }
                }

                if (cfg.EkKasaLanEnabled)
                {
                    // merged.Count is cumulative, so if the cloud already returned devices, the
                    // local LicenseId fallback is not tried.
                    await addFromGateway(localGateway, store.StoreId).ConfigureAwait(true);
                    if (merged.Count == 0 && !string.IsNullOrWhiteSpace(store.LicenseId)
                        && !string.Equals(store.LicenseId, store.StoreId, StringComparison.OrdinalIgnoreCase))
                        await addFromGateway(localGateway, store.LicenseId).ConfigureAwait(true);
                }

                // Success is true if no gateway was queried, if the last query succeeded, or if
                // any device was gathered; for example, if the cloud returns two devices and the
                // local query then fails, Success is true and the error is not shown.
                var result = new PairedDevicesResult
                {
                    Success = lastResult == null || lastResult.Success || merged.Count > 0,
                    Error = lastError,
                    Devices = merged
                };

                if (!result.Success)
                {
                    dgPairedDevices.ItemsSource = null;
                    if (lblPairedDevicesHint != null)
                        lblPairedDevicesHint.Text = "Cihaz listesi alınamadı: " + (result.Error ?? "gateway");
                    return;
                }

                // This hint replaces the admin hint that ApplyMobileDevicesAdminUi wrote earlier.
                dgPairedDevices.ItemsSource = result.Devices;
                if (lblPairedDevicesHint != null)
                {
                    int n = result.Devices != null ? result.Devices.Count : 0;
                    lblPairedDevicesHint.Text = n == 0
                        ? "Henüz bağlı cihaz yok. Ek PC / mobil bağlanınca Admin onayı sonrası burada görünür."
                        : n + " bağlı cihaz · En fazla " + 3 + " (mobil + ek PC).";
                }
            }
            catch (Exception ex)
            {
                if (dgPairedDevices != null) dgPairedDevices.ItemsSource = null;
                if (lblPairedDevicesHint != null)
                    lblPairedDevicesHint.Text = "Cihaz listesi hatası: " + ex.Message;
            }
        }

        /// <summary>
        /// RefreshPairedDevicesListAsync catches its own exceptions, so this async void handler
        /// does not rethrow them.
        /// </summary>
        private async void btnRefreshDevices_Click(object sender, RoutedEventArgs e)
        {
            await RefreshPairedDevicesListAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Order: admin check, confirmation, local revoke mark, gateway revoke with a key fallback,
        /// audit entry, then a list refresh.
        /// </summary>
        private async void btnDisconnectDevice_Click(object sender, RoutedEventArgs e)
        {
            if (!KdvRatesAccess.CanManage)
            {
                ThemedMessageBox.Show(this,
                    "Cihaz koparma yalnızca Administrator hesabıyla giriş yapılmış oturumda yapılabilir.",
                    "Mobil Erişim", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The device comes from the clicked button's Tag, so the button must carry the row's
            // PairedDeviceInfo; anything else returns silently.
            var selected = (sender as System.Windows.Controls.Button)?.Tag as PairedDeviceInfo;
            if (selected == null || string.IsNullOrWhiteSpace(selected.DeviceId))
                return;

            var confirm = ThemedMessageBox.Show(this,
                selected.DeviceModel + " cihazının bağlantısını koparmak istiyor musunuz?\n\n" +
                "Telefon yeniden QR taramak zorunda kalır.",
                "Bağlantıyı kopar", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (confirm != MessageBoxResult.Yes) return;

            try
            {
                var cfg = CloudBridgeConfig.Load();
                var store = BridgeStoreContext.Load(cfg.RegisterSecret, false);
                string localGateway = BridgeLanAddress.NormalizeForLocalHttpClient("http://127.0.0.1:8443");
                var client = new CloudPairingHttpClient();

                // The device is marked revoked locally before the gateway call, so a failed call
                // still leaves it cut off on this computer, as the partial-revoke message says.
                BridgeDeviceGuard.MarkRevoked(selected.DeviceId);

                string storeKey = store.StoreId;
                // Only the local gateway is called; the LicenseId retry follows the same rule as
                // the device listing.
                bool ok = await client.RevokeDeviceAsync(localGateway, storeKey, selected.DeviceId, cfg.RegisterSecret).ConfigureAwait(true);
                if (!ok && !string.IsNullOrWhiteSpace(store.LicenseId)
                    && !string.Equals(store.LicenseId, store.StoreId, StringComparison.OrdinalIgnoreCase))
                    ok = await client.RevokeDeviceAsync(localGateway, store.LicenseId, selected.DeviceId, cfg.RegisterSecret).ConfigureAwait(true);

                if (!ok)
                {
                    ThemedMessageBox.Show(this,
                        "Cihaz bu bilgisayarda kesildi; bulut sunucusuna iptal yazılamadı.\n\n" +
                        "Gateway'i güncelleyin veya WELSAVIA_BRIDGE_SECRET ile MobileBridgeRegisterSecret aynı olsun.\n" +
                        "Mobil hâlâ çalışıyorsa uygulamayı kapatıp yeniden eşleştirin.",
                        "Kısmi koparma", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    ThemedMessageBox.Show(this, "Cihaz bağlantısı koparıldı.",
                        "Mobil Erişim", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                // The audit entry is written whether or not the gateway revoke succeeded, and
                // always under StoreId.
                BridgeAuditLog.WritePairing(store.StoreId, selected.DeviceModel, false, "revoked_by_admin");
                await RefreshPairedDevicesListAsync().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                ThemedMessageBox.Show(this, ex.Message, "Hata",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Handler for the bridge service's StateChanged event; every exception is swallowed so the
        /// raising side never receives one.
        /// </summary>
        private void MobileBridge_StateChanged()
        {
            // Olay arka plan iş parçacığından gelebilir; UI güncellemesi Dispatcher'a aktarılır.
            try
            {
                var dispatcher = Dispatcher;
                // A null dispatcher also takes this branch, and the null-conditional call then
                // does nothing.
                if (dispatcher == null || !dispatcher.CheckAccess())
                {
                    try
                    {
                        dispatcher?.BeginInvoke((Action)RefreshMobileBridgeUiSafe);
                    }
                    catch { }
                    return;
                }
                RefreshMobileBridgeUiSafe();
            }
            catch { }
        }

        /// <summary>
        /// Repaints the status and the last-pairing label, then starts a device list fetch.
        /// </summary>
        private void RefreshMobileBridgeUiSafe()
        {
            try
            {
                RefreshMobileBridgeStatusUi();
                RefreshPairedDeviceLabel();
                // Beklenmeden başlatılır; hatalar metodun kendi içinde yakalanır.
                RefreshPairedDevicesListAsync();
            }
            catch { /* sessizce yut — UI'ın çökmesinden iyi */ }
        }

        /// <summary>
        /// Called by the 2 s timer, by the LAN refresh button and on state changes; it reads the
        /// cached config together with the live service flags.
        /// </summary>
        private void RefreshMobileBridgeStatusUi()
        {
            if (lblBridgeStatus == null && lblMobileCloudStatus == null) return;

            var svc = CloudBridgeService.Instance;
            // Sık çağrıldığı için önbellekli config kullanılır.
            var cfg = GetCachedMobileBridgeConfig();

            UpdateLocalLanHintLabel();

            if (lblBridgeStatus != null)
            {
                // Ready means the service reports a LAN connection, or the feature is on, the
                // embedded gateway is running and the service is connected; the disabled case is
                // checked first, so it wins.
                bool localLanReady = svc.IsLocalLanConnected
                    || (cfg.EkKasaLanEnabled && EmbeddedMobileGateway.IsRunning && svc.IsConnected);
                if (!cfg.EkKasaLanEnabled)
                    lblBridgeStatus.Text = "Ek kasa: Kapalı";
                else if (localLanReady)
                    lblBridgeStatus.Text = "Ek kasa: Hazır";
                else
                    lblBridgeStatus.Text = "Ek kasa: Bağlantı bekleniyor";
            }

            if (lblMobileCloudStatus != null)
            {
                if (!cfg.MobileCloudEnabled)
                    lblMobileCloudStatus.Text = "Mobil erişim: Kapalı";
                else
                {
                    // The checks run in order: the store licence, the live connection, then
                    // substring matches on LastError ignoring case; an error containing both
                    // "lisans" and "oturum" shows the licence text.
                    var store = BridgeStoreContext.Load(cfg.RegisterSecret, false);
                    if (!store.HasRealLicense)
                    {
                        lblMobileCloudStatus.Text = "Mobil erişim: Lisans gerekli";
                    }
                    else if (svc.IsMobileCloudConnected)
                    {
                        lblMobileCloudStatus.Text = "Mobil erişim: Bağlı";
                    }
                    else if (!string.IsNullOrWhiteSpace(svc.LastError)
                        && svc.LastError.IndexOf("lisans", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        lblMobileCloudStatus.Text = "Mobil erişim: Lisans gerekli";
                    }
                    else if (!string.IsNullOrWhiteSpace(svc.LastError)
                        && (svc.LastError.IndexOf("başka", StringComparison.OrdinalIgnoreCase) >= 0
                            || svc.LastError.IndexOf("oturum", StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        lblMobileCloudStatus.Text = "Mobil erişim: Bu bilgisayarda başka oturum açık";
                    }
                    else
                    {
                        lblMobileCloudStatus.Text = "Mobil erişim: Bağlanıyor…";
                    }
                }
            }
        }

        // 15 sn'lik önbellek; force ile ya da InvalidateMobileBridgeConfigCache() sonrası yeniden okunur.
        private global::MelsaFen.MobileBridge.CloudBridgeConfig GetCachedMobileBridgeConfig(bool force = false)
        {
            // The cached copy is reused while it is younger than 15 seconds; if it was loaded at
            // time t, calls before t+15 s return it, and force skips this check.
            if (!force && _cachedMobileBridgeCfg != null
                && (DateTime.UtcNow - _cachedMobileBridgeCfgUtc).TotalSeconds < 15)
                return _cachedMobileBridgeCfg;
            _cachedMobileBridgeCfg = global::MelsaFen.MobileBridge.CloudBridgeConfig.Load();
            _cachedMobileBridgeCfgUtc = DateTime.UtcNow;
            return _cachedMobileBridgeCfg;
        }

        /// <summary>
        /// Only the reference is cleared; a null reference makes the next call reload regardless of
        /// the timestamp.
        /// </summary>
        private void InvalidateMobileBridgeConfigCache()
        {
            _cachedMobileBridgeCfg = null;
        }

        /// <summary>
        /// The last pairing is shown only when both the name and the time exist; the UTC time is
        /// converted to local time and formatted with the current culture's short "g" pattern.
        /// </summary>
        private void RefreshPairedDeviceLabel()
        {
            if (lblPairedDevice == null) return;
            var name = CloudBridgeService.Instance.PairedDeviceName;
            var when = CloudBridgeService.Instance.PairedDeviceAtUtc;
            if (string.IsNullOrWhiteSpace(name) || !when.HasValue)
            {
                lblPairedDevice.Text = "";
                return;
            }
            lblPairedDevice.Text = "Son eşleşme: " + name + " (" + when.Value.ToLocalTime().ToString("g") + ")";
        }

    }
}
