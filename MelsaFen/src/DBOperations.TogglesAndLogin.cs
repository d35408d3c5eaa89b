/*
 * Reads and flips application settings stored as key/value rows, renumbers quick-sale buttons,
 * reads a barcode's value history and matches login credentials. Each method opens its own
 * short-lived entity context and disposes it before returning, so no state is shared between calls
 * and every change is committed inside the method that makes it. Setting reads go through
 * GetSetting, which tries payment settings, then the remote data service, then the local table.
 * The flip methods store "0" or "1" strings and report the new state. History rows come from raw
 * SQL on a separate connection, and login tries an exact match before a relaxed one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlServerCe;
using MelsaFen.Data.utils;
using MelsaFen.Business;
using System.Windows.Interop;
using System.Data;
using System.Windows;

namespace MelsaFen
{
    public partial class DBOperations
    {
        public void SetDefaultSystemBarcodes()
        {
            using (StockDatabaseEntities sc = new StockDatabaseEntities())
            {
                // All three rows are looked up by exact barcode text and then written without a
                // null check, so each of them must already exist in BARCODEDIMENSION.
                BARCODEDIMENSION mDimension = sc.BARCODEDIMENSION.Where(x => x.BARCODE.Equals("%M")).FirstOrDefault();
                BARCODEDIMENSION tlDimension = sc.BARCODEDIMENSION.Where(x => x.BARCODE.Equals("%İ")).FirstOrDefault();
                BARCODEDIMENSION tlDimension2 = sc.BARCODEDIMENSION.Where(x => x.BARCODE.Equals("-İ")).FirstOrDefault();
                // The first row gets buying price 0, while the other two get 1 for every price and
                // quantity field.
                mDimension.SALESPRICE = 1;
                mDimension.BUYINGPRICE = 0;
                mDimension.QUANTITY = 1;
                tlDimension.SALESPRICE = 1;
                tlDimension.BUYINGPRICE = 1;
                tlDimension.QUANTITY = 1;
                tlDimension2.SALESPRICE = 1;
                tlDimension2.BUYINGPRICE = 1;
                tlDimension2.QUANTITY = 1;
                sc.SaveChanges();
            }
        }

        public void ChangeUnitName(string language)
        {
            using (StockDatabaseEntities sc = new StockDatabaseEntities())
            {
                // Unit 7 is the only unit renamed here. If it is missing, nothing changes, and the
                // SaveChanges below then has nothing to write.
                UNITDIMENSION unitDimension = sc.UNITDIMENSION.Where(x => x.UNITID == 7).FirstOrDefault();
                if (unitDimension != null)
                {
                    // Any language code other than "EN" or "AR", including null, falls through to
                    // the last branch.
                    if (language == "EN")
                    {
                        unitDimension.NAME = "BARCODESCALE";
                    }
                    else if (language == "AR")
                    {
                        unitDimension.NAME = "مقياس الباركود";
                    }
                    else
                    {
                        unitDimension.NAME = "BARKODLUTERAZI";
                    }
                }
                sc.SaveChanges();
            }
        }

        public string GetSetting(string key)
        {
            // Payment keys are checked first, so they are read from PosPaymentSettings even when
            // remote mode is on.
            if (MelsaFen.utils.PosPaymentSettings.IsPaymentKey(key))
                return MelsaFen.utils.PosPaymentSettings.Get(key);
            if (MelsaFen.DataAccess.DataServiceFactory.UseRemote)
                return MelsaFen.DataAccess.DataServiceFactory.Current.GetSetting(key);
            return GetSettingLocal(key);
        }

        public string GetSettingLocal(string key)
        {
            // Missing keys, null values and empty values all come back as "", so callers cannot
            // tell them apart. SettingKeyExistsLocal exists to make that distinction.
            if (string.IsNullOrEmpty(key)) return "";
            using (StockDatabaseEntities sc = new StockDatabaseEntities())
            {
                SETTINGS setting = sc.SETTINGS.FirstOrDefault(x => x.KEY == key);
                if (setting != null) return setting.VALUE ?? "";
                // If no exact match is found, every key is loaded into memory and compared
                // case-insensitively. For example, "stockpagepagination" finds
                // "STOCKPAGEPAGINATION". The first such key is then used for a second exact
                // lookup.
                string matchKey = sc.SETTINGS.Select(x => x.KEY).AsEnumerable()
                    .FirstOrDefault(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
                if (string.IsNullOrEmpty(matchKey)) return "";
                setting = sc.SETTINGS.FirstOrDefault(x => x.KEY == matchKey);
                return (setting == null) ? "" : (setting.VALUE ?? "");
            }
        }

        /// <summary>Veritabanında anahtar kayıtlı mı?</summary>
        public bool SettingKeyExistsLocal(string key)
        {
            if (string.IsNullOrEmpty(key)) return false;
            using (StockDatabaseEntities sc = new StockDatabaseEntities())
            {
                // This uses the same two-step lookup as GetSettingLocal: a database match on the
                // exact key, then an in-memory case-insensitive scan over all keys.
                if (sc.SETTINGS.Any(x => x.KEY == key)) return true;
                return sc.SETTINGS.Select(x => x.KEY).AsEnumerable()
                    .Any(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
            }
        }

        public int ChangeSalesPriceType(int priceType)
        {
            using (StockDatabaseEntities sc = new StockDatabaseEntities())
            {
                // The SALESPRICETYPE row must already exist, because its VALUE is assigned without
                // a null check.
                SETTINGS settings = sc.SETTINGS.Where(x => x.KEY.Equals("SALESPRICETYPE")).FirstOrDefault();
                settings.VALUE = priceType.ToString();
                sc.SaveChanges();
                // The result is parsed back from the string just written, so it always equals
                // priceType.
                int itemType = Convert.ToInt32(settings.VALUE);
                return itemType;
            }
        }
        
        public bool MultiSalesPriceChange()
        {
            using (StockDatabaseEntities sc = new StockDatabaseEntities())
            {
                SETTINGS multi = sc.SETTINGS.Where(x => x.KEY.Equals("MULTISALESPRICESTATUS")).FirstOrDefault();
                // Any stored value other than "0" counts as on, so it is flipped to "0".
                multi.VALUE = multi.VALUE.Equals("0") ? "1" : "0";
                // The flip is saved before ChangeSalesPriceType runs, because that method opens
                // its own separate context.
                sc.SaveChanges();
                // Turning multiple sales prices off also resets the sales price type to 0.
                if (multi.VALUE.Equals("0"))
                {
                    ChangeSalesPriceType(0);
                }
                // Returns true when the status has just become "0".
                return multi.VALUE.Equals("0") ? true : false;
            }
        }

        public bool StockPagePaginationChange()
        {
            using (StockDatabaseEntities sc = new StockDatabaseEntities())
            {
                SETTINGS setting = sc.SETTINGS.Where(x => x.KEY.Equals("STOCKPAGEPAGINATION")).FirstOrDefault();
                // This is the same flip rule as the other toggles: "0" becomes "1", and anything
                // else becomes "0".
                setting.VALUE = setting.VALUE.Equals("0") ? "1" : "0";
                sc.SaveChanges();
                // The result is true when pagination is now "0". StockPagePaginationStatus, by
                // contrast, returns true for "1", so the two methods use opposite meanings for
                // true.
                return setting.VALUE.Equals("0") ? true : false;
            }
        }

        public string StockPagePaginationControl()
        {
            using (StockDatabaseEntities sc = new StockDatabaseEntities())
            {
                // Returns the raw stored string, or throws if the row is absent.
                return sc.SETTINGS.Where(x => x.KEY == "STOCKPAGEPAGINATION").FirstOrDefault().VALUE;
            }
        }

        /// <summary>Stok listesinin isme göre sıralanması açık mı?</summary>
        public bool StockSortByNameEnabled()
        {
            // A missing key reads as "", so sorting by name is treated as disabled.
            return GetSetting(StockSortByNameSettingKey) == "1";
        }

        public void SetStockSortByName(bool enabled)
        {
            // The flag is stored as "1" or "0", which matches the check in StockSortByNameEnabled.
            UpdateSetting(StockSortByNameSettingKey, enabled ? "1" : "0");
        }

        public bool StockPagePaginationStatus()
        {
            string val = GetSetting("STOCKPAGEPAGINATION");
            // An empty result, whether from a missing key or an empty value, makes pagination
            // default to on. The method calls AddSetting with "1" and reports true.
            if (val == "")
            {
                AddSetting("STOCKPAGEPAGINATION", "1");
                return true;
            }
            // Only the exact string "1" counts as enabled.
            return val.Equals("1") ? true : false;
        }

        public bool OctopusSystemStatusChange()
        {
            using (StockDatabaseEntities sc = new StockDatabaseEntities())
            {
                SETTINGS setting = sc.SETTINGS.Where(x => x.KEY.Equals("OCTOPUSSYSTEM")).FirstOrDefault();
                // Flips the OCTOPUSSYSTEM value and returns true when it has become "0".
                setting.VALUE = setting.VALUE.Equals("0") ? "1" : "0";
                sc.SaveChanges();
                return setting.VALUE.Equals("0") ? true : false;
            }
        }

        public bool OctopusSystemStatus()
        {
            string val = GetSetting("OCTOPUSSYSTEM");
            if (val == "")
            {
                // Unlike pagination, this setting defaults to off: it is added as "0" and the
                // method returns false.
                AddSetting("OCTOPUSSYSTEM", "0");
                return false;
            }
            return val.Equals("1") ? true : false;
        }

        public bool QuickSalesStatusChange()
        {
            using (StockDatabaseEntities sc = new StockDatabaseEntities())
            {
                SETTINGS setting = sc.SETTINGS.Where(x => x.KEY.Equals("QUICKSALESSTATUS")).FirstOrDefault();
                // Flips QUICKSALESSTATUS using the same rule, and returns true when the new value
                // is "0".
                setting.VALUE = setting.VALUE.Equals("0") ? "1" : "0";
                sc.SaveChanges();
                return setting.VALUE.Equals("0") ? true : false;
            }
        }

        public string QuickSalesStatusControl()
        {
            using (StockDatabaseEntities sc = new StockDatabaseEntities())
            {
                // These Control methods return the raw VALUE text rather than a bool, so callers
                // compare the string themselves.
                return sc.SETTINGS.Where(x => x.KEY == "QUICKSALESSTATUS").FirstOrDefault().VALUE;
            }
        }

        public string MultiSalesPriceStatusControl()
        {
            using (StockDatabaseEntities sc = new StockDatabaseEntities())
            {
                return sc.SETTINGS.Where(x => x.KEY == "MULTISALESPRICESTATUS").FirstOrDefault().VALUE;
            }
        }

        public string SurveyStatusControl()
        {
            using (StockDatabaseEntities sc = new StockDatabaseEntities())
            {
                return sc.SETTINGS.Where(x => x.KEY == "SURVEY1STATUS").FirstOrDefault().VALUE;
            }
        }

        public string SurveyStatusControl2()
        {
            using (StockDatabaseEntities sc = new StockDatabaseEntities())
            {
                return sc.SETTINGS.Where(x => x.KEY == "SURVEY2STATUS").FirstOrDefault().VALUE;
            }
        }

        public void SurveyDone()
        {
            using (StockDatabaseEntities sc = new StockDatabaseEntities())
            {
                // Marks the first survey as done by writing "1". The row must exist.
                sc.SETTINGS.Where(x => x.KEY.Equals("SURVEY1STATUS")).FirstOrDefault().VALUE = "1";
                sc.SaveChanges();
            }
        }

        public void SurveyDone2()
        {
            using (StockDatabaseEntities sc = new StockDatabaseEntities())
            {
                // This is the same as SurveyDone but for the SURVEY2STATUS row.
                sc.SETTINGS.Where(x => x.KEY.Equals("SURVEY2STATUS")).FirstOrDefault().VALUE = "1";
                sc.SaveChanges();
            }
        }

        public List<BARCODEDIMENSION> FastSales()
        {
            // In remote mode the list comes from the data service, and the local menu filter below
            // is not applied.
            if (MelsaFen.DataAccess.DataServiceFactory.UseRemote)
                return MelsaFen.DataAccess.DataServiceFactory.Current.GetQuickSalesProducts();
            return FastSalesLocal();
        }

        public List<BARCODEDIMENSION> FastSalesLocal()
        {
            using (StockDatabaseEntities sc = new StockDatabaseEntities())
            {
                // Only rows with a positive slot are kept, in ascending slot order, so button
                // positions follow QUICKSALES.
                var items = sc.BARCODEDIMENSION
                    .OrderBy(x => x.QUICKSALES)
                    .Where(y => y.QUICKSALES > 0)
                    .ToList();

                // If the mode filter throws, the unfiltered list is returned instead of an error.
                try
                {
                    // Çalışma moduna göre menü filtresi uygulanır; hata olursa tüm hızlı satışlar döner.
                    return MelsaFen.utils.Restaurant.RestaurantMenuFilter
                        .FilterByMode(items)
                        .ToList();
                }
                catch
                {
                    return items;
                }
            }
        }

        /// <summary>
        /// Hızlı satış düğmelerini tab kuralına uygun şekilde düzeltir: her tab için art arda 1..N.
        /// </summary>
        public void ReindexQuickSales()
        {
            try
            {
                // The per-tab capacity decides tab boundaries. A value of zero or less would make
                // the division below meaningless, so the method returns early.
                int maxPerTab = GetQuickSalesMaxCount();
                if (maxPerTab <= 0) return;

                using (StockDatabaseEntities sc = new StockDatabaseEntities())
                {
                    var all = sc.BARCODEDIMENSION.Where(x => x.QUICKSALES > 0).OrderBy(x => x.QUICKSALES).ToList();
                    bool changed = false;
                    // Each row's tab is (slot-1)/maxPerTab. For example, with maxPerTab 12, slots
                    // 3, 5, 14 and 20 fall into tabs 0, 0, 1 and 1.
                    foreach (var g in all.GroupBy(x =>
                    {
                        int slot = x.QUICKSALES;
                        return (slot - 1) / maxPerTab; // 0..(TabCount-1)
                    }).OrderBy(g => g.Key))
                    {
                        // Rows are packed from the first slot of their own tab, and no row moves
                        // to another tab. Continuing the example, tab 0 gets slots 1 and 2, and
                        // tab 1 gets 13 and 14.
                        int baseSlot = g.Key * maxPerTab + 1;
                        int order = 0;
                        foreach (var row in g.OrderBy(x => x.QUICKSALES))
                        {
                            int target = baseSlot + order;
                            if (row.QUICKSALES != target)
                            {
                                row.QUICKSALES = target;
                                changed = true;
                            }
                            order++;
                        }
                    }
                    // The save and the log entry happen only if at least one slot actually moved.
                    if (changed)
                    {
                        sc.SaveChanges();
                        Logger.Info("ReindexQuickSales", "Hızlı satış sıralaması (tab sınırları korunarak) düzeltildi. Toplam: " + all.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so callers never see an exception from
                // renumbering.
                Logger.Error("ReindexQuickSales", ex.Message);
            }
        }

        public List<COMPANY> lisanceInfo()
        {
            // In remote mode the company list comes from the data service. Otherwise every local
            // COMPANY row is returned.
            if (MelsaFen.DataAccess.DataServiceFactory.UseRemote)
                return MelsaFen.DataAccess.DataServiceFactory.Current.GetCompanies();
            using (StockDatabaseEntities sc = new StockDatabaseEntities())
            {
                return sc.COMPANY.ToList();
            }
        }

        public void userInformationUpdate(string oldUserName, string userName, string password, string status)
        {
            using (StockDatabaseEntities sc = new StockDatabaseEntities())
            {
                // First throws if no user has oldUserName. The lookup is by exact username, and
                // the same row is then renamed.
                USER user = sc.USER.Where(x => x.USERNAME == oldUserName).First();
                user.USERNAME = userName;
                user.PASSWORD = password;
                user.STATUS = status;
                sc.SaveChanges();
            }
        }

        /// <summary>
        /// BARCODEVALUEHISTORY tablosunda belirtilen barkoda ait kayıtları getirir.
        /// Sadece barkod üzerinden ilgili ürünün tüm fiyat/stok hareketleri listelenir.
        /// POS database kullanımı InvariantCulture ile decimal parse eder (virgül/nokta sorunu).
        /// </summary>
        private static List<BARCODEVALUEHISTORY> QueryBarcodeValueHistoryForBarcode(string barcodeKey, bool restrictToPriceStockTypes)
        {
            var results = new List<BARCODEVALUEHISTORY>();
            // The barcode is trimmed, and a null or blank key returns an empty list without
            // touching the database.
            string key = (barcodeKey ?? "").Trim();
            if (string.IsNullOrEmpty(key)) return results;

            // The schema check runs before the query so that the table is in place when it is
            // read.
            EnsureBarcodeValueHistorySchema();
            // The type list is fixed text added to the SQL, while the barcode itself is passed as
            // a parameter.
            string typeFilter = restrictToPriceStockTypes
                ? " AND b.[TYPE] IN (3,14,6,15,9,16,13,17,18,19,20,21,22) "
                : "";

            try
            {
                using (SqlCeConnection con = new SqlCeConnection(MelsaFen.Props.FileProps.ConnString))
                {
                    con.Open();
                    using (SqlCeCommand cmd = new SqlCeCommand(
                        "SELECT b.BARCODE, b.[DATE], b.[TYPE], b.OLDVALUE, b.NEWVALUE, b.USERID, u.USERNAME FROM BARCODEVALUEHISTORY b LEFT JOIN [USER] u ON b.USERID = u.ID " +
                        "WHERE UPPER(LTRIM(RTRIM(b.BARCODE))) = UPPER(@bc) " + typeFilter +
                        "ORDER BY b.[DATE] DESC", con))
                    {
                        // Both sides are compared trimmed and upper-cased, so " abc" and "ABC"
                        // match. Results come back newest first.
                        cmd.Parameters.AddWithValue("@bc", key);
                        using (SqlCeDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The reader indexes follow the SELECT column order: 0 is barcode
                                // and 6 is username. A null username leaves USER unset.
                                string userName = reader.IsDBNull(6) ? null : (reader.GetString(6) ?? "").Trim();
                                results.Add(new BARCODEVALUEHISTORY
                                {
                                    BARCODE = reader.IsDBNull(0) ? key : (reader.GetString(0) ?? "").Trim(),
                                    DATE = reader.GetDateTime(1),
                                    TYPE = Convert.ToInt16(reader.GetValue(2)),
                                    OLDVALUE = reader.IsDBNull(3) ? (double?)null : Convert.ToDouble(reader.GetValue(3), System.Globalization.CultureInfo.InvariantCulture),
                                    NEWVALUE = reader.IsDBNull(4) ? (double?)null : Convert.ToDouble(reader.GetValue(4), System.Globalization.CultureInfo.InvariantCulture),
                                    USERID = Convert.ToInt32(reader.GetValue(5), System.Globalization.CultureInfo.InvariantCulture),
                                    USER = !string.IsNullOrEmpty(userName) ? new USER { USERNAME = userName } : null
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rows read before a failure are still returned. The error is only logged.
                Logger.Error("QueryBarcodeValueHistoryForBarcode", ex.Message);
            }
            return results;
        }

        public List<BARCODEVALUEHISTORY> ProductValueHistory(string oldbarcode)
        {
            // Limits the history to the fixed set of TYPE codes listed in the query.
            return QueryBarcodeValueHistoryForBarcode(oldbarcode, restrictToPriceStockTypes: true);
        }

        /// <summary>Barkod sorgusunda tüm hareketler.</summary>
        public List<BARCODEVALUEHISTORY> ProductBarcodeValueHistoryAll(string barcode)
        {
            // Returns every history type for the barcode.
            return QueryBarcodeValueHistoryForBarcode(barcode, restrictToPriceStockTypes: false);
        }

        public List<USER> Login(string username, string password)
        {
            using (StockDatabaseEntities sc = new StockDatabaseEntities())
            {
                // The username is trimmed and a null password becomes "", so null inputs never
                // reach the query.
                string key = (username ?? "").Trim();
                string pass = password ?? "";
                // The first attempt asks the database for an exact username and password on a
                // non-deleted user.
                var result = sc.USER
                    .Where(x => x.USERNAME == key && x.PASSWORD == pass && x.DELETED == false)
                    .ToList();
                if (result.Count > 0)
                    return result;

                // The fallback loads all non-deleted users and matches usernames trimmed and
                // case-insensitively, while passwords must match exactly. For example, stored
                // "Admin " matches input "admin" only with the identical password. No match
                // returns an empty list.
                return sc.USER
                    .Where(x => x.DELETED == false)
                    .ToList()
                    .Where(x => x.USERNAME != null
                        && string.Equals(x.USERNAME.Trim(), key, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(x.PASSWORD ?? "", pass, StringComparison.Ordinal))
                    .ToList();
            }
        }
    }
}
