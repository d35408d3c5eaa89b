using Microsoft.Win32;
using System;
using MetroFramework;
using MetroFramework.Components;
using MetroFramework.Controls;
using MetroFramework.Drawing;
using MetroFramework.Forms;
using MetroFramework.Interfaces;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Windows.Media;
using MelsaFen.utils;
using MelsaFen.Business;
using System.Diagnostics;
using System.Data.OleDb;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfSettingsWindow : System.Windows.Window
    {
        #region Ingenico LAN Integration

        /// <summary>Combo'da anlık seçili Ethernet adaptörü adı.</summary>
        private string GetSelectedIngenicoNicName()
        {
            // The `as` cast gives null when the combo is missing, has nothing selected, or holds
            // an item of another type, and all three cases fall through to the same empty result.
            IngenicoIntegrationHelper.EthernetAdapterInfo nic = cmbIngenicoNic != null
                ? cmbIngenicoNic.SelectedItem as IngenicoIntegrationHelper.EthernetAdapterInfo
                : null;
            // Callers test for an empty string rather than null, so this returns "" and never
            // null.
            return nic == null ? "" : nic.Name;
        }

        /// <summary>PC statik IP uygula: önce netsh dene, hata varsa komutu panoya at.</summary>
        private void btnIngenicoApplyPcIp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string nic = GetSelectedIngenicoNicName();
            // The mask is not validated here and may reach ApplyStaticIp empty; only the adapter
            // and the PC IP are required.
            string pcIp = (txtIngenicoPcIp?.Text ?? "").Trim();
            string mask = (txtIngenicoPcMask?.Text ?? "").Trim();

            // The adapter check runs first, so with neither an adapter nor an IP filled in, the
            // user sees only the adapter warning.
            if (string.IsNullOrWhiteSpace(nic))
            {
                ThemedMessageBox.Show(this, "Önce Ethernet adaptörü seçin.", "Ingenico LAN",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }
            if (string.IsNullOrWhiteSpace(pcIp))
            {
                ThemedMessageBox.Show(this, "PC IP boş olamaz.", "Ingenico LAN",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            // The returned result carries Ok, Detail and Command, and the code below uses all
            // three: Detail is shown in both branches, and Command is shown and copied only on
            // failure.
            IngenicoIntegrationHelper.ApplyIpResult r = IngenicoIntegrationHelper.ApplyStaticIp(nic, pcIp, mask);

            // On failure the hint keeps the command text as well, so the user can still read it
            // after closing the dialog.
            if (txtIngenicoLanHint != null)
                txtIngenicoLanHint.Text = r.Ok
                    ? r.Detail
                    : "Uygulanamadı: " + r.Detail + "\nKomut: " + r.Command;

            if (r.Ok)
            {
                ThemedMessageBox.Show(this,
                    r.Detail + "\n\nŞimdi ÖKC’de Ethernet IP olarak cihaz IP’sini yazın.",
                    "Ingenico LAN", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            else
            {
                // A clipboard exception is ignored and the dialog below still shows the full
                // command, so the user can copy it by hand.
                try { System.Windows.Clipboard.SetText(r.Command ?? ""); } catch { }
                ThemedMessageBox.Show(this,
                    "PC IP uygulanamadı (yönetici gerekir).\n\n" + r.Detail +
                    "\n\nnetsh komutu panoya kopyalandı. Yükseltilmiş cmd’de çalıştırın veya Windows → Ağ ayarlarından statik IP verin.\n\n" + r.Command,
                    "Ingenico LAN", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Builds and copies the static-IP command without checking any input, so an empty adapter,
        /// IP or mask goes into BuildNetshStaticIpCommand as it stands.
        /// </summary>
        private void btnIngenicoCopyNetsh_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string nic = GetSelectedIngenicoNicName();
            string pcIp = (txtIngenicoPcIp?.Text ?? "").Trim();
            string mask = (txtIngenicoPcMask?.Text ?? "").Trim();
            string cmd = IngenicoIntegrationHelper.BuildNetshStaticIpCommand(nic, pcIp, mask);
            // A clipboard failure is swallowed, and the hint text below is set either way.
            try { System.Windows.Clipboard.SetText(cmd); } catch { }
            if (txtIngenicoLanHint != null)
                txtIngenicoLanHint.Text = "Panoya kopyalandı: " + cmd;
        }

        /// <summary>Cihaz IP’yi panoya kopyala (ÖKC Ethernet IP alanına yapıştır).</summary>
        private void btnIngenicoCopyDeviceIp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // UpdateIngenicoDeviceGuide is called before txtIngenicoIp is read, so the copied
            // value is whatever that text box holds after the guide update.
            UpdateIngenicoDeviceGuide();
            string ip = (txtIngenicoIp?.Text ?? "").Trim();
            try { System.Windows.Clipboard.SetText(ip); } catch { }
            if (txtIngenicoLanHint != null)
                txtIngenicoLanHint.Text = "Cihaz IP panoya kopyalandı: " + ip;
        }

        /// <summary>
        /// Rebuilds the department-map label from IngenicoIntegrationHelper.GetDeptMapSnapshot. It
        /// is called after every department fetch, and any exception only changes the label to an
        /// "unreadable" text.
        /// </summary>
        private void RefreshIngenicoDeptMapLabel()
        {
            try
            {
                if (txtIngenicoDeptMap == null)
                    return;
                IngenicoIntegrationHelper.DeptMapSnapshot snap = IngenicoIntegrationHelper.GetDeptMapSnapshot();
                // A snapshot whose Detail contains "henüz yok" (case-insensitive) counts as no
                // mapping, just like a null snapshot or a blank Detail. Source is added in
                // parentheses only when it is non-empty.
                if (snap != null && !string.IsNullOrWhiteSpace(snap.Detail)
                    && snap.Detail.IndexOf("henüz yok", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    txtIngenicoDeptMap.Text = "Kısım eşlemesi" +
                        (string.IsNullOrEmpty(snap.Source) ? "" : " (" + snap.Source + ")") + ": " + snap.Detail;
                }
                else
                {
                    // This fallback text names the fetch button, telling the user how to fill the
                    // map.
                    txtIngenicoDeptMap.Text =
                        "Kısım eşlemesi: henüz yok. Bağlantı sonrası «Kısımları çek».";
                }
            }
            catch
            {
                // The null check is repeated because the exception may have come from a point
                // before the first check ran.
                if (txtIngenicoDeptMap != null)
                    txtIngenicoDeptMap.Text = "Kısım eşlemesi: okunamadı.";
            }
        }

        /// <summary>Ağdaki Ingenico’dan kısımları oku ve DB’ye yaz.</summary>
        private async void btnIngenicoFetchDepts_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The current caption is saved before it is swapped for the busy text, so finally can
            // put it back. If it was empty or not a string, finally uses a fixed default caption
            // instead.
            string original = btnIngenicoFetchDepts == null ? "" : (btnIngenicoFetchDepts.Content as string ?? "");
            try
            {
                if (btnIngenicoFetchDepts != null)
                {
                    // The button is disabled before the IP is checked. The early return below
                    // still runs finally, so the button is re-enabled even when validation fails.
                    btnIngenicoFetchDepts.IsEnabled = false;
                    btnIngenicoFetchDepts.Content = "Çekiliyor…";
                }
                string ip = (txtIngenicoIp?.Text ?? "").Trim();
                int port;
                // An unparsable, zero or negative port falls back to 7500; for example "abc" and
                // "-1" both give 7500, while "7600" is kept.
                if (!int.TryParse((txtIngenicoPort?.Text ?? "").Trim(), out port) || port <= 0) { port = 7500; }
                if (string.IsNullOrWhiteSpace(ip))
                {
                    ThemedMessageBox.Show(this, "Önce cihaz IP’sini girin.", "Ingenico",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    return;
                }
                // The fetch runs on a thread-pool thread to keep the window responsive. The
                // continuation returns to the UI thread, which is why the controls below can be
                // updated directly.
                IngenicoIntegrationHelper.DeptMapSnapshot res = await System.Threading.Tasks.Task.Run(() =>
                {
                    return IngenicoIntegrationHelper.FetchAndSaveDepartments(ip, port);
                });
                // The label is rebuilt from the stored snapshot instead of from `res`, so it shows
                // what the helper now reports as saved.
                RefreshIngenicoDeptMapLabel();
                if (txtIngenicoStatus != null)
                    txtIngenicoStatus.Text = (res != null && !string.IsNullOrEmpty(res.Detail)) ? res.Detail : "Kısımlar güncellendi.";
                // The icon is Information only when VatToDeptIndex holds at least one entry. A
                // null result, a null index or an empty index all show a Warning, even when Detail
                // reads like success.
                ThemedMessageBox.Show(this, res != null ? (string.IsNullOrEmpty(res.Detail) ? "Tamam" : res.Detail) : "Yanıt yok",
                    "Ingenico kısımlar", System.Windows.MessageBoxButton.OK,
                    (res != null && res.VatToDeptIndex != null && res.VatToDeptIndex.Count > 0)
                        ? System.Windows.MessageBoxImage.Information
                        : System.Windows.MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                ThemedMessageBox.Show(this, ex.Message, "Ingenico kısımlar",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            finally
            {
                // Re-enabling happens here so that the validation return, a thrown exception and
                // normal completion all restore the button alike.
                if (btnIngenicoFetchDepts != null)
                {
                    btnIngenicoFetchDepts.IsEnabled = true;
                    btnIngenicoFetchDepts.Content = string.IsNullOrEmpty(original) ? "Kısımları çek" : original;
                }
            }
        }

        /// <summary>Echo → eşleşince ödeme cihazı seri no kaydı ve kısım okuma.</summary>
        private async void btnIngenicoTestConnection_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string ip = (txtIngenicoIp?.Text ?? "").Trim();
            int port;
            // This uses the same rule as the department fetch: a bad or non-positive port becomes
            // 7500.
            if (!int.TryParse((txtIngenicoPort?.Text ?? "").Trim(), out port) || port <= 0) { port = 7500; }

            if (string.IsNullOrWhiteSpace(ip))
            {
                ThemedMessageBox.Show(this,
                    "Test için cihaz IP adresi zorunludur.",
                    "Eksik bilgi",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            // The DLL check comes before anything is saved, so a missing DLL leaves the stored IP
            // and port unchanged.
            if (!IngenicoIntegrationHelper.IsDllPresent())
            {
                ThemedMessageBox.Show(this,
                    "GMPSmartDLL.dll bulunamadı.\n" +
                    "Klasör: " + IngenicoIntegrationHelper.GetGmp3Directory(),
                    "Ingenico GMP3",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }

            // IP and port are saved before the connection is tried, so they stay stored even when
            // the test fails. Writing the port back into the text box shows the user the 7500
            // fallback when it was applied.
            DBOperations dbo = new DBOperations();
            dbo.UpdateSetting("INGENICO_IP", ip);
            dbo.UpdateSetting("INGENICO_PORT", port.ToString());
            if (txtIngenicoPort != null) { txtIngenicoPort.Text = port.ToString(); }

            // The caption is saved only after validation, because both early returns above leave
            // the button untouched.
            string original = btnIngenicoTestConnection == null ? "" : (btnIngenicoTestConnection.Content as string ?? "");
            try
            {
                if (btnIngenicoTestConnection != null)
                {
                    btnIngenicoTestConnection.IsEnabled = false;
                    btnIngenicoTestConnection.Content = "Bağlanıyor…";
                }
                if (txtIngenicoStatus != null)
                    txtIngenicoStatus.Text = "Echo / eşleştirme deneniyor (" + ip + ":" + port + ")…";

                // The third argument is passed as true. On success the result also carries
                // EcrSerial, which is used below.
                IngenicoIntegrationHelper.ConnectResult res =
                    await IngenicoIntegrationHelper.TestConnectionAsync(ip, port, true);

                if (txtIngenicoStatus != null)
                    txtIngenicoStatus.Text = res.Ok ? "OK — " + res.Detail : "Hata — " + res.Detail;

                if (res.Ok)
                {
                    // The serial is stored only when it is non-blank, so a blank serial never
                    // overwrites a value already saved.
                    if (!string.IsNullOrWhiteSpace(res.EcrSerial))
                        dbo.UpdateSetting("INGENICO_SERIAL_NO", res.EcrSerial);
                    try
                    {
                        // The department fetch after a successful test is best effort: the empty
                        // catch below swallows any failure, and the success dialog still appears.
                        await System.Threading.Tasks.Task.Run(() =>
                        {
                            return IngenicoIntegrationHelper.FetchAndSaveDepartments(ip, port);
                        });
                        RefreshIngenicoDeptMapLabel();
                    }
                    catch { }
                    // The success dialog comes after the department fetch, so the map label has
                    // already been refreshed when the user sees it.
                    ThemedMessageBox.Show(this, res.Detail, "Ingenico Bağlantı Testi",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }
                else
                {
                    ThemedMessageBox.Show(this,
                        "Bağlantı başarısız.\n\n" + res.Detail +
                        "\n\nKontrol:\n  • Cihaz ve PC aynı LAN’da mı?\n  • Cihazda statik IP doğru mu?\n  • GMP3 bilgileri fişinde Ethernet görünüyor mu?\n  • Port 7500 açık mı?",
                        "Ingenico Bağlantı Testi",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                ThemedMessageBox.Show(this, "Test hatası: " + ex.Message, "Hata",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            finally
            {
                if (btnIngenicoTestConnection != null)
                {
                    btnIngenicoTestConnection.IsEnabled = true;
                    btnIngenicoTestConnection.Content = string.IsNullOrEmpty(original) ? "Bağlantıyı doğrula" : original;
                }
            }
        }

        #endregion

        #region Token Wired (USB SmartInetIntegrationHub) — Hub-only

        /// <summary>
        /// Fires for both checking and unchecking, and simply re-applies the mode layout.
        /// </summary>
        private void ChkTokenUseIntegrationHub_Changed(object sender, System.Windows.RoutedEventArgs e)
        {
            SyncTokenHubUiMode();
        }

        /// <summary>Kablolu modda bulut alanlarını gizle; Hub testi butonunu etkinleştir.</summary>
        private void SyncTokenHubUiMode()
        {
            // IsChecked is a nullable bool, so only an explicit true selects hub mode; unchecked
            // and indeterminate both give the cloud layout.
            bool hub = chkTokenUseIntegrationHub != null && chkTokenUseIntegrationHub.IsChecked == true;
            if (pnlTokenCloudOnly != null)
                pnlTokenCloudOnly.Visibility = hub ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            if (pnlTokenHubOnly != null)
                pnlTokenHubOnly.Visibility = hub ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            // This caption is rewritten on every call. The fetch handler relies on that to replace
            // its busy text in its finally block.
            if (btnTokenFetchFiscal != null)
                btnTokenFetchFiscal.Content = hub
                    ? "Mali kısımları çek (USB getFiscalInfo)"
                    : "Mali kısımları çek (Get Fiscal Parameters)";
            if (txtTokenFiscalHint != null)
                txtTokenFiscalHint.Text = hub
                    ? "Kablolu: ÖKC’ye USB bağlıyken getFiscalInfo() ile kısımlar + fiş limiti + kısım limiti (sections[].limit) çekilir. Sonuç bu PC’ye kaydedilir."
                    : "Get Fiscal Parameters (Token §3): KDV → kısım eşlemesi + mümkünse fiş/kısım limiti. Market sepetinde sectionNo bu listeden gelir. Sonuç bu PC’ye kaydedilir (pos-payment.json).";
        }

        /// <summary>
        /// Runs synchronously on the UI thread, so the window is blocked for the whole hub start-up
        /// and device wait.
        /// </summary>
        private void btnTokenTestHub_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (!TokenWiredHubHelper.IsDllPresent())
                {
                    string msg = "TokenHub\\IntegrationHub.dll bulunamadı.\nKlasör: " + TokenWiredHubHelper.GetTokenHubDirectory();
                    if (txtTokenHubStatus != null) txtTokenHubStatus.Text = "Hub durumu: DLL yok";
                    ThemedMessageBox.Show(this, msg, "USB Hub Testi", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return;
                }

                string company = (txtTokenHubCompanyName?.Text ?? "").Trim();
                // A blank company name is replaced by a fixed default before TryEnsureHubReady is
                // called.
                if (string.IsNullOrEmpty(company)) { company = "WelsaVia"; }

                if (btnTokenTestHub != null) { btnTokenTestHub.IsEnabled = false; }
                if (txtTokenHubStatus != null) { txtTokenHubStatus.Text = "Hub durumu: bağlanıyor…"; }

                // TryEnsureHubReady reports only success or failure. The reason is read afterwards
                // from LastError, and the terminal id from LastConnectedTerminalId.
                bool connected = TokenWiredHubHelper.TryEnsureHubReady(company);
                string ver = TokenWiredHubHelper.GetIntegrationHubFileVersion();
                string tid = TokenWiredHubHelper.LastConnectedTerminalId ?? "";
                string err = TokenWiredHubHelper.LastError ?? "";

                if (connected)
                {
                    // The synchronization context is captured while this code runs on the UI
                    // thread, before the callbacks are registered.
                    TokenWiredHubHelper.CaptureUiSynchronizationContext();
                    TokenWiredHubHelper.EnsureCallbacks();
                    // The receipt-limit read below is attempted only once the device reports a
                    // link. Any exception from it is ignored, and the cached limit is read
                    // afterwards either way.
                    bool devLinked = TokenWiredHubHelper.WaitUntilDeviceConnected(10000);
                    if (devLinked)
                    {
                        try { TokenWiredHubHelper.TryEnsureReceiptLimitFromDevice(3, 700); } catch { }
                    }
                    RefreshTokenFiscalMapLabel();
                    double? limCached = TokenIntegrationHelper.GetCachedReceiptLimitTl();
                    // The terminal id is read again after the wait, because the device may have
                    // connected while it ran. The earlier value is kept if the new one is null.
                    tid = TokenWiredHubHelper.LastConnectedTerminalId ?? tid;
                    string limLine = limCached.HasValue
                        ? "\nFiş limiti (cihaz): " + limCached.Value.ToString("N2") + " TL"
                        : (devLinked ? "\nFiş limiti: cihazdan alınamadı — «Mali kısımları çek» deneyin" : "\nFiş limiti: cihaz bağlı değil — canlı çekilmedi");
                    // The terminal line shows a placeholder when the device did not link or no
                    // terminal id is known, even if an older id was read.
                    string ok = "USB Integration Hub hazır.\n\nDLL sürüm: " + ver + "\nFirma: " + company
                                + (!devLinked || string.IsNullOrEmpty(tid) ? "\nTerminal: (henüz bağlı değil — cihazı USB ile bağlayın, «YAZARKASA BAĞLI» bekleyin)" : "\nTerminal: " + tid)
                                + limLine
                                + "\n\nClient Id / Auth gerekmez; sepet doğrudan DLL ile gider.";
                    // The status line rounds the limit to whole units (N0), while the dialog shows
                    // two decimals (N2).
                    if (txtTokenHubStatus != null)
                        txtTokenHubStatus.Text = "Hub durumu: OK · " + (string.IsNullOrEmpty(tid) ? "DLL yüklü" : tid)
                            + (limCached.HasValue ? " · limit " + limCached.Value.ToString("N0") + " TL" : "");
                    ThemedMessageBox.Show(this, ok, "USB Hub Testi", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }
                else
                {
                    string detail = string.IsNullOrEmpty(err) ? "Bilinmeyen hata" : err;
                    string msg = "Hub başlatılamadı.\n\n" + detail
                                 + "\n\nKontrol: USB kablo, TokenHub klasörü, cihaz açık mı?";
                    // The status line cuts the error to 80 characters to keep the label short,
                    // while the dialog shows the full text.
                    if (txtTokenHubStatus != null)
                        txtTokenHubStatus.Text = "Hub durumu: hata — " + TruncateUi(err, 80);
                    ThemedMessageBox.Show(this, msg, "USB Hub Testi", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                if (txtTokenHubStatus != null) txtTokenHubStatus.Text = "Hub durumu: " + ex.Message;
                ThemedMessageBox.Show(this, "Beklenmedik hata: " + ex.Message, "USB Hub Testi",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            finally
            {
                // The button is always re-enabled, and the version labels are refreshed even after
                // a failure or an exception.
                if (btnTokenTestHub != null) { btnTokenTestHub.IsEnabled = true; }
                RefreshTokenComponentVersionLabels();
            }
        }

        /// <summary>
        /// Cuts a string for display. Null gives "", text no longer than max is returned unchanged,
        /// and anything longer is cut to max characters plus an ellipsis; for example "abcdef" with
        /// max 3 gives "abc…".
        /// </summary>
        private static string TruncateUi(string s, int max)
        {
            if (string.IsNullOrEmpty(s) || s.Length <= max) { return s ?? ""; }
            return s.Substring(0, max) + "…";
        }

        /// <summary>
        /// Opens the link's absolute URI through the shell. A launch failure is swallowed.
        /// </summary>
        private void HyperlinkTokenDoc_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch { }
            // Handled is set whether or not the launch worked, so the hosting element never tries
            // to navigate to the link itself.
            e.Handled = true;
        }

        /// <summary>
        /// Rebuilds the fiscal-map label. It is called after the hub test and after every fiscal
        /// fetch, and any exception only changes the label to an "unreadable" text.
        /// </summary>
        private void RefreshTokenFiscalMapLabel()
        {
            try
            {
                if (txtTokenFiscalMap == null)
                    return;
                TokenIntegrationHelper.TokenFiscalFetchResult snap = TokenIntegrationHelper.GetFiscalMapSnapshot();
                // A full summary needs a non-null snapshot with Ok set and a non-empty MapSummary.
                // Anything else falls back to the cached receipt limit alone.
                if (snap != null && snap.Ok && !string.IsNullOrEmpty(snap.MapSummary))
                {
                    string limLine = snap.ReceiptLimitTl.HasValue
                        ? "\nFiş limiti: " + snap.ReceiptLimitTl.Value.ToString("N2") + " TL"
                        : "\nFiş limiti: (cihazdan alınamadı / null)";
                    // A blank section summary is shown as "0 = limitsiz", meaning a zero or
                    // missing section limit is read as no limit.
                    string secLine = !string.IsNullOrWhiteSpace(snap.SectionLimitsSummary)
                        ? "\nKısım limitleri:\n" + snap.SectionLimitsSummary
                        : "\nKısım limitleri: (cihazdan gelmedi / 0 = limitsiz)";
                    txtTokenFiscalMap.Text =
                        "Kısım eşlemesi (" + (snap.Source ?? "?") + ")" +
                        (string.IsNullOrEmpty(snap.TerminalId) ? "" : " · " + snap.TerminalId) +
                        ":\n" + snap.MapSummary + limLine + secLine;
                }
                else
                {
                    // Even with no mapping, a cached receipt limit is still shown, so a limit read
                    // by the hub test stays visible.
                    double? lim = TokenIntegrationHelper.GetCachedReceiptLimitTl();
                    if (lim.HasValue)
                        txtTokenFiscalMap.Text = "Kısım eşlemesi henüz yok.\nFiş limiti: " + lim.Value.ToString("N2") + " TL";
                    else
                        txtTokenFiscalMap.Text = "Kısım eşlemesi: henüz çekilmedi. Satıştan önce «Mali kısımları çek» çalıştırın.";
                }
            }
            catch
            {
                if (txtTokenFiscalMap != null) txtTokenFiscalMap.Text = "Kısım eşlemesi: okunamadı.";
            }
        }

        /// <summary>
        /// Fetches the fiscal department map, either through the USB hub or through the cloud API,
        /// depending on the checkbox state at the moment of the click.
        /// </summary>
        private async void btnTokenFetchFiscal_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The mode is read once here. The dialog titles and the hint texts use this value even
            // if the checkbox changes during the await.
            bool hubMode = chkTokenUseIntegrationHub != null && chkTokenUseIntegrationHub.IsChecked == true;

            // The caption is saved before the busy text is set, so finally can still restore it
            // when it ends up empty.
            string originalContent = btnTokenFetchFiscal == null ? "" : (btnTokenFetchFiscal.Content as string ?? "");
            try
            {
                if (btnTokenFetchFiscal != null)
                {
                    btnTokenFetchFiscal.IsEnabled = false;
                    btnTokenFetchFiscal.Content = "Çekiliyor…";
                }

                TokenIntegrationHelper.TokenFiscalFetchResult res;
                if (hubMode)
                {
                    string hubCompany = (txtTokenHubCompanyName?.Text ?? "").Trim();
                    // The hub fetch is a synchronous call that runs on the UI thread. The yield
                    // comes only after it has returned.
                    res = TokenIntegrationHelper.FetchFiscalFromWireHubInteractive(hubCompany);
                    await Task.Yield();
                }
                else
                {
                    string authUrl = (txtTokenAuthUrl?.Text ?? "").Trim();
                    string clientId = (txtTokenClientId?.Text ?? "").Trim();
                    string clientSecret = (txtTokenClientSecret?.Text ?? "").Trim();
                    string apiBase = (txtTokenApiBaseUrl?.Text ?? "").Trim();
                    string terminal = (txtTokenTerminalId?.Text ?? "").Trim();

                    // Cloud-mode validation checks the auth fields first, then the terminal id,
                    // then the API base URL, and stops at the first gap. The return still runs
                    // finally, which re-enables the button.
                    if (string.IsNullOrEmpty(authUrl) || string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(clientSecret))
                    {
                        ThemedMessageBox.Show(this, "Auth URL, Client Id ve Client Secret doldurulmalıdır.",
                            "Eksik bilgi", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        return;
                    }
                    if (string.IsNullOrEmpty(terminal))
                    {
                        ThemedMessageBox.Show(this, "Get Fiscal Parameters için Terminal Id (AV… / AT…) zorunludur.",
                            "Eksik bilgi", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        return;
                    }
                    if (string.IsNullOrEmpty(apiBase))
                    {
                        ThemedMessageBox.Show(this, "API Base URL doldurulmalıdır.", "Eksik bilgi",
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        return;
                    }

                    res = await TokenIntegrationHelper.FetchFiscalParametersInteractiveAsync(
                        authUrl, clientId, clientSecret, apiBase, terminal);
                }

                // The label is refreshed before `res` is checked, so it reflects the helper's
                // stored snapshot even when the fetch failed.
                RefreshTokenFiscalMapLabel();
                if (res != null && res.Ok)
                {
                    string limExtra = "";
                    // The receipt-limit line has three cases: the limit is shown when present; in
                    // hub mode a missing limit adds DescribeReceiptLimitInLastFiscalJson's
                    // description of the last fiscal JSON; in cloud mode a fixed note is shown.
                    if (res.ReceiptLimitTl.HasValue)
                        limExtra = "\nFiş limiti (cihaz receiptLimit): " + res.ReceiptLimitTl.Value.ToString("N2") + " TL";
                    else if (hubMode)
                        limExtra = "\nFiş limiti: ÖKC getFiscalInfo → receiptLimit = null.\n"
                                   + TokenWiredHubHelper.DescribeReceiptLimitInLastFiscalJson()
                                   + "\n\nLimit yalnızca cihazdan gelir. X30TR’de 12000 görünüp API null ise Token ekibine bildirin (hangi ayar receiptLimit’i doldurur, birim TL mi kuruş mu).";
                    else
                        limExtra = "\nFiş limiti: bulut Get Fiscal Parameters yanıtında genelde yoktur; kablolu getFiscalInfo kök alanıdır.";

                    string secLimSuffix = "";
                    // An exception while building the section-limit summary leaves the suffix
                    // empty and does not stop the success dialog.
                    try
                    {
                        string secLim = TokenIntegrationHelper.GetSectionLimitsSummary();
                        if (!string.IsNullOrWhiteSpace(secLim))
                            secLimSuffix = "\n\nKısım limitleri:\n" + secLim;
                        else
                            secLimSuffix = "\n\nKısım limitleri: cihaz 0 veya boş gönderdi (limitsiz).";
                    }
                    catch { }

                    ThemedMessageBox.Show(this,
                        "Mali kısımlar alındı.\n\nTerminal: " + (res.TerminalId ?? "?") + limExtra + secLimSuffix + "\nKaynak: " + (res.Source ?? "?")
                        + "\n\n" + res.MapSummary
                        + "\n\nBu eşleme market sepetindeki sectionNo için kullanılır. Ayarları kaydetmeyi unutmayın.",
                        hubMode ? "getFiscalInfo (USB)" : "Get Fiscal Parameters", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }
                else
                {
                    // A null result is reported as an unknown error, and a null Detail as empty
                    // text.
                    string detail = res == null ? "Bilinmeyen hata" : (res.Detail ?? "");
                    ThemedMessageBox.Show(this,
                        "Mali kısımlar alınamadı.\n\n" + detail
                        + (hubMode
                            ? "\n\nKontrol: USB kablo, cihaz açık, USB Hub Testi OK mu? token_api_debug.log [getFiscalInfo]"
                            : "\n\nKontrol: TokenX Connect açık mı? Terminal Id doğru mu? token_api_debug.log [fiscal_get]"),
                        hubMode ? "getFiscalInfo (USB)" : "Get Fiscal Parameters",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                ThemedMessageBox.Show(this, "Beklenmedik hata: " + ex.Message, "Hata",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            finally
            {
                if (btnTokenFetchFiscal != null)
                {
                    btnTokenFetchFiscal.IsEnabled = true;
                    // SyncTokenHubUiMode sets the caption back to the text for the current mode,
                    // replacing the busy text.
                    SyncTokenHubUiMode();
                    if (string.IsNullOrEmpty(btnTokenFetchFiscal.Content as string))
                        btnTokenFetchFiscal.Content = string.IsNullOrEmpty(originalContent) ? "Mali kısımları çek" : originalContent;
                }
            }
        }

        #endregion

        #region Odeal Integration

        /// <summary>
        /// Pushes the merchant webhook configuration. It stops with a warning, before touching any
        /// setting or the button, when the UI credentials fail TryPersistOdealUiCredentials.
        /// </summary>
        private async void btnOdealSyncConfiguration_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string odealValidationError;
            // The out parameter holds the message shown to the user when validation fails.
            if (!TryPersistOdealUiCredentials(out odealValidationError))
            {
                ThemedMessageBox.Show(this, odealValidationError, "Uyarı", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            // The button is disabled only after validation passes, and finally re-enables it once
            // the update has finished or thrown.
            btnOdealSyncConfiguration.IsEnabled = false;
            try
            {
                // Birleşik TAM CALLBACK: her zaman paymentSucceeded/Cancelled/Failed webhook'larını yaz
                DBOperations dbo2 = new DBOperations();
                // Both flags are written before the state reset and the update call: callbacks on,
                // cancel-hooks-only off.
                dbo2.UpdateSetting("ODEAL_CALLBACK_ENABLED", "1");
                dbo2.UpdateSetting("ODEAL_CANCEL_HOOKS_ONLY", "0");
                OdealIntegrationHelper.ResetConfigurationSyncState();
                // UpdateMerchantConfigurationAsync reports only success or failure. The reason for
                // a failure is read from LastConfigurationError afterwards.
                bool success = await OdealIntegrationHelper.UpdateMerchantConfigurationAsync(true);
                string cfgLogPath = OdealIntegrationHelper.GetLogFilePath("odeal_config.log");
                string cfgErr = OdealIntegrationHelper.LastConfigurationError;
                // A blank error is replaced with a pointer to the log, and the log path is shown
                // in both outcomes.
                if (string.IsNullOrWhiteSpace(cfgErr)) cfgErr = "Detay için log dosyasına bakın.";
                ThemedMessageBox.Show(this,
                    success
                        ? "Ödeal TAM CALLBACK konfigürasyonu yazıldı (onay + iptal webhook'ları).\n" +
                          "Mevcut merchant ayarları korunarak paymentSucceeded/Cancelled/Failed URL'leri kaydedildi.\n\nDetay: " + cfgLogPath
                        : "Konfigürasyon güncellenemedi.\n\n" + cfgErr + "\n\nLog: " + cfgLogPath,
                    success ? "Tamam" : "Hata", System.Windows.MessageBoxButton.OK,
                    success ? System.Windows.MessageBoxImage.Information : System.Windows.MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                ThemedMessageBox.Show(this, "Hata: " + ex.Message, "Hata", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            finally
            {
                btnOdealSyncConfiguration.IsEnabled = true;
            }
        }

        /// <summary>
        /// Destek ekibi (Odeal) için curl komutunu panoya kopyalar.
        /// </summary>
        private void btnOdealCopySupportCurl_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Building the curl text and writing it to the clipboard share one try, so a failure
            // in either step is logged and shown in the status label.
            try
            {
                string curl = OdealIntegrationHelper.BuildSupportCurlCommand();
                System.Windows.Clipboard.SetText(curl);
                lblOdealClearStatus.Text = "✓ curl komutu panoya kopyalandı. WhatsApp/email ile destek ekibine yapıştırabilirsiniz.";
                // The green brush is looked up from the window's resources, with LimeGreen used
                // when the lookup returns null.
                lblOdealClearStatus.Foreground = (System.Windows.Media.Brush)(TryFindResource("AccentGreenBrush") ?? System.Windows.Media.Brushes.LimeGreen);
            }
            catch (Exception ex)
            {
                // A failure is logged under this handler's name, and the label turns OrangeRed
                // with the exception message.
                Logger.Error("btnOdealCopySupportCurl_Click", ex.Message);
                lblOdealClearStatus.Text = "Panoya kopyalanamadı: " + ex.Message;
                lblOdealClearStatus.Foreground = System.Windows.Media.Brushes.OrangeRed;
            }
        }

        #endregion
    }
}
