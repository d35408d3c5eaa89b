/*
 * Dialog that adds a new movement to a credit account or edits an existing one. On load it
 * translates the labels and fills the operation-type combo with codes 1 and 2 for customer
 * accounts, or 3 and 4 otherwise. In edit mode it also prefills the price and note. Choosing type
 * 2 shows the payment-method group and, when a POS integration is enabled, a receipt-mode group
 * whose product mode lets the user pick sale lines that lock the price. Saving validates the
 * input, builds the final timestamp and hands everything to
 * CariAddAccountHistorySaveHelper.SaveAsync, closing the window only when that returns true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using MelsaFen.utils;


namespace MelsaFen.Component.SaleOnCreditPages
{
    public partial class WpfAddAccountHistoryWindow : Window
    {
        /// <summary>
        /// One database helper instance is shared by the product picker and the save helper.
        /// </summary>
        private readonly DBOperations _dbo = new DBOperations();

        /// <summary>
        /// A value of -1 means a new entry; any other value is an edit. This decides the price/note
        /// prefill, the save button caption and which time of day is stored.
        /// </summary>
        private readonly int _accountId;
        private readonly int _accountType;
        private readonly int _historyId;
        private readonly string _customerName;
        /// <summary>
        /// The date part preselects the date picker; the time part is reused when an existing entry
        /// is saved.
        /// </summary>
        private readonly DateTime _sourceTimestamp;
        private readonly int _initialType;
        private readonly double _initialPrice;
        private readonly string _initialNote;
        /// <summary>
        /// Sale lines chosen in the product picker, or null when none are chosen. It is cleared
        /// whenever product mode stops being active, so a stale selection is never sent on save.
        /// </summary>
        private System.Collections.Generic.List<OdealIntegrationHelper.OdealCariSaleLine> _pickedSaleLines;

        /// <summary>
        /// Null customer name or note become empty strings. Modeless keyboard interop lets the
        /// window receive key input when it runs from a Windows Forms host.
        /// </summary>
        public WpfAddAccountHistoryWindow(int accountId, int accountType, int historyId, DateTime timestamp, int type, double price, string note, string customerName = "")
        {
            _accountId = accountId;
            _accountType = accountType;
            _historyId = historyId;
            _customerName = customerName ?? "";
            _sourceTimestamp = timestamp;
            _initialType = type;
            _initialPrice = price;
            _initialNote = note ?? "";

            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);
        }

        /// <summary>
        /// Wraps this WPF window's handle as a Windows Forms owner for the save helper.
        /// EnsureHandle creates the handle if the window has none yet.
        /// </summary>
        private System.Windows.Forms.IWin32Window Win32Owner()
        {
            var h = new WindowInteropHelper(this);
            if (h.Handle == IntPtr.Zero)
                h.EnsureHandle();
            return System.Windows.Forms.NativeWindow.FromHandle(h.Handle);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WpfWindowPlacementHelper.FitToWorkArea(this, 0.94, 0.92, null, null);
            Title = TranslateHelper.checkAndTranslate("Hareket");
            lblDate.Text = TranslateHelper.checkAndTranslate("Tarih");
            lblType.Text = TranslateHelper.checkAndTranslate("İşlem Türü");
            lblPrice.Text = TranslateHelper.checkAndTranslate("Tutar");
            lblNote.Text = TranslateHelper.checkAndTranslate("Not");
            btnCancel.Content = TranslateHelper.checkAndTranslate("İptal");
            btnSave.Content = TranslateHelper.checkAndTranslate("Kaydet");
            grpPayment.Header = TranslateHelper.checkAndTranslate("Ödeme şekli");
            rbCash.Content = TranslateHelper.checkAndTranslate("Nakit");
            rbCredit.Content = TranslateHelper.checkAndTranslate("Kredi Kartı");
            grpOdealMode.Header = TranslateHelper.checkAndTranslate("Ödeal fiş tipi");
            rbModeKdv0.Content = TranslateHelper.checkAndTranslate("Genel tahsilat (KDV %0)");
            rbModeProducts.Content = TranslateHelper.checkAndTranslate("Ürün seçerek ödeme al");
            btnPickProducts.Content = TranslateHelper.checkAndTranslate("Ürünleri Seç…");

            WpfKeyValueComboItem CbLine(int k, string v) => new WpfKeyValueComboItem { Key = k, Value = v };
            List<WpfKeyValueComboItem> list;
            // Customer accounts offer add-debt (1) and take-payment (2); any other account type
            // offers open-account entry (3) and make-payment (4).
            if (_accountType == (int)AccountType.Customer)
            {
                list = new List<WpfKeyValueComboItem>
                {
                    CbLine(1, TranslateHelper.checkAndTranslate("Müşteriye Borç Ekle")),
                    CbLine(2, TranslateHelper.checkAndTranslate("Müşteriden Ödeme Al")),
                };
            }
            else
            {
                list = new List<WpfKeyValueComboItem>
                {
                    CbLine(3, TranslateHelper.checkAndTranslate("Firmaya Açık Hesap Gir")),
                    CbLine(4, TranslateHelper.checkAndTranslate("Firmaya Ödeme Yap")),
                };
            }

            cbType.ItemsSource = list;
            dpDate.SelectedDate = _sourceTimestamp.Date;

            // A positive initial type selects the item with that key; zero or a negative value
            // falls back to the first item.
            if (_initialType > 0)
                cbType.SelectedValue = _initialType;
            else if (list.Count > 0)
                cbType.SelectedIndex = 0;

            // Edit mode shows the stored price as an absolute value, so -150 appears as 150; the
            // direction comes from the selected type.
            if (_historyId != -1)
            {
                txtPrice.Text = _initialPrice < 0
                    ? (-_initialPrice).ToString(CultureInfo.CurrentCulture)
                    : _initialPrice.ToString(CultureInfo.CurrentCulture);
                txtNote.Text = _initialNote;
                btnSave.Content = TranslateHelper.checkAndTranslate("Düzenle");
            }

            // Runs once here so the groups match the initial type even if no selection-change
            // event fired.
            UpdatePaymentVisibility();

            dpDate.Focus();
        }

        private void CbType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdatePaymentVisibility();
        }

        private void RbMode_Checked(object sender, RoutedEventArgs e)
        {
            UpdateOdealModeUi();
        }

        private void UpdatePaymentVisibility()
        {
            // Only take-payment (type 2) needs a cash or credit-card choice.
            var showPay = cbType.SelectedValue is int t && t == 2;
            grpPayment.Visibility = showPay ? Visibility.Visible : Visibility.Collapsed;

            // Odeal veya Hugin POS aktifken tahsilat = ürün satırlarından POS satışı
            var showMode = showPay && (PosIntegrationConfig.IsOdealEnabled() || PosIntegrationConfig.IsHuginEnabled());
            grpOdealMode.Visibility = showMode ? Visibility.Visible : Visibility.Collapsed;
            // When the mode group is hidden, the mode resets to the general VAT 0% option and any
            // picked lines are dropped.
            if (!showMode)
            {
                _pickedSaleLines = null;
                if (rbModeKdv0 != null) rbModeKdv0.IsChecked = true;
            }

            UpdateOdealModeUi();
        }

        private void UpdateOdealModeUi()
        {
            // Checked handlers can fire during InitializeComponent, before every named element is
            // assigned, so missing controls end the method early.
            if (grpOdealMode == null || btnPickProducts == null)
                return;
            var odealProducts = grpOdealMode.Visibility == Visibility.Visible
                                && rbModeProducts.IsChecked == true;
            btnPickProducts.Visibility = odealProducts ? Visibility.Visible : Visibility.Collapsed;
            if (!odealProducts)
            {
                _pickedSaleLines = null;
                if (lblPickedSummary != null)
                {
                    lblPickedSummary.Visibility = Visibility.Collapsed;
                    lblPickedSummary.Text = "";
                }
                if (txtPrice != null) txtPrice.IsReadOnly = false;
                return;
            }

            // In product mode the price stays editable until at least one line has been picked.
            if (txtPrice != null)
                txtPrice.IsReadOnly = _pickedSaleLines != null && _pickedSaleLines.Count > 0;
        }

        private void BtnPickProducts_Click(object sender, RoutedEventArgs e)
        {
            // A cancelled dialog or an empty selection returns early and leaves the earlier
            // selection and price untouched.
            var win = new WpfCariProductPickWindow(_dbo, _accountId) { Owner = this };
            if (win.ShowDialog() != true || win.SelectedLines == null || win.SelectedLines.Count == 0)
                return;

            _pickedSaleLines = win.SelectedLines;
            // The total is written with two decimals in the current culture, so 12.5 becomes
            // "12.50" or "12,50".
            txtPrice.Text = win.SelectedTotal.ToString("0.00", CultureInfo.CurrentCulture);
            txtPrice.IsReadOnly = true;
            lblPickedSummary.Visibility = Visibility.Visible;
            lblPickedSummary.Text = string.Format(
                TranslateHelper.checkAndTranslate("{0} ürün seçildi — tutar kilitlendi."),
                _pickedSaleLines.Count);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
                return;
            }

            // Enter saves unless focus is in a multi-line text box. The save runs without being
            // awaited. Because SaveAsync disables btnSave while running, the IsEnabled check
            // blocks a second save.
            if (e.Key == Key.Return
                && !(Keyboard.FocusedElement is TextBox tb && tb.AcceptsReturn))
            {
                if (btnSave.IsEnabled)
                    _ = SaveAsync();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Checks the text as it would look after inserting at the caret. It allows only digits,
        /// dots and commas, and at most one separator, so "12,5" rejects another "." or ",".
        /// </summary>
        private void TxtPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var tb = (TextBox)sender;
            var newText = tb.Text.Insert(tb.SelectionStart, e.Text);
            if (!Regex.IsMatch(newText, @"^[0-9.,]*$"))
            {
                e.Handled = true;
                return;
            }

            if ((e.Text == ".") || (e.Text == ","))
            {
                if (tb.Text.Contains(".") || tb.Text.Contains(","))
                    e.Handled = true;
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            await SaveAsync();
        }

        private async System.Threading.Tasks.Task SaveAsync()
        {
            // A blank price is treated as zero rather than rejected.
            if (string.IsNullOrWhiteSpace(txtPrice.Text))
                txtPrice.Text = "0";

            if (dpDate.SelectedDate == null)
            {
                ThemedMessageBox.Show(this,
                    TranslateHelper.checkAndTranslate("Tarih seçiniz."),
                    TranslateHelper.checkAndTranslate("Uyarı!"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            var pickedDate = dpDate.SelectedDate.Value;
            // New entries combine the picked day with the current clock time. Edits keep the
            // original time, so an entry at 14:05:30 moved to another day stays at 14:05:30.
            var finalDate = _historyId == -1
                ? new DateTime(pickedDate.Year, pickedDate.Month, pickedDate.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second)
                : new DateTime(pickedDate.Year, pickedDate.Month, pickedDate.Day, _sourceTimestamp.Hour, _sourceTimestamp.Minute, _sourceTimestamp.Second);

            var fm = new Formatter();
            var price = fm.formatCurrency(txtPrice.Text);

            int type;
            if (cbType.SelectedValue is int intType)
                type = intType;
            else
            {
                ThemedMessageBox.Show(this,
                    string.Format(TranslateHelper.checkAndTranslate("Lütfen işlem türünü seçin!")),
                    string.Format(TranslateHelper.checkAndTranslate("Uyarı!")),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // POS sale lines are sent only for type 2 with an enabled integration and product mode
            // checked; in every other case the payload stays null.
            System.Collections.Generic.IList<OdealIntegrationHelper.OdealCariSaleLine> posLinesPayload = null;
            if (type == 2
                && (PosIntegrationConfig.IsOdealEnabled() || PosIntegrationConfig.IsHuginEnabled())
                && rbModeProducts.IsChecked == true)
            {
                if (_pickedSaleLines == null || _pickedSaleLines.Count == 0)
                {
                    ThemedMessageBox.Show(this,
                        TranslateHelper.checkAndTranslate(
                            "Ürün seçerek ödeme için önce «Ürünleri Seç» ile ürün işaretleyin."),
                        TranslateHelper.checkAndTranslate("Uyarı!"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                posLinesPayload = _pickedSaleLines;
            }

            // The button stays disabled while the save is awaited. The finally block re-enables it
            // after failure, an exception or a false result.
            btnSave.IsEnabled = false;
            try
            {
                // Cash and credit flags come straight from the radio buttons, so both are false
                // when neither is checked.
                var ok = await CariAddAccountHistorySaveHelper.SaveAsync(
                    Win32Owner(),
                    _dbo,
                    _accountId,
                    _historyId,
                    finalDate,
                    type,
                    price,
                    txtNote.Text,
                    _customerName,
                    rbCash.IsChecked == true,
                    rbCredit.IsChecked == true,
                    posLinesPayload);

                // A false result keeps the window open with the user's input intact.
                if (ok)
                    Close();
            }
            finally
            {
                btnSave.IsEnabled = true;
            }
        }

    }
}
