/*
 * Writes invoices and their line items into a SQL Server Compact database and keeps the related
 * stock, order and order-provider tables up to date. Each invoice or line insert opens its own
 * connection and transaction and tries three strategies in turn. First it lets the database assign
 * the ID. Next it supplies MAX(ID)+1 under IDENTITY_INSERT. Last it supplies the same computed ID
 * as a plain column. All three attempts share one transaction, and only the one that succeeds is
 * committed. The remaining methods use an entity context or a raw reader to adjust stock cards,
 * detect duplicate invoices, read the latest barcode value history, and add or update provider and
 * order rows.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Linq;
using MelsaFen.Business;

namespace MelsaFen
{
    public partial class DBOperations
    {

        private static int InsertInvoiceRowWithIdFallbacks(string invoiceno, string serialno, int accountid, byte invoicetype,
            string waybillno, DateTime? waybilldate, double kdv, DateTime timestamp, DateTime createddate, double discount, string ettn, string tapdk)
        {
            using (SqlCeConnection con = new SqlCeConnection(Props.FileProps.ConnString))
            {
                con.Open();
                using (SqlCeTransaction tx = con.BeginTransaction())
                {
                    int newId;
                    try
                    {
                        // The first attempt leaves out the ID column so the database can assign
                        // it. If the insert is rejected, control goes to the catch and on to the
                        // explicit-ID strategies.
                        InsertInvoiceWithoutIdColumn(con, tx, invoiceno, serialno, accountid, invoicetype, waybillno, waybilldate,
                            kdv, timestamp, createddate, discount, ettn, tapdk);
                        // @@IDENTITY is read on the same connection and transaction right after
                        // the insert, so it reflects this row.
                        newId = GetLastIdentity(con, tx);
                        // When no identity was produced (0), the highest ID in the table is taken
                        // as this row's ID. For example, if MAX(ID) is 42, GetNextInvoiceId
                        // returns 43 and newId becomes 42.
                        if (newId <= 0)
                            newId = GetNextInvoiceId(con, tx) - 1;
                    }
                    catch (Exception e)
                    {
                        Logger.Info("InsertInvoice", "ID olmadan INSERT başarısız: " + e.Message);
                        try
                        {
                            // The second attempt computes MAX(ID)+1 and inserts it with
                            // IDENTITY_INSERT switched on. It runs inside the same transaction as
                            // the failed first attempt.
                            newId = InsertInvoiceWithIdentityInsertExplicitId(con, tx, invoiceno, serialno, accountid, invoicetype,
                                waybillno, waybilldate, kdv, timestamp, createddate, discount, ettn, tapdk);
                        }
                        catch (Exception e2)
                        {
                            Logger.Info("InsertInvoice", "IDENTITY_INSERT ile INSERT başarısız: " + e2.Message);
                            // The final attempt inserts the same computed ID without touching
                            // IDENTITY_INSERT. Any exception here propagates to the caller.
                            newId = InsertInvoiceExplicitIdNonIdentityTable(con, tx, invoiceno, serialno, accountid, invoicetype,
                                waybillno, waybilldate, kdv, timestamp, createddate, discount, ettn, tapdk);
                        }
                    }

                    // Commit is reached only after one of the three inserts and the ID lookup have
                    // succeeded.
                    tx.Commit();
                    return newId;
                }
            }
        }

        /// <summary>
        /// Returns MAX(ID)+1 for INVOICES, or 1 when the table is empty, because MAX then yields
        /// NULL. For example, existing IDs 1, 2 and 7 give 8. It runs inside the caller's
        /// transaction, so rows inserted earlier in that transaction are counted.
        /// </summary>
        private static int GetNextInvoiceId(SqlCeConnection con, SqlCeTransaction tx)
        {
            using (SqlCeCommand cmd = new SqlCeCommand("SELECT MAX(ID) FROM INVOICES", con, tx))
            {
                object scalar = cmd.ExecuteScalar();
                if (scalar == null || scalar == DBNull.Value)
                    return 1;
                return Convert.ToInt32(scalar, CultureInfo.InvariantCulture) + 1;
            }
        }

        private static int GetLastIdentity(SqlCeConnection con, SqlCeTransaction tx)
        {
            using (SqlCeCommand cmd = new SqlCeCommand("SELECT CAST(@@IDENTITY AS int)", con, tx))
            {
                object scalar = cmd.ExecuteScalar();
                if (scalar == null || scalar == DBNull.Value)
                    return 0;
                return Convert.ToInt32(scalar, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Binds the twelve invoice parameters shared by all three insert statements, so the names
        /// here must match those used in each SQL text. A null invoiceno becomes an empty string. A
        /// null serialno is stored as the text NULL, not as a database null. Null waybill number,
        /// waybill date, ETTN and TAPDK become DBNull.
        /// </summary>
        private static void BindInvoiceParams(SqlCeCommand cmd, string invoiceno, string serialno, int accountid,
            byte invoicetype, string waybillno, DateTime? waybilldate, double kdv, DateTime timestamp, DateTime createddate,
            double discount, string ettn, string tapdk)
        {
            cmd.Parameters.AddWithValue("@INVOICENO", invoiceno ?? "");
            cmd.Parameters.AddWithValue("@SERIALNO", serialno ?? "NULL");
            cmd.Parameters.AddWithValue("@ACCOUNTID", accountid);
            cmd.Parameters.AddWithValue("@INVOICETYPE", invoicetype);
            cmd.Parameters.AddWithValue("@WAYBILLNO", waybillno ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@WAYBILLDATE", waybilldate.HasValue ? (object)waybilldate.Value : (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@KDV", kdv);
            cmd.Parameters.AddWithValue("@TIMESTAMP", timestamp);
            cmd.Parameters.AddWithValue("@CREATEDDATE", createddate);
            cmd.Parameters.AddWithValue("@DISCOUNT", discount);
            cmd.Parameters.AddWithValue("@ETTN", ettn ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@TAPDK", tapdk ?? (object)DBNull.Value);
        }

        /// <summary>
        /// Inserts an invoice without an ID column and relies on the table to generate one. The
        /// caller reads the resulting ID afterwards.
        /// </summary>
        private static void InsertInvoiceWithoutIdColumn(SqlCeConnection con, SqlCeTransaction tx, string invoiceno, string serialno,
            int accountid, byte invoicetype, string waybillno, DateTime? waybilldate, double kdv, DateTime timestamp,
            DateTime createddate, double discount, string ettn, string tapdk)
        {
            const string sql = "INSERT INTO [INVOICES] ([INVOICENO], [SERIALNO], [ACCOUNTID], [INVOICETYPE], [WAYBILLNO], " +
                               "[WAYBILLDATE], [KDV], [TIMESTAMP], [CREATEDDATE], [DISCOUNT], [ETTN], [TAPDK]) " +
                               "VALUES (@INVOICENO, @SERIALNO, @ACCOUNTID, @INVOICETYPE, @WAYBILLNO, @WAYBILLDATE, " +
                               "@KDV, @TIMESTAMP, @CREATEDDATE, @DISCOUNT, @ETTN, @TAPDK)";
            using (SqlCeCommand cmd = new SqlCeCommand(sql, con, tx))
            {
                BindInvoiceParams(cmd, invoiceno, serialno, accountid, invoicetype, waybillno, waybilldate, kdv, timestamp,
                    createddate, discount, ettn, tapdk);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Computes the next invoice ID, enables IDENTITY_INSERT, and inserts the row with that
        /// explicit ID. It returns the ID it used.
        /// </summary>
        private static int InsertInvoiceWithIdentityInsertExplicitId(SqlCeConnection con, SqlCeTransaction tx, string invoiceno,
            string serialno, int accountid, byte invoicetype, string waybillno, DateTime? waybilldate, double kdv,
            DateTime timestamp, DateTime createddate, double discount, string ettn, string tapdk)
        {
            // The ID is read before IDENTITY_INSERT is enabled, inside the same transaction as the
            // insert.
            int nextId = GetNextInvoiceId(con, tx);
            using (SqlCeCommand setOn = new SqlCeCommand("SET IDENTITY_INSERT [INVOICES] ON", con, tx))
                setOn.ExecuteNonQuery();
            // The try/finally switches IDENTITY_INSERT back off even when the insert throws. If
            // SET ... ON itself throws, the try is never entered and OFF is not sent.
            try
            {
                const string sql = "INSERT INTO [INVOICES] ([ID], [INVOICENO], [SERIALNO], [ACCOUNTID], [INVOICETYPE], [WAYBILLNO], " +
                                   "[WAYBILLDATE], [KDV], [TIMESTAMP], [CREATEDDATE], [DISCOUNT], [ETTN], [TAPDK]) " +
                                   "VALUES (@ID, @INVOICENO, @SERIALNO, @ACCOUNTID, @INVOICETYPE, @WAYBILLNO, @WAYBILLDATE, " +
                                   "@KDV, @TIMESTAMP, @CREATEDDATE, @DISCOUNT, @ETTN, @TAPDK)";
                using (SqlCeCommand cmd = new SqlCeCommand(sql, con, tx))
                {
                    cmd.Parameters.AddWithValue("@ID", nextId);
                    BindInvoiceParams(cmd, invoiceno, serialno, accountid, invoicetype, waybillno, waybilldate, kdv, timestamp,
                        createddate, discount, ettn, tapdk);
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                // An exception thrown by this OFF statement would replace any exception from the
                // insert.
                using (SqlCeCommand setOff = new SqlCeCommand("SET IDENTITY_INSERT [INVOICES] OFF", con, tx))
                    setOff.ExecuteNonQuery();
            }

            return nextId;
        }

        /// <summary>
        /// Supplies the computed MAX(ID)+1 as an ordinary column value without changing
        /// IDENTITY_INSERT. It returns that ID.
        /// </summary>
        private static int InsertInvoiceExplicitIdNonIdentityTable(SqlCeConnection con, SqlCeTransaction tx, string invoiceno,
            string serialno, int accountid, byte invoicetype, string waybillno, DateTime? waybilldate, double kdv, DateTime timestamp,
            DateTime createddate, double discount, string ettn, string tapdk)
        {
            int nextId = GetNextInvoiceId(con, tx);
            const string sql = "INSERT INTO [INVOICES] ([ID], [INVOICENO], [SERIALNO], [ACCOUNTID], [INVOICETYPE], [WAYBILLNO], " +
                               "[WAYBILLDATE], [KDV], [TIMESTAMP], [CREATEDDATE], [DISCOUNT], [ETTN], [TAPDK]) " +
                               "VALUES (@ID, @INVOICENO, @SERIALNO, @ACCOUNTID, @INVOICETYPE, @WAYBILLNO, @WAYBILLDATE, " +
                               "@KDV, @TIMESTAMP, @CREATEDDATE, @DISCOUNT, @ETTN, @TAPDK)";
            using (SqlCeCommand cmd = new SqlCeCommand(sql, con, tx))
            {
                cmd.Parameters.AddWithValue("@ID", nextId);
                BindInvoiceParams(cmd, invoiceno, serialno, accountid, invoicetype, waybillno, waybilldate, kdv, timestamp,
                    createddate, discount, ettn, tapdk);
                cmd.ExecuteNonQuery();
            }

            return nextId;
        }

        /// <summary>
        /// Normalises the barcode before storing the line: null becomes an empty string,
        /// surrounding whitespace is trimmed, and the result goes through ClampLen with a limit of
        /// 25. Any failure is logged in full and rethrown as InvalidOperationException. That
        /// exception carries a readable message built from FormatExceptionChain and keeps the
        /// original as its inner exception.
        /// </summary>
        public void AddInvoiceDetails(int invoiceid, string barcode, double quantity, double price, double kdv, double discount, int unitId,
          DateTime createddate)
        {
            barcode = ClampLen((barcode ?? "").Trim(), 25);
            try
            {
                InsertInvoiceDetailRowWithIdFallbacks(invoiceid, barcode, quantity, price, kdv, discount, unitId, createddate);
            }
            catch (Exception ex)
            {
                Logger.Error("AddInvoiceDetails", ex.ToString());
                throw new InvalidOperationException("Fatura satırı kaydedilemedi. " + FormatExceptionChain(ex), ex);
            }
        }

        /// <summary>
        /// Inserts one INVOICEDETAILS row using the same three-step fallback as invoices, within a
        /// single transaction. Unlike the invoice path, it does not return the new ID. If every
        /// attempt throws, the exception escapes before Commit.
        /// </summary>
        private static void InsertInvoiceDetailRowWithIdFallbacks(int invoiceid, string barcode, double quantity, double price,
            double kdv, double discount, int unitId, DateTime createddate)
        {
            using (SqlCeConnection con = new SqlCeConnection(Props.FileProps.ConnString))
            {
                con.Open();
                using (SqlCeTransaction tx = con.BeginTransaction())
                {
                    try
                    {
                        InsertInvoiceDetailWithoutIdColumn(con, tx, invoiceid, barcode, quantity, price, kdv, discount, unitId,
                            createddate);
                    }
                    catch (Exception e)
                    {
                        Logger.Info("InsertInvoiceDetail", "ID olmadan INSERT başarısız: " + e.Message);
                        try
                        {
                            InsertInvoiceDetailWithIdentityInsertExplicitId(con, tx, invoiceid, barcode, quantity, price, kdv,
                                discount, unitId, createddate);
                        }
                        catch (Exception e2)
                        {
                            Logger.Info("InsertInvoiceDetail", "IDENTITY_INSERT ile INSERT başarısız: " + e2.Message);
                            InsertInvoiceDetailExplicitIdNonIdentityTable(con, tx, invoiceid, barcode, quantity, price, kdv, discount,
                                unitId, createddate);
                        }
                    }

                    tx.Commit();
                }
            }
        }

        /// <summary>
        /// Returns MAX(ID)+1 for INVOICEDETAILS, or 1 when the table has no rows. It reads inside
        /// the caller's transaction.
        /// </summary>
        private static int GetNextInvoiceDetailId(SqlCeConnection con, SqlCeTransaction tx)
        {
            using (SqlCeCommand cmd = new SqlCeCommand("SELECT MAX(ID) FROM INVOICEDETAILS", con, tx))
            {
                object scalar = cmd.ExecuteScalar();
                if (scalar == null || scalar == DBNull.Value)
                    return 1;
                return Convert.ToInt32(scalar, CultureInfo.InvariantCulture) + 1;
            }
        }

        /// <summary>
        /// Binds the eight detail parameters used by all three detail inserts. The price argument
        /// is written to the BUYINGPRICE column. A null barcode becomes an empty string, and every
        /// other value is bound as given.
        /// </summary>
        private static void BindInvoiceDetailParams(SqlCeCommand cmd, int invoiceid, string barcode, double quantity, double price,
            double kdv, double discount, int unitId, DateTime createddate)
        {
            cmd.Parameters.AddWithValue("@INVOICEID", invoiceid);
            cmd.Parameters.AddWithValue("@BARCODE", barcode ?? "");
            cmd.Parameters.AddWithValue("@QUANTITY", quantity);
            cmd.Parameters.AddWithValue("@BUYINGPRICE", price);
            cmd.Parameters.AddWithValue("@UNITID", unitId);
            cmd.Parameters.AddWithValue("@CREATEDDATE", createddate);
            cmd.Parameters.AddWithValue("@DISCOUNT", discount);
            cmd.Parameters.AddWithValue("@KDV", kdv);
        }

        /// <summary>
        /// Inserts a detail row and leaves ID generation to the table.
        /// </summary>
        private static void InsertInvoiceDetailWithoutIdColumn(SqlCeConnection con, SqlCeTransaction tx, int invoiceid, string barcode,
            double quantity, double price, double kdv, double discount, int unitId, DateTime createddate)
        {
            const string sql = "INSERT INTO [INVOICEDETAILS] ([INVOICEID], [BARCODE], [QUANTITY], [BUYINGPRICE], [UNITID], [CREATEDDATE], [DISCOUNT], [KDV]) " +
                               "VALUES (@INVOICEID, @BARCODE, @QUANTITY, @BUYINGPRICE, @UNITID, @CREATEDDATE, @DISCOUNT, @KDV)";
            using (SqlCeCommand cmd = new SqlCeCommand(sql, con, tx))
            {
                BindInvoiceDetailParams(cmd, invoiceid, barcode, quantity, price, kdv, discount, unitId, createddate);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts a detail row with a computed explicit ID while IDENTITY_INSERT is on. The
        /// finally block turns IDENTITY_INSERT off again whether or not the insert succeeds.
        /// </summary>
        private static void InsertInvoiceDetailWithIdentityInsertExplicitId(SqlCeConnection con, SqlCeTransaction tx, int invoiceid,
            string barcode, double quantity, double price, double kdv, double discount, int unitId, DateTime createddate)
        {
            int nextId = GetNextInvoiceDetailId(con, tx);
            using (SqlCeCommand setOn = new SqlCeCommand("SET IDENTITY_INSERT [INVOICEDETAILS] ON", con, tx))
                setOn.ExecuteNonQuery();
            try
            {
                const string sql = "INSERT INTO [INVOICEDETAILS] ([ID], [INVOICEID], [BARCODE], [QUANTITY], [BUYINGPRICE], [UNITID], [CREATEDDATE], [DISCOUNT], [KDV]) " +
                                   "VALUES (@ID, @INVOICEID, @BARCODE, @QUANTITY, @BUYINGPRICE, @UNITID, @CREATEDDATE, @DISCOUNT, @KDV)";
                using (SqlCeCommand cmd = new SqlCeCommand(sql, con, tx))
                {
                    cmd.Parameters.AddWithValue("@ID", nextId);
                    BindInvoiceDetailParams(cmd, invoiceid, barcode, quantity, price, kdv, discount, unitId, createddate);
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                using (SqlCeCommand setOff = new SqlCeCommand("SET IDENTITY_INSERT [INVOICEDETAILS] OFF", con, tx))
                    setOff.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts a detail row with a computed explicit ID as a plain column value.
        /// IDENTITY_INSERT is not changed.
        /// </summary>
        private static void InsertInvoiceDetailExplicitIdNonIdentityTable(SqlCeConnection con, SqlCeTransaction tx, int invoiceid,
            string barcode, double quantity, double price, double kdv, double discount, int unitId, DateTime createddate)
        {
            int nextId = GetNextInvoiceDetailId(con, tx);
            const string sql = "INSERT INTO [INVOICEDETAILS] ([ID], [INVOICEID], [BARCODE], [QUANTITY], [BUYINGPRICE], [UNITID], [CREATEDDATE], [DISCOUNT], [KDV]) " +
                               "VALUES (@ID, @INVOICEID, @BARCODE, @QUANTITY, @BUYINGPRICE, @UNITID, @CREATEDDATE, @DISCOUNT, @KDV)";
            using (SqlCeCommand cmd = new SqlCeCommand(sql, con, tx))
            {
                cmd.Parameters.AddWithValue("@ID", nextId);
                BindInvoiceDetailParams(cmd, invoiceid, barcode, quantity, price, kdv, discount, unitId, createddate);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates a stock card from a purchase. It replaces the buying price and KDV, adds
        /// quantity to the current stock, and changes the sales price only when one is given.
        /// Throws InvalidOperationException when no card matches the trimmed barcode.
        /// </summary>
        public void UpdateBarcodeBuyingSalesPriceAndQuantity(string barcode, double buying, double? sales, double quantity, double kdv)
        {
            using (MelsaFen.Data.utils.StockDatabaseEntities ctx = new MelsaFen.Data.utils.StockDatabaseEntities())
            {
                string key = (barcode ?? "").Trim();
                // Tries an exact match first. Failing that, it loads every card whose barcode
                // starts with the key and compares trimmed values in memory, so a stored "123   "
                // matches the key "123".
                var b = ctx.BARCODEDIMENSION.FirstOrDefault(x => x.BARCODE == key)
                        ?? ctx.BARCODEDIMENSION.Where(x => x.BARCODE.StartsWith(key)).ToList()
                               .FirstOrDefault(x => x.BARCODE != null && x.BARCODE.Trim() == key);
                if (b == null)
                    throw new InvalidOperationException("Ürün bulunamadı (barkod: " + key + "). Stok kartı güncellenemedi.");
                b.BUYINGPRICE = buying;
                // Quantity is added, not assigned, so a purchase of 5 on a card holding 10 leaves
                // 15.
                b.QUANTITY += quantity;
                b.KDV = kdv;
                if (sales.HasValue)
                    b.SALESPRICE = Convert.ToDouble(sales);
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Adds quantity to a stock card's stock; a negative value lowers it. When the remote data
        /// service is active, the whole call goes to RemoteDbClient and nothing is written locally.
        /// </summary>
        public void UpdateQuantity(string barcode, double quantity)
        {
            if (DataAccess.DataServiceFactory.UseRemote)
            {
                DataAccess.RemoteDbClient.UpdateQuantity(barcode, quantity);
                return;
            }
            using (MelsaFen.Data.utils.StockDatabaseEntities ctx = new MelsaFen.Data.utils.StockDatabaseEntities())
            {
                // This path matches the barcode exactly, without trimming, and First throws when
                // no card matches.
                ctx.BARCODEDIMENSION.Where(x => x.BARCODE == barcode).First().QUANTITY += quantity;
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Reports whether an invoice already exists for the account. Purchase invoices must also
        /// match the waybill number. Sales invoices match on invoice number and account only. Any
        /// other invoice type returns false without a query.
        /// </summary>
        public bool InvoiceAlreadyExistCheck(string invoiceno, string waybillno, int companyid, int invoicetype)
        {
            bool exist = false;
            using (MelsaFen.Data.utils.StockDatabaseEntities ctx = new MelsaFen.Data.utils.StockDatabaseEntities())
            {
                if (invoicetype == (byte)Business.Enums.InvoiceType.Purchase)
                {
                    int result = ctx.INVOICES.Count(x => x.INVOICENO == invoiceno && x.ACCOUNTID == companyid && x.WAYBILLNO == waybillno);
                    if (result > 0)
                        exist = true;
                }
                else if (invoicetype == (byte)Business.Enums.InvoiceType.Sales)
                {
                    int result = ctx.INVOICES.Count(x => x.INVOICENO == invoiceno && x.ACCOUNTID == companyid);
                    if (result > 0)
                        exist = true;
                }
            }
            return exist;
        }

        /// <summary>
        /// Returns the first ORDERPROVIDER row, or null when the table is empty. There is no ORDER
        /// BY, so if several rows exist, which one comes back is not fixed.
        /// </summary>
        public MelsaFen.Data.utils.ORDERPROVIDER GetOrderProviderInfo()
        {
            using (MelsaFen.Data.utils.StockDatabaseEntities c = new MelsaFen.Data.utils.StockDatabaseEntities())
                return c.ORDERPROVIDER.FirstOrDefault();
        }

        /// <summary>
        /// Inserts a new provider row with the given shop ID and name. No check for an existing row
        /// is made here.
        /// </summary>
        public void AddOrderProviderInfo(string shopId, string name)
        {
            using (MelsaFen.Data.utils.StockDatabaseEntities c = new MelsaFen.Data.utils.StockDatabaseEntities())
            {
                c.ORDERPROVIDER.Add(new MelsaFen.Data.utils.ORDERPROVIDER { SHOPID = shopId, NAME = name });
                c.SaveChanges();
            }
        }

        /// <summary>
        /// Adds a provider only when no row has this shop ID. When one already exists, nothing is
        /// written and its name is left as it is. The add runs in its own context, not in the one
        /// opened here.
        /// </summary>
        public void UpdateOrderProviderInfo(string shopId, string name)
        {
            using (MelsaFen.Data.utils.StockDatabaseEntities c = new MelsaFen.Data.utils.StockDatabaseEntities())
            {
                var o = c.ORDERPROVIDER.Where(x => x.SHOPID == shopId).FirstOrDefault();
                if (o == null)
                    AddOrderProviderInfo(shopId, name);
            }
        }

        /// <summary>
        /// Adds all given barcode entities and saves them in one SaveChanges. Any exception is
        /// logged by message only and not rethrown, so the caller returns normally either way.
        /// </summary>
        public void ProviderBulkProductBarcodeAdd(List<MelsaFen.Data.utils.ORDERPROVIDERBARCODES> blist)
        {
            try
            {
                using (MelsaFen.Data.utils.StockDatabaseEntities c = new MelsaFen.Data.utils.StockDatabaseEntities())
                {
                    c.ORDERPROVIDERBARCODES.AddRange(blist);
                    c.SaveChanges();
                }
            }
            catch (Exception err)
            {
                Logger.Error("ProviderBulkProductBarcodeAdd", err.Message);
            }
        }

        /// <summary>
        /// Sets a product's AUTOPRICEUPDATE flag to the int value of UpdateSalesPrice.Update or
        /// DontUpdate. If no product has this ID, FirstOrDefault yields null. The resulting
        /// exception is caught and logged like any save error.
        /// </summary>
        public void ProviderProductAutoPriceUpdate(string productId, bool autoPriceUpdate)
        {
            try
            {
                using (MelsaFen.Data.utils.StockDatabaseEntities c = new MelsaFen.Data.utils.StockDatabaseEntities())
                {
                    c.ORDERPROVIDERPRODUCTS.Where(x => x.PRODUCTID == productId).FirstOrDefault().AUTOPRICEUPDATE = autoPriceUpdate ? (int)Business.Enums.UpdateSalesPrice.Update : (int)Business.Enums.UpdateSalesPrice.DontUpdate;
                    c.SaveChanges();
                }
            }
            catch (Exception err)
            {
                Logger.Error("ProviderProductAutoPriceUpdate", err.Message);
            }
        }

        /// <summary>
        /// Materialises the whole ORDERPROVIDERPRODUCTS table before the context is disposed.
        /// </summary>
        public List<MelsaFen.Data.utils.ORDERPROVIDERPRODUCTS> ProviderAllProductGet()
        {
            using (MelsaFen.Data.utils.StockDatabaseEntities c = new MelsaFen.Data.utils.StockDatabaseEntities())
                return c.ORDERPROVIDERPRODUCTS.ToList();
        }

        /// <summary>
        /// Materialises the whole ORDERPROVIDERBARCODES table before the context is disposed.
        /// </summary>
        public List<MelsaFen.Data.utils.ORDERPROVIDERBARCODES> ProviderAllProductBarcodes()
        {
            using (MelsaFen.Data.utils.StockDatabaseEntities c = new MelsaFen.Data.utils.StockDatabaseEntities())
                return c.ORDERPROVIDERBARCODES.ToList();
        }

        /// <summary>
        /// Returns, for each barcode, the history rows at that barcode's most recent DATE among the
        /// rows passing the filter built by createEnumValues. Grouping collapses duplicate rows
        /// with the same barcode, type, new value and date.
        /// </summary>
        public List<MelsaFen.Data.utils.BARCODEVALUEHISTORY> FindActiveBarcode()
        {
            string updateListString = Business.DBOperationHelper.createEnumValues<Business.Enums.UpdateSalesPrice>();
            SqlCeConnection con = new SqlCeConnection(Props.FileProps.ConnString);
            // The same filter text is spliced into both the inner MAX(DATE) subquery and the outer
            // query. This lets the latest date be chosen from filtered rows and the joined rows be
            // filtered again.
            SqlCeCommand cmd = new SqlCeCommand("select T1.BARCODE as BARCODE,T1.TYPE TYPE, NEWVALUE, T2.DATE as DATE from " +
           "[BARCODEVALUEHISTORY] as T1 inner join( select max(DATE) as DATE, BARCODE from [BARCODEVALUEHISTORY] WHERE "
           + updateListString + "  group by BARCODE) as T2 on T1.DATE = T2.DATE and T1.BARCODE = T2.BARCODE WHERE "
           + updateListString + "  group by T1.BARCODE,T1.TYPE,NEWVALUE,T2.DATE", con);
            con.Open();

            SqlCeDataReader s = cmd.ExecuteReader();
            List<MelsaFen.Data.utils.BARCODEVALUEHISTORY> barcodeHistoryList = new List<MelsaFen.Data.utils.BARCODEVALUEHISTORY>();
            while (s.Read())
            {
                // DATE and NEWVALUE are converted through their string form. TYPE is unboxed
                // directly to short, so the column's runtime type must be Int16 or the cast
                // throws.
                barcodeHistoryList.Add(new MelsaFen.Data.utils.BARCODEVALUEHISTORY
                {
                    BARCODE = s["BARCODE"].ToString(),
                    DATE = Convert.ToDateTime(s["DATE"].ToString()),
                    TYPE = (short)s["TYPE"],
                    NEWVALUE = Convert.ToDouble(s["NEWVALUE"].ToString())
                });
            }
            con.Close();
            return barcodeHistoryList;
        }

        /// <summary>
        /// Looks up a non-deleted card by trimmed barcode and stamps only its UPDATEDDATE with the
        /// current time. No other property of the passed object is copied. Returns false when no
        /// card matches, because nothing is saved.
        /// </summary>
        public bool UpdateProduct(MelsaFen.Data.utils.BARCODEDIMENSION barcode)
        {
            using (MelsaFen.Data.utils.StockDatabaseEntities d = new MelsaFen.Data.utils.StockDatabaseEntities())
            {
                var product = d.BARCODEDIMENSION.Where(x => x.BARCODE.Trim() == barcode.BARCODE.Trim() && x.DELETED == false).FirstOrDefault();
                if (product != null)
                    product.UPDATEDDATE = DateTime.Now;
                return d.SaveChanges() > 0;
            }
        }

        public bool UpdateOrderStatus(int providerId, string orderId, short status)
        {
            using (MelsaFen.Data.utils.StockDatabaseEntities c = new MelsaFen.Data.utils.StockDatabaseEntities())
            {
                // First throws when no order matches both the provider and the order ID.
                var order = c.ORDER.Where(x => x.PROVIDERID == providerId && x.ORDERID == orderId).First();
                order.DELIVERYSTATUS = status;
                order.UPDATEDATE = DateTime.Now;
                // True when at least one row was written. The status and timestamp change normally
                // ensures that.
                return c.SaveChanges() > 0;
            }
        }

        /// <summary>
        /// Adds the given order entity in a fresh context. Returns true when the save wrote at
        /// least one row.
        /// </summary>
        public bool AddNewOrder(MelsaFen.Data.utils.ORDER orderToInsert)
        {
            using (MelsaFen.Data.utils.StockDatabaseEntities ent = new MelsaFen.Data.utils.StockDatabaseEntities())
            {
                ent.ORDER.Add(orderToInsert);
                return ent.SaveChanges() > 0;
            }
        }


    }
}
