/*
 * Routes a barcode typed into a WPF dialog, opened from a WinForms stock page, to one of three
 * product windows: restoring a deleted product (mode 1), editing an existing product (mode 0), or
 * adding a new one. Both database lookups run first, and the deleted-product result takes
 * precedence. New products go through AddProductDialogHelper, which validates the barcode, checks
 * for a deleted product again, and opens the add/edit window with the WinForms handle as owner.
 * StockWinFormsFilterState keeps stock-list filter values in static fields, starting at -1 or
 * empty strings.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Forms.Integration;
using MelsaFen.Data.utils;
using MelsaFen.utils;

namespace MelsaFen.Component.StockPages
{
    public partial class WpfFindProductWindow : Window
    {
        private readonly DBOperations _dbo = new DBOperations();
        private readonly StockPage _stockPage;

        /// <summary>
        /// WinForms'tan açılma yardımcısı.
        /// </summary>
        public static void ShowDialogFromWinForms(StockPage stockPage)
        {
            var window = new WpfFindProductWindow(stockPage);

            // StockPage tanıtıcısı oluşturulmuşsa pencerenin sahibi olarak ayarla.
            if (stockPage != null && stockPage.Handle != IntPtr.Zero)
            {
                // The helper is built only so that its Owner setter runs. It attaches the WPF
                // dialog to the WinForms window so the dialog stays above it while modal.
                new WindowInteropHelper(window)
                {
                    Owner = stockPage.Handle
                };
            }

            window.ShowDialog();
        }

        public WpfFindProductWindow(StockPage stockPage)
        {
            _stockPage = stockPage;
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            // Sizing to the work area waits until Loaded, after the content and theme are in
            // place.
            Loaded += (_, __) => WpfWindowPlacementHelper.FitToWorkArea(this, 0.94, 0.92);
            // Without this, keyboard input may not reach the WPF window's controls when it is run
            // from a WinForms message loop.
            ElementHost.EnableModelessKeyboardInterop(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = TranslateHelper.checkAndTranslate("Ürün Bul");

            lblBarcode.Text = TranslateHelper.checkAndTranslate("Barkod");
            btnCancel.Content = TranslateHelper.checkAndTranslate("İptal");
            btnFind.Content = TranslateHelper.checkAndTranslate("Bul");

            txtBarcode.Focus();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown tunnels from the window down, so Escape closes the dialog even while
            // the text box has focus.
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }

        private void TxtBarcode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter reuses the Find logic. Passing null is fine because BtnFind_Click never
                // reads its arguments.
                BtnFind_Click(null, null);
                e.Handled = true;
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnFind_Click(object sender, RoutedEventArgs e)
        {
            // Input " ab12 " becomes "AB12". Empty or whitespace-only input does nothing and
            // leaves the dialog open.
            string barcode = (txtBarcode.Text ?? "").Trim().ToUpperInvariant();
            if (string.IsNullOrEmpty(barcode)) return;

            // Önce silinmiş ürünlere bak
            BARCODEDIMENSION deletedProduct = _dbo.GetDeletedProduct(barcode);
            // Both lookups run before branching. If both return a product, the deleted branch is
            // taken.
            BARCODEDIMENSION exist = _dbo.GetProduct(barcode);

            // The finder closes before the modal editor opens. The callback reloads the stock view
            // only when a stock page was given.
            if (deletedProduct != null)
            {
                // Silinmiş ürün -> WPF penceresi
                Close();
                WpfAddEditProductWindow.ShowDialogFromWinForms(_stockPage, barcode, () => _stockPage?.ReloadCurrentStockView(), 1);
                return;
            }

            if (exist != null)
            {
                // Normal ürün düzenleme -> WPF düzenleme penceresi
                Close();
                WpfAddEditProductWindow.ShowDialogFromWinForms(_stockPage, barcode, () => _stockPage?.ReloadCurrentStockView(), 0);
                return;
            }

            // Yeni ürün ekleme -> yardımcıyı kullan
            AddProductDialogHelper.ShowNewProductDialog(_stockPage, barcode, _stockPage);
            Close();
        }
    }

    /// <summary>
    /// WinForms içinden yeni ürün ekleme penceresini (WpfAddEditProductWindow) açar.
    /// </summary>
    public static class AddProductDialogHelper
    {
        public static void ShowNewProductDialog(System.Windows.Forms.IWin32Window owner, string barcode, StockPage stockPage = null)
        {
            var dbo = new DBOperations();
            var barcodeStr = (barcode ?? "").Trim().ToUpper();
            if (string.IsNullOrEmpty(barcodeStr)) return;

            // Barkod geçersizse uyarı göster
            if (!BarcodeFiltering.checkBarcode(barcodeStr))
            {
                // An invalid barcode only shows this warning. No product window opens.
                utils.GardatixMessageBox.GardatixMessageBox.Show(owner, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Lütfen sadece ürün üzerindeki sayılardan oluşan barkodu okutunuz."), new object[0]), TranslateHelper.checkAndTranslate("Uyarı!"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation, true);
                return;
            }

            // This check is repeated because the helper can be called without going through the
            // finder. No reload callback is passed on this path.
            if (dbo.GetDeletedProduct(barcodeStr) != null)
            {
                // Silinmiş ürün -> geri yükleme modu
                WpfAddEditProductWindow.ShowDialogFromWinForms(owner, barcodeStr, null, 1);
                return;
            }

            // Normal ürün -> yeni ekle WPF penceresi
            var window = new WpfAddEditProductWindow(barcodeStr, null, 0);
            // Any exception while reading or assigning the handle is swallowed, and the window is
            // then shown without an owner.
            if (owner != null)
            {
                try
                {
                    new WindowInteropHelper(window) { Owner = owner.Handle };
                }
                catch { }
            }
            window.ShowDialog();
        }
    }

    /// <summary>
    /// Stok listesi filtre durumunu tutar.
    /// </summary>
    internal static class StockWinFormsFilterState
    {
        /// <summary>
        /// These static fields live for the whole process, so filter values persist across stock
        /// page instances until they are reassigned.
        /// </summary>
        public static bool LossProducts;
        public static bool Stockout;
        public static string FilteredBarcode = "";
        public static string FilteredName = "";
        public static int FilteredCategory = -1;
        public static int FilteredSubCategory = -1;
        public static int FilteredUnit = -1;
        public static int FilteredBrand = -1;
        public static double FilteredQuantityLow = -1;
        public static double FilteredQuantityHigh = -1;
        public static double FilteredSalesPriceLow = -1;
        public static double FilteredSalesPriceHigh = -1;
        public static double FilteredBuyingPriceLow = -1;
        public static double FilteredBuyingPriceHigh = -1;
    }

}
