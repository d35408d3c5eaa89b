/*
 * Reads and writes brands, subcategories, units, companies, users, licence data and transaction
 * ids for the partial DBOperations class. Most read methods check DataServiceFactory.UseRemote
 * first, then either delegate to RemoteDbClient or DataServiceFactory.Current, or open a
 * short-lived StockDatabaseEntities context on the local database. EnsureEmptyNameBrandId builds
 * on GetEmptyNameBrand and works through a chain of fallbacks, ending with 0. Local transaction
 * ids come from the highest TRANSACTIONID across the movement tables plus one, and
 * TransactionIdAlreadyUsed checks those same tables for a given id.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.DataAccess;
using MelsaFen.Props;
using MelsaFen.utils;
using MelsaFen.Model.Api.Response;
using MelsaFen.Business.Enums;
using Common = MelsaFen.utils.Common;

namespace MelsaFen
{
    public partial class DBOperations
    {
        /// <summary>
        /// Returns the first non-deleted brand whose NAME is null, empty or whitespace, or null
        /// when there is none. The remote path tolerates a null list and null entries.
        /// </summary>
        public BRANDDIMENSION GetEmptyNameBrand()
        {
            if (DataServiceFactory.UseRemote)
                return (RemoteDbClient.GetAllBrands() ?? new List<BRANDDIMENSION>())
                    .FirstOrDefault(x => x != null && !x.DELETED && string.IsNullOrWhiteSpace(x.NAME));

            using (var db = new StockDatabaseEntities())
            {
                // Only DELETED is filtered in the query. The whitespace test runs in memory on the
                // materialised list, so every non-deleted brand row is loaded.
                return db.BRANDDIMENSION.Where(x => x.DELETED == false).ToList()
                    .FirstOrDefault(x => string.IsNullOrWhiteSpace(x.NAME));
            }
        }

        /// <summary>
        /// Add senaryolarında NAME boş ürünlerde Brands tablosunda NULL geçilmesini kesin önlemek için kullan.
        /// Kayıt yoksa DELETED=false bir boş marka oluşturur; varsa DELETED'ı silinmeyecek şekilde düzeltir.
        /// </summary>
        public int EnsureEmptyNameBrandId()
        {
            // Tries several stages in turn: an existing empty brand, then a remote add or a local
            // ORM repair or insert, then a raw SQL insert, then any active brand. An exception in
            // one stage is logged and the next stage runs. In remote mode the first block returns
            // its own result, possibly 0, unless something throws.
            try
            {
                var emptyBrand = GetEmptyNameBrand();
                // A brand with a non-positive BRANDID is treated as not found.
                if (emptyBrand != null && emptyBrand.BRANDID > 0)
                    return emptyBrand.BRANDID;

                if (DataServiceFactory.UseRemote)
                {
                    // 1) Boş marka kaydı yoksa oluşturmayı dener
                    try
                    {
                        // The id is not taken from the add call; the list is queried again to find
                        // the new row.
                        RemoteDbClient.AddBrand("");
                        emptyBrand = GetEmptyNameBrand();
                        if (emptyBrand != null && emptyBrand.BRANDID > 0)
                            return emptyBrand.BRANDID;
                    }
                    catch (Exception exAdd)
                    {
                        Logger.Error("DBOperations.EnsureEmptyNameBrandId:Remote", exAdd.Message);
                    }

                    // 2) Yine bulunamadıysa ilk aktif BRANDID'yi marka olarak kullan
                    var brand = (RemoteDbClient.GetAllBrands() ?? new List<BRANDDIMENSION>())
                        .FirstOrDefault(x => x != null && !x.DELETED && x.BRANDID > 0);
                    // Returns 0 when no active brand exists. The SQL and GetAllBrands stages below
                    // run in remote mode only if an exception escapes this block.
                    return brand != null ? brand.BRANDID : 0;
                }

                using (var db = new StockDatabaseEntities())
                {
                    // Unlike GetEmptyNameBrand, this search includes deleted rows. A soft-deleted
                    // empty brand is revived instead of a second one being inserted.
                    var emptyBrandLocal = db.BRANDDIMENSION.ToList().FirstOrDefault(x => string.IsNullOrWhiteSpace(x.NAME));
                    if (emptyBrandLocal != null)
                    {
                        emptyBrandLocal.DELETED = false;
                        // Turns a NULL NAME into an empty string. The empty-name lookups accept
                        // both.
                        if (emptyBrandLocal.NAME == null) emptyBrandLocal.NAME = "";
                        db.SaveChanges();
                        return emptyBrandLocal.BRANDID;
                    }

                    var newBrand = new BRANDDIMENSION { NAME = "", DELETED = false };
                    // Calls SqlCeIdentityHelper.EnsureNextIdentity for BRANDDIMENSION.BRANDID
                    // before adding the row, in the same order the raw SQL stage uses.
                    SqlCeIdentityHelper.EnsureNextIdentity(FileProps.ConnString, "BRANDDIMENSION", "BRANDID");
                    db.BRANDDIMENSION.Add(newBrand);
                    db.SaveChanges();
                    // If the saved entity still has no positive id, control leaves this block and
                    // continues to the raw SQL stage.
                    if (newBrand.BRANDID > 0) return newBrand.BRANDID;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("DBOperations.EnsureEmptyNameBrandId", ex.Message);
            }

            // ORM takılırsa Entity işlemi olmadan düz SQL
            try
            {
                SqlCeIdentityHelper.EnsureNextIdentity(FileProps.ConnString, "BRANDDIMENSION", "BRANDID");
                using (var conn = new SqlCeConnection(FileProps.ConnString))
                {
                    conn.Open();
                    // Inserts unconditionally, then reads back the lowest-id active row with a
                    // NULL or empty NAME. That row may be an older one rather than the row just
                    // inserted. Unlike the C# checks, this query does not match names made only of
                    // whitespace.
                    using (var cmdIns = new SqlCeCommand("INSERT INTO BRANDDIMENSION ([NAME],[DELETED]) VALUES (N'', 0)", conn))
                        cmdIns.ExecuteNonQuery();
                    using (var cmdGet = new SqlCeCommand("SELECT TOP(1) BRANDID FROM BRANDDIMENSION WHERE ([NAME] IS NULL OR [NAME] = N'') AND DELETED = 0 ORDER BY BRANDID", conn))
                    {
                        var idOb = cmdGet.ExecuteScalar();
                        // ExecuteScalar gives null when there are no rows and DBNull for a NULL
                        // column; both cases fall through to the next stage.
                        if (idOb != null && idOb != DBNull.Value)
                            return Convert.ToInt32(idOb);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("DBOperations.EnsureEmptyNameBrandId:Sql", ex.Message);
            }

            try
            {
                // Last stage: any active brand id from GetAllBrands. Errors here are ignored, so
                // the method still ends by returning 0.
                var anyBrand = GetAllBrands(null, false).FirstOrDefault(x => x != null && x.BRANDID > 0 && !x.DELETED);
                if (anyBrand != null) return anyBrand.BRANDID;
            }
            catch
            {
                // ignore
            }

            return 0;
        }

        /// <summary>
        /// When a title is given, a placeholder with SUBCATID -1 and that NAME is appended and the
        /// whole list is reversed, so the placeholder comes first. For example, local [A, B] with
        /// title "All" gives ["All", B, A].
        /// </summary>
        public List<SUBCATDIMENSION> GetAllSubCat(string title = null)
        {
            if (DataServiceFactory.UseRemote)
            {
                var list = RemoteDbClient.GetAllSubCat();
                if (title != null)
                {
                    var all = new SUBCATDIMENSION { SUBCATID = -1, NAME = title };
                    return list.Concat(new[] { all }).Reverse().ToList();
                }
                return list;
            }

            using (var db = new StockDatabaseEntities())
            {
                // Sorted by NAME ascending here. The Reverse below makes the order descending when
                // a title is supplied.
                List<SUBCATDIMENSION> list = db.SUBCATDIMENSION.OrderBy(x => x.NAME).Where(y => y.DELETED == false).ToList();
                if (title != null)
                {
                    var all = new SUBCATDIMENSION { SUBCATID = -1, NAME = title };
                    return list.Concat(new SUBCATDIMENSION[] { all }).Reverse().ToList();
                }
                return list;
            }
        }

        /// <summary>
        /// Returns non-deleted units sorted by name locally; the remote list is returned as
        /// received.
        /// </summary>
        public List<UNITDIMENSION> GetAllUnits()
        {
            if (DataServiceFactory.UseRemote)
                return RemoteDbClient.GetAllUnits();

            using (var db = new StockDatabaseEntities())
            {
                return db.UNITDIMENSION.OrderBy(x => x.NAME).Where(y=>y.DELETED==false).ToList();
            }
        }

        /// <summary>
        /// Returns the non-deleted subcategories of one category, ordered by name.
        /// </summary>
        public List<SUBCATDIMENSION> GetAllSubCategories(int catid)
        {
            if (DataServiceFactory.UseRemote)
                return RemoteDbClient.GetAllSubCategories(catid);

            using (var db = new StockDatabaseEntities())
            {
                return db.SUBCATDIMENSION.Where(x => x.CATID == catid && x.DELETED == false).OrderBy(x => x.NAME).ToList();
            }
        }

        /// <summary>
        /// Remote mode asks DataServiceFactory.Current; otherwise every local COMPANY row is
        /// returned.
        /// </summary>
        public List<COMPANY> GetAllCompany()
        {
            if (DataServiceFactory.UseRemote)
                return DataServiceFactory.Current.GetCompanies();

            return GetAllCompanyLocal();
        }

        /// <summary>
        /// Reads the local table whatever the UseRemote setting.
        /// </summary>
        public List<COMPANY> GetAllCompanyLocal()
        {
            using (var db = new StockDatabaseEntities())
            {
                return db.COMPANY.ToList();
            }
        }

        /// <summary>
        /// For each barcode, loads the NEWVALUE rows at that barcode's latest history DATE, using
        /// only rows that match the filter built from UpdateSalesPrice. It then keeps only the
        /// server items that are not older than that local change. For example, if the latest local
        /// entry for barcode X is at 10:00, a server item for X updated at 09:00 is dropped and one
        /// at 10:00 is kept. Barcodes with no local history are always kept.
        /// </summary>
        public List<OnlineMarketProductUpdateResponse> GetUsedProductList(List<OnlineMarketProductUpdateResponse> serverList)
        {
            var newValueType = DBOperationHelper.createEnumValues<UpdateSalesPrice>();

            var barcodeValuehistory = new List<BARCODEVALUEHISTORY>();

            using (var conn = new SqlCeConnection(FileProps.ConnString))
            {
                // The same filter string is inserted into both the inner max(DATE) subquery and
                // the outer WHERE, so both sides of the join are restricted alike.
                var sqlCmd = new SqlCeCommand("select T1.BARCODE as BARCODE, NEWVALUE, T2.DATE as DATE from [BARCODEVALUEHISTORY] as T1 inner join( select max(DATE) as DATE, BARCODE from [BARCODEVALUEHISTORY] WHERE " + newValueType + "  group by BARCODE) as T2 on T1.DATE = T2.DATE and T1.BARCODE = T2.BARCODE WHERE " + newValueType + " group by T1.BARCODE,NEWVALUE,T2.DATE", conn);
                conn.Open();
                SqlCeDataReader reader = sqlCmd.ExecuteReader();
                while (reader.Read())
                {
                    // DATE and NEWVALUE are read as strings and parsed through Convert, which uses
                    // the current culture.
                    barcodeValuehistory.Add(new BARCODEVALUEHISTORY {
                        BARCODE = reader["BARCODE"].ToString(),
                        DATE = Convert.ToDateTime(reader["DATE"].ToString()),
                        NEWVALUE = Convert.ToDouble(reader["NEWVALUE"].ToString())
                    });
                }
            }

            // The comparison is strictly less-than, so equal timestamps are kept.
            return serverList.Where(a => !barcodeValuehistory.Any(b => a.BARCODE == b.BARCODE && a.UPDATEDDATE < b.DATE)).ToList();
        }

        /// <summary>
        /// Sorted by USERNAME locally; the remote order is whatever RemoteDbClient returns.
        /// </summary>
        public List<USER> GetAllUsers()
        {
            if (DataServiceFactory.UseRemote)
            {
                return RemoteDbClient.GetAllUsers();
            }
            using (var db = new StockDatabaseEntities())
            {
                return db.USER.OrderBy(x =>x.USERNAME).ToList();
            }
        }


        /// <summary>
        /// Remote mode delegates id allocation; locally the id is the maximum across the movement
        /// tables plus one.
        /// </summary>
        public long NewTransactionId()
        {
            if (DataServiceFactory.UseRemote)
                return DataServiceFactory.Current.NewTransactionId();
            return NewTransactionIdLocal();
        }

        /// <summary>
        /// Takes the highest TRANSACTIONID over SALESFACT, PAYMENTHISTORY, DELETEDSALESFACT and
        /// ACCOUNTHISTORY and adds one. With maxima of 40, 55, 12 and none, it returns 56; when all
        /// tables are empty it returns 1.
        /// </summary>
        public long NewTransactionIdLocal()
        {
            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                // Tüm tablolar arasında gerçekten kullanılan en yüksek transaction id'yi bul.
                long candidateMax = 0;
                // Any() is checked first because Max over an empty set of non-nullable values
                // throws. Each table is wrapped separately, so a failure on one table only drops
                // it from the maximum.
                try { if (db.SALESFACT.Any()) candidateMax = Math.Max(candidateMax, db.SALESFACT.Max(x => x.TRANSACTIONID)); } catch { }
                try { if (db.PAYMENTHISTORY.Any()) candidateMax = Math.Max(candidateMax, db.PAYMENTHISTORY.Max(x => x.TRANSACTIONID)); } catch { }
                try { if (db.DELETEDSALESFACT.Any()) candidateMax = Math.Max(candidateMax, db.DELETEDSALESFACT.Max(x => x.TRANSACTIONID)); } catch { }
                try
                {
                    // ACCOUNTHISTORY.TRANSACTIONID is nullable, so null rows are excluded before
                    // Max is taken over .Value.
                    if (db.ACCOUNTHISTORY.Any(x => x.TRANSACTIONID != null))
                    {
                        long ahMax = db.ACCOUNTHISTORY.Where(x => x.TRANSACTIONID != null).Max(x => x.TRANSACTIONID.Value);
                        if (ahMax > candidateMax) candidateMax = ahMax;
                    }
                }
                catch { }

                return candidateMax + 1;
            }
        }

        /// <summary>Verilen transaction id'nin herhangi bir hareket tablosunda kullanılıp kullanılmadığını kontrol eder.</summary>
        public bool TransactionIdAlreadyUsed(long transactionId)
        {
            // Non-positive ids are reported as unused without a query. Only the local database is
            // checked, even when UseRemote is set.
            if (transactionId <= 0) return false;
            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                // Checks the same four tables that NewTransactionIdLocal scans and returns at the
                // first match.
                if (db.SALESFACT.Any(x => x.TRANSACTIONID == transactionId)) return true;
                if (db.PAYMENTHISTORY.Any(x => x.TRANSACTIONID == transactionId)) return true;
                if (db.DELETEDSALESFACT.Any(x => x.TRANSACTIONID == transactionId)) return true;
                if (db.ACCOUNTHISTORY.Any(x => x.TRANSACTIONID == transactionId)) return true;
            }
            return false;
        }

        /// <summary>
        /// Looks only at DELETEDSALESFACT. DefaultIfEmpty(0) makes an empty table yield 1.
        /// </summary>
        public long NewTransactionIdDeletedSalesfact()
        {
            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                return db.DELETEDSALESFACT.Select(x => x.TRANSACTIONID).DefaultIfEmpty(0).Max() + 1;
            }

        }

        /// <summary>
        /// Adds the given company and removes the first row whose CONTACTNAME and COMPANYADRESS
        /// both equal "FENRIRA". Both changes are committed in one SaveChanges, and First throws if
        /// no such row exists.
        /// </summary>
        public void UpdateCompanyTrial(COMPANY c)
        {
            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                db.COMPANY.Add(c);
                var e = db.COMPANY.Where(x => x.CONTACTNAME == "FENRIRA" && x.COMPANYADRESS == "FENRIRA").First();
                db.COMPANY.Remove(e); db.SaveChanges();
            }
        }

        /// <summary>
        /// Replaces the company that holds oldLicenseKey with a deep clone carrying the new
        /// LICENSEID and LICENSEKEY. The removal and the insert are saved together.
        /// </summary>
        public void UpdateCompanyLicense(string oldLicenseKey, string newLicenseKey, string newCompanyId)
        {
            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                var company = db.COMPANY.FirstOrDefault(x => x.LICENSEKEY == oldLicenseKey);
                db.COMPANY.Remove(company);
                var clonedCompany = Common.DeepClone(company);
                clonedCompany.LICENSEID = newCompanyId;
                clonedCompany.LICENSEKEY = newLicenseKey;
                db.COMPANY.Add(clonedCompany);
                db.SaveChanges();
            }
        }



        /// <summary>
        /// Writes to whichever COMPANY row FirstOrDefault returns, with no ordering, and expects at
        /// least one row to exist.
        /// </summary>
        public void UpdateLicenseId(string licenseId)
        {
            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                COMPANY c = db.COMPANY.FirstOrDefault();
                c.LICENSEID = licenseId;
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Same single-company assumption as UpdateLicenseId, applied to LICENSEKEY.
        /// </summary>
        public void UpdateLicenseKey(string licenseKey)
        {
            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                COMPANY c = db.COMPANY.FirstOrDefault();
                c.LICENSEKEY = licenseKey;
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Returns true only when a SETTINGS row with KEY equal to garnerixName has VALUE exactly
        /// "1". A missing row or any other value gives false.
        /// </summary>
        public bool GarnerixControl(string garnerixName)
        {
            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                SETTINGS s = db.SETTINGS.Where(x => x.KEY == garnerixName).FirstOrDefault();
                if (s != null && s.VALUE == "1") return true;
            }
            return false;
        }

        /// <summary>
        /// The licence form is needed when there is no company, or when the first company's
        /// LICENSEKEY is null or empty. In remote mode a null company list counts as no company.
        /// </summary>
        public bool LicenseFormVisible()
        {
            if (DataServiceFactory.UseRemote)
            {
                var companies = DataServiceFactory.Current.GetCompanies();
                var comp = companies != null ? companies.FirstOrDefault() : null;
                return comp == null || string.IsNullOrEmpty(comp.LICENSEKEY);
            }
            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                COMPANY c = db.COMPANY.FirstOrDefault();
                return c == null || string.IsNullOrEmpty(c.LICENSEKEY);
            }

        }
        /// <summary>
        /// In remote mode TerminalGuard.ThrowIfTerminal can throw and stop the write before the
        /// database is opened. Otherwise the key is stored on the first local COMPANY row, even in
        /// remote mode.
        /// </summary>
        public void EnterLicense(string newLicenseKey)
        {
            if (DataServiceFactory.UseRemote)
                TerminalGuard.ThrowIfTerminal("Lisans yazımı.");

            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                COMPANY c = db.COMPANY.FirstOrDefault();
                c.LICENSEKEY = newLicenseKey;
                db.SaveChanges();

            }
        }



        /// <summary>
        /// Adds all rows in one SaveChanges. Any exception is logged under
        /// "ProviderBulkProductBarcodeAdd" and not rethrown, so callers see no failure.
        /// </summary>
        public void BarcodeValueHistoryBulkInsert(List<BARCODEVALUEHISTORY> barcodeValueHistory)
        {
            try
            {
                using (StockDatabaseEntities db = new StockDatabaseEntities())
                {
                    db.BARCODEVALUEHISTORY.AddRange(barcodeValueHistory);
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ProviderBulkProductBarcodeAdd", ex.Message);
            }
        }

    }
}
