/*
 * Provides a modal WPF dialog that reads a barcode and assigns the matching product either to a
 * quick-sales slot or to the favourites list. Because the constructor is private, the window can
 * only be opened through ShowDialogFromWinForms. Enter and the Add button both call TrySubmit,
 * which checks the text, looks the product up, stores it through DBOperations, then tells the
 * owning SalesPage to refresh or to create a button, and finally closes. Esc and the close button
 * close it without storing anything. The barcode is upper-cased with the invariant culture before
 * every lookup and store.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using MelsaFen.Data;
using ThemedMB = MelsaFen.utils.ThemedMessageBox;
using MelsaFen.utils;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace MelsaFen.Component.SalesPages
{
    public partial class WpfAddProductQuickSalesWindow : Window
    {
        private readonly SalesPage _salesPage;
        private readonly DBOperations _dbo = new DBOperations();

        private readonly int _prdtNumber;
        private readonly int _maxItemCount;
        /// <summary>
        /// When true, the entry goes to favourites and _prdtNumber and _maxItemCount are not used.
        /// </summary>
        private readonly bool _favoriteMode;

        // WinForms owner bind
        private WpfAddProductQuickSalesWindow(SalesPage salesPage, int prdtNumber, int maxItemCount, bool isFavoriteMode)
        {
            InitializeComponent();
            MelsaFen.utils.WpfToolWindowTheme.Prepare(this, true);
            ElementHost.EnableModelessKeyboardInterop(this);
            _salesPage = salesPage;
            _prdtNumber = prdtNumber;
            _maxItemCount = maxItemCount;
            _favoriteMode = isFavoriteMode;
        }

        public static void ShowDialogFromWinForms(System.Windows.Forms.IWin32Window winFormsOwner, SalesPage salesPage, int prdtNumber, int maxItemCount, bool isFavoriteMode = false)
        {
            Program.EnsureWpfApplicationForHybridHost();
            var dlg = new WpfAddProductQuickSalesWindow(salesPage, prdtNumber, maxItemCount, isFavoriteMode);
            // When an owner handle exists, the startup location is not changed here; it is set to
            // screen center only when there is no owner.
            if (winFormsOwner != null && winFormsOwner.Handle != IntPtr.Zero)
            {
                var hb = new WindowInteropHelper(dlg);
                hb.Owner = winFormsOwner.Handle;
            }
            else
            {
                dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            dlg.ShowDialog();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The translated title is copied into txtTitle so the window title and the in-window
            // header match.
            Title = MelsaFen.utils.TranslateHelper.checkAndTranslate("Ürün Ekle");
            txtTitle.Text = Title;
            btnAdd.Content = MelsaFen.utils.TranslateHelper.checkAndTranslate("Ekle");
            txtEscHint.Text = MelsaFen.utils.TranslateHelper.checkAndTranslate("Esc — Kapat");
            ToolTipService.SetToolTip(txtBarcode, MelsaFen.utils.TranslateHelper.checkAndTranslate("Barkod"));

            txtBarcode.Focus();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Esc is checked first and returns at once, so it never reaches the submit path.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
                return;
            }

            if (e.Key == Key.Return)
            {
                e.Handled = true;
                TrySubmit();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            TrySubmit();
        }

        private void TrySubmit()
        {
            // Trimming means whitespace-only input counts as empty and produces the
            // missing-barcode warning.
            var raw = txtBarcode.Text.Trim();
            if (string.IsNullOrEmpty(raw))
            {
                ThemedMB.ShowFromWinForms(
                    _salesPage,
                    "\n\n" + MelsaFen.utils.TranslateHelper.checkAndTranslate("Ürün barkodu girilmemiş! Lütfen hızlı satışa eklemek istediğiniz ürünün barkod numarasını giriniz."),
                    MelsaFen.utils.TranslateHelper.checkAndTranslate("Uyarı!"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation,
                    true);
                txtBarcode.Focus();
                return;
            }

            var product = _dbo.GetProduct(raw.ToUpperInvariant());
            if (product == null)
            {
                ThemedMB.ShowFromWinForms(
                    _salesPage,
                    "\n\n" + MelsaFen.utils.TranslateHelper.checkAndTranslate("Girmiş olduğunuz ürün barkodu bulunamadı!"),
                    MelsaFen.utils.TranslateHelper.checkAndTranslate("Uyarı!"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation,
                    true);
                // Clears the unknown barcode so the next scan or entry starts from an empty box.
                txtBarcode.Text = string.Empty;
                txtBarcode.Focus();
                return;
            }

            // Favourite mode asks SalesPage to reload the whole quick-sales area, while slot mode
            // adds a single button.
            if (_favoriteMode)
            {
                // A full favourites list is refused with a message; the dialog stays open.
                try { _dbo.AddFavorite(raw.ToUpperInvariant()); }
                catch (InvalidOperationException ex)
                {
                    // The exception message is shown unchanged, so its wording comes from
                    // AddFavorite.
                    ThemedMB.ShowFromWinForms(_salesPage, "\n\n" + ex.Message, MelsaFen.utils.TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation, true);
                    return;
                }
                _salesPage?.refreshQuickSales();
            }
            else
            {
                // Stores the product under slot _prdtNumber before the button is drawn.
                _dbo.AddQuickSalesProduct(raw.ToUpperInvariant(), _prdtNumber);
                // The button index is the slot number minus _maxItemCount: slot 12 with a maximum
                // of 10 gives index 2. The button label is the product name returned by the
                // lookup.
                _salesPage?.createQuickSalesButton(_prdtNumber - _maxItemCount, raw.ToUpperInvariant(), product.NAME);
            }

            // Reached only after a product was found and stored; the warning paths return and
            // leave the dialog open.
            Close();
        }
    }
}
