/*
 * Records product changes and sales in the local stock database. Product edits are compared field
 * by field, and each difference becomes a history row with a numeric type code; numeric changes
 * also stamp the product's UPDATEDDATE. A sale is written one line at a time, each in its own SQL
 * Server Compact transaction, with a retry on lock timeouts. Payments are written after all sale
 * lines succeed. When DataServiceFactory.UseRemote is set, the whole sale goes to the remote
 * service instead. Separate methods also store deleted sale lines and add users, with activeUser
 * stamped on history, sale and deleted-sale rows.
 */
using System;
using System.Windows;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ClosedXML.Excel;
using System.Data.SqlServerCe;
using MelsaFen.Data.utils;
using MelsaFen.Business;
using MelsaFen.Data;
using MelsaFen.DataAccess;
using MelsaFen.Model;
using MelsaFen.Model.Api.Response;
using MelsaFen.Props;
using MelsaFen.utils;


namespace MelsaFen
{
    /// <summary>
    /// Veritabaný iþlemlerini burdan yapýyoruz.
    /// </summary>
    public partial class DBOperations
    {
        /// <summary>
        /// Kullanýcýnýn veritabanýnda ürünleri son güncellediði zaman gösteriliyor...
        /// </summary>
        /// <param name="newproduct"></param>
        /// <param name="oldproduct"></param>
        /// <param name="salesPriceType"></param>
        public void UpdateProductsServer(GetUpdateProductListResponse newproduct, BARCODEDIMENSION oldproduct, short salesPriceType = 13)
        {
            // One context is used for the whole method, so both history rows and any UPDATEDDATE
            // change are saved together by the single SaveChanges at the end; if nothing differs,
            // SaveChanges has nothing to write.
            using (var db = new StockDatabaseEntities())
            {
                // A single timestamp is shared by both history rows and the product's UPDATEDDATE,
                // so entries from one update line up exactly.
                DateTime dt = DateTime.Now;

                oldproduct.UPDATEDDATE = DateTime.Now;

                if (newproduct.SALESPRICE != oldproduct.SALESPRICE)
                {
                    // A sales price change is logged under salesPriceType, which defaults to 13
                    // when the caller passes nothing.
                    BARCODEVALUEHISTORY update = new BARCODEVALUEHISTORY();
                    update.BARCODE = (newproduct.BARCODE != null) ? oldproduct.BARCODE : newproduct.BARCODE;
                    update.DATE = dt;
                    update.TYPE = salesPriceType;
                    update.OLDVALUE = oldproduct.SALESPRICE;
                    update.NEWVALUE = newproduct.SALESPRICE;
                    update.USERID = activeUser;
                    db.BARCODEVALUEHISTORY.Add(update);

                    // SingleOrDefault returns null when no product has this barcode, and the stamp
                    // is then skipped; it throws if more than one row matches.
                    BARCODEDIMENSION bar = db.BARCODEDIMENSION.Where(x => x.BARCODE == newproduct.BARCODE).SingleOrDefault();

                    if (bar != null)
                    {
                        bar.UPDATEDDATE = dt;
                    }
                }

                if (newproduct.BUYINGPRICE != oldproduct.BUYINGPRICE)
                {
                    // A buying price change is always logged under type 20, whatever
                    // salesPriceType is.
                    BARCODEVALUEHISTORY update = new BARCODEVALUEHISTORY();
                    update.BARCODE = (newproduct.BARCODE != null) ? oldproduct.BARCODE : newproduct.BARCODE;
                    update.DATE = dt;
                    update.TYPE = 20;
                    update.OLDVALUE = oldproduct.BUYINGPRICE;
                    update.NEWVALUE = newproduct.BUYINGPRICE;
                    update.USERID = activeUser;
                    db.BARCODEVALUEHISTORY.Add(update);


                    BARCODEDIMENSION bar = db.BARCODEDIMENSION.Where(x => x.BARCODE == newproduct.BARCODE).SingleOrDefault();

                    if (bar != null)
                    {
                        bar.UPDATEDDATE = dt;
                    }
                }

                db.SaveChanges();
            }
        }

