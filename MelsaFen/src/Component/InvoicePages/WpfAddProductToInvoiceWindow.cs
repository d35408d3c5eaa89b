/*
 * Edits one invoice line in a modal WPF dialog that WinForms code can open. On load it refreshes
 * the product's unit and critical stock from the database, decides whether quantity is entered in
 * grams, and fills the fields. Each change to quantity, price, discount or VAT rate reruns
 * CalculateBottom for the subtotal and VAT lines. Confirming checks the fields, may warn when the
 * buying price exceeds the sales price, then writes the values back into the product object the
 * caller passed in and sets DialogResult true.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.utils;

namespace MelsaFen.Component.InvoicePages
{
    public partial class WpfAddProductToInvoiceWindow : Window
    {
        /// <summary>
        /// Accepts one or more digits, optionally followed by a single dot or comma and more
        /// digits: "12", "12," and "12,5" pass, while ",5", "1.2.3" and "-1" fail.
        /// </summary>
        private static readonly Regex DecimalOk = new Regex(@"^[0-9]+([\.,][0-9]*)?$");
        private readonly DBOperations _dbo = new DBOperations();
        private readonly Formatter _f = new Formatter();
        /// <summary>
        /// True when the product's unit is the kilogram unit or the barcode-scale unit; quantity is
        /// then entered in grams and the totals are divided by 1000.
        /// </summary>
        private bool _isGram;

        /// <summary>
        /// The caller's own object, edited in place; ApplyProduct overwrites it only after a
        /// confirmed OK.
        /// </summary>
        public CustomBarcodedimension Product { get; private set; }

        public WpfAddProductToInvoiceWindow(CustomBarcodedimension product)
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            Product = product;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WpfWindowPlacementHelper.FitToWorkArea(this);
            try
            {
                // A failed lookup is only logged, so the window still opens with whatever unit
                // data the caller supplied.
                var full = _dbo.GetProduct(Product.BARCODE);
                if (full != null)
                {
                    Product.UNITID = full.UNITID;
                    Product.UNITNAME = full.UNITDIMENSION != null ? full.UNITDIMENSION.NAME : "";
                    Product.CRITICALSTOCK = full.CRITICALSTOCK;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("WpfAddProductToInvoice.OnLoaded hydrate", ex.Message);
            }

            var unit = _dbo.GetKG();
            var scale = _dbo.GetBarcodeScales();
            // Runs after the refresh above so the comparison uses the unit read from the database.
            _isGram = (unit != null && Product.UNITID == unit.UNITID) ||
                      (scale != null && Product.UNITID == scale.UNITID);
            LblQty.Text = _isGram ? "* Miktar (GR)" : "* Miktar";

            TxtBarcode.Text = Product.BARCODE ?? "";
            TxtName.Text = Product.NAME ?? "";
            TxtQuantity.Text = Product.QUANTITY.ToString(CultureInfo.CurrentCulture);

            var rates = KdvRatesHelper.GetRates(_dbo);
            CmbKdv.ItemsSource = rates;
            CmbKdv.SelectedItem = KdvRatesHelper.NearestAllowed(Product.KDV, _dbo);

            TxtDiscount.Text = Product.DISCOUNT.ToString(CultureInfo.CurrentCulture);
            TxtBuying.Text = Product.BUYINGPRICE.ToString(CultureInfo.CurrentCulture);
            TxtSales.Text = Product.SALESPRICE.ToString(CultureInfo.CurrentCulture);
            CalculateBottom();
        }

        private void CmbKdv_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            CalculateBottom();
        }

        private void Field_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            CalculateBottom();
        }

        private void CalculateBottom()
        {
            // With no rate selected, VAT is treated as 0.
            double tax = CmbKdv.SelectedItem != null ? (double)CmbKdv.SelectedItem : 0;
            // A discount of 100 or more is reset to 99.99. In that case, and whenever the rate is
            // 100 or more, the method returns and the total lines are not updated.
            if (_f.formatCurrency(TxtDiscount.Text) >= 100 || tax >= 100)
            {
                if (_f.formatCurrency(TxtDiscount.Text) >= 100)
                    TxtDiscount.Text = "99.99";
                return;
            }

            double qty = 0, price = 0, vat = 0, discountAmount = 0;
            // Totals stay 0 until both quantity and buying price have text; an empty discount
            // counts as 0.
            if (!string.IsNullOrWhiteSpace(TxtQuantity.Text) && !string.IsNullOrWhiteSpace(TxtBuying.Text))
            {
                string taxStr = tax.ToString(CultureInfo.CurrentCulture);
                string discount = string.IsNullOrWhiteSpace(TxtDiscount.Text) ? "0" : TxtDiscount.Text;
                qty = _f.formatCurrency(TxtQuantity.Text);
                price = _f.formatCurrency(TxtBuying.Text);
                discountAmount = qty * price * _f.formatCurrency(discount) / 100;
                vat = (qty * price - discountAmount) * _f.formatCurrency(taxStr) / 100;
            }

            // Discount and VAT are percentages, and VAT is taken after the discount. Example: if
            // the fields read as quantity 500, price 40, discount 10 and rate 20, then 20000 -
            // 2000 = 18000 and VAT = 3600. Gram mode shows these as 18.00 and 3.60; otherwise they
            // show as 18000.00 and 3600.00.
            double total = _isGram ? (qty * price - discountAmount) / 1000.0 : (qty * price - discountAmount);
            double kdv = _isGram ? vat / 1000.0 : vat;
            TxtTotalLine.Text = "Ara toplam: " + total.ToString("0.00") + " ₺";
            TxtKdvLine.Text = "KDV: " + kdv.ToString("0.00") + " ₺";
        }

        private void DecimalBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var tb = (System.Windows.Controls.TextBox)sender;
            // Builds the text as it would look with the typed characters inserted at the caret,
            // and cancels the input when that text would not match DecimalOk.
            string proposed = tb.Text.Insert(tb.SelectionStart, e.Text);
            e.Handled = !DecimalOk.IsMatch(proposed);
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // All three fields must be non-blank and must not be exactly the text "0" after
            // trimming.
            if (!string.IsNullOrWhiteSpace(TxtQuantity.Text) && TxtQuantity.Text.Trim() != "0" &&
                !string.IsNullOrWhiteSpace(TxtBuying.Text) && TxtBuying.Text.Trim() != "0" &&
                !string.IsNullOrWhiteSpace(TxtSales.Text) && TxtSales.Text.Trim() != "0")
            {
                // When the buying price is above the sales price the user is asked first: Yes goes
                // back to the buying field without closing, and No continues and saves.
                if (_f.formatCurrency(TxtBuying.Text) > _f.formatCurrency(TxtSales.Text))
                {
                    var ask = ThemedMessageBox.Show(
                        this,
                        string.Format(TranslateHelper.checkAndTranslate("Dikkat: Zararına Satış Riski!\n\nÜrünün ALIŞ fiyatı (%{0}), SATIŞ fiyatından (%{1}) yüksek.\n\nFiyatı düzeltmek ister misiniz?"), TxtBuying.Text, TxtSales.Text),
                        TranslateHelper.checkAndTranslate("Fiyat Kontrolü"),
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question);
                    if (ask == MessageBoxResult.Yes)
                    {
                        TxtBuying.Focus();
                        return;
                    }
                }
                ApplyProduct();
                DialogResult = true;
                Close();
                return;
            }

            ThemedMessageBox.Show(
                this,
                TranslateHelper.checkAndTranslate("Faturaya eklemek istediğiniz ürünün Miktarı , Alış Fiyatı veya Satış Fiyatı 0 TL veya Boş olamaz! Lütfen gerekli alanları düzenleyip tekrar deneyiniz."),
                TranslateHelper.checkAndTranslate("Uyarı!"),
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }

        /// <summary>
        /// Writes the field values into Product, then reloads unit and critical stock using the
        /// barcode as edited. If the lookup finds nothing or fails (failures are logged), the
        /// previous unit values are kept.
        /// </summary>
        private void ApplyProduct()
        {
            double tax = CmbKdv.SelectedItem != null ? (double)CmbKdv.SelectedItem : 0;
            string discount = string.IsNullOrWhiteSpace(TxtDiscount.Text) ? "0" : TxtDiscount.Text;

            Product.BARCODE = TxtBarcode.Text;
            Product.NAME = TxtName.Text;
            Product.QUANTITY = _f.formatCurrency(TxtQuantity.Text);
            Product.BUYINGPRICE = _f.formatCurrency(TxtBuying.Text);
            Product.SALESPRICE = _f.formatCurrency(TxtSales.Text);
            Product.KDV = tax;
            Product.DISCOUNT = _f.formatCurrency(discount);

            try
            {
                var full = _dbo.GetProduct(Product.BARCODE);
                if (full != null)
                {
                    Product.UNITID = full.UNITID;
                    Product.UNITNAME = full.UNITDIMENSION != null ? full.UNITDIMENSION.NAME : "";
                    Product.CRITICALSTOCK = full.CRITICALSTOCK;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("WpfAddProductToInvoice.ApplyProduct", ex.Message);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Preview handling sees Enter and Escape before the focused control does, so Enter
        /// confirms from any field and Escape cancels.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                BtnCancel_Click(sender, e);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Return)
            {
                BtnOk_Click(sender, e);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Opens the dialog modally over a WinForms window. The native owner handle keeps it above
        /// that window, and keyboard interop lets text input reach the WPF controls. Returns true
        /// only when OK was confirmed, and Product then holds the edits.
        /// </summary>
        public static bool ShowDialogFromWinForms(
            System.Windows.Forms.IWin32Window winFormsOwner,
            CustomBarcodedimension product)
        {
            var win = new WpfAddProductToInvoiceWindow(product);
            if (winFormsOwner != null && winFormsOwner.Handle != IntPtr.Zero)
            {
                var iw = new System.Windows.Interop.WindowInteropHelper(win);
                iw.Owner = winFormsOwner.Handle;
            }
            ElementHost.EnableModelessKeyboardInterop(win);
            return win.ShowDialog() == true;
        }
    }
}
