/*
 * Pairs a phone or an extra PC with the mobile bridge through a QR code, and saves the
 * mobile-bridge and customer-display settings of this settings window. A pairing click loads
 * config and store identity, picks a cloud or LAN gateway address, registers a fresh random token
 * there, serializes the payload into _lastPairPasteJson, renders it as a QR image and starts a
 * one-second countdown against _qrExpiresUtc. The countdown tick, the copy button and the pairing
 * handler share those fields, and the tick clears them on expiry. The save handlers validate
 * input, write settings, then restart or refresh the affected service.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MelsaFen.CustomerDisplay;
using MelsaFen.MobileBridge;
using MelsaFen.utils;
using Newtonsoft.Json;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfSettingsWindow
    {
        // === Bölüm: Mobil Erişim — eşleştirme QR'ı ve kayıt ===

        /// <summary>QR geçerlilik süresi; gateway'in LAN eşleştirme belirteciyle aynı (5 dk).</summary>
        private static readonly TimeSpan PairQrLifetime = TimeSpan.FromMinutes(5);

        /// <summary>
        /// "QR Göster", "QR Yenile" ve "Masaüstü QR" düğmeleri. Yeni bir eşleştirme belirteci gateway'e
        /// kaydedilir; QR ve kopyalanabilir kod {gateway, storeId, pairToken, clientType} taşır.
        /// Telefon bulut (açıksa) veya LAN adresini, ek PC her zaman LAN adresini kullanır.
        /// </summary>
        private async void btnShowPairQr_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves all three pairing buttons; only the desktop button forces the LAN
            // address and the clientType "desktop".
            bool desktop = ReferenceEquals(sender, btnShowDesktopPairQr);
            try
            {
                // The config supplies the register secret, the cloud switch and the cloud URL read
                // below.
                var cfg = GetCachedMobileBridgeConfig(true);
                var store = BridgeStoreContext.Load(cfg.RegisterSecret, false);
                // Without a valid store there is no StoreId for the token registration or the
                // payload, so nothing further runs.
                if (!store.IsValid)
                {
                    ThemedMessageBox.Show(this, "Mağaza kimliği yok — firma kaydı / lisans kontrol edin.", "Mobil Erişim",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                string lanIp = BridgeLanAddress.TryGetPreferredIPv4();
                // The LAN gateway is the preferred IPv4 plus the fixed local gateway port; it
                // stays null when no IPv4 was found.
                string lanGateway = string.IsNullOrWhiteSpace(lanIp) ? null : "http://" + lanIp.Trim() + ":" + CloudBridgeConfig.LocalGatewayPort;
                // Cloud is used only for a phone, with cloud enabled, and only when the cloud URL
                // is not itself a local gateway address; the desktop button always gets false
                // here.
                bool viaCloud = !desktop && cfg.MobileCloudEnabled && !CloudBridgeConfig.IsLocalGatewayUrl(cfg.MobileCloudHttpBaseUrl);
                // The trailing slash is trimmed so that appending "/api/v1/" below gives a single
                // slash.
                string gateway = viaCloud ? cfg.MobileCloudHttpBaseUrl.Trim().TrimEnd('/') : lanGateway;
                // Null is only possible on the LAN path, when no IPv4 was found.
                if (gateway == null)
                {
                    ThemedMessageBox.Show(this, "LAN IP bulunamadı — «Sabit IP» alanına bu bilgisayarın IP adresini yazıp kaydedin.",
                        "Mobil Erişim", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Every click creates a new token, so "QR Yenile" simply runs this handler again.
                string pairToken = BridgeCrypto.CreateRandomToken(24);
                // One expiry value is sent to the gateway, written into the payload and used by
                // the countdown, so all three agree. Registration finishes before any UI changes;
                // if it throws, the catch reports it and the fields of the previous QR are left as
                // they were.
                DateTime expires = DateTime.UtcNow.Add(PairQrLifetime);
                // Belirteç köprünün bağlı olduğu gateway'e yazılır: bulut QR'ı buluta, LAN QR'ı gömülü gateway'e.
                await new CloudPairingHttpClient().RegisterPairTokenAsync(viaCloud ? gateway : CloudBridgeConfig.FixedLocalGatewayHttpBaseUrl,
                    store.StoreId, pairToken, store.CompanyName, expires, cfg.RegisterSecret).ConfigureAwait(true);

                // ConfigureAwait(true) resumes on the UI thread, which the control updates from
                // here on need. expiresAt uses the round-trip "o" format, so the UTC marker is
                // kept in the text.
                _lastPairPasteJson = JsonConvert.SerializeObject(new
                {
                    gateway,
                    storeId = store.StoreId,
                    pairToken,
                    companyName = store.CompanyName,
                    clientType = desktop ? "desktop" : "mobile",
                    expiresAt = expires.ToString("o")
                });
                _qrMobileApiHint = gateway + "/api/v1/";
                _qrExpiresUtc = expires;

                // UTF-8 with ECI disabled puts non-ASCII text such as the company name into the
                // code as plain UTF-8 bytes, in a 300 by 300 pixel image.
                var writer = new ZXing.BarcodeWriter
                {
                    Format = ZXing.BarcodeFormat.QR_CODE,
                    Options = new ZXing.QrCode.QrCodeEncodingOptions { DisableECI = true, CharacterSet = "UTF-8", Width = 300, Height = 300 }
                };
                // The bitmap is disposed right after conversion; BitmapToImageSource has already
                // copied it into a frozen in-memory image.
                using (var bitmap = writer.Write(_lastPairPasteJson))
                    imgPairQr.Source = BitmapToImageSource(bitmap);
                txtPairPasteJson.Text = _lastPairPasteJson;
                lblPairManualHint.Text = (desktop ? "Ek PC" : "Telefon") + " bu kodu okutsun veya yapıştırsın. Adres: " + _qrMobileApiHint;

                // The timer is created and its handler attached only once, so repeated clicks
                // restart it without stacking Tick handlers.
                if (_qrCountdownTimer == null)
                {
                    _qrCountdownTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                    _qrCountdownTimer.Tick += QrCountdownTimer_Tick;
                }
                _qrCountdownTimer.Start();
                // A manual tick shows the remaining time at once instead of after the first
                // second.
                QrCountdownTimer_Tick(null, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // Failures in config or store loading, registration or QR rendering all end here.
                ThemedMessageBox.Show(this, "QR oluşturulamadı:\n" + ex.Message, "Mobil Erişim", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void QrCountdownTimer_Tick(object sender, EventArgs e)
        {
            // Both sides are UTC, so a change of local time zone does not shift the remaining
            // time.
            var left = _qrExpiresUtc - DateTime.UtcNow;
            if (left > TimeSpan.Zero)
            {
                // For example, 247 seconds left shows "4:07".
                lblQrCountdown.Text = "QR geçerlilik: " + left.ToString(@"m\:ss");
                return;
            }
            // Süresi dolan kod gösterilmez; yeni kod için «QR Yenile».
            _qrCountdownTimer.Stop();
            // Clearing _lastPairPasteJson also makes the copy button refuse until a new code is
            // made.
            imgPairQr.Source = null;
            txtPairPasteJson.Text = "";
            _lastPairPasteJson = "";
            lblQrCountdown.Text = "QR süresi doldu — «QR Yenile» ile yeni kod üretin.";
        }

        private void btnCopyPairCode_Click(object sender, RoutedEventArgs e)
        {
            // The code is empty before the first pairing click and again after the countdown
            // clears it.
            if (string.IsNullOrWhiteSpace(_lastPairPasteJson))
            {
                ThemedMessageBox.Show(this, "Önce «QR Göster» veya «Masaüstü QR» ile eşleme kodu oluşturun.", "Mobil Erişim",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            Clipboard.SetText(_lastPairPasteJson);
            ThemedMessageBox.Show(this, "Eşleme kodu panoya kopyalandı.", "Mobil Erişim", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Bulut / LAN anahtarları, bulut adresi ve LAN IP kilidi kaydedilir, köprü yeni ayarlarla yeniden başlar.
        /// Bulut kapatılınca MOBILE_CLOUD_FORCE_OFF yazılır; aksi halde uzak adres CloudBridgeConfig.Load'da bulutu yeniden açar.
        /// </summary>
        private void btnSaveMobileBridge_Click(object sender, RoutedEventArgs e)
        {
            bool cloudOn = chkMobileCloudEnabled.IsChecked == true;
            string cloudUrl = (txtMobileCloudGatewayUrl.Text ?? "").Trim().TrimEnd('/');
            // The URL is checked only when cloud is on; it must be a valid remote URL and not a
            // local gateway address.
            if (cloudOn && (!CloudBridgeConfig.IsValidRemoteGatewayUrl(cloudUrl) || CloudBridgeConfig.IsLocalGatewayUrl(cloudUrl)))
            {
                ThemedMessageBox.Show(this, "Bulut ağ geçidi adresi http:// veya https:// ile başlayan uzak bir adres olmalı (örn. "
                    + CloudBridgeConfig.DefaultMobileCloudHttpBaseUrl + ").", "Mobil Erişim", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            try
            {
                var db = new DBOperations();
                // The manual LAN IP and its lock are stored first; if any step throws, the later
                // settings are not written and the bridge is not restarted.
                BridgeLanAddress.SetManualLanIp(txtLanIpOverride.Text, chkLockLanIp.IsChecked == true);
                db.UpdateSetting("MOBILE_CLOUD_ENABLED", cloudOn ? "1" : "0");
                // FORCE_OFF is always written as the inverse of ENABLED.
                db.UpdateSetting("MOBILE_CLOUD_FORCE_OFF", cloudOn ? "0" : "1");
                // An empty URL field leaves the stored cloud URL unchanged.
                if (cloudUrl.Length > 0) db.UpdateSetting("MOBILE_CLOUD_GATEWAY_URL", cloudUrl);
                db.UpdateSetting("EK_KASA_LAN_ENABLED", chkMobileBridgeEnabled.IsChecked == true ? "1" : "0");

                // Dropping the window's cached config makes later pairing clicks read the new
                // values; the bridge restart and the status refresh come after all writes.
                InvalidateMobileBridgeConfigCache();
                CloudBridgeService.Instance.Restart();
                RefreshMobileBridgeStatusUi();
                ThemedMessageBox.Show(this, "Mobil erişim ayarları kaydedildi.", "Mobil Erişim", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                ThemedMessageBox.Show(this, ex.Message, "Mobil Erişim", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        // === Bölüm: Müşteri Ekranı (CustomerDisplayService'in okuduğu CUSTOMER_DISPLAY_* anahtarları) ===

        private void InitCustomerDisplayPanel(DBOperations dbo)
        {
            // Fills the customer display controls from stored settings; the media path is read
            // through the passed DBOperations.
            chkCustomerDisplayEnabled.IsChecked = CustomerDisplayConfig.IsEnabled();
            txtCustomerMediaPath.Text = dbo.GetSetting(CustomerDisplayConfig.MediaPathKey) ?? "";
            string mode = CustomerDisplayConfig.GetImageMode();
            // Combo index order is Fit 0, Fill 1, Original 2, and must match the modes array in
            // btnSaveCustomerDisplay_Click; any other stored mode shows as Fit.
            cmbCustomerImageMode.SelectedIndex = mode == CustomerDisplayConfig.ImageModeFill ? 1
                : mode == CustomerDisplayConfig.ImageModeOriginal ? 2 : 0;
            txtCustomerSlideSec.Text = CustomerDisplayConfig.GetSlideSeconds().ToString();
            txtCustomerMonitor.Text = CustomerDisplayConfig.GetPreferredMonitorIndex().ToString();
            var screens = System.Windows.Forms.Screen.AllScreens;
            // Each screen is listed with its position in Screen.AllScreens, e.g. two screens give
            // "0 = 1920x1080 (ana ekran)  ·  1 = 1280x1024".
            lblCustomerDisplayHint.Text = "Monitörler: " + string.Join("  ·  ", screens.Select((s, i) =>
                i + " = " + s.Bounds.Width + "x" + s.Bounds.Height + (s.Primary ? " (ana ekran)" : ""))) +
                "\n0 veya ana ekran seçilirse ilk ikincil monitör kullanılır. Medya klasörü boşsa CustomerDisplayMedia kullanılır.";
        }

        private void btnBrowseCustomerMedia_Click(object sender, RoutedEventArgs e)
        {
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog { Description = "Müşteri ekranı medya klasörü" })
            {
                // The current path is used as the starting folder only when that folder exists.
                if (Directory.Exists(txtCustomerMediaPath.Text)) dlg.SelectedPath = txtCustomerMediaPath.Text;
                // This window is passed as owner of the WinForms dialog; a cancelled dialog leaves
                // the text unchanged.
                if (dlg.ShowDialog(WpfWin32Owner.FromWindow(this)) == System.Windows.Forms.DialogResult.OK)
                    txtCustomerMediaPath.Text = dlg.SelectedPath;
            }
        }

        private void btnSaveCustomerDisplay_Click(object sender, RoutedEventArgs e)
        {
            int slideSec, monitor;
            // Slide time must parse as an integer from 2 to 120 inclusive; "1", "121" or "abc" are
            // rejected before anything is saved.
            if (!int.TryParse((txtCustomerSlideSec.Text ?? "").Trim(), out slideSec) || slideSec < 2 || slideSec > 120)
            {
                ThemedMessageBox.Show(this, "Slayt süresi 2 ile 120 saniye arasında bir tam sayı olmalı.", "Müşteri Ekranı",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Monitor must be 0 or greater; no upper bound is checked here.
            if (!int.TryParse((txtCustomerMonitor.Text ?? "").Trim(), out monitor) || monitor < 0)
            {
                ThemedMessageBox.Show(this, "Monitör numarası 0 veya daha büyük bir tam sayı olmalı.", "Müşteri Ekranı",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Same order as the combo indexes set in InitCustomerDisplayPanel.
            string[] modes = { CustomerDisplayConfig.ImageModeFit, CustomerDisplayConfig.ImageModeFill, CustomerDisplayConfig.ImageModeOriginal };
            // Math.Max maps SelectedIndex -1 (nothing selected) to Fit.
            string mode = modes[Math.Max(0, cmbCustomerImageMode.SelectedIndex)];
            try
            {
                CustomerDisplayConfig.Save(chkCustomerDisplayEnabled.IsChecked == true, txtCustomerMediaPath.Text, slideSec, monitor, mode);
                // The service is started when enabled, then told to reload media settings, both
                // after Save has stored the new values.
                CustomerDisplayService.Instance.EnsureRunningIfEnabled();
                CustomerDisplayService.Instance.RefreshMediaSettings();
                ThemedMessageBox.Show(this, "Müşteri ekranı ayarları kaydedildi.", "Müşteri Ekranı", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                ThemedMessageBox.Show(this, ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>GDI+ bitmap'i WPF görüntüsüne çevirir; PNG olarak belleğe alınır, bitmap sonradan atılabilir.</summary>
        private static BitmapSource BitmapToImageSource(System.Drawing.Bitmap bitmap)
        {
            using (var ms = new MemoryStream())
            {
                // The bitmap is encoded as PNG into memory, and the stream has to be rewound
                // before BitmapImage reads it.
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the whole stream during EndInit, so the image stays usable after
                // the using block disposes the stream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
                // Freezing makes the image read-only and usable from other threads.
                image.Freeze();
                return image;
            }
        }
    }
}
