/*
 * Shows one invoice's firm header, its line items and its totals in a WPF window that WinForms
 * code can open as a modal dialog. ShowDialogFromWinForms creates the window for an invoice id,
 * attaches it to the WinForms owner handle and blocks until it closes. On load, captions are
 * translated and the invoice rows are fetched. The first row supplies the invoice-level fields and
 * the account lookup. BuildHeader writes the firm and invoice header as text runs, and each row
 * becomes a preformatted InvoiceDetailLineVm for the grid. Escape or the close button ends the
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using MelsaFen.Data.utils;
using MelsaFen.utils;

namespace MelsaFen.Component.InvoicePages
{
    /// <summary>
    /// Grid row whose values are already formatted strings, so the grid shows them as they are and
    /// applies no number formatting of its own.
    /// </summary>
    public sealed class InvoiceDetailLineVm
    {
        public string Barcode { get; set; }
        public string ProductName { get; set; }
        public string Quantity { get; set; }
        public string Unit { get; set; }
        public string Price { get; set; }
        public string Discount { get; set; }
        public string Kdv { get; set; }
        public string LineTotal { get; set; }
    }

    public partial class WpfInvoiceDetailsWindow : Window
    {
        /// <summary>
        /// Set once in the constructor; Window_Loaded uses it to query the invoice rows.
        /// </summary>
        private readonly int _invoiceId;
        private readonly DBOperations _dbo = new DBOperations();

        /// <summary>
        /// The layout fit waits for Loaded because the window's size only exists after layout.
        /// Modeless keyboard interop lets the window receive keyboard input correctly when a
        /// WinForms message loop hosts it.
        /// </summary>
        public WpfInvoiceDetailsWindow(int invoiceId)
        {
            _invoiceId = invoiceId;
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            Loaded += (_, __) =>
            {
                WpfWindowPlacementHelper.FitToWorkArea(this, 0.94, 0.92);
            };
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);
        }

        /// <summary>
        /// When the owner is null or its handle is zero, the owner is not set and the dialog opens
        /// unowned.
        /// </summary>
        public static void ShowDialogFromWinForms(System.Windows.Forms.IWin32Window owner, int invoiceId)
        {
            var w = new WpfInvoiceDetailsWindow(invoiceId);
            if (owner != null && owner.Handle != System.IntPtr.Zero)
            {
                new WindowInteropHelper(w).Owner = owner.Handle;
            }

            w.ShowDialog();
        }

        /// <summary>
        /// Each failed lookup shows a warning and closes the window, so the grid and totals are
        /// filled only when both the rows and the firm exist.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = TranslateHelper.checkAndTranslate("Fatura Detay");
            btnClose.Content = TranslateHelper.checkAndTranslate("Kapat (Esc)");
            lblTotalCap.Text = TranslateHelper.checkAndTranslate("TOPLAM :");
            lblDiscCap.Text = TranslateHelper.checkAndTranslate("İSKONTO TUTARI :");
            lblKdvCap.Text = TranslateHelper.checkAndTranslate("KDV TUTARI :");
            lblGenCap.Text = TranslateHelper.checkAndTranslate("KDV DAHİL TOPLAM :");

            colBc.Header = TranslateHelper.checkAndTranslate("BARKODU");
            colPn.Header = TranslateHelper.checkAndTranslate("ÜRÜN ADI");
            colQty.Header = TranslateHelper.checkAndTranslate("MİKTARI");
            colUnit.Header = TranslateHelper.checkAndTranslate("BİRİM");
            colPrice.Header = TranslateHelper.checkAndTranslate("BİRİM FİYATI");
            colDisc.Header = TranslateHelper.checkAndTranslate("İSKONTO");
            colKdv.Header = TranslateHelper.checkAndTranslate("KDV");
            colTot.Header = TranslateHelper.checkAndTranslate("TUTAR");

            var rows = _dbo.GetInvoiceDetails(_invoiceId);
            if (rows == null || rows.Count == 0)
            {
                ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Fatura satırı bulunamadı."),
                    TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Warning);
                Close();
                return;
            }

            // Invoice-level values such as ACCOUNTID, TOTALDISCOUNT and TOTALKDV are read from the
            // first row only, and the same values are assumed on every row.
            var invoice = rows[0];
            var accounts = _dbo.GetAccounts(invoice.ACCOUNTID, null, 2, null);
            if (accounts == null || accounts.Count == 0)
            {
                ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Firma bilgisi bulunamadı."),
                    TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Warning);
                Close();
                return;
            }

            var firm = accounts[0];
            BuildHeader(firm, invoice);

            // Net line amount is price times quantity minus the line discount. For price 12.5,
            // quantity 4 and discount 5, the line shows 45.00. Quantity drops trailing zeros, so 4
            // shows as "4", and price keeps four decimals.
            double total = 0;
            var lines = new List<InvoiceDetailLineVm>();
            foreach (var r in rows)
            {
                total += r.PRICE * r.QUANTITY - r.DISCOUNT;
                lines.Add(new InvoiceDetailLineVm
                {
                    Barcode = r.BARCODE,
                    ProductName = r.PRODUCTNAME,
                    Quantity = r.QUANTITY.ToString("0.##"),
                    Unit = r.UNITNAME,
                    Price = r.PRICE.ToString("0.0000"),
                    Discount = r.DISCOUNT.ToString("0.00"),
                    Kdv = r.KDV.ToString("0.00"),
                    LineTotal = (r.PRICE * r.QUANTITY - r.DISCOUNT).ToString("0.00")
                });
            }

            // Example with line nets 45 and 30 (total 75), TOTALDISCOUNT 5 and TOTALKDV 13.5:
            // TOTAL shows 80.00, discount 5.00, KDV 13.50 and the KDV-inclusive total 88.50. The
            // last figure adds KDV to the net total, not to the TOTAL figure.
            dgLines.ItemsSource = lines;
            txtTotalAmt.Text = (total + invoice.TOTALDISCOUNT).ToString("0.00") + " ₺";
            txtDiscAmt.Text = invoice.TOTALDISCOUNT.ToString("0.00") + " ₺";
            txtKdvAmt.Text = invoice.TOTALKDV.ToString("0.00") + " ₺";
            txtGenAmt.Text = (total + invoice.TOTALKDV).ToString("0.00") + " ₺";
        }

        /// <summary>
        /// Rebuilds the header text from scratch. Firm lines come first, then a blank line, then
        /// invoice lines whose content depends on INVOICETYPE.
        /// </summary>
        private void BuildHeader(ACCOUNTS firm, ReportInvoices h)
        {
            // Clearing first stops a second call from appending a duplicate header.
            txtHeader.Inlines.Clear();
            // FindResource throws if either brush key cannot be resolved from this window's
            // resources.
            var danger = (Brush)FindResource("ModalDangerBrush");
            var textPri = (Brush)FindResource("TextPrimaryBrush");

            txtHeader.Inlines.Add(new System.Windows.Documents.Run(firm.NAME ?? "")
            {
                FontWeight = FontWeights.Bold,
                FontSize = 18,
                Foreground = danger
            });
            txtHeader.Inlines.Add(new System.Windows.Documents.LineBreak());

            txtHeader.Inlines.Add(new System.Windows.Documents.Run(firm.ADDRESS ?? "") { Foreground = textPri });
            txtHeader.Inlines.Add(new System.Windows.Documents.LineBreak());

            // With a district the line reads district and city separated by " / ". Otherwise it
            // shows the city alone, or an empty line when the city is null.
            var districtCity = string.IsNullOrEmpty(firm.DISTRICT)
                ? (firm.CITY ?? "")
                : firm.DISTRICT + " / " + firm.CITY;
            txtHeader.Inlines.Add(new System.Windows.Documents.Run(districtCity) { Foreground = textPri });
            txtHeader.Inlines.Add(new System.Windows.Documents.LineBreak());

            // Both phones are joined with " veya ", one phone is shown alone, and with neither the
            // line stays empty but its line break is still added.
            var phTxt = "";
            var p1 = firm.PHONE ?? "";
            var p2 = firm.PHONE2 ?? "";
            if (p1 != "" && p2 != "")
                phTxt = p1 + " veya " + p2;
            else if (p1 != "")
                phTxt = p1;
            else if (p2 != "")
                phTxt = p2;

            txtHeader.Inlines.Add(new System.Windows.Documents.Run(phTxt) { Foreground = textPri });
            txtHeader.Inlines.Add(new System.Windows.Documents.LineBreak());
            // A null VDAIRE or VKN concatenates as empty, leaving only the translated label.
            txtHeader.Inlines.Add(new System.Windows.Documents.Run(TranslateHelper.checkAndTranslate("Vergi Dairesi :") + " " + firm.VDAIRE) { Foreground = textPri });
            txtHeader.Inlines.Add(new System.Windows.Documents.LineBreak());
            txtHeader.Inlines.Add(new System.Windows.Documents.Run(TranslateHelper.checkAndTranslate("Vergi No :") + " " + firm.VKN) { Foreground = textPri });
            txtHeader.Inlines.Add(new System.Windows.Documents.LineBreak());
            txtHeader.Inlines.Add(new System.Windows.Documents.LineBreak());

            string invType;
            string invNoLabel;
            // INVOICETYPE 1 and 0 use the "Sıra No" label. Any other value falls to the third
            // branch, which uses the "Fatura No" label.
            if (h.INVOICETYPE == 1)
            {
                invType = "İrsaliyeli Fatura";
                invNoLabel = "Sıra No :";
            }
            else if (h.INVOICETYPE == 0)
            {
                invType = "Fatura";
                invNoLabel = "Sıra No :";
            }
            else
            {
                invType = "E-Fatura";
                invNoLabel = "Fatura No :";
            }

            txtHeader.Inlines.Add(new System.Windows.Documents.Run(invType) { FontWeight = FontWeights.SemiBold, FontSize = 15, Foreground = textPri });
            txtHeader.Inlines.Add(new System.Windows.Documents.LineBreak());
            txtHeader.Inlines.Add(new System.Windows.Documents.Run(invNoLabel + " " + h.INVOICENO) { Foreground = textPri });
            txtHeader.Inlines.Add(new System.Windows.Documents.LineBreak());

            // Every type except 2, including unexpected values, shows a serial number line.
            if (h.INVOICETYPE != 2)
            {
                txtHeader.Inlines.Add(new System.Windows.Documents.Run(TranslateHelper.checkAndTranslate("Seri No :") + " " + h.SERIALNO) { Foreground = textPri });
                txtHeader.Inlines.Add(new System.Windows.Documents.LineBreak());
            }

            // Type 1 always shows the waybill date and number. Type 2 shows them only when
            // WAYBILLNO is non-empty, and other types never show them.
            if (h.INVOICETYPE == 1)
            {
                txtHeader.Inlines.Add(new System.Windows.Documents.Run(TranslateHelper.checkAndTranslate("İrsaliye Tarihi :") + " " + FormatDt(h.WAYBILLDATE)) { Foreground = textPri });
                txtHeader.Inlines.Add(new System.Windows.Documents.LineBreak());
                txtHeader.Inlines.Add(new System.Windows.Documents.Run(TranslateHelper.checkAndTranslate("İrsaliye No :") + " " + h.WAYBILLNO) { Foreground = textPri });
                txtHeader.Inlines.Add(new System.Windows.Documents.LineBreak());
            }
            else if (h.INVOICETYPE == 2 && !string.IsNullOrEmpty(h.WAYBILLNO))
            {
                txtHeader.Inlines.Add(new System.Windows.Documents.Run(TranslateHelper.checkAndTranslate("İrsaliye Tarihi :") + " " + FormatDt(h.WAYBILLDATE)) { Foreground = textPri });
                txtHeader.Inlines.Add(new System.Windows.Documents.LineBreak());
                txtHeader.Inlines.Add(new System.Windows.Documents.Run(TranslateHelper.checkAndTranslate("İrsaliye No :") + " " + h.WAYBILLNO) { Foreground = textPri });
                txtHeader.Inlines.Add(new System.Windows.Documents.LineBreak());
            }

            txtHeader.Inlines.Add(new System.Windows.Documents.Run(TranslateHelper.checkAndTranslate("Tarih :") + " " + h.TIMESTAMP.ToString("dd.MM.yyyy HH:mm:ss")) { Foreground = textPri });
            txtHeader.Inlines.Add(new System.Windows.Documents.LineBreak());

            // TAPDK and ETTN lines are added only for type 2, and each only when its value is
            // non-empty.
            if (h.INVOICETYPE == 2)
            {
                if (!string.IsNullOrEmpty(h.TAPDK))
                {
                    txtHeader.Inlines.Add(new System.Windows.Documents.Run("TAPDK No : " + h.TAPDK) { Foreground = textPri });
                    txtHeader.Inlines.Add(new System.Windows.Documents.LineBreak());
                }

                if (!string.IsNullOrEmpty(h.ETTN))
                {
                    txtHeader.Inlines.Add(new System.Windows.Documents.Run("ETTN : " + h.ETTN) { Foreground = textPri });
                    txtHeader.Inlines.Add(new System.Windows.Documents.LineBreak());
                }
            }
        }

        /// <summary>
        /// DateTime.MinValue counts as "no date" and prints as empty instead of 01.01.0001.
        /// </summary>
        private static string FormatDt(DateTime dt)
        {
            return dt == DateTime.MinValue ? "" : dt.ToString("dd.MM.yyyy HH:mm:ss");
        }

        /// <summary>
        /// As a tunnelling preview event this catches Escape before the focused control, such as
        /// the grid, can consume it. Marking it handled stops further routing.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Closing ends the ShowDialog call that opened this window.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
