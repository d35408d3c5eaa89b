/*
 * Adds and soft-deletes brands, units and subcategories, renames a subcategory, and reverses a
 * whole sales receipt. Each public operation first checks DataServiceFactory.UseRemote and, when
 * it is set, hands the call to RemoteDbClient and returns. Otherwise it works on the local SQL CE
 * store through Entity Framework contexts or raw SqlCeCommands. Deletes do not remove dimension
 * rows: they re-point barcodes to an empty-named fallback row and set DELETED. Reversing a sale
 * restores stock, archives the lines and clears payment and account records in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelsaFen.Data.utils;
using MelsaFen.DataAccess;
using MelsaFen.Model;
using System.Data.Entity;
using System.Data.SqlServerCe;
using MelsaFen.Props;
using MelsaFen.utils;
using MireVik;
using Newtonsoft.Json;
using System.Data.Entity.Migrations;
using MelsaFen.Business;

namespace MelsaFen
{
    public partial class DBOperations
    {
        /// <summary>
        /// Inserts a brand under the trimmed name; a null name becomes an empty string. The name is
        /// not checked for emptiness or duplicates.
        /// </summary>
        public void AddBrand(string brandname)
        {
            if (DataServiceFactory.UseRemote)
            {
                RemoteDbClient.AddBrand(brandname);
                return;
            }
            string name = (brandname ?? "").Trim();
            // Called before the first insert and again after a duplicate-key failure. The retry
            // inserts once more with a fresh context, so a second failure of any kind propagates
            // to the caller.
            SqlCeIdentityHelper.EnsureNextIdentity(FileProps.ConnString, "BRANDDIMENSION", "BRANDID");
            try
            {
                using (var stockDatabaseEntities = new StockDatabaseEntities())
                {
                    var o = new BRANDDIMENSION();
                    o.NAME = name;
                    o.DELETED = false;
                    stockDatabaseEntities.BRANDDIMENSION.Add(o);
                    stockDatabaseEntities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Only duplicate-key errors are retried; any other exception is rethrown
                // unchanged.
                if (!SqlCeIdentityHelper.IsDuplicateKeyException(ex)) throw;
                SqlCeIdentityHelper.EnsureNextIdentity(FileProps.ConnString, "BRANDDIMENSION", "BRANDID");
                // A new context is used because the failed one still tracks the rejected entity,
                // which SaveChanges would try to insert again.
                using (var stockDatabaseEntities = new StockDatabaseEntities())
                {
                    var o = new BRANDDIMENSION();
                    o.NAME = name;
                    o.DELETED = false;
                    stockDatabaseEntities.BRANDDIMENSION.Add(o);
                    stockDatabaseEntities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Looks the unit up by trimmed name first and falls back to the id only when no name
        /// matches. A name match wins even when a different id is passed. Lookups ignore DELETED,
        /// so an already deleted unit can be found and processed again.
        /// </summary>
        public void DeleteUnit(string name, int unit)
        {
            if (DataServiceFactory.UseRemote)
            {
                RemoteDbClient.DeleteUnit(name, unit);
                return;
            }
            using (var x = new StockDatabaseEntities())
            {
                string unitName = (name ?? "").Trim();
                var u = x.UNITDIMENSION.FirstOrDefault(a => a.NAME == unitName);
                if (u == null)
                    u = x.UNITDIMENSION.FirstOrDefault(a => a.UNITID == unit);
                if (u == null) throw new InvalidOperationException("Birim bulunamadı: '" + unitName + "'");
                // Fallback (Boş birim) bul veya yoksa oluştur
                var unknown = x.UNITDIMENSION.FirstOrDefault(f => f.NAME == "" && !f.DELETED)
                           ?? x.UNITDIMENSION.FirstOrDefault(f => f.NAME == "");
                if (unknown == null)
                {
                    unknown = new UNITDIMENSION { NAME = "", DELETED = false };
                    x.UNITDIMENSION.Add(unknown);
                    // Saved straight away so the new fallback row gets its UNITID before the
                    // barcodes are re-pointed to it.
                    x.SaveChanges();
                }
                // ToList loads the matching barcodes first, so each row is changed in memory and
                // written by the single SaveChanges below.
                foreach (var y in x.BARCODEDIMENSION.Where(b => b.UNITID == u.UNITID).ToList())
                    y.UNITID = unknown.UNITID;
                // The unit row is kept and only flagged, so existing references to its id still
                // resolve.
                u.DELETED = true;
                x.SaveChanges();
            }
        }

        /// <summary>
        /// Follows the same pattern as DeleteUnit for brands: name match first, then id, then
        /// re-point barcodes to the empty-named brand, then soft-delete.
        /// </summary>
        public void DeleteBrand(string name, int brand)
        {
            if (DataServiceFactory.UseRemote)
            {
                RemoteDbClient.DeleteBrand(name, brand);
                return;
            }
            using (var x = new StockDatabaseEntities())
            {
                string brandName = (name ?? "").Trim();
                var b = x.BRANDDIMENSION.FirstOrDefault(a => a.NAME == brandName);
                if (b == null)
                    b = x.BRANDDIMENSION.FirstOrDefault(a => a.BRANDID == brand);
                if (b == null) throw new InvalidOperationException("Marka bulunamadı: '" + brandName + "'");
                var unknown = x.BRANDDIMENSION.FirstOrDefault(f => f.NAME == "" && !f.DELETED)
                           ?? x.BRANDDIMENSION.FirstOrDefault(f => f.NAME == "");
                if (unknown == null)
                {
                    unknown = new BRANDDIMENSION { NAME = "", DELETED = false };
                    x.BRANDDIMENSION.Add(unknown);
                    x.SaveChanges();
                }
                // Every barcode of the found brand moves to the fallback brand; the brand's other
                // columns are left as they are.
                foreach (var y in x.BARCODEDIMENSION.Where(c => c.BRANDID == b.BRANDID).ToList())
                    y.BRANDID = unknown.BRANDID;
                b.DELETED = true;
                x.SaveChanges();
            }
        }

        /// <summary>
        /// Renames the non-deleted subcategory whose name is oldname. Both names are trimmed, and a
        /// null name becomes an empty string.
        /// </summary>
        public void EditSubCatName(string name, string oldname) {
            if (DataServiceFactory.UseRemote) {
                RemoteDbClient.EditSubCatName(name, oldname);
                return;
            }
            string newName = (name ?? "").Trim();
            string oldKey = (oldname ?? "").Trim();
            using (var stockDatabaseEntities = new StockDatabaseEntities())
            {
                // An exact match is tried in the database first. Only when none is found are all
                // non-deleted rows loaded and compared in memory, trimmed and case-insensitively.
                // For example, oldname "kablo" finds a stored " Kablo ".
                var subcatdimension = stockDatabaseEntities.SUBCATDIMENSION
                    .FirstOrDefault(x => x.DELETED == false && x.NAME == oldKey)
                    ?? stockDatabaseEntities.SUBCATDIMENSION
                        .Where(x => x.DELETED == false)
                        .ToList()
                        .FirstOrDefault(x => x.NAME != null && string.Equals(x.NAME.Trim(), oldKey, StringComparison.OrdinalIgnoreCase));
                if (subcatdimension == null)
                    throw new InvalidOperationException("Alt kategori bulunamadı: '" + oldKey + "'");
                subcatdimension.NAME = newName;
                subcatdimension.DELETED = false;
                stockDatabaseEntities.SaveChanges();
            }
        }

        /// <summary>
        /// Adds all given rows in one SaveChanges, with no remote check, no trimming and no
        /// identity handling.
        /// </summary>
        public void UploadSubCat(List<SUBCATDIMENSION> blist)
        {
            using (StockDatabaseEntities e2 = new StockDatabaseEntities())
            {
                e2.SUBCATDIMENSION.AddRange(blist);
                e2.SaveChanges();
            }
        }

        /// <summary>
        /// Inserts a subcategory under catid using the clamped name. It throws ArgumentException
        /// when the clamped name is empty. Duplicate-key failures are retried once, as in AddBrand.
        /// </summary>
        public void AddSubCat(string subcatname, int catid)
        {
            if (DataServiceFactory.UseRemote)
            {
                RemoteDbClient.AddSubCat(subcatname, catid);
                return;
            }
            string subcatnameClean = ClampSubCatDimensionName(subcatname ?? "");
            if (subcatnameClean.Length == 0)
                throw new ArgumentException("Alt kategori adı boş olamaz.", nameof(subcatname));
            SqlCeIdentityHelper.EnsureNextIdentity(FileProps.ConnString, "SUBCATDIMENSION", "SUBCATID");
            try
            {
                using (var stockDatabaseEntities = new StockDatabaseEntities())
                {
                    var s = new SUBCATDIMENSION();
                    s.CATID = catid;
                    s.NAME = subcatnameClean;
                    s.DELETED = false;
                    stockDatabaseEntities.SUBCATDIMENSION.Add(s);
                    stockDatabaseEntities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                if (!SqlCeIdentityHelper.IsDuplicateKeyException(ex)) throw;
                SqlCeIdentityHelper.EnsureNextIdentity(FileProps.ConnString, "SUBCATDIMENSION", "SUBCATID");
                using (var stockDatabaseEntities = new StockDatabaseEntities())
                {
                    var s = new SUBCATDIMENSION();
                    s.CATID = catid;
                    s.NAME = subcatnameClean;
                    s.DELETED = false;
                    stockDatabaseEntities.SUBCATDIMENSION.Add(s);
                    stockDatabaseEntities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Returns false when no subcategory is found, or when it is the last non-deleted
        /// subcategory of its category. Returns true after moving its barcodes and setting DELETED.
        /// </summary>
        public bool DeleteSubCat(string subcatname, int subcatid)
        {
            if (DataServiceFactory.UseRemote)
            {
                return RemoteDbClient.DeleteSubCat(subcatname, subcatid);
            }
            using (var x = new StockDatabaseEntities())
            {
                // The name is compared exactly, without trimming and without a DELETED filter; the
                // id is used only when no name matches.
                var s = x.SUBCATDIMENSION.FirstOrDefault(c => c.NAME == subcatname) ?? x.SUBCATDIMENSION.FirstOrDefault(a => a.SUBCATID == subcatid);
                if (s == null)
                {
                    return false;
                }
                else if (x.SUBCATDIMENSION.Where(c => c.CATID == s.CATID).Where(t => t.DELETED == false).Count() <= 1)
                {
                    return false;
                }
                EnsureEmptyCategoryRefs(x);
                // The fallback pair is the empty-named category and, within it, the empty-named
                // subcategory. Barcodes move to both, so their CATID and SUBCATID stay consistent.
                var unknowcatdimension = x.CATDIMENSION.Where(c => c.NAME == "").FirstOrDefault();
                var unknownsbcatdimension = x.SUBCATDIMENSION.Where(c => c.NAME == "" && c.CATID == unknowcatdimension.CATID).FirstOrDefault();
                // Barcodes are selected by the id of the row that was found, s.SUBCATID.
                int foundSubCatId = s.SUBCATID;
                List<BARCODEDIMENSION> barcodedimensions = x.BARCODEDIMENSION.Where(c => c.SUBCATID == foundSubCatId).ToList();
                if (barcodedimensions.Count > 0)
                {
                    // Throws only when there are barcodes to move and no fallback to move them to.
                    // An empty subcategory is deleted even when no fallback exists.
                    if (unknownsbcatdimension == null || unknowcatdimension == null)
                    {
                        throw new InvalidOperationException("Bu alt kategoride ürünler bulunuyor ve taşınacak 'Boş' kategori/alt kategori yok. Lütfen önce ürünleri taşıyın.");
                    }
                    foreach (BARCODEDIMENSION barcode in barcodedimensions)
                    {
                        barcode.SUBCATID = unknownsbcatdimension.SUBCATID;
                        barcode.CATID = unknowcatdimension.CATID;
                    }
                }
                s.DELETED = true;
                x.SaveChanges();
                return true;

            }
        }

        /// <summary>
        /// ToList runs the query inside the using block, so the rows are loaded before the context
        /// is disposed.
        /// </summary>
        public List<SALESFACT> getProductsWithTransactionId(long transactionid)
        {
            using (var x = new StockDatabaseEntities())
            {
                return x.SALESFACT.Where(c => c.TRANSACTIONID == transactionid).ToList();
            }
        }

        /// <summary>
        /// Rejects ids of zero or less. In remote mode, an exception is turned into errorMessage
        /// and a false result. Otherwise it delegates to the local method, which repeats the id
        /// check because it is public too.
        /// </summary>
        public bool DeleteSalesTransaction(long transactionId, out string errorMessage)
        {
            errorMessage = null;
            if (transactionId <= 0)
            {
                errorMessage = "Geçersiz fiş numarası.";
                return false;
            }
            if (DataServiceFactory.UseRemote)
            {
                try
                {
                    RemoteDbClient.DeleteSalesTransaction(transactionId);
                    return true;
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    MelsaFen.Business.Logger.Error("DeleteSalesTransaction.Remote", ex.ToString());
                    return false;
                }
            }
            return DeleteSalesTransactionLocal(transactionId, out errorMessage);
        }

        /// <summary>
        /// Reverses one receipt inside a single SqlCe transaction. It reads the lines, archives
        /// each to DELETEDSALESFACT and adds its quantity back to stock. It then deletes
        /// PAYMENTHISTORY rows, flags ACCOUNTHISTORY rows and finally deletes the SALESFACT rows.
        /// Any escaping exception leaves the transaction uncommitted and is reported through
        /// errorMessage with a false result.
        /// </summary>
        public bool DeleteSalesTransactionLocal(long transactionId, out string errorMessage)
        {
            errorMessage = null;
            if (transactionId <= 0)
            {
                errorMessage = "Geçersiz fiş numarası.";
                return false;
            }
            try
            {
                using (var conn = new SqlCeConnection(FileProps.ConnString))
                {
                    conn.Open();
                    using (var trx = conn.BeginTransaction())
                    {
                        // 1. Fişteki satırları topla
                        var rows = new List<Tuple<string, DateTime, double, double, double, double>>();
                        // All lines are read into memory and the reader is closed before any other
                        // command runs on the same connection and transaction.
                        using (var cmdSel = new SqlCeCommand("SELECT BARCODE, TIMESTAMP, QUANTITY, SALESPRICE, BUYINGPRICE, KDV FROM SALESFACT WHERE TRANSACTIONID = @tid", conn, trx))
                        {
                            cmdSel.Parameters.AddWithValue("@tid", transactionId);
                            using (var r = cmdSel.ExecuteReader())
                            {
                                while (r.Read())
                                {
                                    // NULL columns become defaults: an empty barcode, the current
                                    // time, or 0. A line with a NULL quantity therefore restores
                                    // no stock.
                                    rows.Add(Tuple.Create(
                                        r.IsDBNull(0) ? "" : r.GetString(0),
                                        r.IsDBNull(1) ? DateTime.Now : r.GetDateTime(1),
                                        r.IsDBNull(2) ? 0.0 : Convert.ToDouble(r.GetValue(2)),
                                        r.IsDBNull(3) ? 0.0 : Convert.ToDouble(r.GetValue(3)),
                                        r.IsDBNull(4) ? 0.0 : Convert.ToDouble(r.GetValue(4)),
                                        r.IsDBNull(5) ? 0.0 : Convert.ToDouble(r.GetValue(5))));
                                }
                            }
                        }
                        // Returning here disposes the transaction without committing it, so
                        // nothing is changed.
                        if (rows.Count == 0)
                        {
                            errorMessage = "Bu fişe ait satış kaydı bulunamadı.";
                            return false;
                        }

                        // 2. Her satırı DELETEDSALESFACT'e kopyala + stoğa geri ekle (BARCODEDIMENSION.QUANTITY += saleQty)
                        foreach (var row in rows)
                        {
                            string bc = (row.Item1 ?? "").Trim();
                            // Lines with a blank barcode are neither archived nor restocked, yet
                            // step 5 still deletes them.
                            if (bc.Length == 0) continue;

                            using (var cmdIns = new SqlCeCommand("INSERT INTO DELETEDSALESFACT (TRANSACTIONID, BARCODE, TIMESTAMP, QUANTITY, SALESPRICE, BUYINGPRICE, KDV, USERID) VALUES (@tid, @bc, @ts, @qty, @sp, @bp, @kdv, @uid)", conn, trx))
                            {
                                cmdIns.Parameters.AddWithValue("@tid", transactionId);
                                cmdIns.Parameters.AddWithValue("@bc", row.Item1 ?? "");
                                cmdIns.Parameters.AddWithValue("@ts", row.Item2);
                                cmdIns.Parameters.AddWithValue("@qty", row.Item3);
                                cmdIns.Parameters.AddWithValue("@sp", row.Item4);
                                cmdIns.Parameters.AddWithValue("@bp", row.Item5);
                                cmdIns.Parameters.AddWithValue("@kdv", row.Item6);
                                cmdIns.Parameters.AddWithValue("@uid", activeUser);
                                // An archive insert failure is only logged. The loop goes on to
                                // restock that line, and the deletion can still commit without the
                                // archive row.
                                try { cmdIns.ExecuteNonQuery(); }
                                catch (Exception exDel) { MelsaFen.Business.Logger.Error("DeleteSalesTransaction.Archive", exDel.Message); }
                            }

                            // Stock rows match the trimmed sale barcode exactly, with one or two
                            // trailing spaces, or when their own trimmed value equals it. For
                            // example, sale barcode "869 " becomes "869" and matches a stock row
                            // stored as "869  ". A sold quantity of 3 then raises stock from 10 to
                            // 13. Every matching row is incremented.
                            using (var cmdUpd = new SqlCeCommand("UPDATE BARCODEDIMENSION SET QUANTITY = QUANTITY + @q, UPDATEDDATE = @ud WHERE BARCODE = @p0 OR BARCODE = @p1 OR BARCODE = @p2 OR LTRIM(RTRIM(BARCODE)) = @p3", conn, trx))
                            {
                                cmdUpd.Parameters.AddWithValue("@q", row.Item3);
                                cmdUpd.Parameters.AddWithValue("@ud", DateTime.Now);
                                cmdUpd.Parameters.AddWithValue("@p0", bc);
                                cmdUpd.Parameters.AddWithValue("@p1", bc + " ");
                                cmdUpd.Parameters.AddWithValue("@p2", bc + "  ");
                                cmdUpd.Parameters.AddWithValue("@p3", bc);
                                cmdUpd.ExecuteNonQuery();
                            }
                        }

                        // 3. Ödeme geçmişini temizle (PAYMENTHISTORY)
                        using (var cmdPay = new SqlCeCommand("DELETE FROM PAYMENTHISTORY WHERE TRANSACTIONID = @tid", conn, trx))
                        {
                            cmdPay.Parameters.AddWithValue("@tid", transactionId);
                            cmdPay.ExecuteNonQuery();
                        }

                        // 4. Cari hareketini soft-delete (ACCOUNTHISTORY)
                        using (var cmdAcc = new SqlCeCommand("UPDATE ACCOUNTHISTORY SET DELETED = 1, USERID = @uid WHERE TRANSACTIONID = @tid AND (DELETED = 0 OR DELETED IS NULL)", conn, trx))
                        {
                            // Records the active user as the one who deleted each flagged account
                            // entry.
                            cmdAcc.Parameters.AddWithValue("@uid", activeUser);
                            cmdAcc.Parameters.AddWithValue("@tid", transactionId);
                            // A failure marking account entries is logged and rethrown, so the
                            // transaction is not committed. Rows
                            // already marked deleted, or with a NULL flag set before, are only
                            // updated when DELETED is 0 or NULL.
                            try { cmdAcc.ExecuteNonQuery(); }
                            catch (Exception exAcc) { MelsaFen.Business.Logger.Error("DeleteSalesTransaction.Account", exAcc.Message); throw; }
                        }

                        // 5. Son olarak SALESFACT satırlarını sil
                        using (var cmdDel = new SqlCeCommand("DELETE FROM SALESFACT WHERE TRANSACTIONID = @tid", conn, trx))
                        {
                            // Runs last, after the archive and stock steps have read and used
                            // these lines.
                            cmdDel.Parameters.AddWithValue("@tid", transactionId);
                            cmdDel.ExecuteNonQuery();
                        }

                        // Commits the stock, archive, payment, account and sales changes together;
                        // nothing is kept if any step before this throws.
                        trx.Commit();
                    }
                }
                // Written only after a successful commit.
                MelsaFen.Business.Logger.Info("DeleteSalesTransaction", "Silindi TRANSACTIONID=" + transactionId + " user=" + activeUser);
                return true;
            }
            catch (Exception ex)
            {
                // Connection, command and commit failures all end here, with the exception message
                // returned to the caller and the full text logged.
                errorMessage = ex.Message;
                MelsaFen.Business.Logger.Error("DeleteSalesTransaction", ex.ToString());
                return false;
            }
        }
    }
}
