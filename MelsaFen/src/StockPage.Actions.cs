/*
 * Adds the stock screen's catalog and import/export buttons to the toolbar the constructor builds,
 * and wires F6 and Delete. Every action here that can change products or catalog data ends by
 * calling ReloadCurrentStockView, so the grid keeps the current filter and page.
 */
using System;
using System.Windows.Forms;
using MelsaFen.Component.StockPages;
using MelsaFen.utils;
using GardatixMessageBox = MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen
{
    /// <summary>
    /// Stok ekranının katalog / içe-dışa aktarma kısmı: filtre (F6), ürün silme (Del), kategori / alt kategori /
    /// marka / birim pencereleri, Excel ve dosyadan yükleme, Excel'e aktarma. Her pencereden sonra liste yenilenir.
    /// </summary>
    public partial class StockPage
    {
        /// <summary>
        /// Called from the constructor after the pager buttons, so these buttons flow to the right
        /// of them.
        /// </summary>
        partial void AddStockActions(FlowLayoutPanel bar)
        {
            bar.AutoSize = true;
            AddButton(bar, "Filtrele (F6)", (s, e) => WpfFilterProductWindow.ShowDialogFromWinForms(this));
            AddButton(bar, "Sil (Del)", (s, e) => DeleteSelected());

            // One menu is built up front and reused on every click of the catalog button.
            var catalog = new ContextMenuStrip();
            foreach (var d in CatalogDialogs) AddDialog(catalog, d.Text, d.Create);
            // The sender is the clicked button, so the menu opens at its bottom-left corner, with
            // x at 0 and y equal to the button's height.
            AddButton(bar, "Katalog ▾", (s, e) => catalog.Show((Control)s, 0, ((Control)s).Height));

            AddButton(bar, "Excel'den Al", (s, e) => { ExcelImportHelper.ImportFromExcel(this); ReloadCurrentStockView(); });
            AddButton(bar, "Dosyadan Yükle", (s, e) => { new Component.UploadFile.UploadFile().ShowDialog(this); ReloadCurrentStockView(); });
            // Exporting only reads data, so unlike the two import buttons it does not reload the
            // grid.
            AddButton(bar, "Excel'e Aktar", (s, e) => Export.AllProducts());

            // This handler is attached alongside StockPage_KeyDown and covers different keys;
            // KeyPreview lets both handlers run before the grid sees the key.
            KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.F6) WpfFilterProductWindow.ShowDialogFromWinForms(this);
                else if (e.KeyCode == Keys.Delete) DeleteSelected();
                else return;
                // Reached only for F6 or Delete, because every other key returns first and stays
                // unhandled.
                e.Handled = true;
            };
        }

        /// <summary>Katalog menüsünün pencereleri (WpfStockWindow da bunları açar).</summary>
        internal static readonly (string Text, Func<Form> Create)[] CatalogDialogs =
        {
            ("Kategori Ekleme", () => new AddCategory()), ("Kategori Düzenleme", () => new EditCategory()),
            ("Alt Kategori Ekleme", () => new AddSubCat()), ("Alt Kategori Düzenleme", () => new EditSubCat()),
            ("Alt Kategori Silme", () => new DeleteSubCat()), ("Marka Ekleme", () => new AddBrand()),
            ("Marka Düzenleme", () => new EditBrand()), ("Birim Düzenleme", () => new EditUnit()), ("Birim Silme", () => new DeleteUnit())
        };

        private void AddDialog(ContextMenuStrip menu, string text, Func<Form> create)
        {
            menu.Items.Add(TranslateHelper.checkAndTranslate(text), null, (s, e) =>
            {
                // The using block disposes the dialog once its modal loop ends; the reload then
                // runs whatever result the dialog returned.
                using (Form dialog = create())
                    dialog.ShowDialog(this);
                ReloadCurrentStockView();
            });
        }

        /// <summary>Seçili ürünü onaydan sonra listeden düşürür (RemoveBarcodeDimension: DELETED = 1, geçmiş kalır).</summary>
        private void DeleteSelected()
        {
            var row = SelectedRow();
            if (row == null) return;
            // Only an explicit Yes continues; choosing No or closing the box leaves the product
            // untouched.
            if (GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + row.NAME + "\n" + TranslateHelper.checkAndTranslate("Ürün silinsin mi?"),
                    TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, true) != DialogResult.Yes)
                return;
            dbo.RemoveBarcodeDimension(row.BARCODE);
            ReloadCurrentStockView();
        }
    }
}
