/*
 * Shows products in a read-only, single-selection grid whose data is set only by filterStockList.
 * Reloads and the pager go through ShowPage, which reads the shared StockWinFormsFilterState, so
 * the active filter survives every refresh. LoadStockRows is a static helper that does the query,
 * name sort and page slice. currentPage and pageCount are rewritten on each load, and the
 * previously selected barcode is reselected after each rebind.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MetroFramework.Forms;
using MelsaFen.Component.StockPages;
using MelsaFen.Data.utils;
using MelsaFen.utils;

namespace MelsaFen
{
    /// <summary>
    /// Stok listesi (WinForms): GetAllProducts ile filtrelenmiş ürünler, STOCKPAGEPAGINATION açıksa sayfalı.
    /// Ürün bul / düzenle / geçmiş pencereleri buradan açılır; filtre penceresi filterStockList ile listeyi yeniler.
    /// </summary>
    public partial class StockPage : MetroForm
    {
        /// <summary>Sayfalama açıkken bir sayfadaki ürün sayısı.</summary>
        internal const int PageSize = 100;

        /// <summary>
        /// One DBOperations instance serves every query and deletion this form makes.
        /// </summary>
        private readonly DBOperations dbo = new DBOperations();
        private readonly DataGridView grid;
        private readonly Label lblPage;
        /// <summary>
        /// A 1-based page number; after each load it holds the page as clamped by LoadStockRows,
        /// not the page that was requested.
        /// </summary>
        private int currentPage = 1;
        private int pageCount = 1;

        public StockPage()
        {
            Text = TranslateHelper.checkAndTranslate("Stok");
            Size = new Size(1200, 720);
            // Lets the form's KeyDown handlers see keys before the focused grid, so the toolbar
            // shortcuts work while the grid has focus.
            KeyPreview = true;

            grid = new DataGridView
            {
                Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, RowHeadersVisible = false
            };
            // A negative row index means the column header was double-clicked, and that must not
            // open the editor.
            grid.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) EditSelected(); };

            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 40 };
            AddButton(bar, "Ürün Bul (F1)", (s, e) => WpfFindProductWindow.ShowDialogFromWinForms(this));
            AddButton(bar, "Düzenle (Enter)", (s, e) => EditSelected());
            AddButton(bar, "Geçmiş (F3)", (s, e) => ShowHistory());
            AddButton(bar, "Yenile (F5)", (s, e) => ReloadCurrentStockView());
            // There is no bounds check here: asking for page 0 from page 1, or for one past the
            // last page, is clamped by LoadStockRows, so the same page just reloads.
            AddButton(bar, "◀", (s, e) => ShowPage(currentPage - 1));
            lblPage = new Label { AutoSize = true, Padding = new Padding(6, 8, 6, 0) };
            bar.Controls.Add(lblPage);
            AddButton(bar, "▶", (s, e) => ShowPage(currentPage + 1));
            AddStockActions(bar);

            // The Fill grid is added before the Top bar so the bar is docked first and the grid
            // takes only the space that remains.
            Controls.Add(grid);
            Controls.Add(bar);
            KeyDown += StockPage_KeyDown;
            // The first query waits for Load, so it runs with currentPage 1 after the window is
            // maximized and themed.
            Load += (s, e) =>
            {
                WindowState = FormWindowState.Maximized;
                ApplyTheme();
                ReloadCurrentStockView();
            };
        }

        /// <summary>Ortak filtre durumuyla (StockWinFormsFilterState) bulunulan sayfayı yeniden yükler.</summary>
        public void ReloadCurrentStockView()
        {
            ShowPage(currentPage);
        }

        /// <summary>
        /// Listeyi filtreler. -1 / null "filtre yok" demektir (GetAllProducts). showAll sayfalamayı bu çağrı için kapatır;
        /// keepSelection seçili barkodu yeniden seçer.
        /// </summary>
        public void filterStockList(string barcode, string name, int catId, int subCatId, int unitId, int brandId,
            double lowQuantity, double highQuantity, double lowSalesPrice, double highSalesPrice,
            double lowBuyingPrice, double highBuyingPrice, bool lossProducts, bool stockoutProducts,
            bool showAll, int page, bool keepSelection)
        {
            // Captured before DataSource is replaced, because rebinding moves CurrentRow.
            string selected = keepSelection ? SelectedRow()?.BARCODE : null;
            // Paging is on only when this call does not ask for all rows and the pagination
            // setting read through dbo is enabled; ShowPage always passes showAll as false.
            bool paginate = !showAll && dbo.StockPagePaginationStatus();
            var rows = LoadStockRows(dbo, barcode, name, catId, subCatId, unitId, brandId, lowQuantity, highQuantity,
                lowSalesPrice, highSalesPrice, lowBuyingPrice, highBuyingPrice, lossProducts, stockoutProducts,
                paginate, ref page, out pageCount);
            currentPage = page;
            grid.DataSource = rows;
            lblPage.Text = currentPage + " / " + pageCount + "  (" + rows.Count + ")";
            // If the saved barcode is not on the newly loaded page, the grid keeps its default
            // selection; the cast holds because DataSource is always a List<StockList>.
            if (selected != null)
                foreach (DataGridViewRow r in grid.Rows)
                    if (((StockList)r.DataBoundItem).BARCODE == selected) { r.Selected = true; grid.CurrentCell = r.Cells[0]; break; }
        }

        /// <summary>Katalog / içe-dışa aktarma düğmeleri (StockPage.Actions.cs).</summary>
        partial void AddStockActions(FlowLayoutPanel bar);

        public void ApplyTheme()
        {
            ThemeHelper.ApplyTheme(this);
        }

        /// <summary>Stok listesinin ortak sorgusu: filtre, isme göre sıralama ayarı ve sayfa (WpfStockWindow da kullanır).</summary>
        internal static List<StockList> LoadStockRows(DBOperations dbo, string barcode, string name, int catId, int subCatId,
            int unitId, int brandId, double lowQuantity, double highQuantity, double lowSalesPrice, double highSalesPrice,
            double lowBuyingPrice, double highBuyingPrice, bool lossProducts, bool stockoutProducts,
            bool paginate, ref int page, out int pageCount)
        {
            var products = dbo.GetAllProducts(barcode, name, catId, subCatId, unitId, brandId, lowQuantity, highQuantity,
                lowSalesPrice, highSalesPrice, lowBuyingPrice, highBuyingPrice, lossProducts, stockoutProducts);
            // Sorting happens before the page slice, so with name sorting on, page 2 holds the
            // 101st to 200th names in alphabetical order rather than in query order.
            IEnumerable<BARCODEDIMENSION> ordered = dbo.StockSortByNameEnabled() ? products.OrderBy(p => p.NAME) : (IEnumerable<BARCODEDIMENSION>)products;
            // Ceiling division with a floor of 1: 250 products give (250 + 99) / 100 = 3 pages,
            // and 0 products still give 1 page.
            pageCount = paginate ? Math.Max(1, (products.Count + PageSize - 1) / PageSize) : 1;
            // Clamps the requested page into the range 1 to pageCount; with 3 pages, 0 becomes 1
            // and 5 becomes 3, and the caller gets the clamped value back through ref.
            page = Math.Min(Math.Max(1, page), pageCount);
            // With 250 products, page 3 skips 200 rows and returns the last 50.
            if (paginate)
                ordered = ordered.Skip((page - 1) * PageSize).Take(PageSize);
            // Flattens each product into a StockList row; a missing unit, category, subcategory or
            // brand gives a null name instead of throwing.
            return ordered.Select(p => new StockList
            {
                BARCODE = p.BARCODE, NAME = p.NAME, SALESPRICE = p.SALESPRICE, BUYINGPRICE = p.BUYINGPRICE,
                QUANTITY = p.QUANTITY, KDV = p.KDV, UNITNAME = p.UNITDIMENSION?.NAME, CATNAME = p.CATDIMENSION?.NAME,
                SUBCATNAME = p.SUBCATDIMENSION?.NAME, BRANDNAME = p.BRANDDIMENSION?.NAME
            }).ToList();
        }

        private void ShowPage(int page)
        {
            // Empty strings in the shared filter state become null, so they mean no filter;
            // keepSelection is true, so paging or reloading keeps the chosen product selected when
            // it is still on screen.
            filterStockList(string.IsNullOrEmpty(StockWinFormsFilterState.FilteredBarcode) ? null : StockWinFormsFilterState.FilteredBarcode,
                string.IsNullOrEmpty(StockWinFormsFilterState.FilteredName) ? null : StockWinFormsFilterState.FilteredName,
                StockWinFormsFilterState.FilteredCategory, StockWinFormsFilterState.FilteredSubCategory,
                StockWinFormsFilterState.FilteredUnit, StockWinFormsFilterState.FilteredBrand,
                StockWinFormsFilterState.FilteredQuantityLow, StockWinFormsFilterState.FilteredQuantityHigh,
                StockWinFormsFilterState.FilteredSalesPriceLow, StockWinFormsFilterState.FilteredSalesPriceHigh,
                StockWinFormsFilterState.FilteredBuyingPriceLow, StockWinFormsFilterState.FilteredBuyingPriceHigh,
                StockWinFormsFilterState.LossProducts, StockWinFormsFilterState.Stockout, false, page, true);
        }

        private StockList SelectedRow()
        {
            // Returns null when the grid has no current row, and every caller checks for that
            // before acting.
            return grid.CurrentRow?.DataBoundItem as StockList;
        }

        private void EditSelected()
        {
            var row = SelectedRow();
            if (row != null)
                WpfAddEditProductWindow.ShowDialogFromWinForms(this, row.BARCODE, ReloadCurrentStockView, 0);
        }

        private void ShowHistory()
        {
            var row = SelectedRow();
            if (row == null) return;
            var win = new WpfProductValueHistoryWindow(row.BARCODE, row.NAME);
            // Makes this form the owner of the WPF window so the window stays in front of the
            // stock page while it is shown modally.
            new System.Windows.Interop.WindowInteropHelper(win) { Owner = Handle };
            win.ShowDialog();
        }

        private void StockPage_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.F1: WpfFindProductWindow.ShowDialogFromWinForms(this); break;
                case Keys.F3: ShowHistory(); break;
                case Keys.F5: ReloadCurrentStockView(); break;
                case Keys.Enter: EditSelected(); break;
                case Keys.Escape: Close(); break;
                // Other keys return without setting Handled, which leaves them for the F6/Delete
                // handler and for the focused control.
                default: return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Static and shared with the actions part of the class, so both groups of buttons get the
        /// same sizing and spacing.
        /// </summary>
        private static void AddButton(Control parent, string text, EventHandler click)
        {
            var b = new Button { Text = text, AutoSize = true, Margin = new Padding(4) };
            b.Click += click;
            parent.Controls.Add(b);
        }
    }
}
