/*
 * Lets the user pick an account from a searchable WPF grid and returns the choice to WinForms
 * callers. RefreshGrid reloads the rows from GetAccountsReport using the title and phone filters,
 * and flags each row as over limit or blocked. The search button, F5, and closing the new-account
 * window all rerun it. Picking by button, double click or F1 stores the selected row's name and id
 * and closes with a true result, which ShowPickDialogFromWinForms copies into its out parameters.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Forms.Integration;
using MelsaFen.Component.SaleOnCreditPages;
using MelsaFen.utils;

namespace MelsaFen.Component.InvoicePages
{
    public partial class WpfFindCompaniesWindow : Window
    {
        /// <summary>
        /// Set only by BtnPick_Click, so it is meaningful only after the dialog returned true.
        /// </summary>
        public string SelectedTitle { get; private set; }
        public int SelectedCompanyId { get; private set; }

        private readonly DBOperations _dbo = new DBOperations();
        /// <summary>
        /// Bound to the grid once in the constructor; RefreshGrid clears and refills it, so the
        /// grid updates without rebinding.
        /// </summary>
        private readonly ObservableCollection<CompanyPickVm> _rows = new ObservableCollection<CompanyPickVm>();

        public WpfFindCompaniesWindow()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            MainGrid.ItemsSource = _rows;
            Loaded += (_, __) =>
            {
                WpfWindowPlacementHelper.FitToWorkArea(this);
                RefreshGrid();
            };
        }

        private void RefreshGrid()
        {
            _rows.Clear();
            // Null filter text is sent as an empty string.
            var list = _dbo.GetAccountsReport(2, TxtFilterTitle.Text ?? "", -1, TxtFilterPhone.Text ?? "", -1);
            foreach (var q in list.ToArray())
            {
                // A row is over limit only when it has a positive limit and the balance exceeds
                // it. Limit 1000 with balance 1200 is flagged, and a limit of 0 is never flagged.
                // A row is blocked when its status equals 2.
                _rows.Add(new CompanyPickVm
                {
                    Id = q.ID,
                    Name = q.NAME ?? "",
                    Phone = q.PHONE ?? "",
                    LimitText = q.LIMIT.ToString("0.00"),
                    StatusText = q.STATUS.ToString(),
                    BalanceText = q.ACCOUNTHISTORYPRICE.ToString("0.00"),
                    IsOverLimit = q.LIMIT > 0 && q.ACCOUNTHISTORYPRICE > q.LIMIT,
                    IsBlocked = q.STATUS == 2
                });
            }
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid();
        }

        private void BtnPick_Click(object sender, RoutedEventArgs e)
        {
            // With no row selected, nothing is stored, a warning is shown, and the window stays
            // open.
            if (MainGrid.SelectedItem is CompanyPickVm vm)
            {
                SelectedTitle = vm.Name;
                SelectedCompanyId = vm.Id;
                DialogResult = true;
                Close();
                return;
            }
            ThemedMessageBox.Show(this,
                TranslateHelper.checkAndTranslate("Listeden bir seçim yapmanız gerekmektedir!"),
                TranslateHelper.checkAndTranslate("Uyarı!"),
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void BtnNewAccount_Click(object sender, RoutedEventArgs e)
        {
            // Passes the selected row's id to the account window, or -1 when nothing is selected.
            int id = -1;
            if (MainGrid.SelectedItem is CompanyPickVm vm)
                id = vm.Id;
            var win = new WpfNewAccountWindow(id) { Owner = this };
            win.ShowDialog();
            // Reloads after the account window closes, whatever its result, so new or edited
            // accounts appear in the list.
            RefreshGrid();
        }

        private void MainGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            BtnPick_Click(sender, e);
        }

        /// <summary>
        /// Shortcuts: Escape cancels, F1 picks, F2 opens the account window and F5 reloads. Each
        /// one marks the key as handled.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                BtnCancel_Click(sender, e);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.F1)
            {
                BtnPick_Click(sender, e);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.F2)
            {
                BtnNewAccount_Click(sender, e);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.F5)
            {
                RefreshGrid();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The out values stay null and 0 unless the user confirmed a pick. The owner handle and
        /// keyboard interop let the modal WPF window sit above a WinForms window and receive its
        /// keys.
        /// </summary>
        public static bool ShowPickDialogFromWinForms(
            System.Windows.Forms.IWin32Window winFormsOwner,
            out string selectedTitle,
            out int selectedCompanyId)
        {
            selectedTitle = null;
            selectedCompanyId = 0;
            var w = new WpfFindCompaniesWindow();
            if (winFormsOwner != null && winFormsOwner.Handle != IntPtr.Zero)
            {
                var iw = new WindowInteropHelper(w);
                iw.Owner = winFormsOwner.Handle;
            }
            ElementHost.EnableModelessKeyboardInterop(w);
            bool? r = w.ShowDialog();
            if (r != true)
                return false;
            selectedTitle = w.SelectedTitle;
            selectedCompanyId = w.SelectedCompanyId;
            return true;
        }
    }

    /// <summary>WPF tablosu için satır nesnesi.</summary>
    internal class CompanyPickVm
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string LimitText { get; set; }
        public string StatusText { get; set; }
        public string BalanceText { get; set; }
        public bool IsOverLimit { get; set; }
        public bool IsBlocked { get; set; }
    }
}
