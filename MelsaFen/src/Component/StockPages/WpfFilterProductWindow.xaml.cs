/*
 * Modal WPF filter dialog for the stock product list that works with one of two hosts: a
 * WpfStockWindow, whose public filter fields it reads and writes, or a WinForms StockPage, whose
 * filter values live in the static StockWinFormsFilterState. Each constructor fills the combo
 * boxes first and then copies the host's saved filters into the controls. Apply writes the
 * controls back into that host's state, stores the sort-by-name choice through DBOperations and
 * asks the host to refilter. Clear resets the host's state and refilters without reading the
 * controls. Throughout, -1 means "no filter" for ids, quantities and prices.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Forms.Integration;
using MelsaFen.Data.utils;
using MelsaFen.utils;

namespace MelsaFen.Component.StockPages
{
    public partial class WpfFilterProductWindow : Window
    {
        // Stokdan WPF açılırsa (üst pencere WpfStockWindow + WinForms StockPage), aksi hâlde eski panel.
        private readonly WpfStockWindow  _wpfParent;
        /// <summary>
        /// Each constructor sets only one of the two host fields. Apply, Clear and the subcategory
        /// handler branch on which one is non-null, and they test the WPF parent first.
        /// </summary>
        private readonly StockPage _stockPage;
        /// <summary>
        /// Shared by the unit, category and subcategory lookups and by the read and write of the
        /// sort-by-name preference.
        /// </summary>
        private readonly DBOperations dbo = new DBOperations();

        public WpfFilterProductWindow(WpfStockWindow parent)
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            Loaded += OnLoadedFit;
            _wpfParent = parent;
            // The combo boxes must be filled before the restore step, because setting
            // SelectedValue on an empty ItemsSource matches nothing and leaves the selection
            // unset.
            LoadComboboxes();
            RestoreFiltersWpf();
        }

        public WpfFilterProductWindow(StockPage stockPage)
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            Loaded += OnLoadedFit;
            _stockPage = stockPage;
            // The barcode row is shown only for the StockPage host. Only StockWinFormsFilterState
            // keeps a barcode, and the WPF path never reads or writes txtBarcode.
            pnlStockPageBarcode.Visibility = Visibility.Visible;
            lblStockBarcode.Text = TranslateHelper.checkAndTranslate("Barkod");
            LoadComboboxes();
            RestoreFiltersStockPage();
        }

        /// <summary>
        /// Runs once when the window is loaded. It passes the fractions 0.94 and 0.92 to the
        /// work-area fit helper so that the dialog is sized against the current screen.
        /// </summary>
        private static void OnLoadedFit(object sender, RoutedEventArgs e)
        {
            if (sender is Window w)
                WpfWindowPlacementHelper.FitToWorkArea(w, 0.94, 0.92, null, null);
        }

        /// <summary>Stok ekranındaki WinForms filtre butonu için tek satırlık giriş.</summary>
        public static void ShowDialogFromWinForms(StockPage stockPage)
        {
            var wpf = new WpfFilterProductWindow(stockPage);
            // The owner is set only when the WinForms control has a non-zero handle. Otherwise the
            // dialog opens without an owner.
            if (stockPage != null && stockPage.Handle != System.IntPtr.Zero)
            {
                new WindowInteropHelper(wpf).Owner = stockPage.Handle;
            }
            // Without this call a WPF window opened from a WinForms message loop does not get
            // normal keyboard input.
            ElementHost.EnableModelessKeyboardInterop(wpf);
            // Blocks until Apply, Clear or the window's own close button closes the dialog. The
            // caller can then rely on StockWinFormsFilterState holding the result.
            wpf.ShowDialog();
        }

        private void LoadComboboxes()
        {
            var units = dbo.GetAllUnits()
                .Select(x => new WpfKeyValueComboItem { Key = x.UNITID, Value = x.NAME ?? "" })
                .ToList();
            // Prepends an "All" entry with Key -1, which matches the -1 "no filter" value used
            // everywhere. SelectedIndex 0 then makes it the default.
            units.Insert(0, new WpfKeyValueComboItem { Key = -1, Value = TranslateHelper.checkAndTranslate("Hepsi") });
            cmbUnit.ItemsSource = units;
            cmbUnit.DisplayMemberPath = "Value";
            cmbUnit.SelectedValuePath = "Key";
            cmbUnit.SelectedIndex = 0;

            var categories = dbo.GetAllCategories(null, true)
                .Select(x => new WpfKeyValueComboItem { Key = x.CATID, Value = x.NAME ?? "" })
                .ToList();
            categories.Insert(0, new WpfKeyValueComboItem { Key = -1, Value = TranslateHelper.checkAndTranslate("Hepsi") });
            cmbCategory.ItemsSource = categories;
            cmbCategory.DisplayMemberPath = "Value";
            cmbCategory.SelectedValuePath = "Key";
            cmbCategory.SelectedIndex = 0;

            // Brand uses a searchable control instead of a combo box. Its choice is read back as
            // the nullable SelectedBrandId and written with SetSelectedBrandId.
            brandSearch.Configure(TranslateHelper.checkAndTranslate("Hepsi"), true, 60, "Marka yazarak arayın…");

            // Subcategories start with only "All". cmbCategory_SelectionChanged replaces this list
            // once a real category is selected.
            cmbSubCategory.ItemsSource = new List<WpfKeyValueComboItem>
            {
                new WpfKeyValueComboItem { Key = -1, Value = TranslateHelper.checkAndTranslate("Hepsi") }
            };
            cmbSubCategory.DisplayMemberPath = "Value";
            cmbSubCategory.SelectedValuePath = "Key";
            cmbSubCategory.SelectedIndex = 0;
        }

        private void RestoreFiltersWpf()
        {
            if (_wpfParent == null) return;

            txtName.Text = _wpfParent.filterName ?? "";

            // A saved -1 is skipped because index 0 already shows "All". A real id fires the
            // category handler, which then fills and selects the subcategory.
            if (_wpfParent.filterCatId != -1)
                cmbCategory.SelectedValue = _wpfParent.filterCatId;
            // Alt kategori: kategori değişince yükleniyor; sonra SelectedValue eşleşir

            if (_wpfParent.filterUnitId != -1)
                cmbUnit.SelectedValue = _wpfParent.filterUnitId;

            if (_wpfParent.filterBrandId != -1)
                brandSearch.SetSelectedBrandId(_wpfParent.filterBrandId);

            // A stored -1 becomes an empty box, and Apply turns an empty box back into -1, so an
            // unused bound survives a round trip. For example, filterLowQty 5 shows as "5".
            txtMinQty.Text = _wpfParent.filterLowQty != -1 ? _wpfParent.filterLowQty.ToString() : "";
            txtMaxQty.Text = _wpfParent.filterHighQty != -1 ? _wpfParent.filterHighQty.ToString() : "";
            txtMinBuying.Text = _wpfParent.filterLowBuying != -1 ? _wpfParent.filterLowBuying.ToString() : "";
            txtMaxBuying.Text = _wpfParent.filterHighBuying != -1 ? _wpfParent.filterHighBuying.ToString() : "";
            txtMinSales.Text = _wpfParent.filterLowSales != -1 ? _wpfParent.filterLowSales.ToString() : "";
            txtMaxSales.Text = _wpfParent.filterHighSales != -1 ? _wpfParent.filterHighSales.ToString() : "";

            chkLoss.IsChecked = _wpfParent.filterLoss;
            chkStockout.IsChecked = _wpfParent.filterStockout;

            // The sort-by-name state comes from the database and not from the host, so both hosts
            // show the same setting.
            if (chkSortByName != null) chkSortByName.IsChecked = dbo.StockSortByNameEnabled();
        }

        /// <summary>Stok ekranı (WinForms) üzerinden aynı filtreleri geri yükle</summary>
        private void RestoreFiltersStockPage()
        {
            txtBarcode.Text = StockWinFormsFilterState.FilteredBarcode ?? "";
            txtName.Text = StockWinFormsFilterState.FilteredName ?? "";

            if (StockWinFormsFilterState.FilteredCategory != -1)
                cmbCategory.SelectedValue = StockWinFormsFilterState.FilteredCategory;

            if (StockWinFormsFilterState.FilteredUnit != -1)
                cmbUnit.SelectedValue = StockWinFormsFilterState.FilteredUnit;

            if (StockWinFormsFilterState.FilteredBrand != -1)
                brandSearch.SetSelectedBrandId(StockWinFormsFilterState.FilteredBrand);

            // This path shows values with two decimals (5 becomes "5.00") and tests > -1. Any
            // negative value, not only -1, shows as an empty box here.
            txtMinQty.Text = StockWinFormsFilterState.FilteredQuantityLow > -1 ? StockWinFormsFilterState.FilteredQuantityLow.ToString("0.00") : "";
            txtMaxQty.Text = StockWinFormsFilterState.FilteredQuantityHigh > -1 ? StockWinFormsFilterState.FilteredQuantityHigh.ToString("0.00") : "";
            txtMinSales.Text = StockWinFormsFilterState.FilteredSalesPriceLow > -1 ? StockWinFormsFilterState.FilteredSalesPriceLow.ToString("0.00") : "";
            txtMaxSales.Text = StockWinFormsFilterState.FilteredSalesPriceHigh > -1 ? StockWinFormsFilterState.FilteredSalesPriceHigh.ToString("0.00") : "";
            txtMinBuying.Text = StockWinFormsFilterState.FilteredBuyingPriceLow > -1 ? StockWinFormsFilterState.FilteredBuyingPriceLow.ToString("0.00") : "";
            txtMaxBuying.Text = StockWinFormsFilterState.FilteredBuyingPriceHigh > -1 ? StockWinFormsFilterState.FilteredBuyingPriceHigh.ToString("0.00") : "";

            chkLoss.IsChecked = StockWinFormsFilterState.LossProducts;
            chkStockout.IsChecked = StockWinFormsFilterState.Stockout;

            if (chkSortByName != null) chkSortByName.IsChecked = dbo.StockSortByNameEnabled();
        }

        private void cmbCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue holds the item's int Key. A null selection and the "All" entry (-1)
            // both fall to the else branch.
            if (cmbCategory.SelectedValue != null && (int)cmbCategory.SelectedValue != -1)
            {
                int catId = (int)cmbCategory.SelectedValue;
                var subCategories = dbo.GetAllSubCategories(catId).ToList();
                var subList = subCategories.Select(x => new WpfKeyValueComboItem { Key = x.SUBCATID, Value = x.NAME ?? "" }).ToList();
                subList.Insert(0, new WpfKeyValueComboItem { Key = -1, Value = TranslateHelper.checkAndTranslate("Hepsi") });
                cmbSubCategory.ItemsSource = subList;
                cmbSubCategory.DisplayMemberPath = "Value";
                cmbSubCategory.SelectedValuePath = "Key";
                // The target subcategory comes from the host's saved state, not from the current
                // subcategory selection. So the saved choice is restored on the first load, and
                // whenever the category changes it is reselected if the new category contains it.
                int targetSub = -1;
                if (_wpfParent != null)
                    targetSub = _wpfParent.filterSubCatId;
                else if (_stockPage != null)
                    targetSub = StockWinFormsFilterState.FilteredSubCategory;

                // Setting SelectedValue only when the id exists in the new list prevents a
                // selection with no match. Example: saved subcategory 7 belongs to category 3, so
                // switching to category 4 falls back to "All".
                if (targetSub != -1 && subCategories.Any(x => x.SUBCATID == targetSub))
                    cmbSubCategory.SelectedValue = targetSub;
                else
                    cmbSubCategory.SelectedIndex = 0;
            }
            else
            {
                // Resetting to "All" alone keeps subcategories from the previous category from
                // being applied with no category set.
                cmbSubCategory.ItemsSource = new List<WpfKeyValueComboItem>
                {
                    new WpfKeyValueComboItem { Key = -1, Value = TranslateHelper.checkAndTranslate("Hepsi") }
                };
                cmbSubCategory.DisplayMemberPath = "Value";
                cmbSubCategory.SelectedValuePath = "Key";
                cmbSubCategory.SelectedIndex = 0;
            }
        }

        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            // When neither host is set, the button only closes the window.
            if (_wpfParent != null)
                ApplyWpf();
            else if (_stockPage != null)
                ApplyStockPage();
            this.Close();
        }

        private void ApplyWpf()
        {
            // Turns a blank box into -1 and sends any other text through Formatter.formatCurrency,
            // which also parses the quantity bounds.
            double ParseValue(string s)
            {
                if (string.IsNullOrWhiteSpace(s)) return -1;
                return new Formatter().formatCurrency(s.Trim());
            }

            // The WPF host stores a blank name as null, while the StockPage path stores "" and
            // converts it to null only when it calls filterStockList.
            _wpfParent.filterName = string.IsNullOrWhiteSpace(txtName.Text) ? null : txtName.Text.Trim();
            _wpfParent.filterCatId = cmbCategory.SelectedValue != null ? (int)cmbCategory.SelectedValue : -1;
            // When the category is "All", the subcategory list holds only the -1 entry, so -1 is
            // stored.
            if (cmbSubCategory.SelectedValue != null)
                _wpfParent.filterSubCatId = (int)cmbSubCategory.SelectedValue;
            else
                _wpfParent.filterSubCatId = -1;
            _wpfParent.filterUnitId = cmbUnit.SelectedValue != null ? (int)cmbUnit.SelectedValue : -1;
            // A missing brand selection (null) is stored as -1.
            _wpfParent.filterBrandId = brandSearch.SelectedBrandId ?? -1;

            _wpfParent.filterLowQty = ParseValue(txtMinQty.Text);
            _wpfParent.filterHighQty = ParseValue(txtMaxQty.Text);
            _wpfParent.filterLowBuying = ParseValue(txtMinBuying.Text);
            _wpfParent.filterHighBuying = ParseValue(txtMaxBuying.Text);
            _wpfParent.filterLowSales = ParseValue(txtMinSales.Text);
            _wpfParent.filterHighSales = ParseValue(txtMaxSales.Text);

            _wpfParent.filterLoss = chkLoss.IsChecked == true;
            _wpfParent.filterStockout = chkStockout.IsChecked == true;

            // The preference is written before the host refilters, so anything that reads it
            // during the refilter sees the new choice.
            dbo.SetStockSortByName(chkSortByName != null && chkSortByName.IsChecked == true);

            _wpfParent.FilterStockList(1);
        }

        private void ApplyStockPage()
        {
            var formatter = new Formatter();

            // The barcode is trimmed and upper-cased with the invariant culture, so " ab12 " is
            // stored as "AB12".
            StockWinFormsFilterState.FilteredBarcode = (txtBarcode.Text ?? "").Trim().ToUpperInvariant();
            StockWinFormsFilterState.FilteredName = (txtName.Text ?? "").Trim();
            StockWinFormsFilterState.FilteredCategory = cmbCategory.SelectedValue != null ? (int)cmbCategory.SelectedValue : -1;
            StockWinFormsFilterState.FilteredSubCategory = cmbSubCategory.SelectedValue != null ? (int)cmbSubCategory.SelectedValue : -1;
            StockWinFormsFilterState.FilteredUnit = cmbUnit.SelectedValue != null ? (int)cmbUnit.SelectedValue : -1;
            StockWinFormsFilterState.FilteredBrand = brandSearch.SelectedBrandId ?? -1;

            // Each bound follows the same rule as ParseValue: a blank box gives -1, and any other
            // text goes through formatCurrency.
            StockWinFormsFilterState.FilteredQuantityLow = string.IsNullOrWhiteSpace(txtMinQty.Text) ? -1 : formatter.formatCurrency(txtMinQty.Text.Trim());
            StockWinFormsFilterState.FilteredQuantityHigh = string.IsNullOrWhiteSpace(txtMaxQty.Text) ? -1 : formatter.formatCurrency(txtMaxQty.Text.Trim());
            StockWinFormsFilterState.FilteredSalesPriceLow = string.IsNullOrWhiteSpace(txtMinSales.Text) ? -1 : formatter.formatCurrency(txtMinSales.Text.Trim());
            StockWinFormsFilterState.FilteredSalesPriceHigh = string.IsNullOrWhiteSpace(txtMaxSales.Text) ? -1 : formatter.formatCurrency(txtMaxSales.Text.Trim());
            StockWinFormsFilterState.FilteredBuyingPriceLow = string.IsNullOrWhiteSpace(txtMinBuying.Text) ? -1 : formatter.formatCurrency(txtMinBuying.Text.Trim());
            StockWinFormsFilterState.FilteredBuyingPriceHigh = string.IsNullOrWhiteSpace(txtMaxBuying.Text) ? -1 : formatter.formatCurrency(txtMaxBuying.Text.Trim());

            StockWinFormsFilterState.LossProducts = chkLoss.IsChecked == true;
            StockWinFormsFilterState.Stockout = chkStockout.IsChecked == true;

            dbo.SetStockSortByName(chkSortByName != null && chkSortByName.IsChecked == true);

            // An empty barcode or name is passed as null. The trailing false, 1, false are fixed
            // literals, and Clear passes the same three.
            _stockPage.filterStockList(
                string.IsNullOrEmpty(StockWinFormsFilterState.FilteredBarcode) ? null : StockWinFormsFilterState.FilteredBarcode,
                string.IsNullOrEmpty(StockWinFormsFilterState.FilteredName) ? null : StockWinFormsFilterState.FilteredName,
                StockWinFormsFilterState.FilteredCategory,
                StockWinFormsFilterState.FilteredSubCategory,
                StockWinFormsFilterState.FilteredUnit, 
                StockWinFormsFilterState.FilteredBrand,
                StockWinFormsFilterState.FilteredQuantityLow,
                StockWinFormsFilterState.FilteredQuantityHigh,
                StockWinFormsFilterState.FilteredSalesPriceLow,
                StockWinFormsFilterState.FilteredSalesPriceHigh,
                StockWinFormsFilterState.FilteredBuyingPriceLow,
                StockWinFormsFilterState.FilteredBuyingPriceHigh,
                StockWinFormsFilterState.LossProducts,
                StockWinFormsFilterState.Stockout,
                false,
                1,
                false);
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            if (_wpfParent != null)
            {
                // Clear resets the host state directly and does not read the controls or change
                // the sort-by-name preference. The window closes right after, so the controls are
                // not reset.
                _wpfParent.filterName = null;
                _wpfParent.filterCatId = -1;
                _wpfParent.filterSubCatId = -1;
                _wpfParent.filterUnitId = -1;
                _wpfParent.filterBrandId = -1;
                _wpfParent.filterLowQty = -1;
                _wpfParent.filterHighQty = -1;
                _wpfParent.filterLowBuying = -1;
                _wpfParent.filterHighBuying = -1;
                _wpfParent.filterLowSales = -1;
                _wpfParent.filterHighSales = -1;
                _wpfParent.filterLoss = false;
                _wpfParent.filterStockout = false;

                // Called with the same argument as Apply, so the cleared list is refiltered in the
                // same way.
                _wpfParent.FilterStockList(1);
            }
            else if (_stockPage != null)
            {
                // The static barcode and name are reset to "", while the call below passes null
                // for both. That matches how Apply converts empty strings.
                StockWinFormsFilterState.FilteredBarcode = "";
                StockWinFormsFilterState.FilteredName = "";
                StockWinFormsFilterState.FilteredCategory = -1;
                StockWinFormsFilterState.FilteredSubCategory = -1;
                StockWinFormsFilterState.FilteredUnit = -1;
                StockWinFormsFilterState.FilteredBrand = -1;
                StockWinFormsFilterState.FilteredQuantityLow = -1;
                StockWinFormsFilterState.FilteredQuantityHigh = -1;
                StockWinFormsFilterState.FilteredSalesPriceLow = -1;
                StockWinFormsFilterState.FilteredSalesPriceHigh = -1;
                StockWinFormsFilterState.FilteredBuyingPriceLow = -1;
                StockWinFormsFilterState.FilteredBuyingPriceHigh = -1;
                StockWinFormsFilterState.LossProducts = false;
                StockWinFormsFilterState.Stockout = false;

                _stockPage.filterStockList(null, null, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, false, false, false, 1, false);
            }
            // The window closes for both hosts, and also when neither host is set.
            this.Close();
        }
    }
}
