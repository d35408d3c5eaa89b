/*
 * Adds the stock window's lookup, filter, delete, catalog, import and export buttons and binds F1,
 * F6 and Delete to the same methods. Actions that can change data end with FilterStockList(_page),
 * so the grid reloads the page it was on. ShowFilter only hands this window to the filter dialog
 * and reloads nothing itself. Export does not reload either. Catalog entries come from
 * StockPage.CatalogDialogs and open through one shared context menu.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelsaFen.Component.GeneralPages;
using MelsaFen.utils;

namespace MelsaFen.Component.StockPages
{
    /// <summary>
    /// WPF stok listesinin ürün bul / ekle (F1), filtre (F6), silme (Del), katalog pencereleri ve içe-dışa
    /// aktarma kısmı. Her pencereden sonra bulunulan sayfa yeniden yüklenir.
    /// </summary>
    public partial class WpfStockWindow
    {
        partial void AddStockActions(Panel bar)
        {
            AddButton(bar, "Ürün Bul (F1)", (s, e) => FindProduct());
            AddButton(bar, "Filtrele (F6)", (s, e) => ShowFilter());
            AddButton(bar, "Sil (Del)", (s, e) => DeleteSelected());

            var catalog = new ContextMenu();
            foreach (var d in StockPage.CatalogDialogs) AddDialog(catalog, d.Text, d.Create);
            // The menu is built once and reused. Setting PlacementTarget to the clicked button on
            // each click makes the menu open under that button.
            AddButton(bar, "Katalog ▾", (s, e) => { catalog.PlacementTarget = (UIElement)s; catalog.IsOpen = true; });

            // Import runs to completion before the reload, so imported rows appear on the current
            // page.
            AddButton(bar, "Excel'den Al", (s, e) => { ExcelImportHelper.ImportFromExcel(this); FilterStockList(_page); });
            AddButton(bar, "Dosyadan Yükle", (s, e) => AfterDialog(new UploadFile.UploadFile()));
            AddButton(bar, "Excel'e Aktar", (s, e) => Export.AllProducts());

            // Keys other than F1, F6 and Delete return without setting Handled, so
            // Window_PreviewKeyDown can still act on Escape, F3, F5 and Enter.
            PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.F1) FindProduct();
                else if (e.Key == Key.F6) ShowFilter();
                else if (e.Key == Key.Delete) DeleteSelected();
                else return;
                e.Handled = true;
            };
        }

        /// <summary>Barkod sorulur: silinmiş ürün geri yüklenir, var olan düzenlenir, yeni barkod ürün kartını açar.</summary>
        private void FindProduct()
        {
            new WpfFindProductWindow(null) { Owner = this }.ShowDialog();
            FilterStockList(_page);
        }

        private void ShowFilter()
        {
            new WpfFilterProductWindow(this) { Owner = this }.ShowDialog();
        }

        private void AddDialog(ContextMenu menu, string text, Func<System.Windows.Forms.Form> create)
        {
            var item = new MenuItem { Header = TranslateHelper.checkAndTranslate(text) };
            // create() runs at click time, so each click gets a fresh form instance, which
            // AfterDialog disposes.
            item.Click += (s, e) => AfterDialog(create());
            menu.Items.Add(item);
        }

        private void AfterDialog(System.Windows.Forms.Form dialog)
        {
            // The WinForms dialog is shown modal to this WPF window through a Win32 owner wrapper
            // and disposed when it closes. The list reloads whatever the dialog result was.
            using (dialog)
                dialog.ShowDialog(WpfWin32Owner.FromWindow(this));
            FilterStockList(_page);
        }

        /// <summary>Seçili ürünü onaydan sonra listeden düşürür (RemoveBarcodeDimension: DELETED = 1, geçmiş kalır).</summary>
        private void DeleteSelected()
        {
            // Does nothing when no row is selected or the selection is not a StockList.
            if (!(_grid.SelectedItem is StockList row)) return;
            if (ThemedMessageBox.Show(this, row.NAME + "\n" + TranslateHelper.checkAndTranslate("Ürün silinsin mi?"),
                    TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            // Runs only after a Yes answer. The reload requests the same page number, and
            // LoadStockRows reports the page it actually used through its ref argument.
            _dbo.RemoveBarcodeDimension(row.BARCODE);
            FilterStockList(_page);
        }
    }
}
