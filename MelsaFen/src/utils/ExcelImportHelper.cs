/*
 * Reads the first worksheet of a chosen .xlsx stock list on a background worker and upserts each
 * row into stock by barcode, while a modal WinForms progress dialog shows status and offers
 * cancel. The worker runs in stages: it loads the name-to-id caches, ensures the GENEL/ADET
 * defaults exist, creates every category, brand, unit and subcategory named in the sheet, and
 * reads the existing barcodes once. It then parses rows into batches of 250, each sent to
 * DBOperations.BulkUpsertStockImportRows. Counters, the error log and the cancelled flag are
 * closure locals shared by the worker and the UI thread, and label updates are marshalled with
 * BeginInvoke. The caches must be loaded before any GetOrCreate… lookup, because those methods use
 * the dictionaries without a null check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using ClosedXML.Excel;
using MelsaFen.Component.GeneralPages;
using MelsaFen.Data.utils;
using MelsaFen.DataAccess;
using Size = System.Drawing.Size;
using Point = System.Drawing.Point;

namespace MelsaFen.utils
{
    /// <summary>
    /// Holds the Excel stock import. The four name-to-id caches (subcategories keyed by category
    /// and name) are static and shared, but
    /// LoadCaches rebuilds them at the start of every import. They are then reloaded after each
    /// insert, so their ids always come from the database.
    /// </summary>
    public static class ExcelImportHelper
    {
        // Performans için cache
        private static Dictionary<string, int> _categoryCache = null;
        /// <summary>
        /// Keys here come from SubCatKey ("catId|NAME"), so one subcategory name under two
        /// categories gives two entries.
        /// </summary>
        private static Dictionary<string, int> _subCategoryCache = null;
        private static Dictionary<string, int> _brandCache = null;
        private static Dictionary<string, int> _unitCache = null;

        // ═══════════════════════════════════════════
        // ANA İÇE AKTARIM METODU – WinForms pencere
        // ═══════════════════════════════════════════
        /// <summary>
        /// 1 - Ana kasada Excel dosyası seçtirir ve ilerleme penceresini açar. Terminalde uyarı.
        /// 2 - Excel'deki tüm ürünleri okur; her barkodu stokta var mı diye kontrol eder.
        /// 3 - Barkod varsa ÜRÜN GÜNCELLENİR (adı, fiyatı, miktarı...)
        /// 4 - Barkod yoksa YENİ ÜRÜN EKLENİR
        /// 5 - Boş kategori/alt kategori/marka alanları "GENEL", boş birim "ADET" olarak atanır
        /// </summary>
        public static void ImportFromExcel(Form parentForm)
        {
            // The cast selects the IWin32Window overload; without it, overload resolution would
            // pick this Form overload again and recurse.
            ImportFromExcel((IWin32Window)parentForm);
        }

        public static void ImportFromExcel(IWin32Window parentForm)
        {
            // The check runs before any dialog opens, so a terminal never reaches the file picker.
            if (TerminalGuard.IsTerminal)
            {
                TerminalGuard.Block(parentForm, "Excel stok içe aktarma (ana kasada yapın).");
                return;
            }

            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "Stok Listesi İçe Aktar";
            ofd.Filter = "Excel Dosyası (*.xlsx)|*.xlsx|Tüm Dosyalar (*.*)|*.*";
            ofd.DefaultExt = "xlsx";
            ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            if (ofd.ShowDialog() != DialogResult.OK)
                return;

            string filePath = ofd.FileName;
            XLWorkbook workbook;
            try
            {
                // Opening can fail on a locked or non-xlsx file; the message is shown and nothing
                // has been created yet that needs disposal.
                workbook = new XLWorkbook(filePath);
            }
            catch (Exception ex)
            {
                ThemedMessageBox.ShowFromWinForms(parentForm, "Excel dosyası açılamadı:\n" + ex.Message, "Hata",
                    MessageBoxButton.OK, MessageBoxImage.Error, true);
                return;
            }

            // Only the first worksheet is read. Row 1 is a header, and columns 1 to 10 are
            // barcode, name, quantity, buying price, sales price, KDV, category, subcategory,
            // brand and unit.
            IXLWorksheet ws = workbook.Worksheet(1);
            // LastRowUsed is null on an empty sheet, which gives 0 and falls into the lastRow < 2
            // check below.
            int lastRow = ws.LastRowUsed() != null ? ws.LastRowUsed().RowNumber() : 0;
            if (lastRow < 2)
            {
                ThemedMessageBox.ShowFromWinForms(parentForm, "Excel dosyası boş veya sadece başlık satırı içeriyor!",
                    "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning, true);
                workbook.Dispose();
                return;
            }

            // Counts every row after the header, blank ones included. For example, lastRow 101
            // gives 100; a row without a barcode inside that range is later counted as skipped.
            int dataRowCount = lastRow - 1;
            MessageBoxResult confirm = ThemedMessageBox.ShowFromWinForms(parentForm,
                "Excel dosyasında " + dataRowCount + " ürün bulundu.\n\n" +
                "• Mevcut barkodu olan ürünler GÜNCELLENECEKTİR\n" +
                "• Yeni barkodlar EKLENECEKTİR\n" +
                "• Boş kategori/marka/birim alanları 'GENEL' olarak atanacaktır\n\n" +
                "Devam etmek istiyor musunuz?",
                "Stok İçe Aktarım", MessageBoxButton.YesNo, MessageBoxImage.Question, true);
            // After a Yes the workbook stays open, because the worker reads ws until the end;
            // finishUi disposes it.
            if (confirm != MessageBoxResult.Yes)
            {
                workbook.Dispose();
                return;
            }

            // ========== ARAYÜZ ==========
            Form progressForm = new Form();
            progressForm.Text = "Stok İçe Aktarılıyor...";
            progressForm.Size = new Size(520, 230);
            progressForm.StartPosition = FormStartPosition.CenterParent;
            progressForm.FormBorderStyle = FormBorderStyle.FixedDialog;
            progressForm.MaximizeBox = false;
            progressForm.MinimizeBox = false;
            // With no control box, the window cannot be closed by the user; finishUi closes it,
            // and that ends the ShowDialog call at the bottom of the method.
            progressForm.ControlBox = false;
            progressForm.ShowInTaskbar = false;

            Label lblStatus = new Label();
            lblStatus.Text = "Hazırlanıyor...";
            lblStatus.Location = new Point(20, 18);
            lblStatus.Size = new Size(470, 25);
            lblStatus.Font = new System.Drawing.Font("Segoe UI", 10f);
            progressForm.Controls.Add(lblStatus);

            ProgressBar progressBar = new ProgressBar();
            progressBar.Location = new Point(20, 50);
            progressBar.Size = new Size(470, 28);
            progressBar.Minimum = 0;
            // The bar's range is one unit per data row; uiUpdate clamps every value into
            // 0..Maximum.
            progressBar.Maximum = Math.Max(1, dataRowCount);
            progressBar.Style = ProgressBarStyle.Continuous;
            progressForm.Controls.Add(progressBar);

            Label lblDetail = new Label();
            lblDetail.Text = "";
            lblDetail.Location = new Point(20, 88);
            lblDetail.Size = new Size(470, 55);
            lblDetail.Font = new System.Drawing.Font("Segoe UI", 9f);
            lblDetail.ForeColor = System.Drawing.Color.DimGray;
            progressForm.Controls.Add(lblDetail);

            Button btnCancel = new Button();
            btnCancel.Text = "İptal";
            btnCancel.Size = new Size(110, 34);
            btnCancel.Location = new Point(380, 150);
            btnCancel.Font = new System.Drawing.Font("Segoe UI", 10f, System.Drawing.FontStyle.Bold);
            progressForm.Controls.Add(btnCancel);

            // ========== DEĞİŞKENLER ==========
            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.WorkerReportsProgress = false; // Form.BeginInvoke ile rapor ediyoruz
            bgWorker.WorkerSupportsCancellation = true;
            // These locals are written by the worker thread and read in showDone, which runs only
            // after RunWorkerCompleted.
            int addedCount = 0, updatedCount = 0, skippedCount = 0, errorCount = 0;
            string errorLog = "";
            bool cancelled = false;
            // The flag makes the body of finishUi run at most once.
            bool finishedUi = false;
            // A null status or detail leaves that label unchanged, and a negative pct leaves the
            // bar alone. A pct is clamped, so 120 with Maximum 100 shows 100. Calls made before
            // the dialog's handle exists are dropped silently.
            Action<string, int, string> uiUpdate = delegate (string status, int pct, string detail)
            {
                try
                {
                    if (progressForm.IsDisposed || !progressForm.IsHandleCreated) return;
                    // BeginInvoke queues the change without blocking the worker; the inner
                    // IsDisposed check covers a form closed while the call was queued.
                    progressForm.BeginInvoke((Delegate)new System.Action(delegate
                    {
                        try
                        {
                            if (progressForm.IsDisposed) return;
                            if (status != null) lblStatus.Text = status;
                            if (pct >= 0)
                                progressBar.Value = Math.Min(Math.Max(0, pct), progressBar.Maximum);
                            if (detail != null) lblDetail.Text = detail;
                        }
                        catch { /* pencere kapatılıyorken */ }
                    }));
                }
                catch { }
            };
            Action finishUi = delegate
            {
                if (finishedUi) return;
                finishedUi = true;
                Action showDone = delegate
                {
                    // The workbook is disposed here, only after the worker has stopped reading the
                    // sheet.
                    try { workbook.Dispose(); } catch { /* kilitlenme/payla? */ }
                    try
                    {
                        if (!progressForm.IsDisposed)
                            progressForm.Close();
                    }
                    catch { }
                    string msg;
                    // A cancelled run reports the counts so far without the error log; a finished
                    // run appends errorLog only when errorCount is above zero.
                    if (cancelled)
                    {
                        msg = "İçe aktarım iptal edildi.\n\n" +
                              "Şimdiye kadar:\nYeni eklenen: " + addedCount + "\nGüncellenen: " + updatedCount + "\nAtlanan: " + skippedCount + "\nHatalı: " + errorCount + "\n";
                    }
                    else
                    {
                        msg = "İçe aktarım tamamlandı!\n\n" +
                              "Yeni eklenen: " + addedCount + " ürün\n" +
                              "Güncellenen: " + updatedCount + " ürün\n" +
                              "Atlanan: " + skippedCount + " satır\n";
                        if (errorCount > 0)
                            msg += "Hatalı: " + errorCount + " satır\n\n" + errorLog;
                    }
                    // The Warning icon appears only for a finished (not cancelled) import with
                    // errors.
                    ThemedMessageBox.ShowFromWinForms(parentForm, msg, cancelled ? "İptal" : "İçe Aktarım Sonucu",
                        MessageBoxButton.OK, (errorCount > 0 && !cancelled) ? MessageBoxImage.Warning : MessageBoxImage.Information, true);
                };
                try
                {
                    // With a live handle, showDone is queued on the UI thread; otherwise it runs
                    // directly on the calling thread.
                    if (progressForm.IsHandleCreated && !progressForm.IsDisposed)
                        progressForm.BeginInvoke((Delegate)showDone);
                    else
                        showDone();
                }
                catch { }
            };
            // The button only asks for cancellation. The worker checks CancellationPending between
            // stages, before each row, and inside the bulk upsert through its callback; rows
            // already written stay written.
            btnCancel.Click += delegate (object s, EventArgs ev)
            {
                btnCancel.Enabled = false;
                btnCancel.Text = "İptal…";
                lblStatus.Text = "İptal ediliyor…";
                try { bgWorker.CancelAsync(); }
                catch { }
            };

            // DoWork runs on a thread-pool thread, so every control access goes through uiUpdate.
            bgWorker.DoWork += delegate (object sender, System.ComponentModel.DoWorkEventArgs e)
            {
                try
                {
                    // A single DBOperations instance serves every stage and every batch.
                    DBOperations dbo = new DBOperations();

                    // Aşama 1: Boyutları yükle
                    uiUpdate("Hazırlanıyor: kategoriler / markalar…", 0, "Boyut tabloları yükleniyor");
                    // EnsureDefaultDimensions reads the caches, so they must be filled first.
                    LoadCaches(dbo);
                    if (bgWorker.CancellationPending) { cancelled = true; e.Cancel = true; return; }
                    EnsureDefaultDimensions(dbo);
                    if (bgWorker.CancellationPending) { cancelled = true; e.Cancel = true; return; }

                    // Aşama 2: Tüm kategori/marka/birim'leri önceden oluştur
                    uiUpdate("Hazırlanıyor: Excel boyutları…", 0, "Eksik kategori/marka/birim oluşturuluyor");
                    // cancelled is passed by ref so a cancel seen mid-scan reaches the check on
                    // the next line.
                    PreCreateDimensions(dbo, ws, lastRow, bgWorker, ref cancelled);
                    if (cancelled || bgWorker.CancellationPending) { cancelled = true; e.Cancel = true; return; }

                    // Aşama 3: Mevcut barkodları önceden yükle (tek sefer)
                    uiUpdate("Hazırlanıyor: mevcut barkodlar…", 0, "Stok listesi okunuyor (tek sefer)");
                    // The set is read once and handed to the bulk upsert with each batch.
                    HashSet<string> existingBarcodes = LoadExistingBarcodeSet(dbo);
                    if (bgWorker.CancellationPending) { cancelled = true; e.Cancel = true; return; }

                    uiUpdate("Aktarılıyor (toplu SQL)… 0 / " + dataRowCount, 0, "");

                    // The initial capacity matches the flush threshold of 250 used in the loop.
                    List<DBOperations.StockImportRow> batch = new List<DBOperations.StockImportRow>(250);
                    int parsedRows = 0;
                    // Sends the pending rows, adds the batch's added, updated and error counts to
                    // the totals, and then clears the batch. The bulk error log is appended only
                    // while errorLog is under 2000 characters, and because the check comes before
                    // the append, one log can take it past that.
                    Action<bool> flushBatch = delegate (bool force)
                    {
                        if (batch.Count == 0) return;
                        DBOperations.BulkStockImportResult bulk = dbo.BulkUpsertStockImportRows(
                            batch,
                            existingBarcodes,
                            () => bgWorker.CancellationPending,
                            (doneInBatch, totalInBatch) =>
                            {
                                // parsedRows already includes every row in this batch, so
                                // batch.Count is taken off and the progress within the batch is
                                // added back. For example, parsedRows 500, a 250-row batch and
                                // doneInBatch 100 give 350.
                                int overall = parsedRows - batch.Count + doneInBatch;
                                uiUpdate("Aktarılıyor (toplu SQL)… " + overall + " / " + dataRowCount + "  (+"
                                         + addedCount + " / ~" + updatedCount + " / !" + errorCount + ")",
                                    overall, "Toplu yazım…");
                            });
                        addedCount += bulk.Added;
                        updatedCount += bulk.Updated;
                        errorCount += bulk.Errors;
                        if (!string.IsNullOrEmpty(bulk.ErrorLog) && errorLog.Length < 2000)
                            errorLog += bulk.ErrorLog;
                        // A cancel seen inside the bulk call sets the shared flag, which stops the
                        // row loop after this flush.
                        if (bulk.Cancelled) cancelled = true;
                        batch.Clear();
                    };

                    for (int row = 2; row <= lastRow; row++)
                    {
                        if (bgWorker.CancellationPending || cancelled)
                        {
                            cancelled = true;
                            e.Cancel = true;
                            break;
                        }
                        try
                        {
                            string barcode = GetCellString(ws, row, 1).Trim();
                            // A row without a barcode is counted as both skipped and parsed, so
                            // the progress count still reaches dataRowCount.
                            if (string.IsNullOrEmpty(barcode)) { skippedCount++; parsedRows++; continue; }
                            string name = GetCellString(ws, row, 2).Trim();
                            if (string.IsNullOrEmpty(name)) name = "İSİMSİZ ÜRÜN";
                            // A blank or unparsable numeric cell becomes 0; see GetCellDouble.
                            double quantity = GetCellDouble(ws, row, 3);
                            double buyingPrice = GetCellDouble(ws, row, 4);
                            double salesPrice = GetCellDouble(ws, row, 5);
                            double kdv = GetCellDouble(ws, row, 6);
                            string catName = GetCellString(ws, row, 7).Trim();
                            string subCatName = GetCellString(ws, row, 8).Trim();
                            string brandName = GetCellString(ws, row, 9).Trim();
                            string unitName = GetCellString(ws, row, 10).Trim();

                            // These defaults match the dimensions EnsureDefaultDimensions makes
                            // sure exist.
                            if (string.IsNullOrEmpty(catName)) catName = "GENEL";
                            if (string.IsNullOrEmpty(brandName)) brandName = "GENEL";
                            if (string.IsNullOrEmpty(unitName)) unitName = "ADET";
                            if (string.IsNullOrEmpty(subCatName)) subCatName = "GENEL";

                            // The category is resolved first, because the subcategory lookup is
                            // keyed by the category id.
                            int catId = GetOrCreateCategoryCached(dbo, catName);
                            int subCatId = GetOrCreateSubCategoryCached(dbo, subCatName, catId);
                            int brandId = GetOrCreateBrandCached(dbo, brandName);
                            int unitId = GetOrCreateUnitCached(dbo, unitName);

                            batch.Add(new DBOperations.StockImportRow
                            {
                                Barcode = barcode, Name = name,
                                CatId = catId, SubCatId = subCatId, BrandId = brandId, UnitId = unitId,
                                Quantity = quantity, SalesPrice = salesPrice, BuyingPrice = buyingPrice, Kdv = kdv
                            });
                            parsedRows++;
                            // Every 250 rows the batch is flushed, and the status then shows the
                            // last row's barcode and name.
                            if (batch.Count >= 250)
                            {
                                flushBatch(true);
                                if (cancelled) { e.Cancel = true; break; }
                                uiUpdate("Aktarılıyor (toplu SQL)… " + parsedRows + " / " + dataRowCount
                                         + "  (+" + addedCount + " / ~" + updatedCount + " / !" + errorCount + ")", parsedRows, barcode + " — " + name);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A row that throws is counted as parsed and as an error, but only the
                            // first 10 errors are written to the log, with the inner exception's
                            // message when there is one.
                            parsedRows++;
                            errorCount++;
                            string msg = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                            if (errorCount <= 10) errorLog += "Satır " + row + ": " + msg + "\n";
                        }
                    }

                    // Whatever is left in the batch is written in both branches: after a full
                    // pass, and after a cancel with rows pending.
                    if (!cancelled)
                        flushBatch(false);
                    else if (batch.Count > 0)
                        flushBatch(true);

                    // The bar value is capped at dataRowCount for the final state line.
                    uiUpdate((cancelled ? "İptal — " : "Tamam — ") + parsedRows + " / " + dataRowCount + "  (+"
                             + addedCount + " / ~" + updatedCount + " / !" + errorCount + ")",
                        Math.Min(parsedRows, dataRowCount), cancelled ? "İptal edildi" : "Bitti");
                }
                catch (Exception ex)
                {
                    // A failure outside the per-row handler, such as LoadCaches throwing, counts
                    // as one error with a "Kritik:" prefix. It is not rethrown, so
                    // RunWorkerCompleted sees no Error for it.
                    errorCount++;
                    errorLog += "Kritik: " + ex.Message + "\n";
                }
            };

            bgWorker.RunWorkerCompleted += delegate (object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
            {
                // e.Cancelled is true when DoWork set e.Cancel, which every cancel path above
                // does.
                if (e.Cancelled) cancelled = true;
                if (e.Error != null)
                {
                    errorCount++;
                    errorLog += e.Error.Message + "\n";
                }
                // finishUi runs in all cases (finished, cancelled or failed) and shows the
                // summary.
                finishUi();
            };

            // The worker starts before the dialog is shown, so its first uiUpdate calls may arrive
            // before the handle exists and be dropped.
            bgWorker.RunWorkerAsync();
            if (parentForm != null)
            {
                try
                {
                    // If reading the owner's handle fails or gives zero, the dialog is shown below
                    // with no owner.
                    if (parentForm.Handle != IntPtr.Zero)
                    {
                        progressForm.ShowDialog(parentForm);
                        return;
                    }
                }
                catch { /* sahip yok / henüz handle yok */ }
            }
            progressForm.ShowDialog();
        }

        /// <summary>Mevcut stoktan aktif ürün barkodlarını tek seferde HashSet olarak yükler.</summary>
        private static HashSet<string> LoadExistingBarcodeSet(DBOperations dbo)
        {
            // Comparison ignores case, and barcodes are stored trimmed.
            HashSet<string> set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                List<BARCODEDIMENSION> all;
                all = dbo.GetAllProducts(null, null, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, false, false);
                if (all != null)
                {
                    foreach (BARCODEDIMENSION bd in all)
                    {
                        // Deleted products and blank barcodes are left out, so a barcode that
                        // exists only on a deleted product is not in the set.
                        if (bd != null && !string.IsNullOrWhiteSpace(bd.BARCODE) && !bd.DELETED)
                            set.Add(bd.BARCODE.Trim());
                    }
                }
            }
            catch { /* stok listesi okunamadı */ }
            // When reading the product list throws, the set returned is empty.
            return set;
        }

        // ═══════════════════════════════════════════
        // Cache yükleme
        // ═══════════════════════════════════════════
        internal static void LoadCaches(DBOperations dbo)
        {
            // Each call builds four new dictionaries and replaces the old ones, so any earlier
            // contents are dropped; keys ignore case.
            _categoryCache = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            _subCategoryCache = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            _brandCache = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            _unitCache = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            var cats = dbo.GetAllCategories(null, false);
            if (cats != null)
                foreach (var c in cats)
                    if (c.NAME != null && !_categoryCache.ContainsKey(c.NAME.Trim()))
                        _categoryCache[c.NAME.Trim()] = c.CATID;

            var subs = dbo.GetAllSubCat(null);
            if (subs != null)
                foreach (var s in subs)
                    if (s.NAME != null && !_subCategoryCache.ContainsKey(SubCatKey(s.CATID, s.NAME)))
                        _subCategoryCache[SubCatKey(s.CATID, s.NAME)] = s.SUBCATID;

            var brands = dbo.GetAllBrands(null, false);
            if (brands != null)
                foreach (var b in brands)
                    if (b.NAME != null && !_brandCache.ContainsKey(b.NAME.Trim()))
                        _brandCache[b.NAME.Trim()] = b.BRANDID;

            var units = dbo.GetAllUnits();
            if (units != null)
                foreach (var u in units)
                    if (u.NAME != null && !_unitCache.ContainsKey(u.NAME.Trim()))
                        _unitCache[u.NAME.Trim()] = u.UNITID;
        }

        /// <summary>Alt kategori önbellek anahtarı: aynı ad farklı kategorilerde ayrı alt kategoridir.</summary>
        private static string SubCatKey(int catId, string name)
        {
            // For example, catId 3 and " SÜT " give "3|SÜT".
            return catId + "|" + name.Trim();
        }

        internal static void EnsureDefaultDimensions(DBOperations dbo)
        {
            bool changed = false;

            // These lookups ignore case, so an existing "genel" row counts as present.
            if (!_categoryCache.ContainsKey("GENEL"))
                try { dbo.AddCategory("GENEL"); changed = true; } catch { }
            if (!_brandCache.ContainsKey("GENEL"))
                try { dbo.AddBrand("GENEL"); changed = true; } catch { }
            if (!_unitCache.ContainsKey("ADET"))
                try { dbo.AddUnit("ADET"); changed = true; } catch { }

            // Reloading picks up the ids of rows just inserted; insert failures are swallowed and
            // leave that entry missing.
            if (changed) LoadCaches(dbo);

            // If no GENEL category is present even after the insert attempt, id 1 is used for the
            // default subcategory.
            int catId = _categoryCache.ContainsKey("GENEL") ? _categoryCache["GENEL"] : 1;
            if (!_subCategoryCache.ContainsKey(SubCatKey(catId, "GENEL")))
            {
                try { dbo.AddSubCat("GENEL", catId); LoadCaches(dbo); } catch { }
            }
        }

        internal static void PreCreateDimensions(DBOperations dbo, IXLWorksheet ws, int lastRow,
            BackgroundWorker bg, ref bool cancelled)
        {
            // Names are trimmed and uppercased before they go in, so each distinct name yields one
            // insert attempt.
            HashSet<string> cats = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            HashSet<Tuple<string, string>> subs = new HashSet<Tuple<string, string>>();
            HashSet<string> brands = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> units = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            for (int row = 2; row <= lastRow; row++)
            {
                if (bg.CancellationPending) { cancelled = true; return; }
                string cat = GetCellString(ws, row, 7).Trim().ToUpper();
                string sub = GetCellString(ws, row, 8).Trim().ToUpper();
                string brand = GetCellString(ws, row, 9).Trim().ToUpper();
                string unit = GetCellString(ws, row, 10).Trim().ToUpper();
                if (!string.IsNullOrEmpty(cat)) cats.Add(cat);
                // A subcategory is tied to its row's category name, with GENEL standing in for a
                // blank category, matching the defaulting in the row loop.
                if (!string.IsNullOrEmpty(sub)) subs.Add(Tuple.Create(string.IsNullOrEmpty(cat) ? "GENEL" : cat, sub));
                if (!string.IsNullOrEmpty(brand)) brands.Add(brand);
                if (!string.IsNullOrEmpty(unit)) units.Add(unit);
            }

            // Categories, brands and units are inserted first; failed inserts are ignored and the
            // per-row lookups handle them later.
            bool changed = false;
            foreach (string n in cats)
            {
                if (bg.CancellationPending) { cancelled = true; return; }
                if (!_categoryCache.ContainsKey(n))
                    try { dbo.AddCategory(n); changed = true; } catch { }
            }
            foreach (string n in brands)
            {
                if (bg.CancellationPending) { cancelled = true; return; }
                if (!_brandCache.ContainsKey(n))
                    try { dbo.AddBrand(n); changed = true; } catch { }
            }
            foreach (string n in units)
            {
                if (bg.CancellationPending) { cancelled = true; return; }
                if (!_unitCache.ContainsKey(n))
                    try { dbo.AddUnit(n); changed = true; } catch { }
            }
            // Categories are reloaded before subcategories are added, so a category created in this
            // pass has its real id below.
            if (changed) LoadCaches(dbo);

            changed = false;
            // Each new subcategory goes under its row's category (GENEL when the row has none);
            // a category that could not be created is left to the row's own lookup.
            foreach (var n in subs)
            {
                if (bg.CancellationPending) { cancelled = true; return; }
                int catId;
                if (_categoryCache.TryGetValue(n.Item1, out catId) && !_subCategoryCache.ContainsKey(SubCatKey(catId, n.Item2)))
                    try { dbo.AddSubCat(n.Item2, catId); changed = true; } catch { }
            }
            // The reload puts the new subcategory ids in place before the row loop runs.
            if (changed) LoadCaches(dbo);
        }

        // ═══════════════════════════════════════════
        // Cache'li yardımcı metotlar
        // ═══════════════════════════════════════════
        private static int GetOrCreateCategoryCached(DBOperations dbo, string name)
        {
            // ToUpper uses the current culture, and the uppercased form is both the cache key and
            // the name inserted.
            string key = name.Trim().ToUpper();
            if (_categoryCache.ContainsKey(key)) return _categoryCache[key];
            // A successful insert reloads all four caches from the database before the key is read
            // again.
            try { dbo.AddCategory(key); LoadCaches(dbo); if (_categoryCache.ContainsKey(key)) return _categoryCache[key]; }
            catch { }
            // If the name still cannot be found, the first cached category id is returned, or 1
            // when the cache is empty, and the row is filed under that.
            return _categoryCache.Count > 0 ? _categoryCache.Values.First() : 1;
        }

        internal static int GetOrCreateSubCategoryCached(DBOperations dbo, string name, int catId)
        {
            // A non-positive category id is replaced by 1 before the lookup and the insert.
            catId = catId > 0 ? catId : 1;
            // The key uses the adjusted catId, so lookup and insert agree on the category.
            string key = SubCatKey(catId, name.Trim().ToUpper());
            if (_subCategoryCache.ContainsKey(key)) return _subCategoryCache[key];
            try { dbo.AddSubCat(name.Trim().ToUpper(), catId); LoadCaches(dbo); if (_subCategoryCache.ContainsKey(key)) return _subCategoryCache[key]; }
            catch { }
            // As with categories, an unresolved name falls back to the first cached subcategory
            // id, or 1 when the cache is empty.
            return _subCategoryCache.Count > 0 ? _subCategoryCache.Values.First() : 1;
        }

        private static int GetOrCreateBrandCached(DBOperations dbo, string name)
        {
            // The brand lookup follows the category pattern: cache hit, then insert and reload,
            // then the first cached id or 1.
            string key = name.Trim().ToUpper();
            if (_brandCache.ContainsKey(key)) return _brandCache[key];
            try { dbo.AddBrand(key); LoadCaches(dbo); if (_brandCache.ContainsKey(key)) return _brandCache[key]; }
            catch { }
            return _brandCache.Count > 0 ? _brandCache.Values.First() : 1;
        }

        private static int GetOrCreateUnitCached(DBOperations dbo, string name)
        {
            // The unit lookup follows the same pattern: cache hit, then insert and reload, then
            // the first cached id or 1.
            string key = name.Trim().ToUpper();
            if (_unitCache.ContainsKey(key)) return _unitCache[key];
            try { dbo.AddUnit(key); LoadCaches(dbo); if (_unitCache.ContainsKey(key)) return _unitCache[key]; }
            catch { }
            return _unitCache.Count > 0 ? _unitCache.Values.First() : 1;
        }

        // ═══════════════════════════════════════════
        // Excel Hücre Okuma Yardımcıları
        // ═══════════════════════════════════════════
        private static string GetCellString(IXLWorksheet ws, int row, int col)
        {
            IXLCell cell = ws.Cell(row, col);
            // An empty cell yields "", which the callers treat as a missing value.
            if (cell == null || cell.IsEmpty()) return "";
            return cell.GetString();
        }

        private static double GetCellDouble(IXLWorksheet ws, int row, int col)
        {
            IXLCell cell = ws.Cell(row, col);
            if (cell == null || cell.IsEmpty()) return 0;
            // Numeric cells are read directly. Text cells have commas turned into dots and are
            // parsed with the invariant culture, so "12,5" gives 12.5, while "1.234,5" becomes
            // "1.234.5", fails to parse and returns 0.
            if (cell.DataType == XLDataType.Number) return cell.GetDouble();
            double val;
            if (double.TryParse(cell.GetString().Replace(",", ".").Trim(),
                System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out val))
                return val;
            return 0;
        }

        /// <summary>WPF penceresinden çağrı — pencere WinForms sahibine (IWin32Window) dönüştürülür.</summary>
        public static void ImportFromExcel(System.Windows.Window wpfOwner)
        {
            // A null window throws before any dialog or worker is created.
            if (wpfOwner == null) throw new ArgumentNullException(nameof(wpfOwner));
            // The WPF window is converted to an IWin32Window owner, so the progress dialog and
            // message boxes are parented to it.
            ImportFromExcel(WpfWin32Owner.FromWindow(wpfOwner));
        }
    }
}
