/*
 * Builds a sales report window with filters for a day or a date range with times, category,
 * subcategory, brand, user, payment type, product or receipt text and, in HQ mode, a branch.
 * RefreshReport reads these controls into plain values and computes rows and totals on a
 * background task. It then fills the grid, the summary text blocks and _exportRows. Date, time,
 * date-mode and branch edits call RefreshReport, which merges overlapping calls into one rerun
 * through _reportRunning and _reportPending. Printing and deleting act on the selected grid row,
 * and export writes the last computed rows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MelsaFen.Business;
using MelsaFen.Data;
using MelsaFen.Data.utils;
using MelsaFen.utils;
using MelsaFen.Component.StockPages;

namespace MelsaFen.Component.ReportPages
{
    public partial class WpfSalesReportWindow
    {
        /// <summary>
        /// One database helper shared by every lookup, print, delete and local report call;
        /// RefreshReport also uses it inside its background task.
        /// </summary>
        private readonly DBOperations _dbo = new DBOperations();
        /// <summary>
        /// Print setting read once at load: 2 hides the print button and turns off both the button
        /// handler and the F6 shortcut.
        /// </summary>
        private int _printControl;

        /// <summary>
        /// Filter ids use -1 to mean "no filter". ResolveFilterIds rewrites them before each report
        /// run, and RefreshReport copies them into locals before going off the UI thread.
        /// </summary>
        private int _catid = -1;
        private int _subcatid = -1;
        private int _brandid = -1;
        private int _salesStatusid = -1;
        private int _userid = -1;
        /// <summary>
        /// Stays false while InitBranchSelector replaces the branch list, so the programmatic
        /// selection does not update _selectedBranchId or start a refresh.
        /// </summary>
        private bool _branchComboReady;
        /// <summary>
        /// Null or blank means the combined "all branches" view. The value is kept across
        /// InitBranchSelector rebuilds so the same branch is selected again.
        /// </summary>
        private string _selectedBranchId;

        /// <summary>
        /// Model rows from the last completed refresh, not the grid projections. Export reads from
        /// here, so it reflects the last run and not the filters currently on screen.
        /// </summary>
        private List<SalesReportRowVm> _exportRows = new List<SalesReportRowVm>();
        /// <summary>
        /// _reportRunning marks a refresh in progress. _reportPending asks that refresh to loop
        /// once more with the latest filters instead of starting a second one.
        /// </summary>
        private bool _reportRunning;
        private bool _reportPending;

        /// <summary>
        /// Item in the branch combo box. A null Id stands for the general report over all branches,
        /// and Branch holds the catalog entry for a real branch.
        /// </summary>
        private sealed class BranchPick
        {
            public string Id { get; set; }
            public string Title { get; set; }
            public DesktopClient.HqBranchEntry Branch { get; set; }

            /// <summary>
            /// Falls back to an empty string so a missing title never shows as null text in the
            /// combo box.
            /// </summary>
            public override string ToString() { return Title ?? ""; }
        }

        public WpfSalesReportWindow()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            // Lets the window receive keyboard input when it is opened modelessly from a Windows
            // Forms host.
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The combo boxes and branch list are filled and the default dates set before the date
            // handlers are hooked, so these setup assignments do not each start a report; one
            // RefreshReport runs at the end.
            _printControl = _dbo.GetPrintControl();
            if (_printControl == 2)
                btnPrint.Visibility = Visibility.Collapsed;

            LoadComboBoxes();
            InitBranchSelector();
            dpStart.SelectedDate = DateTime.Now.Date;
            // Defaults to today in single-day mode. The end picker is set to tomorrow, but it only
            // matters once range mode is chosen.
            dpEnd.SelectedDate = DateTime.Now.Date.AddDays(1);
            rbSingleDay.IsChecked = true;
            txtStartTime.Text = "00:00";
            txtEndTime.Text = "23:59";
            txtEndTimeSingle.Text = "23:59";
            txtProductOrReceipt.Text = "";

            HookDateAutoRefresh();
            SetupAdminDeleteContextMenu();
            RefreshReport();
        }

        /// <summary>
        /// Adds the delete menu only for sessions where KdvRatesAccess.CanManage is true and only
        /// outside HQ branch mode; in every other case the grid gets no context menu.
        /// </summary>
        private void SetupAdminDeleteContextMenu()
        {
            if (!KdvRatesAccess.CanManage)
                return;
            if (DesktopClient.HqBranchCatalog.IsActive)
                return;

            var menu = new ContextMenu();
            var mi = new MenuItem { Header = TranslateHelper.checkAndTranslate("Sil") };
            mi.Click += MenuDeleteSale_Click;
            menu.Items.Add(mi);
            dgReport.ContextMenu = menu;
            // A right-click normally does not change the DataGrid selection. Without this hook,
            // the delete command could act on a different, previously selected row.
            dgReport.PreviewMouseRightButtonDown += DgReport_PreviewMouseRightButtonDown;
        }

        private void DgReport_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the clicked visual, such as a cell's text block, until it reaches the
            // DataGridRow that contains it. Clicks outside any row find no row and leave the
            // selection unchanged.
            DependencyObject dep = e.OriginalSource as DependencyObject;
            while (dep != null && !(dep is DataGridRow))
                dep = VisualTreeHelper.GetParent(dep);
            if (dep is DataGridRow row)
            {
                row.IsSelected = true;
                row.Focus();
            }
        }

        private void MenuDeleteSale_Click(object sender, RoutedEventArgs e)
        {
            // Checks the permission again at click time, because the menu was built once when the
            // window loaded.
            if (!KdvRatesAccess.CanManage)
            {
                ThemedMessageBox.Show(this,
                    TranslateHelper.checkAndTranslate("Bu işlem yalnızca Admin oturumunda kullanılabilir."),
                    TranslateHelper.checkAndTranslate("Yetki"));
                return;
            }

            if (!(dgReport.SelectedItem is SalesReportGridRow row))
            {
                ThemedMessageBox.Show(this,
                    TranslateHelper.checkAndTranslate("Lütfen silmek istediğiniz işleme ait bir satır seçiniz!"),
                    TranslateHelper.checkAndTranslate("Uyarı!"));
                return;
            }

            // Rows with a transaction id of 0 or below are account collection or debt lines. They
            // have no sales transaction to delete, so the user is sent to the account screen.
            long trxId = row.TransactionId;
            if (trxId <= 0L)
            {
                ThemedMessageBox.Show(this,
                    TranslateHelper.checkAndTranslate("Cari tahsilat / borç satırları bu menüden silinemez. Cari ekranından işlem yapın."),
                    TranslateHelper.checkAndTranslate("Uyarı!"));
                return;
            }

            if (ThemedMessageBox.Show(this,
                    string.Format(TranslateHelper.checkAndTranslate("Fiş No {0} tamamen silinecek; stok miktarları geri yazılacak. Emin misiniz?"), trxId),
                    TranslateHelper.checkAndTranslate("İşlem sil"),
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;

            // Nothing is deleted unless the user answers Yes. On failure, err is added on its own
            // line only when it has text.
            if (!_dbo.DeleteSalesTransaction(trxId, out string err))
            {
                ThemedMessageBox.Show(this,
                    TranslateHelper.checkAndTranslate("İşlem silinemedi.") + (string.IsNullOrWhiteSpace(err) ? "" : "\n" + err),
                    TranslateHelper.checkAndTranslate("Hata"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }

            // The grid is refreshed before the success box opens, so the deleted receipt is
            // already gone from the list behind the dialog.
            RefreshReport();
            ThemedMessageBox.Show(this,
                TranslateHelper.checkAndTranslate("İşlem silindi."),
                TranslateHelper.checkAndTranslate("Bilgi"),
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        /// <summary>
        /// Two overloads are needed because DatePicker and TextBox raise different event-args
        /// types. HookDateAutoRefresh attaches both with one method group name.
        /// </summary>
        private void FilterDate_Changed(object sender, SelectionChangedEventArgs e) => RefreshReport();

        private void FilterDate_Changed(object sender, TextChangedEventArgs e) => RefreshReport();

        /// <summary>
        /// Each combo box starts with a Key -1 "all" entry, so index 0 always means no filter.
        /// ResolveFilterIds treats -1 (and any non-positive key) that way.
        /// </summary>
        private void LoadComboBoxes()
        {
            string allCats = TranslateHelper.checkAndTranslate("Tüm kategoriler");
            string allSubs = TranslateHelper.checkAndTranslate("Tüm alt kategoriler");
            string allBrands = TranslateHelper.checkAndTranslate("Tüm markalar");
            string allUsers = TranslateHelper.checkAndTranslate("KULLANICILAR");

            var catItems = new List<WpfKeyValueComboItem>
            {
                new WpfKeyValueComboItem { Key = -1, Value = allCats }
            };
            // A null category list becomes an empty one. Categories with no name show as "#" plus
            // their id, for example "#12", so they can still be picked.
            catItems.AddRange((_dbo.GetAllCategories(null, true) ?? new List<CATDIMENSION>())
                .Select(x => new WpfKeyValueComboItem
                {
                    Key = x.CATID,
                    Value = string.IsNullOrEmpty(x.NAME) ? "#" + x.CATID : x.NAME
                }));
            cmbCategory.ItemsSource = catItems;
            cmbCategory.DisplayMemberPath = nameof(WpfKeyValueComboItem.Value);
            cmbCategory.SelectedValuePath = nameof(WpfKeyValueComboItem.Key);

            brandSearch.Configure(allBrands, true, 60, "Marka yazarak arayın…");

            // Only the "all" entry is added here. Real subcategories are loaded by
            // CmbCategory_SelectionChanged once a positive category is chosen.
            cmbSubCategory.ItemsSource = new List<WpfKeyValueComboItem>
            {
                new WpfKeyValueComboItem { Key = -1, Value = allSubs }
            };
            cmbSubCategory.DisplayMemberPath = nameof(WpfKeyValueComboItem.Value);
            cmbSubCategory.SelectedValuePath = nameof(WpfKeyValueComboItem.Key);

            var userItems = new List<WpfKeyValueComboItem>
            {
                new WpfKeyValueComboItem { Key = -1, Value = allUsers }
            };
            userItems.AddRange(_dbo.GetAllUsers().Select(x => new WpfKeyValueComboItem
            {
                Key = x.ID,
                Value = x.USERNAME ?? ""
            }));
            cmbUser.ItemsSource = userItems;
            cmbUser.DisplayMemberPath = nameof(WpfKeyValueComboItem.Value);
            cmbUser.SelectedValuePath = nameof(WpfKeyValueComboItem.Key);

            // These labels are plain, untranslated strings because ResolveFilterIds matches them
            // literally when it maps them to status codes. Renaming one here without changing the
            // switch makes it act as "no filter".
            cmbSalesStatus.ItemsSource = new[]
            {
                "Sepet İçeriği", "Kredi Kartı", "Nakit", "Yemek Kartı", "Cari", "Cari Hariç", "Paket Servis"
            };

            cmbCategory.SelectedIndex = 0;
            brandSearch.SetSelectedBrandId(-1);
            cmbSubCategory.SelectedIndex = 0;
            cmbUser.SelectedIndex = 0;
            cmbSalesStatus.SelectedIndex = 0;
        }

        private void InitBranchSelector()
        {
            // Returns early when the XAML panel is missing, so the method can run even if the
            // window has no branch selector.
            if (pnlBranchSelect == null)
                return;

            // Outside HQ mode both the selector and the branch column are hidden, and
            // _selectedBranchId is never set.
            if (!DesktopClient.HqBranchCatalog.IsActive)
            {
                pnlBranchSelect.Visibility = Visibility.Collapsed;
                if (colBranch != null)
                    colBranch.Visibility = Visibility.Collapsed;
                return;
            }

            pnlBranchSelect.Visibility = Visibility.Visible;
            var items = new List<BranchPick>();
            // The first entry has a null Id and selects the combined report over all branches.
            // Null catalog entries are skipped.
            items.Add(new BranchPick { Id = null, Title = "Genel rapor" });
            foreach (var b in DesktopClient.HqBranchCatalog.Branches())
            {
                if (b == null)
                    continue;
                items.Add(new BranchPick { Id = b.BranchId, Title = b.DisplayName, Branch = b });
            }

            _branchComboReady = false;
            cmbBranch.DisplayMemberPath = nameof(BranchPick.Title);
            cmbBranch.ItemsSource = items;
            // Tries to select the branch that was chosen before the rebuild, comparing ids without
            // case. If that id is no longer in the catalog, index 0, the general report, is
            // selected instead.
            int sel = 0;
            if (!string.IsNullOrWhiteSpace(_selectedBranchId))
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (string.Equals(items[i].Id, _selectedBranchId, StringComparison.OrdinalIgnoreCase))
                    {
                        sel = i;
                        break;
                    }
                }
            }

            cmbBranch.SelectedIndex = sel;
            _branchComboReady = true;
            UpdateBranchColumnVisibility();
        }

        private void CmbBranch_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_branchComboReady)
                return;
            var pick = cmbBranch.SelectedItem as BranchPick;
            // An empty selection is treated like the general report, with a null id. The column
            // visibility is updated before the refresh so the grid layout matches the new data.
            _selectedBranchId = pick != null ? pick.Id : null;
            UpdateBranchColumnVisibility();
            RefreshReport();
        }

        private void UpdateBranchColumnVisibility()
        {
            if (colBranch == null)
                return;
            // The branch column is shown only for the HQ all-branches view. When a single branch
            // is chosen, its rows would all show the same branch.
            bool showCol = DesktopClient.HqBranchCatalog.IsActive
                           && string.IsNullOrWhiteSpace(_selectedBranchId);
            colBranch.Visibility = showCol ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BtnAddBranch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new DesktopClient.WpfDesktopClientPairWindow();
                // Stops silently if the dialog is cancelled, returns no config or returns a config
                // that is not paired.
                if (dlg.ShowDialog() != true || dlg.ResultConfig == null || !dlg.ResultConfig.IsPaired)
                    return;

                // Starts from the saved config, or from a new one when nothing is saved, and
                // switches it into enabled HQ mode.
                var cfg = DesktopClient.DesktopClientConfig.Load()
                          ?? new DesktopClient.DesktopClientConfig();
                cfg.IsHqMode = true;
                cfg.Enabled = true;
                var branch = DesktopClient.HqBranchEntry.FromClientConfig(dlg.ResultConfig);
                cfg.UpsertBranch(branch);
                // The branch becomes the active one only when it is the first branch in the
                // config; with more branches the current active branch stays.
                if (cfg.GetBranches().Count == 1)
                    cfg.ApplyBranchAsActive(branch);
                cfg.RemoteSdfUncPath = "remote-api";
                // The config is saved before the runtime is activated. The selector is then
                // rebuilt from the updated catalog and the report rerun, so the new branch appears
                // straight away.
                cfg.Save();
                DesktopClient.DesktopClientRuntime.Activate(cfg);
                InitBranchSelector();
                RefreshReport();
            }
            catch (Exception ex)
            {
                // Any failure in pairing, saving or activation is shown to the user in a message
                // box.
                ThemedMessageBox.Show(this, ex.Message, "Şube bağla", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CmbCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue is the int Key, through SelectedValuePath. It can be null while the
            // item source is being changed, and in that case nothing is rebuilt.
            if (cmbCategory.SelectedValue == null)
                return;
            int catid = (int)cmbCategory.SelectedValue;
            string allSubs = TranslateHelper.checkAndTranslate("Tüm alt kategoriler");
            var subItems = new List<WpfKeyValueComboItem>
            {
                new WpfKeyValueComboItem { Key = -1, Value = allSubs }
            };
            // The "all categories" entry (-1) gives a subcategory list that holds only the "all"
            // entry. The sub-selection is reset to index 0 so no subcategory from the old category
            // stays selected.
            if (catid > 0)
            {
                subItems.AddRange(_dbo.GetAllSubCategories(catid).Select(x => new WpfKeyValueComboItem
                {
                    Key = x.SUBCATID,
                    Value = string.IsNullOrEmpty(x.NAME) ? "#" + x.SUBCATID : x.NAME
                }));
            }
            cmbSubCategory.ItemsSource = subItems;
            cmbSubCategory.DisplayMemberPath = nameof(WpfKeyValueComboItem.Value);
            cmbSubCategory.SelectedValuePath = nameof(WpfKeyValueComboItem.Key);
            cmbSubCategory.SelectedIndex = 0;
        }

        private void RbDateMode_Changed(object sender, RoutedEventArgs e)
        {
            // Range mode shows the end-date panel, and single-day mode shows its own end-time box
            // instead.
            bool range = rbDateRange.IsChecked == true;
            pnlEndDate.Visibility = range ? Visibility.Visible : Visibility.Collapsed;
            pnlEndTimeSingleDay.Visibility = range ? Visibility.Collapsed : Visibility.Visible;
            if (range)
            {
                // Copies the end time into the newly shown box only when that box is blank. For
                // example, "18:00" typed in single-day mode carries over to an empty range
                // end-time box.
                if (string.IsNullOrWhiteSpace(txtEndTime.Text) && !string.IsNullOrWhiteSpace(txtEndTimeSingle.Text))
                    txtEndTime.Text = txtEndTimeSingle.Text.Trim();
            }
            else
            {
                if (string.IsNullOrWhiteSpace(txtEndTimeSingle.Text) && !string.IsNullOrWhiteSpace(txtEndTime.Text))
                    txtEndTimeSingle.Text = txtEndTime.Text.Trim();
            }

            RefreshReport();
        }

        /// <summary>
        /// Turns the selected combo items into the integer filters. Any non-positive or missing
        /// category, subcategory or brand becomes -1.
        /// </summary>
        private void ResolveFilterIds()
        {
            var ci = cmbCategory.SelectedItem as WpfKeyValueComboItem;
            _catid = ci != null && ci.Key > 0 ? ci.Key : -1;
            var si = cmbSubCategory.SelectedItem as WpfKeyValueComboItem;
            _subcatid = si != null && si.Key > 0 ? si.Key : -1;
            int bid = brandSearch.SelectedBrandId ?? -1;
            _brandid = bid > 0 ? bid : -1;

            // The first entry and any label not listed below leave the status at -1, which means
            // no payment filter.
            _salesStatusid = -1;
            if (cmbSalesStatus.SelectedItem is string st)
            {
                switch (st)
                {
                    case "Nakit": _salesStatusid = 0; break;
                    case "Kredi Kartı": _salesStatusid = 1; break;
                    case "Yemek Kartı": _salesStatusid = 4; break;
                    case "Cari Hariç": _salesStatusid = 6; break;
                    case "Cari": _salesStatusid = 3; break;
                    case "Paket Servis": _salesStatusid = 5; break;
                }
            }

            var ui = cmbUser.SelectedItem as WpfKeyValueComboItem;
            // For users only -1 means "all"; any other key, including 0, is passed to the query as
            // a user filter.
            _userid = ui != null && ui.Key != -1 ? ui.Key : -1;
        }

        /// <summary>
        /// Accepts "H:M" or "H:M:S". For example, "9:5" gives 09:05:00. "12" fails because it has
        /// fewer than two parts, and "24:00" fails the range check. An unparsable seconds part such
        /// as "10:30:x" leaves s at 0 and passes.
        /// </summary>
        private static bool TryParseTimeOfDay(string text, bool defaultEndOfDayIfEmpty, out TimeSpan time)
        {
            time = TimeSpan.Zero;
            if (string.IsNullOrWhiteSpace(text))
            {
                // Blank input is treated as success. It means midnight for a start time and
                // 23:59:59 for an end time, so an empty end box covers the whole day.
                time = defaultEndOfDayIfEmpty ? new TimeSpan(23, 59, 59) : TimeSpan.Zero;
                return true;
            }

            text = text.Trim();
            string[] parts = text.Split(':');
            if (parts.Length < 2)
                return false;
            if (!int.TryParse(parts[0], out int h) || !int.TryParse(parts[1], out int m))
                return false;
            int s = 0;
            if (parts.Length >= 3)
                int.TryParse(parts[2], out s);
            if (h < 0 || h > 23 || m < 0 || m > 59 || s < 0 || s > 59)
                return false;
            time = new TimeSpan(h, m, s);
            return true;
        }

        /// <summary>
        /// Builds the query window from the start date plus start time and an end that depends on
        /// the mode. For example, on single day D with "08:30" and a blank end, the window is D
        /// 08:30 to D 23:59:59.
        /// </summary>
        private void GetDateRange(out DateTime start, out DateTime end)
        {
            DateTime day = dpStart.SelectedDate ?? DateTime.Today;
            // An invalid start time such as "25:00" quietly becomes midnight and does not block
            // the report.
            if (!TryParseTimeOfDay(txtStartTime.Text, false, out TimeSpan startTod))
                startTod = TimeSpan.Zero;
            start = day.Date + startTod;

            if (rbDateRange.IsChecked == true)
            {
                // In range mode a missing end date falls back to the start day. An invalid end
                // time becomes 23:59:59.
                DateTime endDay = dpEnd.SelectedDate ?? day;
                if (!TryParseTimeOfDay(txtEndTime.Text, true, out TimeSpan endTod))
                    endTod = new TimeSpan(23, 59, 59);
                end = endDay.Date + endTod;
            }
            else
            {
                TimeSpan endTod;
                if (!TryParseTimeOfDay(txtEndTimeSingle.Text, true, out endTod))
                    endTod = new TimeSpan(23, 59, 59);
                end = day.Date + endTod;
            }

            // Reversed bounds are swapped rather than rejected. For example, a single day with
            // start "18:00" and end "09:00" queries 09:00 to 18:00.
            if (end < start)
            {
                var t = start;
                start = end;
                end = t;
            }
        }

        /// <summary>
        /// Runs on the UI thread. A call made while a run is awaiting only sets _reportPending, and
        /// the running call loops again when its current pass ends. This way a burst of keystrokes
        /// causes at most one extra pass.
        /// </summary>
        private async void RefreshReport()
        {
            if (_reportRunning)
            {
                _reportPending = true;
                return;
            }

            _reportRunning = true;
            try
            {
                do
                {
                    // The flag is cleared before the filters are read. A change that arrives
                    // during the await therefore always causes one more pass with the new values.
                    _reportPending = false;
                    ResolveFilterIds();
                    GetDateRange(out DateTime start, out DateTime end);
                    // All control values are copied into locals here because the lambda below runs
                    // on a thread-pool thread and must not read WPF controls.
                    string nameFilter = txtProductOrReceipt.Text?.Trim() ?? "";
                    int catid = _catid;
                    int subcatid = _subcatid;
                    int brandid = _brandid;
                    int salesStatusid = _salesStatusid;
                    int userid = _userid;
                    string branchId = _selectedBranchId;
                    bool hq = DesktopClient.HqBranchCatalog.IsActive;

                    SalesReportTotalsVm totals = null;
                    var list = await Task.Run(() =>
                    {
                        // In HQ mode category, subcategory, brand and user are sent as -1, so only
                        // the dates, the text filter and the payment status narrow branch data. A
                        // blank branch id queries every branch.
                        if (hq)
                        {
                            List<ReportSalesDimension> facts;
                            if (string.IsNullOrWhiteSpace(branchId))
                            {
                                facts = DesktopClient.HqBranchCatalog.GetSalesFactAll(
                                    start, end, -1, -1, -1, nameFilter, salesStatusid, -1);
                            }
                            else
                            {
                                // Finds the chosen branch by id without case. If the branch is
                                // gone from the catalog, null is passed on to GetSalesFact.
                                var branch = DesktopClient.HqBranchCatalog.Branches()
                                    .FirstOrDefault(x => x != null
                                                         && string.Equals(x.BranchId, branchId, StringComparison.OrdinalIgnoreCase));
                                facts = DesktopClient.HqBranchCatalog.GetSalesFact(
                                    branch, start, end, -1, -1, -1, nameFilter, salesStatusid, -1);
                            }

                            return SalesReportComputation.ComputeFromFacts(facts, new HashSet<long>(), out totals);
                        }

                        return SalesReportComputation.Compute(_dbo, start, end, catid, subcatid, brandid, nameFilter, salesStatusid, userid, out totals);
                    });
                    // The raw rows are kept for export, the grid gets SalesReportGridRow
                    // projections, and the totals go to the summary blocks, all back on the UI
                    // thread after the await.
                    _exportRows = list;
                    dgReport.ItemsSource = list.Select(SalesReportGridRow.From).ToList();
                    ApplyReportTotals(totals);
                }
                while (_reportPending);
            }
            catch (Exception ex)
            {
                // An exception is logged and ends the current refresh cycle. The finally block
                // still clears _reportRunning, so the next call can start a new run.
                Logger.Error("WpfSalesReport_Refresh", ex.Message);
            }
            finally
            {
                _reportRunning = false;
            }
        }

        private void ApplyReportTotals(SalesReportTotalsVm totals)
        {
            // Null totals leave the previous summary values on screen.
            if (totals == null)
                return;

            // Counts use format "0" and money uses two decimals plus the lira sign, with the
            // current culture's decimal separator.
            txtSumQty.Text = totals.TotalQuantity.ToString("0");
            txtSumReceipts.Text = totals.TransactionCount.ToString("0");
            txtSumSales.Text = totals.TotalPrice.ToString("0.00") + " ₺";
            txtSumCash.Text = totals.TotalCash.ToString("0.00") + " ₺";
            txtSumCredit.Text = totals.TotalCredit.ToString("0.00") + " ₺";
            // The food-card total is written only when the layout has that text block.
            if (txtSumFood != null)
                txtSumFood.Text = totals.TotalFood.ToString("0.00") + " ₺";
            txtSumProfit.Text = totals.TotalProfit.ToString("0.00") + " ₺";

            txtCariQty.Text = totals.TotalCariQuantity.ToString("0");
            txtCariFis.Text = totals.CariReceiptCount.ToString("0");
            txtCariSales.Text = totals.TotalCariPrice.ToString("0.00") + " ₺";
            txtCariProfit.Text = totals.TotalCariProfit.ToString("0.00") + " ₺";

            txtPsQty.Text = totals.TotalPaketServisQuantity.ToString("0");
            txtPsFis.Text = totals.PaketReceiptCount.ToString("0");
            txtPsSales.Text = totals.TotalPaketServisPrice.ToString("0.00") + " ₺";
            txtPsProfit.Text = totals.TotalPaketServisProfit.ToString("0.00") + " ₺";
            // Delivery payments are shown as one "cash ₺ / credit ₺" pair in a single text block.
            txtPsPay.Text = totals.TotalPaketCash.ToString("0.00") + " ₺ / " + totals.TotalPaketCredit.ToString("0.00") + " ₺";
        }

        private void BtnRunReport_Click(object sender, RoutedEventArgs e) => RefreshReport();

        /// <summary>
        /// Sets range mode from yesterday to today. The date handlers are detached while the five
        /// fields change, so the refresh runs once at the end instead of once for each field.
        /// </summary>
        private void BtnDayReport_Click(object sender, RoutedEventArgs e)
        {
            rbDateRange.IsChecked = true;
            UnhookDateAutoRefresh();
            try
            {
                dpStart.SelectedDate = DateTime.Now.Date.AddDays(-1);
                dpEnd.SelectedDate = DateTime.Now.Date;
                txtStartTime.Text = "00:00";
                txtEndTime.Text = "23:59";
                txtEndTimeSingle.Text = "23:59";
            }
            finally
            {
                // Reattaching in finally keeps automatic refresh working even if one of the
                // assignments throws.
                HookDateAutoRefresh();
            }

            RefreshReport();
        }

        /// <summary>
        /// Sets range mode from one month ago up to tomorrow. It uses the same detach, set and
        /// reattach pattern so only one refresh runs.
        /// </summary>
        private void BtnMonthReport_Click(object sender, RoutedEventArgs e)
        {
            rbDateRange.IsChecked = true;
            UnhookDateAutoRefresh();
            try
            {
                dpStart.SelectedDate = DateTime.Now.Date.AddMonths(-1);
                dpEnd.SelectedDate = DateTime.Now.Date.AddDays(1);
                txtStartTime.Text = "00:00";
                txtEndTime.Text = "23:59";
                txtEndTimeSingle.Text = "23:59";
            }
            finally
            {
                HookDateAutoRefresh();
            }

            RefreshReport();
        }

        /// <summary>
        /// Must be paired with UnhookDateAutoRefresh. Calling it twice without an unhook would
        /// attach the handlers twice and refresh twice for each edit.
        /// </summary>
        private void HookDateAutoRefresh()
        {
            dpStart.SelectedDateChanged += FilterDate_Changed;
            dpEnd.SelectedDateChanged += FilterDate_Changed;
            txtStartTime.TextChanged += FilterDate_Changed;
            txtEndTime.TextChanged += FilterDate_Changed;
            txtEndTimeSingle.TextChanged += FilterDate_Changed;
        }

        private void UnhookDateAutoRefresh()
        {
            dpStart.SelectedDateChanged -= FilterDate_Changed;
            dpEnd.SelectedDateChanged -= FilterDate_Changed;
            txtStartTime.TextChanged -= FilterDate_Changed;
            txtEndTime.TextChanged -= FilterDate_Changed;
            txtEndTimeSingle.TextChanged -= FilterDate_Changed;
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // At 35000 rows or more the user is asked first. Yes, the default, writes CSV; No
            // still tries .xlsx. Smaller result sets go straight to .xlsx.
            const int warnRows = 35000;
            if (_exportRows.Count >= warnRows &&
                MessageBox.Show(this,
                    string.Format(
                        CultureInfo.GetCultureInfo("tr-TR"),
                        "{0:N0} satır: Excel (.xlsx) bellekte çok yer kaplayabilir ve hata verebilir.\n\n"
                        + "Evet = CSV dosyası (Excel ile açılır, düşük bellek)\n"
                        + "Hayır = Yine de Excel ile dene",
                        _exportRows.Count),
                    "Dışa aktarma",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question,
                    MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                ExcelExportHelper.ExportSalesReportRowsToCsv(_exportRows, "Satis Raporu");
                return;
            }

            ExcelExportHelper.ExportSalesReportRows(_exportRows, "Satis Raporu");
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            GeneralPages.WpfReportPageInfoWindow.ShowDialogFromWpf(this);
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            if (_printControl == 2)
                return;

            // The printer settings are read again at click time. pControl can therefore differ
            // from the _printControl value cached at load.
            string pType = _dbo.GetPrintType();
            string pName = _dbo.GetPrinterName();
            int pControl = _dbo.GetPrintControl();
            string pTitle = _dbo.GetPrintTitle();
            string pSubTitle = _dbo.GetPrintSubTitle();

            if (!(dgReport.SelectedItem is SalesReportGridRow selected))
            {
                ThemedMessageBox.Show(this,
                    TranslateHelper.checkAndTranslate("Lütfen çıktısını almak istediğiniz fişe ait bir ürün seçiniz!"),
                    TranslateHelper.checkAndTranslate("Uyarı!"));
                return;
            }

            long tid = selected.TransactionId;
            // Rows with id 0 or below are account collection or debt entries, which have no
            // receipt to print.
            if (tid <= 0)
            {
                ThemedMessageBox.Show(this,
                    TranslateHelper.checkAndTranslate("Cari Tahsilat ve Borç fişleri çıktı olarak alınamaz!"),
                    TranslateHelper.checkAndTranslate("Uyarı!"));
                return;
            }

            // Loads every line of the selected row's receipt, so the whole receipt is printed and
            // not just the clicked product.
            List<SALESFACT> byTrx = _dbo.getProductsWithTransactionId(tid);
            if (byTrx == null || byTrx.Count == 0)
            {
                ThemedMessageBox.Show(this,
                    TranslateHelper.checkAndTranslate("Yazdırılacak ürün bulunamadı!"),
                    TranslateHelper.checkAndTranslate("Uyarı!"));
                return;
            }
            List<BARCODEDIMENSION> products = new List<BARCODEDIMENSION>();
            for (int i = 0; i < byTrx.Count; i++)
            {
                // products[i] is filled in the same order as byTrx, so both lists share one index.
                // A product deleted since the sale is printed under its barcode.
                products.Add(_dbo.GetProduct(byTrx[i].BARCODE)
                    ?? new BARCODEDIMENSION { BARCODE = byTrx[i].BARCODE, NAME = byTrx[i].BARCODE, UNITDIMENSION = new UNITDIMENSION { NAME = "ADET" } });
                // The printed quantity and price come from the sale line, not from the current
                // product record, so later price changes do not change a reprint.
                products[i].QUANTITY = byTrx[i].QUANTITY;
                products[i].SALESPRICE = byTrx[i].SALESPRICE;
            }

            // Only print settings 1 and 3 print. Any other value shows the printer-settings hint
            // instead.
            if (pControl == 1 || pControl == 3)
            {
                // byTrx has at least one line here (checked above).
                POSPrint p = new POSPrint(pName, pType, pTitle, pSubTitle, byTrx[0].TIMESTAMP.ToString("dd.MM.yyyy HH:mm:ss"), "0");
                // When the printer is not found, nothing prints and no message is shown.
                if (p.printerExist)
                {
                    var history = _dbo.GetPaymentHistory(byTrx[0].TRANSACTIONID);
                    // A single payment record gives the receipt its own type; two or more are
                    // printed as type 4; a sale without payment records prints as cash (0).
                    int receiptType = history.Count == 0 ? 0 : history.Count == 1 ? history[0].TYPE : 4;
                    // Receipts whose single payment type is 2 are refused before anything is
                    // printed.
                    if (receiptType == 2)
                    {
                        ThemedMessageBox.Show(this,
                            TranslateHelper.checkAndTranslate("İade ürün fişi çıktı olarak alınamaz!"),
                            TranslateHelper.checkAndTranslate("Uyarı!"));
                        return;
                    }

                    p.print(products, receiptType);
                }
            }
            else
            {
                ThemedMessageBox.Show(this,
                    TranslateHelper.checkAndTranslate("Fiş çıktısı alabilmek için önce Ana Sayfa > Ayarlar > Yazıcı Ayarları > Her zaman yazdır veya Buton ile yazdır seçeneklerinden birisini seçmeniz gerekmektedir!"),
                    TranslateHelper.checkAndTranslate("Uyarı!"));
            }
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape closes the window. F1 is the day report, F2 the month report, F5 refresh, F6
            // print, F7 export and F8 help. F6 is ignored when printing is turned off, matching
            // the hidden print button.
            if (e.Key == Key.Escape)
                Close();
            else if (e.Key == Key.F1)
            {
                BtnDayReport_Click(sender, e);
                e.Handled = true;
            }
            else if (e.Key == Key.F2)
            {
                BtnMonthReport_Click(sender, e);
                e.Handled = true;
            }
            else if (e.Key == Key.F5)
            {
                BtnRunReport_Click(sender, e);
                e.Handled = true;
            }
            else if (e.Key == Key.F6 && _printControl != 2)
            {
                BtnPrint_Click(sender, e);
                e.Handled = true;
            }
            else if (e.Key == Key.F7)
            {
                BtnExport_Click(sender, e);
                e.Handled = true;
            }
            else if (e.Key == Key.F8)
            {
                BtnHelp_Click(sender, e);
                e.Handled = true;
            }
        }
    }
}
