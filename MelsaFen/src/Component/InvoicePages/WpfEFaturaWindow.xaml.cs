/*
 * Backs a window that lists e-invoice documents from a chosen POS provider over a date range and
 * direction, and edits the separate e-Belge API login. The constructor fills the combos and
 * settings tab, seeds blank e-Belge settings, and loads the list once the window is shown.
 * ReloadDocsAsync checks the date range, calls EInvoiceDocumentsService.LoadAsync and refills the
 * grid's collection in place. The two provider combos mirror each other. A double-click may enrich
 * the row from a single-transaction lookup before the receipt window opens. The _busy flag keeps
 * search, F5 and the initial load from overlapping.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using MelsaFen.Business;
using MelsaFen.Component.GeneralPages;
using MelsaFen.utils;
using MelsaFen.utils.EInvoice;
using Application = System.Windows.Application;
using Forms = System.Windows.Forms;
using MessageBox = MelsaFen.utils.ThemedMessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;

namespace MelsaFen.Component.InvoicePages
{
    /// <summary>
    /// POS e-Fatura listesi (Ödeal / Token / Hugin). POS anahtarları ve sanal e-Belge API ayrıdır.
    /// </summary>
    public partial class WpfEFaturaWindow : Window, IComponentConnector
    {
        /// <summary>
        /// Bound once as the grid's ItemsSource in the constructor, so reloads clear and refill
        /// this same instance rather than replacing it.
        /// </summary>
        private readonly ObservableCollection<EInvoiceDocumentRow> _rows = new ObservableCollection<EInvoiceDocumentRow>();
        /// <summary>
        /// Set only while ReloadDocsAsync runs. All callers are on the UI thread, so a plain bool
        /// is enough to drop a second request made while one is still awaiting.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// Holds the password last read from or written to settings; LoadEBelgeFields and the save
        /// handler keep it in step with the password box.
        /// </summary>
        private string _loadedEBelgePassword;

        public WpfEFaturaWindow()
        {
            InitializeComponent();
            // Without this interop call, a WPF window opened from a WinForms host gets no keyboard
            // input.
            WpfToolWindowTheme.Prepare(this, true);
            ElementHost.EnableModelessKeyboardInterop(this);

            DgDocs.ItemsSource = _rows;
            DpBegin.SelectedDate = DateTime.Today.AddDays(-30);
            DpEnd.SelectedDate = DateTime.Today;
            FillProviderCombos();
            FillDirectionCombo();
            ShowTab(true);
            RefreshSettingsPanel();
            // Seeding runs before LoadEBelgeFields, so the e-Belge text boxes show the stored
            // values even on first use. RefreshSettingsPanel just above loads them too, but before
            // seeding.
            EnsureDefaultEBelgeCredsIfEmpty();
            LoadEBelgeFields();

            // An async lambda on an event is fire-and-forget, so anything thrown after the await
            // would go unobserved; the catch logs it instead.
            Loaded += async (_, __) =>
            {
                try
                {
                    await ReloadDocsAsync();
                }
                catch (Exception ex)
                {
                    Logger.Error("WpfEFatura.Loaded", ex.Message);
                }
            };
        }

        /// <summary>
        /// Makes sure a WPF Application exists before building the window, since the host may be
        /// WinForms. It centres on the owner when one is given, otherwise on the screen, and blocks
        /// until the window closes.
        /// </summary>
        public static void ShowDialogFromOwner(Window owner)
        {
            Program.EnsureWpfApplicationForHybridHost();
            var w = new WpfEFaturaWindow();
            if (owner != null)
            {
                w.Owner = owner;
                w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            w.ShowDialog();
        }

        private void FillProviderCombos()
        {
            // Each item carries its PosProviderKind in Tag; SelectedProvider reads it back from
            // there, so display text can change freely.
            void add(ComboBox cmb, string text, PosProviderKind kind)
            {
                cmb.Items.Add(new ComboBoxItem { Content = text, Tag = kind });
            }

            CmbProvider.Items.Clear();
            CmbSettingsProvider.Items.Clear();
            add(CmbProvider, "Ödeal", PosProviderKind.Odeal);
            add(CmbProvider, "Token / Beko", PosProviderKind.Token);
            add(CmbProvider, "Hugin S1", PosProviderKind.Hugin);
            add(CmbSettingsProvider, "Ödeal", PosProviderKind.Odeal);
            add(CmbSettingsProvider, "Token / Beko", PosProviderKind.Token);
            add(CmbSettingsProvider, "Hugin S1", PosProviderKind.Hugin);

            PosProviderKind primary = PosIntegrationConfig.GetPrimary();
            // Maps the configured primary provider to the fixed item order added above. Token
            // gives 1, Hugin gives 2, anything else gives 0. Both combos start on the same index,
            // which the mirroring handlers rely on.
            int idx = primary == PosProviderKind.Token ? 1 : primary == PosProviderKind.Hugin ? 2 : 0;
            CmbProvider.SelectedIndex = idx;
            CmbSettingsProvider.SelectedIndex = idx;
        }

        private void FillDirectionCombo()
        {
            CmbDirection.Items.Clear();
            CmbDirection.Items.Add(new ComboBoxItem { Content = "Giden + Gelen", Tag = EBelgeDirection.Both });
            CmbDirection.Items.Add(new ComboBoxItem { Content = "Giden", Tag = EBelgeDirection.Outgoing });
            CmbDirection.Items.Add(new ComboBoxItem { Content = "Gelen", Tag = EBelgeDirection.Incoming });
            // Index 1 makes outgoing documents the default filter, not both directions.
            CmbDirection.SelectedIndex = 1;
        }

        private PosProviderKind SelectedProvider(ComboBox cmb)
        {
            // Falls back to the first provider when nothing is selected or the Tag is not a
            // PosProviderKind.
            return (cmb.SelectedItem as ComboBoxItem)?.Tag is PosProviderKind p
                ? p
                : PosProviderKind.Odeal;
        }

        private EBelgeDirection SelectedDirection()
        {
            // The null-conditional on CmbDirection lets this run even if the combo is not
            // connected yet; the fallback is Outgoing, matching the default selection.
            return (CmbDirection?.SelectedItem as ComboBoxItem)?.Tag is EBelgeDirection d
                ? d
                : EBelgeDirection.Outgoing;
        }

        private void ShowTab(bool docs)
        {
            PanelDocs.Visibility = docs ? Visibility.Visible : Visibility.Collapsed;
            PanelSettings.Visibility = docs ? Visibility.Collapsed : Visibility.Visible;
            // The inactive tab button is dimmed to 0.55 opacity to mark the active tab, since both
            // panels share the space.
            BtnTabDocs.Opacity = docs ? 1.0 : 0.55;
            BtnTabSettings.Opacity = docs ? 0.55 : 1.0;
            // Switching to settings re-reads stored values, so changes made elsewhere (for example
            // in the POS settings dialog) show up.
            if (!docs)
                RefreshSettingsPanel();
        }

        private void BtnTabDocs_Click(object sender, RoutedEventArgs e)
        {
            ShowTab(true);
        }

        private void BtnTabSettings_Click(object sender, RoutedEventArgs e)
        {
            ShowTab(false);
        }

        private void CmbProvider_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the settings combo on the same provider as the search combo. The null check
            // covers the other combo not being assigned yet while XAML is still connecting. The
            // index comparison stops the two handlers from bouncing: once the indices match, the
            // other side's handler changes nothing.
            if (CmbSettingsProvider != null && CmbProvider.SelectedIndex >= 0 &&
                CmbSettingsProvider.SelectedIndex != CmbProvider.SelectedIndex)
            {
                CmbSettingsProvider.SelectedIndex = CmbProvider.SelectedIndex;
            }
        }

        private void CmbSettingsProvider_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CmbProvider != null && CmbSettingsProvider.SelectedIndex >= 0 &&
                CmbProvider.SelectedIndex != CmbSettingsProvider.SelectedIndex)
            {
                CmbProvider.SelectedIndex = CmbSettingsProvider.SelectedIndex;
            }
            // Unlike the search combo, a change here re-describes the provider status and
            // credentials for the newly chosen provider.
            RefreshSettingsPanel();
        }

        /// <summary>e-Belge bilgileri how POS anahtarları girilmiş olsa bile atanmamışsa varsayılanı kaydet (POS anahtarlarına dokunulmaz).</summary>
        private static void EnsureDefaultEBelgeCredsIfEmpty()
        {
            try
            {
                // Only blank values are filled, so anything the user saved earlier is never
                // overwritten. Each key is checked on its own.
                if (string.IsNullOrWhiteSpace(PosPaymentSettings.Get("ODEAL_EBELGE_USER")))
                    PosPaymentSettings.Set("ODEAL_EBELGE_USER", "<EBELGE_API_USER>");
                if (string.IsNullOrWhiteSpace(PosPaymentSettings.Get("ODEAL_EBELGE_PASSWORD")))
                    PosPaymentSettings.Set("ODEAL_EBELGE_PASSWORD", "<EBELGE_API_PASSWORD>");
                if (string.IsNullOrWhiteSpace(PosPaymentSettings.Get("ODEAL_EBELGE_BASEURL")))
                    PosPaymentSettings.Set("ODEAL_EBELGE_BASEURL", "https://fatura-stg.odeal.com");
            }
            catch (Exception ex)
            {
                // The nested try keeps a failing logger from escaping the constructor.
                try { Logger.Error("WpfEFatura.SeedEBelge", ex.Message); } catch { }
            }
        }

        private void LoadEBelgeFields()
        {
            // Returns quietly if the named controls are not connected yet, since this is reached
            // from RefreshSettingsPanel and the constructor.
            if (TxtEBelgeBaseUrl == null) return;
            TxtEBelgeBaseUrl.Text = PosPaymentSettings.Get("ODEAL_EBELGE_BASEURL") ?? "https://fatura-stg.odeal.com";
            TxtEBelgeUser.Text = PosPaymentSettings.Get("ODEAL_EBELGE_USER") ?? "";
            _loadedEBelgePassword = PosPaymentSettings.Get("ODEAL_EBELGE_PASSWORD") ?? "";
            TxtEBelgePassword.Password = _loadedEBelgePassword;
        }

        /// <summary>
        /// Shows the readiness text for the provider in the settings combo, falling back to the
        /// search combo, reloads the e-Belge fields, and prints masked POS credentials. Each
        /// credential block has its own try, so a failed read on one still leaves the other shown.
        /// </summary>
        private void RefreshSettingsPanel()
        {
            if (TxtProviderStatus == null) return;
            PosProviderKind kind = SelectedProvider(CmbSettingsProvider ?? CmbProvider);
            TxtProviderStatus.Text = EInvoiceDocumentsService.DescribeProviderReady(kind);
            LoadEBelgeFields();

            try
            {
                string mk = Mask(PosPaymentSettings.Get("ODEAL_MERCHANTKEY"));
                string sk = Mask(PosPaymentSettings.Get("ODEAL_SECRETKEY"));
                string dk = Mask(PosPaymentSettings.Get("ODEAL_DEVICEKEY"));
                // The base URL uses the stored setting, then the helper's active URL, then an
                // empty string.
                string url = PosPaymentSettings.Get("ODEAL_BASEURL") ?? OdealIntegrationHelper.ActiveBaseUrl ?? "";
                TxtOdealCreds.Text =
                    "MerchantKey: " + mk + "\n" +
                    "SecretKey:   " + sk + "\n" +
                    "DeviceKey:   " + dk + "\n" +
                    "BaseUrl:     " + url;
            }
            catch (Exception ex)
            {
                TxtOdealCreds.Text = "Okunamadı: " + ex.Message;
            }

            try
            {
                string cid = Mask(PosPaymentSettings.Get("TOKEN_CLIENT_ID"));
                string sec = Mask(PosPaymentSettings.Get("TOKEN_CLIENT_SECRET"));
                // Merchant, branch and terminal IDs are shown in full; only the client ID and
                // secret go through Mask.
                string mid = PosPaymentSettings.Get("TOKEN_MERCHANT_ID") ?? "";
                string bid = PosPaymentSettings.Get("TOKEN_BRANCH_ID") ?? "";
                string tid = PosPaymentSettings.Get("TOKEN_TERMINAL_ID") ?? "";
                TxtTokenCreds.Text =
                    "ClientId:    " + cid + "\n" +
                    "ClientSecret:" + sec + "\n" +
                    "MerchantId:  " + mid + "\n" +
                    "BranchId:    " + bid + "\n" +
                    "TerminalId:  " + tid;
            }
            catch (Exception ex)
            {
                TxtTokenCreds.Text = "Okunamadı: " + ex.Message;
            }
        }

        /// <summary>
        /// Blank gives "(boş)". A trimmed value of six characters or fewer becomes six asterisks.
        /// Longer values keep their first four and last two characters: "abcdefgh" becomes
        /// "abcd…gh".
        /// </summary>
        private static string Mask(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return "(boş)";
            value = value.Trim();
            if (value.Length <= 6) return "******";
            return value.Substring(0, 4) + "…" + value.Substring(value.Length - 2);
        }

        private void BtnSaveEBelge_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Trims spaces and any trailing slashes; an empty result falls back to the default
                // base URL below, so only user and password are required.
                string url = (TxtEBelgeBaseUrl?.Text ?? "").Trim().TrimEnd('/');
                string user = (TxtEBelgeUser?.Text ?? "").Trim();
                string pass = TxtEBelgePassword?.Password ?? "";
                if (string.IsNullOrEmpty(url))
                    url = "https://fatura-stg.odeal.com";
                if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pass))
                {
                    MessageBox.Show(this, "API kullanıcı adı ve şifre zorunlu.", "E-Belge", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                PosPaymentSettings.Set("ODEAL_EBELGE_BASEURL", url);
                PosPaymentSettings.Set("ODEAL_EBELGE_USER", user);
                PosPaymentSettings.Set("ODEAL_EBELGE_PASSWORD", pass);
                _loadedEBelgePassword = pass;
                // Re-reads everything from settings, so the fields reflect exactly what was
                // stored.
                RefreshSettingsPanel();
                MessageBox.Show(this, "e-Belge portal bilgileri kaydedildi.", "E-Belge", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void BtnTestEBelge_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs the save handler first, so the login test follows the values just typed in;
                // the save handler shows its own message boxes.
                BtnSaveEBelge_Click(sender, e);
                string jwt = await OdealEBelgeApiClient.LoginAsync(null, null, null);
                string hostQ = OdealEBelgeApiClient.ActiveBaseUrl;
                // Only the first 24 characters of the token are shown, plus an ellipsis; shorter
                // tokens are shown whole.
                MessageBox.Show(this,
                    "Giriş başarılı.\n\nBase: " + hostQ + "\nJWT: " + (jwt.Length > 24 ? jwt.Substring(0, 24) + "…" : jwt),
                    "Bağlantı test", MessageBoxButton.OK, MessageBoxImage.Information);
                RefreshSettingsPanel();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this,
                    "Giriş başarısız.\n\n" + ex.Message,
                    "Bağlantı test", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private async void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            await ReloadDocsAsync();
        }

        private async Task ReloadDocsAsync()
        {
            // A call made while a load is in progress returns at once, without queuing.
            if (_busy) return;
            _busy = true;
            try
            {
                TxtFooter.Text = "Yükleniyor…";

                // A cleared date picker counts as today, and the time part is dropped, so the
                // range covers whole days.
                DateTime begin = DpBegin.SelectedDate ?? DateTime.Today;
                DateTime end = DpEnd.SelectedDate ?? DateTime.Today;

                begin = begin.Date;
                end = end.Date;

                if (end < begin)
                {
                    MessageBox.Show(this, "Bitiş tarihi başlangıçtan önce olamaz.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    // This early return still goes through finally, so _busy is reset.
                    return;
                }

                // A 95-day cap on whole-day spans. The 30-day default passes; a span of 96 days is
                // refused before any request is made.
                if ((end - begin).TotalDays > 95)
                {
                    MessageBox.Show(this, "Ödeal e-Belge API en fazla ~3 aylık aralık kabul eder.\nTarih aralığını kısaltın.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                PosProviderKind kind = SelectedProvider(CmbProvider);
                EBelgeDirection dir = SelectedDirection();

                var list = await EInvoiceDocumentsService.LoadAsync(kind, begin, end, dir);
                _rows.Clear();
                foreach (EInvoiceDocumentRow r in list)
                    _rows.Add(r);

                // The footer shows the count together with the provider's readiness text, so an
                // empty list can be told apart from an unconfigured provider.
                TxtFooter.Text = "Belge sayısı: " + _rows.Count + "  ·  " + EInvoiceDocumentsService.DescribeProviderReady(kind);
            }
            catch (Exception ex)
            {
                Logger.Error("WpfEFatura.Reload", ex.ToString());
                TxtFooter.Text = "Hata: " + ex.Message;
                MessageBox.Show(this, "Belgeler yüklenirken hata oluştu.\n\n" + ex.Message, "E-Fatura", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                // Reset in finally so that a failed load does not block every later search.
                _busy = false;
            }
        }

        private void BtnOpenPosSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The settings dialog is modal, so the refresh below runs only after it closes and
                // picks up any keys changed there.
                WpfSettingsWindow.ShowDialogStandalone(null);
                RefreshSettingsPanel();
            }
            catch (Exception ex)
            {
                Logger.Error("WpfEFatura.OpenPosSettings", ex.Message);
                MessageBox.Show(this, ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void DgDocs_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicks on empty space or headers leave SelectedItem null or another type and
            // do nothing.
            if (!(DgDocs.SelectedItem is EInvoiceDocumentRow row))
                return;
            await ShowDocumentDetailAsync(row);
        }

        private async Task ShowDocumentDetailAsync(EInvoiceDocumentRow row)
        {
            try
            {
                // Only rows whose Provider text contains "POS" in any case, and that have a
                // Reference, are enriched before display.
                if (row.Provider != null && row.Provider.IndexOf("POS", StringComparison.OrdinalIgnoreCase) >= 0 &&
                    !string.IsNullOrWhiteSpace(row.Reference))
                {
                    try
                    {
                        // An unset SortDate falls back to today's date for the lookup.
                        DateTime d = row.SortDate == default(DateTime) ? DateTime.Today : row.SortDate;
                        OdealIntegrationHelper.OdealTxnReportItem it =
                            await OdealIntegrationHelper.FetchSingleTransactionAsync(row.Reference, d);
                        if (it != null)
                        {
                            // Only non-blank fetched values overwrite the row. The row object in
                            // the grid is updated in place, so the extra data stays for later
                            // opens.
                            if (!string.IsNullOrWhiteSpace(it.FullJson)) row.FullJson = it.FullJson;
                            if (!string.IsNullOrWhiteSpace(it.InvoiceNumber)) row.InvoiceNumber = it.InvoiceNumber;
                            if (!string.IsNullOrWhiteSpace(it.InvoiceEttn)) row.InvoiceEttn = it.InvoiceEttn;
                            if (!string.IsNullOrWhiteSpace(it.InvoicePdfUrl)) row.InvoicePdfUrl = it.InvoicePdfUrl;
                            if (!string.IsNullOrWhiteSpace(it.InvoiceQrUrl)) row.InvoiceQrUrl = it.InvoiceQrUrl;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An enrichment failure is logged and swallowed, so the receipt still
                        // opens with the data the row already had.
                        Logger.Error("WpfEFatura.EnrichTxn", ex.Message);
                    }
                }

                WpfEFaturaReceiptWindow.ShowFromOwner(this, row);
            }
            catch (Exception ex)
            {
                Logger.Error("WpfEFatura.Detail", ex.ToString());
                MessageBox.Show(this, ex.Message, "Belge detay", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown sees keys before the focused control (such as the grid) handles them.
            // Marking them handled stops that control from acting on Escape or F5 as well.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
            }
            else if (e.Key == Key.F5)
            {
                e.Handled = true;
                // The async void handler is not awaited; the _busy flag handles repeated F5
                // presses.
                BtnSearch_Click(sender, e);
            }
        }
    }
}
