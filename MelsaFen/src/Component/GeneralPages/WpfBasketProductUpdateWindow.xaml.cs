/*
 * Builds a list of bulk price changes and writes them to the product data. The user picks products
 * by barcode, category, subcategory or brand. TryAddProducts checks that a sales or buying rule
 * exists, asking through a rule dialog if not. It then computes each product's new prices with the
 * chosen rounding and inserts a row into _rows, which the grid shows. Rows can be edited or
 * removed, and BtnComplete_Click writes every row locally and to the server before clearing the
 * list. The selection handlers clear most of the other inputs, and _uiReady keeps them inactive
 * until Window_Loaded has set the starting values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelsaFen.Business;
using MelsaFen.Component.StockPages;
using MelsaFen.Data.utils;
using MelsaFen.Model.Api.Response;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    public partial class WpfBasketProductUpdateWindow : Window
    {
        // Güvenli ComboBox int okuma
        private static int GetComboInt(ComboBox c, int fallback = -1)
        {
            // Returns the fallback both when nothing is selected and when the selected value
            // cannot be converted to an int. Callers use -1 as "no filter": a selected key of 7
            // gives 7, and no selection gives -1.
            object v = c?.SelectedValue;
            if (v == null) return fallback;
            try { return Convert.ToInt32(v, System.Globalization.CultureInfo.InvariantCulture); }
            catch { return fallback; }
        }

        private readonly DBOperations _dbo = new DBOperations();
        private readonly Formatter _formatter = new Formatter();
        /// <summary>
        /// Backing list for DgBasket. New rows are inserted at index 0 so the newest appear first,
        /// and Window_Closing and BtnComplete_Click check its count.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<BulkPriceRowVm> _rows = new System.Collections.ObjectModel.ObservableCollection<BulkPriceRowVm>();
        /// <summary>
        /// Set to false in Window_Loaded when the chosen language is AR; the help window is then
        /// not opened automatically.
        /// </summary>
        private bool _notArabic = true;
        /// <summary>
        /// Stays false while Window_Loaded assigns the starting -1 selections, so the selection and
        /// text handlers do not clear other inputs during setup.
        /// </summary>
        private bool _uiReady;

        public WpfBasketProductUpdateWindow()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            // Lets keyboard input reach this WPF window when it is shown modelessly from a Windows
            // Forms host.
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (TranslateHelper.choosenLanguage == "AR")
                _notArabic = false;

            string msgCat = TranslateHelper.checkAndTranslate("Kategori bazlı artış için kategori seçiniz.");
            string msgSub = TranslateHelper.checkAndTranslate("Alt kategori bazlı artış için alt kategori seçiniz.");
            string msgBr = TranslateHelper.checkAndTranslate("Marka bazlı artış için marka seçiniz.");

            // Each category and subcategory becomes a key/value item whose key is the id passed to
            // the product queries; a null name is shown as empty.
            CmbCategory.ItemsSource = _dbo.GetAllCategories(msgCat, true).Select(x => new WpfKeyValueComboItem { Key = x.CATID, Value = x.NAME ?? "" }).ToList();
            CmbSubcat.ItemsSource = _dbo.GetAllSubCat(msgSub).Select(x => new WpfKeyValueComboItem { Key = x.SUBCATID, Value = x.NAME ?? "" }).ToList();

            brandSearch.Configure(msgBr, true, 60, "Marka yazarak arayın…");
            // Picking a brand clears a selected category, because category comes first in
            // TryAddProducts and would otherwise be used instead of the brand.
            brandSearch.SelectionChanged += (_, __) =>
            {
                if (!_uiReady)
                    return;

                if (brandSearch.SelectedBrandId.GetValueOrDefault(-1) != -1 && GetComboInt(CmbCategory, -1) != -1)
                    CmbCategory.SelectedValue = -1;
            };
            // Starts with no filter chosen. Because _uiReady is still false, these assignments do
            // not trigger any clearing.
            CmbCategory.SelectedValue = -1;
            CmbSubcat.SelectedValue = -1;
            brandSearch.SetSelectedBrandId(-1);

            // Item order matters: indexes 0 and 1 are the cases PriceRounded switches on, and the
            // rule dialog returns a RoundIndex in the same order.
            CmbRound.Items.Add(TranslateHelper.checkAndTranslate("Tam sayıya yuvarla"));
            CmbRound.Items.Add(TranslateHelper.checkAndTranslate("0.25'in katına yuvarla"));
            CmbRound.SelectedIndex = 0;

            WpfWatermark.Attach(TxtSalesAmount, TranslateHelper.checkAndTranslate("Tutar ya da Oran giriniz"));
            WpfWatermark.Attach(TxtBuyingAmount, TranslateHelper.checkAndTranslate("Tutar ya da Oran giriniz"));
            WpfWatermark.Attach(TxtBarcode, "Barkod");

            DgBasket.ItemsSource = _rows;

            // Counts window loads to decide whether help opens automatically. An empty setting
            // becomes 1, and values 1 to 9 are raised by one, so help appears on ten loads in
            // total. At 10, or with a non-numeric value, the setting is left alone and help opens
            // only with F8.
            string basketProductUpdate = _dbo.GetSetting("BASKETPRODUCTUPDATE");
            if (basketProductUpdate == "")
            {
                _dbo.UpdateSetting("BASKETPRODUCTUPDATE", "1");
                if (_notArabic)
                    ShowHelp();
            }
            else if (int.TryParse(basketProductUpdate, out int val) && val < 10)
            {
                _dbo.UpdateSetting("BASKETPRODUCTUPDATE", (val + 1).ToString());
                if (_notArabic)
                    ShowHelp();
            }

            TxtBarcode.Focus();
            _uiReady = true;
        }

        private void ShowHelp()
        {
            try
            {
                // Opened modally with this window as owner; any exception while opening it is
                // caught and ignored, so the main window stays usable.
                WpfBasketProductUpdateHelpWindow help = new WpfBasketProductUpdateHelpWindow { Owner = this };
                help.ShowDialog();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each selector reports -1 when nothing is chosen, and TryAddProducts treats -1 as "not
        /// used".
        /// </summary>
        private int SelectedCatId => GetComboInt(CmbCategory, -1);
        private int SelectedSubcatId => GetComboInt(CmbSubcat, -1);
        private int SelectedBrandId => brandSearch.SelectedBrandId ?? -1;

        // Yuvarlama kuralı
        private double PriceRounded(double price)
        {
            // Index 0 uses Math.Round with its default to-even midpoint rule, so 12.5 becomes 12
            // and 13.5 becomes 14. Index 1 always rounds up to the next quarter: 12.30 * 4 = 49.2,
            // ceiling 50, / 4 = 12.50. Any other index, including -1, keeps two decimals.
            switch (CmbRound.SelectedIndex)
            {
                case 0: // Tam sayıya yuvarla
                    return Math.Round(price);
                case 1: // 0.25'in katına yuvarla
                    return Math.Ceiling(price * 4) / 4;
                default:
                    return Math.Round(price, 2);
            }
        }

        /// <summary>Fiyat kuralı olmadan ürün eklenemez; ikisi de boşsa false.</summary>
        private static bool RulesSatisfied(
            string salesRaw,
            string buyingRaw,
            bool salesPct,
            bool salesTl,
            bool buyingPct,
            bool buyingTl,
            int roundIndex)
        {
            // A side counts only if its text is non-empty and one of its two mode buttons is
            // checked. For example, sales "10" with percent checked and empty buying passes, while
            // "10" with neither button checked fails unless buying passes.
            bool hasSales = !string.IsNullOrEmpty(salesRaw) && (salesPct || salesTl);
            bool hasBuying = !string.IsNullOrEmpty(buyingRaw) && (buyingPct || buyingTl);
            return roundIndex >= 0 && (hasSales || hasBuying);
        }

        private bool EnsureRules()
        {
            string salesRaw = WpfWatermark.GetActualText(TxtSalesAmount).Trim();
            string buyingRaw = WpfWatermark.GetActualText(TxtBuyingAmount).Trim();
            int roundIdx = CmbRound.SelectedIndex;
            // Returns at once when the form already holds a valid rule; otherwise the rule dialog
            // opens prefilled with the current values.
            if (RulesSatisfied(
                    salesRaw,
                    buyingRaw,
                    RbSalesPct.IsChecked == true,
                    RbSalesTl.IsChecked == true,
                    RbBuyingPct.IsChecked == true,
                    RbBuyingTl.IsChecked == true,
                    roundIdx))
                return true;

            // A rounding index below 0 is passed as 0, so the dialog starts with a valid rounding
            // choice.
            WpfBulkPriceRuleWindow dlg = new WpfBulkPriceRuleWindow(
                salesRaw,
                RbSalesPct.IsChecked == true,
                RbSalesTl.IsChecked == true,
                buyingRaw,
                RbBuyingPct.IsChecked == true,
                RbBuyingTl.IsChecked == true,
                roundIdx < 0 ? 0 : roundIdx)
            {
                Owner = this
            };
            // Cancelling leaves the form unchanged and stops the add.
            if (dlg.ShowDialog() != true)
            {
                TxtBarcode.Focus();
                return false;
            }

            // The dialog's values are copied back into the form, because the price calculation in
            // TryAddProducts reads them from these controls.
            WpfWatermark.SetBoundValue(TxtSalesAmount, dlg.SalesText);
            WpfWatermark.SetBoundValue(TxtBuyingAmount, dlg.BuyingText);
            RbSalesPct.IsChecked = dlg.SalesPercent;
            RbSalesTl.IsChecked = dlg.SalesTl;
            RbBuyingPct.IsChecked = dlg.BuyingPercent;
            RbBuyingTl.IsChecked = dlg.BuyingTl;
            CmbRound.SelectedIndex = dlg.RoundIndex;

            // The copied values are checked again; if they still fail, nothing is added.
            salesRaw = WpfWatermark.GetActualText(TxtSalesAmount).Trim();
            buyingRaw = WpfWatermark.GetActualText(TxtBuyingAmount).Trim();
            roundIdx = CmbRound.SelectedIndex;
            if (!RulesSatisfied(
                    salesRaw,
                    buyingRaw,
                    RbSalesPct.IsChecked == true,
                    RbSalesTl.IsChecked == true,
                    RbBuyingPct.IsChecked == true,
                    RbBuyingTl.IsChecked == true,
                    roundIdx))
            {
                TxtBarcode.Focus();
                return false;
            }

            return true;
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            TryAddProducts();
        }

        private void TryAddProducts()
        {
            try
            {
                string barcode = WpfWatermark.GetActualText(TxtBarcode).Trim();
                // With no barcode and no filter there is nothing to look up, so the method stops
                // before any rule dialog appears.
                if (string.IsNullOrEmpty(barcode) && SelectedCatId == -1 && SelectedSubcatId == -1 && SelectedBrandId == -1)
                {
                    TxtBarcode.Focus();
                    return;
                }

                if (!EnsureRules())
                    return;

                // Filters are tried in a fixed priority: category, then subcategory with brand,
                // then subcategory, then brand. The barcode is used only when no filter is set.
                // For example, subcategory 5 with brand 2 uses the combined query and sets
                // selectedFilterType to 3.
                List<BARCODEDIMENSION> matches = null;
                int selectedFilterType = 0;
                if (SelectedCatId != -1)
                {
                    matches = _dbo.GetProductByCatId(SelectedCatId);
                    selectedFilterType = 1;
                }
                else if (SelectedSubcatId != -1 && SelectedBrandId != -1)
                {
                    matches = _dbo.GetProductBySubcatIdAndBrandId(SelectedSubcatId, SelectedBrandId);
                    selectedFilterType = 3;
                }
                else if (SelectedSubcatId != -1)
                {
                    matches = _dbo.GetProductBySubCatId(SelectedSubcatId);
                    selectedFilterType = 2;
                }
                else if (SelectedBrandId != -1)
                {
                    matches = _dbo.GetProductByBrandId(SelectedBrandId);
                    selectedFilterType = 4;
                }
                else if (!string.IsNullOrEmpty(barcode))
                {
                    BARCODEDIMENSION single = _dbo.GetProduct(barcode);
                    // A barcode with no product leaves matches null. That sends control to the
                    // new-product branch below rather than the "no product" message.
                    matches = single == null ? null : new List<BARCODEDIMENSION> { single };
                    selectedFilterType = 0;
                }

                if (matches != null)
                {
                    // An empty result resets all filters and adds nothing.
                    if (matches.Count == 0)
                    {
                        ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Seçili filtreye ait herhangi bir ürün bulunmamaktadır."), TranslateHelper.checkAndTranslate("Mesaj"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        CmbCategory.SelectedValue = -1;
                        CmbSubcat.SelectedValue = -1;
                        brandSearch.SetSelectedBrandId(-1);
                        TxtBarcode.Focus();
                        return;
                    }

                    // An empty amount is replaced with "0" before parsing, and that same text
                    // appears in the row's increase column.
                    string salesText = string.IsNullOrEmpty(WpfWatermark.GetActualText(TxtSalesAmount).Trim()) ? "0" : WpfWatermark.GetActualText(TxtSalesAmount).Trim();
                    string buyingText = string.IsNullOrEmpty(WpfWatermark.GetActualText(TxtBuyingAmount).Trim()) ? "0" : WpfWatermark.GetActualText(TxtBuyingAmount).Trim();
                    foreach (BARCODEDIMENSION product in matches)
                    {
                        // Adding stops at the first product already in the list: rows inserted
                        // earlier in this loop stay, and the filters are not reset.
                        if (_rows.Any(r => r.Barcode == product.BARCODE))
                        {
                            ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Ürün zaten fiyat güncelleme listesine ekli."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            WpfWatermark.SetBoundValue(TxtBarcode, "");
                            TxtBarcode.Focus();
                            return;
                        }

                        double newSalesPrice, newBuyingPrice;
                        // Percent mode adds a share of the current price, and TL mode adds the
                        // amount itself. A sales price of 40 with 10 gives 40 + 40 * 10 / 100 = 44
                        // in percent mode and 50 in TL mode.
                        if (RbSalesPct.IsChecked == true)
                            newSalesPrice = product.SALESPRICE + (product.SALESPRICE * _formatter.formatCurrency(salesText) / 100.00);
                        else
                            newSalesPrice = product.SALESPRICE + _formatter.formatCurrency(salesText);

                        if (RbBuyingPct.IsChecked == true)
                            newBuyingPrice = product.BUYINGPRICE + (product.BUYINGPRICE * _formatter.formatCurrency(buyingText) / 100.00);
                        else
                            newBuyingPrice = product.BUYINGPRICE + _formatter.formatCurrency(buyingText);

                        // Prices are first rounded to two decimals and then passed through the
                        // chosen rounding; 44.1234 becomes 44.12 and, with quarter rounding,
                        // 44.25.
                        double newBuyingRounded = PriceRounded(Math.Round(newBuyingPrice, 2));
                        double newSalesRounded = PriceRounded(Math.Round(newSalesPrice, 2));

                        // The increase column keeps the entered text with a % or + prefix, which
                        // EditSelectedRow later reads to find the mode. The difference is the new
                        // sales price minus the new buying price.
                        _rows.Insert(0, new BulkPriceRowVm
                        {
                            Barcode = product.BARCODE,
                            Name = product.NAME ?? "",
                            CurrentBuyingText = Math.Round(product.BUYINGPRICE, 2).ToString("0.00"),
                            BuyingIncreaseDisplay = RbBuyingPct.IsChecked == true ? "%" + buyingText : "+" + buyingText,
                            NewBuyingText = newBuyingRounded.ToString("0.00"),
                            CurrentSalesText = Math.Round(product.SALESPRICE, 2).ToString("0.00"),
                            SalesIncreaseDisplay = RbSalesPct.IsChecked == true ? "%" + salesText : "+" + salesText,
                            NewSalesText = newSalesRounded.ToString("0.00"),
                            DifferenceText = (newSalesRounded - newBuyingRounded).ToString("0.00")
                        });
                    }

                    // After a successful add, the barcode and all filters are cleared for the next
                    // entry.
                    TxtBarcode.Text = "";
                    WpfWatermark.Attach(TxtBarcode, "Barkod");
                    CmbCategory.SelectedValue = -1;
                    CmbSubcat.SelectedValue = -1;
                    brandSearch.SetSelectedBrandId(-1);
                }
                else if (selectedFilterType == 0 && !string.IsNullOrEmpty(barcode))
                {
                    // Reached when a typed barcode has no product: the new-product dialog opens
                    // with that barcode, and the field is cleared afterwards.
                    AddProductDialogHelper.ShowNewProductDialog(WpfWin32Owner.FromWindow(this), barcode, null);
                    WpfWatermark.SetBoundValue(TxtBarcode, "");
                }

                TxtBarcode.Focus();
            }
            catch (Exception ex)
            {
                // Any exception during lookup or calculation is logged and shown; rows inserted
                // before it remain in the list.
                Logger.Error("WpfBasketProductUpdate.TryAdd", ex.Message);
                ThemedMessageBox.Show(this, ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            // Only the selected row is removed; with nothing selected, a warning is shown instead.
            if (DgBasket.SelectedItem is BulkPriceRowVm row)
                _rows.Remove(row);
            else
                ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Lütfen listeden bir ürün seçiniz."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);

            TxtBarcode.Focus();
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            EditSelectedRow();
        }

        private void DgBasket_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EditSelectedRow();
        }

        private void EditSelectedRow()
        {
            // Nothing happens without a selected row, whether the call comes from F2, the edit
            // button or a double-click.
            BulkPriceRowVm row = DgBasket.SelectedItem as BulkPriceRowVm;
            if (row == null)
                return;

            WpfBulkPriceEditRowWindow dlg = new WpfBulkPriceEditRowWindow(row.Barcode, row.NewBuyingText, row.NewSalesText) { Owner = this };
            if (dlg.ShowDialog() != true)
            {
                TxtBarcode.Focus();
                return;
            }

            double oldBuyW, oldSalesW;
            // The stored current prices are parsed back from their text, and each increase is
            // recomputed in the row's own mode, found by the % prefix. For example, a current
            // price of 40 edited to 46 shows %15 in percent mode and +6 in TL mode.
            oldBuyW = _formatter.formatCurrency(row.CurrentBuyingText);
            oldSalesW = _formatter.formatCurrency(row.CurrentSalesText);
            double newBuy = dlg.NewBuying;
            double newSales = dlg.NewSales;
            bool buyPct = row.BuyingIncreaseDisplay.Contains("%");
            bool salesPct = row.SalesIncreaseDisplay.Contains("%");
            double buyInc = buyPct ? ((newBuy - oldBuyW) * 100.0 / oldBuyW) : (newBuy - oldBuyW);
            double salesInc = salesPct ? ((newSales - oldSalesW) * 100.0 / oldSalesW) : (newSales - oldSalesW);

            row.BuyingIncreaseDisplay = (buyPct ? "%" : "+") + Math.Round(buyInc, 2);
            row.SalesIncreaseDisplay = (salesPct ? "%" : "+") + Math.Round(salesInc, 2);
            row.NewBuyingText = Math.Round(newBuy, 2).ToString("0.00");
            row.NewSalesText = Math.Round(newSales, 2).ToString("0.00");
            row.DifferenceText = (newSales - newBuy).ToString("0.00");
            // Items.Refresh redraws the grid after the row's properties are changed in place.
            DgBasket.Items.Refresh();
            TxtBarcode.Focus();
        }

        private void BtnComplete_Click(object sender, RoutedEventArgs e)
        {
            // An empty list does nothing, and the user must confirm before any price is written.
            if (_rows.Count == 0)
            {
                TxtBarcode.Focus();
                return;
            }

            if (ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Ürünlerin fiyatlarını güncellemek istiyor musunuz?"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Iterates a copy of _rows. Each row first saves the new sales and buying prices,
                // with the previous buying price, through EditProducts. It then sends the new and
                // previous prices to UpdateProductsServer.
                foreach (BulkPriceRowVm row in _rows.ToList())
                {
                    double salesW = _formatter.formatCurrency(row.NewSalesText);
                    double buyW = _formatter.formatCurrency(row.NewBuyingText);
                    double prevBuyW = _formatter.formatCurrency(row.CurrentBuyingText);
                    double prevSalesW = _formatter.formatCurrency(row.CurrentSalesText);
                    _dbo.EditProducts(row.Barcode, salesW, buyW, prevBuyW);
                    _dbo.UpdateProductsServer(
                        new GetUpdateProductListResponse { BARCODE = row.Barcode, SALESPRICE = salesW, BUYINGPRICE = buyW },
                        new BARCODEDIMENSION { BARCODE = row.Barcode, BUYINGPRICE = prevBuyW, SALESPRICE = prevSalesW },
                        21);
                }

                // The list is cleared only after every row has been written. If a write throws,
                // the loop stops and the whole list stays, including rows already written.
                _rows.Clear();
                ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Güncelleme tamamlandı."), TranslateHelper.checkAndTranslate("Bilgi"), MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                Logger.Error("WpfBasketProductUpdate.Complete", ex.Message);
                ThemedMessageBox.Show(this, ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Restores the cursor after both success and failure.
                Mouse.OverrideCursor = null;
                TxtBarcode.Focus();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing while rows are listed asks for confirmation; any answer other than Yes
            // cancels the close.
            if (_rows.Count != 0 && ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Sepet içerisinde ekli ürün bulunmaktadır. Çıkmak istediğinize emin misiniz?"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                e.Cancel = true;
                TxtBarcode.Focus();
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled in the preview (tunnelling) phase, so the shortcuts act before the focused
            // control, including the barcode box, handles the key. F1 completes, F2 edits, F3
            // removes, F8 shows help and Escape closes.
            if (e.Key == Key.F1)
            {
                BtnComplete_Click(sender, e);
                e.Handled = true;
            }
            else if (e.Key == Key.F2)
            {
                BtnEdit_Click(sender, e);
                e.Handled = true;
            }
            else if (e.Key == Key.F3)
            {
                BtnRemove_Click(sender, e);
                e.Handled = true;
            }
            else if (e.Key == Key.F8)
            {
                ShowHelp();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }

        private void TxtBarcode_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the barcode box adds products the same way as the Add button.
            if (e.Key == Key.Enter)
            {
                TryAddProducts();
                e.Handled = true;
            }
        }

        private void CmbCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_uiReady)
                return;

            // Choosing a category clears subcategory and brand, because category comes first in
            // TryAddProducts; choosing -1 clears nothing.
            if (GetComboInt(CmbCategory, -1) != -1)
            {
                CmbSubcat.SelectedValue = -1;
                brandSearch.SetSelectedBrandId(-1);
            }
        }

        private void CmbSubcat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_uiReady)
                return;

            // A subcategory clears the category but keeps the brand, since subcategory and brand
            // can be combined in one query.
            if (GetComboInt(CmbSubcat, -1) != -1)
                CmbCategory.SelectedValue = -1;
        }

        private void TxtBarcode_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_uiReady)
                return;

            // Typing a barcode clears all filters, since any filter would take priority over the
            // barcode.
            if (!string.IsNullOrEmpty(WpfWatermark.GetActualText(TxtBarcode).Trim()))
            {
                CmbCategory.SelectedValue = -1;
                CmbSubcat.SelectedValue = -1;
                brandSearch.SetSelectedBrandId(-1);
            }
        }

        private void CmbCategory_DropDownOpened(object sender, EventArgs e)
        {
            // Opening either filter list clears the barcode, so the filter chosen next is the one
            // used.
            WpfWatermark.SetBoundValue(TxtBarcode, "");
        }

        private void CmbSubcat_DropDownOpened(object sender, EventArgs e)
        {
            WpfWatermark.SetBoundValue(TxtBarcode, "");
        }
    }
}
