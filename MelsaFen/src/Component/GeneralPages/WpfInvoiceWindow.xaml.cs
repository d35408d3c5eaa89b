/*
 * Lists invoices in a grid, filters them by invoice number and owner text, and opens the windows
 * that create, edit or send them. RefreshList rebuilds the shared _rows collection and the footer
 * totals from either HqBranchCatalog or DBOperations, depending on _hq.IsGeneral. The two filter
 * fields feed that query and are changed only by ApplySearchFilters. New-invoice, edit, proforma
 * and e-invoice actions all first pass _hq.RequireSpecificBranch. Create and edit then hide this
 * window and show WpfAddInvoiceWindow modelessly with this window as owner. Proforma opens as a
 * modal dialog. Escape and F1–F4 map onto the same actions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelsaFen.Business;
using MelsaFen.Component.InvoicePages;
using MelsaFen.Data;
using MelsaFen.DesktopClient;
using MelsaFen.utils;
using ComboBox = System.Windows.Controls.ComboBox;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfInvoiceWindow : Window
    {
        /// <summary>
        /// One DBOperations instance serves both the branch-local invoice list and the detail
        /// lookup done before editing.
        /// </summary>
        private readonly DBOperations _dbo = new DBOperations();
        /// <summary>
        /// Bound once as MainGrid.ItemsSource in the constructor; RefreshList clears and refills it
        /// in place, so the grid follows without rebinding.
        /// </summary>
        private readonly ObservableCollection<InvoiceListRow> _rows = new ObservableCollection<InvoiceListRow>();

        /// <summary>
        /// An empty string means no filter on invoice number; both filter fields go unchanged into
        /// whichever list query RefreshList picks.
        /// </summary>
        private string _filterInvoiceId = "";
        private string _filterCompanyName = "";
        /// <summary>
        /// IsGeneral on this object chooses the all-branches query, and RequireSpecificBranch gates
        /// the actions; Attach in Loaded hands it the branch combo, panel, column, button and
        /// RefreshList.
        /// </summary>
        private readonly HqBranchSelector _hq = new HqBranchSelector();

        public WpfInvoiceWindow()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            // Lets keyboard input reach this WPF window when it runs modelessly alongside a
            // WinForms message loop.
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop((Window)this);
            MainGrid.ItemsSource = _rows;
            // Reapply runs on every activation of this window and ClearOverride once it closes.
            Activated += (_, __) => _hq.Reapply();
            Closed += (_, __) => _hq.ClearOverride();
            Loaded += (_, __) =>
            {
                WpfWatermark.Attach(TxtInvoiceNo, "Fatura no");
                WpfWatermark.Attach(TxtOwnerName, "Sahip");
                // RefreshList is passed to _hq as a callback, and Attach runs before the first
                // load below.
                _hq.Attach(cmbBranch, pnlBranchSelect, colBranch, "Genel faturalar", RefreshList, btnAddBranch);
                // Errors from the first load are logged and shown in a message box instead of
                // escaping the Loaded event.
                try
                {
                    RefreshList();
                }
                catch (Exception ex)
                {
                    Logger.Error("WpfInvoiceWindow.RefreshList", ex.Message);
                    ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Fatura listesi yüklenirken hata oluştu.") + "\n\n" + ex.Message,
                        TranslateHelper.checkAndTranslate("Hata"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            };
        }

        /// <summary>Fatura listesini dışarıdan yeniler.</summary>
        public void RefreshInvoiceListFromChild() => RefreshList();

        /// <summary>
        /// Rebuilds rows and totals from scratch. Each amount is PRICE − DISCOUNT + KDV, negated
        /// when INVOICETYPE is 1: 100 − 10 + 18 gives 108.00, or -108.00 for type 1. Exceptions
        /// propagate: the Loaded handler and ApplySearchFilters catch them, but
        /// RefreshInvoiceListFromChild does not.
        /// </summary>
        private void RefreshList()
        {
            int c = 0;
            double total = 0, kdv = 0, qty = 0;
            // Rows are cleared before querying, so if the query throws, the grid stays empty while
            // the footer keeps its previous values.
            _rows.Clear();
            List<ReportInvoices> list = _hq.IsGeneral
                ? HqBranchCatalog.GetInvoicesAll(_filterInvoiceId, _filterCompanyName)
                : _dbo.GetInvoices(_filterInvoiceId, _filterCompanyName);
            foreach (ReportInvoices dr in list.ToArray())
            {
                string amount;
                if (dr.INVOICETYPE == 1)
                    amount = ((double)(dr.PRICE - dr.DISCOUNT + dr.KDV) * -1).ToString("0.00");
                else
                    amount = ((double)(dr.PRICE - dr.DISCOUNT + dr.KDV)).ToString("0.00");
                // TimestampText is formatted as dd.MM.yyyy HH:mm:ss; BranchName is copied as the
                // query returns it.
                _rows.Add(new InvoiceListRow
                {
                    Id = dr.ID,
                    InvoiceNo = dr.INVOICENO,
                    OwnerName = dr.OWNERNAME,
                    TimestampText = ((DateTime)dr.TIMESTAMP).ToString("dd.MM.yyyy HH:mm:ss"),
                    Quantity = dr.QUANTITY,
                    AmountText = amount,
                    InvoiceType = dr.INVOICETYPE,
                    BranchName = dr.BranchName
                });
                c++;
                // KDV and quantity are summed without the type-1 sign flip, while total adds the
                // same signed amount the row shows.
                kdv += (double)dr.KDV;
                if (dr.INVOICETYPE == 1)
                    total += (double)(dr.PRICE - dr.DISCOUNT + dr.KDV) * -1;
                else
                    total += (double)(dr.PRICE - dr.DISCOUNT + dr.KDV);
                qty += dr.QUANTITY;
            }
            // Count and quantity are shown as whole numbers, KDV and total with two decimals.
            RunInvCount.Text = c.ToString("0");
            RunQty.Text = qty.ToString("0");
            RunKdv.Text = kdv.ToString("0.00");
            RunTotal.Text = total.ToString("0.00");
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e) => ApplySearchFilters();

        /// <summary>
        /// Reads both boxes through WpfWatermark.GetActualText and trims them. A blank box clears
        /// its filter and a filled one sets it, so both filters are replaced on every search before
        /// the list reloads.
        /// </summary>
        private void ApplySearchFilters()
        {
            string aidx = WpfWatermark.GetActualText(TxtInvoiceNo).Trim();
            string aidu = WpfWatermark.GetActualText(TxtOwnerName).Trim();
            if (!string.IsNullOrWhiteSpace(aidu) && !string.IsNullOrWhiteSpace(aidx))
            {
                _filterInvoiceId = aidx;
                _filterCompanyName = aidu;
            }
            else if (string.IsNullOrWhiteSpace(aidu) && !string.IsNullOrWhiteSpace(aidx))
            {
                _filterInvoiceId = aidx;
                _filterCompanyName = "";
            }
            else if (!string.IsNullOrWhiteSpace(aidu) && string.IsNullOrWhiteSpace(aidx))
            {
                _filterCompanyName = aidu;
                _filterInvoiceId = "";
            }
            else
            {
                _filterInvoiceId = "";
                _filterCompanyName = "";
            }
            try
            {
                RefreshList();
            }
            catch (Exception ex)
            {
                Logger.Error("WpfInvoiceWindow.RefreshList", ex.Message);
                ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Fatura listesi yüklenirken hata oluştu.") + "\n\n" + ex.Message,
                    TranslateHelper.checkAndTranslate("Hata"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnNew_Click(object sender, RoutedEventArgs e) => OpenNewInvoiceFlow();

        private void BtnProforma_Click(object sender, RoutedEventArgs e)
        {
            // Stops here when RequireSpecificBranch returns false; the same gate guards e-invoice,
            // new invoice and edit.
            if (!_hq.RequireSpecificBranch(this)) return;
            try
            {
                // Modal, with this window as owner; the list is not refreshed after it closes.
                var w = new WpfProformaInvoiceWindow { Owner = this };
                w.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.Error("WpfInvoice.Proforma", ex.ToString());
                ThemedMessageBox.Show(this, "Proforma ekranı açılamadı.\n\n" + ex.Message,
                    "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnEFatura_Click(object sender, RoutedEventArgs e)
        {
            if (!_hq.RequireSpecificBranch(this)) return;
            try
            {
                WpfEFaturaWindow.ShowDialogFromOwner(this);
            }
            catch (Exception ex)
            {
                Logger.Error("WpfInvoice.EFatura", ex.Message);
                ThemedMessageBox.Show(this, "E-Fatura ekranı açılamadı.\n\n" + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Asks for a type first; a cancelled dialog or a negative ResultKind ends the flow. Kinds
        /// 0 and 1 open WpfAddInvoiceWindow with that type, while 2 goes through OpenAddEInvoice,
        /// which passes type 2.
        /// </summary>
        private void OpenNewInvoiceFlow()
        {
            if (!_hq.RequireSpecificBranch(this)) return;
            var dlg = new WpfChooseInvoiceTypeWindow { Owner = this };
            if (dlg.ShowDialog() != true || dlg.ResultKind < 0)
                return;
            if (dlg.ResultKind == 0)
                OpenAddInvoice(0);
            else if (dlg.ResultKind == 1)
                OpenAddInvoice(1);
            else if (dlg.ResultKind == 2)
                OpenAddEInvoice();
        }

        private void OpenAddInvoice(int type)
        {
            // Nothing opens when TerminalGuard.Block returns true.
            if (MelsaFen.DataAccess.TerminalGuard.Block(null, "Mal kabul / fatura kaydı.")) return;
            // A second argument of 0 is used for a new invoice; TryOpenEdit passes the selected
            // invoice Id there instead.
            var w = new WpfAddInvoiceWindow(type, 0);
            w.Owner = this;
            // This window hides instead of waiting, because the child is modeless. Nothing here
            // reloads the list when the child closes; RefreshInvoiceListFromChild is the public
            // entry for that.
            Hide();
            w.Show();
        }

        private void OpenAddEInvoice()
        {
            // Works like OpenAddInvoice with type 2, but under its own TerminalGuard.Block check.
            if (MelsaFen.DataAccess.TerminalGuard.Block(null, "E-fatura / mal kabul.")) return;
            var w = new WpfAddInvoiceWindow(2, 0);
            w.Owner = this;
            Hide();
            w.Show();
        }

        private void MainGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e) => TryOpenEdit();

        private void MenuEdit_Click(object sender, RoutedEventArgs e) => TryOpenEdit();

        /// <summary>
        /// Needs a specific branch and a selected row. The window type comes from the first detail
        /// row's INVOICETYPE, not from the list row.
        /// </summary>
        private void TryOpenEdit()
        {
            if (!_hq.RequireSpecificBranch(this)) return;
            var row = MainGrid.SelectedItem as InvoiceListRow;
            if (row == null)
                return;
            try
            {
                var rows = _dbo.GetInvoiceDetails(row.Id);
                // A null or empty detail list shows a warning and opens nothing, so rows[0] below
                // always exists.
                if (rows == null || rows.Count == 0)
                {
                    ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Bu fatura için satır bulunamadı veya veri okunamadı."),
                        TranslateHelper.checkAndTranslate("Uyarı"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                var w = new WpfAddInvoiceWindow(rows[0].INVOICETYPE, row.Id);
                w.Owner = this;
                Hide();
                w.Show();
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the user sees a generic text without it.
                Logger.Error("WpfInvoice:Edit", ex.Message);
                ThemedMessageBox.Show(this, "Düzenleme ekranı açılırken hata oluştu.", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Escape closes, F1 starts a new invoice, F2 searches, F3 opens e-invoice and F4 opens
        /// proforma. Each key is marked handled so the focused control doesn't also receive it.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
                return;
            }
            if (e.Key == Key.F1)
            {
                OpenNewInvoiceFlow();
                e.Handled = true;
                return;
            }
            if (e.Key == Key.F2)
            {
                ApplySearchFilters();
                e.Handled = true;
                return;
            }
            if (e.Key == Key.F3)
            {
                BtnEFatura_Click(sender, e);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.F4)
            {
                BtnProforma_Click(sender, e);
                e.Handled = true;
            }
        }
    }
}
