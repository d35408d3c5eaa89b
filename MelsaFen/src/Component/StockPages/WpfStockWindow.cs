/*
 * Builds a stock window entirely in code: a toolbar, a page label and a read-only,
 * single-selection grid. Rows come from StockPage.LoadStockRows using the public filter fields and
 * the current page. The filter fields are public so another window can set them and then request a
 * reload; -1 or null turns a criterion off. On Loaded the window fits itself to the work area,
 * reads the pagination setting and shows page 1. Every later refresh goes through FilterStockList,
 * which keeps whatever page LoadStockRows hands back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelsaFen.utils;

namespace MelsaFen.Component.StockPages
{
    /// <summary>
    /// Stok listesi (WPF, kodla kurulur). Filtre alanlarını WpfFilterProductWindow yazar ve FilterStockList(1) çağırır;
    /// -1 / null "filtre yok" demektir. Sayfalama STOCKPAGEPAGINATION ayarından okunur (Ayarlar → Stok Araçları).
    /// </summary>
    public partial class WpfStockWindow : Window
    {
        /// <summary>
        /// Numeric criteria use -1 and the name uses null for "no filter", and both flags start
        /// false. With these defaults the list is unfiltered until another window changes them.
        /// </summary>
        public string filterName;
        public int filterCatId = -1;
        public int filterSubCatId = -1;
        public int filterUnitId = -1;
        public int filterBrandId = -1;
        public double filterLowQty = -1;
        public double filterHighQty = -1;
        public double filterLowBuying = -1;
        public double filterHighBuying = -1;
        public double filterLowSales = -1;
        public double filterHighSales = -1;
        public bool filterLoss;
        public bool filterStockout;

        private readonly DBOperations _dbo = new DBOperations();
        private readonly DataGrid _grid;
        private readonly TextBlock _lblPage;
        /// <summary>
        /// _paginate stays false until the Loaded handler reads the setting. _page is the page last
        /// shown and is the base for refresh, ◀ and ▶.
        /// </summary>
        private bool _paginate;
        private int _page = 1;

        public WpfStockWindow()
        {
            Title = TranslateHelper.checkAndTranslate("Stok");
            WpfToolWindowTheme.Prepare(this, true);
            var root = new DockPanel();
            var bar = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(6) };
            DockPanel.SetDock(bar, Dock.Top);
            root.Children.Add(bar);
            AddButton(bar, "Düzenle (Enter)", (s, e) => EditSelected());
            AddButton(bar, "Geçmiş (F3)", (s, e) => ShowHistory());
            AddButton(bar, "Yenile (F5)", (s, e) => FilterStockList(_page));
            // No bounds check is made here: ◀ on page 1 requests page 0, and LoadStockRows decides
            // what page is actually shown.
            AddButton(bar, "◀", (s, e) => FilterStockList(_page - 1));
            _lblPage = new TextBlock { Margin = new Thickness(8, 6, 8, 0) };
            bar.Children.Add(_lblPage);
            AddButton(bar, "▶", (s, e) => FilterStockList(_page + 1));
            // The partial hook adds its buttons after the pager, so they appear to the right of ▶.
            // It also subscribes its own PreviewKeyDown handler before the one added below.
            AddStockActions(bar);
            _grid = new DataGrid { IsReadOnly = true, SelectionMode = DataGridSelectionMode.Single };
            _grid.MouseDoubleClick += (s, e) => EditSelected();
            root.Children.Add(_grid);
            Content = root;
            PreviewKeyDown += Window_PreviewKeyDown;
            // The pagination setting and the first load run on Loaded rather than in the
            // constructor, after sizing to 94% × 92% of the work area.
            Loaded += (s, e) =>
            {
                WpfWindowPlacementHelper.FitToWorkArea(this, 0.94, 0.92);
                ApplyPaginationSettingFromDatabase();
            };
        }

        /// <summary>Sayfalama ayarını yeniden okur ve listeyi ilk sayfadan kurar (ayar kaydı açık pencereyi günceller).</summary>
        public void ApplyPaginationSettingFromDatabase()
        {
            _paginate = _dbo.StockPagePaginationStatus();
            FilterStockList(1);
        }

        /// <summary>Ürün bul / filtre / katalog / içe-dışa aktarma düğmeleri (WpfStockWindow.Actions.cs).</summary>
        partial void AddStockActions(Panel bar);

        /// <summary>
        /// Passes every filter field to LoadStockRows. In this call the sales-price pair comes
        /// before the buying-price pair. For example, page 2 of 3 with 25 returned rows sets the
        /// label to "2 / 3  (25)".
        /// </summary>
        public void FilterStockList(int page)
        {
            int pageCount;
            var rows = StockPage.LoadStockRows(_dbo, null, filterName, filterCatId, filterSubCatId, filterUnitId, filterBrandId,
                filterLowQty, filterHighQty, filterLowSales, filterHighSales, filterLowBuying, filterHighBuying,
                filterLoss, filterStockout, _paginate, ref page, out pageCount);
            // page is passed by ref, so an out-of-range request such as 0 may come back changed,
            // and _page stores the returned value.
            _page = page;
            _grid.ItemsSource = rows;
            _lblPage.Text = page + " / " + pageCount + "  (" + rows.Count + ")";
        }

        private void EditSelected()
        {
            if (_grid.SelectedItem is StockList row)
            {
                // The callback handed to the edit window reloads the current page; when it runs is
                // decided by that window.
                var win = new WpfAddEditProductWindow(row.BARCODE, () => FilterStockList(_page), 0) { Owner = this };
                win.ShowDialog();
            }
        }

        private void ShowHistory()
        {
            if (_grid.SelectedItem is StockList row)
                new WpfProductValueHistoryWindow(row.BARCODE, row.NAME) { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Escape closes the window. Any key not listed returns before Handled is set, leaving it
        /// to other handlers.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) Close();
            else if (e.Key == Key.F3) ShowHistory();
            else if (e.Key == Key.F5) FilterStockList(_page);
            else if (e.Key == Key.Enter) EditSelected();
            else return;
            e.Handled = true;
        }

        /// <summary>
        /// Shared by both partial parts. Button text is used as given, not passed through
        /// TranslateHelper the way catalog menu headers are.
        /// </summary>
        private static void AddButton(Panel parent, string text, RoutedEventHandler click)
        {
            var b = new Button { Content = text, Margin = new Thickness(4), Padding = new Thickness(10, 4, 10, 4) };
            b.Click += click;
            parent.Children.Add(b);
        }
    }
}
