/*
 * Maintains the stock database: it deletes users, adds and soft-deletes products, bulk-imports
 * stock rows, resets quantities and prices, purges products and collapses categories. Most public
 * methods first check DataServiceFactory.UseRemote and then either forward to RemoteDbClient or
 * call TerminalGuard.ThrowIfTerminal and return; DeleteUser, uploadBarcode and the three purge
 * methods run no such check. The reset and purge methods take a backup through
 * DatabaseSafety.TryBackupStockDatabase before changing anything and stop if it fails, and the
 * three purge methods also require KdvRatesAccess.CanManage. The bulk import bypasses Entity
 * Framework: it builds two SQL CE commands once with AddBulkUpsertParams, then fills them for each
 * row with BindBulkUpsertParams after ClampLen trims the text to the column sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.DataAccess;
using MelsaFen.utils;
using MelsaFen.utils.Restaurant;
using MelsaFen.Props;
using MireVik;


namespace MelsaFen
{
    public partial class DBOperations
    {
        /// <summary>
        /// Kullanıcıyı siler.
        /// </summary>
        public bool DeleteUser(string username)
        {
            // First throws if no user has this username, so a missing user ends in an exception
            // rather than a false result.
            using (var db = new StockDatabaseEntities())
            {
                var userdb = db.USER
                               .Where(x => x.USERNAME == username)
                               .First();

                // The user is removed only when no sales, barcode text history or barcode value
                // history rows reference it; otherwise nothing changes and the method returns
                // false.
                if (userdb.SALESFACT.Count == 0 &&
                    userdb.BARCODETEXTHISTORY.Count == 0 &&
                    userdb.BARCODEVALUEHISTORY.Count == 0)
                {
                    // The ID is read before Remove and SaveChanges, and dashboard flags are
                    // cleared only after the user row has been saved as deleted.
                    int userId = userdb.ID;

                    db.USER.Remove(userdb);
                    db.SaveChanges();

                    DeleteUserDashboardFlags(userId);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gives the product code column a value: null or empty becomes "0", and longer text keeps
        /// its first 50 characters, so a 60-character code is stored as characters 1 to 50.
        /// </summary>
        private static string NormalizeProductCodeColumn(string productCode)
        {
            if (string.IsNullOrEmpty(productCode))
                return "0";
            if (productCode.Length > 50)
                return productCode.Substring(0, 50);
            return productCode;
        }

        /// <summary>
        /// Barkodu ana tabloya ekler.
        /// ❌ Hata ayıklama, UI, log YOK
        /// </summary>
        public void AddBarcodeDimension(
    string barcode,
    string name,
    int catid,
    int subcatid,
    int brandid,
    int unitid,
    double quantity,
    double salesprice,
    double buyingprice,
    double kdv,
    bool yerli,
    int criticalstock,
    double salesprice2,
    double salesprice3,
    double salesprice4,
    double salesprice5,
    string productCode = null)
        {
            // In remote mode all arguments are forwarded unchanged, so the trimming, upper-casing
            // and zero-to-null rules below apply only to local inserts.
            if (DataServiceFactory.UseRemote)
            {
                RemoteDbClient.AddBarcodeDimension(barcode, name, catid, subcatid, brandid, unitid, quantity,
                    salesprice, buyingprice, kdv, yerli, criticalstock,
                    salesprice2, salesprice3, salesprice4, salesprice5, productCode);
                return;
            }

            var newBarcode = new BARCODEDIMENSION();
            // Barcode and name must not be null. The name is upper-cased with the current culture,
            // whereas the bulk import uses ToUpperInvariant.
            newBarcode.BARCODE = barcode.Trim();
            newBarcode.PRODUCTCODE = NormalizeProductCodeColumn(productCode);
            newBarcode.NAME = name.ToUpper().Trim();
            newBarcode.CATID = catid;
            newBarcode.SUBCATID = subcatid;
            newBarcode.BRANDID = brandid;
            newBarcode.UNITID = unitid;
            newBarcode.QUANTITY = quantity;
            newBarcode.SALESPRICE = salesprice;

            // 🔴 0 OLAN FİYATLARI NULL YAP
            newBarcode.SALESPRICE2 =
                salesprice2 == 0 ? null : (double?)salesprice2;

            newBarcode.SALESPRICE3 =
                salesprice3 == 0 ? null : (double?)salesprice3;

            newBarcode.SALESPRICE4 =
                salesprice4 == 0 ? null : (double?)salesprice4;

            newBarcode.SALESPRICE5 =
                salesprice5 == 0 ? null : (double?)salesprice5;


            newBarcode.BUYINGPRICE = buyingprice;
            newBarcode.KDV = kdv;
            // New products always start as not deleted, and the update stamp uses local time.
            newBarcode.DELETED = false;
            newBarcode.YERLI = yerli;
            newBarcode.CRITICALSTOCK = criticalstock;
            newBarcode.UPDATEDDATE = DateTime.Now;

            // The context is opened only after the entity is fully built; any SaveChanges failure
            // propagates to the caller.
            using (var db = new StockDatabaseEntities())
            {
                db.BARCODEDIMENSION.Add(newBarcode);
                db.SaveChanges();
            }
        }




        /// <summary>
        /// Barkodu DB'den fiziksel olarak silmez; Deleted BIT = 1 ile ana listeden düşürür.
        /// </summary>
        public void RemoveBarcodeDimension(string barcode)
        {
            if (DataServiceFactory.UseRemote)
            {
                RemoteDbClient.RemoveBarcodeDimension(barcode);
                return;
            }

            using (var db = new StockDatabaseEntities())
            {
                // A null barcode is treated as empty, and an empty or whitespace-only barcode
                // returns without touching the database.
                string clean = (barcode ?? "").Trim();
                if (clean.Length == 0) return;

                // Matching either the exact or the trimmed stored value finds rows saved with
                // padding; only the first match is flagged.
                var rowdb = db.BARCODEDIMENSION
                              .FirstOrDefault(x => x.BARCODE == clean || x.BARCODE.Trim() == clean);
                if (rowdb == null) return;

                // This is a soft delete: the row and every history row that refers to it stay in
                // place.
                rowdb.DELETED = true;
                db.SaveChanges();
            }
        }


        /// <summary>
        /// Çok sayıda barkodu tek seferde ekler.
        /// ❌ UI YOK
        /// ❌ Exception yutmaz
        /// </summary>
        public void uploadBarcode(List<BARCODEDIMENSION> blist)
        {
            // No remote check, trimming or normalization happens here; the entities are saved
            // exactly as given in one SaveChanges, so one bad entity makes the whole list fail.
            using (var db = new StockDatabaseEntities())
            {
                db.BARCODEDIMENSION.AddRange(blist);
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Excel'den gelen kalem: binlerce kez EF kayıt şişirmeden SQL CE üzerinde tek transaction.
        /// Mevcut satır güncellenir; yeni barkod eklenir. onProgress her 25 kalemde bir çağrılır.
        /// </summary>
        public BulkStockImportResult BulkUpsertStockImportRows(
            IList<StockImportRow> rows,
            HashSet<string> knownBarcodes,
            Func<bool> isCancelled = null,
            Action<int, int> onProgress = null)
        {
            // The error log starts empty rather than null, and a null or empty input returns zero
            // counts without opening a connection.
            var result = new BulkStockImportResult { ErrorLog = "" };
            if (rows == null || rows.Count == 0)
                return result;

            if (DataServiceFactory.UseRemote)
            {
                // If ThrowIfTerminal returns rather than throwing, the import is skipped and the
                // empty result is returned.
                TerminalGuard.ThrowIfTerminal("Excel stok içe aktarma.");
                return result;
            }

            // The set is changed in place as rows are added or updated, so the caller's set ends
            // up holding the imported barcodes. The default set compares case-insensitively.
            if (knownBarcodes == null)
                knownBarcodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            using (var con = new System.Data.SqlServerCe.SqlCeConnection(FileProps.ConnString))
            {
                con.Open();
                // The update matches on the trimmed stored barcode and sets DELETED back to 0, so
                // a soft-deleted product comes back. PRODUCTCODE, YERLI, CRITICALSTOCK, QUICKSALES
                // and the extra prices are left as they were.
                const string updSql =
                    "UPDATE BARCODEDIMENSION SET NAME=@NAME,CATID=@CATID,SUBCATID=@SUBCATID,BRANDID=@BRANDID,"
                    + "UNITID=@UNITID,QUANTITY=@QUANTITY,SALESPRICE=@SALESPRICE,BUYINGPRICE=@BUYINGPRICE,KDV=@KDV,"
                    + "DELETED=0,UPDATEDDATE=@UPDATEDDATE WHERE LTRIM(RTRIM(BARCODE))=@BARCODE";
                // New rows get PRODUCTCODE '0', the same default as NormalizeProductCodeColumn,
                // and 0 for DELETED, YERLI, CRITICALSTOCK and QUICKSALES. The extra sales prices
                // are not in the column list.
                const string insSql =
                    "INSERT INTO BARCODEDIMENSION (BARCODE,PRODUCTCODE,NAME,CATID,SUBCATID,BRANDID,UNITID,QUANTITY,SALESPRICE,BUYINGPRICE,KDV,DELETED,YERLI,CRITICALSTOCK,QUICKSALES,UPDATEDDATE)"
                    + " VALUES (@BARCODE,'0',@NAME,@CATID,@SUBCATID,@BRANDID,@UNITID,@QUANTITY,@SALESPRICE,@BUYINGPRICE,@KDV,0,0,0,0,@UPDATEDDATE)";

                using (var updCmd = new System.Data.SqlServerCe.SqlCeCommand(updSql, con))
                using (var insCmd = new System.Data.SqlServerCe.SqlCeCommand(insSql, con))
                {
                    // Both commands get the same typed parameters once, so each row only sets
                    // their values.
                    AddBulkUpsertParams(updCmd);
                    AddBulkUpsertParams(insCmd);
                    // A failed Prepare is ignored and the command still runs unprepared.
                    try { updCmd.Prepare(); } catch { }
                    try { insCmd.Prepare(); } catch { }

                    System.Data.SqlServerCe.SqlCeTransaction tx = null;
                    int batch = 0;
                    int total = rows.Count;
                    try
                    {
                        tx = con.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                        updCmd.Transaction = tx;
                        insCmd.Transaction = tx;

                        for (int i = 0; i < rows.Count; i++)
                        {
                            // Cancellation is checked before each row; breaking out leaves the
                            // rows already handled to be committed after the loop.
                            if (isCancelled != null && isCancelled())
                            {
                                result.Cancelled = true;
                                break;
                            }

                            var r = rows[i];
                            // Null rows and blank barcodes are skipped silently: they count as
                            // neither added, updated nor errors, and no progress report is made
                            // for that index.
                            if (r == null || string.IsNullOrWhiteSpace(r.Barcode))
                                continue;

                            try
                            {
                                // The barcode is clamped to 25 characters and the name to 100,
                                // matching the parameter sizes. A missing name becomes a
                                // placeholder. Two 30-character barcodes that differ only after
                                // character 25 therefore write to the same row.
                                string barcode = ClampLen((r.Barcode ?? "").Trim(), 25);
                                string name = ClampLen((r.Name ?? "İSİMSİZ ÜRÜN").Trim().ToUpperInvariant(), 100);
                                if (barcode.Length == 0)
                                    continue;

                                BindBulkUpsertParams(updCmd, barcode, name, r);
                                BindBulkUpsertParams(insCmd, barcode, name, r);

                                // Both branches run the UPDATE first and INSERT only when no row
                                // matched, so a stale or missing entry in knownBarcodes never
                                // changes the outcome; the set only records barcodes that now
                                // exist.
                                bool wasKnown = knownBarcodes.Contains(barcode);
                                if (wasKnown)
                                {
                                    int n = updCmd.ExecuteNonQuery();
                                    if (n > 0)
                                        result.Updated++;
                                    else
                                    {
                                        insCmd.ExecuteNonQuery();
                                        result.Added++;
                                        knownBarcodes.Add(barcode);
                                    }
                                }
                                else
                                {
                                    int n = updCmd.ExecuteNonQuery();
                                    if (n > 0)
                                    {
                                        result.Updated++;
                                        knownBarcodes.Add(barcode);
                                    }
                                    else
                                    {
                                        insCmd.ExecuteNonQuery();
                                        result.Added++;
                                        knownBarcodes.Add(barcode);
                                    }
                                }

                                // Every 200 successful rows the transaction is committed and
                                // replaced, and both commands are moved to the new one. With 450
                                // rows, commits happen after rows 200 and 400, and the last 50 are
                                // committed after the loop.
                                batch++;
                                if (batch >= 200)
                                {
                                    tx.Commit();
                                    tx.Dispose();
                                    tx = con.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                                    updCmd.Transaction = tx;
                                    insCmd.Transaction = tx;
                                    batch = 0;
                                }

                                // Progress is reported every 25 processed rows and on the last
                                // index. For a total of 60, the reports are 25, 50 and 60.
                                if (onProgress != null && ((i + 1) % 25 == 0 || i + 1 == total))
                                    onProgress(i + 1, total);
                            }
                            catch (Exception exRow)
                            {
                                // A failing row is counted, and the import continues in the same
                                // transaction. Only the first 15 messages go into ErrorLog, using
                                // the raw barcode before it is trimmed.
                                result.Errors++;
                                if (result.Errors <= 15)
                                    result.ErrorLog += (r.Barcode ?? "?") + ": " + exRow.Message + "\n";
                            }
                        }

                        // The remaining batch is committed whether or not the import was
                        // cancelled.
                        if (tx != null)
                        {
                            if (result.Cancelled)
                                tx.Commit();
                            else
                                tx.Commit();
                            tx.Dispose();
                            tx = null;
                        }
                    }
                    catch
                    {
                        // A failure outside the per-row handler, such as a commit failing, rolls
                        // back only the current batch; batches already committed stay, and the
                        // exception is rethrown.
                        try { tx?.Rollback(); } catch { }
                        throw;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The same set is added to both commands so that BindBulkUpsertParams can fill either one
        /// by name. The sizes match the clamps in BulkUpsertStockImportRows.
        /// </summary>
        private static void AddBulkUpsertParams(System.Data.SqlServerCe.SqlCeCommand cmd)
        {
            cmd.Parameters.Add("@BARCODE", System.Data.SqlDbType.NVarChar, 25);
            cmd.Parameters.Add("@NAME", System.Data.SqlDbType.NVarChar, 100);
            cmd.Parameters.Add("@CATID", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@SUBCATID", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@BRANDID", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@UNITID", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@QUANTITY", System.Data.SqlDbType.Float);
            cmd.Parameters.Add("@SALESPRICE", System.Data.SqlDbType.Float);
            cmd.Parameters.Add("@BUYINGPRICE", System.Data.SqlDbType.Float);
            cmd.Parameters.Add("@KDV", System.Data.SqlDbType.Float);
            cmd.Parameters.Add("@UPDATEDDATE", System.Data.SqlDbType.DateTime);
        }

        private static void BindBulkUpsertParams(System.Data.SqlServerCe.SqlCeCommand cmd, string barcode, string name, StockImportRow r)
        {
            cmd.Parameters["@BARCODE"].Value = barcode;
            cmd.Parameters["@NAME"].Value = name;
            cmd.Parameters["@CATID"].Value = r.CatId;
            cmd.Parameters["@SUBCATID"].Value = r.SubCatId;
            cmd.Parameters["@BRANDID"].Value = r.BrandId;
            cmd.Parameters["@UNITID"].Value = r.UnitId;
            cmd.Parameters["@QUANTITY"].Value = r.Quantity;
            cmd.Parameters["@SALESPRICE"].Value = r.SalesPrice;
            cmd.Parameters["@BUYINGPRICE"].Value = r.BuyingPrice;
            cmd.Parameters["@KDV"].Value = r.Kdv;
            // Each command call reads the clock itself, so every row gets its own timestamp.
            cmd.Parameters["@UPDATEDDATE"].Value = DateTime.Now;
        }

        /// <summary>
        /// Null or empty input gives "" and longer text is cut. For example, ClampLen("ABCDEF", 4)
        /// returns "ABCD".
        /// </summary>
        private static string ClampLen(string s, int max)
        {
            if (string.IsNullOrEmpty(s))
                return "";
            return s.Length <= max ? s : s.Substring(0, max);
        }

        /// <summary>
        /// Stok ve fiyat değerlerini sıfırlar.
        /// </summary>
        public bool ResetStockDatabase(string shangisi)
        {
            // shangisi "0" resets quantities, "1" resets sales prices and "2" resets both. Any
            // other value still takes the backup, commits an empty transaction and returns true.
            if (DataServiceFactory.UseRemote)
            {
                TerminalGuard.ThrowIfTerminal("Stok sıfırlama.");
                return false;
            }

            // The backup label includes shangisi, and a failed backup aborts before the database
            // is touched.
            if (!DatabaseSafety.TryBackupStockDatabase("ResetStock_" + shangisi))
            {
                Logger.Error("ResetStockDatabase", "SDF yedeği alınamadı; sıfırlama iptal.");
                return false;
            }

            // The user ID is looked up before the connection opens and is written into every
            // history row inserted below.
            int accountUserId = GetValidUserIdForAccountHistoryInsert();
            using (var con = new System.Data.SqlServerCe.SqlCeConnection(FileProps.ConnString))
            {
                con.Open();
                System.Data.SqlServerCe.SqlCeTransaction tx = null;
                // Run reads tx when it is called, so commands created after BeginTransaction join
                // that transaction.
                void Run(string sql)
                {
                    using (var c = new System.Data.SqlServerCe.SqlCeCommand(sql, con, tx))
                        c.ExecuteNonQuery();
                }

                try
                {
                    tx = con.BeginTransaction();
                    if (shangisi == "0" || shangisi == "2")
                    {
                        // The current nonzero quantities are copied into value history before they
                        // are zeroed; in the reverse order there would be nothing to record.
                        Run("INSERT INTO BARCODEVALUEHISTORY SELECT BARCODE,getdate(), '6', QUANTITY, '0',"
                            + "'" + accountUserId + "'"
                            + " FROM BARCODEDIMENSION where QUANTITY != 0");
                        Run("UPDATE BARCODEDIMENSION SET QUANTITY = 0");
                    }
                    if (shangisi == "1" || shangisi == "2")
                    {
                        Run("INSERT INTO BARCODEVALUEHISTORY SELECT BARCODE,getdate(), '13', SALESPRICE, '0',"
                            + "'" + accountUserId + "'"
                            + " FROM BARCODEDIMENSION where SALESPRICE != 0");
                        Run("UPDATE BARCODEDIMENSION SET SALESPRICE = 0");
                    }
                    // Both resets commit together. On any failure everything is rolled back, the
                    // full exception is logged and false is returned.
                    tx.Commit();
                }
                catch (Exception ex)
                {
                    try { tx?.Rollback(); } catch { }
                    Logger.Error("ResetStockDatabase", ex.ToString());
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Tüm ürünleri sıler.
        /// </summary>
        public bool DeleteAllProductsFromStockDatabase()
        {
            if (!KdvRatesAccess.CanManage)
            {
                Logger.Error("DeleteAllProductsFromStockDatabase", "Yetkisiz deneme.");
                return false;
            }

            if (!DatabaseSafety.TryBackupStockDatabase("DeleteAllProducts"))
            {
                Logger.Error("DeleteAllProductsFromStockDatabase", "SDF yedeği alınamadı; işlem iptal.");
                return false;
            }

            using (var con = new System.Data.SqlServerCe.SqlCeConnection(FileProps.ConnString))
            {
                con.Open();
                System.Data.SqlServerCe.SqlCeTransaction tx = null;
                void Run(string sql)
                {
                    using (var c = new System.Data.SqlServerCe.SqlCeCommand(sql, con, tx))
                        c.ExecuteNonQuery();
                }

                try
                {
                    tx = con.BeginTransaction();
                    // Sales and deleted-sales rows are removed entirely, and the history and match
                    // tables are cleared before BARCODEDIMENSION itself.
                    Run("DELETE FROM SALESFACT");
                    Run("DELETE FROM DELETEDSALESFACT");
                    // The same three barcodes are kept in every product-related table, which is
                    // what the log message below refers to.
                    Run("DELETE FROM BARCODEVALUEHISTORY WHERE BARCODE NOT IN ('%İ', '-İ', '%M')");
                    Run("DELETE FROM BARCODETEXTHISTORY WHERE OLDBARCODE NOT IN ('%İ', '-İ', '%M')");
                    Run("DELETE FROM BARCODEMATCHOCTOPUS WHERE BARCODE NOT IN ('%İ', '-İ', '%M')");
                    Run("DELETE FROM BARCODEDIMENSION WHERE BARCODE NOT IN ('%İ', '-İ', '%M')");
                    tx.Commit();
                    // Setting tx to null after the commit keeps the catch handler from calling
                    // Rollback on a transaction that has already committed.
                    tx = null;
                    Logger.Info("DeleteAllProductsFromStockDatabase", "Tüm ürünler silindi (MUHTELİF ve İSKONTO korundu); satış geçmişi sıfırlandı.");
                    // A failure to disable the auto-seed is logged on its own, and the method
                    // still returns true because the purge has already been committed.
                    try { RestaurantSeedHelper.DisableAutoSeedAfterPurge(); }
                    catch (Exception exSeed) { Logger.Error("DeleteAllProductsFromStockDatabase.DisableSeed", exSeed.Message); }
                    return true;
                }
                catch (Exception ex)
                {
                    try { tx?.Rollback(); } catch { }
                    Logger.Error("DeleteAllProductsFromStockDatabase", ex.Message);
                    return false;
                }
                finally { try { con.Close(); } catch { } }
            }
        }

        /// <summary>
        /// Tüm kategorileri siler.
        /// </summary>
        public bool DeleteAllCategoriesFromStockDatabase()
        {
            if (!KdvRatesAccess.CanManage)
            {
                Logger.Error("DeleteAllCategoriesFromStockDatabase", "Yetkisiz deneme.");
                return false;
            }

            if (!DatabaseSafety.TryBackupStockDatabase("DeleteAllCategories"))
            {
                Logger.Error("DeleteAllCategoriesFromStockDatabase", "SDF yedeği alınamadı; işlem iptal.");
                return false;
            }

            try
            {
                using (var db = new StockDatabaseEntities())
                {
                    // The empty-named subcategory is looked up only after this call; if none
                    // exists even then, the throw below makes the method log the error and return
                    // false.
                    EnsureEmptyCategoryRefs(db);

                    // A non-deleted empty-named subcategory is preferred; otherwise a deleted one
                    // is used, and it is revived further down.
                    var emptySub = db.SUBCATDIMENSION.FirstOrDefault(x => x.NAME == "" && !x.DELETED)
                        ?? db.SUBCATDIMENSION.FirstOrDefault(x => x.NAME == "");
                    if (emptySub == null)
                        throw new InvalidOperationException("Boş alt kategori kaydı oluşturulamadı.");

                    int emptyCatId = emptySub.CATID;
                    int emptySubId = emptySub.SUBCATID;

                    // Products in any other category are moved to the empty category and its
                    // subcategory. Products already in that category keep their current SUBCATID.
                    foreach (var item in db.BARCODEDIMENSION.Where(x => x.CATID != emptyCatId).ToList())
                    {
                        item.CATID = emptyCatId;
                        item.SUBCATID = emptySubId;
                    }

                    // Every other subcategory and category is soft-deleted, so nothing is
                    // physically removed.
                    foreach (var subcat in db.SUBCATDIMENSION.Where(x => x.SUBCATID != emptySubId).ToList())
                        subcat.DELETED = true;

                    foreach (var cat in db.CATDIMENSION.Where(x => x.CATID != emptyCatId).ToList())
                        cat.DELETED = true;

                    // The empty category is revived only if a row with that ID exists.
                    var emptyCat = db.CATDIMENSION.FirstOrDefault(x => x.CATID == emptyCatId);
                    if (emptyCat != null)
                        emptyCat.DELETED = false;

                    emptySub.DELETED = false;

                    // One SaveChanges applies the moves, the soft deletes and the revivals
                    // together.
                    db.SaveChanges();
                }

                try
                {
                    // The restaurant menu filter is cleared only after the save succeeds, and any
                    // failure here is ignored.
                    MelsaFen.utils.Restaurant.RestaurantMenuFilter.SaveEnabledCategoryIds(
                        new List<int>());
                }
                catch { }

                Logger.Info("DeleteAllCategoriesFromStockDatabase", "Tüm kategoriler soft-delete edildi.");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("DeleteAllCategoriesFromStockDatabase", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Tüm alt kategorileri siler.
        /// </summary>
        public bool DeleteAllSubCategoriesFromStockDatabase()
        {
            if (!KdvRatesAccess.CanManage)
            {
                Logger.Error("DeleteAllSubCategoriesFromStockDatabase", "Yetkisiz deneme.");
                return false;
            }

            if (!DatabaseSafety.TryBackupStockDatabase("DeleteAllSubCategories"))
            {
                Logger.Error("DeleteAllSubCategoriesFromStockDatabase", "SDF yedeği alınamadı; işlem iptal.");
                return false;
            }

            try
            {
                using (var db = new StockDatabaseEntities())
                {
                    EnsureEmptyCategoryRefs(db);

                    var emptySub = db.SUBCATDIMENSION.FirstOrDefault(x => x.NAME == "" && !x.DELETED)
                        ?? db.SUBCATDIMENSION.FirstOrDefault(x => x.NAME == "");
                    if (emptySub == null)
                        throw new InvalidOperationException("Boş alt kategori kaydı oluşturulamadı.");

                    var emptySubId = emptySub.SUBCATID;

                    // Only SUBCATID is changed, so products keep their CATID and categories stay
                    // untouched.
                    foreach (var item in db.BARCODEDIMENSION.Where(x => x.SUBCATID != emptySubId).ToList())
                        item.SUBCATID = emptySubId;

                    foreach (var subcat in db.SUBCATDIMENSION.Where(x => x.SUBCATID != emptySubId).ToList())
                        subcat.DELETED = true;

                    // The chosen empty subcategory is revived even if it was the deleted fallback.
                    emptySub.DELETED = false;
                    db.SaveChanges();
                }
                Logger.Info("DeleteAllSubCategoriesFromStockDatabase", "Tüm alt kategoriler soft-delete edildi.");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("DeleteAllSubCategoriesFromStockDatabase", ex.Message);
                return false;
            }
        }
    }
}
