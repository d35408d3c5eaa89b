/*
 * Shows one account's movements in a grid, with debt, payment and balance totals. The totals count
 * only the movement types that match the account's type. RefreshGrid rebuilds every row from the
 * database and clears the selection. It runs on load and again after each add, edit, delete or
 * receipt-details dialog. The buttons and the F1–F5 and Esc keys share handlers. Those handlers
 * read the current row through SelectedRow, which falls back to _lastSelectedRow. Rows linked to a
 * slip or invoice can be viewed but not edited or deleted.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.Component;
using MelsaFen.Component.InvoicePages;
using MelsaFen.utils;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
namespace MelsaFen.Component.SaleOnCreditPages
{
    public partial class WpfAccountHistoryWindow : Window
    {
        private readonly int _accountId;
        private readonly string _accountName;
        /// <summary>
        /// Account kind: 1 comes from the "Müşteri" choice and 2 from "Firma" in
        /// WpfNewAccountWindow. It decides which movement types count toward the totals, whether
        /// the products window opens, and which details window is used.
        /// </summary>
        private readonly int _accountType;
        private readonly DBOperations _dbo = new DBOperations();
        /// <summary>
        /// Remembers the last non-null grid selection so actions still work after the grid loses
        /// its selection. RefreshGrid resets it because the old row objects are discarded.
        /// </summary>
        private AccountHistoryRowVm _lastSelectedRow;

        public WpfAccountHistoryWindow(int accountId, string accountName, int accountType)
        {
            _accountId = accountId;
            // A null name becomes empty so that the Trim in Window_Loaded cannot throw.
            _accountName = accountName ?? "";
            _accountType = accountType;
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            // After load, the window is sized to 94% of the work area's width and 92% of its
            // height.
            Loaded += (_, __) => WpfWindowPlacementHelper.FitToWorkArea(this, 0.94, 0.92);
            // Lets keyboard input reach this WPF window while it runs inside a Windows Forms
            // message loop.
            ElementHost.EnableModelessKeyboardInterop(this);
        }

        /// <summary>Winforms tarafından modal açmak için.</summary>
        public static void ShowDialogFromWinForms(System.Windows.Forms.IWin32Window winFormsOwner, int accountId, string accountName, int accountType)
        {
            var w = new WpfAccountHistoryWindow(accountId, accountName, accountType);
            // The owner is set through the native handle so the dialog stays tied to its WinForms
            // parent. With a null owner or a zero handle, it opens unowned.
            if (winFormsOwner != null && winFormsOwner.Handle != IntPtr.Zero)
            {
                var h = new System.Windows.Interop.WindowInteropHelper(w);
                h.Owner = winFormsOwner.Handle;
            }
            w.ShowDialog();
        }

        private System.Windows.Forms.IWin32Window Win32Owner()
        {
            // Creates the native handle first if it does not exist yet, so a real handle is passed
            // to NativeWindow.FromHandle.
            var h = new System.Windows.Interop.WindowInteropHelper(this);
            if (h.Handle == IntPtr.Zero)
                h.EnsureHandle();
            return System.Windows.Forms.NativeWindow.FromHandle(h.Handle);
        }

        /// <summary>
        /// Captions are translated at load time. The grid is then filled and focused so that the
        /// shortcut keys and arrow keys work immediately.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = TranslateHelper.checkAndTranslate("Hareketler");
            txtAccountTitle.Text = _accountName.Trim();
            btnNew.Content = TranslateHelper.checkAndTranslate("Yeni [F1]");
            btnEdit.Content = TranslateHelper.checkAndTranslate("Düzenle [F2]");
            btnDelete.Content = TranslateHelper.checkAndTranslate("Sil [F3]");
            btnDetails.Content = TranslateHelper.checkAndTranslate("Detay [F4]");
            btnProducts.Content = TranslateHelper.checkAndTranslate("Ürünler [F5]");
            btnClose.Content = TranslateHelper.checkAndTranslate("Kapat (Esc)");
            lblDebtCap.Text = TranslateHelper.checkAndTranslate("Borç") + ":";
            lblCreditCap.Text = TranslateHelper.checkAndTranslate("Ödeme") + ":";
            lblBalanceCap.Text = TranslateHelper.checkAndTranslate("Bakiye") + ":";
            colDate.Header = TranslateHelper.checkAndTranslate("TARİH");
            colType.Header = TranslateHelper.checkAndTranslate("TÜR");
            colNote.Header = TranslateHelper.checkAndTranslate("NOT");
            colSlip.Header = TranslateHelper.checkAndTranslate("FİŞNO");
            colDebt.Header = TranslateHelper.checkAndTranslate("BORÇ");
            colCredit.Header = TranslateHelper.checkAndTranslate("ÖDEME");

            RefreshGrid();
            dgHistory.Focus();
        }

        private void DgHistory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a real row is stored; clearing the selection leaves the previously chosen row
            // in place.
            if (dgHistory.SelectedItem is AccountHistoryRowVm vm)
                _lastSelectedRow = vm;
        }

        /// <summary>
        /// Builds a new row list from GetAccountHistory, fills the display strings and sums the
        /// signed PRICE values into the two totals.
        /// </summary>
        private void RefreshGrid()
        {
            double totalDebtt = 0;
            double totalCredit = 0;

            var rows = new List<AccountHistoryRowVm>();
            // Reads every history entry for this account before any row is built.
            var history = _dbo.GetAccountHistory(_accountId, -1);
            foreach (var item in history)
            {
                // LinkValue takes INVOICEID for type 3 movements and TRANSACTIONID for all other
                // types. It is null when that id is missing, and a non-null value is what blocks
                // edit and delete.
                var row = new AccountHistoryRowVm
                {
                    Timestamp = item.TIMESTAMP,
                    TimestampDisplay = item.TIMESTAMP.ToString("dd.MM.yyyy HH:mm"),
                    Note = TranslateHelper.checkAndTranslate(item.NOTE ?? ""),
                    Id = item.ID,
                    Type = item.TYPE,
                    LinkValue = item.TYPE == 3
                        ? (item.INVOICEID.HasValue ? (object)item.INVOICEID.Value : null)
                        : (item.TRANSACTIONID.HasValue ? (object)item.TRANSACTIONID.Value : null)
                };
                // Types outside 1–4 leave TypeText null, so that cell shows nothing.
                switch (item.TYPE)
                {
                    case 1: row.TypeText = TranslateHelper.checkAndTranslate("Müşterinin Borcu"); break;
                    case 2: row.TypeText = TranslateHelper.checkAndTranslate("Müşteriden Alınan Tahsilat"); break;
                    case 3: row.TypeText = TranslateHelper.checkAndTranslate("Firmaya Açık Hesap"); break;
                    case 4: row.TypeText = TranslateHelper.checkAndTranslate("Firmaya Yapılan Ödeme"); break;
                }
                row.SlipNoDisplay = row.LinkValue != null ? row.LinkValue.ToString() : "";

                // Amounts are shown only for types 1 and 2 on an account of type 1, and for types
                // 3 and 4 on an account of type 2. Any other combination gets no amount and is
                // left out of the totals.
                if (item.TYPE == 1 && _accountType == 1)
                {
                    // The cell shows the absolute value, but the total adds the signed PRICE. As a
                    // result, the sign is visible only in the balance.
                    row.DebtDisplay = Math.Abs(item.PRICE).ToString("0.00");
                    totalDebtt += item.PRICE;
                }
                else if (item.TYPE == 2 && _accountType == 1)
                {
                    row.CreditDisplay = Math.Abs(item.PRICE).ToString("0.00");
                    totalCredit += item.PRICE;
                }
                else if (item.TYPE == 3 && _accountType == 2)
                {
                    row.DebtDisplay = Math.Abs(item.PRICE).ToString("0.00");
                    totalDebtt += item.PRICE;
                }
                else if (item.TYPE == 4 && _accountType == 2)
                {
                    row.CreditDisplay = Math.Abs(item.PRICE).ToString("0.00");
                    totalCredit += item.PRICE;
                }
                rows.Add(row);
            }

            txtTotalDebt.Text = Math.Abs(totalDebtt).ToString("0.00");
            txtTotalCredit.Text = Math.Abs(totalCredit).ToString("0.00");
            // The balance is the signed sum of both totals. For example, debt PRICEs of 100 and 50
            // and a payment PRICE of -30 show 150.00, 30.00 and 120.00.
            txtBalance.Text = (totalDebtt + totalCredit).ToString("0.00");

            // Assigning a new list replaces the whole grid content.
            dgHistory.ItemsSource = rows;
            // The selection is cleared because the old row objects no longer exist, so the user
            // must pick a row again after each refresh.
            _lastSelectedRow = null;
            dgHistory.SelectedItem = null;
        }

        /// <summary>Seçim yoksa son seçilen satır kullanılır.</summary>
        private AccountHistoryRowVm SelectedRow => dgHistory.SelectedItem as AccountHistoryRowVm ?? _lastSelectedRow;

        /// <summary>
        /// Handled in the preview phase so the keys act before the DataGrid processes them. Esc
        /// closes the window, F1–F5 call the matching button handlers, and Handled stops any
        /// further processing.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
                return;
            }
            if (e.Key == Key.F1) { BtnNew_Click(sender, e); e.Handled = true; return; }
            if (e.Key == Key.F2) { BtnEdit_Click(sender, e); e.Handled = true; return; }
            if (e.Key == Key.F3) { BtnDelete_Click(sender, e); e.Handled = true; return; }
            if (e.Key == Key.F4) { BtnDetails_Click(sender, e); e.Handled = true; return; }
            if (e.Key == Key.F5) { BtnProducts_Click(sender, e); e.Handled = true; return; }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();

        private void BtnProducts_Click(object sender, RoutedEventArgs e)
        {
            // The products window is offered only for accounts of type 1; other accounts get an
            // information message instead.
            if (_accountType != 1)
            {
                ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Ürün ödeme takibi yalnızca müşteri carilerinde kullanılır."),
                    TranslateHelper.checkAndTranslate("Bilgi"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            new WpfCariProductStatusWindow(_dbo, _accountId, _accountName) { Owner = this }.ShowDialog();
            dgHistory.Focus();
        }

        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            // Id, type and price are passed as -1 to open the add dialog for a new entry. The grid
            // is refreshed after the dialog closes whether or not anything was saved.
            new WpfAddAccountHistoryWindow(_accountId, _accountType, -1, DateTime.Now, -1, -1, "", _accountName) { Owner = this }.ShowDialog();
            RefreshGrid();
            dgHistory.Focus();
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Uses the current or last selected row. Rows linked to a slip are rejected before the
            // edit dialog opens.
            var row = SelectedRow;
            if (row == null)
            {
                ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Listeden bir işlem seçiniz!"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                dgHistory.Focus();
            }
            else if (row.LinkValue != null)   // Fiş oluşturulmuş ise değiştirilemez
            {
                ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Satış fişi oluşturulmuş hareketi değiştiremezsiniz."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                dgHistory.Focus();
            }
            else
            {
                // The price is recovered from the display text: first the debt cell, and if that
                // parses to about zero, the credit cell. Both cells hold absolute values, so the
                // price passed on is never negative. For example, DebtDisplay null and
                // CreditDisplay "30.00" give 30.
                double price = TryParseDouble(row.DebtDisplay);
                if (Math.Abs(price) < 0.0001) price = TryParseDouble(row.CreditDisplay);
                // For an edit, an empty string is passed where a new entry receives the account
                // name.
                new WpfAddAccountHistoryWindow(_accountId, _accountType, row.Id, row.Timestamp, row.Type, price, row.Note ?? "", "") { Owner = this }.ShowDialog();
                RefreshGrid();
                dgHistory.Focus();
            }
        }

        /// <summary>
        /// Converts a displayed amount back to a number. The amount was formatted with the current
        /// culture, so a comma is turned into a dot before invariant parsing. For example, "12,50"
        /// gives 12.5, while empty or unparsable text gives 0.
        /// </summary>
        private static double TryParseDouble(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return 0;
            return double.TryParse(s.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double r) ? r : 0;
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            var row = SelectedRow;
            if (row == null)
            {
                ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Listeden bir işlem seçiniz!"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                dgHistory.Focus();
                return;
            }
            if (row.LinkValue != null)
            {
                ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Satış fişi oluşturulmuş hareketi silemezsiniz."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                dgHistory.Focus();
                return;
            }
            // Deletes only after a Yes answer, then reloads the grid. Focus returns to the grid on
            // every path.
            if (ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Bu işlemi silmek istediğinize emin misiniz?"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                _dbo.RemoveAccountHistory(row.Id);
                RefreshGrid();
            }
            dgHistory.Focus();
        }

        /// <summary>
        /// For type 1 accounts, a linked row opens the receipt details and the grid is reloaded
        /// afterwards. For type 2 accounts, a linked row opens the invoice details without a
        /// reload. A row with no link shows a message instead.
        /// </summary>
        private void BtnDetails_Click(object sender, RoutedEventArgs e)
        {
            var row = SelectedRow;
            if (row == null)
            {
                ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Listeden bir Fiş seçiniz!"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                dgHistory.Focus();
                return;
            }
            try
            {
                if (_accountType == 1)
                {
                    if (row.LinkValue != null)
                    {
                        // LinkValue holds a boxed int, so Convert.ToInt32 just unboxes it.
                        new WpfReceiptDetailsWindow(Convert.ToInt32(row.LinkValue)) { Owner = this }.ShowDialog();
                        dgHistory.Focus();
                        RefreshGrid();
                    }
                    else
                    {
                        ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Satış Yapılan Ürün Bulunmamaktadır!"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        dgHistory.Focus();
                    }
                }
                else if (_accountType == 2)
                {
                    try
                    {
                        if (row.LinkValue != null)
                            new WpfInvoiceDetailsWindow(Convert.ToInt32(row.LinkValue)) { Owner = this }.ShowDialog();
                        else
                        {
                            ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Alınan Herhangi Bir Ürün Bulunmamaktadır!"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            dgHistory.Focus();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("AccountHistoryPage Error", "When opening the WpfInvoiceDetailsWindow error : \n" + ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("AccountHistoryPage Error", "When opening the invoicedetail on the Accounthistorypage error = " + ex);
                ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Satış Yapılan Ürün Bulunmamaktadır!"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                dgHistory.Focus();
            }
        }

        /// <summary>
        /// A double-click opens the same details path as F4.
        /// </summary>
        private void DgHistory_MouseDoubleClick(object sender, MouseButtonEventArgs e) => BtnDetails_Click(sender, e);
    }
}
