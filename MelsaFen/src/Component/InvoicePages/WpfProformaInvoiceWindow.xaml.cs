/*
 * Builds a proforma quote in a window that edits header fields and product lines and keeps a
 * paper-style preview in step with them. A product is found by barcode, by scale-barcode prefix or
 * by a unique name match, then confirmed in a picker dialog. It is stored as a ProformaLineVm row
 * whose amounts are computed once, when the row is added. One observable collection feeds both the
 * editing grid and the preview list. Every edit ends in RefreshPreview, which rebuilds the header
 * text and totals from the fields and rows. Printing scales the preview panel to the printer's
 * width, prints it and then restores it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MelsaFen.Business;
using MelsaFen.Component.GeneralPages;
using MelsaFen.Data.utils;
using MelsaFen.utils;

namespace MelsaFen.Component.InvoicePages {
    /// <summary>Proforma satır modeli (sağ önizleme + liste ortak kullanır).</summary>
    public sealed class ProformaLineVm {
        /// <summary>
        /// Rewritten by Renumber after every add or remove. The change raises no notification, so
        /// the lists only show it after an Items.Refresh.
        /// </summary>
        public int LineNo { get; set; }
        public string Barcode { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Quantity as returned by the picker. For gram-based units it is in grams, and QtyText
        /// shows it divided by 1000.
        /// </summary>
        public double Quantity { get; set; }
        public double UnitPrice { get; set; }
        public double DiscountPct { get; set; }
        public double KdvRate { get; set; }
        public bool IsGram { get; set; }
        /// <summary>
        /// The text properties are formatted once with the tr-TR culture when the row is built, so
        /// they use a decimal comma and do not follow later changes to the numbers.
        /// </summary>
        public string QtyText { get; set; }
        public string UnitPriceText { get; set; }
        public string KdvRateText { get; set; }
        public string LineNetText { get; set; }
        public string KdvHint { get; set; }
        /// <summary>
        /// These money amounts are computed in AddLineFromProduct and are only summed later by
        /// RefreshPreview.
        /// </summary>
        public double DiscountAmount { get; set; }
        public double LineNet { get; set; }
        public double KdvAmount { get; set; }
    }

    public partial class WpfProformaInvoiceWindow : Window, System.Windows.Markup.IComponentConnector {
        private readonly DBOperations _dbo = new DBOperations();
        private readonly ObservableCollection<ProformaLineVm> _lines = new ObservableCollection<ProformaLineVm>();
        /// <summary>
        /// Culture used for every displayed number and date, giving a decimal comma, so 64.8 shows
        /// as "64,80".
        /// </summary>
        private readonly CultureInfo _tr = CultureInfo.GetCultureInfo("tr-TR");
        /// <summary>
        /// Products in either of these units are priced per 1000 quantity units. Each stays null if
        /// its lookup failed in OnLoaded, and then no product matches it.
        /// </summary>
        private UNITDIMENSION _kgUnit;
        private UNITDIMENSION _scaleUnit;
        /// <summary>
        /// Set only at the end of the constructor. RefreshPreview does nothing until then, so
        /// editor events raised while InitializeComponent builds the controls are ignored.
        /// </summary>
        private bool _uiReady;

        public WpfProformaInvoiceWindow() {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            System.Windows.Forms.Integration.ElementHost
                .EnableModelessKeyboardInterop(this);

            // Both lists share one collection, so an add or remove shows in the grid and the
            // preview at the same time.
            if(LinesGrid != null) LinesGrid.ItemsSource = _lines;
            if(PrevLines != null) PrevLines.ItemsSource = _lines;
            _uiReady = true;
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Each step is guarded. A failure is logged, and the window keeps whatever was set before
        /// it.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e) {
            try {
                WpfWindowPlacementHelper.MaximizeModuleToWorkArea(this);
                if(TxtBarcode != null) WpfWatermark.Attach(TxtBarcode, "Barkod veya ürün adı…");
                if(TxtCustomer != null) WpfWatermark.Attach(TxtCustomer, "Müşteri adı (opsiyonel)");
                if(TxtNote != null) WpfWatermark.Attach(TxtNote, "Teslim, ödeme veya özel şartlar…");

                // Lookup failures are swallowed so the window still opens; gram detection is then
                // simply off.
                try { _kgUnit = _dbo.GetKG(); } catch { }
                try { _scaleUnit = _dbo.GetBarcodeScales(); } catch { }

                string companyTitle = "";
                string companySub = "";
                try { companyTitle = (_dbo.GetPrintTitle() ?? "").Trim(); } catch { }
                try { companySub = (_dbo.GetPrintSubTitle() ?? "").Trim(); } catch { }

                // Falls back to a fixed heading when no print title is set.
                if(PrevCompany != null)
                    PrevCompany.Text = string.IsNullOrEmpty(companyTitle) ? "TRENDPOS" : companyTitle;
                if(PrevCompanySub != null) PrevCompanySub.Text = companySub;

                if(DpDate != null && !DpDate.SelectedDate.HasValue)
                    DpDate.SelectedDate = DateTime.Today;

                // The default number is "PF-" followed by the current date and time as
                // yyyyMMdd-HHmm. The invariant culture keeps the digits independent of the user's
                // locale.
                if(TxtProformaNo != null && string.IsNullOrWhiteSpace(TxtProformaNo.Text))
                    TxtProformaNo.Text = "PF-" + DateTime.Now.ToString("yyyyMMdd-HHmm", CultureInfo.InvariantCulture);

                // Runs once here, because any refresh requested before _uiReady was skipped.
                RefreshPreview();
                try { TxtBarcode?.Focus(); } catch { }
            }
            catch(Exception ex) {
                Logger.Error("WpfProforma.Loaded", ex.ToString());
            }
        }

        private void EditorField_Changed(object sender, TextChangedEventArgs e) {
            RefreshPreview();
        }

        private void DpDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e) {
            RefreshPreview();
        }

        private void BtnFindCustomer_Click(object sender, RoutedEventArgs e) {
            try {
                var win = new WpfFindCompaniesWindow {
                    Owner = this
                };
                // Only a confirmed dialog with a non-blank title replaces the customer. Cancel
                // leaves the field as it was.
                if(win.ShowDialog() == true && !string.IsNullOrWhiteSpace(win.SelectedTitle)) {
                    if(TxtCustomer != null) TxtCustomer.Text = win.SelectedTitle;
                    RefreshPreview();
                }
            }
            catch(Exception ex) {
                Logger.Error("WpfProforma.FindCustomer", ex.ToString());
                ThemedMessageBox.Show(this,
                    "Müşteri listesi açılamadı.\n\n" + ex.Message,
                    "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning, true);
            }
        }

        private void TxtBarcode_KeyDown(object sender, KeyEventArgs e) {
            // Marked as handled so Enter goes no further once the add has been attempted.
            if(e.Key == Key.Return) {
                TryAddProduct();
                e.Handled = true;
            }
        }

        private void BtnAddProduct_Click(object sender, RoutedEventArgs e) {
            TryAddProduct();
        }

        private void TryAddProduct() {
            string barcode = WpfWatermark.GetActualText(TxtBarcode).Trim();
            // Blank input does nothing.
            if(string.IsNullOrEmpty(barcode)) return;

            // The input is upper-cased with the invariant culture, and that form is used for every
            // lookup stage, the name search included.
            var product = ResolveProduct(barcode.ToUpperInvariant());
            if(product == null) {
                ThemedMessageBox.Show(this, "Ürün bulunamadı.", "Proforma",
                    MessageBoxButton.OK, MessageBoxImage.Information, true);
                if(TxtBarcode != null) {
                    TxtBarcode.Text = "";
                    WpfWatermark.Attach(TxtBarcode, "Barkod veya ürün adı…");
                    TxtBarcode.Focus();
                }
                return;
            }

            // Seed for the picker. Quantity and discount start at 0 so the user sets them there,
            // while unit, prices and KDV come from the product record.
            var seed = new CustomBarcodedimension {
                BARCODE = product.BARCODE,
                NAME = product.NAME,
                UNITID = product.UNITID,
                QUANTITY = 0,
                SALESPRICE = product.SALESPRICE,
                BUYINGPRICE = product.BUYINGPRICE,
                KDV = product.KDV,
                DISCOUNT = 0,
                CRITICALSTOCK = product.CRITICALSTOCK
            };

            var picker = new WpfAddProductToInvoiceWindow(seed) {
                Owner = this
            };
            // A line is added only when the picker is confirmed and returns a product, which may
            // differ from the seed.
            if(picker.ShowDialog() == true && picker.Product != null) {
                AddLineFromProduct(picker.Product);
            }

            // The box is cleared and refocused whether or not a line was added, ready for the next
            // entry.
            if(TxtBarcode != null) {
                TxtBarcode.Text = "";
                WpfWatermark.Attach(TxtBarcode, "Barkod veya ürün adı…");
                TxtBarcode.Focus();
            }
        }

        /// <summary>
        /// Tries three lookups in order and returns the first hit, or null: exact barcode, then
        /// scale-barcode prefix, then name.
        /// </summary>
        private BARCODEDIMENSION ResolveProduct(string barcode) {
            var product = _dbo.GetProduct(barcode);
            if(product != null) return product;

            // Errors in the scale settings or the scale lookup are swallowed so the name search
            // still runs.
            try {
                int beginCount = Convert.ToInt32(_dbo.GetScalesBeginCount());
                int endCount = Convert.ToInt32(_dbo.GetScalesEndCount());
                // The first beginCount characters are used to find the product, and at least
                // endCount more must follow. With 7 and 6, a 13-character input is looked up by
                // its first 7 characters, while a 12-character one skips this stage.
                if(barcode.Length >= beginCount + endCount && beginCount > 0) {
                    string scaleBarcode = barcode.Substring(0, beginCount);
                    product = _dbo.GetBarcodeScalesProduct(scaleBarcode);
                    if(product != null) return product;
                }
            }
            catch { }

            try {
                var byName = _dbo.GetProductByNameLocal(barcode, 20);
                // Up to 20 name matches are fetched, but a result is accepted only when exactly
                // one product matches. Several matches count as not found.
                if(byName != null && byName.Count == 1) return byName[0];
            }
            catch { }

            return null;
        }

        private void AddLineFromProduct(CustomBarcodedimension product) {
            if(product == null) return;

            // A row is gram-based when its unit matches either unit loaded in OnLoaded.
            bool isGram = (_kgUnit != null && product.UNITID == _kgUnit.UNITID)
                || (_scaleUnit != null && product.UNITID == _scaleUnit.UNITID);

            double unitPrice = product.SALESPRICE;
            double qty = product.QUANTITY;
            double discount = product.DISCOUNT;
            double kdvRate = product.KDV;
            double subtotal = qty * unitPrice;
            // For gram units the price is per 1000 quantity units. For example, 1500 at 40 gives
            // 1500*40/1000 = 60; a 10% discount removes 6, leaving a net of 54; 20% KDV then adds
            // 10.8.
            if(isGram) subtotal /= 1000d;
            double discountAmt = subtotal * discount / 100d;
            double net = subtotal - discountAmt;
            // KDV is charged on the discounted net, not on the gross subtotal.
            double kdvAmt = net * kdvRate / 100d;

            // A row with the same barcode, compared ignoring case, is replaced rather than merged.
            // Its old quantity is dropped, and the new row goes to the end of the list.
            var existing = _lines.FirstOrDefault(x =>
                string.Equals(x.Barcode, product.BARCODE, StringComparison.OrdinalIgnoreCase));
            if(existing != null) _lines.Remove(existing);

            // QtyText shows gram quantities in thousands, so 1500 reads "1,5". The discount part
            // of KdvHint appears only when the discount is above 0.0001.
            _lines.Add(new ProformaLineVm {
                Barcode = product.BARCODE ?? "",
                Name = product.NAME ?? "",
                Quantity = qty,
                UnitPrice = unitPrice,
                DiscountPct = discount,
                KdvRate = kdvRate,
                IsGram = isGram,
                DiscountAmount = discountAmt,
                LineNet = net,
                KdvAmount = kdvAmt,
                QtyText = isGram ? (qty / 1000d).ToString("0.###", _tr) : qty.ToString("0.###", _tr),
                UnitPriceText = unitPrice.ToString("0.00", _tr),
                KdvRateText = kdvRate.ToString("0.##", _tr),
                LineNetText = net.ToString("0.00", _tr),
                KdvHint = "KDV %" + kdvRate.ToString("0.##", _tr)
                    + (discount > 0.0001 ? " · İsk. %" + discount.ToString("0.##", _tr) : "")
            });

            // Rows are renumbered before the preview refresh so the shown numbers are current.
            Renumber();
            RefreshPreview();
        }

        private void BtnRemoveLine_Click(object sender, RoutedEventArgs e) {
            var btn = sender as Button;
            // The remove button carries its row in Tag. Any other sender or Tag value is ignored.
            var vm = btn != null ? btn.Tag as ProformaLineVm : null;
            if(vm == null) return;
            _lines.Remove(vm);
            Renumber();
            RefreshPreview();
        }

        /// <summary>
        /// Numbers the rows from 1 in list order, then forces both lists to redraw, because
        /// ProformaLineVm raises no change notifications. Refresh errors are swallowed.
        /// </summary>
        private void Renumber() {
            int no = 1;
            foreach(var x in _lines)
                x.LineNo = no++;

            try {
                if(LinesGrid != null) LinesGrid.Items.Refresh();
            } catch { }

            try {
                if(PrevLines != null) PrevLines.Items.Refresh();
            } catch { }
        }

        private void RefreshPreview() {
            // Returns early before the constructor has finished, or when the core preview controls
            // are missing.
            if(!_uiReady || PrevCustomer == null || PrevGrand == null) return;

            try {
                string customer = (TxtCustomer != null ? TxtCustomer.Text : null) ?? "";
                customer = customer.Trim();
                // Customer text equal to the box's Tag counts as empty, the same as a blank entry,
                // and shows a dash.
                if(string.IsNullOrEmpty(customer)
                    || (TxtCustomer != null && TxtCustomer.Tag != null
                        && customer == Convert.ToString(TxtCustomer.Tag))) {
                    customer = "—";
                }

                PrevCustomer.Text = customer;

                string no = (TxtProformaNo != null ? TxtProformaNo.Text ?? "" : "").Trim();
                if(PrevMetaNo != null)
                    PrevMetaNo.Text = "No: " + (no.Length == 0 ? "—" : no);

                DateTime date = (DpDate == null || !DpDate.SelectedDate.HasValue)
                    ? DateTime.Today
                    : DpDate.SelectedDate.Value;
                if(PrevMetaDate != null)
                    PrevMetaDate.Text = "Tarih: " + date.ToString("dd.MM.yyyy", _tr);

                int validDays = 7;
                // TryParse writes 0 on failure, so empty, non-numeric, zero or negative input all
                // end up as 7 days. An input of "15" shows a date 15 days after the chosen date.
                int.TryParse(TxtValidDays != null ? (TxtValidDays.Text ?? "").Trim() : "7",
                    NumberStyles.Integer, _tr, out validDays);
                if(validDays <= 0) validDays = 7;
                if(PrevMetaValid != null)
                    PrevMetaValid.Text = "Geçerlilik: " + date.AddDays(validDays).ToString("dd.MM.yyyy", _tr)
                        + " (" + validDays + " gün)";

                string note = WpfWatermark.GetActualText(TxtNote).Trim();
                if(PrevNote != null)
                    PrevNote.Text = string.IsNullOrEmpty(note) ? "" : "Not: " + note;

                // Totals are sums of the per-row amounts fixed at add time. The subtotal is
                // already after discount, and the grand total is net plus KDV, so one row with net
                // 54 and KDV 10.8 gives "64,80 ₺".
                double netTotal = _lines.Sum(x => x.LineNet);
                double discountTotal = _lines.Sum(x => x.DiscountAmount);
                double kdvTotal = _lines.Sum(x => x.KdvAmount);
                double grand = netTotal + kdvTotal;

                if(PrevSubtotal != null)
                    PrevSubtotal.Text = netTotal.ToString("0.00", _tr) + " ₺";
                if(PrevDiscount != null)
                    PrevDiscount.Text = discountTotal.ToString("0.00", _tr) + " ₺";
                if(PrevKdv != null)
                    PrevKdv.Text = kdvTotal.ToString("0.00", _tr) + " ₺";
                PrevGrand.Text = grand.ToString("0.00", _tr) + " ₺";

                if(RunLineCount != null) RunLineCount.Text = _lines.Count.ToString(_tr);
                if(RunGrandFooter != null) RunGrandFooter.Text = grand.ToString("0.00", _tr) + " ₺";
            }
            catch(Exception ex) {
                Logger.Error("WpfProforma.RefreshPreview", ex.ToString());
            }
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e) {
            PrintProforma();
        }

        /// <summary>
        /// Refuses an empty proforma. Otherwise it refreshes the preview so the paper matches the
        /// fields, then prints the preview panel itself.
        /// </summary>
        private void PrintProforma() {
            if(_lines.Count == 0) {
                ThemedMessageBox.Show(this,
                    "Yazdırmak için en az bir ürün ekleyin.",
                    "Proforma", MessageBoxButton.OK, MessageBoxImage.Information, true);
                return;
            }

            RefreshPreview();

            try {
                var dlg = new System.Windows.Controls.PrintDialog();
                if(dlg.ShowDialog() != true) return;
                if(PaperPreview == null) return;

                // The first layout pass, at the printer's width with unlimited height, gives the
                // panel's natural size.
                PaperPreview.Measure(new Size(dlg.PrintableAreaWidth, double.PositiveInfinity));
                PaperPreview.Arrange(new Rect(new Point(0, 0), PaperPreview.DesiredSize));
                PaperPreview.UpdateLayout();

                // The panel is shrunk but never enlarged, and Max guards against a zero width. A
                // panel 950 wide on a printable area 760 wide gets a scale of 0.8.
                double scale = Math.Min(1d,
                    dlg.PrintableAreaWidth / Math.Max(1d, PaperPreview.ActualWidth));
                PaperPreview.LayoutTransform = new ScaleTransform(scale, scale);
                // The second layout pass applies the scale within the printable page before the
                // visual is sent.
                PaperPreview.Measure(new Size(dlg.PrintableAreaWidth, dlg.PrintableAreaHeight));
                PaperPreview.Arrange(new Rect(new Point(0, 0), PaperPreview.DesiredSize));
                PaperPreview.UpdateLayout();

                dlg.PrintVisual(PaperPreview,
                    "Proforma " + (TxtProformaNo != null ? TxtProformaNo.Text : ""));

                // Restores the on-screen size of the preview and redraws it from the current
                // fields.
                PaperPreview.LayoutTransform = Transform.Identity;
                RefreshPreview();

                ThemedMessageBox.Show(this,
                    "Proforma yazdırma işi gönderildi.",
                    "Proforma", MessageBoxButton.OK, MessageBoxImage.Information, true);
            }
            catch(Exception ex) {
                try {
                    // The transform is reset even on failure so the on-screen preview is not left
                    // scaled.
                    if(PaperPreview != null) PaperPreview.LayoutTransform = Transform.Identity;
                } catch { }

                Logger.Error("WpfProforma.Print", ex.ToString());
                ThemedMessageBox.Show(this,
                    "Yazdırma başarısız.\n\n" + ex.Message,
                    "Proforma", MessageBoxButton.OK, MessageBoxImage.Warning, true);
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// Handles the tunneling preview event, so Escape and F1 are caught before the focused
        /// control sees them.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
            if(e.Key == Key.Escape) {
                Close();
                e.Handled = true;
                return;
            }

            if(e.Key == Key.F1) {
                PrintProforma();
                e.Handled = true;
            }
        }
    }

}
