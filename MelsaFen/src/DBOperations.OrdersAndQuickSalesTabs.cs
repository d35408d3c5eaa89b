/*
 * Reads and writes marketplace orders, their products, status-track rows and provider market
 * switches, each call through its own short-lived entity context disposed before returning.
 * Quick-sales tab names are kept under setting keys; in local mode they are also kept in a
 * QUICKSALESTABS table, which is the fallback source when no setting exists.
 * CorrectCustomerAccountSigns rewrites account-history signs once and records a flag so later
 * calls return early. The bulk brand and category deletes first call IsSalesFactEmpty, then
 * reassign products and delete rows inside one SqlCe transaction that is rolled back and rethrown
 * on any error.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using MelsaFen.Data.utils;
using System.Linq;
using MelsaFen.Business;

namespace MelsaFen
{
    public partial class DBOperations
    {
        #region Market & Order

        public bool AddNewOrderProduct(ORDERPRODUCT productToInsert)
        {
            // A new context per call means nothing tracked here is shared with other methods, so
            // the row is written by this SaveChanges alone.
            using (StockDatabaseEntities dbContext = new StockDatabaseEntities())
            {
                dbContext.ORDERPRODUCT.Add(productToInsert);
                // True only when SaveChanges reports at least one written row.
                return dbContext.SaveChanges() > 0;
            }

        }
        public bool AddOrderStatusTrackRecord(ORDERSTATUSTRACK statusTrack)
        {
            using (StockDatabaseEntities dbContext = new StockDatabaseEntities())
            {
                dbContext.ORDERSTATUSTRACK.Add(statusTrack);
                return dbContext.SaveChanges() > 0;
            }
        }
        public List<ORDER> GetActiveOrders()
        {


            using (StockDatabaseEntities dbContext = new StockDatabaseEntities())
            {
                // Six DELIVERYSTATUS codes count as active here; a status outside this set is not
                // returned. The list is ordered newest CREATEDATE first and has no row cap.
                return dbContext.ORDER.Where(x => x.DELIVERYSTATUS == 400 || x.DELIVERYSTATUS == 500 || x.DELIVERYSTATUS == 550 || x.DELIVERYSTATUS == 600 || x.DELIVERYSTATUS == 700 || x.DELIVERYSTATUS == 800).OrderByDescending(x => x.CREATEDATE).ToList();
            }
        }
        public List<ORDER> GetCompletedOrders(string filter = null)
        {


            using (StockDatabaseEntities dbContext = new StockDatabaseEntities())
            {
                List<ORDER> orders = null;
                if (filter == null)
                {
                    // The row count is capped at 100, newest first.
                    orders = dbContext.ORDER.Where(x => x.DELIVERYSTATUS == 900 || x.DELIVERYSTATUS == 1500 || x.DELIVERYSTATUS == 1600).OrderByDescending(x => x.CREATEDATE).Take(100).ToList();
                }
                else
                {
                    // Same status set and 100-row cap as the unfiltered branch, narrowed to orders
                    // whose customer name or confirmation id contains the filter text. For
                    // example, a filter of "123" matches a confirmation id "A1234" as well as
                    // "123".
                    orders = dbContext.ORDER.Where(x => (x.DELIVERYSTATUS == 900 || x.DELIVERYSTATUS == 1500 || x.DELIVERYSTATUS == 1600) && (x.CUSTOMER_NAME.Contains(filter) || x.CONFIRMATIONID.Contains(filter))).OrderByDescending(x => x.CREATEDATE).Take(100).ToList();
                }
                return orders;
            }
        }
        public List<ORDER> GetCancelledOrders()
        {


            using (StockDatabaseEntities dbContext = new StockDatabaseEntities())
            {
                // Statuses 1500 and 1600 are also part of GetCompletedOrders, so cancelled orders
                // appear in both lists; this query applies no ordering and no cap.
                return dbContext.ORDER.Where(x => x.DELIVERYSTATUS == 1500 || x.DELIVERYSTATUS == 1600).ToList();
            }
        }

        public List<ORDERPRODUCT> GetOrderProductsById(string orderId, int providerId)
        {
            using (StockDatabaseEntities dbContext = new StockDatabaseEntities())
            {
                // An order id is only unique together with its provider, so both values are
                // matched.
                return dbContext.ORDERPRODUCT.Where(x => x.ORDERID == orderId && x.PROVIDERID == providerId).OrderByDescending(x => x.CREATEDATE).ToList();
            }
        }
        public ORDERPRODUCT GetOrderProductById(string productId, int providerId)
        {
            using (StockDatabaseEntities dbContext = new StockDatabaseEntities())
            {
                // Matches product id and provider across all orders with no ordering, so when
                // several orders hold the same product it returns whichever row comes first, or
                // null if none matches.
                return dbContext.ORDERPRODUCT.Where(x => x.PRODUCTID == productId && x.PROVIDERID == providerId).FirstOrDefault();
            }
        }
        public ORDER GetOrderById(string orderId, int providerId)
        {
            using (StockDatabaseEntities dbContext = new StockDatabaseEntities())
            {
                // Returns null rather than throwing when no order matches the id and provider
                // pair.
                return dbContext.ORDER.Where(x => x.ORDERID == orderId && x.PROVIDERID == providerId).FirstOrDefault();
            }
        }
        public bool CheckGetirOrderById(string orderid, int providerid)
        {
            using (StockDatabaseEntities dbContext = new StockDatabaseEntities())
            {
                // The method answers whether an order with this id and provider is already stored;
                // it returns true exactly when the lookup finds a row.
                if (dbContext.ORDER.Where(x => x.ORDERID == orderid && x.PROVIDERID == providerid).FirstOrDefault() == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
        public bool CheckOrderHasStatusTrack(string orderid, int providerid, int status)
        {
            using (StockDatabaseEntities dbContext = new StockDatabaseEntities())
            {
                // True when a status-track row already exists for this order, provider and status,
                // so a caller can check this before calling AddOrderStatusTrackRecord.
                if (dbContext.ORDERSTATUSTRACK.Where(x => x.ORDERID == orderid && x.PROVIDERID == providerid && x.STATUS == status).FirstOrDefault() == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public bool UpdateOpenCloseMarketStatus(int providerId, bool isActive)
        {
            using (StockDatabaseEntities dbContext = new StockDatabaseEntities())
            {
                // First throws InvalidOperationException when no provider has this id, so an
                // unknown provider surfaces as an exception rather than a false result.
                var provider = dbContext.ORDERPROVIDER.Where(x => x.ID == providerId).First();
                provider.ISMARKETACTIVE = isActive;
                // Returns false when nothing was written.
                return dbContext.SaveChanges() > 0;
            }
        }
        public bool UpdateOpenCloseMarketCourierStatus(int providerId, bool isActive)
        {
            using (StockDatabaseEntities dbContext = new StockDatabaseEntities())
            {
                // Same lookup as the market switch above, but sets the courier flag; the two flags
                // are stored and changed independently.
                var provider = dbContext.ORDERPROVIDER.Where(x => x.ID == providerId).First();
                provider.ISMARKETCOURIERACTIVE = isActive;
                return dbContext.SaveChanges() > 0;
            }
        }
        public bool GetOpenCloseMarketStatus(int providerId)
        {
            using (StockDatabaseEntities dbContext = new StockDatabaseEntities())
            {
                // Throws for an unknown provider id instead of returning a default false.
                var provider = dbContext.ORDERPROVIDER.Where(x => x.ID == providerId).First();
                return provider.ISMARKETACTIVE;

            }
        }
        public bool GetOpenCloseMarketCourierStatus(int providerId)
        {
            using (StockDatabaseEntities dbContext = new StockDatabaseEntities())
            {
                // Reads only the courier flag, not the market flag.
                var provider = dbContext.ORDERPROVIDER.Where(x => x.ID == providerId).First();
                return provider.ISMARKETCOURIERACTIVE;

            }
        }
        public bool UpdateOrder(string orderId, short status, double totalPrice)
        {
            using (StockDatabaseEntities dbContext = new StockDatabaseEntities())
            {
                // The order is matched by ORDERID alone, without a provider id, and First throws
                // if no order has that id.
                var order = dbContext.ORDER.Where(x => x.ORDERID == orderId).First();
                order.DELIVERYSTATUS = status;
                order.TOTALPRICE = totalPrice;
                // UPDATEDATE is stamped with local time on every call, alongside the new status
                // and total.
                order.UPDATEDATE = DateTime.Now;
                return dbContext.SaveChanges() > 0;

            }
        }
        public bool UpdateOrderProductById(string orderId, string productId, double? count, double? totalWeight, double? totalPrice)
        {
            using (StockDatabaseEntities dbContext = new StockDatabaseEntities())
            {
                // First throws when the order has no product with this id.
                var product = dbContext.ORDERPRODUCT.Where(x => x.ORDERID == orderId && x.PRODUCTID == productId).First();
                // Each nullable argument is optional: a null leaves that column as stored. For
                // example, count 3 with weight and price null changes only TOTALCOUNT.
                if (count.HasValue)
                {
                    product.TOTALCOUNT = count;
                }
                if (totalWeight.HasValue)
                {
                    product.TOTALWEIGHT = totalWeight;
                }
                if (totalPrice.HasValue)
                {
                    product.TOTALPRICE = totalPrice;
                }
                return dbContext.SaveChanges() > 0;

            }
        }
        public bool AddApiCallLog(string name, string company_id, string tcno, string responseCode, DateTime date)
        {
            using (StockDatabaseEntities dbContext = new StockDatabaseEntities())
            {
                // The API name is resolved to its API_ID through API_CALL_META, and the log row
                // stores that id, not the name.
                var API = dbContext.API_CALL_META.Where(x => x.API_NAME == name).FirstOrDefault();
                var new_log = new API_CALL_LOG() { API_ID = API.API_ID, COMPANY_ID = company_id, NATIONALIDENTITYNUMBER = tcno, RESPONSE_CODE = responseCode, DATE = date };
                dbContext.API_CALL_LOG.Add(new_log);

                return dbContext.SaveChanges() > 0;
            }
        }

        public string GetOctopusBarcodeSuggested(string barcode)
        {
            using (StockDatabaseEntities dbContext = new StockDatabaseEntities())
            {
                // Returns the suggested barcode of the first mapping row for this barcode, or null
                // when no mapping exists.
                return dbContext.BARCODEMATCHOCTOPUS.Where(y => y.BARCODE == barcode).Select(x => x.SUGGESTEDBARCODE).FirstOrDefault();
            }
        }
        #endregion

        /// <summary>
        /// Hızlı satış sekme adını kaydeder
        /// </summary>
        public void SaveQuickSalesTabName(short tabIndex, string tabName)
        {

            // One setting key per tab, for example tab 2 is stored under QUICKSALESTAB_2, which is
            // the key LoadQuickSalesTabNames reads back.
            string settingKey = "QUICKSALESTAB_" + tabIndex.ToString();
            string normalizedName = (tabName ?? "").Trim();
            // A blank or null name falls back to "Hızlı Satış" plus the one-based tab number, so
            // tab 0 becomes "Hızlı Satış 1".
            if (string.IsNullOrWhiteSpace(normalizedName))
            {
                normalizedName = "Hızlı Satış " + (tabIndex + 1);
            }
            // Names are cut to 50 characters, the width of the TABNAME NVARCHAR(50) column that
            // LoadQuickSalesTabNames creates.
            if (normalizedName.Length > 50)
            {
                normalizedName = normalizedName.Substring(0, 50);
            }

            // A failure writing the setting is swallowed, so the table update below still runs in
            // local mode.
            try
            {
                UpdateSetting(settingKey, normalizedName);
            }
            catch { }

            // In remote mode only the setting is written; the local QUICKSALESTABS table is not
            // touched.
            if (DataAccess.DataServiceFactory.UseRemote)
            {
                return;
            }

            using (StockDatabaseEntities dbContext = new StockDatabaseEntities())
            {
                // Upsert by TABINDEX: an existing row is renamed, otherwise a new row is added.
                // The QUICKSALESTABS table itself is created by LoadQuickSalesTabNames when
                // missing.
                var existingTab = dbContext.QUICKSALESTABS.FirstOrDefault(x => x.TABINDEX == tabIndex);
                if (existingTab == null)
                {
                    existingTab = new QUICKSALESTABS();
                    existingTab.TABINDEX = tabIndex;
                    existingTab.TABNAME = normalizedName;
                    dbContext.QUICKSALESTABS.Add(existingTab);
                }
                else
                {
                    existingTab.TABNAME = normalizedName;
                }
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Hızlı satış sekme adlarını settings'ten okur
        /// </summary>
        public Dictionary<int, string> LoadQuickSalesTabNames()
        {
            // Keys are zero-based tab indexes; an index with no saved name is absent from the
            // result rather than mapped to a default.
            Dictionary<int, string> tabNames = new Dictionary<int, string>();

            // Önce setting'lerden oku (varsa)
            for (int i = 0; i < 12; i++)
            {
                try
                {
                    // Indexes 0 through 11 are read; an empty value or a read error simply leaves
                    // that index out.
                    string v = GetSetting("QUICKSALESTAB_" + i.ToString());
                    if (!string.IsNullOrWhiteSpace(v))
                        tabNames[i] = v.Trim();
                }
                catch { }
            }

            // Any setting hit means the table is not consulted at all, so settings win entirely
            // over table rows. Remote mode never reaches the table and may return an empty
            // dictionary.
            if (tabNames.Count > 0 || DataAccess.DataServiceFactory.UseRemote)
            {
                return tabNames;
            }

            // Fallback: Eğer hiç setting yoksa QUICKSALESTABS tablosundan yükle
            try
            {
                using (SqlCeConnection conn = new SqlCeConnection(Props.FileProps.ConnString))
                {
                    conn.Open();

                    // The existence check and the table creation use a raw SqlCe connection, so
                    // the table exists before the entity context below queries it.
                    SqlCeCommand checkCmd = new SqlCeCommand("SELECT count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'QUICKSALESTABS'", conn);
                    int count = 0;
                    // A failed count is treated as zero, which leads to an attempt to create the
                    // table.
                    try { count = (int)checkCmd.ExecuteScalar(); } catch { }

                    if (count == 0)
                    {
                        SqlCeCommand createCmd = new SqlCeCommand(
                            "CREATE TABLE [QUICKSALESTABS] (" +
                            "[ID] INT NOT NULL IDENTITY (1,1)," +
                            "[TABINDEX] SMALLINT NOT NULL," +
                            "[TABNAME] NVARCHAR(50) NOT NULL)", conn);
                        // The table has an identity ID, a SMALLINT TABINDEX and a 50-character
                        // TABNAME, matching what SaveQuickSalesTabName writes.
                        createCmd.ExecuteNonQuery();

                        // The primary key on ID is added as a separate statement after the table
                        // is created.
                        SqlCeCommand addPkCmd = new SqlCeCommand("ALTER TABLE [QUICKSALESTABS] ADD CONSTRAINT [PK__QUICKSALESTABS] PRIMARY KEY ([ID])", conn);
                        addPkCmd.ExecuteNonQuery();
                    }
                }
            }
            catch { }

            using (StockDatabaseEntities dbContext = new StockDatabaseEntities())
            {
                // Every row is read, including any TABINDEX outside 0 through 11.
                var dbTabs = dbContext.QUICKSALESTABS.ToList();
                foreach (var tab in dbTabs)
                {
                    // tabNames is empty at this point, so this guard only matters for duplicate
                    // TABINDEX rows: the first row read for an index wins and later ones are
                    // ignored.
                    if (!tabNames.ContainsKey(tab.TABINDEX))
                        tabNames.Add(tab.TABINDEX, tab.TABNAME);
                }
            }

            return tabNames;
        }

        #region Satış Senkronizasyon Düzeltmeleri

        /// <summary>
        /// Eski kayıtlardaki müşteri hesabı tutarlarının işaretlerini düzeltir.
        /// Satış=+, Tahsilat=- olmalı.
        /// Bu işlem bir kez çalışır ve sonucu settings tablosunda saklar.
        /// </summary>
        public void CorrectCustomerAccountSigns()
        {
            try
            {
                // Bu düzeltmenin daha önce çalışıp çalışmadığını kontrol et
                bool alreadyRun = false;
                // The flag is read with a separate connection before any update runs, so a
                // completed fix is never repeated.
                using (SqlCeConnection conn = new SqlCeConnection(Props.FileProps.ConnString))
                {
                    conn.Open();
                    SqlCeCommand checkCmd = new SqlCeCommand(
                        "SELECT COUNT(*) FROM SETTINGS WHERE [KEY] = 'CUSTOMER_SIGNS_FIXED' AND [VALUE] = 'TRUE'", conn);
                    int count = 0;
                    // A failed count leaves count at 0, so the fix runs.
                    try { count = (int)checkCmd.ExecuteScalar(); } catch (Exception) { /* settings tablosu yoksa eski sürüm */ }
                    if (count > 0) alreadyRun = true;
                }

                if (alreadyRun) return;

                // 1. Satış kayıtları: pozitif olmalı
                string fixSalesPositive = @"UPDATE ACCOUNTHISTORY SET PRICE = ABS(PRICE) WHERE TYPE = 1";

                // 2. Tahsilat kayıtları: negatif olmalı
                string fixPaymentNegative = @"UPDATE ACCOUNTHISTORY SET PRICE = -ABS(PRICE) WHERE TYPE = 2";

                // TYPE 1 rows are forced positive and TYPE 2 rows negative. For example, a TYPE 2
                // price of 50 becomes -50, while -50 stays -50, so running it twice gives the same
                // result.
                executeQuery(fixSalesPositive);
                executeQuery(fixPaymentNegative);

                // Düzeltmenin yapıldığını işaretle
                executeQuery("DELETE FROM SETTINGS WHERE [KEY] = 'CUSTOMER_SIGNS_FIXED'");
                // The flag is written only after both updates succeed. If an update throws, the
                // catch logs it and the next call tries the fix again.
                executeQuery("INSERT INTO SETTINGS ([KEY], [VALUE]) VALUES ('CUSTOMER_SIGNS_FIXED', 'TRUE')");
            }
            catch (Exception ex)
            {
                Logger.Error("CustomerSignsFix", ex.Message);
            }
        }

        /// <summary>
        /// Satış kayıtlarının tamamen boş olup olmadığını kontrol eder.
        /// Hiç kayıt yoksa true döner (silme işlemine izin ver).
        /// Kayıt varsa false döner (silme engellenir).
        /// </summary>
        public bool IsSalesFactEmpty()
        {
            try
            {
                using (SqlCeConnection conn = new SqlCeConnection(Props.FileProps.ConnString))
                {
                    conn.Open();
                    // Tek bir tabloda bile kayıt varsa false dön
                    string[] tables = new string[] { "SALESFACT", "DELETEDSALESFACT", "INVOICEDETAILS", "INVOICES" };
                    // A single row in any of the four tables makes the result false. For example,
                    // an empty SALESFACT but one INVOICES row still returns false.
                    foreach (string tbl in tables)
                    {
                        try
                        {
                            // Table names come only from the fixed array above, which is why they
                            // can be placed directly into the SQL text.
                            string sql = "SELECT COUNT(*) FROM [" + tbl + "]";
                            using (SqlCeCommand cmd = new SqlCeCommand(sql, conn))
                            {
                                // Convert.ToInt64 accepts whatever numeric type ExecuteScalar
                                // returns for COUNT(*).
                                long cnt = Convert.ToInt64(cmd.ExecuteScalar());
                                if (cnt > 0)
                                    return false;
                            }
                        }
                        catch
                        {
                            // A failed count, such as a missing table, is treated as "not empty",
                            // so deletion stays blocked.
                            return false;
                        }
                    }
                }
                // True only when all four counts return zero.
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("IsSalesFactEmpty", ex.Message);
                return false; // Hata durumunda silmeye izin verme
            }
        }

        /// <summary>
        /// Seçilen markaları toplu siler. Satış kontrolü yapılır.
        /// </summary>
        public int BulkDeleteBrands(List<int> brandIds)
        {
            // A null or empty list deletes nothing and returns 0 without checking sales records.
            if (brandIds == null || brandIds.Count == 0) return 0;

            // Throws InvalidOperationException while any sales or invoice row exists, so bulk
            // deletion is only possible on an empty sales history.
            if (!IsSalesFactEmpty())
            {
                throw new InvalidOperationException("Satış kayıtları varken toplu silme yapılamaz.");
            }

            int deletedCount = 0;
            using (SqlCeConnection conn = new SqlCeConnection(Props.FileProps.ConnString))
            {
                conn.Open();
                using (SqlCeTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        // Boş marka ID'sini bul
                        int emptyBrandId = 0;
                        using (SqlCeCommand checkCmd = new SqlCeCommand(
                            "SELECT TOP(1) BRANDID FROM BRANDDIMENSION WHERE [NAME] = ''", conn, trans))
                        {
                            object result = checkCmd.ExecuteScalar();
                            // No brand with an empty name gives 0, which turns off product
                            // reassignment below.
                            emptyBrandId = result == null ? 0 : Convert.ToInt32(result);
                        }

                        foreach (int brandId in brandIds)
                        {
                            // The empty-named brand is kept even when its id is in the list,
                            // because it is the target that products are moved to.
                            if (brandId == emptyBrandId) continue; // Boş markayı silme

                            // Ürünlerin markasını boşa çevir
                            if (emptyBrandId > 0)
                            {
                                // Products of the brand being deleted are moved to the empty-named
                                // brand before it is deleted. When no such brand exists, this step
                                // is skipped.
                                using (SqlCeCommand updateCmd = new SqlCeCommand(
                                    "UPDATE BARCODEDIMENSION SET BRANDID = @e WHERE BRANDID = @id", conn, trans))
                                {
                                    updateCmd.Parameters.AddWithValue("@e", emptyBrandId);
                                    updateCmd.Parameters.AddWithValue("@id", brandId);
                                    updateCmd.ExecuteNonQuery();
                                }
                            }

                            // Markayı sil
                            using (SqlCeCommand deleteCmd = new SqlCeCommand(
                                "DELETE FROM BRANDDIMENSION WHERE BRANDID = @id", conn, trans))
                            {
                                deleteCmd.Parameters.AddWithValue("@id", brandId);
                                int rows = deleteCmd.ExecuteNonQuery();
                                // Only rows actually deleted are counted. For example, ids [3, 3]
                                // or an id that does not exist add nothing after the first
                                // successful delete, so [3, 3] returns 1.
                                if (rows > 0) deletedCount++;
                            }
                        }

                        // Committing once after the loop makes the whole list succeed or fail
                        // together.
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Rollback errors are swallowed so the original exception is the one
                        // logged and rethrown to the caller.
                        try { trans.Rollback(); }
                        catch { }
                        Logger.Error("BulkDeleteBrands", ex.Message);
                        throw;
                    }
                }
            }
            return deletedCount;
        }

        /// <summary>
        /// Seçilen kategorileri toplu siler. Satış kontrolü yapılır.
        /// Alt kategoriler de silinir.
        /// </summary>
        public int BulkDeleteCategories(List<int> catIds)
        {
            // Same guards as BulkDeleteBrands: an empty list returns 0, and existing sales records
            // throw.
            if (catIds == null || catIds.Count == 0) return 0;

            if (!IsSalesFactEmpty())
            {
                throw new InvalidOperationException("Satış kayıtları varken toplu silme yapılamaz.");
            }

            int deletedCount = 0;
            using (SqlCeConnection conn = new SqlCeConnection(Props.FileProps.ConnString))
            {
                conn.Open();
                using (SqlCeTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        // Boş kategori ID'sini bul
                        int emptyCatId = 0;
                        int emptySubCatId = 0;
                        using (SqlCeCommand checkCmd = new SqlCeCommand(
                            "SELECT TOP(1) CATID FROM CATDIMENSION WHERE [NAME] = ''", conn, trans))
                        {
                            object result = checkCmd.ExecuteScalar();
                            // The empty-named category and subcategory are the reassignment
                            // targets; either one missing gives 0.
                            emptyCatId = result == null ? 0 : Convert.ToInt32(result);
                        }
                        using (SqlCeCommand checkSubCmd = new SqlCeCommand(
                            "SELECT TOP(1) SUBCATID FROM SUBCATDIMENSION WHERE [NAME] = ''", conn, trans))
                        {
                            object result = checkSubCmd.ExecuteScalar();
                            emptySubCatId = result == null ? 0 : Convert.ToInt32(result);
                        }

                        foreach (int catId in catIds)
                        {
                            // The empty-named category is never deleted, since it receives the
                            // products.
                            if (catId == emptyCatId) continue; // Boş kategoriyi atla

                            // Ürünlerin kategorisini boşa çevir
                            if (emptyCatId > 0 && emptySubCatId > 0)
                            {
                                using (SqlCeCommand updateCmd = new SqlCeCommand(
                                    "UPDATE BARCODEDIMENSION SET CATID = @ec, SUBCATID = @es WHERE CATID = @id", conn, trans))
                                {
                                    updateCmd.Parameters.AddWithValue("@ec", emptyCatId);
                                    updateCmd.Parameters.AddWithValue("@es", emptySubCatId);
                                    updateCmd.Parameters.AddWithValue("@id", catId);
                                    updateCmd.ExecuteNonQuery();
                                }
                            }

                            // Alt kategorileri sil
                            using (SqlCeCommand delSubCmd = new SqlCeCommand(
                                "DELETE FROM SUBCATDIMENSION WHERE CATID = @id", conn, trans))
                            {
                                delSubCmd.Parameters.AddWithValue("@id", catId);
                                delSubCmd.ExecuteNonQuery();
                            }

                            // Kategoriyi sil
                            using (SqlCeCommand deleteCmd = new SqlCeCommand(
                                "DELETE FROM CATDIMENSION WHERE CATID = @id", conn, trans))
                            {
                                deleteCmd.Parameters.AddWithValue("@id", catId);
                                int rows = deleteCmd.ExecuteNonQuery();
                                // The count covers categories only. For example, deleting one
                                // category that has four subcategories returns 1.
                                if (rows > 0) deletedCount++;
                            }
                        }

                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Any failure rolls back every reassignment and delete in the batch before
                        // the exception is logged and rethrown.
                        try { trans.Rollback(); }
                        catch { }
                        Logger.Error("BulkDeleteCategories", ex.Message);
                        throw;
                    }
                }
            }
            return deletedCount;
        }

        #endregion
    }
}
