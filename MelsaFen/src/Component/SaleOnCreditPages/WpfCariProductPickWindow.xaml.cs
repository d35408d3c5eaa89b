/*
 * Shows an account's product sale lines that still have a remaining quantity and lets the user
 * tick the ones to be paid. On load it fetches the ledger on a worker thread, turns each line into
 * a selectable row and subscribes to that row's change notifications. Each selection change
 * recalculates the rounded total. On OK the selected rows are copied into SelectedLines and the
 * dialog returns true. The caller reads SelectedLines and SelectedTotal only after a true
 * DialogResult. The OK, select-all and clear actions are ignored while the busy flag is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MelsaFen.Business;
using MelsaFen.utils;
using static MelsaFen.utils.OdealIntegrationHelper;

namespace MelsaFen.Component.SaleOnCreditPages
{
    public partial class WpfCariProductPickWindow : Window
    {
        private readonly int _accountId;
        /// <summary>
        /// Set by SetBusy while the ledger loads, so that button and key handlers do nothing until
        /// the rows are in place.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// Stays null unless OK succeeds, so a caller must check DialogResult before reading it.
        /// </summary>
        public List<OdealCariSaleLine> SelectedLines { get; private set; }
        public double SelectedTotal { get; private set; }

        /// <summary>
        /// Bound to the grid before loading starts, so rows added later appear without reassigning
        /// ItemsSource.
        /// </summary>
        private readonly ObservableCollection<CariProductPickRowVm> _rows = new ObservableCollection<CariProductPickRowVm>();

        public WpfCariProductPickWindow(DBOperations dbo, int accountId)
        {
            _accountId = accountId;
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);
        }

        /// <summary>
        /// Runs in a fixed order: it translates the captions, marks the window busy, loads the
        /// ledger, fills the rows, updates the total and then clears the busy state.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WpfWindowPlacementHelper.FitToWorkArea(this, 0.94, 0.92);
            Title = TranslateHelper.checkAndTranslate("Ürün Seçerek Ödeme");
            lblHint.Text = TranslateHelper.checkAndTranslate("Ürünler yükleniyor…");
            lblTotalCaption.Text = TranslateHelper.checkAndTranslate("Seçilen tutar");
            btnSelectAll.Content = TranslateHelper.checkAndTranslate("Tümünü Seç");
            btnClear.Content = TranslateHelper.checkAndTranslate("Temizle");
            btnCancel.Content = TranslateHelper.checkAndTranslate("İptal");
            btnOk.Content = TranslateHelper.checkAndTranslate("Tamam");
            dgProducts.ItemsSource = _rows;

            SetBusy(true);
            // Copies the field into a local so the worker-thread lambda captures a plain value.
            int accountId = _accountId;
            List<CariProductPaymentStore.LedgerLine> ledger = null;
            try
            {
                // ConfigureAwait(true) resumes on the UI thread, which the following code needs
                // because it touches _rows and controls.
                ledger = await System.Threading.Tasks.Task.Run(
                    () => CariProductPaymentStore.LoadProductLedger(accountId, true)).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // A load failure is logged and treated as an empty ledger, so the user ends up
                // seeing the no-products message instead of an exception.
                Logger.Error("WpfCariProductPickWindow", ex.Message);
                ledger = new List<CariProductPaymentStore.LedgerLine>();
            }

            // If the window was closed while the load ran, it stops here without touching
            // controls.
            if (!IsLoaded)
                return;

            _rows.Clear();
            foreach (var line in ledger ?? Enumerable.Empty<CariProductPaymentStore.LedgerLine>())
            {
                // A minimum date becomes an empty date cell; a blank name falls back to the
                // barcode, and to "URUN" when the barcode is null too. Quantity is the remaining
                // quantity, not the sold one.
                var row = new CariProductPickRowVm
                {
                    IsSelected = false,
                    TransactionId = line.TransactionId,
                    SlipNo = line.TransactionId.ToString(CultureInfo.InvariantCulture),
                    SaleDate = line.SaleDate == DateTime.MinValue ? "" : line.SaleDate.ToString("dd.MM.yyyy", CultureInfo.CurrentCulture),
                    Barcode = line.Barcode ?? "",
                    Name = !string.IsNullOrWhiteSpace(line.Name) ? line.Name : (line.Barcode ?? "URUN"),
                    Quantity = line.RemainQty,
                    UnitGrossPrice = line.UnitPrice,
                    VatPercent = line.VatPercent
                };
                // The subscription is what keeps the total in step with ticking and unticking
                // rows.
                row.PropertyChanged += Row_PropertyChanged;
                _rows.Add(row);
            }

            lblHint.Text = TranslateHelper.checkAndTranslate(
                "Yalnızca henüz tahsil edilmemiş ürünler listelenir. Seçilen tutar tahsilata yazılır; Ödeal fişinde KDV’ler görünür.");
            RefreshTotal();
            SetBusy(false);

            if (_rows.Count == 0)
            {
                ThemedMessageBox.Show(
                    this,
                    TranslateHelper.checkAndTranslate("Ödenmemiş cari ürün bulunamadı. Tüm ürünler tahsil edilmiş olabilir veya satış fişi bağlı değil."),
                    TranslateHelper.checkAndTranslate("Bilgi"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Cancel is left enabled, so the user can still leave while loading.
        /// </summary>
        private void SetBusy(bool busy)
        {
            _loading = busy;
            btnOk.IsEnabled = !busy;
            btnSelectAll.IsEnabled = !busy;
            btnClear.IsEnabled = !busy;
            Cursor = busy ? Cursors.Wait : Cursors.Arrow;
        }

        private void Row_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CariProductPickRowVm.IsSelected))
                RefreshTotal();
        }

        /// <summary>
        /// Sums LineTotal over the selected rows and rounds away from zero: rows of 0.125 and 1
        /// give 1.125, which becomes 1.13.
        /// </summary>
        private void RefreshTotal()
        {
            SelectedTotal = Math.Round(_rows.Where(r => r.IsSelected).Sum(r => r.LineTotal), 2, MidpointRounding.AwayFromZero);
            txtSelectedTotal.Text = SelectedTotal.ToString("0.00", CultureInfo.CurrentCulture) + " ₺";
        }

        /// <summary>
        /// Only sets the flags; the total is updated through each row's IsSelected notification.
        /// </summary>
        private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            if (_loading)
                return;
            foreach (var r in _rows)
                r.IsSelected = true;
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            if (_loading)
                return;
            foreach (var r in _rows)
                r.IsSelected = false;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (_loading)
                return;

            var selected = _rows.Where(r => r.IsSelected).ToList();
            // Also rejects a selection whose rounded total is below 0.01, for example rows whose
            // line totals are all zero.
            if (selected.Count == 0 || SelectedTotal < 0.01)
            {
                ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Lütfen en az bir ürün seçin."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Copies only the fields a sale line needs; the display-only slip number and date are
            // dropped.
            SelectedLines = selected.Select(r => new OdealCariSaleLine
            {
                Name = r.Name,
                Barcode = r.Barcode,
                Quantity = r.Quantity,
                UnitGrossPrice = r.UnitGrossPrice,
                VatPercent = r.VatPercent,
                TransactionId = r.TransactionId
            }).ToList();

            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Escape closes with a false result even while loading. Enter goes through the same checks
        /// as the OK button.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
                Close();
                e.Handled = true;
            }
            else if (e.Key == Key.Enter && !_loading)
            {
                BtnOk_Click(sender, e);
                e.Handled = true;
            }
        }
    }
}
