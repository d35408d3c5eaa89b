/*
 * Shows a modal WPF picker that lists credit accounts filtered by name and phone, colours each row
 * by blocked status or limit overrun, and hands the chosen account id back to the caller. Callers
 * open it through the static ShowDialog helpers, which build the window, attach a WinForms or WPF
 * owner, and copy SelectedAccountId into the out parameter only when the dialog returns true.
 * Window_Loaded sets translated texts and grid columns, then RefreshGrid queries DBOperations and
 * rebuilds the row list. The search and new-account actions also call RefreshGrid, and
 * PreviewKeyDown maps function keys onto the same button handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Windows.Forms.Integration;
using MelsaFen.Business;
using MelsaFen.Component.GeneralPages;
using MelsaFen.utils;
using MelsaFen.Props;

namespace MelsaFen.Component.SaleOnCreditPages
{
    public partial class WpfOnCreditAddWindow : Window
    {
        /// <summary>
        /// Cart total from the caller; BtnAddSale_Click uses it only to refuse a sale when it is
        /// exactly zero.
        /// </summary>
        private readonly double _totalPriceOnCreditPage;
        private readonly DBOperations _dbo = new DBOperations();

        /// <summary>
        /// Passed unchanged as the first argument of GetAccountsReport in RefreshGrid.
        /// </summary>
        private const int FilteredType = 1;

        /// <summary>
        /// Stays -1 unless BtnAddSale_Click passes all its checks, which sets it just before
        /// DialogResult becomes true.
        /// </summary>
        public int SelectedAccountId { get; private set; }

        public WpfOnCreditAddWindow(double totalPrice)
        {
            _totalPriceOnCreditPage = totalPrice;
            SelectedAccountId = -1;

            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            Loaded += (_, __) => WpfWindowPlacementHelper.FitToWorkArea(this, 0.94, 0.92);
            // Lets keyboard input reach this WPF window when it runs from a WinForms message loop,
            // so the function-key shortcuts still work.
            ElementHost.EnableModelessKeyboardInterop(this);
        }

        public static bool? ShowDialogFromWinForms(System.Windows.Forms.IWin32Window winFormsOwner, double totalPrice)
        {
            return ShowDialogFromWinForms(winFormsOwner, totalPrice, out _);
        }

        public static bool? ShowDialogFromWinForms(System.Windows.Forms.IWin32Window winFormsOwner, double totalPrice, out int accountId)
        {
            // Cancel, Escape and a closed window (null result) all leave the caller with -1.
            accountId = -1;
            var w = new WpfOnCreditAddWindow(totalPrice);
            if (winFormsOwner != null && winFormsOwner.Handle != IntPtr.Zero)
            {
                // The helper is not kept, but setting Owner to the native handle keeps the dialog
                // above the WinForms form; a null or zero handle shows it unowned.
                var helper = new WindowInteropHelper(w) { Owner = winFormsOwner.Handle };
            }
            var result = w.ShowDialog();
            // Only BtnAddSale_Click sets DialogResult to true, so this is the only path that
            // reports an id.
            if (result == true)
                accountId = w.SelectedAccountId;
            return result;
        }

        public static bool? ShowDialogWithWpfOwner(Window wpfOwner, double totalPrice)
        {
            return ShowDialogWithWpfOwner(wpfOwner, totalPrice, out _);
        }

        public static bool? ShowDialogWithWpfOwner(Window wpfOwner, double totalPrice, out int accountId)
        {
            accountId = -1;
            var w = new WpfOnCreditAddWindow(totalPrice);
            // A null owner shows the dialog without an owner.
            if (wpfOwner != null)
                w.Owner = wpfOwner;
            var result = w.ShowDialog();
            if (result == true)
                accountId = w.SelectedAccountId;
            return result;
        }

        private System.Windows.Forms.IWin32Window Win32Owner()
        {
            var helper = new WindowInteropHelper(this);
            // EnsureHandle creates the native handle even if the window is not shown yet, so the
            // owner passed on is never zero.
            if (helper.Handle == IntPtr.Zero)
                helper.EnsureHandle();
            // NativeWindow.FromHandle returns null for a handle that WinForms has not wrapped,
            // which is the usual case for a WPF window, so the small wrapper below is the
            // fallback.
            return (System.Windows.Forms.IWin32Window)System.Windows.Forms.NativeWindow.FromHandle(helper.Handle) ?? new Win32HandleOwner(helper.Handle);
        }

        private sealed class Win32HandleOwner : System.Windows.Forms.IWin32Window
        {
            public Win32HandleOwner(IntPtr handle) { Handle = handle; }
            public IntPtr Handle { get; }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = TranslateHelper.checkAndTranslate("Müşteri Bul");
            txtTitle.Text = TranslateHelper.checkAndTranslate("Müşteri Bul");

            grpFilter.Header = TranslateHelper.checkAndTranslate("Filtreleme");
            txtFilterName.ToolTip = TranslateHelper.checkAndTranslate("Ünvan");
            txtFilterPhone.ToolTip = TranslateHelper.checkAndTranslate("Telefon");

            // A watermark failure is only logged, so the buttons and grid below are still set up.
            try
            {
                WpfWatermark.Attach(txtFilterName, TranslateHelper.checkAndTranslate("Ad, soyad veya ünvan ara"));
                WpfWatermark.Attach(txtFilterPhone, TranslateHelper.checkAndTranslate("Telefon (5XXXXXXXXX)"));
            }
            catch (Exception ex)
            {
                Logger.Error("WpfOnCreditAddWindow:WatermarkAttach", ex.Message);
            }

            btnSearch.Content = TranslateHelper.checkAndTranslate("Bul [F5]");
            btnCancel.Content = TranslateHelper.checkAndTranslate("İptal");
            btnAddSale.Content = TranslateHelper.checkAndTranslate("Satış [F1]");
            btnNewAccount.Content = TranslateHelper.checkAndTranslate("Yeni Cari [F2]");
            btnPayment.Content = TranslateHelper.checkAndTranslate("Ödeme [F3]");

            // FindResource throws if the style key is missing, unlike the TryFindResource lookups
            // in RefreshGrid.
            var cellStyle = (Style)FindResource("OcGridText");

            // Replaces any columns from XAML with these three, each bound to a property of
            // OnCreditPickRowVm.
            dgAccounts.Columns.Clear();
            dgAccounts.Columns.Add(new DataGridTextColumn { Header = TranslateHelper.checkAndTranslate("CARİ KOD"), Binding = new System.Windows.Data.Binding("Id"), Width = 100, ElementStyle = cellStyle });
            dgAccounts.Columns.Add(new DataGridTextColumn { Header = TranslateHelper.checkAndTranslate("ÜNVANI"), Binding = new System.Windows.Data.Binding("Name"), Width = new DataGridLength(1, DataGridLengthUnitType.Star), ElementStyle = cellStyle });
            dgAccounts.Columns.Add(new DataGridTextColumn { Header = TranslateHelper.checkAndTranslate("TELEFONU"), Binding = new System.Windows.Data.Binding("Phone"), Width = new DataGridLength(1, DataGridLengthUnitType.Star), ElementStyle = cellStyle });

            RefreshGrid();
            dgAccounts.Focus();
        }

        private void RefreshGrid()
        {
            // Empty filter text is passed as an empty string rather than null.
            var name = txtFilterName?.Text ?? "";
            var phone = txtFilterPhone?.Text ?? "";
            // Falls back from SurfaceBgBrush to BaseBgBrush, then to white, when a theme lacks the
            // brush.
            var defaultRowBg = TryFindResource("SurfaceBgBrush") as Brush
                ?? TryFindResource("BaseBgBrush") as Brush
                ?? Brushes.White;
            var defaultRowFg = TryFindResource("TextPrimaryBrush") as Brush ?? Brushes.White;
            var rows = new List<OnCreditPickRowVm>();
            // ToArray takes a snapshot of the report before the rows are built.
            foreach (var a in _dbo.GetAccountsReport(FilteredType, name, -1, phone, -1).ToArray())
            {
                Brush rowBg = defaultRowBg;
                // Status 2 wins over the limit check, and a limit of zero or less disables it.
                // LIMIT 1000 with history 1200 gets the warning brush; LIMIT 0 with history 5000
                // keeps the default.
                if (a.STATUS == 2)
                    rowBg = TryFindResource("CreditRowBlockedBgBrush") as Brush ?? defaultRowBg;
                else if (a.LIMIT > 0 && a.ACCOUNTHISTORYPRICE > a.LIMIT)
                    rowBg = TryFindResource("CreditRowLimitWarningBgBrush") as Brush ?? defaultRowBg;

                rows.Add(new OnCreditPickRowVm
                {
                    Id = a.ID,
                    Name = a.NAME ?? "",
                    Phone = a.PHONE ?? "",
                    Limit = a.LIMIT,
                    Status = a.STATUS,
                    HistoryPrice = a.ACCOUNTHISTORYPRICE,
                    RowBackground = rowBg,
                    RowForeground = WpfToolWindowTheme.ContrastingForegroundForBrush(rowBg) ?? defaultRowFg
                });
            }

            // A new list is assigned each time, so any previous selection is lost after a refresh.
            dgAccounts.ItemsSource = rows;
        }

        /// <summary>
        /// Null when no row is selected.
        /// </summary>
        private OnCreditPickRowVm SelectedRow => dgAccounts.SelectedItem as OnCreditPickRowVm;

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid();
            dgAccounts.Focus();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void BtnAddSale_Click(object sender, RoutedEventArgs e)
        {
            // An exact comparison, so only a total of precisely 0 is blocked.
            if (_totalPriceOnCreditPage == 0)
            {
                ThemedMessageBox.Show(this, string.Format(TranslateHelper.checkAndTranslate("Sepette ürün yok. Lütfen girilen tutarı kontrol edin!")), string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var row = SelectedRow;
            if (row == null)
            {
                ThemedMessageBox.Show(this, string.Format(TranslateHelper.checkAndTranslate("Lütfen listeden müşteri seçiniz! Müşteri eklemek için Ekle ye basabilirsiniz.")), string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButton.OK, MessageBoxImage.Warning);
                dgAccounts.Focus();
                return;
            }

            // A blocked account needs an explicit Yes; any other answer leaves the dialog open.
            if (row.Status == 2)
            {
                if (ThemedMessageBox.Show(this, $"\n\n{string.Format(TranslateHelper.checkAndTranslate("Bu kişi pasif durumunda. Cari eklemek istediğinize emin misiniz?"))}", string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                    return;
            }

            var historyPrice = row.HistoryPrice;
            var limit = row.Limit;
            // Same rule as the row colouring: with LIMIT 500 and history 650 the user must
            // confirm, and with LIMIT 0 no prompt appears.
            if (limit > 0 && historyPrice > limit && ThemedMessageBox.Show(this, $"\n\n{string.Format(TranslateHelper.checkAndTranslate("Bu kişi işlem limitini aşmış durumunda. Cari eklemek istediğinize emin misiniz?"))}", string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;

            // Set before DialogResult, because the ShowDialog helpers read it once the dialog
            // returns true.
            SelectedAccountId = row.Id;
            DialogResult = true;
            Close();
        }

        private void BtnNewAccount_Click(object sender, RoutedEventArgs e)
        {
            // Sends -1 when nothing is selected, and converts this window to a WinForms owner
            // because that dialog expects one.
            var selectedId = SelectedRow?.Id ?? -1;
            WpfNewAccountWindow.ShowDialogFromWinForms(Win32Owner(), selectedId);
            // Reloads the grid so a newly created account appears straight away.
            RefreshGrid();
            dgAccounts.Focus();
        }

        private void BtnPayment_Click(object sender, RoutedEventArgs e)
        {
            var row = SelectedRow;
            if (row == null)
            {
                ThemedMessageBox.Show(this, string.Format(TranslateHelper.checkAndTranslate("Lütfen listeden müşteri seçiniz!")), string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButton.OK, MessageBoxImage.Warning);
                dgAccounts.Focus();
                return;
            }

            // The payment window is owned by this one. The grid is not refreshed afterwards, so
            // row colours keep their earlier values until the next search.
            var wnd = new WpfAddAccountHistoryWindow(row.Id, 1, -1, DateTime.Now, 2, -1, "", "") { Owner = this };
            wnd.ShowDialog();
            dgAccounts.Focus();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so Alt
            // combinations trigger the same shortcuts.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            switch (key)
            {
                case Key.Escape:
                    // The handlers ignore sender and args, so null is passed; Handled stops the
                    // key from reaching other controls.
                    BtnCancel_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.F1:
                    BtnAddSale_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.F2:
                    BtnNewAccount_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.F3:
                    BtnPayment_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.F5:
                    BtnSearch_Click(null, null);
                    e.Handled = true;
                    break;
            }
        }

    }
}
