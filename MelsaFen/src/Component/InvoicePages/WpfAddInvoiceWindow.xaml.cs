/*
 * Runs a window that creates or edits one invoice of three kinds: sales (0), purchase (1) or
 * e-invoice (2). Scanned barcodes are resolved to products, edited in a product dialog and kept as
 * grid rows whose numbers are stored as formatted strings such as "%18,00 - 3,60" (rate - amount).
 * Running totals in shared fields are either bumped as each row is added or rebuilt by re-parsing
 * every row, and RefreshFooter then shows them. Saving runs HeaderOk, LinesOk and DuplicateOk in
 * that order. It then writes or updates the header and, when editing, reverts the old stock effect
 * and deletes the old details before the current rows, product prices and account history are
 * written.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Threading;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen.Component.InvoicePages
{
    public partial class WpfAddInvoiceWindow : Window
    {
        /// <summary>
        /// Invoice kind codes passed to the constructor and on to the data layer; SaveInvoice also
        /// compares against the literal values 0 and 1.
        /// </summary>
        private const int InvoiceTypeSales = 0;
        private const int InvoiceTypePurchase = 1;
        private const int InvoiceTypeEInvoice = 2;

        private readonly DBOperations _dbo = new DBOperations();
        /// <summary>
        /// Grid rows bound in the constructor; every total is derived from these rows or added to
        /// as rows are added.
        /// </summary>
        private readonly ObservableCollection<InvoiceLineVm> _lines = new ObservableCollection<InvoiceLineVm>();
        private int _companyId;
        /// <summary>
        /// Account type of the selected owner, read from its account record; when it is 2,
        /// LoadEditMode shows the stored line price instead of the product's current sales price.
        /// </summary>
        private int _ownerType = 1;
        private readonly int _invoiceType;
        /// <summary>
        /// Running footer totals. AddProductToLines adds to them per row, while
        /// RecalculateTotalsFromScratch and UpdateGridPrices zero and rebuild them, so every change
        /// to _lines must be followed by one of these paths.
        /// </summary>
        private double _total, _discount, _kdv, _totalQuantity;
        /// <summary>
        /// Last line number handed out; RenumberLines resets it to the row count so the next ++
        /// continues the sequence.
        /// </summary>
        private int _lineIndex;
        private DateTime _invoiceDateTime = DateTime.Now;
        private DateTime _waybillDateTime = DateTime.Now;
        /// <summary>
        /// Unit records of the two weighed units (from GetKG and GetBarcodeScales); rows whose unit
        /// matches either are entered in grams and shown in kg.
        /// </summary>
        private UNITDIMENSION _food, _food2;
        /// <summary>
        /// Zero means a new invoice; a positive id switches the window into edit mode and changes
        /// the save path.
        /// </summary>
        private readonly int _invoiceId;
        /// <summary>
        /// Timestamp of the loaded invoice, so an edit keeps the original time of day when the date
        /// is changed.
        /// </summary>
        private DateTime _loadedInvoiceTimestamp;
        /// <summary>
        /// Exposed through DataContext = this so the per-row KDV combo boxes can bind to the
        /// allowed rates.
        /// </summary>
        public ObservableCollection<double> VisibleKdvRates { get; } = new ObservableCollection<double>();
        /// <summary>
        /// Set while a KDV combo is given its initial selection, so the SelectionChanged handler
        /// ignores that programmatic change.
        /// </summary>
        private bool _invoiceKdvComboPopulating;

        public WpfAddInvoiceWindow(int invoiceType, int invoiceId = 0)
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this);
            DataContext = this;
            // Lets this WPF window receive keyboard input when it is shown modelessly from a
            // Windows Forms host.
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);
            _invoiceType = invoiceType;
            _invoiceId = invoiceId;
            if (_invoiceType == InvoiceTypeEInvoice)
            {
                Title = TranslateHelper.checkAndTranslate("E-Fatura Bilgileri");
            }

            LinesGrid.ItemsSource = _lines;
            Loaded += WpfAddInvoiceWindow_Loaded;
            // Closing hands control back to the invoice list window that owns this one.
            Closed += WpfAddInvoiceWindow_Closed;
        }

        /// <summary>
        /// Refreshes, shows and activates the owning invoice list only when the owner is a
        /// WpfInvoiceWindow; any failure is logged so closing is never blocked.
        /// </summary>
        private void WpfAddInvoiceWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                var invoice = Owner as GeneralPages.WpfInvoiceWindow;
                if (invoice != null)
                {
                    invoice.RefreshInvoiceListFromChild();
                    invoice.Show();
                    invoice.Activate();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(nameof(WpfAddInvoiceWindow) + ".Closed", ex.Message);
            }
        }

        /// <summary>
        /// Reloads the allowed KDV rates from the database into the bound collection, clearing
        /// first so rates are not duplicated.
        /// </summary>
        private void RefreshVisibleKdvRates()
        {
            VisibleKdvRates.Clear();
            foreach (double r in KdvRatesHelper.GetRates(_dbo))
                VisibleKdvRates.Add(r);
        }

        /// <summary>
        /// Gives each row's KDV combo an initial selection from the rate in the row's KdvCell,
        /// snapped to the nearest allowed rate; the guard flag keeps this from being treated as a
        /// user change.
        /// </summary>
        private void InvoiceLineKdvCombo_Loaded(object sender, RoutedEventArgs e)
        {
            var combo = (ComboBox)sender;
            if (!(combo.DataContext is InvoiceLineVm line))
                return;
            _invoiceKdvComboPopulating = true;
            try
            {
                var rate = ParseRateFromCell(line.KdvCell);
                combo.SelectedItem = KdvRatesHelper.NearestAllowed(rate, _dbo);
            }
            finally
            {
                _invoiceKdvComboPopulating = false;
            }
        }

        /// <summary>
        /// Applies a user-picked KDV rate to the row, then UpdateGridPrices recomputes that row's
        /// KDV amount and every total from the new rate.
        /// </summary>
        private void InvoiceLineKdvCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_invoiceKdvComboPopulating)
                return;
            var combo = sender as ComboBox;
            if (!(combo?.DataContext is InvoiceLineVm line) || combo.SelectedItem == null)
                return;
            double pick = (double)combo.SelectedItem;
            string rs = pick.ToString("0.00", CultureInfo.CurrentCulture);
            // Only the rate part matters here, because UpdateGridPrices rewrites the amount after
            // " - " from the rate.
            line.KdvCell = $"%{rs} - 0,00";
            UpdateGridPrices();
        }

        /// <summary>
        /// Runs the setup that needs the loaded visual tree: unit records, KDV rates, field
        /// visibility per invoice kind, watermarks, date pickers, and either edit-mode loading or
        /// initial focus.
        /// </summary>
        private void WpfAddInvoiceWindow_Loaded(object sender, RoutedEventArgs e)
        {
            WpfWindowPlacementHelper.MaximizeModuleToWorkArea(this);
            // These unit records must be loaded before any row is added or loaded, since the
            // weighed-unit checks compare against them.
            _food = _dbo.GetKG();
            _food2 = _dbo.GetBarcodeScales();
            RefreshVisibleKdvRates();

            // E-invoices hide the serial field, show the ETTN and TAPDK fields, and make the
            // waybill panel visible but optional.
            if (_invoiceType == InvoiceTypeEInvoice)
            {
                PnlEInvoiceFields.Visibility = Visibility.Visible;
                LblSerialCaption.Visibility = Visibility.Collapsed;
                TxtSerial.Visibility = Visibility.Collapsed;
                LblInvoiceNoCaption.Text = "* " + TranslateHelper.checkAndTranslate("Fatura No");
                PnlWaybill.Visibility = Visibility.Visible;
                LblWaybillHint.Text = TranslateHelper.checkAndTranslate("İrsaliye bilgileri (isteğe bağlı)");
                LblSevkDate.Text = TranslateHelper.checkAndTranslate("Sevk tarihi");
                LblSevkNo.Text = TranslateHelper.checkAndTranslate("Sevk no");
                GeneralPages.WpfWatermark.Attach(TxtInvoiceNo, TranslateHelper.checkAndTranslate("Fatura numarası"));
                GeneralPages.WpfWatermark.Attach(TxtEttn, "ETTN");
                GeneralPages.WpfWatermark.Attach(TxtTapdk, TranslateHelper.checkAndTranslate("TAPDK No"));
            }
            else
            {
                GeneralPages.WpfWatermark.Attach(TxtSerial, "Seri No");
                GeneralPages.WpfWatermark.Attach(TxtInvoiceNo, "Sıra No");
            }

            GeneralPages.WpfWatermark.Attach(TxtBarcode, "Barkod");
            GeneralPages.WpfWatermark.Attach(TxtOwner, "Firma");
            GeneralPages.WpfWatermark.Attach(TxtWaybillNo, "Sevk no");

            DpInvoiceDate.SelectedDate = DateTime.Today;
            DpWaybillDate.SelectedDate = DateTime.Today;
            // Handlers are attached after the initial dates are set, so setting today's date does
            // not run them.
            DpInvoiceDate.SelectedDateChanged += (_, __) => SyncInvoiceDate();
            DpWaybillDate.SelectedDateChanged += (_, __) => SyncWaybillDate();

            // Sales invoices have no waybill; purchase invoices show it with captions marked as
            // required, which HeaderOk enforces for the waybill number.
            if (_invoiceType == InvoiceTypeSales)
                PnlWaybill.Visibility = Visibility.Collapsed;
            else if (_invoiceType == InvoiceTypePurchase)
            {
                PnlWaybill.Visibility = Visibility.Visible;
                LblSevkDate.Text = "* Sevk tarihi";
                LblSevkNo.Text = "* Sevk no";
            }

            if (_invoiceId > 0)
            {
                TxtCreateLabel.Text = "GÜNCELLE [F1]";
                LoadEditMode();
            }
            else
            {
                if (_invoiceType == InvoiceTypeEInvoice)
                    TxtInvoiceNo.Focus();
                else
                    TxtSerial.Focus();
            }
        }

        /// <summary>
        /// Moves the stored invoice time to the picked day while keeping its time of day.
        /// </summary>
        private void SyncInvoiceDate()
        {
            if (DpInvoiceDate.SelectedDate.HasValue)
                _invoiceDateTime = DpInvoiceDate.SelectedDate.Value.Date + _invoiceDateTime.TimeOfDay;
        }

        private void SyncWaybillDate()
        {
            if (DpWaybillDate.SelectedDate.HasValue)
                _waybillDateTime = DpWaybillDate.SelectedDate.Value.Date + _waybillDateTime.TimeOfDay;
        }

        /// <summary>
        /// Chooses the timestamp saved with the invoice. An edit with a loaded timestamp keeps the
        /// original time of day on the picked date, so a date change moved to a picked day keeps a
        /// loaded 14:30 at 14:30. A new invoice uses the picked day with the current clock time;
        /// with no date picked, today is used.
        /// </summary>
        private DateTime InvoiceDateForSave()
        {
            var datePart = DpInvoiceDate.SelectedDate ?? DateTime.Today;
            if (_invoiceId > 0 && _loadedInvoiceTimestamp != default(DateTime))
                return datePart.Date + _loadedInvoiceTimestamp.TimeOfDay;
            return datePart.Date + DateTime.Now.TimeOfDay;
        }

        /// <summary>
        /// Uses the picked waybill day with the time part of _waybillDateTime, which is the
        /// window's opening time or the loaded waybill time.
        /// </summary>
        private DateTime WaybillDateForSave()
        {
            var datePart = DpWaybillDate.SelectedDate ?? DateTime.Today;
            return datePart.Date + _waybillDateTime.TimeOfDay;
        }

        /// <summary>
        /// Fills the form from the stored invoice detail rows, each of which also carries the
        /// header fields, so the header comes from the first row. Stored discount and KDV amounts
        /// are turned back into rates: price 10, quantity 5 and discount 5 give a base of 50 and a
        /// rate of 10; KDV 3.6 on the 45 left gives a rate of 8. If no rows come back, the form
        /// stays empty.
        /// </summary>
        private void LoadEditMode()
        {
            var list = _dbo.GetInvoiceDetails(_invoiceId);
            if (list == null || list.Count == 0)
                return;
            var h = list[0];
            TxtInvoiceNo.Text = h.INVOICENO;
            // Setting the foreground makes the filled text look like real input rather than a
            // watermark.
            TxtInvoiceNo.SetResourceReference(Control.ForegroundProperty, "TextPrimaryBrush");
            if (_invoiceType == InvoiceTypeEInvoice)
            {
                PnlEInvoiceFields.Visibility = Visibility.Visible;
                LblSerialCaption.Visibility = Visibility.Collapsed;
                TxtSerial.Visibility = Visibility.Collapsed;
                LblInvoiceNoCaption.Text = "* " + TranslateHelper.checkAndTranslate("Fatura No");
                Title = TranslateHelper.checkAndTranslate("E-Fatura Bilgileri");
                TxtEttn.Text = h.ETTN ?? "";
                TxtTapdk.Text = h.TAPDK ?? "";
                TxtEttn.SetResourceReference(Control.ForegroundProperty, "TextPrimaryBrush");
                TxtTapdk.SetResourceReference(Control.ForegroundProperty, "TextPrimaryBrush");
            }
            else
            {
                TxtSerial.Text = h.SERIALNO;
                TxtSerial.SetResourceReference(Control.ForegroundProperty, "TextPrimaryBrush");
            }

            _loadedInvoiceTimestamp = h.TIMESTAMP;
            DpInvoiceDate.SelectedDate = h.TIMESTAMP.Date;
            _invoiceDateTime = h.TIMESTAMP;
            if (_invoiceType == InvoiceTypePurchase || _invoiceType == InvoiceTypeEInvoice)
            {
                if (!string.IsNullOrEmpty(h.WAYBILLNO))
                {
                    TxtWaybillNo.Text = h.WAYBILLNO;
                    TxtWaybillNo.SetResourceReference(Control.ForegroundProperty, "TextPrimaryBrush");
                }

                // A default waybill date means none was stored, so the picker keeps today's date.
                if (h.WAYBILLDATE != default(DateTime))
                {
                    DpWaybillDate.SelectedDate = h.WAYBILLDATE.Date;
                    _waybillDateTime = h.WAYBILLDATE;
                }
            }

            _companyId = h.ACCOUNTID;
            // The owner type read here decides below whether rows show the stored price or the
            // product's current sales price.
            var accounts = _dbo.GetAccounts(_companyId);
            if (accounts.Count > 0)
            {
                TxtOwner.Text = accounts[0].NAME;
                TxtOwner.SetResourceReference(Control.ForegroundProperty, "TextPrimaryBrush");
                _ownerType = accounts[0].TYPE;
            }

            foreach (var item in list)
            {
                // Lines whose unit name matches either weighed unit are stored in kg, as shown when
                // they were entered (grams / 1000), so they are shown as stored.
                bool food = (_food != null && item.UNITNAME == _food.NAME) ||
                            (_food2 != null && item.UNITNAME == _food2.NAME);
                // The product is looked up again to get its current sales and buying prices; a
                // barcode that no longer exists shows 0 for both.
                var pr = _dbo.GetProduct(item.BARCODE);
                double salesPricePr = pr != null ? pr.SALESPRICE : 0;
                double quantity = item.QUANTITY;
                double quantity2 = item.QUANTITY;
                double originalPrice = _ownerType == 2 ? item.PRICE : salesPricePr;
                double lineCalc = item.PRICE * quantity;
                double rate = lineCalc > 0 ? (item.DISCOUNT * 100.0 / lineCalc) : 0;
                double e = lineCalc - item.DISCOUNT;
                double kdvRate = e > 0 ? (item.KDV * 100.0 / e) : 0;
                string dCell = rate.ToString("0.00") + " - " + item.DISCOUNT.ToString("0.00");
                string kCell = kdvRate.ToString("0.00") + " - " + item.KDV.ToString("0.00");
                double buyShow = _ownerType == 2 ? item.PRICE : (pr != null ? pr.BUYINGPRICE : 0);
                _lines.Add(new InvoiceLineVm
                {
                    LineNo = ++_lineIndex,
                    Barcode = item.BARCODE,
                    ProductName = item.PRODUCTNAME,
                    Quantity = quantity2.ToString("0.000"),
                    UnitName = item.UNITNAME,
                    DiscountCell = "%" + dCell,
                    KdvCell = "%" + kCell,
                    AddedTime = item.TIMESTAMP.ToString("yyyy-MM-dd HH:mm:ss"),
                    BuyingPrice = buyShow.ToString("0.0000"),
                    SalesPrice = salesPricePr.ToString("0.00"),
                    LineTotal = ((originalPrice * quantity) - item.DISCOUNT).ToString("0.00")
                });
                // Totals are summed from the same values written to LineTotal, so the footer
                // matches the grid after loading.
                _total += (originalPrice * quantity) - item.DISCOUNT;
                _discount += item.DISCOUNT;
                _kdv += item.KDV;
                _totalQuantity += item.QUANTITY;
            }

            RefreshFooter();
        }

        /// <summary>
        /// Writes the running totals to the footer. The general total is net plus KDV, and the
        /// quantity is shown rounded to a whole number.
        /// </summary>
        private void RefreshFooter()
        {
            TxtTotalQty.Text = _totalQuantity.ToString("0");
            TxtTotalNet.Text = _total.ToString("0.00") + " ₺";
            TxtTotalDiscount.Text = _discount.ToString("0.00") + " ₺";
            TxtTotalKdv.Text = _kdv.ToString("0.00") + " ₺";
            TxtGeneralTotal.Text = (_total + _kdv).ToString("0.00") + " ₺";
        }

        /// <summary>
        /// Lets the user pick an owner company. The owner type, and the grid prices that depend on
        /// it, are refreshed only when an account record is found for the chosen id.
        /// </summary>
        private void BtnOwner_Click(object sender, RoutedEventArgs e)
        {
            var win = new WpfFindCompaniesWindow { Owner = this };
            if (win.ShowDialog() == true)
            {
                TxtOwner.Text = win.SelectedTitle;
                _companyId = win.SelectedCompanyId;
                TxtOwner.SetResourceReference(Control.ForegroundProperty, "TextPrimaryBrush");
                var acc = _dbo.GetAccounts(_companyId);
                if (acc.Count > 0)
                {
                    _ownerType = acc[0].TYPE;
                    UpdateGridPrices();
                }
            }
        }

        private void BtnAddBarcode_Click(object sender, RoutedEventArgs e)
        {
            TryAddBarcode();
        }

        /// <summary>
        /// Resolves a barcode to a product, trying an exact match first and then a scale barcode.
        /// For a scale barcode, the first "begin count" characters are used as the product key once
        /// the barcode is at least begin plus end characters long. With begin 7 and end 5, a
        /// 13-character barcode is looked up by its first 7 characters. An error while reading the
        /// scale settings counts as not found.
        /// </summary>
        private bool TryResolveProductForInvoice(string barcode, System.Windows.Forms.IWin32Window owner,
            out BARCODEDIMENSION pr)
        {
            pr = _dbo.GetProduct(barcode);
            if (pr == null)
            {
                try
                {
                    int start = Convert.ToInt32(_dbo.GetScalesBeginCount());
                    int end = Convert.ToInt32(_dbo.GetScalesEndCount());
                    if (barcode.Length >= (start + end) && start > 0)
                    {
                        string forPosbl = barcode.Substring(0, start);
                        pr = _dbo.GetBarcodeScalesProduct(forPosbl);
                    }
                }
                catch
                {
                    pr = null;
                }
            }

            if (pr != null)
                return true;

            // Users whose status is "Kasiyer" may not create products, so an unknown barcode ends
            // here for them.
            if (MainPage.user != null && MainPage.user.Count > 0 && MainPage.user[0].STATUS == "Kasiyer")
            {
                GardatixMessageBox.Show(owner, "\n\n" + string.Format(
                        TranslateHelper.checkAndTranslate("Ürün ekleme yetkiniz yok! Lütfen market sahibi ile iletişime geçin."),
                        Array.Empty<object>()),
                    TranslateHelper.checkAndTranslate("Uyarı!"), System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Exclamation);
                return false;
            }

            var result = GardatixMessageBox.Show(owner,
                string.Format(TranslateHelper.checkAndTranslate("Ürün kayıtlı değil. Bu ürünü eklemek ister misiniz?"),
                    Array.Empty<object>()), "Uyarı",
                System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
            Logger.Info("Invoice barcode not found", barcode);
            if (result != System.Windows.Forms.DialogResult.Yes)
                return false;
            // After the new-product dialog the product is read again; the result is true only if
            // it now exists.
            StockPages.AddProductDialogHelper.ShowNewProductDialog(owner, barcode, null);

            pr = _dbo.GetProduct(barcode);
            if (pr == null)
                Logger.Info("Invoice barcode still missing after add dialog", barcode);
            return pr != null;
        }

        /// <summary>
        /// Adds the barcode typed in the box, resolved from its upper-case form, through the
        /// product dialog. The box is cleared, re-watermarked and focused whether or not a row was
        /// added.
        /// </summary>
        private void TryAddBarcode()
        {
            string barcode = GeneralPages.WpfWatermark.GetActualText(TxtBarcode).Trim();
            if (string.IsNullOrEmpty(barcode))
                return;
            var owner = GeneralPages.WpfWin32Owner.FromWindow(this);
            if (!TryResolveProductForInvoice(barcode.ToUpper(), owner, out var pr))
            {
                TxtBarcode.Text = "";
                GeneralPages.WpfWatermark.Attach(TxtBarcode, "Barkod");
                TxtBarcode.Focus();
                return;
            }

            // The dialog starts with zero quantity, KDV and discount so the user enters them for
            // this invoice.
            var addWin = new WpfAddProductToInvoiceWindow(new CustomBarcodedimension
            {
                BARCODE = pr.BARCODE,
                NAME = pr.NAME,
                UNITID = pr.UNITID,
                QUANTITY = 0,
                SALESPRICE = pr.SALESPRICE,
                BUYINGPRICE = pr.BUYINGPRICE,
                KDV = 0,
                DISCOUNT = 0,
                CRITICALSTOCK = pr.CRITICALSTOCK
            }) { Owner = this };
            if (addWin.ShowDialog() == true)
                AddProductToLines(addWin.Product);
            TxtBarcode.Text = "";
            GeneralPages.WpfWatermark.Attach(TxtBarcode, "Barkod");
            TxtBarcode.Focus();
        }

        /// <summary>
        /// Adds one row from the dialog result and adds to the running totals. Weighed units arrive
        /// in grams and are scaled by 1000. For 1500 g at buying price 20 with 10% discount and 8%
        /// KDV, the base is 30, the discount 3, the KDV (30-3)*8% = 2.16, and the line total 27,
        /// with quantity shown as 1.500.
        /// </summary>
        private void AddProductToLines(CustomBarcodedimension product)
        {
            bool food = (_food != null && product.UNITID == _food.UNITID) ||
                        (_food2 != null && product.UNITID == _food2.UNITID);
            // A barcode already in the grid is replaced rather than repeated; its old row is
            // removed and the totals rebuilt before the new amounts are added.
            var exists = _lines.FirstOrDefault(r => r.Barcode == product.BARCODE);
            if (exists != null)
            {
                _lines.Remove(exists);
                RecalculateTotalsFromScratch();
            }

            double buy = product.BUYINGPRICE;
            double scale = food ? 1000.0 : 1.0;
            double discountAmount = (product.QUANTITY * buy) * product.DISCOUNT / 100.0 / scale;
            double kdvAmount = ((product.QUANTITY * buy) / scale - discountAmount) * product.KDV / 100.0;
            string discountCell = product.DISCOUNT.ToString("0.00") + " - " + discountAmount.ToString("0.00");
            string kdvCell = product.KDV.ToString("0.00") + " - " + kdvAmount.ToString("0.00");
            string totalStr = food
                ? (((product.QUANTITY * buy) / 1000.0) - discountAmount).ToString("0.00")
                : ((product.QUANTITY * buy) - discountAmount).ToString("0.00");

            var line = new InvoiceLineVm
            {
                LineNo = ++_lineIndex,
                Barcode = product.BARCODE,
                ProductName = product.NAME,
                Quantity = food ? (product.QUANTITY / 1000.0).ToString("0.000") : product.QUANTITY.ToString(),
                UnitName = product.UNITNAME,
                DiscountCell = "%" + discountCell,
                KdvCell = "%" + kdvCell,
                AddedTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                BuyingPrice = product.BUYINGPRICE.ToString("0.0000"),
                SalesPrice = product.SALESPRICE.ToString("0.00"),
                LineTotal = totalStr
            };
            var info = _dbo.GetProduct(product.BARCODE);
            // When current stock plus the entered quantity is below the critical level, a trailing
            // space is appended to the shown product name.
            if (info != null && (info.QUANTITY + product.QUANTITY) < product.CRITICALSTOCK)
                line.ProductName = line.ProductName + " ";
            _lines.Add(line);
            _total += food ? ((product.QUANTITY * buy) / 1000.0) - discountAmount : ((product.QUANTITY * buy) - discountAmount);
            _discount += discountAmount;
            _kdv += kdvAmount;
            // The raw dialog quantity is added here, so for weighed rows this is the gram value
            // and not the kg value shown in the row.
            _totalQuantity += product.QUANTITY;
            RefreshFooter();
            // Renumbering after the add also resets _lineIndex to the row count.
            RenumberLines();
        }

        /// <summary>
        /// Rebuilds all totals by parsing each row's strings: LineTotal and Quantity with the
        /// current culture, and the amount after the first "-" in the discount and KDV cells. It
        /// needs the cells in the "rate - amount" form; a cell with no hyphen adds nothing.
        /// </summary>
        private void RecalculateTotalsFromScratch()
        {
            _total = 0;
            _discount = 0;
            _kdv = 0;
            _totalQuantity = 0;
            foreach (var row in _lines)
            {
                _total += Convert.ToDouble(row.LineTotal, CultureInfo.CurrentCulture);
                string d = row.DiscountCell;
                if (d.Contains("-"))
                    _discount += Convert.ToDouble(d.Substring(d.IndexOf("-", StringComparison.Ordinal) + 2).Trim());
                string k = row.KdvCell;
                if (k.Contains("-"))
                    _kdv += Convert.ToDouble(k.Substring(k.IndexOf("-", StringComparison.Ordinal) + 2).Trim());
                _totalQuantity += Convert.ToDouble(row.Quantity, CultureInfo.CurrentCulture);
            }

            RefreshFooter();
        }

        /// <summary>
        /// Reopens the product dialog for the double-clicked row with its current values, after
        /// checking the barcode still resolves. Weighed quantities go back to grams, so 1.250 shown
        /// becomes 1250. On OK the old row is replaced through AddProductToLines.
        /// </summary>
        private void LinesGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!(LinesGrid.SelectedItem is InvoiceLineVm row))
                return;
            var owner = GeneralPages.WpfWin32Owner.FromWindow(this);
            string barcode = row.Barcode.Trim().ToUpperInvariant();
            if (!TryResolveProductForInvoice(barcode, owner, out var pr))
                return;

            double kdv = ParseRateFromCell(row.KdvCell);
            double disc = ParseRateFromCell(row.DiscountCell);
            double qtyUi = ParseDoubleFlexible(row.Quantity);
            bool food = (_food != null && pr.UNITID == _food.UNITID) ||
                        (_food2 != null && pr.UNITID == _food2.UNITID);
            double quantity = food ? qtyUi * 1000 : qtyUi;

            var win = new WpfAddProductToInvoiceWindow(new CustomBarcodedimension
            {
                BARCODE = pr.BARCODE,
                NAME = string.IsNullOrWhiteSpace(row.ProductName) ? pr.NAME : row.ProductName.Trim(),
                UNITID = pr.UNITID,
                UNITNAME = pr.UNITDIMENSION != null ? pr.UNITDIMENSION.NAME : "",
                CRITICALSTOCK = pr.CRITICALSTOCK,
                QUANTITY = quantity,
                DISCOUNT = disc,
                KDV = kdv,
                BUYINGPRICE = Convert.ToDouble(row.BuyingPrice, CultureInfo.CurrentCulture),
                SALESPRICE = Convert.ToDouble(row.SalesPrice, CultureInfo.CurrentCulture)
            })
            { Owner = this };
            if (win.ShowDialog() == true)
            {
                _lines.Remove(row);
                // Totals are rebuilt after removing the row so the re-add starts from totals
                // without it.
                RecalculateTotalsFromScratch();
                AddProductToLines(win.Product);
            }
            TxtBarcode.Text = "";
            GeneralPages.WpfWatermark.Attach(TxtBarcode, "Barkod");
            TxtBarcode.Focus();
        }

        /// <summary>
        /// Parses a number with the current culture, then again with commas turned into dots in the
        /// invariant culture; blank or unparsable text gives 0.
        /// </summary>
        private static double ParseDoubleFlexible(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return 0;
            s = s.Trim();
            if (double.TryParse(s, NumberStyles.Number, CultureInfo.CurrentCulture, out var d))
                return d;
            if (double.TryParse(s.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out d))
                return d;
            return 0;
        }

        /// <summary>
        /// Reads the rate in front of the first space of a "rate - amount" cell. "%18,00 - 3,60"
        /// becomes "18,00 - 3,60", and the text before index 5 gives 18. An empty cell, or one with
        /// no space or a leading space, gives 0. Text that is not a number there throws.
        /// </summary>
        private static double ParseRateFromCell(string cell)
        {
            if (string.IsNullOrEmpty(cell))
                return 0;
            string s = cell.Replace("%", "");
            int idx = s.IndexOf(" ", StringComparison.Ordinal);
            if (idx <= 0)
                return 0;
            return Convert.ToDouble(s.Substring(0, idx).Trim(), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Removes the selected row only after a Yes, then renumbers and rebuilds totals.
        /// </summary>
        private void MenuDelete_Click(object sender, RoutedEventArgs e)
        {
            if (LinesGrid.SelectedItem is InvoiceLineVm row)
            {
                var result = ThemedMessageBox.Show(this,
                    TranslateHelper.checkAndTranslate("Ürünü faturadan silmek istediğinize emin misiniz?"),
                    TranslateHelper.checkAndTranslate("Onay!"), MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result != MessageBoxResult.Yes)
                    return;
                _lines.Remove(row);
                RenumberLines();
                RecalculateTotalsFromScratch();
            }
        }

        /// <summary>
        /// Gives rows consecutive numbers from 1 in grid order.
        /// </summary>
        private void RenumberLines()
        {
            int i = 1;
            foreach (var row in _lines)
                row.LineNo = i++;
            _lineIndex = _lines.Count;
        }

        /// <summary>
        /// Recomputes every row's discount, KDV and line total from its shown quantity, buying
        /// price and the rates in its cells, then rebuilds all totals. With quantity 2, price 15,
        /// 10% discount and 20% KDV, the base is 30, the discount 3, the KDV 5.4 and the line total
        /// 27. Weighed rows are used as shown in kg with no gram scaling.
        /// </summary>
        private void UpdateGridPrices()
        {
            _total = 0;
            _discount = 0;
            _kdv = 0;
            _totalQuantity = 0;
            // Iterates a copy of the rows; the rows themselves are changed in place.
            foreach (var row in _lines.ToList())
            {
                double quantity = Convert.ToDouble(row.Quantity, CultureInfo.CurrentCulture);
                double price = Convert.ToDouble(row.BuyingPrice, CultureInfo.CurrentCulture);
                double disRate = Convert.ToDouble(row.DiscountCell.Replace("%", "").Split('-')[0].Trim(), CultureInfo.CurrentCulture);
                double kdvRate = Convert.ToDouble(row.KdvCell.Replace("%", "").Split('-')[0].Trim(), CultureInfo.CurrentCulture);
                double lineCalc = price * quantity;
                double discountAmount = lineCalc * disRate / 100.0;
                double kdvAmount = (lineCalc - discountAmount) * kdvRate / 100.0;
                string discountCell = disRate.ToString("0.00") + " - " + discountAmount.ToString("0.00");
                string kdvCell = kdvRate.ToString("0.00") + " - " + kdvAmount.ToString("0.00");
                row.DiscountCell = "%" + discountCell;
                row.KdvCell = "%" + kdvCell;
                double lineTotal = lineCalc - discountAmount;
                row.LineTotal = lineTotal.ToString("0.00");
                _total += lineTotal;
                _discount += discountAmount;
                _kdv += kdvAmount;
                _totalQuantity += quantity;
            }

            RefreshFooter();
        }

        /// <summary>
        /// Checks header fields in order and stops at the first failure: invoice number, serial for
        /// non-e-invoices, waybill number for purchases, then owner.
        /// </summary>
        private bool HeaderOk()
        {
            if (string.IsNullOrWhiteSpace(GeneralPages.WpfWatermark.GetActualText(TxtInvoiceNo)))
            {
                ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Fatura sıra numarası girilmeden fatura oluşturulamaz!"),
                    TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                TxtInvoiceNo.Focus();
                return false;
            }

            if (_invoiceType != InvoiceTypeEInvoice && string.IsNullOrWhiteSpace(GeneralPages.WpfWatermark.GetActualText(TxtSerial)))
            {
                ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Fatura seri numarası girilmeden fatura oluşturulamaz!"),
                    TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                TxtSerial.Focus();
                return false;
            }

            if (_invoiceType == InvoiceTypePurchase && string.IsNullOrWhiteSpace(GeneralPages.WpfWatermark.GetActualText(TxtWaybillNo)))
            {
                ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Fatura sevk numarası girilmeden fatura oluşturulamaz!"),
                    TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            if (string.IsNullOrWhiteSpace(GeneralPages.WpfWatermark.GetActualText(TxtOwner)))
            {
                // With no owner, the user may create a new account and is then sent to the company
                // finder; either way the save stops and must be started again.
                if (ThemedMessageBox.Show(this,
                        TranslateHelper.checkAndTranslate("Fatura sahibi seçilmeden fatura oluşturulamaz! Yeni bir firma hesabı oluşturmak ister misiniz ?"),
                        TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    var acc = new SaleOnCreditPages.WpfNewAccountWindow(-1) { Owner = this };
                    acc.ShowDialog();
                    BtnOwner_Click(null, null);
                }
                else
                    TxtOwner.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks that there is at least one row and that no row has zero quantity, buying price or
        /// sales price. It also checks that the waybill date is not before the invoice date, for
        /// purchases always and for e-invoices only when a waybill number is entered.
        /// </summary>
        private bool LinesOk()
        {
            if (_lines.Count == 0)
            {
                ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Faturaya ait herhangi bir ürün girilmeden fatura oluşturulamaz!"),
                    TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                TxtBarcode.Focus();
                return false;
            }

            foreach (var r in _lines)
            {
                if (Convert.ToDouble(r.Quantity) == 0 || Convert.ToDouble(r.BuyingPrice) == 0 || Convert.ToDouble(r.SalesPrice) == 0)
                {
                    ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Lütfen girilmiş ürünleri kontrol ediniz. Herhangi bir ürünün Miktarı, Alış Fiyatı veya Satış Fiyatı '0' olamaz!"),
                        TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
            }

            if (_invoiceType == InvoiceTypePurchase)
            {
                var waybillDt = WaybillDateForSave();
                var invoiceDt = InvoiceDateForSave();
                if (waybillDt.Date < invoiceDt.Date)
                {
                    ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Sevkiyat tarihi fatura tarihinden küçük olamaz!"),
                        TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
            }
            string waybillOptional = GeneralPages.WpfWatermark.GetActualText(TxtWaybillNo).Trim();
            if (_invoiceType == InvoiceTypeEInvoice && !string.IsNullOrEmpty(waybillOptional))
            {
                var waybillDtEi = WaybillDateForSave();
                var invoiceDtEi = InvoiceDateForSave();
                if (waybillDtEi.Date < invoiceDtEi.Date)
                {
                    ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Sevkiyat tarihi fatura tarihinden küçük olamaz!"),
                        TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Prevents a second invoice with the same number for the same company and kind; edits skip
        /// the check. Purchases, and e-invoices with a waybill number, also send the waybill number
        /// to the check.
        /// </summary>
        private bool DuplicateOk()
        {
            if (_invoiceId > 0)
                return true;
            // Despite its name, this holds the invoice number text, which is what the duplicate
            // check receives.
            string serial = GeneralPages.WpfWatermark.GetActualText(TxtInvoiceNo).Trim();
            string wb = GeneralPages.WpfWatermark.GetActualText(TxtWaybillNo).Trim();
            if (_invoiceType == InvoiceTypeSales)
            {
                if (_dbo.InvoiceAlreadyExistCheck(serial, "", _companyId, _invoiceType))
                {
                    ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Bu fatura numarası ile bu firma için oluşturulmuş bir fatura daha mevcut! Lütfen Fatura numarasını değiştiriniz."),
                        TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
            }
            else if (_invoiceType == InvoiceTypePurchase)
            {
                if (_dbo.InvoiceAlreadyExistCheck(serial, wb, _companyId, _invoiceType))
                {
                    ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Bu fatura numarası veya sevk numarası ile bu firma için oluşturulmuş bir fatura daha mevcut! Lütfen Fatura numarasını değiştiriniz."),
                        TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
            }
            else if (_invoiceType == InvoiceTypeEInvoice)
            {
                if (string.IsNullOrWhiteSpace(wb))
                {
                    if (_dbo.InvoiceAlreadyExistCheck(serial, "", _companyId, InvoiceTypeEInvoice))
                    {
                        ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Bu fatura numarası ile bu firma için oluşturulmuş bir fatura daha mevcut! Lütfen Fatura numarasını değiştiriniz."),
                            TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return false;
                    }
                }
                else if (_dbo.InvoiceAlreadyExistCheck(serial, wb, _companyId, InvoiceTypeEInvoice))
                {
                    ThemedMessageBox.Show(this, TranslateHelper.checkAndTranslate("Bu fatura numarası veya sevk numarası ile bu firma için oluşturulmuş bir fatura daha mevcut! Lütfen Fatura numarasını değiştiriniz."),
                        TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
            }

            return true;
        }

        private void BtnCreate_Click(object sender, RoutedEventArgs e)
        {
            SaveInvoice();
        }

        /// <summary>
        /// Cuts text to a column length; null becomes an empty string, so "ABCDEF" with 4 gives
        /// "ABCD".
        /// </summary>
        private static string ClampDb(string value, int maxLen)
        {
            if (string.IsNullOrEmpty(value))
                return value ?? "";
            if (value.Length > maxLen)
                return value.Substring(0, maxLen);
            return value;
        }

        /// <summary>
        /// Joins the message of an exception and each inner exception with arrows, so an outer
        /// error wrapping an inner one reads "outer → inner".
        /// </summary>
        private static string FormatEx(Exception ex)
        {
            if (ex == null)
                return "";
            var sb = new System.Text.StringBuilder();
            for (Exception cur = ex; cur != null; cur = cur.InnerException)
            {
                if (sb.Length > 0)
                    sb.Append(" → ");
                sb.Append(cur.Message);
            }

            return sb.ToString();
        }

        /// <summary>"%19 - 12,34" veya tek KDV tutarlı hücreden para tutarı (son parça).</summary>
        private static double ParseAmountFromCell(string cell)
        {
            if (string.IsNullOrWhiteSpace(cell))
                return 0;
            var s = cell.Trim();
            // Prefers the last " - " separator; a cell such as "%18,00 - 3,60" yields "3,60".
            int sep = s.LastIndexOf(" - ", StringComparison.Ordinal);
            if (sep >= 0)
                s = s.Substring(sep + 3).Trim();
            else
            {
                // With no spaced separator, text after the last hyphen is used; otherwise the cell
                // with "%" removed is parsed as a bare amount.
                var hyphenIdx = s.LastIndexOf('-');
                if (hyphenIdx >= 0 && hyphenIdx + 1 < s.Length)
                    s = s.Substring(hyphenIdx + 1).Trim();
                else
                    s = s.Replace("%", "").Trim();
            }

            if (double.TryParse(s, NumberStyles.Number, CultureInfo.CurrentCulture, out var d))
                return d;
            if (double.TryParse(s.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out d))
                return d;
            return 0;
        }

        /// <summary>
        /// Validates, writes or updates the header, writes every row's detail and product
        /// price/stock update, and records account history for new invoices. It then closes the
        /// window, which refreshes the owner list. Any exception is shown with its full message
        /// chain and the window stays open.
        /// </summary>
        private void SaveInvoice()
        {
            try
            {
                if (!HeaderOk() || !LinesOk() || !DuplicateOk())
                    return;

                // An owner name can be present without a company id, so the id is checked
                // separately before anything is written.
                if (_companyId <= 0)
                {
                    ThemedMessageBox.Show(this,
                        TranslateHelper.checkAndTranslate("Fatura sahibi seçilmedi. Lütfen «Bul…» ile firma seçiniz."),
                        TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                string serial = GeneralPages.WpfWatermark.GetActualText(TxtSerial).Trim();
                string invNo = GeneralPages.WpfWatermark.GetActualText(TxtInvoiceNo).Trim();
                // The serial limit of 10 and the invoice number limit of 20 are checked here so
                // the user can fix them; e-invoices skip the serial check since they have no
                // serial.
                if (_invoiceType != InvoiceTypeEInvoice && serial.Length > 10)
                {
                    ThemedMessageBox.Show(this,
                        TranslateHelper.checkAndTranslate("Seri numarası en fazla 10 karakter olabilir."),
                        TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    TxtSerial.Focus();
                    return;
                }

                if (invNo.Length > 20)
                {
                    ThemedMessageBox.Show(this,
                        TranslateHelper.checkAndTranslate("Fatura numarası en fazla 20 karakter olabilir."),
                        TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    TxtInvoiceNo.Focus();
                    return;
                }

                // Every row's unit is checked before the header is written, so a missing unit
                // stops the save before anything reaches the database.
                foreach (var row in _lines)
                {
                    // Barcodes are cut to 25 characters here and again when details are written,
                    // so both lookups use the same key.
                    string bcCheck = (row.Barcode ?? "").Trim();
                    if (bcCheck.Length > 25)
                        bcCheck = bcCheck.Substring(0, 25);
                    var productCheck = _dbo.GetProduct(bcCheck);
                    if (_dbo.GetUnitID(row.UnitName) == 0 && (productCheck == null || productCheck.UNITID == 0))
                    {
                        ThemedMessageBox.Show(this,
                            TranslateHelper.checkAndTranslate("Satır birimi veritabanında bulunamadı (birim: ") + row.UnitName + ").",
                            TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                }

                DateTime invoiceDateSave = InvoiceDateForSave();
                DateTime waybillDateSave = WaybillDateForSave();
                int newId = -1;
                // The KDV and discount totals are rounded to two decimals through a
                // format-and-parse round trip before being stored on the header.
                double kdvSum = Convert.ToDouble(_kdv.ToString("0.00"), CultureInfo.CurrentCulture);
                double discSum = Convert.ToDouble(_discount.ToString("0.00"), CultureInfo.CurrentCulture);

                if (_invoiceType == 0)
                {
                    if (_invoiceId > 0)
                    {
                        newId = _invoiceId;
                        _dbo.UpdateInvoiceHeader(newId, invNo, _companyId, invoiceDateSave, serial, null, null, kdvSum, discSum,
                            null, null, _invoiceType);
                        // When editing, the old lines' stock effect is reverted and their details
                        // deleted so that the rows written below replace them, not add to them.
                        _dbo.RevertInvoiceStock(newId);
                        _dbo.DeleteInvoiceDetails(newId);
                    }
                    else
                        newId = _dbo.AddInvoices(invNo, _companyId, invoiceDateSave, serial, null, null, kdvSum, discSum,
                            null, null, _invoiceType);
                }
                else if (_invoiceType == 1)
                {
                    string wb = ClampDb(
                        GeneralPages.WpfWatermark.GetActualText(TxtWaybillNo).Trim(), 20);
                    if (_invoiceId > 0)
                    {
                        newId = _invoiceId;
                        _dbo.UpdateInvoiceHeader(newId, invNo, _companyId, invoiceDateSave, serial, wb, waybillDateSave, kdvSum, discSum,
                            null, null, _invoiceType);
                        _dbo.RevertInvoiceStock(newId);
                        _dbo.DeleteInvoiceDetails(newId);
                    }
                    else
                        newId = _dbo.AddInvoices(invNo, _companyId, invoiceDateSave, serial, wb, waybillDateSave, kdvSum, discSum,
                            null, null, _invoiceType);
                }
                else if (_invoiceType == InvoiceTypeEInvoice)
                {
                    string ettn = ClampDb(
                        GeneralPages.WpfWatermark.GetActualText(TxtEttn).Trim(), 50);
                    string tapdk = ClampDb(
                        GeneralPages.WpfWatermark.GetActualText(TxtTapdk).Trim(), 50);
                    string wb = ClampDb(
                        GeneralPages.WpfWatermark.GetActualText(TxtWaybillNo).Trim(), 20);
                    if (_invoiceId > 0)
                    {
                        newId = _invoiceId;
                        // An e-invoice with no waybill number stores no waybill date either.
                        if (string.IsNullOrWhiteSpace(wb))
                            _dbo.UpdateInvoiceHeader(newId, invNo, _companyId, invoiceDateSave, null, null, null, kdvSum, discSum,
                                ettn, tapdk, InvoiceTypeEInvoice);
                        else
                            _dbo.UpdateInvoiceHeader(newId, invNo, _companyId, invoiceDateSave, null, wb, waybillDateSave, kdvSum, discSum,
                                ettn, tapdk, InvoiceTypeEInvoice);
                        _dbo.RevertInvoiceStock(newId);
                        _dbo.DeleteInvoiceDetails(newId);
                    }
                    else
                    {
                        if (string.IsNullOrWhiteSpace(wb))
                            newId = _dbo.AddInvoices(invNo, _companyId, invoiceDateSave, null, null, null, kdvSum, discSum,
                                ettn, tapdk, InvoiceTypeEInvoice);
                        else
                            newId = _dbo.AddInvoices(invNo, _companyId, invoiceDateSave, null, wb, waybillDateSave, kdvSum, discSum,
                                ettn, tapdk, InvoiceTypeEInvoice);
                    }
                }

                foreach (var row in _lines)
                {
                    string bc = (row.Barcode ?? "").Trim();
                    if (bc.Length > 25)
                        bc = bc.Substring(0, 25);
                    double qty = Convert.ToDouble(row.Quantity, CultureInfo.CurrentCulture);
                    double buying = Convert.ToDouble(row.BuyingPrice, CultureInfo.CurrentCulture);
                    double sales = Convert.ToDouble(row.SalesPrice, CultureInfo.CurrentCulture);
                    var product = _dbo.GetProduct(bc);
                    int unitId = _dbo.GetUnitID(row.UnitName);
                    // The unit comes from the row's unit name when it is known, otherwise from the
                    // product.
                    if (unitId == 0 && product != null)
                        unitId = product.UNITID;
                    if (unitId == 0)
                    {
                        ThemedMessageBox.Show(this,
                            TranslateHelper.checkAndTranslate("Satır birimi veritabanında bulunamadı (birim: ") + row.UnitName + ").",
                            TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    // AddedTime was written with this exact pattern when the row was created or
                    // loaded, so it parses back to the original moment.
                    DateTime addedAt = DateTime.ParseExact(row.AddedTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    double discountAmt = ParseAmountFromCell(row.DiscountCell);
                    double kdvAmt = ParseAmountFromCell(row.KdvCell);
                    double kdvRate = ParseRateFromCell(row.KdvCell);
                    double lineQty = qty;
                    double lineBuyingPrice = buying;
                    _dbo.AddInvoiceDetails(newId, bc, qty, lineBuyingPrice, kdvAmt, discountAmt, unitId, addedAt);
                    // Each saved row also updates the product's buying and sales price, stock
                    // quantity and KDV rate.
                    _dbo.UpdateBarcodeBuyingSalesPriceAndQuantity(bc, buying, sales, lineQty, kdvRate);
                    var after = _dbo.GetProduct(bc);
                    // A price history entry is added only when the product existed before the
                    // update and one of these four fields changed.
                    if (product != null && after != null)
                    {
                        if (product.BUYINGPRICE != after.BUYINGPRICE || product.SALESPRICE != after.SALESPRICE || product.QUANTITY != after.QUANTITY || product.KDV != after.KDV)
                            _dbo.AddBarcodeHistroy(product, after, 1);
                    }
                }

                // Account history is written only for new invoices, with the general total (net
                // plus KDV) rounded to two decimals.
                if (_invoiceId <= 0)
                {
                    _dbo.AddAccountHistory(_companyId, invoiceDateSave, 3, 0,
                        Convert.ToDouble((_total + _kdv).ToString("0.00"), CultureInfo.CurrentCulture), "", -1L, newId);
                }
                ThemedMessageBox.Show(this,
                    TranslateHelper.checkAndTranslate(_invoiceId > 0 ? "Fatura başarıyla güncellendi!" : "Fatura başarıyla oluşturuldu!"),
                    TranslateHelper.checkAndTranslate("Başarılı!"), MessageBoxButton.OK, MessageBoxImage.Information);
                Logger.Info("WpfAddInvoice", "Invoice saved " + invNo);
                Close();
            }
            catch (Exception ex)
            {
                string msg = FormatEx(ex);
                Logger.Error(nameof(WpfAddInvoiceWindow), msg);
                ThemedMessageBox.Show(this, "Kayıt sırasında hata: " + msg, "Hata",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Keyboard shortcuts handled before child controls see the key: Escape closes, F1 saves,
        /// and Enter in the barcode box adds the barcode.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
                return;
            }

            if (e.Key == Key.F1)
            {
                SaveInvoice();
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Return && Keyboard.FocusedElement == TxtBarcode)
            {
                TryAddBarcode();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Serial input accepts letters only; only the first character of each text input is
        /// checked.
        /// </summary>
        private void Serial_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Text))
                return;
            e.Handled = !char.IsLetter(e.Text, 0);
        }

        /// <summary>
        /// Invoice number input accepts letters and digits only.
        /// </summary>
        private void InvoiceNo_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Text))
                return;
            e.Handled = !char.IsLetterOrDigit(e.Text, 0);
        }

        /// <summary>
        /// ETTN input accepts letters, digits and hyphens.
        /// </summary>
        private void Ettn_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Text))
                return;
            e.Handled = !char.IsLetterOrDigit(e.Text, 0) && e.Text[0] != '-';
        }

        private void Tapdk_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Text))
                return;
            e.Handled = !char.IsLetterOrDigit(e.Text, 0);
        }

        /// <summary>
        /// Turns a text box's content upper case while keeping the caret position, clamped to the
        /// new length; text equal to the box's Tag string is left as is.
        /// </summary>
        private void UpperText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(sender is TextBox tb))
                return;
            if (tb.Tag != null && tb.Text == tb.Tag.ToString())
                return;
            int pos = tb.SelectionStart;
            tb.Text = tb.Text.ToUpperInvariant();
            tb.SelectionStart = Math.Min(pos, tb.Text.Length);
        }
    }
}