        /// <summary>
        /// Ürün güncellendiðinde ona ait geçmiþ tablolarý...
        /// type == 0 ise perakende fiyatý
        /// aksi halde toptan fiyatý
        /// </summary>
        /// <param name="oldbarcode"></param>
        /// <param name="newbarcode"></param>
        public void AddBarcodeHistroy(BARCODEDIMENSION oldbarcode, BARCODEDIMENSION newbarcode, byte type)
        {
            // One time value is used for every history row and date stamp this call writes, so a
            // multi-field edit shares one timestamp.
            var time = DateTime.Now;

            // Every insert and date update below runs on this one open connection without a
            // transaction, so rows written before a failing command stay in the table.
            using (var con = new SqlCeConnection(FileProps.ConnString))
            {
                con.Open();
                // Writes one numeric history row into BARCODEVALUEHISTORY and then stamps the
                // product's UPDATEDDATE through UpdateProductDate. Integer fields such as CATID
                // are widened to double when passed in.
                Action<string, int, double, double> UpdateHistoryList = (string barcode, int typeId, double oldValue, double newValue) =>
                {
                    using (var conUpdateHistoryList = new SqlCeCommand("INSERT INTO BARCODEVALUEHISTORY (BARCODE, DATE, TYPE, OLDVALUE, NEWVALUE, USERID) VALUES (@barcode, @date, @type, @oldVal, @newVal, @userId)", con))
                    {
                        conUpdateHistoryList.Parameters.AddWithValue("@barcode", barcode.Trim());
                        conUpdateHistoryList.Parameters.AddWithValue("@date", time);
                        conUpdateHistoryList.Parameters.AddWithValue("@type", typeId);
                        conUpdateHistoryList.Parameters.AddWithValue("@oldVal", oldValue);
                        conUpdateHistoryList.Parameters.AddWithValue("@newVal", newValue);
                        conUpdateHistoryList.Parameters.AddWithValue("@userId", activeUser);
                        conUpdateHistoryList.ExecuteNonQuery();
                    }

                    UpdateProductDate(barcode.Trim(), time, con);
                };

                // Writes a BARCODETEXTHISTORY row for barcode or name changes. NEWBARCODE always
                // comes from newbarcode, whatever barcode argument is passed. Unlike
                // UpdateHistoryList, it does not touch UPDATEDDATE.
                Action<string, int, string, string> textHistoryAction = (barcode, typeId, oldValue, newValue) => {
                    using (var conUpdateHistoryList = new SqlCeCommand(
                        "INSERT INTO BARCODETEXTHISTORY (OLDBARCODE, NEWBARCODE, DATE, TYPE, USERID, OLDNAME, NEWNAME) " +
                        "VALUES (@oldBarcode, @newBarcode, @date, @type, @userId, @oldName, @newName)", 
                        con))
                    {
                        conUpdateHistoryList.Parameters.AddWithValue("@oldBarcode", barcode.Trim());
                        conUpdateHistoryList.Parameters.AddWithValue("@newBarcode", newbarcode.BARCODE.Trim());
                        conUpdateHistoryList.Parameters.AddWithValue("@date", time);
                        conUpdateHistoryList.Parameters.AddWithValue("@type", typeId);
                        conUpdateHistoryList.Parameters.AddWithValue("@userId", activeUser);
                        
                        // Only a name change (type 2) fills the name columns, with null names
                        // stored as empty strings; a barcode change (type 1) stores DBNull in
                        // both.
                        if (typeId == 2) // Name change
                        {
                            conUpdateHistoryList.Parameters.AddWithValue("@oldName", oldValue ?? "");
                            conUpdateHistoryList.Parameters.AddWithValue("@newName", newValue ?? "");
                        }
                        else
                        {
                            conUpdateHistoryList.Parameters.AddWithValue("@oldName", DBNull.Value);
                            conUpdateHistoryList.Parameters.AddWithValue("@newName", DBNull.Value);
                        }
                        
                        conUpdateHistoryList.ExecuteNonQuery();
                    }
                };

                // Type codes used below: 1 barcode, 2 name, 3 or 14 sales price, 4 category, 5
                // subcategory, 6 or 15 quantity, 7 brand, 8 KDV, 9 or 16 buying price, 10 unit, 11
                // critical stock, and 12, 17, 18, 19 for SALESPRICE2 to SALESPRICE5.
                if (oldbarcode.BARCODE != newbarcode.BARCODE)
                {
                    // The old barcode is preferred as the key; if it is null, the new one is used,
                    // so the row still has a non-null OLDBARCODE.
                    textHistoryAction(oldbarcode.BARCODE ?? newbarcode.BARCODE, 1, null, null);
                }

                if (oldbarcode.NAME != newbarcode.NAME)
                {
                    textHistoryAction(oldbarcode.BARCODE ?? newbarcode.BARCODE, 2, oldbarcode.NAME, newbarcode.NAME);
                }

                if (oldbarcode.SALESPRICE != newbarcode.SALESPRICE)
                {
                    // A nonzero type switches the sales price code from 3 to 14. The same switch
                    // turns quantity 6 into 15 and buying price 9 into 16, so the retail and
                    // wholesale histories use separate codes.
                    byte tp = 3;
                    if (type != 0)
                    {
                        tp = 14;
                    }
                    UpdateHistoryList(newbarcode.BARCODE, tp, oldbarcode.SALESPRICE, newbarcode.SALESPRICE);
                }

                if (oldbarcode.CATID != newbarcode.CATID)
                {
                    UpdateHistoryList(newbarcode.BARCODE, 4, oldbarcode.CATID, newbarcode.CATID);
                }

                if (oldbarcode.SUBCATID != newbarcode.SUBCATID)
                {
                    UpdateHistoryList(newbarcode.BARCODE, 5, oldbarcode.SUBCATID, newbarcode.SUBCATID);
                }

                if (oldbarcode.QUANTITY != newbarcode.QUANTITY)
                {
                    byte tp = 6;
                    if (type != 0)
                    {
                        tp = 15;
                    }
                    UpdateHistoryList(newbarcode.BARCODE, tp, oldbarcode.QUANTITY, newbarcode.QUANTITY);
                }

                if (oldbarcode.BRANDID != newbarcode.BRANDID)
                {
                    UpdateHistoryList(newbarcode.BARCODE, 7, oldbarcode.BRANDID, newbarcode.BRANDID);
                }

                if (oldbarcode.KDV != newbarcode.KDV)
                {
                    UpdateHistoryList(newbarcode.BARCODE, 8, oldbarcode.KDV, newbarcode.KDV);
                }

                if (oldbarcode.BUYINGPRICE != newbarcode.BUYINGPRICE)
                {
                    byte tp = 9;
                    if (type != 0)
                    {
                        tp = 16;
                    }
                    UpdateHistoryList(newbarcode.BARCODE, tp, oldbarcode.BUYINGPRICE, newbarcode.BUYINGPRICE);
                }

                if (oldbarcode.UNITID != newbarcode.UNITID)
                {
                    UpdateHistoryList(newbarcode.BARCODE, 10, oldbarcode.UNITID, newbarcode.UNITID);
                }

                if (oldbarcode.CRITICALSTOCK != newbarcode.CRITICALSTOCK)
                {
                    UpdateHistoryList(newbarcode.BARCODE, 11, oldbarcode.CRITICALSTOCK, newbarcode.CRITICALSTOCK);
                }

                // For nullable prices, comparing null with a value counts as a change, and
                // GetValueOrDefault stores the null side as 0; for example, null to 12.5 is logged
                // as 0 → 12.5.
                if (oldbarcode.SALESPRICE2 != newbarcode.SALESPRICE2)
                {
                    UpdateHistoryList(newbarcode.BARCODE, 12, oldbarcode.SALESPRICE2.GetValueOrDefault(), newbarcode.SALESPRICE2.GetValueOrDefault());
                }

                if (oldbarcode.SALESPRICE3 != newbarcode.SALESPRICE3)
                {
                    UpdateHistoryList(newbarcode.BARCODE, 17, oldbarcode.SALESPRICE3.GetValueOrDefault(), newbarcode.SALESPRICE3.GetValueOrDefault());
                }

                if (oldbarcode.SALESPRICE4 != newbarcode.SALESPRICE4)
                {
                    UpdateHistoryList(newbarcode.BARCODE, 18, oldbarcode.SALESPRICE4.GetValueOrDefault(), newbarcode.SALESPRICE4.GetValueOrDefault());
                }

                if (oldbarcode.SALESPRICE5 != newbarcode.SALESPRICE5)
                {
                    UpdateHistoryList(newbarcode.BARCODE, 19, oldbarcode.SALESPRICE5.GetValueOrDefault(), newbarcode.SALESPRICE5.GetValueOrDefault());
                }
            }
        }

