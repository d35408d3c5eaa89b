/*
 * Runs a modal WPF search dialog that lists products whose names match a typed text and returns
 * the chosen product's barcode through SelectedBarcode. Enter in the search box or F1 starts a
 * search, which needs at least three characters after trimming; the term is logged, upper-cased,
 * and the bound Products collection is filled from DBOperations.GetProductByName. Down arrow moves
 * focus into the grid. The add button or a double-click accepts the selected row, logs it and
 * closes. Esc or the close button leave SelectedBarcode empty, which is how the caller knows
 * nothing was chosen.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using MelsaFen.Business;
using ThemedMB = MelsaFen.utils.ThemedMessageBox;
using System.Collections.ObjectModel;
using System.Windows.Forms.Integration;
using System.Windows.Interop;

namespace MelsaFen.Component.SalesPages
{
    public partial class WpfGetProductByNameWindow : Window
    {
        /// <summary>
        /// Bound as the grid's ItemsSource, so Clear and Add in UpdateListView update the grid
        /// without reassigning the source.
        /// </summary>
        public ObservableCollection<WpfProductSearchItem> Products { get; set; }
        private DBOperations dbo = new DBOperations();

        public string SelectedBarcode { get; private set; } = "";

        public WpfGetProductByNameWindow()
        {
            InitializeComponent();
            MelsaFen.utils.WpfToolWindowTheme.Prepare(this, true);
            this.Loaded += (_, __) => MelsaFen.utils.WpfWindowPlacementHelper.FitToWorkArea(this);
            Products = new ObservableCollection<WpfProductSearchItem>();
            dgProducts.ItemsSource = Products;
            txtSearch.Focus();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btnClose_Click(null, null);
                e.Handled = true;
            }
            else if (e.Key == Key.F1)
            {
                btnSearch_Click(null, null);
                e.Handled = true;
            }
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The placeholder shows only while the box is completely empty; a single space already
            // hides it.
            txtPlaceholder.Visibility = string.IsNullOrEmpty(txtSearch.Text) ?
                Visibility.Visible : Visibility.Collapsed;
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // The window's preview handler does not consume Enter, so Enter reaches this handler
            // and starts the same search as F1.
            if (e.Key == Key.Return)
            {
                btnSearch_Click(null, null);
                e.Handled = true;
            }
            else if (e.Key == Key.Down && dgProducts.Items.Count > 0)
            {
                // Aşağı ok tuşuna basıldığında tabloya odaklan
                dgProducts.Focus();
                // Selecting index 0 puts the first row under the keyboard, so the arrow keys move
                // through results straight away.
                dgProducts.SelectedIndex = 0;
                e.Handled = true;
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // A blank search is ignored silently, with no warning and no change to the list.
            if (string.IsNullOrWhiteSpace(txtSearch.Text))
                return;

            string searchValue = txtSearch.Text.Trim();

            // Harf sayısı kontrolü
            if (searchValue.Length < 3)
            {
                // For example, "ab " trims to "ab", has length 2 and gets this warning instead of
                // a query.
                ThemedMB.Show(this,
                    "Ürün adı ile aramayı kullanabilmek için minimum 3 harf yazmalısınız.",
                    "Uyarı",
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                return;
            }

            Logger.Info("WpfGetProductByNameWindow:SearchedValue", searchValue);

            // Listeyi güncelle
            UpdateListView(searchValue.ToUpper());
        }

        private void UpdateListView(string name)
        {
            // The list is cleared before the query, so a search with no matches leaves the grid
            // empty rather than showing the previous results.
            Products.Clear(); // Eski listeyi temizle

            var products = dbo.GetProductByName(name).ToArray();

            if (products == null || products.Length == 0)
            {
                ThemedMB.Show(this,
                    "Aranan özelliklerle eşleşen ürün bulunamadı!",
                    "Uyarı",
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);

                txtSearch.Focus();
                return;
            }

            foreach (var p in products)
            {
                // Numeric columns are copied as they are. A missing UPDATEDDATE becomes an empty
                // string; otherwise it is formatted as day.month.year hour:minute.
                Products.Add(new WpfProductSearchItem
                {
                    Barcode = p.BARCODE,
                    Name = p.NAME,
                    Quantity = p.QUANTITY,
                    BuyingPrice = p.BUYINGPRICE,
                    SalesPrice = p.SALESPRICE,
                    UpdatedDate = p.UPDATEDDATE?.ToString("dd.MM.yyyy HH:mm") ?? ""
                });
            }

            if (Products.Count > 0)
            {
                dgProducts.SelectedIndex = -1; // İlk otomatik seçimi iptal et
            }
        }
        private void btnAddToCart_Click(object sender, RoutedEventArgs e)
        {
            // Covers both an empty result list and a list with no row selected.
            if (Products.Count == 0 || dgProducts.SelectedItem == null)
            {
                ThemedMB.Show(this,
                    "Sepete eklenecek ürün seçilmemiş. Lütfen listeden seçtikten sonra tekrar deneyiniz.",
                    "Uyarı",
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                return;
            }

            // If the selected item is not a WpfProductSearchItem, nothing happens and the dialog
            // stays open.
            var selected = dgProducts.SelectedItem as WpfProductSearchItem;
            if (selected != null)
            {
                SelectedBarcode = selected.Barcode.Trim();

                // The log entry joins the search text, the barcode and the product name with
                // hyphens.
                Logger.Info("WpfGetProductByNameWindow:AddedValue", txtSearch.Text.Trim() + "-" + SelectedBarcode + "-" + selected.Name);

                Close();
            }
        }

        private void dgProducts_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click with no row selected shows the same warning as the button.
            btnAddToCart_Click(sender, e);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            SelectedBarcode = "";
            Close();
        }
    }

    // DataGrid'de görsel gösterim için yardımcı model
    public class WpfProductSearchItem
    {
        /// <summary>
        /// Serves as a display row for the grid: numbers keep their raw values, and the date
        /// arrives already formatted as text.
        /// </summary>
        public string Barcode { get; set; }
        public string Name { get; set; }
        public double Quantity { get; set; }
        public double BuyingPrice { get; set; }
        public double SalesPrice { get; set; }
        public string UpdatedDate { get; set; }
    }
}
