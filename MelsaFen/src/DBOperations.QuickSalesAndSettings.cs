/*
 * Merges duplicate barcode rows during a sale, creates lookup indexes, runs one-off SQL, wipes
 * transaction data, edits sale lines, and reads and writes quick-sales, favorite, log and settings
 * values. EnsureSingleBarcodeRowForSale works on the caller's connection and transaction, so its
 * deletes and merges commit or roll back together with the sale. The settings getters read through
 * GetSetting and store defaults through AddSetting, which passes everything to UpdateSetting.
 * UpdateSetting sends payment keys to PosPaymentSettings, cuts other values to 150 characters,
 * then writes either through RemoteDbClient or the local entity context. The quick-sales and
 * delete-setting methods check DataServiceFactory.UseRemote in the same way before falling back to
 * their Local variants.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Windows;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.DataAccess;
using MelsaFen.Props;
using MelsaFen.utils;

namespace MelsaFen
{
    public partial class DBOperations
    {
        /// <summary>
        /// Ayni barkoddan birden fazla satir varsa satisa girerken kullanilir.
        /// Stok toplanir.
        /// </summary>
        private static void EnsureSingleBarcodeRowForSale(SqlCeConnection con, SqlCeTransaction tran, string searchBarcode, ref string realBarcode)
        {
            // Null becomes empty and surrounding spaces are dropped. An empty search leaves
            // realBarcode as passed in and touches no rows.
            string search = (searchBarcode ?? "").Trim();
            if (search.Length == 0)
                return;

            var matches = new List<Tuple<string, double>>();
            // Matches the exact barcode, the barcode padded with one or two trailing spaces, and
            // any row whose trimmed value equals it, so spellings like "123", "123 " and " 123"
            // are gathered together.
            using (var cmd = new SqlCeCommand(
                "SELECT BARCODE, QUANTITY FROM BARCODEDIMENSION WHERE BARCODE = @p0 OR BARCODE = @p1 OR BARCODE = @p2 OR LTRIM(RTRIM(BARCODE)) = @p3",
                con, tran))
            {
                cmd.Parameters.AddWithValue("@p0", search);
                cmd.Parameters.AddWithValue("@p1", search + " ");
                cmd.Parameters.AddWithValue("@p2", search + "  ");
                cmd.Parameters.AddWithValue("@p3", search);
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        // Rows with a null barcode are skipped, and a null quantity counts as zero
                        // stock.
                        if (r.IsDBNull(0)) continue;
                        string bc = r.GetString(0);
                        double q = r.IsDBNull(1) ? 0 : Convert.ToDouble(r.GetValue(1));
                        matches.Add(Tuple.Create(bc, q));
                    }
                }
            }

            // No rows are changed here. With no match realBarcode keeps its input value; with one
            // match it takes the stored spelling (for example "123 " for a search of "123"), so
            // the caller uses the exact key.
            if (matches.Count <= 1)
            {
                if (matches.Count == 1)
                    realBarcode = matches[0].Item1;
                return;
            }

            // Sums the stock of all variants. For example, rows "123"=5 and "123 "=3 give 8, which
            // becomes the quantity of the surviving row.
            double total = 0;
            foreach (var t in matches)
                total += t.Item2;

            // Prefers a row already spelled exactly like the trimmed search; otherwise the first
            // row the reader returned is kept.
            string keep = null;
            foreach (var t in matches)
            {
                if (string.Equals(t.Item1, search, StringComparison.Ordinal))
                {
                    keep = t.Item1;
                    break;
                }
            }
            if (keep == null)
                keep = matches[0].Item1;

            // Deletes every other spelling by its exact stored value. Rows spelled the same as
            // keep are passed over here and are handled by the count check below.
            foreach (var t in matches)
            {
                if (string.Equals(t.Item1, keep, StringComparison.Ordinal)) continue;
                using (var del = new SqlCeCommand("DELETE FROM BARCODEDIMENSION WHERE BARCODE = @bc", con, tran))
                {
                    del.Parameters.AddWithValue("@bc", t.Item1);
                    del.ExecuteNonQuery();
                }
            }

            // Renames the kept spelling to the trimmed search and gives it the summed stock. The
            // WHERE matches every row spelled like keep, so identical duplicates all receive the
            // total.
            using (var upd = new SqlCeCommand(
                "UPDATE BARCODEDIMENSION SET BARCODE = @keep, QUANTITY = @qty, UPDATEDDATE = @ud WHERE BARCODE = @old",
                con, tran))
            {
                upd.Parameters.AddWithValue("@keep", search);
                upd.Parameters.AddWithValue("@qty", total);
                upd.Parameters.AddWithValue("@ud", DateTime.Now);
                upd.Parameters.AddWithValue("@old", keep);
                upd.ExecuteNonQuery();
            }

            // If more than one row still carries the trimmed barcode, they are identical
            // duplicates, and they are collapsed into one row below.
            int rowsAfter;
            using (var q = new SqlCeCommand("SELECT COUNT(*) FROM BARCODEDIMENSION WHERE BARCODE = @bc", con, tran))
            {
                q.Parameters.AddWithValue("@bc", search);
                rowsAfter = Convert.ToInt32(q.ExecuteScalar());
            }
            if (rowsAfter > 1)
            {
                string productcode = "";
                string name = "";
                int catid = 0, subcatid = 0, brandid = 0, unitid = 0;
                double salesprice = 0, buyingprice = 0, kdv = 0;
                bool deleted = false, yerli = false;
                int critical = 10;
                int quicksales = 0;
                object updd = DateTime.Now;
                object sp2 = DBNull.Value, sp3 = DBNull.Value, sp4 = DBNull.Value, sp5 = DBNull.Value;
                // Product fields come from a single row chosen by TOP(1) with no ordering. If no
                // row is read, the defaults stay: critical stock 10, flags false, timestamp now
                // and the extra prices null.
                using (var sel = new SqlCeCommand(
                    "SELECT TOP(1) PRODUCTCODE,NAME,CATID,SUBCATID,BRANDID,UNITID,SALESPRICE,BUYINGPRICE,KDV,DELETED,YERLI,CRITICALSTOCK,QUICKSALES,UPDATEDDATE,SALESPRICE2,SALESPRICE3,SALESPRICE4,SALESPRICE5 FROM BARCODEDIMENSION WHERE BARCODE = @bc",
                    con, tran))
                {
                    sel.Parameters.AddWithValue("@bc", search);
                    using (var r = sel.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            productcode = r.IsDBNull(0) ? "" : r.GetString(0);
                            name = r.IsDBNull(1) ? "" : r.GetString(1);
                            catid = r.IsDBNull(2) ? 0 : Convert.ToInt32(r.GetValue(2));
                            subcatid = r.IsDBNull(3) ? 0 : Convert.ToInt32(r.GetValue(3));
                            brandid = r.IsDBNull(4) ? 0 : Convert.ToInt32(r.GetValue(4));
                            unitid = r.IsDBNull(5) ? 0 : Convert.ToInt32(r.GetValue(5));
                            salesprice = r.IsDBNull(6) ? 0 : Convert.ToDouble(r.GetValue(6));
                            buyingprice = r.IsDBNull(7) ? 0 : Convert.ToDouble(r.GetValue(7));
                            kdv = r.IsDBNull(8) ? 0 : Convert.ToDouble(r.GetValue(8));
                            deleted = !r.IsDBNull(9) && Convert.ToBoolean(r.GetValue(9));
                            yerli = !r.IsDBNull(10) && Convert.ToBoolean(r.GetValue(10));
                            critical = r.IsDBNull(11) ? 10 : Convert.ToInt32(r.GetValue(11));
                            quicksales = r.IsDBNull(12) ? 0 : Convert.ToInt32(r.GetValue(12));
                            if (!r.IsDBNull(13))
                                updd = r.GetValue(13);
                            if (!r.IsDBNull(14))
                                sp2 = r.GetValue(14);
                            if (!r.IsDBNull(15))
                                sp3 = r.GetValue(15);
                            if (!r.IsDBNull(16))
                                sp4 = r.GetValue(16);
                            if (!r.IsDBNull(17))
                                sp5 = r.GetValue(17);
                        }
                    }
                }
                // Removes all rows with the barcode and inserts one row with the copied fields and
                // the summed stock, so one row remains inside the transaction.
                using (var delAll = new SqlCeCommand("DELETE FROM BARCODEDIMENSION WHERE BARCODE = @bc", con, tran))
                {
                    delAll.Parameters.AddWithValue("@bc", search);
                    delAll.ExecuteNonQuery();
                }
                using (var ins = new SqlCeCommand(
                    "INSERT INTO BARCODEDIMENSION (BARCODE,PRODUCTCODE,NAME,CATID,SUBCATID,BRANDID,UNITID,QUANTITY,SALESPRICE,BUYINGPRICE,KDV,DELETED,YERLI,CRITICALSTOCK,QUICKSALES,UPDATEDDATE,SALESPRICE2,SALESPRICE3,SALESPRICE4,SALESPRICE5) VALUES (@bc,@pc,@name,@cat,@sub,@brand,@unit,@qty,@sp,@bp,@kdv,@del,@yerli,@crit,@qs,@ud,@sp2,@sp3,@sp4,@sp5)",
                    con, tran))
                {
                    ins.Parameters.AddWithValue("@bc", search);
                    ins.Parameters.AddWithValue("@pc", productcode ?? "");
                    ins.Parameters.AddWithValue("@name", name ?? "");
                    ins.Parameters.AddWithValue("@cat", catid);
                    ins.Parameters.AddWithValue("@sub", subcatid);
                    ins.Parameters.AddWithValue("@brand", brandid);
                    ins.Parameters.AddWithValue("@unit", unitid);
                    ins.Parameters.AddWithValue("@qty", total);
                    ins.Parameters.AddWithValue("@sp", salesprice);
                    ins.Parameters.AddWithValue("@bp", buyingprice);
                    ins.Parameters.AddWithValue("@kdv", kdv);
                    ins.Parameters.AddWithValue("@del", deleted);
                    ins.Parameters.AddWithValue("@yerli", yerli);
                    ins.Parameters.AddWithValue("@crit", critical);
                    ins.Parameters.AddWithValue("@qs", quicksales);
                    ins.Parameters.AddWithValue("@ud", updd ?? DateTime.Now);
                    ins.Parameters.AddWithValue("@sp2", sp2 ?? DBNull.Value);
                    ins.Parameters.AddWithValue("@sp3", sp3 ?? DBNull.Value);
                    ins.Parameters.AddWithValue("@sp4", sp4 ?? DBNull.Value);
                    ins.Parameters.AddWithValue("@sp5", sp5 ?? DBNull.Value);
                    ins.ExecuteNonQuery();
                }
            }

            // After a merge the caller sells under the trimmed barcode. The log records how many
            // rows were merged and the resulting stock through Logger.Error.
            realBarcode = search;
            Logger.Error("EnsureSingleBarcodeRowForSale",
                "Barkod birleştirildi: " + search + " (" + matches.Count + "→1, stok=" + total + ")");
        }
        public void CheckAndCreateIndexes()
        {
            // Each CREATE INDEX has its own try, so a failure on one (as when the index already
            // exists) is swallowed and the next is still attempted. Only errors outside those
            // blocks, such as opening the connection, reach the outer catch and are logged.
            try
            {
                using (SqlCeConnection con = new SqlCeConnection(MelsaFen.Props.FileProps.ConnString))
                {
                    con.Open();

                    // 1. BARCODEDIMENSION (Barkod)
                    try
                    {
                        SqlCeCommand cmd = new SqlCeCommand("CREATE INDEX [IX_BARCODEDIMENSION_BARCODE] ON [BARCODEDIMENSION] ([BARCODE]);", con);
                        cmd.ExecuteNonQuery();
                        Logger.Info("Index Created", "IX_BARCODEDIMENSION_BARCODE created successfully.");
                    }
                    catch (Exception) { } // Exists

                    // 2. SALESFACT (Timestamp)
                    try
                    {
                        SqlCeCommand cmd = new SqlCeCommand("CREATE INDEX [IX_SALESFACT_TIMESTAMP] ON [SALESFACT] ([TIMESTAMP]);", con);
                        cmd.ExecuteNonQuery();
                        Logger.Info("Index Created", "IX_SALESFACT_TIMESTAMP created successfully.");
                    }
                    catch (Exception) { } // Exists

                    // 3. SALESFACT (Barkod)
                    try
                    {
                        SqlCeCommand cmd = new SqlCeCommand("CREATE INDEX [IX_SALESFACT_BARCODE] ON [SALESFACT] ([BARCODE]);", con);
                        cmd.ExecuteNonQuery();
                        Logger.Info("Index Created", "IX_SALESFACT_BARCODE created successfully.");
                    }
                    catch (Exception) { } // Exists
                }
            }
            catch (Exception ex) { Logger.Error("CheckAndCreateIndexes", ex.Message); }
        }
        /// <summary>
        /// Runs one non-query on a new connection with at most one named parameter. An empty or
        /// null parameter name sends the query without parameters, which is how resetDatabase
        /// passes "" for unfiltered deletes. Errors are logged and shown to the user rather than
        /// rethrown, so callers carry on.
        /// </summary>
        public void executeQueryWithValue(string query, string getWithValue, object setWithValue)
        {
            try
            {
                using (SqlCeConnection con = new SqlCeConnection(FileProps.ConnString))
                {
                    SqlCeCommand cmd = new SqlCeCommand(query, con);
                    if (!string.IsNullOrEmpty(getWithValue))
                    {
                        cmd.Parameters.AddWithValue(getWithValue, setWithValue);
                    }
                    con.Open();
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The log text is the first 160 characters of the SQL plus "…", then " | " and the
                // exception message, cut to 250 characters. For example, a 300-character query
                // keeps 161 characters of SQL text before the separator.
                string sqlPart = query == null ? "" : (query.Length > 160 ? query.Substring(0, 160).Trim() + "…" : query.Trim());
                string logMsg = (string.IsNullOrEmpty(sqlPart) ? "" : sqlPart + " | ") + ex.Message;
                if (logMsg.Length > 250) logMsg = logMsg.Substring(0, 250);
                Logger.Error("executeQueryWithValue", logMsg);
                ShowDbMessage("Veritabanı işlemi tamamlanamadı.\n\n" + ex.Message, "Hata", true);
            }
        }

        public void resetDatabase(DateTime accountTime, bool stockDelete, bool AllDeleteAccount)
        {
            // A backup is attempted first. Each table is then emptied by a separate call with no
            // shared transaction, and executeQueryWithValue swallows its own errors, so one failed
            // delete does not stop the later ones.
            MelsaFen.utils.DatabaseSafety.TryBackupStockDatabase("TransferReset");
            executeQueryWithValue("DELETE FROM SALESFACT", "", "");
            executeQuery("DELETE FROM PAYMENTHISTORY");
            executeQuery("DELETE FROM INVOICEDETAILS");
            executeQuery("DELETE FROM INVOICES");
            executeQuery("DELETE FROM BARCODETEXTHISTORY");
            executeQuery("DELETE FROM BARCODEVALUEHISTORY");
            // When only older account history is removed, entries up to accountTime are deleted.
            string dateToCheck = AllDeleteAccount ? "" : "WHERE TIMESTAMP <= @ACCOUNTDATE;";
            // When AllDeleteAccount is true, the statement has no filter and no parameter is
            // bound. Otherwise @ACCOUNTDATE is bound to accountTime, and the ACCOUNTS table itself
            // is kept.
            executeQueryWithValue("DELETE FROM ACCOUNTHISTORY " + dateToCheck, AllDeleteAccount ? "" : "@ACCOUNTDATE", AllDeleteAccount ? "" : (object)accountTime);
            if (AllDeleteAccount)
            {
                executeQueryWithValue("DELETE FROM ACCOUNTS;", "", "");
            }
            executeQueryWithValue("DELETE FROM DELETEDSALESFACT;", "", "");
            executeQueryWithValue("DELETE FROM LOG;", "", "");
            // The first company's ID is logged before the COMPANY row is overwritten below.
            COMPANY oldCompany = GetAllCompany().FirstOrDefault();
            Logger.Info("Info reset database", "OLDID: " + oldCompany.ID);
            if (stockDelete)
            {
                // Zeroes stock for every barcode except the three literal barcodes listed, which
                // keep their quantity.
                executeQuery("UPDATE [BARCODEDIMENSION] SET [QUANTITY]=0 WHERE [BARCODE]<>'%İ' and [BARCODE]<>'-İ' and [BARCODE]<>'%M'");
            }
            // Has no WHERE clause, so every COMPANY row gets the same fixed literal values.
            // Registration date, license key and license id are cleared.
            executeQuery("UPDATE COMPANY set ID = '020FFA977FCCA728198668AC8CBC0FB124732BE34BD8FEAB91F64D681BB53D27', COMPANYNAME = 'FENRIRA', COMPANYADRESS = 'FENRIRA', CONTACTNAME = 'FENRIRA', CONTACTSURNAME = 'FENRIRA', CONTACTMOBILE = '1', CONTACTEMAIL = 'FENRIRA', REGISTRATIONDATE = '', LICENSEKEY = '', LICENSEID = '', INSTALLER = 'FENRIRA', COMPANYSIZE = 'FENRIRA', COMPANYTYPE = 'FENRIRA', COMPANYTURNOVER = 'FENRIRA', COMPANYTAKEAWAY = 'FENRIRA';");
        }

        /// <summary>
        /// Removes the first sale line with this barcode in the transaction and subtracts the given
        /// price from the first payment entry of that transaction. Both changes are saved in one
        /// SaveChanges call. Any exception shows a warning telling the user to delete the
        /// collection from the account screen, followed by the error text.
        /// </summary>
        public void RemoveSelectedItemSalesPage(long transactionid, string selectedBarcode, double selectedItemPrice)
        {
            try
            {
                using (var stockDataBaseEntities = new StockDatabaseEntities())
                {
                    SALESFACT salesFact = stockDataBaseEntities.SALESFACT
                        .Where(x => x.TRANSACTIONID == transactionid && x.BARCODE == selectedBarcode).FirstOrDefault();
                    PAYMENTHISTORY payment = stockDataBaseEntities.PAYMENTHISTORY.Where(x => x.TRANSACTIONID == transactionid).FirstOrDefault();
                    payment.VALUE = payment.VALUE - selectedItemPrice;
                    stockDataBaseEntities.SALESFACT.Remove(salesFact);
                    stockDataBaseEntities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                ShowDbMessage("Silmek istediğiniz tahsilatı cari ekranından silmeniz gerekmektedir." + "\n" + ex.Message, "Uyarı", false);
            }
        }

        /// <summary>
        /// True when at least one barcode text history entry with TYPE 1 lists this barcode as its
        /// new barcode.
        /// </summary>
        public bool IsProductAddedByCustomer(string barcode)
        {
            using (var stockDataBaseEntities = new StockDatabaseEntities())
            {
                return stockDataBaseEntities.BARCODETEXTHISTORY
                    .Where(x => x.NEWBARCODE == barcode && x.TYPE == 1)
                    .Count() > 0;
            }
        }
        /// <summary>
        /// Removal is stored as quick-sales index 0, set remotely or in the local file, so it has
        /// the same effect as AddQuickSalesProduct with index 0.
        /// </summary>
        public void DeleteQuickSalesProduct(string productbarcode)
        {
            if (DataServiceFactory.UseRemote)
            {
                RemoteDbClient.SetQuickSales(productbarcode, 0);
                return;
            }
            DeleteQuickSalesProductLocal(productbarcode);
        }
        public void DeleteQuickSalesProductLocal(string productbarcode)
        {
            // Both sides are trimmed before comparing, so the input " 123" clears a stored "123 ",
            // and every matching row is updated. Blank input does nothing.
            string bc = (productbarcode ?? "").Trim();
            if (bc.Length == 0) return;
            using (SqlCeConnection con = new SqlCeConnection(FileProps.ConnString))
            using (SqlCeCommand cmd = new SqlCeCommand("UPDATE BARCODEDIMENSION SET QUICKSALES = 0 WHERE LTRIM(RTRIM(BARCODE)) = @bc", con))
            {
                cmd.Parameters.AddWithValue("@bc", bc);
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// The index is stored as given in QUICKSALES, with no range check against
        /// GetQuickSalesMaxCount.
        /// </summary>
        public void AddQuickSalesProduct(string productbarcode, int index)
        {
            if (DataServiceFactory.UseRemote)
            {
                RemoteDbClient.SetQuickSales(productbarcode, index);
                return;
            }
            AddQuickSalesProductLocal(productbarcode, index);
        }
        public void AddQuickSalesProductLocal(string productbarcode, int index)
        {
            // Uses the same trimmed matching as DeleteQuickSalesProductLocal, so every spelling
            // variant of the barcode receives the index.
            string bc = (productbarcode ?? "").Trim();
            if (bc.Length == 0) return;
            using (SqlCeConnection con = new SqlCeConnection(FileProps.ConnString))
            using (SqlCeCommand cmd = new SqlCeCommand("UPDATE BARCODEDIMENSION SET QUICKSALES = @idx WHERE LTRIM(RTRIM(BARCODE)) = @bc", con))
            {
                cmd.Parameters.AddWithValue("@idx", index);
                cmd.Parameters.AddWithValue("@bc", bc);
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }
        public List<string> GetFavorites()
        {
            // Favorites live as one comma-joined barcode list in the FAVORITES_LIST setting. Empty
            // entries are dropped, so "a,,b" gives [a, b].
            string val = GetSetting("FAVORITES_LIST");
            if (string.IsNullOrEmpty(val)) return new List<string>();
            return val.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
        }
        public void AddFavorite(string barcode)
        {
            // An existing barcode writes nothing. The length check runs on the joined list
            // including the new barcode, so a refusal leaves the stored list unchanged.
            var favs = GetFavorites();
            if (!favs.Contains(barcode))
            {
                favs.Add(barcode);
                // SETTINGS.VALUE holds 150 characters; a longer list is refused rather than cut.
                if (string.Join(",", favs).Length > 150)
                    throw new InvalidOperationException("Favori listesi dolu, ürün favorilere eklenemedi.");
                UpdateSetting("FAVORITES_LIST", string.Join(",", favs));
            }
        }
        public void RemoveFavorite(string barcode)
        {
            // List.Remove drops only the first equal entry. An absent barcode just rewrites the
            // same list.
            var favs = GetFavorites();
            favs.Remove(barcode);
            UpdateSetting("FAVORITES_LIST", string.Join(",", favs));
        }
        public bool IsFavorite(string barcode)
        {
            return GetFavorites().Contains(barcode);
        }
        /// <summary>
        /// The title is trimmed and cut to 50 characters and the message to 250, and an empty
        /// message is stored as NULL. Failures are caught and written to Logger instead of being
        /// raised to the caller.
        /// </summary>
        public void AddLog(int type, string title, string message)
        {
            try
            {
                string titleOut = (title ?? "").Trim();
                if (titleOut.Length > 50) titleOut = titleOut.Substring(0, 50);
                string messageOut = (message ?? "").Trim();
                if (messageOut.Length > 250) messageOut = messageOut.Substring(0, 250);
                using (SqlCeConnection con = new SqlCeConnection(FileProps.ConnString))
                {
                    string sql = "INSERT INTO LOG ([TIMESTAMP], [TYPE], [TITLE], [MESSAGE]) VALUES (@TIMESTAMP, @TYPE, @TITLE, @MESSAGE)";
                    using (SqlCeCommand cmd = new SqlCeCommand(sql, con))
                    {
                        cmd.Parameters.AddWithValue("@TIMESTAMP", DateTime.Now);
                        cmd.Parameters.AddWithValue("@TYPE", type);
                        cmd.Parameters.AddWithValue("@TITLE", titleOut);
                        cmd.Parameters.AddWithValue("@MESSAGE", string.IsNullOrEmpty(messageOut) ? (object)DBNull.Value : messageOut);
                        con.Open();
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("AddLog", ex.ToString());
            }
        }
        public bool QuickSalesStatus()
        {
            // An empty value is treated as first use: "1" is stored and quick sales are reported
            // as on. After that, only the exact text "1" means on.
            string statusText = GetSetting("QUICKSALESSTATUS");
            if (statusText == "")
            {
                AddSetting("QUICKSALESSTATUS", "1");
                return true;
            }
            else
            {
                return statusText.Equals("1") ? true : false;
            }
        }
        public int GetQuickSalesMaxCount()
        {
            // An empty setting gives 20. A value that does not parse gives 0, because TryParse
            // writes 0 over the initial 20 when it fails; for example "abc" returns 0.
            string val = GetSetting("QUICKSALES_MAXCOUNT");
            if (string.IsNullOrEmpty(val)) return 20;
            int count = 20;
            int.TryParse(val, out count);
            return count;
        }
        public void SetQuickSalesMaxCount(int count)
        {
            // The number is stored as decimal text without a range check.
            UpdateSetting("QUICKSALES_MAXCOUNT", count.ToString());
        }
        public bool MultiSalesPriceStatus()
        {
            // Uses the same first-use pattern as QuickSalesStatus, but the stored default is "0",
            // so multiple sales prices start off.
            string statusText = GetSetting("MULTISALESPRICESTATUS");
            if (statusText == "")
            {
                AddSetting("MULTISALESPRICESTATUS", "0");
                return false;
            }
            else
            {
                return statusText.Equals("1") ? true : false;
            }
        }

        public int GetSalesPriceType()
        {
            // An empty value stores "0" and returns 0. Any other text goes through
            // Convert.ToInt32, which throws on non-numeric text.
            string type = GetSetting("SALESPRICETYPE");
            if (type == "")
            {
                AddSetting("SALESPRICETYPE", "0");
                return 0;
            }
            else
            {
                return Convert.ToInt32(type);
            }
        }
        /// <summary>
        /// Behaves as an upsert through UpdateSetting, with a null value turned into "".
        /// </summary>
        public void AddSetting(string key, string value)
        {
            UpdateSetting(key, value ?? "");
        }
        public void UpdateSetting(string key, string newvalue)
        {
            // The order of steps matters. Payment keys are sent to PosPaymentSettings before
            // truncation, so they are not cut to 150 characters; other keys are cut to 150 and
            // then written remotely or locally.
            if (string.IsNullOrEmpty(key))
                return;
            if (newvalue == null) newvalue = "";
            if (PosPaymentSettings.IsPaymentKey(key))
            {
                PosPaymentSettings.Set(key, newvalue);
                return;
            }
            if (newvalue.Length > 150)
                newvalue = newvalue.Substring(0, 150);
            if (DataServiceFactory.UseRemote)
            {
                RemoteDbClient.UpdateSetting(key, newvalue);
                return;
            }
            using (var stockDataBaseEntities = new StockDatabaseEntities())
            {
                // Tries an exact key match first, then loads all settings and matches ignoring
                // case. This way "Favorites_List" updates an existing "FAVORITES_LIST" row instead
                // of adding a second one.
                var setting = stockDataBaseEntities.SETTINGS.Where(x => x.KEY == key).FirstOrDefault();
                if (setting == null)
                {
                    setting = stockDataBaseEntities.SETTINGS.ToList()
                        .FirstOrDefault(x => string.Equals(x.KEY, key, StringComparison.OrdinalIgnoreCase));
                }
                if (setting == null)
                {
                    var newItem = new SETTINGS() { KEY = key, VALUE = newvalue };
                    stockDataBaseEntities.SETTINGS.Add(newItem);
                }
                else
                    setting.VALUE = newvalue;
                stockDataBaseEntities.SaveChanges();
            }
        }

        public void DeleteSetting(string key)
        {
            if (string.IsNullOrEmpty(key))
                return;
            // Remote mode deletes through RemoteDbClient; otherwise the local file is used.
            if (DataServiceFactory.UseRemote)
            {
                RemoteDbClient.DeleteSetting(key);
                return;
            }
            DeleteSettingLocal(key);
        }

        public void DeleteSettingLocal(string key)
        {
            if (string.IsNullOrEmpty(key))
                return;
            using (var db = new StockDatabaseEntities())
            {
                // Loads every setting into memory so the key comparison ignores case. Only the
                // first matching row is removed.
                var row = db.SETTINGS.ToList().Where(x => string.Equals(x.KEY, key, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (row != null)
                {
                    db.SETTINGS.Remove(row);
                    db.SaveChanges();
                }
            }
        }

        public static string DefaultUserDashboardFlags()
        {
            // Ten '1' characters, each turning one dashboard flag on.
            return "1111111111";
        }

        public static string NormalizeUserDashboardFlags(string raw)
        {
            // The result always has UserDashboardFlagCount characters. A position is '1' only
            // where raw has '1'; anything else, including positions past the end of raw, becomes
            // '0'. For example, "1x1" starts "101" and is padded with '0'. Null gives all '0'.
            var chars = new char[UserDashboardFlagCount];
            for (var i = 0; i < UserDashboardFlagCount; i++)
            {
                if (raw != null && i < raw.Length && raw[i] == '1') chars[i] = '1';
                else chars[i] = '0';
            }
            return new string(chars);
        }

        public string GetUserDashboardFlags(int userId)
        {
            // The key is UserDashboardSettingPrefix followed by the user id. A non-positive id or
            // an empty setting returns null, so callers can tell "never set" apart from all flags
            // off.
            if (userId <= 0) return null;
            var key = UserDashboardSettingPrefix + userId;
            var raw = (GetSetting(key) ?? "").Trim();
            if (string.IsNullOrEmpty(raw)) return null;
            return NormalizeUserDashboardFlags(raw);
        }

        public void SetUserDashboardFlags(int userId, string flags)
        {
            if (userId <= 0) return;
            // Null flags fall back to the all-'1' default before normalising, and non-positive ids
            // are ignored.
            var normalized = NormalizeUserDashboardFlags(flags ?? DefaultUserDashboardFlags());
            UpdateSetting(UserDashboardSettingPrefix + userId, normalized);
        }

        public void DeleteUserDashboardFlags(int userId)
        {
            if (userId <= 0) return;
            // Goes through DeleteSetting so the remote or local routing and the case-insensitive
            // key match apply.
            DeleteSetting(UserDashboardSettingPrefix + userId);
        }
    }
}
