/*
 * Shows every product sale line of an account together with how much of it has been paid, and
 * filters the list by payment state. On load it reads the ledger on a worker thread and builds the
 * full row list once in _all, formatting each value for display. After that, each radio-button
 * change refilters that cached list. ApplyFilter sets the grid source and the footer sum. Nothing
 * is returned to the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MelsaFen.Business;
using MelsaFen.utils;

namespace MelsaFen.Component.SaleOnCreditPages
{
    /// <summary>
    /// A display row: the text properties feed the grid. IsFullyPaid, RemainAmount and PaidAmount
    /// stay numeric so that filtering and summing need no parsing.
    /// </summary>
    public sealed class CariProductStatusRowVm
    {
        public string StatusText { get; set; }
        public string DateText { get; set; }
        public string SlipNo { get; set; }
        public string Name { get; set; }
        public string VatText { get; set; }
        public string SoldText { get; set; }
        public string PaidText { get; set; }
        public string RemainText { get; set; }
        public string UnitText { get; set; }
        public string RemainAmountText { get; set; }
        public bool IsFullyPaid { get; set; }
        public double RemainAmount { get; set; }
        public double PaidAmount { get; set; }
    }

    public partial class WpfCariProductStatusWindow : Window
    {
        private readonly int _accountId;
        private bool _loading;
        /// <summary>
        /// Starts empty, so a filter run before loading finishes shows an empty list.
        /// </summary>
        private List<CariProductStatusRowVm> _all = new List<CariProductStatusRowVm>();

        public WpfCariProductStatusWindow(DBOperations dbo, int accountId, string accountName)
        {
            _accountId = accountId;
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);
            // The account name is appended only when it is not blank, and it is trimmed first.
            Title = TranslateHelper.checkAndTranslate("Cari Ürün Ödemeleri") + (string.IsNullOrWhiteSpace(accountName) ? "" : " — " + accountName.Trim());
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WpfWindowPlacementHelper.FitToWorkArea(this, 0.94, 0.92);

            rbUnpaid.Content = TranslateHelper.checkAndTranslate("Ödenmeyen");
            rbPaid.Content = TranslateHelper.checkAndTranslate("Ödenen");
            rbAll.Content = TranslateHelper.checkAndTranslate("Tümü");
            btnClose.Content = TranslateHelper.checkAndTranslate("Kapat");
            lblHint.Text = TranslateHelper.checkAndTranslate("Ürünler yükleniyor…");
            lblSumCaption.Text = TranslateHelper.checkAndTranslate("Liste tutarı") + ":";

            // Blocks Filter_Checked until _all is built, so a radio change during loading does not
            // filter stale data.
            _loading = true;
            Cursor = Cursors.Wait;
            int accountId = _accountId;
            List<CariProductPaymentStore.LedgerLine> ledger = null;
            try
            {
                ledger = await System.Threading.Tasks.Task.Run(
                    () => CariProductPaymentStore.LoadProductLedger(accountId, false)).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                Logger.Error("WpfCariProductStatusWindow", ex.Message);
                ledger = new List<CariProductPaymentStore.LedgerLine>();
            }

            // Stops if the window closed while the load was running, because the controls below
            // may be gone.
            if (!IsLoaded)
                return;

            var paidTxt = TranslateHelper.checkAndTranslate("Ödendi");
            var partialTxt = TranslateHelper.checkAndTranslate("Kısmi");
            var unpaidTxt = TranslateHelper.checkAndTranslate("Ödenmedi");
            // The status is Paid when the line is fully paid, Partial when the paid quantity is
            // above 0.0001, and Unpaid otherwise. The threshold ignores tiny floating-point
            // remainders.
            _all = (ledger ?? new List<CariProductPaymentStore.LedgerLine>()).Select(line => new CariProductStatusRowVm
            {
                StatusText = line.IsFullyPaid ? paidTxt : line.PaidQty > 0.0001 ? partialTxt : unpaidTxt,
                DateText = line.SaleDate == DateTime.MinValue ? "" : line.SaleDate.ToString("dd.MM.yyyy", CultureInfo.CurrentCulture),
                SlipNo = line.TransactionId.ToString(CultureInfo.InvariantCulture),
                Name = !string.IsNullOrWhiteSpace(line.Name) ? line.Name : (line.Barcode ?? "URUN"),
                VatText = "%" + line.VatPercent.ToString(),
                SoldText = line.SoldQty.ToString("0.##", CultureInfo.CurrentCulture),
                PaidText = line.PaidQty.ToString("0.##", CultureInfo.CurrentCulture),
                RemainText = line.RemainQty.ToString("0.##", CultureInfo.CurrentCulture),
                UnitText = line.UnitPrice.ToString("0.00", CultureInfo.CurrentCulture),
                RemainAmountText = line.RemainAmount.ToString("0.00", CultureInfo.CurrentCulture),
                IsFullyPaid = line.IsFullyPaid,
                RemainAmount = line.RemainAmount,
                PaidAmount = Math.Round(line.PaidQty * line.UnitPrice, 2, MidpointRounding.AwayFromZero)
            }).ToList();

            lblHint.Text = TranslateHelper.checkAndTranslate("Ürün seçerek alınan tahsilatlar burada işaretlenir. Genel tahsilat (KDV %0) ürün işaretlemez.");
            _loading = false;
            Cursor = Cursors.Arrow;
            ApplyFilter();
        }

        private void Filter_Checked(object sender, RoutedEventArgs e)
        {
            if (_loading)
                return;
            ApplyFilter();
        }

        /// <summary>
        /// Tolerates null controls and a null list, because it can be reached before every named
        /// element is assigned. With no radio button checked it shows all rows.
        /// </summary>
        private void ApplyFilter()
        {
            if (dgRows == null || _all == null)
                return;
            IEnumerable<CariProductStatusRowVm> q = _all;
            if (rbUnpaid != null && rbUnpaid.IsChecked == true)
                q = _all.Where(r => !r.IsFullyPaid);
            else if (rbPaid != null && rbPaid.IsChecked == true)
                q = _all.Where(r => r.PaidAmount > 0.0001 || r.IsFullyPaid);

            var list = q.ToList();
            dgRows.ItemsSource = list;
            // The Paid view sums paid amounts, while Unpaid and All sum remaining amounts. A
            // partial row with 30 paid and 20 remaining adds 20 under Unpaid and 30 under Paid.
            double sum = rbPaid != null && rbPaid.IsChecked == true
                ? list.Sum(r => r.PaidAmount)
                : list.Sum(r => r.RemainAmount);
            txtSum.Text = sum.ToString("0.00", CultureInfo.CurrentCulture) + " ₺";
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Escape just closes the window, because this window sets no dialog result.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }
    }
}
