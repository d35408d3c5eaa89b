/*
 * Handles returning goods in two ways: a free list of scanned barcodes booked as a new return
 * transaction, or a return against an existing receipt whose remaining quantities come from its
 * earlier sale and return rows. Both paths write negative-quantity SALESFACT rows plus one
 * negative RETURN payment in a single dbo.AddSalesfactList call. The receipt path reuses the
 * receipt's own transaction id, so later loads subtract these rows. The receipt tab fills its grid
 * from a day window on a worker task, and selecting a row fills TransactionItemsList and the
 * shared fields currentTransactionId and originalItems, which the confirm handler reads. After a
 * receipt return is saved, that handler may print a slip and pass the refund to one of three
 * device integrations chosen by the ACTIVE_INTEGRATION setting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelsaFen.Data.utils;
using MelsaFen.Business;

namespace MelsaFen.Component.SalesPages
{
    public partial class WpfPartialReturnWindow : System.Windows.Window
    {
        /// <summary>
        /// Data-access helper used for product lookups, settings and the final save; the day list
        /// and the slip printing open their own StockDatabaseEntities contexts instead.
        /// </summary>
        private DBOperations dbo = new DBOperations();
        /// <summary>
        /// Rows scanned on the first tab; the barcode is the key, so scanning the same barcode
        /// again raises Miktar on the existing row instead of adding a new one.
        /// </summary>
        public ObservableCollection<DirectReturnItem> DirectReturnList { get; set; } = new ObservableCollection<DirectReturnItem>();
        /// <summary>
        /// Receipts shown on the second tab; LoadTransactionList fills it, and a receipt-number
        /// search replaces it with a single row.
        /// </summary>
        public ObservableCollection<TransactionRow> TransactionRowsList { get; set; } = new ObservableCollection<TransactionRow>();
        /// <summary>
        /// Returnable lines of the selected receipt; SatisMiktar holds what is still left to return
        /// and IadeMiktar is what the user enters.
        /// </summary>
        public ObservableCollection<TransactionItem> TransactionItemsList { get; set; } = new ObservableCollection<TransactionItem>();

        /// <summary>
        /// Printer settings passed by the caller; any that is null or empty falls back to the
        /// stored setting when the return slip is printed.
        /// </summary>
        private string _printerName;
        private string _printerType;
        private string _printerTitle;
        private string _printerSubTitle;
        /// <summary>
        /// Chooses the price column on the first tab: 0 means SALESPRICE, and 1 to 4 pick
        /// SALESPRICE2 to SALESPRICE5 when that column has a value.
        /// </summary>
        private int _otherPrice = 0;
        /// <summary>
        /// True while LoadTransactionList rebuilds the grid, so dgvTransactions_SelectionChanged
        /// ignores the selection changes that clearing and refilling cause.
        /// </summary>
        private bool _loadingTransactions = false;
        /// <summary>
        /// Re-entry guard for both confirm handlers; the receipt confirm awaits device calls, and a
        /// second click during that await would otherwise record the return twice.
        /// </summary>
        private bool _returnInProgress = false;
        /// <summary>
        /// Receipt whose items are loaded, or -1 when none is; the confirm handler refuses to run
        /// while it is negative.
        /// </summary>
        private long currentTransactionId = -1;
        /// <summary>
        /// All SALESFACT rows of the selected receipt, both positive sales and negative earlier
        /// returns. The confirm handler copies prices from the sale rows and uses the return rows
        /// to tell a first full return from a later one.
        /// </summary>
        private List<SALESFACT> originalItems = new List<SALESFACT>();

        public WpfPartialReturnWindow(string printerName = null, string printerType = null, string printerTitle = null, string printerSubTitle = null)
        {
            InitializeComponent();
            utils.WpfToolWindowTheme.Prepare(this, true);
            Loaded += (_, __) => utils.WpfWindowPlacementHelper.FitToWorkArea(this, 0.94, 0.92);

            this._printerName = printerName;
            this._printerType = printerType;
            this._printerTitle = printerTitle;
            this._printerSubTitle = printerSubTitle;

            // If reading the setting fails, this falls back to 0, the base SALESPRICE, so the
            // window still opens.
            try { this._otherPrice = dbo.GetSalesPriceType(); } catch { this._otherPrice = 0; }

            // The grids are bound to the observable collections, so every Add, Remove and Clear
            // below shows up in the UI without a manual refresh.
            dgvUrunIadeList.ItemsSource = DirectReturnList;
            dgvTransactions.ItemsSource = TransactionRowsList;
            dgvItems.ItemsSource = TransactionItemsList;

            // The date filter starts at today; LoadTransactionList also uses today when the picker
            // is cleared.
            dtpDate.SelectedDate = DateTime.Today;
            txtBarkodUrun.Focus();
        }

        private void btnIptal_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
                e.Handled = true;
            }
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event that bubbles, so selecting a row in a DataGrid
            // inside a tab also arrives here. Checking the source limits the reset to real tab
            // switches.
            if (e.Source is System.Windows.Controls.TabControl)
            {
                if (tabControl.SelectedIndex == 0) // Toplu Ürün İade
                {
                    txtBarkodUrun.Text = "";
                    txtMiktarUrun.Text = "1";
                    txtBarkodUrun.Focus();
                }
                else // Fiş Bazlı İade
                {
                    // The day list is loaded only the first time this tab opens. After that it is
                    // kept until the date button or a search replaces it.
                    if (TransactionRowsList.Count == 0) LoadTransactionList();
                    txtFisNo.Focus();
                }
            }
        }

        private void FormatNumericInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Only the first character of the typed text is checked; digits, comma and dot pass so
            // that decimal quantities can be entered.
            if (!char.IsDigit(e.Text[0]) && e.Text[0] != ',' && e.Text[0] != '.')
                e.Handled = true;
        }

        private void FormatNumericInputStrict(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Allows digits only, for fields such as the receipt number that must parse as a whole
            // number.
            if (!char.IsDigit(e.Text[0]))
                e.Handled = true;
        }

        // ─── TAB 0: Toplu Ürün İade ───────────────────────────────────────────

        private void txtBarkodUrun_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Pressing Enter in the barcode box adds the product. The add handler ignores its
                // arguments, so null is passed.
                btnUrunEkle_Click(null, null);
                e.Handled = true;
            }
        }

        private void btnUrunEkle_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtBarkodUrun.Text))
            {
                utils.ThemedMessageBox.Show(this, "Lütfen barkod giriniz.", "Uyarı!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtBarkodUrun.Focus(); return;
            }

            // The barcode is upper-cased and trimmed before the check and the lookup. The same
            // normalized string is the key used to merge rows.
            string barcode = txtBarkodUrun.Text.ToUpper().Trim();

            if (!utils.BarcodeFiltering.checkBarcode(barcode))
            {
                utils.ThemedMessageBox.Show(this, "Lütfen sadece ürün üzerindeki sayılardan oluşan barkodu okutunuz.", "Uyarı!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtBarkodUrun.Text = ""; txtBarkodUrun.Focus(); return;
            }

            // An empty quantity box means one unit.
            double qty = 1;
            if (!string.IsNullOrWhiteSpace(txtMiktarUrun.Text))
            {
                // The dot is replaced by a comma before parsing with the current culture, so 1.5
                // and 1,5 are read the same where comma is the decimal separator. Zero, negative
                // or unparsable values reset the box to 1.
                if (!double.TryParse(txtMiktarUrun.Text.Replace('.', ','), out qty) || qty <= 0) { utils.ThemedMessageBox.Show(this, "Geçersiz miktar!", "Uyarı!", MessageBoxButton.OK, MessageBoxImage.Exclamation); txtMiktarUrun.Text = "1"; txtMiktarUrun.Focus(); return; }
                // A valid quantity is therefore greater than 0 and below 1000; 1000 or more is
                // rejected.
                if (qty >= 1000) { utils.ThemedMessageBox.Show(this, "Girmiş olduğunuz Adet Miktarı Çok Fazla!", "Uyarı!", MessageBoxButton.OK, MessageBoxImage.Exclamation); txtMiktarUrun.Text = "1"; txtMiktarUrun.Focus(); return; }
            }

            var product = dbo.GetProduct(barcode);
            if (product == null)
            {
                utils.ThemedMessageBox.Show(this, "Girmiş olduğunuz ürün barkodu bulunamadı!", "Uyarı!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtBarkodUrun.Text = ""; txtBarkodUrun.Focus(); return;
            }

            // Duplicate scans are merged. The price of the first scan is kept and only Miktar and
            // the total text change: 2 units at 10.00 plus 1 more gives 3 units and 30.00 ₺.
            var existing = DirectReturnList.FirstOrDefault(x => x.Barkod == barcode);
            if (existing != null)
            {
                existing.Miktar += qty;
                existing.ToplamFiyat = (existing.Miktar * existing.NumericFiyat).ToString("F2") + " ₺";
            }
            else
            {
                // Picks the price by _otherPrice, and a level whose column is null falls back to
                // SALESPRICE. For example, level 2 with SALESPRICE3 set to 12.50 uses 12.50; with
                // SALESPRICE3 null it uses SALESPRICE.
                double price = product.SALESPRICE;
                if (_otherPrice != 0)
                {
                    if (_otherPrice == 1 && product.SALESPRICE2.HasValue) price = (double)product.SALESPRICE2.Value;
                    else if (_otherPrice == 2 && product.SALESPRICE3.HasValue) price = (double)product.SALESPRICE3.Value;
                    else if (_otherPrice == 3 && product.SALESPRICE4.HasValue) price = (double)product.SALESPRICE4.Value;
                    else if (_otherPrice == 4 && product.SALESPRICE5.HasValue) price = (double)product.SALESPRICE5.Value;
                    else price = product.SALESPRICE;
                }

                // NumericFiyat carries the unrounded price used later for totals; BirimFiyat and
                // ToplamFiyat are display strings only.
                DirectReturnList.Add(new DirectReturnItem
                {
                    Barkod = barcode,
                    UrunAdi = product.NAME,
                    Miktar = qty,
                    BirimFiyat = price.ToString("F2") + " ₺",
                    ToplamFiyat = (qty * price).ToString("F2") + " ₺",
                    NumericFiyat = price
                });
            }

            // Resetting the inputs lets the next scan follow straight away.
            txtBarkodUrun.Text = "";
            txtMiktarUrun.Text = "1";
            txtBarkodUrun.Focus();
        }

        private void btnUrunSil_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is removed when no row is selected.
            if (dgvUrunIadeList.SelectedItem is DirectReturnItem selected)
            {
                DirectReturnList.Remove(selected);
            }
            txtBarkodUrun.Focus();
        }

        private void btnUrunIadeEt_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before any message box, so a second click while a dialog is open
            // returns at once; the finally block clears it on every exit path.
            if (_returnInProgress) return;
            _returnInProgress = true;
            try
            {
                if (DirectReturnList.Count == 0)
                {
                    utils.ThemedMessageBox.Show(this, "İade listesi boş! Önce ürün ekleyiniz.", "Uyarı!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    txtBarkodUrun.Focus(); return;
                }

                // A missing or non-numeric setting parses as 0, which skips the warning to also
                // process the return on the POS device by hand.
                string activeIntegration = dbo.GetSetting("ACTIVE_INTEGRATION");
                int integrationId = 0;
                int.TryParse(activeIntegration, out integrationId);

                if (integrationId > 0)
                {
                    utils.ThemedMessageBox.Show(this,
                        "⚠️ LÜTFEN DİKKAT!\n\nÜrün stoklarınıza eklenecektir.\nFakat sisteminizde Yazar Kasa (POS) kullanıldığı için Mali 'Gider Pusulası' kesilmesi ZORUNLUDUR.\n\nLütfen POS Cihazınız üzerinden İADE/İPTAL adımına girerek işlemi cihazdan da el ile gerçekleştiriniz.",
                        "Gider Pusulası Uyarısı", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                var result = utils.ThemedMessageBox.Show(this,
                    $"{DirectReturnList.Count} ürün iade edilecek.\nDevam edilsin mi?",
                    "İade Onayı", MessageBoxButton.YesNo, MessageBoxImage.Question);
                // Any answer other than Yes leaves the list untouched and the window open.
                if (result != MessageBoxResult.Yes) return;

                try
                {
                    // The direct return gets a fresh transaction id, so it is tied to no receipt
                    // and does not lower the remaining quantities on the second tab.
                    long tid = dbo.NewTransactionId();
                    List<SALESFACT> itemList = new List<SALESFACT>();
                    List<PAYMENTHISTORY> paymentItemList = new List<PAYMENTHISTORY>();
                    double total = 0;

                    foreach (var item in DirectReturnList)
                    {
                        // Each barcode is looked up again to take the current buying price and
                        // KDV. Rows whose product is no longer found are left out of both the
                        // facts and the total.
                        var prod = dbo.GetProduct(item.Barkod);
                        if (prod != null)
                        {
                            // Quantities are stored negated, which marks the rows as a return.
                            var s = new SALESFACT
                            {
                                TRANSACTIONID = tid, BARCODE = item.Barkod,
                                TIMESTAMP = DateTime.Now, QUANTITY = -item.Miktar,
                                SALESPRICE = item.NumericFiyat, BUYINGPRICE = prod.BUYINGPRICE, KDV = prod.KDV
                            };
                            itemList.Add(s);
                            // The total uses the same price as the rows: 2 × 10.00 + 1 × 5.50 =
                            // 25.50, written below as a RETURN payment of -25.50.
                            total += (item.Miktar * item.NumericFiyat);
                        }
                    }

                    paymentItemList.Add(new PAYMENTHISTORY { TRANSACTIONID = tid, VALUE = -total, TYPE = (byte)TransactionType.RETURN });
                    // The facts and the single payment row are saved in one call. The window
                    // closes only after the call returns; an exception leaves the list in place
                    // for another try.
                    dbo.AddSalesfactList(itemList, paymentItemList);

                    utils.ThemedMessageBox.Show(this, $"{DirectReturnList.Count} ürün başarıyla iade edildi ✓", "İade Tamamlandı", MessageBoxButton.OK, MessageBoxImage.Information);
                    this.Close();
                }
                catch (Exception ex)
                {
                    utils.ThemedMessageBox.Show(this, ex.Message + "\nÜrün iade edilemedi. Lütfen tekrar deneyiniz.", "Hata!", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            finally
            {
                _returnInProgress = false;
            }
        }

        // ─── TAB 1: Fiş Bazlı İade ────────────────────────────────────────────

        private void btnLoadDate_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the list for the date in the picker.
            LoadTransactionList();
        }

        private void txtFisNo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnFisAra_Click(null, null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Looks up one receipt by number and shows only that receipt in the grid. It applies the
        /// same checks as the day list: the receipt must exist, must have no CURRENT payment, and
        /// must still have something left to return.
        /// </summary>
        private void btnFisAra_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtFisNo.Text))
            {
                utils.ThemedMessageBox.Show(this, "Lütfen bir fiş numarası giriniz.", "Uyarı!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtFisNo.Focus(); return;
            }

            // The text must parse as a long, because it is used directly as the transaction id.
            if (!long.TryParse(txtFisNo.Text.Trim(), out long tid))
            {
                utils.ThemedMessageBox.Show(this, "Geçersiz fiş numarası! Sadece rakam giriniz.", "Uyarı!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtFisNo.Text = ""; txtFisNo.Focus(); return;
            }

            // Any rows for the id mean the receipt exists; whether anything is left to return is
            // checked after LoadItemsForTransaction.
            var items = dbo.GetReturnedTransactionItems(tid);
            if (items == null || items.Count == 0)
            {
                utils.ThemedMessageBox.Show(this, "Girmiş olduğunuz fiş bulunamadı!", "Uyarı!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtFisNo.Text = ""; txtFisNo.Focus(); return;
            }

            // Cari fiş kontrolü
            var payments = dbo.GetPaymentHistory(tid);
            // A receipt with a CURRENT payment cannot be returned as a whole here; its items must
            // go through the first tab one by one.
            if (payments != null && payments.Any(p => p.TYPE == (byte)TransactionType.CURRENT))
            {
                utils.ThemedMessageBox.Show(this, "Cari fişler bütün olarak iade edilemez! Cari fişte bulunan ürünleri Toplu Ürün İade bölümünden tek tek iade etmeniz gerekmektedir.",
                    "Uyarı!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtFisNo.Text = ""; txtFisNo.Focus(); return;
            }

            // This fills TransactionItemsList, currentTransactionId and originalItems. An empty
            // list afterwards means every sold unit has already been returned.
            LoadItemsForTransaction(tid);

            if (TransactionItemsList.Count == 0)
            {
                utils.ThemedMessageBox.Show(this, "Girmiş olduğunuz fiş tamamen iade edilmiş! İade edilebilecek ürün kalmadı.", "Uyarı!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtFisNo.Text = ""; txtFisNo.Focus(); return;
            }

            // Fiş bilgisini tabloya ekle
            TransactionRowsList.Clear();
            // The amount shown counts only positive sale rows, so earlier returns do not lower it:
            // 2 × 15.00 + 1 × 4.00 = 34.00 even after one item was returned.
            double total = items.Where(i => i.QUANTITY > 0).Sum(i => i.QUANTITY * i.SALESPRICE);
            // The first row's product name labels the receipt, or its barcode when the product is
            // not found. Like the day list, it is cut to 22 characters plus an ellipsis.
            var product = dbo.GetProduct(items[0].BARCODE);
            string itemName = product?.NAME ?? items[0].BARCODE;
            itemName = itemName.Length > 22 ? itemName.Substring(0, 22) + "…" : itemName;
            TransactionRowsList.Add(new TransactionRow
            {
                TID   = tid,
                Saat  = items[0].TIMESTAMP.ToString("HH:mm"),
                Tutar = total.ToString("F2") + " ₺",
                Urun  = itemName
            });
            // Selecting the row raises dgvTransactions_SelectionChanged, which loads the same
            // receipt's items again.
            if (dgvTransactions.Items.Count > 0) dgvTransactions.SelectedIndex = 0;
        }

        /// <summary>
        /// Clears the grids and selection state, then reads and aggregates the day's data on a
        /// worker task with its own context. It fills TransactionRowsList back on the UI thread
        /// after the await; errors are logged and shown in lblInfo.
        /// </summary>
        private async void LoadTransactionList()
        {
            try
            {
            // Set first, so clearing the grid below does not trigger an item load for a row that
            // is being removed.
            _loadingTransactions = true;
            TransactionRowsList.Clear();
            TransactionItemsList.Clear();
            lblInfo.Text = "Yükleniyor...";
            currentTransactionId = -1;
            btnIadeOnayla.IsEnabled = false;

            // The window is the half-open range from midnight of the chosen day to midnight of the
            // next; no date means today.
            var selectedDate = dtpDate.SelectedDate ?? DateTime.Today;
            var selectedDateEnd = selectedDate.AddDays(1);

            // Only captured plain values and a new context are used inside the task; no UI element
            // is touched until the await returns.
            var rows = await Task.Run(() =>
            {
                var list = new List<TransactionRow>();
                using (var entities = new StockDatabaseEntities())
                {
                    var dayItems = entities.SALESFACT
                        .Where(s => s.TIMESTAMP >= selectedDate && s.TIMESTAMP < selectedDateEnd)
                        .ToList();

                    // A day with no positive sale rows yields an empty list, even if it has return
                    // rows.
                    var dayFactsWithTransaction = dayItems.Where(s => s.QUANTITY > 0).ToList();
                    if (dayFactsWithTransaction.Count == 0)
                        return list;

                    var tids = dayItems
                        .Where(s => s.TRANSACTIONID != 0)
                        .Select(s => s.TRANSACTIONID)
                        .Distinct()
                        .ToList();
                    var tidSet = new HashSet<long>(tids);

                    // The whole payment table is read and then filtered in memory to the day's
                    // transaction ids. It is grouped per id for the CURRENT check below.
                    var paymentsByTid = entities.PAYMENTHISTORY.ToList()
                        .Where(p => tidSet.Contains(p.TRANSACTIONID))
                        .GroupBy(p => p.TRANSACTIONID)
                        .ToDictionary(g => g.Key, g => g.ToList());

                    var allBarcodes = dayFactsWithTransaction.Select(r => r.BARCODE).Distinct().ToList();
                    // Product names are read the same way; for a barcode that appears more than
                    // once, the first name wins.
                    var barcodeNameDict = entities.BARCODEDIMENSION.ToList()
                        .Where(b => allBarcodes.Contains(b.BARCODE))
                        .GroupBy(b => b.BARCODE)
                        .ToDictionary(g => g.Key, g => g.First().NAME);

                    // İade (negatif) satırlarını bir kez toplu okuyup bellekte tut.
                    var returnedByTidBarcode = dayItems
                        .Where(s => s.QUANTITY < 0)
                        .GroupBy(s => s.TRANSACTIONID + "|" + s.BARCODE)
                        .ToDictionary(g => g.Key, g => g.Sum(s => Math.Abs(s.QUANTITY)));

                    // Builds one entry per transaction. Saat is the latest sale time, Tutar is
                    // quantity × price summed over positive rows, IlkUrun is the first sale row's
                    // barcode, and SoldByBarcode holds units sold per barcode with null mapped to
                    // an empty string. Entries are ordered newest first.
                    var groups = dayFactsWithTransaction
                        .GroupBy(s => s.TRANSACTIONID)
                        .Select(g => new
                        {
                            TransactionId = g.Key,
                            Saat = g.Max(x => x.TIMESTAMP),
                            Tutar = g.Sum(x => x.QUANTITY * x.SALESPRICE),
                            IlkUrun = g.First().BARCODE,
                            SoldByBarcode = g.GroupBy(x => x.BARCODE ?? "")
                                .ToDictionary(gg => gg.Key, gg => gg.Sum(x => x.QUANTITY))
                        })
                        .OrderByDescending(x => x.Saat)
                        .ToList();

                    foreach (var g in groups)
                    {
                        // Rows without a transaction id are never listed.
                        if (g.TransactionId == 0) continue;
                        long tid = g.TransactionId;

                        if (!paymentsByTid.TryGetValue(tid, out var payments))
                            payments = new List<PAYMENTHISTORY>();

                        // Cari fişlerinde (TYPE==3) olduğu gibi bütünü iade edilemez —
                        // bu fişleri tamamen gizle
                        if (payments.Any(p => p.TYPE == (byte)TransactionType.CURRENT))
                            continue;

                        // A receipt is listed when at least one barcode still has more sold than
                        // returned, with 0.0001 as the floating-point tolerance. Sold 3 and
                        // returned 3 hides it; sold 3 and returned 2 shows it.
                        bool hasRemaining = false;
                        foreach (var kvp in g.SoldByBarcode)
                        {
                            // The key is built as tid|barcode, exactly like returnedByTidBarcode;
                            // a null barcode concatenates to an empty suffix, matching
                            // SoldByBarcode's empty-string key. Returned amounts come from the
                            // same day window's rows.
                            double returned = returnedByTidBarcode.TryGetValue(tid + "|" + kvp.Key, out var r) ? r : 0;
                            if (kvp.Value - returned > 0.0001) { hasRemaining = true; break; }
                        }
                        if (!hasRemaining) continue;

                        // Falls back to the barcode when no name was found, then cuts the text to
                        // 22 characters plus an ellipsis.
                        string urunAdi = barcodeNameDict.TryGetValue(g.IlkUrun ?? "", out var name) ? name : (g.IlkUrun ?? "");
                        if (urunAdi.Length > 22) urunAdi = urunAdi.Substring(0, 22) + "…";
                        list.Add(new TransactionRow
                        {
                            TID   = tid,
                            Saat  = g.Saat.ToString("HH:mm"),
                            Tutar = g.Tutar.ToString("F2") + " ₺",
                            Urun  = urunAdi
                        });
                    }
                }
                return list;
            });

            // Adding row by row updates the bound grid, and lblInfo tells the user whether
            // anything was found.
            foreach (var row in rows) TransactionRowsList.Add(row);
            lblInfo.Text = TransactionRowsList.Count == 0 ? "Bu tarihe ait iadesi yapılabilir işlem bulunamadı." : "Soldan bir işlem seçin.";
            }
            catch (Exception ex)
            {
                // Any failure is logged and shown instead of crashing the UI, including one thrown
                // inside the task and rethrown by the await.
                Logger.Error("PartialReturn_LoadList", ex.Message);
                lblInfo.Text = "Hata: " + ex.Message;
            }
            finally
            {
                // Her durumda _loadingTransactions'u sıfırla (hata olsa bile)
                _loadingTransactions = false;
                // Otomatik ilk satışı seç; seçili kaydın ürünleri direkt yüklenir.
                if (TransactionRowsList.Count > 0)
                    dgvTransactions.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Ignores changes raised while LoadTransactionList rebuilds the list, and the null
        /// selection left after a Clear; otherwise it loads the chosen receipt.
        /// </summary>
        private void dgvTransactions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_loadingTransactions || dgvTransactions.SelectedItem == null) return;
            if (dgvTransactions.SelectedItem is TransactionRow row)
                LoadItemsForTransaction(row.TID);
        }

        /// <summary>
        /// Rebuilds the returnable lines of one receipt. Positive rows are summed per barcode as
        /// sold and negative rows per barcode as already returned; only barcodes with more than
        /// 0.0001 left are shown. It sets currentTransactionId and originalItems for the confirm
        /// handler and enables the confirm button only when something is left.
        /// </summary>
        private void LoadItemsForTransaction(long tid)
        {
            TransactionItemsList.Clear();
            currentTransactionId = tid;

            // The rows are split by sign below; zero-quantity rows count as neither sold nor
            // returned.
            originalItems = dbo.GetReturnedTransactionItems(tid);

            // Orijinal (pozitif) satışları grupla, iade miktarlarını düş
            var soldByBarcode = new Dictionary<string, double>();
            var returnedByBarcode = new Dictionary<string, double>();
            var originalInfo = new Dictionary<string, SALESFACT>(); // barkod -> referans satış

            foreach (var item in originalItems)
            {
                string bc = item.BARCODE ?? "";
                if (item.QUANTITY > 0)
                {
                    // Several sale rows of one barcode add up: rows of 2 and 1 give 3 sold.
                    soldByBarcode[bc] = (soldByBarcode.TryGetValue(bc, out double sold) ? sold : 0) + item.QUANTITY;
                    // The first sale row of each barcode supplies the unit price and KDV shown.
                    if (!originalInfo.ContainsKey(bc)) originalInfo[bc] = item;
                }
                else if (item.QUANTITY < 0)
                {
                    // Bu fişe daha önce yapılmış kısmi iadeler
                    returnedByBarcode[bc] = (returnedByBarcode.TryGetValue(bc, out double ret) ? ret : 0) + Math.Abs(item.QUANTITY);
                }
            }

            // Kalan iadeable miktar = satış - önceki iadeler
            foreach (var kvp in soldByBarcode)
            {
                string bc = kvp.Key;
                // For example, 3 sold and 1 returned earlier leaves 2, which becomes SatisMiktar
                // and the cap for the new return.
                double remaining = kvp.Value - (returnedByBarcode.TryGetValue(bc, out double ret) ? ret : 0);
                if (remaining <= 0.0001) continue;

                // Every barcode in soldByBarcode also has an entry here, since both are filled
                // from the same positive rows.
                var refItem = originalInfo[bc];
                var product = dbo.GetProduct(bc);
                string urunAdi = product?.NAME ?? bc;

                // IadeMiktar starts at 0, so lines the user does not touch are skipped on confirm.
                TransactionItemsList.Add(new TransactionItem
                {
                    Barkod       = bc,
                    UrunAdi      = urunAdi,
                    SatisMiktar  = remaining,
                    BirimFiyat   = refItem.SALESPRICE.ToString("F2") + " ₺",
                    Kdv          = refItem.KDV.ToString() + "%",
                    IadeMiktar   = 0,
                    NumericFiyat = refItem.SALESPRICE
                });
            }

            lblInfo.Text = TransactionItemsList.Count > 0
                ? $"İşlem #{tid} seçildi. İade miktarlarını sağ alana giriniz."
                : $"İşlem #{tid} tamamen iade edilmiş. İade edilebilecek ürün kalmadı.";

            // The confirm button is enabled only when something is returnable.
            btnIadeOnayla.IsEnabled = TransactionItemsList.Count > 0;
        }

        /// <summary>
        /// Books the entered return against the selected receipt, then prints a slip and notifies
        /// the active integration. Every check that can return early runs before the save. Once
        /// AddSalesfactList has run, printing and device calls can only warn, and the window
        /// closes.
        /// </summary>
        private async void btnIadeOnayla_Click(object sender, RoutedEventArgs e)
        {
            if (_returnInProgress) return;
            _returnInProgress = true;
            try
            {
                // -1 means no receipt has been selected, or the list was reloaded since.
                if (currentTransactionId < 0)
                {
                    utils.ThemedMessageBox.Show(this, "Önce soldan bir işlem seçin.", "Uyarı!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                List<SALESFACT> itemList = new List<SALESFACT>();
                double tl = 0;

                foreach (var item in TransactionItemsList)
                {
                    // Lines left at 0 or below are skipped.
                    if (item.IadeMiktar <= 0) continue;

                    // The first line whose amount exceeds its remaining quantity stops the whole
                    // return before anything is saved.
                    if (item.IadeMiktar > item.SatisMiktar)
                    {
                        utils.ThemedMessageBox.Show(this, $"{item.Barkod} için iade miktarı satış miktarından fazla olamaz! (Max: {item.SatisMiktar})", "Uyarı!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    // Price, buying price and KDV come from the barcode's first sale row in this
                    // receipt, so the refund uses the price actually charged.
                    var refItem = originalItems.Find(x => x.BARCODE == item.Barkod && x.QUANTITY > 0);
                    if (refItem != null)
                    {
                        var s = new SALESFACT
                        {
                            TRANSACTIONID = currentTransactionId,
                            BARCODE       = item.Barkod,
                            TIMESTAMP     = DateTime.Now,
                            QUANTITY      = -item.IadeMiktar,
                            SALESPRICE    = refItem.SALESPRICE,
                            BUYINGPRICE   = refItem.BUYINGPRICE,
                            KDV           = refItem.KDV
                        };
                        itemList.Add(s);
                        // For example, returning 2 units sold at 15.00 adds 30.00; the total
                        // becomes the RETURN payment of -30.00 below.
                        tl += (item.IadeMiktar * refItem.SALESPRICE);
                    }
                }

                // Reached when every amount is zero or no sale row matched.
                if (itemList.Count == 0)
                {
                    utils.ThemedMessageBox.Show(this, "Hiç iade miktarı girilmedi.", "Uyarı!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                var result = utils.ThemedMessageBox.Show(this,
                    $"{itemList.Count} ürün | {tl:F2} ₺ iade alınacak.\nDevam edilsin mi?",
                    "İade Onayı", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result != MessageBoxResult.Yes) return;

                // Unlike the first tab, the rows and the payment reuse the receipt's own
                // transaction id, so the next load of this receipt subtracts these units.
                var paymentItems = new List<PAYMENTHISTORY>
                {
                    new PAYMENTHISTORY { TRANSACTIONID = currentTransactionId, TYPE = (byte)TransactionType.RETURN, VALUE = -tl }
                };

                // From here on the return is stored, and later failures do not undo it.
                dbo.AddSalesfactList(itemList, paymentItems);

                string activeInteg = dbo.GetSetting("ACTIVE_INTEGRATION");
                int integId = 0;
                // An empty or non-numeric setting leaves integId at 0, which leads to the
                // no-integration branch at the end.
                if (!string.IsNullOrEmpty(activeInteg)) int.TryParse(activeInteg, out integId);

                // A return slip is printed for every integration id except 1.
                if (integId != 1)
                {
                    try
                    {
                        // The printer name falls back from the constructor argument to the stored
                        // printer, and then to the system default printer.
                        string useName = !string.IsNullOrEmpty(_printerName) ? _printerName : (!string.IsNullOrEmpty(dbo.GetPrinterName()) ? dbo.GetPrinterName() : new System.Drawing.Printing.PrinterSettings().PrinterName);
                        string useType = !string.IsNullOrEmpty(_printerType) ? _printerType : dbo.GetPrintType();
                        string useTitle = !string.IsNullOrEmpty(_printerTitle) ? _printerTitle : dbo.GetPrintTitle();
                        string useSubTitle = !string.IsNullOrEmpty(_printerSubTitle) ? _printerSubTitle : dbo.GetPrintSubTitle();

                        // A missing print type falls back to the default type string.
                        if (string.IsNullOrEmpty(useType)) useType = "POS-80";

                        if (!string.IsNullOrEmpty(useName))
                        {
                            var receiptItems = new List<BARCODEDIMENSION>();
                            using (var entities = new StockDatabaseEntities())
                            {
                                foreach (var iItem in itemList)
                                {
                                    // Each returned barcode is reloaded with its unit. A missing
                                    // unit is replaced in memory by one named ADET, so the slip
                                    // always has a unit name.
                                    var p = entities.BARCODEDIMENSION.Include(b => b.UNITDIMENSION).FirstOrDefault(b => b.BARCODE == iItem.BARCODE);
                                    if (p != null)
                                    {
                                        if (p.UNITDIMENSION == null)
                                            p.UNITDIMENSION = new UNITDIMENSION { NAME = "ADET" };

                                        // Slip lines use the refunded price and the absolute
                                        // quantity, so they print as positive amounts.
                                        receiptItems.Add(new BARCODEDIMENSION
                                        {
                                            BARCODE = p.BARCODE,
                                            NAME = p.NAME,
                                            SALESPRICE = iItem.SALESPRICE,
                                            QUANTITY = Math.Abs(iItem.QUANTITY),
                                            KDV = p.KDV,
                                            UNITDIMENSION = p.UNITDIMENSION
                                        });
                                    }
                                }
                            }

                            if (receiptItems.Count > 0)
                            {
                                var pos = new MelsaFen.utils.POSPrint(useName, useType, useTitle, useSubTitle, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), "0");
                                // Nothing is printed when POSPrint reports that the printer does
                                // not exist.
                                if (pos.printerExist)
                                    pos.print(receiptItems, 2);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A print failure is only logged, because the return is already saved.
                        Logger.Error("PartialReturn_Print", ex.Message);
                    }
                }

                // Decides the message wording and what the integrations are told. It takes the
                // first non-RETURN payment of the receipt and treats the receipt as card-paid when
                // that payment is CARD; any error leaves the flag false.
                bool isCardPayment = false;
                try
                {
                    using (var entities = new StockDatabaseEntities())
                    {
                        var payment = entities.PAYMENTHISTORY
                            .FirstOrDefault(p => p.TRANSACTIONID == currentTransactionId && p.TYPE != (byte)TransactionType.RETURN);
                        isCardPayment = payment != null && payment.TYPE == (byte)TransactionType.CARD;
                    }
                }
                catch { }

                // Double-click / double-tap: stock is already recorded above; block re-run.
                btnIadeOnayla.IsEnabled = false;

                // The branch is chosen by the parsed integration id; an id with no branch only
                // confirms the local save.
                if (integId == 1)
                {
                    lblInfo.Text = "Ödeal'a iade gönderiliyor...";
                    try
                    {
                        // Integration 1 cancels the payment through its reference code instead of
                        // sending an item basket, so it is only used when the whole receipt is
                        // returned at once; otherwise the refund is done on the device by hand.
                        bool fullReturn = !originalItems.Any(x => x.QUANTITY < 0)
                            && TransactionItemsList.All(i => i.IadeMiktar >= i.SatisMiktar - 0.0001);
                        // fullReturn requires no earlier return rows in originalItems, which was
                        // read before this save, and every line returned up to its remaining
                        // amount. For example, 3 sold and 3 returned now qualifies, while 2 of 3
                        // does not. When it is false, && skips the call and the manual-refund
                        // warning is shown.
                        bool apiOk = fullReturn && await utils.OdealIntegrationHelper.CancelPaymentAsync(
                            utils.OdealIntegrationHelper.PaxPhysicalId,
                            utils.OdealIntegrationHelper.GetRefCode(currentTransactionId));

                        if (apiOk)
                        {
                            string msg = isCardPayment
                                ? "İade talebi cihaza gönderildi!\nMüşteriyi kartıyla cihaza yönlendirin."
                                : "Nakit iade talebi cihaza gönderildi!\nCihazdan iade fişi veya iptal slibi çıkabilir.";
                            utils.ThemedMessageBox.Show(this, msg, "İade Gönderildi", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            utils.ThemedMessageBox.Show(this, "Fenrira iade kaydedildi.\nAPI ile iade gönderilemedi — cihazdan manuel yapınız.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("PartialReturn_OdealCard", ex.Message);
                        utils.ThemedMessageBox.Show(this, "Fenrira iade kaydedildi.\nAPI ile iade gönderilemedi — cihazdan manuel yapınız.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else if (integId == 3)
                {
                    lblInfo.Text = "Hugin S1'e iade gönderiliyor...";
                    try
                    {
                        // The basket repeats each saved line with a positive quantity and the
                        // refunded price. The name is read through a short-lived context per line
                        // and falls back to the barcode.
                        var basketItems = new List<BARCODEDIMENSION>();
                        foreach (var iItem in itemList)
                        {
                            BARCODEDIMENSION prod = null;
                            using (var entities = new StockDatabaseEntities())
                                prod = entities.BARCODEDIMENSION.FirstOrDefault(b => b.BARCODE == iItem.BARCODE);
                            basketItems.Add(new BARCODEDIMENSION
                            {
                                BARCODE = iItem.BARCODE,
                                NAME = prod?.NAME ?? iItem.BARCODE,
                                QUANTITY = Math.Abs(iItem.QUANTITY),
                                SALESPRICE = iItem.SALESPRICE,
                                KDV = iItem.KDV
                            });
                        }

                        // Receives the receipt id, the basket, the refund total tl and the card
                        // flag.
                        bool hOk = await utils.HuginIntegrationHelper.ProcessHuginRefundAsync(
                            currentTransactionId, basketItems, tl, isCardPayment, false);

                        if (hOk)
                        {
                            string msg = isCardPayment
                                ? "İade talebi Hugin S1'e gönderildi!\nMüşteriyi kartıyla cihaza yönlendirin."
                                : "Nakit iade talebi Hugin S1'e gönderildi!\nCihazdan iade fişi çıkabilir.";
                            utils.ThemedMessageBox.Show(this, msg, "İade Gönderildi", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            // The helper's last error text, when present, is appended to the
                            // warning so the cashier can see why the send failed.
                            string det = utils.HuginIntegrationHelper.LastBasketPostError ?? "";
                            utils.ThemedMessageBox.Show(this,
                                "Fenrira iade kaydedildi.\nHugin ile iade gönderilemedi — cihazdan manuel yapınız." + (string.IsNullOrEmpty(det) ? "" : "\n\n" + det),
                                "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("PartialReturn_Hugin", ex.Message);
                        utils.ThemedMessageBox.Show(this, "Fenrira iade kaydedildi.\nHugin ile iade gönderilemedi — cihazdan manuel yapınız.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else if (integId == 2)
                {
                    lblInfo.Text = "Token ÖKC'ye iade gönderiliyor...";
                    try
                    {
                        // Builds the same basket as the integration 3 branch.
                        var basketItems = new List<BARCODEDIMENSION>();
                        foreach (var iItem in itemList)
                        {
                            BARCODEDIMENSION prod = null;
                            using (var entities = new StockDatabaseEntities())
                                prod = entities.BARCODEDIMENSION.FirstOrDefault(b => b.BARCODE == iItem.BARCODE);
                            basketItems.Add(new BARCODEDIMENSION
                            {
                                BARCODE = iItem.BARCODE,
                                NAME = prod?.NAME ?? iItem.BARCODE,
                                QUANTITY = Math.Abs(iItem.QUANTITY),
                                SALESPRICE = iItem.SALESPRICE,
                                KDV = iItem.KDV
                            });
                        }

                        bool tOk = await utils.TokenIntegrationHelper.ProcessTokenRefundAsync(
                            currentTransactionId, basketItems, tl, isCardPayment, false);

                        if (tOk)
                        {
                            string msg = isCardPayment
                                ? "İade talebi ÖKC'ye gönderildi!\nMüşteriyi kartıyla cihaza yönlendirin."
                                : "Nakit iade talebi ÖKC'ye gönderildi!\nCihazdan iade fişi çıkabilir.";
                            utils.ThemedMessageBox.Show(this, msg, "İade Gönderildi", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            // As in the integration 3 branch, the helper's error text is appended
                            // when present.
                            string det = utils.TokenIntegrationHelper.LastBasketPostError ?? "";
                            utils.ThemedMessageBox.Show(this,
                                "Fenrira iade kaydedildi.\nToken ile iade gönderilemedi — cihazdan manuel yapınız." + (string.IsNullOrEmpty(det) ? "" : "\n\n" + det),
                                "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("PartialReturn_Token", ex.Message);
                        utils.ThemedMessageBox.Show(this, "Fenrira iade kaydedildi.\nToken ile iade gönderilemedi — cihazdan manuel yapınız.", "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else
                {
                    // With no integration, only the local record is confirmed.
                    utils.ThemedMessageBox.Show(this, "Fenrira iade kaydedildi ✓", "İade Tamamlandı", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                // Every path that reaches this line has saved the return, so the window closes
                // even when a device call failed.
                this.Close();
            }
            finally
            {
                // Cleared on every exit, including the early returns that happen before the save.
                _returnInProgress = false;
            }
        }
    }
}
