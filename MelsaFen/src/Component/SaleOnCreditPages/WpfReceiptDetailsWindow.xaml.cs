/*
 * Shows the lines of one sale-on-credit receipt in a grid and lets the user print, export or
 * return a line. The constructor stores the transaction id, and on load RefreshGrid fetches the
 * receipt lines, signs the prices of return lines and fills both the grid and the totals. Print,
 * export and return all read back from the grid's row list, so they act on whatever RefreshGrid
 * last loaded. A successful return writes new records and then calls RefreshGrid again, which also
 * clears the remembered selection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelsaFen.Data.utils;
using MelsaFen.utils;

namespace MelsaFen.Component.SaleOnCreditPages
{
    public partial class WpfReceiptDetailsWindow : Window
    {
        /// <summary>
        /// One instance serves every database call this window makes, from loading lines to
        /// printing and returns.
        /// </summary>
        private readonly DBOperations _dbo = new DBOperations();
        /// <summary>
        /// Held as long because the return records take it directly; it comes from an int, so the
        /// (int) casts back for other calls cannot lose digits.
        /// </summary>
        private readonly long _transactionId;
        /// <summary>
        /// Remembers the last grid row chosen, so SelectedRow still has a row when SelectedItem is
        /// null.
        /// </summary>
        private ReceiptDetailRowVm _lastSelected;

        public WpfReceiptDetailsWindow(int transactionId)
        {
            _transactionId = transactionId;
            InitializeComponent();
            // FitToWorkArea runs on Loaded, so the window is sized to the screen after layout
            // rather than in the constructor.
            WpfToolWindowTheme.Prepare(this, true);
            Loaded += delegate
            {
                WpfWindowPlacementHelper.FitToWorkArea(this, 0.94, 0.92);
            };
            // Lets keyboard input reach this WPF window when it is opened from a WinForms message
            // loop; without it, typing and shortcut keys can fail in that case.
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);
        }

        /// <summary>WinForms dialog yerine aynı WPF pencere (owner ile konumlanır).</summary>
        public static void ShowDialogFromWinForms(System.Windows.Forms.IWin32Window owner, int transactionId)
        {
            // The owner is set through the native handle before ShowDialog, so the dialog is
            // placed over and tied to the WinForms window; with a null owner or a zero handle it
            // opens unowned.
            WpfReceiptDetailsWindow w = new WpfReceiptDetailsWindow(transactionId);
            if (owner != null && owner.Handle != IntPtr.Zero)
            {
                System.Windows.Interop.WindowInteropHelper interop = new System.Windows.Interop.WindowInteropHelper(w);
                interop.Owner = owner.Handle;
            }
            w.ShowDialog();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Captions and column headers are passed through the translator here, so the text
            // shown follows the chosen language each time the window loads.
            Title = TranslateHelper.checkAndTranslate("Fiş Detay");
            btnPrint.Content = TranslateHelper.checkAndTranslate("Yazdır [F4]");
            btnExport.Content = TranslateHelper.checkAndTranslate("Dışa Aktar [F5]");
            btnReturn.Content = TranslateHelper.checkAndTranslate("İade [F6]");
            btnClose.Content = TranslateHelper.checkAndTranslate("Kapat (Esc)");
            lblProdCountCap.Text = TranslateHelper.checkAndTranslate("Ürün sayısı");
            lblQtyCap.Text = TranslateHelper.checkAndTranslate("Miktar Toplamı");
            lblTotalCap.Text = TranslateHelper.checkAndTranslate("Toplam Tutar");
            colSlip.Header = TranslateHelper.checkAndTranslate("FİŞ NO");
            colBarcode.Header = TranslateHelper.checkAndTranslate("BARKODU");
            colName.Header = TranslateHelper.checkAndTranslate("ÜRÜN ADI");
            colQty.Header = TranslateHelper.checkAndTranslate("MİKTARI");
            colDate.Header = TranslateHelper.checkAndTranslate("SATIŞ ZAMANI");
            colPrice.Header = TranslateHelper.checkAndTranslate("SATIŞ FİYATI");
            txtLiraSym.Text = "₺";
            // In Arabic the lira sign is hidden, leaving only the total amount.
            if (TranslateHelper.choosenLanguage == "AR")
                txtLiraSym.Visibility = Visibility.Collapsed;
            // The grid is filled only after the captions are set, and it then takes focus so the
            // shortcut keys and arrow keys work at once.
            RefreshGrid();
            dgLines.Focus();
        }

        private void DgLines_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dgLines.SelectedItem is ReceiptDetailRowVm r)
                _lastSelected = r;
        }

        /// <summary>
        /// Falls back to _lastSelected when the grid has no current selection, so a Return press
        /// still has a target row.
        /// </summary>
        private ReceiptDetailRowVm SelectedRow =>
            dgLines.SelectedItem as ReceiptDetailRowVm ?? _lastSelected;

        private void RefreshGrid()
        {
            List<ReceiptDetailRowVm> rows = new List<ReceiptDetailRowVm>();
            double totalPrice = 0, totalProduct = 0, totalQuantity = 0;
            // Each dimension row becomes one grid row, and the totals are summed in the same pass.
            List<ReportSalesDimension> dim = _dbo.ReceipyDetails((int)_transactionId);
            foreach (var wc in dim)
            {
                // Lines whose barcode is one of these three markers count as returns, and a
                // positive price on such a line is flipped negative. For example, a "-İ" line with
                // price 10 and quantity 2 shows "-10.00" and lowers the total price by 20.
                bool return_1 = wc.BARCODE == "%İ" || wc.BARCODE == "-İ" || wc.BARCODE == "-i";
                double mult = wc.SALESPRICE;
                if (return_1 && mult > 0)
                    mult = mult * -1;
                totalPrice += mult * wc.QUANTITY;
                // Counts lines, not units. Three lines with quantities 1, 2 and 0.5 give a product
                // count of "3.00" and a quantity total of "3.50".
                totalProduct += 1;
                totalQuantity += wc.QUANTITY;
                rows.Add(new ReceiptDetailRowVm
                {
                    SlipNo = wc.TRANSACTIONID.ToString(),
                    Barcode = wc.BARCODE,
                    Name = wc.NAME,
                    Quantity = wc.QUANTITY.ToString("0.##"),
                    SaleDate = wc.TIMESTAMP.ToString("dd.MM.yyyy"),
                    SalePrice = mult.ToString("0.00")
                });
            }
            txtTotalPrice.Text = totalPrice.ToString("0.00");
            txtTotalQuantity.Text = totalQuantity.ToString("0.00");
            txtTotalProduct.Text = totalProduct.ToString("0.00");
            dgLines.ItemsSource = rows;
            // Clearing both the stored and the live selection after a reload stops a row object
            // from the previous list being used for a return.
            _lastSelected = null;
            dgLines.SelectedItem = null;
        }

        /// <summary>
        /// PreviewKeyDown tunnels from the window down, so these keys are caught before the focused
        /// grid can handle them; setting Handled stops them going further.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
                return;
            }
            if (e.Key == Key.F4)
            {
                BtnPrint_Click(sender, e);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.F5)
            {
                BtnExport_Click(sender, e);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.F6)
            {
                BtnReturn_Click(sender, e);
                e.Handled = true;
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Works from the rows already in the grid, so printing matches what is on screen,
            // including negated return prices.
            IList<ReceiptDetailRowVm> rows = dgLines.ItemsSource as IList<ReceiptDetailRowVm>;
            if (rows != null && rows.Count > 0)
            {
                List<BARCODEDIMENSION> printableList = new List<BARCODEDIMENSION>();
                foreach (ReceiptDetailRowVm row in rows)
                {
                    printableList.Add(new BARCODEDIMENSION()
                    {
                        BARCODE = row.Barcode,
                        NAME = row.Name,
                        QUANTITY = double.TryParse(row.Quantity.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out double q) ? q : 0,
                        SALESPRICE = double.TryParse(row.SalePrice.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out double p) ? p : 0,
                        UNITDIMENSION = new UNITDIMENSION() { NAME = "ADET" }
                    });
                }
                string text = _dbo.GetPrintType();
                string name = _dbo.GetPrinterName();
                int printControl = _dbo.GetPrintControl();
                string printTitle = _dbo.GetPrintTitle();
                string printSubTitle = _dbo.GetPrintSubTitle();
                // A print control value of 1 or 3 prints to the receipt printer together with the
                // account balance for this transaction; any other value shows the settings warning
                // instead.
                if (printControl == 1 || printControl == 3)
                {
                    double accountBalanceByTransactionId = _dbo.GetAccountBalanceByTransactionId(_transactionId);
                    POSPrint pOSPrint = new POSPrint(name, text, printTitle, printSubTitle, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), "0");
                    if (pOSPrint.printerExist)
                    {
                        pOSPrint.print(printableList, 3, accountBalanceByTransactionId);
                        return;
                    }
                }
                else
                {
                    ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Fiş çıktısı alabilmek için önce Ana Sayfa > Ayarlar > Yazıcı Ayarları > Her zaman yazdır veya Buton ile yazdır seçeneklerinden birisini seçmeniz gerekmektedir!"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }
            else
            {
                ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Yazdırılacak ürün bulunamadı!"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            IList<ReceiptDetailRowVm> rows = dgLines.ItemsSource as IList<ReceiptDetailRowVm>;
            if (rows == null || rows.Count == 0)
            {
                ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Dışa aktarılacak veri bulunamadı!"), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Cells are exported as the grid's own strings, in the same column order as the
            // headers passed below.
            List<string[]> dataRows = new List<string[]>(rows.Count);
            foreach (ReceiptDetailRowVm r in rows)
                dataRows.Add(new[] { r.SlipNo, r.Barcode, r.Name, r.Quantity, r.SaleDate, r.SalePrice });
            ExcelExportHelper.ExportRowStringsToExcel(dataRows, "Fis Detay Raporu",
                new[]
                {
                    TranslateHelper.checkAndTranslate("FİŞ NO"),
                    TranslateHelper.checkAndTranslate("BARKODU"),
                    TranslateHelper.checkAndTranslate("ÜRÜN ADI"),
                    TranslateHelper.checkAndTranslate("MİKTARI"),
                    TranslateHelper.checkAndTranslate("SATIŞ ZAMANI"),
                    TranslateHelper.checkAndTranslate("SATIŞ FİYATI")
                },
                new[] { 1 });
        }

        private void BtnReturn_Click(object sender, RoutedEventArgs e)
        {
            // If nothing is selected, the return stops here with a prompt before any database work
            // starts.
            ReceiptDetailRowVm sel = SelectedRow;
            if (sel == null)
            {
                ThemedMessageBox.Show(this, "\n\n" + TranslateHelper.checkAndTranslate("Lütfen iade edilecek ürünü seçiniz."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Only the first stored item whose barcode matches the selected row is acted on, since
            // both branches end with break.
            List<SALESFACT> list = _dbo.GetReturnedTransactionItems(_transactionId);
            try
            {
                foreach (SALESFACT item in list)
                {
                    if (item.BARCODE != sel.Barcode)
                        continue;
                    // When this check passes, a reversing sale record and a payment record are
                    // written; otherwise the user is told the item was already returned.
                    if (_dbo.ReturnedAccountCheck(item.BARCODE, (int)_transactionId))
                    {
                        List<SALESFACT> saleFacts = new List<SALESFACT>
                        {
                            new SALESFACT
                            {
                                TRANSACTIONID = _transactionId,
                                BARCODE = item.BARCODE,
                                TIMESTAMP = DateTime.Now,
                                QUANTITY = -item.QUANTITY,
                                SALESPRICE = item.SALESPRICE,
                                BUYINGPRICE = item.BUYINGPRICE,
                                KDV = item.KDV
                            }
                        };
                        List<PAYMENTHISTORY> paymentHistories = new List<PAYMENTHISTORY>
                        {
                            new PAYMENTHISTORY
                            {
                                TRANSACTIONID = _transactionId,
                                TYPE = 2,
                                VALUE = saleFacts[0].QUANTITY * saleFacts[0].SALESPRICE
                            }
                        };
                        _dbo.AddSalesfactList(saleFacts, paymentHistories);
                        double salesPrice = item.SALESPRICE;
                        double qty = double.TryParse(sel.Quantity.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out double qv) ? qv : 0;
                        // The account adjustment uses the stored item's price, as the payment
                        // entry does, with the quantity taken from the selected grid row.
                        _dbo.UpdateAccountHistoryPrice(salesPrice * qty * -1, (int)_transactionId);
                        ThemedMessageBox.Show(this, "\n" + TranslateHelper.checkAndTranslate("Ürün başarıyla iade edildi."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        break;
                    }
                    else
                    {
                        ThemedMessageBox.Show(this, "\n" + TranslateHelper.checkAndTranslate("Bu ürün bu fişte zaten iade edilmiş durumda, bu nedenle tekrar iade edilemez!."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        break;
                    }
                }
                // The grid is reloaded after the loop whether or not a line matched, so new
                // reversal lines appear and the selection is cleared.
                RefreshGrid();
            }
            catch (Exception ex)
            {
                // On any exception the error text is shown and the window closes, so the user must
                // reopen it to see the current lines.
                ThemedMessageBox.Show(this, ex.Message + "\n" + TranslateHelper.checkAndTranslate("Ürün iade edilemedi. Lütfen tekrar deneyiniz."), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Close();
            }
        }
    }
}
