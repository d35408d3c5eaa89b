/*
 * Drives the POS integration section of the settings window. A combo's Tag picks which provider
 * detail tab is shown, PosProviderKind is mapped to and from two separate index schemes, and the
 * endpoint text fields are kept in step with the environment radio buttons. Button handlers await
 * helper-class calls with their button disabled, then restore it in finally so an exception cannot
 * leave it greyed out. The Hugin test saves the typed values through DBOperations before any
 * network call, so they are stored even when the test fails. The Ingenico part fills network
 * fields with suggestions, mostly only where they are empty, and rebuilds a device guide line from
 * the result.
 */
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelsaFen.utils;
using System;
using System.Configuration.Install;
using System.IO;
using System.Management;
using System.Net.Http;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using MireVik;
using MelsaFen.Data;
using ZXing;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfSettingsWindow : System.Windows.Window
    {
        /// <summary>
        /// Selects the detail tab whose key matches the selected ComboBoxItem's Tag, compared
        /// case-insensitively. No selection, a non-string Tag or an unknown key leaves the current
        /// tab as it is. A matching key whose tab is null also changes nothing.
        /// </summary>
        private void ApplyPosConfigPanelSelection()
        {
            if (tabPosIntegrations == null)
                return;

            string sel = null;
            if (cmbPosConfigPanel != null && cmbPosConfigPanel.SelectedItem is ComboBoxItem it)
                sel = it.Tag as string;

            // The branches are tried in order and stop at the first match. Only the "ingenico"
            // branch does extra work.
            if (string.Equals(sel, "odeal", StringComparison.OrdinalIgnoreCase) && tabOdealDetails != null)
                tabPosIntegrations.SelectedItem = tabOdealDetails;
            else if (string.Equals(sel, "token", StringComparison.OrdinalIgnoreCase) && tabTokenDetails != null)
                tabPosIntegrations.SelectedItem = tabTokenDetails;
            else if (string.Equals(sel, "hugin", StringComparison.OrdinalIgnoreCase) && tabHuginDetails != null)
                tabPosIntegrations.SelectedItem = tabHuginDetails;
            else if (string.Equals(sel, "ingenico", StringComparison.OrdinalIgnoreCase) && tabIngenicoDetails != null)
            {
                tabPosIntegrations.SelectedItem = tabIngenicoDetails;
                // Runs each time the Ingenico tab is chosen. It is cheap on repeat because it only
                // fills what is still empty.
                EnsureIngenicoLanWizardLoaded();
            }
        }

        /// <summary>
        /// Acts only when chkPosEnableOdeal is null; when that checkbox exists, this handler does
        /// nothing.
        /// </summary>
        private void cmbOdealIntegrationType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (chkPosEnableOdeal == null)
            {
                // Index 1 shows the inner Odeal panel and index 2 shows the inner Token panel, and
                // every other index collapses both. For example, SelectedIndex 0 or -1 hides both
                // panels.
                if (pnlOdealInnerDetails != null)
                    pnlOdealInnerDetails.Visibility = cmbOdealIntegrationType != null && cmbOdealIntegrationType.SelectedIndex == 1
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                if (pnlTokenInnerDetails != null)
                    pnlTokenInnerDetails.Visibility = cmbOdealIntegrationType != null && cmbOdealIntegrationType.SelectedIndex == 2
                        ? Visibility.Visible
                        : Visibility.Collapsed;
            }
        }

        /// <summary> TrendPOS derleme sürümü + Integration Hub DLL (POS Ayarları → Token bilgi metni). </summary>
        private void RefreshTokenComponentVersionLabels()
        {
            // Any exception is swallowed, so a failure leaves the label showing its previous text.
            try
            {
                if (txtTokenComponentVersions == null)
                    return;
                // Falls back to "?" when the assembly carries no version. The same value fills
                // both the main and the integration-module slots of the label.
                Version asm = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                string mainV = asm != null ? asm.ToString() : "?";
                string hub = TokenWiredHubHelper.GetIntegrationHubFileVersion();
                txtTokenComponentVersions.Text =
                    "Bileşen sürümleri — TrendPOS: " + mainV + " · Token entegrasyon modülü: " + mainV + " · Integration Hub DLL: " + hub;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Comparing the nullable IsChecked with true makes an absent checkbox and an indeterminate
        /// (null) state both count as disabled.
        /// </summary>
        private bool IsOdealUiEnabled() => chkPosEnableOdeal?.IsChecked == true;
        private bool IsTokenUiEnabled() => chkPosEnableToken?.IsChecked == true;
        private bool IsHuginUiEnabled() => chkPosEnableHugin?.IsChecked == true;
        private bool IsIngenicoUiEnabled() => chkPosEnableIngenico?.IsChecked == true;

        /// <summary>
        /// Combo index scheme: Odeal 0, Token 1, Hugin 2, Ingenico 3. Any other kind falls back to
        /// 0, the Odeal slot.
        /// </summary>
        private static int ProviderToComboIndex(PosProviderKind kind)
        {
            if (kind == PosProviderKind.Token)
                return 1;
            if (kind == PosProviderKind.Hugin)
                return 2;
            if (kind == PosProviderKind.Ingenico)
                return 3;
            return 0;
        }

        /// <summary>
        /// Inverse of ProviderToComboIndex for indexes 1 to 3. Any other value, including -1 when
        /// nothing is selected, maps to Odeal, so a round trip from kind to index and back returns
        /// the same kind for the four known providers.
        /// </summary>
        private static PosProviderKind ComboIndexToProvider(int index)
        {
            if (index == 1)
                return PosProviderKind.Token;
            if (index == 2)
                return PosProviderKind.Hugin;
            if (index == 3)
                return PosProviderKind.Ingenico;
            return PosProviderKind.Odeal;
        }

        /// <summary>
        /// A second scheme, offset by one from the combo index: Odeal 1, Token 2, Hugin 3, Ingenico
        /// 4. When a provider is added, this mapping and the two above have to change together.
        /// </summary>
        private static int ProviderToLegacyIndex(PosProviderKind kind)
        {
            if (kind == PosProviderKind.Token)
                return 2;
            if (kind == PosProviderKind.Hugin)
                return 3;
            if (kind == PosProviderKind.Ingenico)
                return 4;
            return 1;
        }

        private static string NormalizeTokenUrl(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return "";
            return s.Trim().TrimEnd('/');
        }

        /// <summary>
        /// Picks the environment radio from the URL fields. Returns early if any of the four
        /// controls is missing.
        /// </summary>
        private void SyncTokenEnvironmentRadioFromUrls()
        {
            if (radTokenProd == null || radTokenTest == null || txtTokenApiBaseUrl == null || txtTokenAuthUrl == null)
                return;

            string api = NormalizeTokenUrl(txtTokenApiBaseUrl.Text);
            string auth = NormalizeTokenUrl(txtTokenAuthUrl.Text);
            // An exact match of both normalized URLs with the test pair wins first, then the prod
            // pair. A pair that matches neither falls through to the substring check below.
            if (string.Equals(api, TokenEnvTestBase, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(auth, TokenEnvTestAuth, StringComparison.OrdinalIgnoreCase))
            {
                // Setting IsChecked raises the radio's Checked event. If RadTokenEnv_Checked
                // handles it, it overwrites the URL fields unless _suppressTokenRadEvents is set
                // by the caller.
                radTokenTest.IsChecked = true;
                return;
            }

            if (string.Equals(api, TokenEnvProdBase, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(auth, TokenEnvProdAuth, StringComparison.OrdinalIgnoreCase))
            {
                radTokenProd.IsChecked = true;
                return;
            }

            // Fallback for custom URLs: "test-api" in either URL selects test, so a prod API URL
            // paired with a test auth URL still counts as test. Everything else, including two
            // empty fields, selects prod.
            if (api.IndexOf("test-api", StringComparison.OrdinalIgnoreCase) >= 0 ||
                auth.IndexOf("test-api", StringComparison.OrdinalIgnoreCase) >= 0)
                radTokenTest.IsChecked = true;
            else
                radTokenProd.IsChecked = true;
        }

        /// <summary>
        /// Replaces both URL fields with the constant pair of whichever radio is now checked. Code
        /// that sets the radios without wanting the fields rewritten raises _suppressTokenRadEvents
        /// first.
        /// </summary>
        private void RadTokenEnv_Checked(object sender, RoutedEventArgs e)
        {
            if (_suppressTokenRadEvents || txtTokenApiBaseUrl == null || txtTokenAuthUrl == null)
                return;
            if (radTokenTest?.IsChecked == true)
            {
                txtTokenApiBaseUrl.Text = TokenEnvTestBase;
                txtTokenAuthUrl.Text = TokenEnvTestAuth;
            }
            else if (radTokenProd?.IsChecked == true)
            {
                txtTokenApiBaseUrl.Text = TokenEnvProdBase;
                txtTokenAuthUrl.Text = TokenEnvProdAuth;
            }
        }

        private async void btnTokenTestConnection_Click(object sender, RoutedEventArgs e)
        {
            // All three inputs are trimmed and null-coalesced, so a missing text box counts as an
            // empty field.
            string authUrl = (txtTokenAuthUrl?.Text ?? "").Trim();
            string clientId = (txtTokenClientId?.Text ?? "").Trim();
            string clientSecret = (txtTokenClientSecret?.Text ?? "").Trim();

            // Validation happens before the button is touched, so this early return needs no
            // restore.
            if (string.IsNullOrEmpty(authUrl) || string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(clientSecret))
            {
                ThemedMessageBox.Show(this, "Test için Auth URL, Client Id ve Client Secret alanları doldurulmalıdır.",
                    "Eksik bilgi", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Keeps the button's text so finally can put it back. Non-string content becomes "",
            // and the default label is restored instead.
            string originalContent = btnTokenTestConnection?.Content as string ?? "";
            try
            {
                if (btnTokenTestConnection != null)
                {
                    btnTokenTestConnection.IsEnabled = false;
                    btnTokenTestConnection.Content = "Test ediliyor…";
                }

                // The result is awaited on the UI context, so the message boxes below run on the
                // UI thread.
                var result = await TokenIntegrationHelper.TestAuthenticateAsync(authUrl, clientId, clientSecret);
                // The path is only built to be shown in the failure message, pointing at
                // token_api_debug.log in the application base directory.
                string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "token_api_debug.log");

                if (result != null && result.Ok)
                {
                    string hint = "";
                    string tid = (txtTokenTerminalId?.Text ?? "").Trim();
                    // Hint rules: hub mode off with an empty terminal id adds a warning that the
                    // id is required. Hub mode on with an empty id adds a softer note. A filled-in
                    // id adds no hint.
                    bool useHub =
                        chkTokenUseIntegrationHub?.IsChecked == true;
                    if (!useHub && string.IsNullOrEmpty(tid))
                        hint =
                            "\n\n⚠ Bulut (kablosuz) sepet için Terminal Id (AV…) zorunludur. TokenX Connect kurulum QR’sındaki terminal numarasını yazın. " +
                            "Yalnızca USB kablo kullanacaksanız «USB Integration Hub» kutusunu işaretleyin.";
                    else if (useHub && string.IsNullOrEmpty(tid))
                        hint =
                            "\n\nNot: USB modunda Terminal Id zorunlu değil; log’da AV… görünürse kayıt için yazabilirsiniz.";

                    // A null TokenPreview is shown as "(yok)".
                    ThemedMessageBox.Show(this,
                        "Bağlantı başarılı.\n\n" + result.Detail + "\nToken: " +
                        (result.TokenPreview ?? "(yok)") + "\n\nSonraki adım: «Seçimi ve Ayarları Kaydet» ile ayarları yazın; ardından satış ekranında test sepeti deneyin." + hint,
                        "Token Bağlantı Testi", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    // A null result gets a generic error text. The HTTP code is appended, as in "
                    // (HTTP 401)", only when the result carries a StatusCode.
                    string detail = result == null ? "Bilinmeyen hata" : result.Detail ?? "";
                    string httpCodeText = (result != null && result.StatusCode.HasValue)
                        ? " (HTTP " + result.StatusCode.Value + ")"
                        : "";
                    ThemedMessageBox.Show(this,
                        "Bağlantı başarısız" + httpCodeText + ".\n\nDetay: " + detail +
                        "\n\nKontrol listesi:\n" +
                        "  • Auth URL doğru ortam için mi? (Test = test-api.devtokeninc.com)\n" +
                        "  • Client Id / Secret entegratörden gelen Test/Canlı bilgilerle birebir mi?\n" +
                        "  • Cihaz internete çıkabiliyor mu (firewall/DNS)?\n\n" +
                        "Tüm istek/yanıt detayı log dosyasında:\n" + logPath,
                        "Token Bağlantı Testi", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                // Catches failures from the call and from building the messages. finally still
                // re-enables the button afterwards.
                ThemedMessageBox.Show(this, "Test sırasında beklenmedik hata: " + ex.Message,
                    "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Also runs after the success and failure branches, so the button comes back in
                // every path past validation.
                if (btnTokenTestConnection != null)
                {
                    btnTokenTestConnection.IsEnabled = true;
                    btnTokenTestConnection.Content = string.IsNullOrEmpty(originalContent) ? "Bağlantı Testi (Authenticate)" : originalContent;
                }
            }
        }

        private void RadHuginLink_Checked(object sender, RoutedEventArgs e)
        {
            // _suppressHuginLinkEvents lets code set the link radios without rewriting the hint,
            // panel and label.
            if (_suppressHuginLinkEvents) return;
            SyncHuginLinkHint();
        }

        /// <summary>
        /// TSM takes priority over wired. With neither checked, the Wi‑Fi text is used, matching
        /// the "WIFI" fallback of GetHuginLinkModeFromUi.
        /// </summary>
        private void SyncHuginLinkHint()
        {
            bool tsm = radHuginTsm?.IsChecked == true;
            bool wired = radHuginWired?.IsChecked == true;

            // The token panel and the address label depend only on the TSM radio, and they are
            // updated even when the hint text block is missing.
            if (pnlHuginTsmToken != null)
                pnlHuginTsmToken.Visibility = tsm ? Visibility.Visible : Visibility.Collapsed;

            if (lblHuginBaseUrl != null)
                lblHuginBaseUrl.Text = tsm ? "TSM Gateway adresi:" : "Cihaz adresi:";

            if (txtHuginLinkHint == null)
                return;

            if (tsm)
                txtHuginLinkHint.Text =
                    "SIM/4G: cihaz internete (SIM) çıkar; PC de internete bağlı olur. Aynı Wi‑Fi şart değil. " +
                    "Hugin GMP destekten tsmToken + gateway URL alın. Mali sicili elle girin → Bağlantı Testi (accessToken otomatik üretilir, Authorization: Bearer eklenir).";
            else if (wired)
                txtHuginLinkHint.Text =
                    "Kablolu: S1’i Dock / PC Link Kit veya Ethernet ile bağlayın. Cihaz bir LAN IP alır; PC Link ekranındaki https://IP:4443 adresini yazın.";
            else
                txtHuginLinkHint.Text =
                    "Wi‑Fi: cihazı mağaza Wi‑Fi’sine alın. PC Link açılınca ekrandaki https://192.168.x.x:4443 adresini yazın. Yalnızca SIM ile aynı ağda değilseniz «SIM / 4G (TSM Gateway)» seçin.";
        }

        /// <summary>
        /// Produces the value stored as HUGIN_LINK_MODE and compared with "TSM" in the test
        /// handler. "WIFI" also covers the case where no radio is checked.
        /// </summary>
        private string GetHuginLinkModeFromUi()
        {
            if (radHuginTsm?.IsChecked == true)
                return "TSM";
            if (radHuginWired?.IsChecked == true)
                return "WIRED";
            return "WIFI";
        }

        /// <summary>
        /// Shows the helper's current department map. A snapshot with at least one VAT entry shows
        /// Source in parentheses, only when Source is non-empty, followed by Detail. A null
        /// snapshot or an empty map gives the "henüz yok" text.
        /// </summary>
        private void RefreshHuginDeptMapLabel()
        {
            try
            {
                if (txtHuginDeptMap == null)
                    return;
                HuginIntegrationHelper.HuginDeptMapSnapshot snap = HuginIntegrationHelper.GetDeptMapSnapshot();
                if (snap?.VatToDepartmentId != null && snap.VatToDepartmentId.Count > 0)
                    txtHuginDeptMap.Text = "Kısım eşlemesi" + (string.IsNullOrEmpty(snap.Source) ? "" : " (" + snap.Source + ")") + ": " + snap.Detail;
                else
                    txtHuginDeptMap.Text = "Kısım eşlemesi: henüz yok. Eşleş veya «Kısımları çek».";
            }
            catch
            {
                // Any exception from reading the snapshot replaces the label with the "okunamadı"
                // text instead of leaving stale data.
                if (txtHuginDeptMap != null)
                    txtHuginDeptMap.Text = "Kısım eşlemesi: okunamadı.";
            }
        }

        private async void btnHuginFetchDepts_Click(object sender, RoutedEventArgs e)
        {
            // Saves the button text for restoring in finally; non-string content falls back to the
            // default label.
            string original = btnHuginFetchDepts?.Content as string ?? "";
            try
            {
                if (btnHuginFetchDepts != null)
                {
                    btnHuginFetchDepts.IsEnabled = false;
                    btnHuginFetchDepts.Content = "Çekiliyor…";
                }

                // The helper fetches and saves the map. The label is then refreshed from the
                // helper whatever the outcome.
                HuginIntegrationHelper.HuginDeptMapSnapshot snap =
                    await HuginIntegrationHelper.FetchAndSaveDepartmentsAsync();

                RefreshHuginDeptMapLabel();
                // Success means a non-empty VatToDepartmentId. On failure the shown reason is the
                // snapshot's Detail, else LastBasketPostError, else "Yanıt yok".
                if (snap?.VatToDepartmentId != null && snap.VatToDepartmentId.Count > 0)
                    ThemedMessageBox.Show(this, "Kısımlar alındı.\n\n" + snap.Detail,
                        "Hugin S1", MessageBoxButton.OK, MessageBoxImage.Information);
                else
                    ThemedMessageBox.Show(this,
                        "Kısımlar alınamadı.\n\n" + (snap?.Detail ?? HuginIntegrationHelper.LastBasketPostError ?? "Yanıt yok"),
                        "Hugin S1", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                ThemedMessageBox.Show(this, "Hata: " + ex.Message, "Hugin S1", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                if (btnHuginFetchDepts != null)
                {
                    btnHuginFetchDepts.IsEnabled = true;
                    btnHuginFetchDepts.Content = string.IsNullOrEmpty(original) ? "Kısımları çek" : original;
                }
            }
        }

        private void btnHuginDetectMac_Click(object sender, RoutedEventArgs e)
        {
            // A null result clears the field to "". A blank or whitespace result also shows a
            // warning, but the field is still overwritten.
            string mac = HuginIntegrationHelper.DetectMacAddress();
            if (txtHuginHardwareId != null) txtHuginHardwareId.Text = mac ?? "";
            if (string.IsNullOrWhiteSpace(mac))
                ThemedMessageBox.Show(this, "Aktif fiziksel ağ kartının MAC adresi okunamadı. Windows’ta Ethernet/Wi‑Fi kartının MAC’ini elle girin (00:00:00:00:00:03 gibi sanal adresler geçersiz).", "Hugin S1", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Order of steps: read the fields, fill a blank hardware id by detection, validate, write
        /// all six settings, clear the token cache, and only then disable the button and start
        /// network calls. A validation failure therefore saves nothing, while a failed connection
        /// still leaves the new settings saved.
        /// </summary>
        private async void btnHuginTestConnection_Click(object sender, RoutedEventArgs e)
        {
            var db = new DBOperations();
            string linkMode = GetHuginLinkModeFromUi();
            bool tsmMode = linkMode == "TSM";
            string baseUrl = (txtHuginBaseUrl?.Text ?? "").Trim().TrimEnd('/');
            string swId = (txtHuginSoftwareId?.Text ?? "").Trim();
            string hwId = (txtHuginHardwareId?.Text ?? "").Trim();
            string serialNo = (txtHuginSerialNo?.Text ?? "").Trim();
            string tsmToken = (txtHuginTsmToken?.Text ?? "").Trim();

            // A detected value, which may itself be blank, goes through the same MAC check below
            // as a typed one.
            if (string.IsNullOrWhiteSpace(hwId))
                hwId = HuginIntegrationHelper.DetectMacAddress();

            // The device or gateway address and the software id are required in every mode. Only
            // the message wording depends on the mode.
            if (string.IsNullOrWhiteSpace(baseUrl) || string.IsNullOrWhiteSpace(swId))
            {
                ThemedMessageBox.Show(this, tsmMode
                        ? "Test için TSM Gateway adresi ve yazılım VKN zorunludur."
                        : "Test için cihaz adresi ve yazılım VKN zorunludur.",
                    "Eksik bilgi", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A value that fails the check stops the test before anything is saved.
            if (!HuginIntegrationHelper.IsPlausibleMac(hwId))
            {
                ThemedMessageBox.Show(this,
                    "Donanım kimliği (MAC) geçersiz: " + (hwId ?? "") + "\n\n" +
                    "00:00:00:00:00:03 gibi sanal adresler Hugin eşleşmesinde kullanılamaz.\n" +
                    "«MAC adresini doldur» ile gerçek Ethernet/Wi‑Fi MAC’ini alın.",
                    "Hugin S1", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // TSM mode additionally requires the token and the serial number. The direct modes
            // obtain the serial from pairing instead.
            if (tsmMode)
            {
                if (string.IsNullOrWhiteSpace(tsmToken))
                {
                    ThemedMessageBox.Show(this, "SIM/4G testi için tsmToken zorunludur (Hugin GMP destek).",
                        "Eksik bilgi", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (string.IsNullOrWhiteSpace(serialNo))
                {
                    ThemedMessageBox.Show(this, "SIM/4G testi için mali sicil zorunludur (cihaz üzerindeki numara).",
                        "Eksik bilgi", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            // The serial and the token are saved even when empty in the direct modes, so switching
            // mode clears or keeps them exactly as typed.
            db.UpdateSetting("HUGIN_BASEURL", baseUrl);
            db.UpdateSetting("HUGIN_SOFTWARE_ID", swId);
            db.UpdateSetting("HUGIN_HARDWARE_ID", hwId);
            db.UpdateSetting("HUGIN_SERIAL_NO", serialNo);
            db.UpdateSetting("HUGIN_LINK_MODE", linkMode);
            db.UpdateSetting("HUGIN_TSM_TOKEN", tsmToken);
            // Writes back the possibly auto-detected MAC so the field shows the value that was
            // saved.
            if (txtHuginHardwareId != null) txtHuginHardwareId.Text = hwId;

            // Runs after the save and before any probe, so the calls below start without a cached
            // access token.
            HuginIntegrationHelper.ClearAccessTokenCache();

            string original = btnHuginTestConnection?.Content as string ?? "";
            try
            {
                if (btnHuginTestConnection != null)
                {
                    btnHuginTestConnection.IsEnabled = false;
                    btnHuginTestConnection.Content = tsmMode ? "TSM test…" : "Eşleşiliyor…";
                }

                if (tsmMode)
                {
                    if (txtHuginStatus != null)
                        txtHuginStatus.Text = "TSM: accessToken alınıyor…";

                    // A non-empty string from the probe is an error message, and the test stops
                    // with it shown in both the status line and a dialog. A null or empty result
                    // means the address answered.
                    string probeErr = await HuginIntegrationHelper.ProbeDeviceReachableAsync(baseUrl, 2500);
                    if (!string.IsNullOrWhiteSpace(probeErr))
                    {
                        if (txtHuginStatus != null)
                            txtHuginStatus.Text = probeErr;
                        ThemedMessageBox.Show(this, "TSM Gateway’e ulaşılamadı.\n\n" + probeErr, "Hugin S1",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // A null status object counts as failure, and the helper's
                    // LastBasketPostError, or a default text, explains it.
                    JObject statusRoot = await HuginIntegrationHelper.QueryTsmDeviceStatusAsync();
                    if (statusRoot == null)
                    {
                        string tsmErr = HuginIntegrationHelper.LastBasketPostError ?? "Cihaz durumu alınamadı.";
                        if (txtHuginStatus != null)
                            txtHuginStatus.Text = tsmErr;
                        ThemedMessageBox.Show(this, "TSM bağlantı testi başarısız.\n\n" + tsmErr, "Hugin S1",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // Reads data.status as a string. A missing path yields "", which the status
                    // line shows as "yanıt OK".
                    string online = (string)statusRoot["data"]?["status"] ?? "";
                    if (txtHuginStatus != null)
                        txtHuginStatus.Text = "TSM cihaz: " + (string.IsNullOrEmpty(online) ? "yanıt OK" : online) + " — settings…";

                    // Settings are optional for TSM success. A null result only adds a warning to
                    // the message, and exceptions while applying departments are swallowed, so the
                    // connection still reports success.
                    JObject settingsRoot = await HuginIntegrationHelper.GetSettingsAsync(false);
                    if (settingsRoot != null)
                    {
                        try
                        {
                            HuginIntegrationHelper.ApplyDepartmentsFromSettings(settingsRoot);
                        }
                        catch
                        {
                        }
                    }

                    RefreshHuginDeptMapLabel();

                    string okMsg = "TSM Gateway bağlantısı başarılı.\nMali sicil: " + serialNo;
                    if (!string.IsNullOrWhiteSpace(online))
                        okMsg += "\nCihaz durumu: " + online;
                    // The warning is added only when settings failed and the helper recorded an
                    // error text.
                    if (settingsRoot == null && !string.IsNullOrWhiteSpace(HuginIntegrationHelper.LastBasketPostError))
                        okMsg += "\n\nUyarı (settings): " + HuginIntegrationHelper.LastBasketPostError;

                    if (txtHuginStatus != null)
                        txtHuginStatus.Text = "TSM OK — " + serialNo + (string.IsNullOrEmpty(online) ? "" : " (" + online + ")");

                    ThemedMessageBox.Show(this, okMsg, "Hugin S1", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Returning inside try still runs finally. The probe-and-pair steps below are
                    // reached only in the WIFI and WIRED modes.
                    return;
                }

                if (txtHuginStatus != null)
                    txtHuginStatus.Text = "Cihaz adresi yoklanıyor…";

                // Direct modes probe the device address first, and an unreachable device ends the
                // test before pairing.
                string reachableErr = await HuginIntegrationHelper.ProbeDeviceReachableAsync(baseUrl, 2500);
                if (!string.IsNullOrWhiteSpace(reachableErr))
                {
                    if (txtHuginStatus != null)
                        txtHuginStatus.Text = reachableErr;
                    ThemedMessageBox.Show(this, "Eşleşme başarısız.\n\n" + reachableErr, "Hugin S1",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (txtHuginStatus != null)
                    txtHuginStatus.Text = "GET /v1/settings gönderiliyor…";

                // A non-blank serial means success. It is copied into the serial field, and the
                // department label is refreshed.
                string pairedSerial = await HuginIntegrationHelper.PairAndSaveSerialAsync();
                if (!string.IsNullOrWhiteSpace(pairedSerial))
                {
                    if (txtHuginSerialNo != null)
                        txtHuginSerialNo.Text = pairedSerial;
                    RefreshHuginDeptMapLabel();
                    if (txtHuginStatus != null)
                        txtHuginStatus.Text = "Eşleşme başarılı. Mali sicil: " + pairedSerial;
                    var okMsg = "Eşleşme başarılı.\nMali sicil: " + pairedSerial;
                    ThemedMessageBox.Show(this, okMsg, "Hugin S1", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    // On an empty serial the helper's last error, or a default text, is shown in
                    // both the status line and the dialog.
                    string err = HuginIntegrationHelper.LastBasketPostError ?? "Yanıt alınamadı.";
                    if (txtHuginStatus != null)
                        txtHuginStatus.Text = err;
                    ThemedMessageBox.Show(this, "Eşleşme başarısız.\n\n" + err, "Hugin S1", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                ThemedMessageBox.Show(this, "Test hatası: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                if (btnHuginTestConnection != null)
                {
                    btnHuginTestConnection.IsEnabled = true;
                    btnHuginTestConnection.Content = string.IsNullOrEmpty(original) ? "Eşleş / Bağlantı Testi" : original;
                }
            }
        }

        /// <summary> Ingenico panel açıldığında NIC listesi boşsa yükle, boş IP alanlarını öneriyle doldur. </summary>
        private void EnsureIngenicoLanWizardLoaded()
        {
            // Any exception is swallowed, so a failure while opening the tab leaves the fields as
            // they were.
            try
            {
                if (cmbIngenicoNic == null)
                    return;
                // The adapter list is loaded only when the combo is empty. Reopening the tab keeps
                // the user's selection, and a new list needs the refresh button.
                if (cmbIngenicoNic.Items.Count == 0)
                    RefreshIngenicoNicList();
                // Suggestions apply only when the device IP is blank. The PC IP, mask and port are
                // then filled only where empty, while the device IP is always set from the
                // suggestion.
                if (txtIngenicoIp != null && string.IsNullOrWhiteSpace(txtIngenicoIp.Text))
                {
                    var sug = IngenicoIntegrationHelper.SuggestDirectCableIps();
                    if (txtIngenicoPcIp != null && string.IsNullOrWhiteSpace(txtIngenicoPcIp.Text))
                        txtIngenicoPcIp.Text = sug.PcIp;
                    if (txtIngenicoPcMask != null && string.IsNullOrWhiteSpace(txtIngenicoPcMask.Text))
                        txtIngenicoPcMask.Text = sug.Mask;
                    txtIngenicoIp.Text = sug.DeviceIp;
                    if (txtIngenicoPort != null && string.IsNullOrWhiteSpace(txtIngenicoPort.Text))
                        txtIngenicoPort.Text = sug.Port.ToString();
                }
                // Runs even when nothing was filled, so the guide matches the current fields.
                UpdateIngenicoDeviceGuide();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Replaces the combo items with the adapters returned by the helper and selects the first.
        /// </summary>
        private void RefreshIngenicoNicList()
        {
            if (cmbIngenicoNic == null)
                return;
            var list = IngenicoIntegrationHelper.ListEthernetAdapters();
            cmbIngenicoNic.Items.Clear();
            foreach (var a in list)
                cmbIngenicoNic.Items.Add(a);
            // With no adapters, the hint asks the user to plug in the cable and refresh. When
            // adapters are found, the hint text is left unchanged.
            if (cmbIngenicoNic.Items.Count > 0)
                cmbIngenicoNic.SelectedIndex = 0;
            else if (txtIngenicoLanHint != null)
                txtIngenicoLanHint.Text = "Ethernet adaptörü bulunamadı. Kabloyu takıp «Adaptörleri yenile» deyin.";
        }

        private void btnIngenicoRefreshNic_Click(object sender, RoutedEventArgs e)
        {
            RefreshIngenicoNicList();
        }

        /// <summary>
        /// No action on selection change: picking an adapter alters no other field.
        /// </summary>
        private void CmbIngenicoNic_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Unlike EnsureIngenicoLanWizardLoaded, this overwrites all four fields even when they
        /// hold values, then rebuilds the guide and writes a one-line summary to the hint.
        /// </summary>
        private void btnIngenicoSuggestLan_Click(object sender, RoutedEventArgs e)
        {
            var s = IngenicoIntegrationHelper.SuggestDirectCableIps();
            if (txtIngenicoPcIp != null) txtIngenicoPcIp.Text = s.PcIp;
            if (txtIngenicoPcMask != null) txtIngenicoPcMask.Text = s.Mask;
            if (txtIngenicoIp != null) txtIngenicoIp.Text = s.DeviceIp;
            if (txtIngenicoPort != null) txtIngenicoPort.Text = s.Port.ToString();
            UpdateIngenicoDeviceGuide();
            if (txtIngenicoLanHint != null)
                txtIngenicoLanHint.Text =
                    "Öneri: PC " + s.PcIp + " · ÖKC " + s.DeviceIp + " · Port " + s.Port + " · Gateway boş";
        }

        /// <summary>
        /// Builds the guide from the device IP and the PC mask field. The device is shown with the
        /// same mask as the PC, and a blank value falls back to a default.
        /// </summary>
        private void UpdateIngenicoDeviceGuide()
        {
            if (txtIngenicoDeviceGuide == null)
                return;
            string dev = (txtIngenicoIp?.Text ?? "").Trim();
            if (string.IsNullOrWhiteSpace(dev)) dev = "192.168.50.2";
            string mask = (txtIngenicoPcMask?.Text ?? "").Trim();
            if (string.IsNullOrWhiteSpace(mask)) mask = "255.255.255.0";
            txtIngenicoDeviceGuide.Text =
                "ÖKC: Ethernet IP = " + dev + " · Maske " + mask + " · Gateway boş";
        }
    }
}
