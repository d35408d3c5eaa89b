/*
 * Shows an e-invoice as a read-only receipt in a WPF window. ShowFromOwner takes the first company
 * from the database, builds a receipt model from the document row with EInvoiceReceiptBuilder, and
 * opens the window modally. On load, BindModel copies the model into the text blocks, fills blanks
 * with dashes or fixed defaults, and hides empty rows. A PDF button appears only for a web address
 * and opens it with the system's default handler.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Forms.Integration;
using MelsaFen.Data.utils;
using MelsaFen.utils;
using MelsaFen.utils.EInvoice;

namespace MelsaFen.Component.InvoicePages
{
    public partial class WpfEFaturaReceiptWindow : Window
    {
        private readonly EInvoiceReceiptModel _model;

        public WpfEFaturaReceiptWindow(EInvoiceReceiptModel model)
        {
            // A null model is replaced with an empty one, so BindModel always has an object to
            // read from.
            _model = model ?? new EInvoiceReceiptModel();
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            ElementHost.EnableModelessKeyboardInterop(this);
            Loaded += (_, __) => BindModel();
        }

        public static void ShowFromOwner(Window owner, EInvoiceDocumentRow row)
        {
            Program.EnsureWpfApplicationForHybridHost();
            // Any database error, or an empty company list, leaves company null, and the receipt
            // is still built.
            COMPANY company = null;
            try
            {
                DBOperations dbo = new DBOperations();
                var list = dbo.GetAllCompany();
                if (list != null && list.Count > 0)
                    company = list[0];
            }
            catch
            {
            }
            var model = EInvoiceReceiptBuilder.FromDocumentRow(row, company);
            var win = new WpfEFaturaReceiptWindow(model);
            if (owner != null)
            {
                win.Owner = owner;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            win.ShowDialog();
        }

        private void BindModel()
        {
            var tr = CultureInfo.GetCultureInfo("tr-TR");
            Title = string.IsNullOrWhiteSpace(_model.InvoiceNumber) ? "Bilgi Fişi" : "Fatura " + _model.InvoiceNumber;

            // A blank company name falls back to a fixed name; any other name is shown in upper
            // case.
            TxtCompany.Text = string.IsNullOrWhiteSpace(_model.CompanyName) ? "WELSAVIA" : _model.CompanyName.ToUpperInvariant();
            TxtAddress.Text = _model.CompanyAddress ?? "";
            TxtAddress.Visibility = string.IsNullOrWhiteSpace(_model.CompanyAddress) ? Visibility.Collapsed : Visibility.Visible;
            string taxLine = "";
            // Builds the tax line from whichever parts exist. Office "X" with number "123" gives
            // "X / VKN: 123", a number alone gives "VKN: 123", and with neither the line is
            // hidden.
            if (!string.IsNullOrWhiteSpace(_model.TaxOffice))
                taxLine = _model.TaxOffice;
            if (!string.IsNullOrWhiteSpace(_model.CompanyTaxNo))
                taxLine = (taxLine.Length > 0 ? taxLine + " / " : "") + "VKN: " + _model.CompanyTaxNo;
            TxtTax.Text = taxLine;
            TxtTax.Visibility = string.IsNullOrWhiteSpace(taxLine) ? Visibility.Collapsed : Visibility.Visible;

            if (_model.DateTime.HasValue)
            {
                TxtDate.Text = "TARİH: " + _model.DateTime.Value.ToString("dd.MM.yyyy");
                TxtTime.Text = "SAAT:  " + _model.DateTime.Value.ToString("HH:mm");
            }
            else
            {
                TxtDate.Text = "TARİH: —";
                TxtTime.Text = "SAAT:  —";
            }
            TxtStatus.Text = "DURUM: " + (_model.StatusText ?? "—");
            TxtPayment.Text = "ÖDEME: " + (_model.PaymentText ?? "—");
            TxtDocType.Text = "TÜR: " + (_model.DocumentType ?? "E-ARŞİV FATURA");
            TxtInvNo.Text = "Belge No: " + (string.IsNullOrWhiteSpace(_model.InvoiceNumber) ? "—" : _model.InvoiceNumber);
            TxtCustomer.Text = string.IsNullOrWhiteSpace(_model.CustomerTaxNo) ? "" : "MÜŞTERİ TCKN/VKN: " + _model.CustomerTaxNo;
            TxtCustomer.Visibility = string.IsNullOrWhiteSpace(_model.CustomerTaxNo) ? Visibility.Collapsed : Visibility.Visible;

            LinesHost.ItemsSource = _model.Lines;

            // Amounts use Turkish number formatting whatever the user's culture, so 1234.5 shows
            // as "1.234,50".
            TxtNet.Text = _model.NetTotal.ToString("N2", tr);
            TxtVat.Text = _model.VatTotal.ToString("N2", tr);
            TxtGrand.Text = _model.GrandTotal.ToString("N2", tr);
            TxtPayLabel.Text = string.IsNullOrWhiteSpace(_model.PaymentText) ? "Ödeme" : _model.PaymentText;
            // The payment row repeats the grand total under the payment text.
            TxtPayAmount.Text = _model.GrandTotal.ToString("N2", tr);

            // The prefix test also accepts https addresses; any other value, such as a file path,
            // hides the button.
            bool hasPdf = !string.IsNullOrWhiteSpace(_model.InvoicePdfUrl) &&
                          _model.InvoicePdfUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase);
            BtnPdf.Visibility = hasPdf ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BtnPdf_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Failures to open the address are shown in a warning box instead of being thrown.
                System.Diagnostics.Process.Start(_model.InvoicePdfUrl);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "PDF açılamadı.\n\n" + ex.Message, "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes without setting a result; ShowFromOwner does not read one.
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }
    }
}
