/*
 * Shows a WPF dialog that creates a new product record or edits an existing one, which is found by
 * barcode in either the live or the deleted product tables. The constructor looks up the product
 * and keeps it in `_pendingProduct`; after the window first appears, a background dispatcher pass
 * fills the combo boxes and only then copies the product into the fields. The quantity saved is
 * the current stock plus the amount typed to add, and the total box is recomputed whenever either
 * changes. Saving checks the input, resolves the brand and subcategory, then inserts the record or
 * writes a history snapshot and updates it. After that it syncs the quick-sales slot and the
 * favorite flag and calls the caller's callback.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.utils;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.Component.StockPages
{
    public partial class WpfAddEditProductWindow : Window
    {
        /// <summary>
        /// Single data-access instance used for every lookup and write made by this window.
        /// </summary>
        private DBOperations dbo = new DBOperations();
        /// <summary>
        /// Chooses the save path: insert when false, history snapshot plus update when true. It is
        /// set in the constructor or later by `txtBarcode_KeyDown`.
        /// </summary>
        private bool isEditMode = false;
        /// <summary>
        /// Key of the record as it was loaded. Update, history lookup and the history button use it
        /// rather than the barcode text box.
        /// </summary>
        private string originalBarcode = "";
        /// <summary>
        /// Invoked only after a save has completed without an exception.
        /// </summary>
        private Action onSavedCallback;
        /// <summary>0 = mal kabul, 1 = silinenler, 2 = toptan satış.</summary>
        private readonly int _productSource;
        /// <summary>
        /// Shared by all instances so that repeated barcode generation draws from one sequence.
        /// </summary>
        private static readonly Random _barcodeRng = new Random();

        /// <summary>Komuttan açıldığında önce pencere gösterilir, alanlar arka planda yüklenir — görünür gecikme yok.</summary>
        private BARCODEDIMENSION _pendingProduct;
        /// <summary>
        /// Guards the deferred combo load so it runs at most once.
        /// </summary>
        private bool _combosLoaded;

        // productSource: 0 = mal kabul, 1 = silinenler, 2 = toptan satış
        public WpfAddEditProductWindow(string barcodeStr = "", Action onSaved = null, int productSource = 0)
        {
            // Must be set before `ResolveProductForWindow` runs below, because that method
            // branches on it.
            _productSource = productSource;
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            Loaded += (_, __) =>
                WpfWindowPlacementHelper.FitToWorkArea(this, 0.96, 0.92, 960, 880);
            onSavedCallback = onSaved;
            // Lets the window receive keyboard input correctly when it is shown modelessly from a
            // Windows Forms message loop.
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);

            btnPrintLabel.Content = TranslateHelper.checkAndTranslate("Etiket Bas");

            // Önce pencere gösterilsin: Window.Show(owner) sırasında ağır combobox doldurma indirilir.
            Loaded += OnFirstLoadCombos;

            // Any failure in the setting lookup is swallowed, and the extra price panel simply
            // stays hidden.
            bool multiPricesEnabled = false;
            try { multiPricesEnabled = dbo.MultiSalesPriceStatus(); } catch { }
            if (multiPricesEnabled)
                pnlMultiPrices.Visibility = Visibility.Visible;

            if (!string.IsNullOrEmpty(barcodeStr))
            {
                // Fields are not filled here. The product is parked in `_pendingProduct` for
                // `OnFirstLoadCombos`.
                var existing = ResolveProductForWindow(barcodeStr);
                if (existing != null)
                {
                    isEditMode = true;
                    originalBarcode = existing.BARCODE;
                    txtTitle.Text = "Ürün Düzenle";
                    _pendingProduct = existing;
                    // In edit mode the barcode cannot be typed over or regenerated.
                    txtBarcode.IsReadOnly = true;
                    btnGenerateBarcode.Visibility = Visibility.Collapsed;
                }
                else if (_productSource == 1)
                {
                    // A message box cannot be owned by a window that has not loaded yet, so the
                    // error and the close are deferred to Loaded.
                    Loaded += OnLoadedMissingDeletedProduct;
                }
                else
                {
                    // Unknown barcode: it is kept as the key of a new product.
                    txtBarcode.Text = barcodeStr;
                }
            }

            // A new product starts from current stock 0. Editing makes the current stock box
            // editable so the stored baseline can be corrected.
            if (!isEditMode)
                InitQuantityFieldsForNewProduct();
            else
                EnableEditableStockBaseline();

            // Keeps the total in step when the baseline changes. The add box has its own handler,
            // `TxtAddQty_TextChanged`.
            txtCurrentQty.TextChanged += (_, __) => RefreshQuantityTotalDisplay();
            KeyDown += Window_KeyDown;
        }

        private void OnFirstLoadCombos(object sender, RoutedEventArgs e)
        {
            // Detaches itself so later Loaded events do not queue the work again.
            Loaded -= OnFirstLoadCombos;
            // Background priority lets the window render before the database-heavy filling runs.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_combosLoaded) return;
                _combosLoaded = true;
                try
                {
                    // Order matters: units, categories and KDV rates must exist before
                    // `PopulateFields` selects values in them, and it may also replace the KDV
                    // list.
                    LoadComboboxes();
                    FillKdvCombo();
                    if (_pendingProduct != null)
                    {
                        PopulateFields(_pendingProduct);
                        _pendingProduct = null;
                    }

                    // Print control value 2 hides the label button. `BtnPrintLabel_Click` prints
                    // only for 1 or 3.
                    if (dbo.GetPrintControl() == 2)
                        btnPrintLabel.Visibility = Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    // Failures are only logged, so the window stays open with whatever was filled
                    // before the error.
                    try { Logger.Error("WpfAddEditProduct.LoadCombos", ex.Message); } catch { }
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Tries the trimmed text as typed, then upper-case, then lower-case, and returns the first
        /// hit or null. For "ab12" the lookups are "ab12", "AB12", "ab12". For "1234" the upper and
        /// lower forms are equal, so the third lookup is skipped. Empty or whitespace input returns
        /// null without a lookup.
        /// </summary>
        private BARCODEDIMENSION ResolveProductForWindow(string barcodeStr)
        {
            var code = (barcodeStr ?? "").Trim();
            if (code.Length == 0) return null;
            var upper = code.ToUpperInvariant();
            var lower = code.ToLowerInvariant();

            // Deleted-products mode searches only the deleted table, with the same case fallbacks.
            if (_productSource == 1)
            {
                var d = dbo.GetDeletedProduct(code);
                if (d == null) d = dbo.GetDeletedProduct(upper);
                if (d == null && !string.Equals(lower, upper, StringComparison.Ordinal))
                    d = dbo.GetDeletedProduct(lower);
                return d;
            }

            var p = dbo.GetProduct(code);
            if (p == null) p = dbo.GetProduct(upper);
            if (p == null && !string.Equals(lower, upper, StringComparison.Ordinal))
                p = dbo.GetProduct(lower);
            return p;
        }

        /// <summary>Düzenleme/silinen ürün: mevcut stok + eklenecek = toplam akışı.</summary>
        private void EnableEditableStockBaseline()
        {
            txtCurrentQty.Style = null;
            txtCurrentQty.IsReadOnly = false;
            txtCurrentQty.Focusable = true;
        }

        private void InitQuantityFieldsForNewProduct()
        {
            txtCurrentQty.Text = "0";
            txtAddQty.Text = "";
            RefreshQuantityTotalDisplay();
        }

        /// <summary>
        /// Parses tr-TR first, where ',' is the decimal and '.' the group separator. Group
        /// separators are allowed only when a comma or several dots appear, so "1.234,5" gives
        /// 1234.5. A lone dot such as "1.5" fails tr-TR and then parses as invariant 1.5. Spaces
        /// are removed first. Empty text, or text that no path can parse, yields 0.
        /// </summary>
        private static double ParseQtyString(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return 0;
            s = s.Trim().Replace(" ", "");
            // Removing AllowThousands keeps a single dot from being read as a tr-TR group
            // separator ("1.5" would otherwise become 15).
            if (double.TryParse(s, s.Contains(",") || s.IndexOf('.') != s.LastIndexOf('.') ? System.Globalization.NumberStyles.Any : System.Globalization.NumberStyles.Any & ~System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.GetCultureInfo("tr-TR"), out var tr))
                return tr;
            if (double.TryParse(s.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var inv))
                return inv;
            // Last attempt turns dots into commas for tr-TR. Any failure becomes 0 instead of an
            // exception.
            try { return Convert.ToDouble(s.Replace(".", ","), System.Globalization.CultureInfo.GetCultureInfo("tr-TR")); } catch { return 0; }
        }

        /// <summary>
        /// Null checks let this run even when a control field is still unset. The total is
        /// display-only, and save recomputes it from the two inputs.
        /// </summary>
        private void RefreshQuantityTotalDisplay()
        {
            double cur = ParseQtyString(txtCurrentQty?.Text);
            double add = ParseQtyString(txtAddQty?.Text);
            if (txtTotalQty != null)
                txtTotalQty.Text = (cur + add).ToString("0.####", System.Globalization.CultureInfo.GetCultureInfo("tr-TR"));
        }

        private void TxtAddQty_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) => RefreshQuantityTotalDisplay();

        /// <summary>
        /// Runs once on load when a deleted-product barcode was not found: shows the error, then
        /// closes.
        /// </summary>
        private void OnLoadedMissingDeletedProduct(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoadedMissingDeletedProduct;
            ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Ürün bulunamadı!"), TranslateHelper.checkAndTranslate("Hata"), MessageBoxButton.OK, MessageBoxImage.Error);
            Close();
        }

        /// <summary>Eski WinForms formlarından tek barkod opsiyonu (Program.cs StockPage).</summary>
        public static bool? ShowDialogFromWinForms(System.Windows.Forms.IWin32Window winFormsOwner, string barcode, Action onSaved = null, int productSource = 0)
        {
            // A null barcode becomes empty, which opens the window as a blank new product.
            var win = new WpfAddEditProductWindow(barcode ?? "", onSaved, productSource);
            // With a valid Windows Forms handle the dialog is owned by that form, so it stays
            // above it. A zero handle leaves it unowned.
            if (winFormsOwner != null && winFormsOwner.Handle != IntPtr.Zero)
            {
                var interop = new System.Windows.Interop.WindowInteropHelper(win);
                interop.Owner = winFormsOwner.Handle;
            }
            // Returns true only when `BtnSave_Click` sets `DialogResult`, and null or false when
            // the dialog is cancelled or closed.
            return win.ShowDialog();
        }

        private void FillKdvCombo()
        {
            var rates = KdvRatesHelper.GetRates(dbo);
            cmbKdv.ItemsSource = rates;
            // Preselects the allowed rate nearest 20 for new products. `PopulateFields` overrides
            // it when editing.
            cmbKdv.SelectedItem = KdvRatesHelper.NearestAllowed(20, dbo);
        }

        private void LoadComboboxes()
        {
            var units = dbo.GetAllUnits();
            // Combo items carry the database id in Key and the name in Value. The selection
            // handlers unbox Key as int.
            cmbUnit.ItemsSource = units.Select(x => new WpfKeyValueComboItem { Key = x.UNITID, Value = x.NAME ?? "" }).ToList();
            cmbUnit.DisplayMemberPath = "Value";
            cmbUnit.SelectedValuePath = "Key";
            var adet = dbo.GetAdetUnit();
            // Default unit is the one returned by `GetAdetUnit`, else the first unit, else none.
            if (adet != null) cmbUnit.SelectedValue = adet.UNITID;
            else if (units.Count > 0) cmbUnit.SelectedIndex = 0;

            var categories = dbo.GetAllCategories();
            cmbCategory.ItemsSource = categories.Select(x => new WpfKeyValueComboItem { Key = x.CATID, Value = x.NAME ?? "" }).ToList();
            cmbCategory.DisplayMemberPath = "Value";
            cmbCategory.SelectedValuePath = "Key";
            // Selecting the first category raises the category selection handler, which fills the
            // subcategory list.
            if (categories.Count > 0) cmbCategory.SelectedIndex = 0;

            brandSearch.Configure(null, false, 60, "Marka yazın… (isteğe bağlı)");
            brandSearch.ClearSelection();
        }

        /// <summary>
        /// Rebuilds the subcategory list for the chosen category and selects its first entry. When
        /// no category is selected, the old list is left in place.
        /// </summary>
        private void cmbCategory_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cmbCategory.SelectedValue != null)
            {
                int catId = (int)cmbCategory.SelectedValue;
                var subCats = dbo.GetAllSubCategories(catId);
                cmbSubCategory.ItemsSource = subCats.Select(x => new WpfKeyValueComboItem { Key = x.SUBCATID, Value = x.NAME ?? "" }).ToList();
                cmbSubCategory.DisplayMemberPath = "Value";
                cmbSubCategory.SelectedValuePath = "Key";
                if (subCats.Count > 0) cmbSubCategory.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Writes every number with tr-TR formatting so the parsers read it back unchanged. Missing
        /// secondary prices are shown as 0, which the save turns back into null through the history
        /// snapshot.
        /// </summary>
        private void PopulateFields(BARCODEDIMENSION product)
        {
            txtBarcode.Text = product.BARCODE;
            txtName.Text = product.NAME;
            txtSalesPrice.Text = product.SALESPRICE.ToString(System.Globalization.CultureInfo.GetCultureInfo("tr-TR"));
            txtSalesPrice2.Text = (product.SALESPRICE2 ?? 0).ToString(System.Globalization.CultureInfo.GetCultureInfo("tr-TR"));
            txtSalesPrice3.Text = (product.SALESPRICE3 ?? 0).ToString(System.Globalization.CultureInfo.GetCultureInfo("tr-TR"));
            txtBuyingPrice.Text = product.BUYINGPRICE.ToString(System.Globalization.CultureInfo.GetCultureInfo("tr-TR"));
            txtCurrentQty.Text = product.QUANTITY.ToString(System.Globalization.CultureInfo.GetCultureInfo("tr-TR"));
            txtAddQty.Text = "";
            // The stored quantity becomes the baseline and the add box is cleared, so total equals
            // stock until the user adds.
            RefreshQuantityTotalDisplay();
            txtCriticalStock.Text = product.CRITICALSTOCK.ToString(System.Globalization.CultureInfo.GetCultureInfo("tr-TR"));

            double savedKdv = product.KDV;
            var rates = KdvRatesHelper.GetRates(dbo);
            // Matches within 0.01. A saved rate missing from the allowed list is inserted and the
            // list is re-sorted, so an old product keeps its rate. Example: rates [0, 10, 20] and
            // a saved 8 give [0, 8, 10, 20] with 8 selected.
            if (!rates.Any(r => Math.Abs(r - savedKdv) < 0.01))
            {
                rates.Add(savedKdv);
                rates = rates.OrderBy(r => r).ToList();
                cmbKdv.ItemsSource = rates;
                cmbKdv.SelectedItem = savedKdv;
            }
            else
            {
                cmbKdv.SelectedItem = rates.First(r => Math.Abs(r - savedKdv) < 0.01);
            }

            chkQuickSales.IsChecked = product.QUICKSALES > 0;
            // Tag keeps the existing slot number. An unchecked box clears it.
            if (product.QUICKSALES > 0)
                chkQuickSales.Tag = product.QUICKSALES;
            else
                chkQuickSales.Tag = null;
            chkFavorite.IsChecked = dbo.IsFavorite(product.BARCODE);
            chkLocal.IsChecked = product.YERLI;
            ApplyProductCodeCheckboxes(product.PRODUCTCODE);

            cmbUnit.SelectedValue = product.UNITID;
            brandSearch.SetSelectedBrandId(product.BRANDID);

            // The handler is detached so that setting the category does not reset the subcategory
            // to the first entry. The list is rebuilt here and the product's own subcategory is
            // selected when it is still valid. `finally` reattaches the handler even if a lookup
            // throws.
            cmbCategory.SelectionChanged -= cmbCategory_SelectionChanged;
            try
            {
                cmbCategory.SelectedValue = product.CATID;
                var subCats = dbo.GetAllSubCategories(product.CATID);
                cmbSubCategory.ItemsSource = subCats.Select(x => new WpfKeyValueComboItem { Key = x.SUBCATID, Value = x.NAME ?? "" }).ToList();
                cmbSubCategory.DisplayMemberPath = "Value";
                cmbSubCategory.SelectedValuePath = "Key";
                if (product.SUBCATID > 0 && subCats.Any(s => s.SUBCATID == product.SUBCATID))
                    cmbSubCategory.SelectedValue = product.SUBCATID;
                else if (subCats.Count > 0)
                    cmbSubCategory.SelectedIndex = 0;
                else
                    cmbSubCategory.SelectedIndex = -1;
            }
            finally
            {
                cmbCategory.SelectionChanged += cmbCategory_SelectionChanged;
            }

            txtSalesPrice4.Text = (product.SALESPRICE4 ?? 0).ToString(System.Globalization.CultureInfo.GetCultureInfo("tr-TR"));
            txtSalesPrice5.Text = (product.SALESPRICE5 ?? 0).ToString(System.Globalization.CultureInfo.GetCultureInfo("tr-TR"));

            // Product history is available only once an existing record is loaded.
            btnProductHistory.Visibility = Visibility.Visible;
        }

        /// <summary>Yeni ürün için çakışmayan barkod üretir.</summary>
        private void btnGenerateBarcode_Click(object sender, RoutedEventArgs e)
        {
            // Builds "2" followed by nine random digits and then "4", which is 11 characters; the
            // upper bound of `Next` is exclusive. It tries up to 20 candidates against the live
            // table.
            string code = null;
            for (int attempt = 0; attempt < 20; attempt++)
            {
                string candidate = "2" + _barcodeRng.Next(100000000, 999999999).ToString() + "4";
                if (dbo.GetProduct(candidate) == null) { code = candidate; break; }
            }
            // After 20 collisions an unchecked candidate is used. The duplicate check in
            // `BtnSave_Click` still rejects it if it is taken.
            if (code == null)
                code = "2" + _barcodeRng.Next(100000000, 999999999).ToString() + "4";
            txtBarcode.Text = code;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The key is trimmed and upper-cased before validation, so a barcode typed in
                // lower case is saved in upper case.
                string barcode = txtBarcode.Text.Trim().ToUpperInvariant();
                if (string.IsNullOrEmpty(barcode)) { ThemedMessageBox.Show(this, "Barkod boş olamaz.", "Hata", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
                if (string.IsNullOrEmpty(txtName.Text.Trim())) { ThemedMessageBox.Show(this, "Ürün adı boş olamaz.", "Hata", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

                // Same parsing rules as `ParseQtyString`, except the last fallback throws.
                // Unparseable price or stock text therefore aborts the save through the outer
                // catch, with the error shown.
                double ParseValue(string s)
                {
                    if (string.IsNullOrWhiteSpace(s)) return 0;
                    s = s.Trim().Replace(" ", "");
                    if (double.TryParse(s, s.Contains(",") || s.IndexOf('.') != s.LastIndexOf('.') ? System.Globalization.NumberStyles.Any : System.Globalization.NumberStyles.Any & ~System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.GetCultureInfo("tr-TR"), out var tr)) return tr;
                    if (double.TryParse(s.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var inv)) return inv;
                    return Convert.ToDouble(s.Replace(".", ","), System.Globalization.CultureInfo.GetCultureInfo("tr-TR"));
                }

                double sPrice = ParseValue(txtSalesPrice.Text);
                double bPrice = ParseValue(txtBuyingPrice.Text);
                RefreshQuantityTotalDisplay();
                // Saved stock is baseline plus addition. For example, current 10 and add 2,5 save
                // 12.5.
                double qty = ParseValue(txtCurrentQty.Text) + ParseValue(txtAddQty.Text);
                // Unboxes the selected rate as a double. With no selection the KDV is 0.
                double kdv = cmbKdv.SelectedItem != null ? (double)cmbKdv.SelectedItem : 0;
                double crit = ParseValue(txtCriticalStock.Text);
                double s2 = ParseValue(txtSalesPrice2.Text);
                double s3 = ParseValue(txtSalesPrice3.Text);
                double s4 = ParseValue(txtSalesPrice4.Text);
                double s5 = ParseValue(txtSalesPrice5.Text);

                // If nothing is selected, the unit falls back to `GetAdetUnit` and then to id 1,
                // and the category falls back to id 1.
                int unitId = cmbUnit.SelectedValue != null ? (int)cmbUnit.SelectedValue : (dbo.GetAdetUnit()?.UNITID ?? 1);
                int catId = cmbCategory.SelectedValue != null ? (int)cmbCategory.SelectedValue : 1;
                if (!TryResolveBrandIdForSave(out int brandId, out var brandErr))
                {
                    ThemedMessageBox.Show(this, brandErr ?? "Marka alanı geçersiz.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // A subcategory must be chosen whenever the list has entries. An empty list is
                // allowed, and `ResolveOrCreateSubCatId` handles it below.
                if (cmbSubCategory.ItemsSource != null && cmbSubCategory.Items.Count > 0 && cmbSubCategory.SelectedValue == null)
                {
                    ThemedMessageBox.Show(this, "Lütfen alt kategori seçiniz.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                int subCatId = cmbSubCategory.SelectedValue != null ? (int)cmbSubCategory.SelectedValue : 0;

                try
                {
                    // May replace a stale or zero id with the category's first subcategory, or
                    // create one.
                    subCatId = ResolveOrCreateSubCatId(catId, subCatId);
                }
                catch (Exception subEx)
                {
                    ThemedMessageBox.Show(this, "Alt kategori cozulemedi: " + subEx.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                bool allowPriceChangeInSale = chkChangePrice.IsChecked == true;
                bool quickSales = chkQuickSales.IsChecked == true;
                bool favorite = chkFavorite.IsChecked == true;
                bool islocal = chkLocal.IsChecked == true;
                bool sendToOdeal = chkOdeal.IsChecked == true;

                // Two-character flag string. See `EncodeProductFlags` and
                // `ApplyProductCodeCheckboxes` for the encoding.
                string productCode = EncodeProductFlags(allowPriceChangeInSale, sendToOdeal);

                if (!isEditMode)
                {
                    // In restaurant mode, new keys get the "RST-" prefix, and the rest is cut to
                    // 21 characters, so the key is at most 25. For example, "ABC" becomes
                    // "RST-ABC".
                    if (RestaurantMode.IsRestaurantMode && !barcode.StartsWith("RST-", StringComparison.OrdinalIgnoreCase))
                    {
                        string prefixed = barcode.Length > 21 ? barcode.Substring(0, 21) : barcode;
                        string oldBarcode = "RST-" + prefixed;
                        Logger.Info("WpfAddEditProductWindow.BtnSave_Click", $"RestoranMode: barkod RST- prefix ile yeniden adlandirildi: {barcode} -> {oldBarcode}");
                        barcode = oldBarcode;
                    }
                    // The duplicate check uses the final, prefixed key with a single exact lookup.
                    if (dbo.GetProduct(barcode) != null) { ThemedMessageBox.Show(this, "Bu barkod zaten kullanılıyor!", "Hata", MessageBoxButton.OK, MessageBoxImage.Error); return; }
                    dbo.AddBarcodeDimension(barcode, txtName.Text.Trim(), catId, subCatId, brandId, unitId, qty, sPrice, bPrice, kdv, islocal, (int)crit, s2, s3, s4, s5, productCode);
                    dbo.AddLog(2, "Ürün Eklendi", "Barcode: " + barcode);
                    // Runs after the insert because it reads the saved record to learn the current
                    // slot.
                    TrySyncQuickSalesSlot(barcode, quickSales);
                }
                else
                {
                    // The history entry pairs the stored record with a snapshot of the new values.
                    // It is skipped when the original key no longer exists.
                    var oldProduct = dbo.GetProduct(originalBarcode);
                    if (oldProduct != null)
                    {
                        var snapshot = BuildSnapshotForHistory(oldProduct, barcode, txtName.Text.Trim(), catId, subCatId, brandId, unitId, qty, sPrice, bPrice, kdv, islocal, (int)crit, s2, s3, s4, s5, productCode);
                        dbo.AddBarcodeHistroy(oldProduct, snapshot, 0);
                    }
                    // Passes both the original key and the upper-cased text, so a key stored in
                    // lower case is written back in upper case.
                    dbo.UpdateBarcodeDimension(originalBarcode, barcode, txtName.Text.Trim(), catId, subCatId, brandId, unitId, qty, sPrice, bPrice, kdv, islocal, (int)crit, s2, s3, s4, s5, productCode);
                    dbo.AddLog(2, "Ürün Düzenlendi", "Barcode: " + barcode);
                    TrySyncQuickSalesSlot(barcode, quickSales);
                }

                // The favorite state is written both ways, so unchecking removes an existing
                // favorite.
                if (favorite) dbo.AddFavorite(barcode);
                else dbo.RemoveFavorite(barcode);

                ThemedMessageBox.Show(this, "Ürün başarıyla kaydedildi.", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
                onSavedCallback?.Invoke();
                // Closes the dialog and makes `ShowDialog` return true to
                // `ShowDialogFromWinForms`.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                // Any exception in the save, including a `ParseValue` failure, ends here. Database
                // calls that already ran are not undone.
                ThemedMessageBox.Show(this, "Hata: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>Legacy product_code: pos_code[0]=fiyat serbest, [1]=Ödeal (ödeme dagitim).</summary>
        private static string EncodeProductFlags(bool allowPriceChangeInSale, bool sendToOdeal)
        {
            // For example, price change allowed without the second flag gives "10", and both flags
            // give "11".
            return (allowPriceChangeInSale ? "1" : "0") + (sendToOdeal ? "1" : "0");
        }

        /// <summary>
        /// Reads the two-character form produced by `EncodeProductFlags`: "01" means price change
        /// off and the second flag on. A lone "1" turns on only price change. Null, "0" or any
        /// other value turns both off.
        /// </summary>
        private void ApplyProductCodeCheckboxes(string productCode)
        {
            bool allowChange = false;
            bool odeal = false;
            string pc = productCode ?? "0";
            if (pc.Length >= 2 && (pc[0] == '0' || pc[0] == '1') && (pc[1] == '0' || pc[1] == '1'))
            {
                allowChange = pc[0] == '1';
                odeal = pc[1] == '1';
            }
            else if (pc == "1")
                allowChange = true;
            chkChangePrice.IsChecked = allowChange;
            chkOdeal.IsChecked = odeal;
        }

        /// <summary>
        /// Reads the saved record to get its current slot. When quick sales are wanted and the
        /// product is already placed, nothing happens. When the list is full, the user is warned.
        /// Otherwise the product goes to slot used + 1, so with 3 used it gets slot 4. Unchecking
        /// removes only a product that has a slot. Errors show a warning and are not rethrown, so
        /// the save still finishes.
        /// </summary>
        private void TrySyncQuickSalesSlot(string barcode, bool wantQuickSales)
        {
            var bc = (barcode ?? "").Trim();
            if (string.IsNullOrEmpty(bc)) return;
            var p = dbo.GetProduct(bc);
            if (p == null) return;
            int slot = p.QUICKSALES;
            try
            {
                if (wantQuickSales)
                {
                    if (slot > 0) return;
                    int max = dbo.GetQuickSalesMaxCount();
                    int used = dbo.FastSales().Count;
                    if (used >= max)
                    {
                        ThemedMessageBox.Show(this,
                            "Hızlı satış listesi dolu (" + max + " ürün). Ürün kaydedildi ancak hızlı satışa eklenmedi. Ayarlardan kotayı artırabilir veya listeden ürün çıkarabilirsiniz.",
                            "Hızlı satış", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    dbo.AddQuickSalesProduct(bc, used + 1);
                }
                else if (slot > 0)
                    dbo.DeleteQuickSalesProduct(bc);
            }
            catch (Exception ex)
            {
                ThemedMessageBox.Show(this, "Hızlı satış güncellenemedi: " + ex.Message, "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Keeps the given id when it belongs to the category, otherwise takes the category's first
        /// subcategory. If the category has none, it creates "GENEL" and re-reads the list. It
        /// throws when even that leaves the list empty, and `BtnSave_Click` reports that and stops.
        /// </summary>
        private int ResolveOrCreateSubCatId(int catId, int currentSubCatId)
        {
            var subCats = dbo.GetAllSubCategories(catId);
            if (currentSubCatId > 0 && subCats.Any(s => s.SUBCATID == currentSubCatId))
                return currentSubCatId;
            if (subCats.Count > 0)
                return subCats[0].SUBCATID;

            dbo.AddSubCat("GENEL", catId);
            subCats = dbo.GetAllSubCategories(catId);
            if (subCats.Count > 0)
                return subCats[0].SUBCATID;
            throw new InvalidOperationException("Alt kategori olusturulamadi (CATID=" + catId + ").");
        }

        /// <summary>
        /// A blank brand field maps to the id from `EnsureEmptyNameBrandId`, which must be
        /// positive. Typed text must validate to a positive id. In every failure case
        /// `errorMessage` is set to the control's error or a default text.
        /// </summary>
        private bool TryResolveBrandIdForSave(out int brandId, out string errorMessage)
        {
            brandId = 0;
            errorMessage = null;
            if (string.IsNullOrWhiteSpace(brandSearch.SelectedBrandName))
            {
                brandId = dbo.EnsureEmptyNameBrandId();
                if (brandId > 0)
                    return true;
                errorMessage = "Varsayılan marka kaydı oluşturulamadı. Destek ile iletişime geçin veya bir marka seçin.";
                return false;
            }

            if (brandSearch.TryGetValidatedBrandId(out var resolved, out var err) && resolved > 0)
            {
                brandId = resolved;
                return true;
            }

            errorMessage = string.IsNullOrEmpty(err) ? "Geçersiz marka. Listeden seçin veya alanı boş bırakın." : err;
            return false;
        }

        /// <summary>Yeni değerlerle ürün anlık görüntüsü (fiyat tarihçesi için).</summary>
        private static BARCODEDIMENSION BuildSnapshotForHistory(BARCODEDIMENSION old, string newBarcode, string name, int catId, int subCatId, int brandId, int unitId, double qty, double sPrice, double bPrice, double kdv, bool yerli, int crit, double s2, double s3, double s4, double s5, string productFlagCode)
        {
            // Builds the after-state for the history record from the new values. The name is
            // upper-cased, zero secondary prices become null, and `DELETED` is false. `QUICKSALES`
            // and `UPDATEDDATE` are copied from the old record, and flags fall back to the old
            // code and then "0" when null.
            return new BARCODEDIMENSION
            {
                BARCODE = newBarcode.Trim(),
                PRODUCTCODE = productFlagCode ?? old.PRODUCTCODE ?? "0",
                NAME = name.Trim().ToUpper(),
                CATID = catId,
                SUBCATID = subCatId,
                BRANDID = brandId,
                UNITID = unitId,
                QUANTITY = qty,
                SALESPRICE = sPrice,
                SALESPRICE2 = s2 != 0 ? s2 : (double?)null,
                SALESPRICE3 = s3 != 0 ? s3 : (double?)null,
                SALESPRICE4 = s4 != 0 ? s4 : (double?)null,
                SALESPRICE5 = s5 != 0 ? s5 : (double?)null,
                BUYINGPRICE = bPrice,
                KDV = kdv,
                DELETED = false,
                YERLI = yerli,
                CRITICALSTOCK = crit,
                QUICKSALES = old.QUICKSALES,
                UPDATEDDATE = old.UPDATEDDATE,
            };
        }

        /// <summary>
        /// Prints a label only for a numeric barcode that already exists in the live table, and
        /// only when print control is 1 or 3. The name and price come from the form fields, and the
        /// date is the newest matching history entry, or now.
        /// </summary>
        private void BtnPrintLabel_Click(object sender, RoutedEventArgs e)
        {
            string barcode = txtBarcode.Text.Trim();
            if (string.IsNullOrEmpty(barcode))
            {
                ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Lütfen barkodu giriniz."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (!BarcodeFiltering.checkBarcode(barcode))
            {
                ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Lütfen sadece ürün üzerindeki sayılardan oluşan barkodu okutunuz."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (string.IsNullOrWhiteSpace(txtName.Text) || string.IsNullOrWhiteSpace(txtSalesPrice.Text))
            {
                ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Ürün adı ve satış fiyatı etiket için gereklidir."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            int print_control = dbo.GetPrintControl();
            // For any other print control value it returns without a message.
            if (print_control != 1 && print_control != 3) return;
            string print_type = dbo.GetPrintType();
            string printer_name = dbo.GetPrinterName();
            string print_title = dbo.GetPrintTitle();
            string print_subTitle = dbo.GetPrintSubTitle();
            string print_stickerType = dbo.GetPrintStickerType();
            string print_date = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
            var formatter = new Formatter();
            // The label needs the stored record, so a new product must be saved first.
            var product = dbo.GetProduct(barcode);
            if (product == null)
            {
                ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Ürün veritabanında bulunamadı. Etiket için önce ürünü kaydedin."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // barcode_value_history DATE_COLUMN izlerini kullan: etiket tarihi.
            // Düzenleme modunda eski barkod (originalBarcode) kullanılır, kullanıcı yazıdaki barkodu değiştirse bile history barkod eski olduğu için eşleşir.
            var barcodeForHistory = isEditMode ? (originalBarcode ?? barcode) : barcode;
            // In edit mode the history lookup uses the original key.
            var valueHistory = dbo.ProductValueHistory(barcodeForHistory.Trim()).ToArray();
            string stickerDate = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
            if (valueHistory.Length > 0)
            {
                // Only entries of type 3 or 14 set the label date. If there are none, or if
                // reading the maximum throws, the current time is kept.
                var priceHistory = valueHistory.Where(x => x.TYPE == 3 || x.TYPE == 14);
                if (priceHistory.Any())
                {
                    try
                    {
                        stickerDate = priceHistory.Max(y => y.DATE).ToString("dd.MM.yyyy HH:mm:ss");
                    }
                    catch { }
                }
            }
            var posPrint = new POSPrint(printer_name, print_type, print_title, print_subTitle, print_date, print_stickerType);
            // Prints the unsaved form values for name, price and local flag, together with the
            // stored product.
            posPrint.printSticker(barcode, product, txtName.Text.Trim(), formatter.formatCurrency(txtSalesPrice.Text.Trim()), chkLocal.IsChecked == true, stickerDate, true);
        }

        private void BtnProductHistory_Click(object sender, RoutedEventArgs e)
        {
            // Uses the stored key in edit mode, otherwise the typed barcode. Empty text does
            // nothing.
            string barcode = (isEditMode ? originalBarcode : txtBarcode.Text).Trim();
            if (string.IsNullOrEmpty(barcode)) return;
            var owner = this;
            var win = new WpfProductValueHistoryWindow(barcode, txtName.Text ?? "", false) { Owner = owner };
            win.ShowDialog();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// Escape closes the window. Enter saves unless the barcode box has focus, because Enter
        /// there runs the lookup in `txtBarcode_KeyDown`.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) BtnCancel_Click(null, null);
            if (e.Key == Key.Enter && !txtBarcode.IsFocused) BtnSave_Click(null, null);
        }

        /// <summary>
        /// Only for new products: Enter looks the typed barcode up with the same case fallbacks and
        /// table choice as the constructor. A match can switch the window into edit mode in place,
        /// with the combos already filled. No match moves focus to the name.
        /// </summary>
        private void txtBarcode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && !isEditMode)
            {
                var existing = ResolveProductForWindow(txtBarcode.Text);
                if (existing != null)
                {
                    if (ThemedMessageBox.Show(this, "Bu barkod zaten var. Düzenlemek ister misiniz?", "Uyarı", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        isEditMode = true;
                        originalBarcode = existing.BARCODE;
                        txtTitle.Text = "Ürün Düzenle";
                        PopulateFields(existing);
                        EnableEditableStockBaseline();
                        txtBarcode.IsReadOnly = true;
                        btnGenerateBarcode.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    txtName.Focus();
                }
            }
        }
    }
}