        /// <summary>
        /// Matches on the trimmed barcode, so a stored value with trailing spaces is still found;
        /// any number of matching rows is updated.
        /// </summary>
        private void UpdateProductDate(string barcode, DateTime date, SqlCeConnection con)
        {
            using (var conUpdateDate = new SqlCeCommand("UPDATE BARCODEDIMENSION SET UPDATEDDATE = @date WHERE LTRIM(RTRIM(BARCODE)) = @barcode", con))
            {
                conUpdateDate.Parameters.AddWithValue("@date", date);
                conUpdateDate.Parameters.AddWithValue("@barcode", barcode);
                conUpdateDate.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// SQL Server Compact kilit zaman aşımı hatalarını (%25090 / lock timeout) tanır.
        /// Exception zinciri içindeki mesajlar da kontrol edilir.
        /// </summary>
        private static bool IsSqlCeLockWaitException(Exception ex)
        {
            // Walks the exception and each InnerException in turn, so a lock error wrapped by
            // another exception is still recognised.
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (e is SqlCeLockTimeoutException) return true;
                string m = e.Message ?? "";
                // Without the exception type, the message must contain "lock" (in any case) and
                // also either "timeout" or "25090". A message with only "timeout" returns false.
                if (m.IndexOf("lock", StringComparison.OrdinalIgnoreCase) >= 0 && (m.IndexOf("timeout", StringComparison.OrdinalIgnoreCase) >= 0 || m.IndexOf("25090", StringComparison.Ordinal) >= 0))
                    return true;
            }
            return false;
        }

        public void AddSalesfactList(List<SALESFACT> salesfact, List<PAYMENTHISTORY> phl)
        {
            // In remote mode the sale and payments go to the service, and nothing is written
            // locally.
            if (DataServiceFactory.UseRemote)
            {
                DataServiceFactory.Current.CommitSale(salesfact, phl);
                return;
            }

            AddSalesfactListLocal(salesfact, phl);
        }

        /// <summary>Satış satırlarını ve ödeme kayıtlarını yerel veritabanına yazar.</summary>
        public void AddSalesfactListLocal(List<SALESFACT> salesfact, List<PAYMENTHISTORY> phl, bool bridgeMode = false)
        {
            // A null sale list returns at once, so payments passed with it are not written either.
            if (salesfact == null) return;

            try
            {
                // Takes the first non-null line with a positive TRANSACTIONID as the receipt id;
                // if there is none, tid stays 0 and the collision check is skipped.
                long tid = 0L;
                foreach (SALESFACT r in salesfact)
                {
                    if (r == null || r.TRANSACTIONID <= 0L) continue;
                    tid = r.TRANSACTIONID;
                    break;
                }
                // A return is written under its receipt's id on purpose (the return windows read it back from there).
                if (tid > 0L && !salesfact.Any(x => x != null && x.QUANTITY < 0))
                {
                    // If this id is already used in SALESFACT, the whole receipt moves to a fresh
                    // id so it is not merged with an earlier sale.
                    bool exists;
                    using (StockDatabaseEntities cur = new StockDatabaseEntities())
                    {
                        exists = cur.SALESFACT.Any(x => x.TRANSACTIONID == tid);
                    }
                    if (exists)
                    {
                        // Example: tid is 500 and NewTransactionIdLocal also returns 500, so it is
                        // bumped to 501. If 501 is already in SALESFACT, the loop moves on to 502.
                        // At most 20 and then 50 increments are tried, after which the last value
                        // is used as is.
                        long newTid = NewTransactionIdLocal();
                        for (int k = 0; k < 20 && newTid == tid; k++)
                            newTid = newTid + 1L;
                        int guard = 0;
                        using (StockDatabaseEntities chk = new StockDatabaseEntities())
                        {
                            while (guard < 50 && chk.SALESFACT.Any(x => x.TRANSACTIONID == newTid))
                            {
                                newTid = newTid + 1L;
                                guard++;
                            }
                        }
                        // Sale lines and payments are both moved to the new id so the payment rows
                        // still point at their receipt.
                        foreach (SALESFACT x in salesfact)
                        {
                            if (x != null) x.TRANSACTIONID = newTid;
                        }
                        if (phl != null)
                        {
                            foreach (PAYMENTHISTORY p in phl)
                            {
                                if (p != null) p.TRANSACTIONID = newTid;
                            }
                        }
                        try { Logger.Info("AddSalesfactListLocal", "TID çakışması (SALESFACT) " + tid + " → " + newTid); } catch { }
                    }
                }
            }
            catch { }

            // Each line is committed in its own transaction. If a later line fails, lines
            // committed before it stay in the database, and the remaining lines and all payments
            // are skipped by the return in the catch.
            foreach (SALESFACT s in salesfact)
            {
                s.USERID = MelsaFen.DBOperations.activeUser;
                // Normalizing before the checks below means a typed variant such as "%m" is stored
                // and matched as "%M".
                s.BARCODE = NormalizeSystemSalesBarcode(s.BARCODE);

                // Kilit zaman aşımında kısa bir beklemeden sonra tekrar dene
                bool ok = false;
                // Up to three attempts, pausing 50 ms before the second and 100 ms before the
                // third. Each attempt opens a new connection and transaction.
                for (int attempt = 0; attempt < 3 && !ok; attempt++)
                {
                    if (attempt > 0)
                    {
                        System.Threading.Thread.Sleep(50 * attempt);
                    }
                    try
                    {
                        using (SqlCeConnection con = new SqlCeConnection(FileProps.ConnString))
                        {
                            con.Open();
                            using (var tran = con.BeginTransaction())
                            {
                                try
                                {
                                    string stokBarcode = (s.BARCODE ?? "").Trim();

                                    // System button lines get a product row created when missing
                                    // and are inserted without any stock decrement.
                                    if (IsSystemSalesBarcode(stokBarcode))
                                    {
                                        EnsureSystemSalesBarcodeRow(con, tran, stokBarcode);
                                        InsertSalesFactValues(con, tran, s, stokBarcode);
                                    }
                                    else
                                    {
                                        // Finds the stored barcode whether it is exact, padded
                                        // with one or two trailing spaces, or matches after
                                        // trimming. The stored form is returned so that the insert
                                        // and stock update below use the same key as the product
                                        // row.
                                        SqlCeCommand checkCmd = new SqlCeCommand("SELECT TOP(1) BARCODE FROM BARCODEDIMENSION WHERE BARCODE = @p0 OR BARCODE = @p1 OR BARCODE = @p2 OR LTRIM(RTRIM(BARCODE)) = @p3", con, tran);
                                        checkCmd.Parameters.AddWithValue("@p0", stokBarcode);
                                        checkCmd.Parameters.AddWithValue("@p1", stokBarcode + " ");
                                        checkCmd.Parameters.AddWithValue("@p2", stokBarcode + "  ");
                                        checkCmd.Parameters.AddWithValue("@p3", stokBarcode);

                                        object dbBarcodeObj = checkCmd.ExecuteScalar();
                                        if (dbBarcodeObj == null)
                                        {
                                            // This message text is matched in the catch below to
                                            // pick the "product not found" dialog, so changing the
                                            // wording changes which branch runs.
                                            throw new Exception("Bu barkodlu ürün veritabanında bulunamadı! Lütfen ürün kartını kontrol edin. (Aranan Barkod: " + s.BARCODE + ")");
                                        }

                                        string realBarcode = dbBarcodeObj.ToString();
                                        // This call receives realBarcode by reference and may
                                        // replace it; the value left afterwards is used for both
                                        // the insert and the stock update.
                                        EnsureSingleBarcodeRowForSale(con, tran, stokBarcode, ref realBarcode);

                                        SqlCeCommand cmd = new SqlCeCommand(
                                            "INSERT INTO SALESFACT (TRANSACTIONID, BARCODE, TIMESTAMP, QUANTITY, SALESPRICE, BUYINGPRICE, KDV, USERID) " +
                                            "VALUES (@tid, @bc, @ts, @qty, @sp, @bp, @kdv, @uid)",
                                            con, tran);
                                        cmd.Parameters.AddWithValue("@tid", s.TRANSACTIONID);
                                        cmd.Parameters.AddWithValue("@bc", realBarcode);
                                        // Drops the sub-second part of the timestamp; for example,
                                        // 12:00:05.750 is stored as 12:00:05.000. System button
                                        // lines keep the full value.
                                        cmd.Parameters.AddWithValue("@ts", s.TIMESTAMP.AddTicks(-(s.TIMESTAMP.Ticks % TimeSpan.TicksPerSecond)));
                                        cmd.Parameters.AddWithValue("@qty", s.QUANTITY);
                                        cmd.Parameters.AddWithValue("@sp", s.SALESPRICE);
                                        cmd.Parameters.AddWithValue("@bp", s.BUYINGPRICE);
                                        cmd.Parameters.AddWithValue("@kdv", s.KDV);
                                        cmd.Parameters.AddWithValue("@uid", s.USERID);

                                        if (cmd.ExecuteNonQuery() == 0)
                                        {
                                            throw new Exception("Kritik Hata: Satış satırı yazılamadı. Barkod: " + stokBarcode);
                                        }

                                        // Subtracts the sold quantity from stock, so a negative
                                        // quantity (a return) adds it back; for example, stock 10
                                        // with quantity -2 becomes 12.
                                        SqlCeCommand cmdupdateqt = new SqlCeCommand(
                                            "UPDATE BARCODEDIMENSION SET QUANTITY = QUANTITY - @q, UPDATEDDATE = @ud WHERE BARCODE = @realBarcode",
                                            con, tran);
                                        cmdupdateqt.Parameters.AddWithValue("@q", s.QUANTITY);
                                        cmdupdateqt.Parameters.AddWithValue("@ud", DateTime.Now);
                                        cmdupdateqt.Parameters.AddWithValue("@realBarcode", realBarcode);
                                        int qtyRows = cmdupdateqt.ExecuteNonQuery();
                                        // Anything other than exactly one updated row throws. The
                                        // transaction is then rolled back, so the sale line
                                        // inserted above is undone too.
                                        if (qtyRows != 1)
                                        {
                                            throw new Exception("Stok güncellenemedi (etkilenen satır: " + qtyRows + "). Satış iptal edildi. Barkod: " + stokBarcode);
                                        }
                                    }
                                    tran.Commit();
                                    ok = true;
                                }
                                catch
                                {
                                    try { tran.Rollback(); } catch { }
                                    // Rethrowing lets the outer catch decide whether to retry, so
                                    // the rollback has run before any new attempt.
                                    throw; // kilit hatasında dışarıda yeni bir connection ile yeniden denenir
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A lock error on the first or second attempt retries; on the third
                        // attempt it falls through and is reported like any other error.
                        if (IsSqlCeLockWaitException(ex) && attempt < 2)
                        {
                            continue;
                        }

                        if (ex.Message.Contains("veritabanında bulunamadı"))
                        {
                            // In bridgeMode errors go to the caller instead of a dialog, and the
                            // later lines and payments are not written.
                            if (bridgeMode)
                                throw;
                            ShowDbMessage(ex.Message, "Ürün Bulunamadı", false);
                        }
                        else
                        {
                            if (bridgeMode)
                                throw;
                            string detailMsg = "Hata Mesajı: " + ex.Message + "\n";
                            detailMsg += "Hata Türü: " + ex.GetType().FullName + "\n";
                            
                            if (ex is SqlCeException)
                            {
                                foreach (SqlCeError error in ((SqlCeException)ex).Errors)
                                {
                                    // Adds each SQL Server Compact error's message, native error,
                                    // source and first three numeric parameters to the dialog
                                    // text.
                                    detailMsg += string.Format("\nSQL Error: {0} \nNativeError: {1} \nSource: {2} \nNumericParams: {3} {4} {5}",
                                        error.Message, error.NativeError, error.Source, error.NumericErrorParameters[0], error.NumericErrorParameters[1], error.NumericErrorParameters[2]);
                                }
                            }

                            detailMsg += "\n\nStack Trace:\n" + ex.StackTrace;
                            
                            ShowDbMessage("Satış Hatası (Detaylı Tanı):\n\n" + detailMsg + "\n\nBarkod: " + (s.BARCODE ?? ""), "Kritik Veritabanı Hatası", true);
                        }
                        // After reporting, the method returns, so no further lines or payments are
                        // written for this sale.
                        return;
                    }
                }
            }

            // Payments are written only after every sale line has committed, on one connection
            // without a transaction.
            if (phl != null)
            {
                try
                {
                    using (SqlCeConnection con = new SqlCeConnection(FileProps.ConnString))
                    {
                        con.Open();
                        foreach (PAYMENTHISTORY p in phl)
                        {
                            SqlCeCommand checkCmd = new SqlCeCommand("SELECT VALUE FROM PAYMENTHISTORY WHERE TRANSACTIONID = @p0 AND TYPE = @p1", con);
                            checkCmd.Parameters.AddWithValue("@p0", p.TRANSACTIONID);
                            checkCmd.Parameters.AddWithValue("@p1", p.TYPE);
                            object result = checkCmd.ExecuteScalar();

                            // When no row exists yet for this transaction and payment type, a new
                            // row is inserted; otherwise the amount is added on. For example, an
                            // existing 100 plus a new 50 gives 150.
                            if (result == null)
                            {
                                SqlCeCommand insCmd = new SqlCeCommand("INSERT INTO PAYMENTHISTORY (TRANSACTIONID, TYPE, VALUE) VALUES (@p0, @p1, @p2)", con);
                                insCmd.Parameters.AddWithValue("@p0", p.TRANSACTIONID);
                                insCmd.Parameters.AddWithValue("@p1", p.TYPE);
                                insCmd.Parameters.AddWithValue("@p2", p.VALUE);
                                insCmd.ExecuteNonQuery();
                            }
                            else
                            {
                                SqlCeCommand updCmd = new SqlCeCommand("UPDATE PAYMENTHISTORY SET VALUE = VALUE + @p2 WHERE TRANSACTIONID = @p0 AND TYPE = @p1", con);
                                updCmd.Parameters.AddWithValue("@p0", p.TRANSACTIONID);
                                updCmd.Parameters.AddWithValue("@p1", p.TYPE);
                                updCmd.Parameters.AddWithValue("@p2", p.VALUE);
                                updCmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (Exception dbex)
                {
                    // The dialog is shown even in bridgeMode, and only then is the error rethrown.
                    ShowDbMessage("Ödeme Kaydı Hatası: " + dbex.Message, "Hata", true);
                    if (bridgeMode)
                        throw;
                }
            }
        }

        /// <summary>POS sistem düðmeleri (%Ýndirim, -Ýskonto, %Muhtelif) — normal barkod ürünü sayýlmaz; satýrda yoksa bir kez eklenir.</summary>
        public static bool IsSystemSalesBarcode(string barcode)
        {
            // Null, empty or whitespace barcodes are never system buttons.
            if (string.IsNullOrWhiteSpace(barcode))
                return false;
            string n = NormalizeSystemSalesBarcode(barcode);
            // Only the three normalized codes count, so the input is normalized first and spelling
            // variants are accepted.
            return n == "%İ" || n == "-İ" || n == "%M";
        }

        /// <summary>I/i/ı/İ ve M/m varyantlarını sistem satış barkodu tiplerine eşler.</summary>
        private static string NormalizeSystemSalesBarcode(string barcode)
        {
            // Null becomes an empty string, while a whitespace-only value is returned unchanged
            // and untrimmed.
            if (string.IsNullOrWhiteSpace(barcode))
                return barcode ?? "";
            string b = barcode.Trim();
            // "-I" / ascii tire
            if (b.Length == 2 && b[0] == '-' && (b[1] == 'I' || b[1] == 'i' || b[1] == 'ı' || b[1] == 0x130 || b[1] == '1'))
                return "-İ";
            if (b.Length == 2 && b[0] == '%' && (b[1] == 'I' || b[1] == 'i' || b[1] == 'ı' || b[1] == 0x130))
                return "%İ";
            if (b.Length == 2 && b[0] == '%' && (b[1] == 'M' || b[1] == 'm'))
                return "%M";
            if (string.Equals(b, "%M", StringComparison.OrdinalIgnoreCase))
                return "%M";
            return b;
        }

        /// <summary>
        /// Creates the product row for a system button only if no row, trimmed or exact, already
        /// exists, so repeated sales do not add duplicates.
        /// </summary>
        private static void EnsureSystemSalesBarcodeRow(SqlCeConnection con, SqlCeTransaction tran, string barcode)
        {
            using (var getById = new SqlCeCommand("SELECT TOP(1) BARCODE FROM BARCODEDIMENSION WHERE BARCODE = @b OR LTRIM(RTRIM(BARCODE)) = @b", con, tran))
            {
                getById.Parameters.AddWithValue("@b", barcode);
                if (getById.ExecuteScalar() != null) return;
            }
            // "%M" gets the name MUHTELİF; both other codes get İSKONTO.
            string stockName = (barcode == "%M") ? "MUHTELİF" : "İSKONTO";
            // The placeholder row uses category, subcategory, brand and unit 1, stock 999999 and
            // sales price 1, with the other numeric fields set to 0.
            using (var ins = new SqlCeCommand("INSERT INTO BARCODEDIMENSION (BARCODE,PRODUCTCODE,NAME,CATID,SUBCATID,BRANDID,UNITID,QUANTITY,SALESPRICE,BUYINGPRICE,KDV,DELETED,YERLI,CRITICALSTOCK,QUICKSALES,UPDATEDDATE) VALUES (@BARCODE,'0',@NAME,1,1,1,1,999999,1,0,0,0,0,0,0,@UD)", con, tran))
            {
                ins.Parameters.AddWithValue("@BARCODE", barcode);
                ins.Parameters.AddWithValue("@NAME", stockName);
                ins.Parameters.AddWithValue("@UD", DateTime.Now);
                ins.ExecuteNonQuery();
            }
            // Logging is wrapped so that a logging failure cannot roll back the row just inserted.
            try
            {
                Logger.Info("EnsureSystemSalesBarcode", "Eksik sistem barkodu oluşturuldu: " + barcode);
            }
            catch { /* kayýt opsiyonel */ }
        }

        /// <summary>
        /// Inserts a system button sale line inside the caller's transaction and throws if no row
        /// was written, so the caller rolls back.
        /// </summary>
        private static void InsertSalesFactValues(SqlCeConnection con, SqlCeTransaction tran, SALESFACT s, string barcode)
        {
            using (var cmd = new SqlCeCommand("INSERT INTO SALESFACT (TRANSACTIONID, BARCODE, TIMESTAMP, QUANTITY, SALESPRICE, BUYINGPRICE, KDV, USERID) VALUES (@tid, @bc, @ts, @qty, @sp, @bp, @kdv, @uid)", con, tran))
            {
                cmd.Parameters.AddWithValue("@tid", s.TRANSACTIONID);
                cmd.Parameters.AddWithValue("@bc", barcode);
                cmd.Parameters.AddWithValue("@ts", s.TIMESTAMP);
                cmd.Parameters.AddWithValue("@qty", s.QUANTITY);
                cmd.Parameters.AddWithValue("@sp", s.SALESPRICE);
                cmd.Parameters.AddWithValue("@bp", s.BUYINGPRICE);
                cmd.Parameters.AddWithValue("@kdv", s.KDV);
                cmd.Parameters.AddWithValue("@uid", s.USERID);
                if (cmd.ExecuteNonQuery() == 0)
                    throw new Exception("Kritik Hata: Sistem satış satırı yazılamadı. Barkod: " + barcode);
            }
        }

        /// <summary>
        /// Silinmiş satışları DELETEDSALESFACT tablosuna yazar.
        /// </summary>
        public void AddDeletedSalesfactList(List<DELETEDSALESFACT> salesfact)
        {
            // All rows share one connection and no transaction, so rows inserted before a failure
            // remain stored.
            try
            {
                using (SqlCeConnection con = new SqlCeConnection(FileProps.ConnString))
                {
                    con.Open();

                    // A null list throws here; the error is logged and then rethrown.
                    foreach (DELETEDSALESFACT s in salesfact)
                    {
                        using (SqlCeCommand cmd = new SqlCeCommand(
                            "INSERT INTO DELETEDSALESFACT (TRANSACTIONID, BARCODE, TIMESTAMP, QUANTITY, SALESPRICE, BUYINGPRICE, KDV, USERID) " +
                            "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", con))
                        {
                            cmd.Parameters.AddWithValue("@p0", s.TRANSACTIONID);
                            cmd.Parameters.AddWithValue("@p1", s.BARCODE);
                            cmd.Parameters.AddWithValue("@p2", s.TIMESTAMP);
                            cmd.Parameters.AddWithValue("@p3", s.QUANTITY);
                            cmd.Parameters.AddWithValue("@p4", s.SALESPRICE);
                            cmd.Parameters.AddWithValue("@p5", s.BUYINGPRICE);
                            cmd.Parameters.AddWithValue("@p6", s.KDV);
                            // USERID is taken from activeUser rather than from each row's own user
                            // value.
                            cmd.Parameters.AddWithValue("@p7", activeUser);

                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("AddDeletedSalesfactList", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Creates a user that is not marked deleted, with the username, password and status
        /// strings stored exactly as passed.
        /// </summary>
        public void AddUsers(string username, string password, string status)
        {
            USER user = new USER();

            user.USERNAME = username;
            user.PASSWORD = password;
            user.STATUS = status;
            user.DELETED = false;

            using (var db = new StockDatabaseEntities())
            {
                db.USER.Add(user);
                db.SaveChanges();
            }
        }
    }
}
