/*
 * Shows a list of current accounts (cari) with filters, totals and actions for adding, editing,
 * viewing history, printing, exporting and deleting. Each refresh reads the filter controls into
 * private fields. It then loads rows either from the general catalog or from the local database,
 * depending on the branch selector. The rows are turned into display view-models, and the debt,
 * credit and balance totals are summed. Every action that changes or inspects one account first
 * requires a specific branch, then works on the selected grid row, and most refresh the grid
 * afterwards. Esc and F1–F6 are routed at window level to the same handlers as the buttons.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MelsaFen.Business;
using MelsaFen.Component.GeneralPages;
using MelsaFen.DesktopClient;
using MelsaFen.utils;

namespace MelsaFen.Component.SaleOnCreditPages
{
    /// <summary>
    /// WPF cari liste ekranı
    /// </summary>
    public partial class WpfCariWindow : Window
    {
        /// <summary>
        /// Serves branch-local account reports, printer settings, account history and deletion; the
        /// general account list comes from HqBranchCatalog instead.
        /// </summary>
        private readonly DBOperations _dbo = new DBOperations();

        /// <summary>
        /// Filter state passed to the report queries; -1 for type or status means the placeholder
        /// item was chosen and that field is not narrowed.
        /// </summary>
        private int _filteredType = -1;
        private string _filteredName = "";
        private int _filteredStatus = -1;
        private string _filteredPhone = "";
        /// <summary>
        /// -1 when the zero-balance checkbox is checked, 0 when it is unchecked;
        /// ApplyZeroFilterFlag sets it before every query.
        /// </summary>
        private sbyte _zeroFlag = -1;

        /// <summary>
        /// Owns the branch combo and panel; whether it is in general mode decides which data source
        /// RefreshGrid uses.
        /// </summary>
        private readonly HqBranchSelector _hq = new HqBranchSelector();

        public WpfCariWindow()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            // Enables keyboard input for this WPF window when it runs modelessly alongside Windows
            // Forms.
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);
            // Reapplied on every activation, for example when a modal dialog closes, and cleared
            // on close, so the branch override lasts only while this window is open.
            Activated += (_, __) => _hq.Reapply();
            Closed += (_, __) => _hq.ClearOverride();
        }

        #region Dil / yükleme

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = TranslateHelper.checkAndTranslate("Cari");

            txtHeaderTitle.Text = TranslateHelper.checkAndTranslate("Cari hesaplar");
            txtFilterTitle.Text = TranslateHelper.checkAndTranslate("Filtreleme");
            chkShowZeroBalance.Content = TranslateHelper.checkAndTranslate("Bakiye 0 olanlarıda göster");
            txtZeroWarning.Text = TranslateHelper.checkAndTranslate(
                "Bakiyesi 0'dan büyük veya küçük olan cari hesaplar listelenmektedir.");
            txtBackupHint.Text = TranslateHelper.checkAndTranslate(
                "Ana Sayfadaki Ayarlar Menüsünden Yedek alabilirsiniz. ( Destek 'in yanında )");

            lblCountCaption.Text = TranslateHelper.checkAndTranslate("Cari Sayısı");
            lblCreditCaption.Text = TranslateHelper.checkAndTranslate("Marketin Alacağı");
            lblDebtCaption.Text = TranslateHelper.checkAndTranslate("Marketin Borcu");
            lblBalanceCaption.Text = TranslateHelper.checkAndTranslate("Bakiye Toplamı");

            btnClose.Content = TranslateHelper.checkAndTranslate("Kapat (Esc)");
            btnNew.Content = TranslateHelper.checkAndTranslate("Ekle [F1]");
            btnEdit.Content = TranslateHelper.checkAndTranslate("Düzenle [F2]");
            btnTransactions.Content = TranslateHelper.checkAndTranslate("Hareketler [F3]");
            btnPrint.Content = TranslateHelper.checkAndTranslate("Yazdır [F4]");
            btnSearch.Content = TranslateHelper.checkAndTranslate("Bul [F5]");
            btnExport.Content = TranslateHelper.checkAndTranslate("Dışa Aktar [F6]");

            menuTransactions.Header = TranslateHelper.checkAndTranslate("Hareketler");
            menuEdit.Header = TranslateHelper.checkAndTranslate("Düzenle");
            menuDelete.Header = TranslateHelper.checkAndTranslate("Sil");

            // Combo items are translated strings, and ReadFiltersFromUi matches the selection by
            // comparing against the same translations, so the texts here and there must stay
            // identical. Index 0 is the placeholder meaning no filter.
            cbType.Items.Clear();
            cbType.Items.Add(TranslateHelper.checkAndTranslate("CARİ TÜRÜ"));
            cbType.Items.Add(TranslateHelper.checkAndTranslate("MÜŞTERİ"));
            cbType.Items.Add(TranslateHelper.checkAndTranslate("FİRMA"));
            cbType.SelectedIndex = 0;

            cbStatus.Items.Clear();
            cbStatus.Items.Add(TranslateHelper.checkAndTranslate("CARİ DURUMU"));
            cbStatus.Items.Add(TranslateHelper.checkAndTranslate("AKTİF"));
            cbStatus.Items.Add(TranslateHelper.checkAndTranslate("PASİF"));
            cbStatus.SelectedIndex = 0;

            // Checked by default, so the first load gets _zeroFlag -1 and the zero-balance warning
            // stays hidden.
            chkShowZeroBalance.IsChecked = true;

            if (TranslateHelper.choosenLanguage == "AR")
            {
                txtBackupHint.Visibility = Visibility.Collapsed;
            }

            // A watermark failure is only logged, so the window still loads without placeholders.
            try
            {
                WpfWatermark.Attach(txtName, TranslateHelper.checkAndTranslate("Ad, soyad veya ünvan ara"));
                WpfWatermark.Attach(txtPhone, TranslateHelper.checkAndTranslate("Telefon (5XXXXXXXXX)"));
            }
            catch (Exception ex)
            {
                Logger.Error("WpfCariWindow:WatermarkAttach", ex.Message);
            }

            // Attached before the first RefreshGrid because RefreshGrid reads _hq.IsGeneral;
            // RefreshGrid is also handed over as the callback for branch changes.
            _hq.Attach(cmbBranch, pnlBranchSelect, colBranch, "Genel cariler", RefreshGrid, btnAddBranch);
            RefreshGrid();
            dgAccounts.Focus();
        }

        #endregion

        #region Veri

        /// <summary>
        /// Wraps this window's native handle for Windows Forms APIs; EnsureHandle creates the
        /// handle if the window has none yet, so the handle is never zero.
        /// </summary>
        private System.Windows.Forms.IWin32Window Win32Owner()
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(this);
            if (helper.Handle == IntPtr.Zero) helper.EnsureHandle();
            return System.Windows.Forms.NativeWindow.FromHandle(helper.Handle);
        }

        private void ApplyZeroFilterFlag()
        {
            // Example: unchecking the box gives _zeroFlag 0 and shows the warning text about
            // listing only non-zero balances.
            _zeroFlag = chkShowZeroBalance.IsChecked == true ? (sbyte)-1 : (sbyte)0;
            txtZeroWarning.Visibility = chkShowZeroBalance.IsChecked == true
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        private void ReadFiltersFromUi()
        {
            ApplyZeroFilterFlag();

            // Example: if the user picks "FİRMA" (after translation), the string equals firmCap
            // and _filteredType becomes 2; the placeholder or a null selection falls through to
            // -1.
            var custCap = TranslateHelper.checkAndTranslate("MÜŞTERİ");
            var firmCap = TranslateHelper.checkAndTranslate("FİRMA");
            var t = (cbType.SelectedItem as string) ?? "";
            if (t == custCap) _filteredType = 1;
            else if (t == firmCap) _filteredType = 2;
            else _filteredType = -1;

            var activeCap = TranslateHelper.checkAndTranslate("AKTİF");
            var passiveCap = TranslateHelper.checkAndTranslate("PASİF");
            var st = (cbStatus.SelectedItem as string) ?? "";
            if (st == activeCap) _filteredStatus = 1;
            else if (st == passiveCap) _filteredStatus = 2;
            else _filteredStatus = -1;

            // The name is upper-cased with the invariant culture before querying, while the phone
            // text is passed exactly as typed.
            _filteredName = (txtName.Text ?? "").ToUpperInvariant();
            _filteredPhone = txtPhone.Text ?? "";
        }

        private void RefreshGrid()
        {
            ReadFiltersFromUi();

            int totalCount = 0;
            double totalDebt = 0, totalCredit = 0;
            // General mode queries all accounts through the catalog; otherwise only the current
            // database is queried. Both receive the same five filter values.
            var allAccounts = _hq.IsGeneral
                ? HqBranchCatalog.GetAccountsAll(_filteredType, _filteredName, _filteredStatus, _filteredPhone, _zeroFlag)
                : _dbo.GetAccountsReport(_filteredType, _filteredName, _filteredStatus, _filteredPhone, _zeroFlag);
            var accounts = new List<CariAccountRowVm>();
            var tCust = TranslateHelper.checkAndTranslate("Müşteri");
            var tFirm = TranslateHelper.checkAndTranslate("Firma");
            // Sign rule: a TYPE 1 row (customer) keeps its amount and adds to the market's credit;
            // any other type is shown negated and adds to debt. Example: customer 150 and firm 40
            // show as 150.00 ₺ and -40.00 ₺, with credit 150.00, debt 40.00 and total balance
            // 110.00.
            foreach (var row in allAccounts.ToArray())
            {
                double signed = row.TYPE == 1 ? row.ACCOUNTHISTORYPRICE : -row.ACCOUNTHISTORYPRICE;
                accounts.Add(new CariAccountRowVm
                {
                    Id = row.ID,
                    Name = row.NAME ?? "",
                    TypeName = row.TYPE == 1 ? tCust : tFirm,
                    Phone = row.PHONE ?? "",
                    DateDisplay = row.TIMESTAMP.ToString("dd.MM.yyyy"),
                    BalanceDisplay = signed.ToString("0.00") + " ₺",
                    BalanceValue = row.TYPE == 1 ? row.ACCOUNTHISTORYPRICE : -row.ACCOUNTHISTORYPRICE,
                    Type = row.TYPE,
                    BranchName = row.BranchName
                });
                if (row.TYPE == 1) totalCredit += row.ACCOUNTHISTORYPRICE;
                else totalDebt += row.ACCOUNTHISTORYPRICE;
                totalCount++;
            }
            // A new list replaces the source on each refresh, so the grid always reflects the
            // latest query and never appends.
            dgAccounts.ItemsSource = accounts;

            txtTotalCount.Text = totalCount.ToString("0");
            txtTotalCredit.Text = totalCredit.ToString("0.00") + " ₺";
            txtTotalDebt.Text = totalDebt.ToString("0.00") + " ₺";
            txtTotalBalance.Text = (totalCredit - totalDebt).ToString("0.00") + " ₺";
        }

        /// <summary>
        /// Null when nothing is selected or the selected item is not a row view-model; every action
        /// checks this.
        /// </summary>
        private CariAccountRowVm SelectedRow => dgAccounts.SelectedItem as CariAccountRowVm;

        #endregion

        #region Eylemler (F1..F6)

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid();
            dgAccounts.Focus();
        }

        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            // Returns without opening anything when the selector does not confirm a specific
            // branch; the same guard runs before edit, history, print and delete.
            if (!_hq.RequireSpecificBranch(this)) return;
            // Passes -1 where EditSelected passes the selected row's Id.
            var win = new WpfNewAccountWindow(-1) { Owner = this };
            win.ShowDialog();
            // Refreshes whether or not the dialog saved anything, so new rows and changed totals
            // appear.
            RefreshGrid();
            dgAccounts.Focus();
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            EditSelected();
        }

        /// <summary>
        /// Shared by the F2 key, the Edit button and the context menu, so the branch guard and the
        /// "select an account" warning behave the same everywhere.
        /// </summary>
        private void EditSelected()
        {
            if (!_hq.RequireSpecificBranch(this)) return;
            var sel = SelectedRow;
            if (sel == null)
            {
                ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Listeden bir cari seçiniz!"),
                    TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                dgAccounts.Focus();
                return;
            }

            var win = new WpfNewAccountWindow(sel.Id) { Owner = this };
            win.ShowDialog();
            RefreshGrid();
            dgAccounts.Focus();
        }

        private void BtnTransactions_Click(object sender, RoutedEventArgs e)
        {
            OpenTransactions();
        }

        /// <summary>
        /// Reached from the F3 key, the button, the context menu and a double click. The name is
        /// trimmed, and the type is passed so the history window knows whether this is a customer
        /// or a firm.
        /// </summary>
        private void OpenTransactions()
        {
            if (!_hq.RequireSpecificBranch(this)) return;
            var sel = SelectedRow;
            if (sel == null)
            {
                ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Listeden bir cari seçiniz!"),
                    TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                dgAccounts.Focus();
                return;
            }

            var win = new WpfAccountHistoryWindow(sel.Id, sel.Name.Trim(), sel.Type) { Owner = this };
            win.ShowDialog();
            RefreshGrid();
            dgAccounts.Focus();
        }

        /// <summary>
        /// Unlike edit or history, printing does not refresh the grid, because nothing is changed.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            if (!_hq.RequireSpecificBranch(this)) return;
            var sel = SelectedRow;
            if (sel == null)
            {
                ThemedMessageBox.Show(this,
                    "\n\n" + TranslateHelper.checkAndTranslate(
                        "Lütfen yazdırmak istediğiniz cariyi listeden seçiniz!"),
                    TranslateHelper.checkAndTranslate("Uyarı!"),
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            var oldPrintType = _dbo.GetPrintType();
            var printerName = _dbo.GetPrinterName();
            var printControl = _dbo.GetPrintControl();
            var oldPrintTitle = _dbo.GetPrintTitle();
            var oldPrintSubTitle = _dbo.GetPrintSubTitle();
            // Loads this account's history with -1 as the second argument, and it is sent to the
            // receipt along with the row's balance.
            var accountHistoryData = _dbo.GetAccountHistory(sel.Id, -1);

            // Only print-control values 1 and 3 allow a receipt; any other value shows a message
            // telling the user to pick "always print" or "print with button" in the printer
            // settings.
            if (printControl == 1 || printControl == 3)
            {
                var prn = new POSPrint(printerName, oldPrintType, oldPrintTitle, oldPrintSubTitle,
                    System.DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), "0");
                // When the configured printer is not found, nothing is printed and no message is
                // shown.
                if (prn.printerExist)
                {
                    prn.printCariBalance(sel.Name, sel.BalanceValue, sel.Phone ?? "", sel.Type, accountHistoryData);
                }
            }
            else
            {
                ThemedMessageBox.Show(this,
                    "\n\n" + TranslateHelper.checkAndTranslate(
                        "Fiş çıktısı alabilmek için önce Ana Sayfa > Ayarlar > Yazıcı Ayarları > Her zaman yazdır veya Buton ile yazdır seçeneklerinden birisini seçmeniz gerekmektedir!"),
                    TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
            }
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when the grid has no list yet; the List set by RefreshGrid satisfies
            // this pattern.
            if (dgAccounts.ItemsSource is IEnumerable<CariAccountRowVm> rows)
            {
                // The ŞUBE column is added to every row when at least one row has a branch name,
                // so all rows keep the same column count.
                bool withBranch = rows.Any(r => r != null && !string.IsNullOrWhiteSpace(r.BranchName));
                var rowStrings = rows.Select(r => withBranch
                    ? new[]
                    {
                        r.BranchName ?? "",
                        r.Id.ToString(),
                        r.Name ?? "",
                        r.TypeName ?? "",
                        r.Phone ?? "",
                        r.DateDisplay ?? "",
                        (r.BalanceDisplay ?? "").Replace(" ₺", "").Trim()
                    }
                    : new[]
                    {
                        r.Id.ToString(),
                        r.Name ?? "",
                        r.TypeName ?? "",
                        r.Phone ?? "",
                        r.DateDisplay ?? "",
                        (r.BalanceDisplay ?? "").Replace(" ₺", "").Trim()
                    }).ToList();
                if (withBranch)
                {
                    ExcelExportHelper.ExportRowStringsToExcel(
                        rowStrings,
                        TranslateHelper.checkAndTranslate("Cari Raporu"),
                        new[]
                        {
                            "ŞUBE", "CARİ KOD", "ÜNVANI", "TÜR", "TELEFONU", "TARİH", "BAKİYE"
                        },
                        new[] { 4 });
                }
                else
                {
                    ExcelExportHelper.ExportRowStringsToExcel(
                        rowStrings,
                        TranslateHelper.checkAndTranslate("Cari Raporu"),
                        new[]
                        {
                            "CARİ KOD", "ÜNVANI", "TÜR", "TELEFONU", "TARİH", "BAKİYE"
                        },
                        new[] { 3 });
                }
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        #region UI kısayol ve buton olayları

        /// <summary>
        /// Checks the selection first, so a double click on an empty area does not trigger the
        /// "select an account" warning.
        /// </summary>
        private void DgAccounts_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (SelectedRow != null) OpenTransactions();
        }

        private void MenuTransactions_Click(object sender, RoutedEventArgs e) => OpenTransactions();
        private void MenuEdit_Click(object sender, RoutedEventArgs e) => EditSelected();

        /// <summary>
        /// When no row is selected the handler returns silently, and nothing is deleted unless the
        /// user answers Yes.
        /// </summary>
        private void MenuDelete_Click(object sender, RoutedEventArgs e)
        {
            if (!_hq.RequireSpecificBranch(this)) return;
            var sel = SelectedRow;
            if (sel == null) return;
            if (ThemedMessageBox.Show(this,
                    string.Format(
                        TranslateHelper.checkAndTranslate("{0} isimli cariyi silmek istediğinize emin misiniz?"),
                        sel.Name),
                    TranslateHelper.checkAndTranslate("Onay!"),
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            try
            {
                // The grid is refreshed only after a successful delete; on an exception the list
                // stays as it was and the error text is shown.
                _dbo.DeleteAccount(sel.Id);
                RefreshGrid();
                ThemedMessageBox.Show(this,
                    TranslateHelper.checkAndTranslate("Cari başarıyla silindi."),
                    TranslateHelper.checkAndTranslate("Başarılı"), MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                ThemedMessageBox.Show(this,
                    string.Format(
                        TranslateHelper.checkAndTranslate("Cari silinirken hata oluştu: {0}"),
                        ex.Message),
                    TranslateHelper.checkAndTranslate("Hata"), MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Esc ve F1-F6: pencere seviyesinde kısayol — DataGrid klavyesi ve ALT gecikmesi sorunları olmadan çalışır (odak aramadan).
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any modifier skips this handler, so combinations such as Alt+F4 keep their default
            // behaviour.
            if (Keyboard.Modifiers != ModifierKeys.None) return;

            switch (e.Key)
            {
                case Key.Escape:
                    // Marking the key as handled in the preview stage stops the DataGrid from also
                    // acting on it; for example, F2 would otherwise start a cell edit.
                    e.Handled = true;
                    Close();
                    break;
                case Key.F1:
                    e.Handled = true;
                    BtnNew_Click(sender, e);
                    break;
                case Key.F2:
                    e.Handled = true;
                    BtnEdit_Click(sender, e);
                    break;
                case Key.F3:
                    e.Handled = true;
                    BtnTransactions_Click(sender, e);
                    break;
                case Key.F4:
                    e.Handled = true;
                    BtnPrint_Click(sender, e);
                    break;
                case Key.F5:
                    e.Handled = true;
                    BtnSearch_Click(sender, e);
                    break;
                case Key.F6:
                    e.Handled = true;
                    BtnExport_Click(sender, e);
                    break;
            }
        }

        #endregion
    }
}
