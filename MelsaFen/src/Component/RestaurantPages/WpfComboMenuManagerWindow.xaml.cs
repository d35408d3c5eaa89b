/*
 * Lets the user create, edit and delete restaurant combo menus, with a list of stored combos on
 * the left and an edit form on the right. The list comes from ComboMenuStore, and each entry's Tag
 * holds its RestComboMenu. Selecting an entry or pressing New sets _editing and fills the form.
 * Component rows are kept as ListBoxItems whose Tag is a ComboComponent. Save copies the form back
 * onto _editing and passes it to ComboMenuStore.Upsert with the chosen category plus looked-up
 * default subcategory, unit and brand ids. After each save or delete the list is reloaded from the
 * store.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.utils;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.Component.RestaurantPages
{
    /// <summary>
    /// Restoran kombo menü yöneticisi.
    /// </summary>
    public partial class WpfComboMenuManagerWindow : Window
    {
        /// <summary>
        /// Snapshot of every combo from the last Reload; it is replaced wholesale each time, and
        /// its Count drives the counter and the empty-list label.
        /// </summary>
        private List<RestComboMenu> _all = new List<RestComboMenu>();
        /// <summary>
        /// Combo currently bound to the form, either a loaded one or a new unsaved object; null
        /// means nothing is being edited, and Save and Delete then do nothing beyond an info
        /// message.
        /// </summary>
        private RestComboMenu _editing;

        public WpfComboMenuManagerWindow()
        {
            // Theme dictionaries are merged before InitializeComponent so that resource lookups in
            // the XAML can resolve; a theming failure is ignored so the window still opens.
            try { WpfToolWindowTheme.MergePresetDictionariesBeforeInitializeComponent(this); } catch { }
            InitializeComponent();
            try { WpfToolWindowTheme.Prepare(this, true); } catch { }
            // Data loading waits for Loaded, so every named control exists and the theme resources
            // used by TryFindResource are in place.
            Loaded += (s, e) => InitWindow();
        }

        private void InitWindow()
        {
            try
            {
                // Categories load first because ResetForm selects the first category only when the
                // combo already has items.
                LoadCategoriesIntoCombo();
                LoadProductsIntoCombo();
                Reload();
                ResetForm();
            }
            catch (Exception ex)
            {
                Logger.Error("WpfComboMenuManagerWindow.Init", ex.Message);
                ThemedMessageBox.Show(this, "Ekran açılırken hata:\n" + ex.Message, "Hata",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // ===================== Initial Loaders =====================

        private void LoadCategoriesIntoCombo()
        {
            try
            {
                DBOperations db = new DBOperations();
                // A null result is treated as an empty list, so the category combo just stays
                // empty.
                var cats = db.GetAllCategories(null, true) ?? new List<CATDIMENSION>();
                cbCategory.ItemsSource = cats;
                if (cats.Count > 0) cbCategory.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Logger.Error("LoadCategoriesIntoCombo", ex.Message);
            }
        }

        private void LoadProductsIntoCombo()
        {
            try
            {
                // Products come from the current restaurant mode's product search; the result is
                // turned into lightweight ProductOption rows for the add-component picker.
                List<BARCODEDIMENSION> products = RestaurantMenuFilter.SearchProductsForCurrentMode(0, null, 500);
                // Combo barkodları (RST-CMB-*) hariç — kompozisyon içinde
                // başka combo'ya yer açmayalım.
                List<ProductOption> opts = products
                    .Where(p => !ComboMenuStore.IsComboBarcode(p.BARCODE))
                    .Select(p => new ProductOption { Barcode = p.BARCODE, Name = p.NAME, Price = p.SALESPRICE })
                    .OrderBy(p => p.Name)
                    .ToList();
                cbAddProduct.ItemsSource = opts;
            }
            catch (Exception ex)
            {
                Logger.Error("LoadProductsIntoCombo", ex.Message);
            }
        }

        // ===================== List =====================

        private void Reload()
        {
            try
            {
                // Reads the store again instead of patching the old list, so the screen reflects
                // exactly what Upsert or Delete left behind.
                _all = ComboMenuStore.LoadAll();
                lstCombos.Items.Clear();
                foreach (var combo in _all.OrderBy(x => x.Name))
                {
                    // The combo object is kept in Tag so lstCombos_SelectionChanged can take it
                    // straight back out without another lookup.
                    ListBoxItem li = new ListBoxItem
                    {
                        Tag = combo,
                        Content = BuildListItemContent(combo)
                    };
                    lstCombos.Items.Add(li);
                }
                lblCount.Text = _all.Count.ToString();
                lblListEmpty.Visibility = _all.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Logger.Error("WpfComboMenuManagerWindow.Reload", ex.Message);
            }
        }

        /// <summary>
        /// Builds one list row: the name on the left, the price on the right in Turkish format, and
        /// a muted line with the component count and barcode; for example, price 250.5 is shown as
        /// "₺250,50".
        /// </summary>
        private object BuildListItemContent(RestComboMenu c)
        {
            StackPanel sp = new StackPanel { Margin = new Thickness(12, 10, 12, 10) };

            // The name is added first and docks left by default; the price is added last, so it
            // takes the remaining width and its right alignment pushes it to the far edge.
            DockPanel dp = new DockPanel { LastChildFill = true };
            TextBlock tbName = new TextBlock
            {
                Text = c.Name,
                FontSize = 14,
                FontWeight = FontWeights.SemiBold,
                Foreground = TryFindResource("TextPrimaryBrush") as Brush ?? Brushes.White
            };
            dp.Children.Add(tbName);

            TextBlock tbPrice = new TextBlock
            {
                Text = "₺" + c.Price.ToString("0.00", CultureInfo.GetCultureInfo("tr-TR")),
                FontSize = 13,
                FontWeight = FontWeights.Bold,
                Foreground = TryFindResource("AccentGreenBrush") as Brush ?? Brushes.LimeGreen,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            DockPanel.SetDock(tbPrice, Dock.Right);
            dp.Children.Add(tbPrice);

            sp.Children.Add(dp);

            // Missing components count as 0, so a combo without a component list still shows "0
            // bileşen".
            sp.Children.Add(new TextBlock
            {
                Text = (c.Components?.Count ?? 0) + " bileşen  ·  " + c.Barcode,
                FontSize = 11,
                Foreground = TryFindResource("TextMutedBrush") as Brush ?? Brushes.Gray,
                Margin = new Thickness(0, 4, 0, 0)
            });
            return sp;
        }

        // ===================== Selection / Form =====================

        private void lstCombos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection, for example after Reload or Cancel, leaves SelectedItem
            // null, so the handler returns without touching the form.
            if (!(lstCombos.SelectedItem is ListBoxItem li)) return;
            if (!(li.Tag is RestComboMenu c)) return;
            BindForm(c);
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            // ResetForm must run before _editing is set, because it nulls _editing; swapping the
            // two lines would leave nothing to save.
            ResetForm();
            // A new combo starts with 10 % KDV and active; it has no Id or barcode until the store
            // assigns them on save.
            _editing = new RestComboMenu { KdvPercent = 10, Active = true };
            gridDetail.IsEnabled = true;
            lblFormTitle.Text = "Yeni Combo";
            btnDelete.Visibility = Visibility.Collapsed;
            txtName.Focus();
        }

        private void ResetForm()
        {
            _editing = null;
            gridDetail.IsEnabled = false;
            txtName.Text = "";
            txtPrice.Text = "";
            cbKdv.SelectedIndex = 2; // %10 default
            // The category is reset only when categories were loaded, because setting index 0 on
            // an empty combo would be out of range.
            if (cbCategory.Items.Count > 0) cbCategory.SelectedIndex = 0;
            lstComponents.Items.Clear();
            txtAddQty.Text = "1";
            cbAddProduct.SelectedIndex = -1;
            lblFormTitle.Text = "Combo Detayı";
            lblFormHint.Text = "Sol listeden seçin veya ‘Yeni Combo’ ile başlayın.";
            btnDelete.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Fills the form from a stored combo and enables it; nothing is written back until Save.
        /// </summary>
        private void BindForm(RestComboMenu c)
        {
            _editing = c;
            gridDetail.IsEnabled = true;
            txtName.Text = c.Name ?? "";
            txtPrice.Text = c.Price.ToString("0.00", CultureInfo.GetCultureInfo("tr-TR"));
            // The KDV value is matched as text against the ComboBoxItem contents, so 18 becomes
            // "18"; if no item matches, the previous selection stays.
            string kdv = c.KdvPercent.ToString("0", CultureInfo.InvariantCulture);
            for (int i = 0; i < cbKdv.Items.Count; i++)
            {
                if (cbKdv.Items[i] is ComboBoxItem ci && (string)ci.Content == kdv)
                {
                    cbKdv.SelectedIndex = i;
                    break;
                }
            }
            // Kategori: stored combo'da CatId yok — barkoddan kategoriyi bulup seç.
            try
            {
                // The category is read from the product row that shares the combo's barcode; if no
                // row is found or the query throws, the category combo keeps its current
                // selection.
                using (var ctx = new StockDatabaseEntities())
                {
                    BARCODEDIMENSION bd = ctx.BARCODEDIMENSION.FirstOrDefault(b => b.BARCODE == c.Barcode);
                    if (bd != null) cbCategory.SelectedValue = bd.CATID;
                }
            }
            catch { }

            lstComponents.Items.Clear();
            // Rows are rebuilt from the combo's own component objects, so each row's Tag refers to
            // the same instance as _editing.Components.
            foreach (var comp in c.Components ?? new List<ComboComponent>())
                lstComponents.Items.Add(BuildComponentItem(comp));
            lblFormTitle.Text = "Combo Düzenle · " + c.Name;
            lblFormHint.Text = c.Barcode;
            btnDelete.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Builds one component row whose Tag is the component itself; Save collects components
        /// only from these Tags.
        /// </summary>
        private ListBoxItem BuildComponentItem(ComboComponent comp)
        {
            ListBoxItem lbi = new ListBoxItem { Tag = comp };

            DockPanel dp = new DockPanel { LastChildFill = true, Margin = new Thickness(4) };

            // Sil buton'u (sağda)
            Button btnDel = new Button
            {
                Content = "✖",
                Width = 26,
                Height = 26,
                FontWeight = FontWeights.Bold,
                Background = Brushes.Transparent,
                Foreground = Brushes.IndianRed,
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand,
                Tag = comp
            };
            // The delete button removes only this row from the list; the stored combo is not
            // touched until Save.
            btnDel.Click += (s, e) => lstComponents.Items.Remove(lbi);
            DockPanel.SetDock(btnDel, Dock.Right);
            dp.Children.Add(btnDel);

            // Adı + qty
            TextBlock tb = new TextBlock
            {
                Text = "📦 " + comp.Name + "  ×  " + comp.Quantity.ToString("0.##", CultureInfo.GetCultureInfo("tr-TR")),
                VerticalAlignment = VerticalAlignment.Center
            };
            dp.Children.Add(tb);

            lbi.Content = dp;
            return lbi;
        }

        /// <summary>
        /// Adds the chosen product as a component, or merges it into an existing row with the same
        /// barcode by adding the quantities.
        /// </summary>
        private void btnAddComp_Click(object sender, RoutedEventArgs e)
        {
            if (!(cbAddProduct.SelectedItem is ProductOption p))
            {
                Info("Bileşen ürünü seçin.");
                return;
            }
            double qty;
            // Commas are turned into dots before an invariant parse, so "2,5" gives 2.5; empty,
            // unparsable, zero or negative input falls back to 1.
            if (!double.TryParse((txtAddQty.Text ?? "").Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out qty) || qty <= 0)
                qty = 1;

            // Var olan bileşen ise qty'sini artır, yoksa yeni satır
            foreach (ListBoxItem li in lstComponents.Items)
            {
                ComboComponent existing = li.Tag as ComboComponent;
                // Barcodes are compared case-insensitively; for example, an existing row of 2 plus
                // an added 1.5 becomes one row of 3.5, shown as "3,5".
                if (existing != null && string.Equals(existing.Barcode, p.Barcode, StringComparison.OrdinalIgnoreCase))
                {
                    // The row gets its own copy with the new quantity, so the loaded combo in
                    // _editing.Components is only changed when Kaydet is pressed.
                    existing = new ComboComponent
                    {
                        Barcode = existing.Barcode,
                        Name = existing.Name,
                        Quantity = existing.Quantity + qty,
                        ListPrice = existing.ListPrice
                    };
                    li.Tag = existing;
                    // Refresh display
                    DockPanel panel = (DockPanel)li.Content;
                    // The label is the only TextBlock in the row panel, so the first one found is
                    // the text to update.
                    TextBlock label = panel.Children.OfType<TextBlock>().FirstOrDefault();
                    if (label != null)
                        label.Text = "📦 " + existing.Name + "  ×  " + existing.Quantity.ToString("0.##", CultureInfo.GetCultureInfo("tr-TR"));
                    // After a merge the method returns early, so the product picker and quantity
                    // box keep their values, unlike after adding a new row.
                    lstComponents.Items.Refresh();
                    return;
                }
            }
            // The component copies the product's sales price as ListPrice at the moment it is
            // added.
            ComboComponent comp = new ComboComponent
            {
                Barcode = p.Barcode,
                Name = p.Name,
                Quantity = qty,
                ListPrice = p.Price
            };
            lstComponents.Items.Add(BuildComponentItem(comp));
            // Reset form fields for next add
            cbAddProduct.SelectedIndex = -1;
            // Setting the quantity back to 1 matches the default that ResetForm uses.
            txtAddQty.Text = "1";
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks run in order: a combo is bound, the name is not blank, the price is above
                // zero, and a category is selected; the first one that fails shows a message and
                // stops the save.
                if (_editing == null) { Info("Bir combo seçin veya yeni oluşturun."); return; }
                if (string.IsNullOrWhiteSpace(txtName.Text)) { Info("Combo adı zorunlu."); return; }
                double price;
                // Uses the same comma-to-dot parse as the quantity, so "250,00" and "250.00" both
                // give 250; zero or negative prices are rejected.
                if (!double.TryParse((txtPrice.Text ?? "").Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out price) || price <= 0)
                {
                    Info("Geçerli bir fiyat girin (örn. 250.00).");
                    return;
                }
                CATDIMENSION category = cbCategory.SelectedItem as CATDIMENSION;
                if (category == null) { Info("Kategori seçin."); return; }
                // With no KDV selected the value stays 10; if the selected item's text does not
                // parse, int.TryParse sets it to 0.
                int kdv = 10;
                if (cbKdv.SelectedItem is ComboBoxItem kdvCi)
                    int.TryParse((string)kdvCi.Content, out kdv);

                _editing.Name = txtName.Text.Trim();
                _editing.Price = price;
                _editing.KdvPercent = kdv;
                // The component list is rebuilt from the row Tags in display order, so removed
                // rows drop out and merged rows carry their updated copies.
                _editing.Components = lstComponents.Items.Cast<ListBoxItem>()
                    .Select(l => l.Tag as ComboComponent)
                    .Where(c => c != null)
                    .ToList();

                // Varsayılan alt kategori / birim / marka; bulunamazsa 0 gider.
                int firstSubcat = ResolveDefaultSubcat(category.CATID);
                int firstUnit = ResolveDefaultUnit();
                int firstBrand = ResolveDefaultBrand();

                // Upsert receives the edited object plus the category id and the resolved default
                // ids, any of which may be 0.
                ComboMenuStore.Upsert(_editing, category.CATID, firstSubcat, firstUnit, firstBrand);
                Reload();
                Info("✓ Combo kaydedildi: " + _editing.Name + "\n\nAdisyonda normal ürün gibi satılabilir (RST-CMB- prefix).");
            }
            catch (Exception ex)
            {
                Logger.Error("ComboSave", ex.Message);
                ThemedMessageBox.Show(this, "Kayıt hatası:\n" + ex.Message, "Hata",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns the first subcategory of the given category, or 0 when there is none or the
        /// lookup throws.
        /// </summary>
        private int ResolveDefaultSubcat(int catId)
        {
            try
            {
                DBOperations db = new DBOperations();
                List<SUBCATDIMENSION> sub = db.GetAllSubCategories(catId);
                if (sub != null && sub.Count > 0) return sub[0].SUBCATID;
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Returns the first unit from the unit list, or 0 when the list is empty, null or the
        /// lookup throws.
        /// </summary>
        private int ResolveDefaultUnit()
        {
            try
            {
                DBOperations db = new DBOperations();
                List<UNITDIMENSION> units = db.GetAllUnits();
                if (units != null && units.Count > 0) return units[0].UNITID;
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Uses the brand returned by GetEmptyNameBrand, or 0 when it is null or the call throws.
        /// </summary>
        private int ResolveDefaultBrand()
        {
            try
            {
                DBOperations db = new DBOperations();
                BRANDDIMENSION b = db.GetEmptyNameBrand();
                if (b != null) return b.BRANDID;
            }
            catch { }
            return 0;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (_editing == null) return;
            // Anything other than Yes in the confirmation ends the method without deleting.
            if (ThemedMessageBox.Show(this, "'" + _editing.Name + "' combo'sunu silmek istediğinize emin misiniz?",
                "Sil", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            try
            {
                // Deletion goes by Id; the list reloads before ResetForm clears the form and
                // disables the detail grid.
                ComboMenuStore.Delete(_editing.Id);
                Reload();
                ResetForm();
            }
            catch (Exception ex)
            {
                Logger.Error("ComboDelete", ex.Message);
                ThemedMessageBox.Show(this, "Silme hatası:\n" + ex.Message, "Hata",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnCancelEdit_Click(object sender, RoutedEventArgs e)
        {
            ResetForm();
            // Clearing the selection after the reset means that clicking the same combo again
            // raises SelectionChanged and binds it anew.
            lstCombos.SelectedIndex = -1;
        }

        // ===================== Helpers =====================

        private void Info(string msg)
        {
            ThemedMessageBox.Show(this, msg, "Combo Menü",
                MessageBoxButton.OK, MessageBoxImage.Information);
        }

        // ===================== ProductOption (DTO) =====================
        private class ProductOption
        {
            public string Barcode { get; set; }
            public string Name { get; set; }
            public double Price { get; set; }
            /// <summary>
            /// Display text for a product option, such as a price of 12.5 shown as "Name  ·
            /// ₺12,50" in Turkish number format.
            /// </summary>
            public string DisplayLabel
            {
                get
                {
                    return Name + "  ·  ₺" + Price.ToString("0.00", CultureInfo.GetCultureInfo("tr-TR"));
                }
            }
        }
    }
}
