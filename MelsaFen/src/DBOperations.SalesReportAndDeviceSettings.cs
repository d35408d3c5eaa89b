/*
 * Builds the sales report, checks dimension names before insert or restore, validates account
 * field lengths, finds special units, and reads and writes printer and scale settings. In remote
 * mode, GetSalesFact and the unit and print-control getters hand the work to RemoteDbClient or
 * DataServiceFactory.Current, and the transaction lookups return empty lists. In local mode,
 * GetSalesFact joins SQL fragments that depend on which filters are set, runs the query on its own
 * SQL CE connection, and passes the rows through a restaurant-mode filter. Most other local
 * methods open a fresh StockDatabaseEntities for each call. The setting accessors wrap GetSetting
 * and UpdateSetting by key and turn missing or invalid values into fixed defaults.
 */
using System;
using System.Linq;
using System.Windows;
using System.Data.Entity;
using MelsaFen.Data.utils;
using System.Data.Common;
using MelsaFen.Props;
using System.Data.SqlServerCe;
using System.Collections.Generic;
using MelsaFen.DataAccess;
using MelsaFen.utils;
using System.Net.Http;

namespace MelsaFen
{
    public partial class DBOperations
    {
        /// <summary>
        /// Returns one row per sale line, with its payment split into cash, credit, on-account and
        /// food, plus account-history rows for some statuses. A value of -1 in catid, subcatid,
        /// brandid, salesStatus or userid turns that filter off, and an empty name turns off the
        /// name search.
        /// </summary>
        public List<utils.ReportSalesDimension> GetSalesFact(DateTime startDate, DateTime endDate, int catid, int subcatid, int brandid, string name, int salesStatus, int userid)
        {
            if (DataServiceFactory.UseRemote)
            {
                // In remote mode every filter is passed to the remote client along with a trailing
                // null argument, and the local query never runs.
                return RemoteDbClient.GetSalesFact(startDate, endDate, catid, subcatid, brandid, name, salesStatus, userid, null);
            }

            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                // The query runs on its own SqlCeConnection built from FileProps.ConnString, not
                // through the entity context.
                SqlCeConnection conn = new SqlCeConnection(FileProps.ConnString);
                // When the two dates are equal there is no upper bound, so every row at or after
                // startDate matches.
                string datefilter2 = startDate.Equals(endDate) ? " " : " AND ( TIMESTAMP <= @ENDDATE) ";
                // This first form matches NAME or TRANSACTIONID without table aliases. It feeds
                // the account-history union and transactionfilter before it is redefined further
                // down.
                string namefilter = name.Equals("") ? " " : " AND (NAME LIKE @NAME OR TRANSACTIONID = @TRANSACTIONID) ";
                string catfilter = (catid == -1) ? " " : " AND CATID = @CATID ";
                string subcatfilter = (subcatid == -1) ? " " : " AND SUBCATID = @SUBCATID ";
                string brandfilter = (brandid == -1) ? " " : " AND BRANDID = @BRANDID ";
                // This is only the starting value of havingfilter. Statuses 0, 1, 3 and 4 replace
                // it below.
                string salesStatusFilter = (salesStatus == -1 || salesStatus == 6 || salesStatus == 5) ? " " : " AND p.type = @PAYMENTSTATUS ";
                // For statuses -1, 3, 4, 5 and 6 there is no restriction. Any other status is
                // written straight into the SQL text as ACCOUNTHISTORY.PAYMENTSTATUS instead of
                // being bound as a parameter.
                string salesStatusFilterAccountHistory = (salesStatus == -1 || salesStatus == 3 || salesStatus == 5 ||
                    salesStatus == 6 || salesStatus == 4) ? " " : " AND ACCOUNTHISTORY.PAYMENTSTATUS = " + salesStatus.ToString() + " ";
                // Status 6 drops payment types 3, 5 and 6 from the inner sales rows, and status 5
                // keeps only types 5 and 6. Other statuses add no condition here.
                string salesStatusFilterSales = (salesStatus == 6) ? " and p.type != 3 and p.type != 5 and p.type != 6 " : (salesStatus == 5) ? " and (p.type = 5 or p.type = 6) " : " ";
                string havingfilter = salesStatusFilter;
                // These conditions act on the summed columns after grouping. Status 0 keeps lines
                // with cash, 1 keeps lines with credit, 4 keeps lines with food, and 3 keeps
                // on-account lines that have no cash, credit or food at all.
                if (salesStatus == 0)
                {
                    havingfilter = " having sum(CASH) > 0 ";
                }
                else if (salesStatus == 1)
                {
                    havingfilter = " having sum(CREDIT) > 0 ";
                }
                else if (salesStatus == 3)
                {
                    havingfilter = " having sum(ONSALES) > 0 and coalesce(sum(CASH),0) = 0 and coalesce(sum(CREDIT),0) = 0 and coalesce(sum(FOOD),0) = 0 ";
                }
                else if (salesStatus == 4)
                {
                    havingfilter = " having sum(FOOD) > 0 ";
                }
                string userfilter = (userid == -1) ? " " : " AND USERID = @USERID ";
                // Stays -1 when the name is not a whole number. For example "12345" gives 12345,
                // while "cola" or "" throws inside the try and leaves -1.
                long trfilter = -1;
                try
                {
                    trfilter = Convert.ToInt64(name);
                }
                catch (Exception ex)
                {

                }
                // A numeric name adds nothing here. A non-numeric name gives namefilter without
                // its TRANSACTIONID alternative, which leaves " AND (NAME LIKE @NAME  ) ". That is
                // then ANDed with the later namefilter in the sales WHERE clause.
                string transactionfilter = (trfilter != -1) ? " " : namefilter.Replace("OR TRANSACTIONID = @TRANSACTIONID"," ");
                // Statuses other than 4, 5 and 6 add account-history rows. Their columns are in
                // the same order as the outer select: transaction 0, empty barcode, quantity 1,
                // PRICE as the sales price, and a description built from NAME. Type 2 entries go
                // to CASH or CREDIT according to PAYMENTSTATUS 0 or 1. Type 1 entries with no
                // transaction id go to ONSALES.
                string paymentsfiltration = salesStatus == 6 || salesStatus == 5 || salesStatus == 4 ? " " : "UNION ALL SELECT 0,'',TIMESTAMP,1,PRICE,0, CASE WHEN ACCOUNTHISTORY.TYPE = 1 THEN NAME +' Nakit Borç Verildi'" +
                    "WHEN  ACCOUNTHISTORY.PAYMENTSTATUS = 0 THEN NAME +' Nakit ile Tahsilat Yapıldı'" +
                    "WHEN ACCOUNTHISTORY.TYPE = 2 AND ACCOUNTHISTORY.PAYMENTSTATUS = 1 THEN NAME +' K.Kartı ile Tahsilat Yapıldı' " +
                    "END AS NAME, " +
                    "CASE WHEN ACCOUNTHISTORY.TYPE = 2 AND ACCOUNTHISTORY.PAYMENTSTATUS = 0 THEN PRICE ELSE 0 END AS CASH, " +
                    "CASE WHEN ACCOUNTHISTORY.TYPE = 2 AND ACCOUNTHISTORY.PAYMENTSTATUS = 1 THEN PRICE ELSE 0 END AS CREDIT, " +
                    "CASE WHEN ACCOUNTHISTORY.TYPE = 1 THEN PRICE ELSE 0 END AS ONSALES, " +
                    "0 AS FOOD " +
                    "FROM ACCOUNTHISTORY" +
                    " INNER JOIN ACCOUNTS ON accounthistory.ACCOUNTID = ACCOUNTS.ID WHERE " +
                    "(ACCOUNTHISTORY.TYPE = 2 OR (ACCOUNTHISTORY.TYPE = 1 AND ACCOUNTHISTORY.TRANSACTIONID is null )) AND (ACCOUNTHISTORY.DELETED = 0 OR ACCOUNTHISTORY.DELETED is null) AND (TIMESTAMP >= @STARTDATE) " + datefilter2 + namefilter + userfilter + salesStatusFilterAccountHistory;
                // This is redefined only after paymentsfiltration has been built, because the
                // union must keep the unaliased form. The sales query adds the S alias and can
                // also match a barcode exactly.
                namefilter = name.Equals("") ? " " : " AND (NAME LIKE @NAME OR S.TRANSACTIONID = @TRANSACTIONID OR S.BARCODE = @BARCODE ) ";
                // The inner query groups each sale line by payment type and puts that type's sum
                // into one column. Types 0 and 5 count as cash, type 2 is subtracted from cash,
                // types 1 and 6 count as credit, type 3 is on-account, and type 4 is food. The
                // outer query adds these up again so each line ends as a single row. Transaction 0
                // never joins any payments. The ORDER BY sorts the whole union.
                SqlCeCommand comm = new SqlCeCommand("select TRANSACTIONID," +
                        "BARCODE," +
                        "TIMESTAMP," +
                        "QUANTITY," +
                        "SALESPRICE," +
                        "BUYINGPRICE," +
                        "NAME, " +
                        "sum(CASH) as CASH, " +
                        "sum(CREDIT) as CREDIT, " +
                        "sum(ONSALES) as ONSALES, " +
                        "sum(FOOD) as FOOD " +
                        "from ( SELECT s.TRANSACTIONID,S.BARCODE,TIMESTAMP,S.QUANTITY,S.SALESPRICE,S.BUYINGPRICE,NAME, " +
                        "case when p.type = 0 THEN sum(p.value) " +
                        "when p.type = 2 THEN sum(p.value) * -1 " +
                        "when p.type = 5 THEN sum(p.value) " +
                        "END AS CASH, " +
                        "case when p.type = 1 THEN sum(p.value) " +
                        "when p.type = 6 THEN sum(p.value) " +
                        "END AS CREDIT, " +
                        "case when p.type = 3 THEN sum(p.value) " +
                        "END AS ONSALES, " +
                        "case when p.type = 4 THEN sum(p.value) " +
                        "END AS FOOD " +
                        "FROM SALESFACT AS S " +
                        "LEFT JOIN BARCODEDIMENSION AS B ON S.BARCODE = B.BARCODE " +
                        "LEFT JOIN PAYMENTHISTORY as P ON  s.TRANSACTIONID = p.TRANSACTIONID AND s.TRANSACTIONID <> 0 " +
                        "WHERE (TIMESTAMP >= @STARTDATE) " + salesStatusFilterSales + datefilter2 + namefilter + catfilter + subcatfilter + brandfilter + userfilter + transactionfilter + " group by s.TRANSACTIONID,S.BARCODE,TIMESTAMP,S.QUANTITY,S.SALESPRICE,S.BUYINGPRICE,NAME,p.type) as t " +
                        "group by TRANSACTIONID," +
                        "BARCODE," +
                        "TIMESTAMP," +
                        "QUANTITY," +
                        "SALESPRICE," +
                        "BUYINGPRICE," +
                        "NAME " + havingfilter + paymentsfiltration + " ORDER BY TIMESTAMP DESC", conn);
                // Every parameter is added even when no fragment refers to it.
                comm.Parameters.AddWithValue("@STARTDATE", startDate);
                comm.Parameters.AddWithValue("@ENDDATE", endDate);
                // Wraps the upper-cased search text in wildcards to match anywhere in the name.
                // For example "cola" becomes "%COLA%".
                comm.Parameters.AddWithValue("@NAME", '%' + name.ToUpper() + '%');
                comm.Parameters.AddWithValue("@CATID", catid);
                comm.Parameters.AddWithValue("@SUBCATID", subcatid);
                comm.Parameters.AddWithValue("@BRANDID", brandid);
                comm.Parameters.AddWithValue("@PAYMENTSTATUS", salesStatus);
                comm.Parameters.AddWithValue("@USERID", userid);
                // This is -1 when the name was not numeric. It is only referenced while the name
                // filter is active.
                comm.Parameters.AddWithValue("@TRANSACTIONID", trfilter);
                comm.Parameters.AddWithValue("@BARCODE", name.ToUpper()); 
                conn.Open();
                SqlCeDataReader rdr = comm.ExecuteReader();
                List<utils.ReportSalesDimension> result = new List<utils.ReportSalesDimension>();
                while (rdr.Read())
                {
                    utils.ReportSalesDimension _sales = new ReportSalesDimension();
                    _sales.TRANSACTIONID = Convert.ToInt64(rdr["TRANSACTIONID"]);
                    _sales.BARCODE = rdr["BARCODE"].ToString();
                    _sales.TIMESTAMP = Convert.ToDateTime(rdr["TIMESTAMP"]);
                    _sales.QUANTITY = Convert.ToDouble(rdr["QUANTITY"]);
                    _sales.SALESPRICE = Convert.ToDouble(rdr["SALESPRICE"]);
                    _sales.BUYINGPRICE = Convert.ToDouble(rdr["BUYINGPRICE"]);

                    _sales.NAME = rdr["NAME"].ToString();

                    // A payment column is NULL when a line had no payment of that type, and it is
                    // read as 0.
                    _sales.CASHVALUE = rdr["CASH"] == DBNull.Value ? 0 : Convert.ToDouble(rdr["CASH"]);
                    _sales.CREDITVALUE = rdr["CREDIT"] == DBNull.Value ? 0 : Convert.ToDouble(rdr["CREDIT"]);
                    _sales.ONSALESVALUE = rdr["ONSALES"] == DBNull.Value ? 0 : Convert.ToDouble(rdr["ONSALES"]);
                    try
                    {
                        // Any exception while reading FOOD also gives 0.
                        _sales.FOODVALUE = rdr["FOOD"] == DBNull.Value ? 0 : Convert.ToDouble(rdr["FOOD"]);
                    }
                    catch (Exception)
                    {
                        _sales.FOODVALUE = 0;
                    }
                    result.Add(_sales);
                }
                conn.Close();
                // The list is returned through RestaurantMenuFilter.FilterSalesFactsByMode rather
                // than as read.
                return utils.Restaurant.RestaurantMenuFilter.FilterSalesFactsByMode(result);
            }
        }
        /// <summary>
        /// Returns the non-deleted brands whose trimmed stored name equals the argument exactly.
        /// The argument itself is not trimmed, so a caller that passes " Marka" gets no match.
        /// </summary>
        public List<BRANDDIMENSION> BrandCheckDeleted(string newbrandname)
        {
            using(StockDatabaseEntities db = new StockDatabaseEntities())
            {
                return db.BRANDDIMENSION.Where(x => x.NAME.Trim() == newbrandname && x.DELETED == false).ToList();
            }
        }
        /// <summary>
        /// Checks the fields in a fixed order and returns the Turkish message for the first one
        /// that is too long, or null when all of them fit. The limits are 100 for name, 200 for
        /// address, 15 for phones and VKN, and 50 for the others.
        /// </summary>
        public static string ValidateAccountFieldLengths(string name, string contact, string phone, string phone2,
            string address, string city, string district, string vdaire, string vkn, string mail)
        {
            if (ExceedsMaxLen(name, 100))
            {
                return "Ünvan en fazla 100 karakter olabilir.";
            }

            if (ExceedsMaxLen(contact, 50))
            {
                return "Yetkili kişi en fazla 50 karakter olabilir.";
            }

            if (ExceedsMaxLen(phone, 15))
            {
                return "Telefon en fazla 15 karakter olabilir (boşluk veya tire dahil).";
            }

            if (ExceedsMaxLen(phone2, 15))
            {
                return "İkinci telefon en fazla 15 karakter olabilir.";
            }

            if (ExceedsMaxLen(address, 200))
            {
                return "Adres en fazla 200 karakter olabilir.";
            }

            if (ExceedsMaxLen(city, 50))
            {
                return "İl en fazla 50 karakter olabilir.";
            }

            if (ExceedsMaxLen(district, 50))
            {
                return "İlçe en fazla 50 karakter olabilir.";
            }

            if (ExceedsMaxLen(vdaire, 50))
            {
                return "Vergi dairesi en fazla 50 karakter olabilir.";
            }

            if (ExceedsMaxLen(vkn, 15))
            {
                return "VKN / TCKN alanı en fazla 15 karakter olabilir.";
            }

            if (ExceedsMaxLen(mail, 50))
            {
                return "E-posta en fazla 50 karakter olabilir.";
            }

            return null;
        }

        /// <summary>
        /// Null or empty never counts as too long. Length is measured after Trim, so "0555 123 45
        /// 67 " with its trailing space counts as 14 characters.
        /// </summary>
        private static bool ExceedsMaxLen(string value, int max)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            return value.Trim().Length > max;
        }
        /// <summary>
        /// A null name becomes "" and is passed through ClampCatDimensionName, so it compares the
        /// same way stored category names were clamped. Only categories that are not deleted are
        /// returned.
        /// </summary>
        public List<CATDIMENSION> CatCheckDeleted(string newcatname)
        {
            string newKey = ClampCatDimensionName(newcatname ?? "");
            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                return db.CATDIMENSION.Where(x => x.NAME == newKey && x.DELETED == false).ToList();
            }
        }

        /// <summary>
        /// In remote mode this returns an empty list without querying anything.
        /// </summary>
        public List<SALESFACT> GetReturnedTransactionItems(Int64 transactionid)
        {
            if (DataServiceFactory.UseRemote)
            {
                return new List<SALESFACT>();
            }

            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                return db.SALESFACT.Where(x => x.TRANSACTIONID == transactionid).ToList();
            }
        }

        /// <summary>
        /// In remote mode this returns an empty list without querying anything.
        /// </summary>
        public List<PAYMENTHISTORY> GetPaymentHistory(Int64 transactionid)
        {
            if (DataServiceFactory.UseRemote)
            {
                return new List<PAYMENTHISTORY>();
            }

            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                return db.PAYMENTHISTORY.Where(x => x.TRANSACTIONID == transactionid).ToList();
            }
        }
        /// <summary>
        /// Looks up the category id by its clamped name, then clears DELETED on every subcategory
        /// of that category in a single save. First throws when no category has that name.
        /// </summary>
        public void SubcatCheckDeletedAdd(string catname)
        {
            string catKey = ClampCatDimensionName(catname ?? "");
            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                var catid = db.CATDIMENSION.Where(x => x.NAME == catKey).Select(y => y.CATID).First();
                var item = db.SUBCATDIMENSION.Where(x => x.CATID == catid).ToList();
                foreach (SUBCATDIMENSION i in item)
                {
                    i.DELETED = false;
                }

                db.SaveChanges();
            }
        }

        public List<SUBCATDIMENSION> SubCatCheckDeleted(string newsubcatname)
        {
            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                return db.SUBCATDIMENSION.Where(x => x.NAME == newsubcatname && x.DELETED == false).ToList();
            }
        }

        /// <summary>
        /// Renames the first subcategory called oldname to the trimmed new name, undeletes it and
        /// moves it to the named category. Either First throws if its name is not found, and in
        /// that case nothing is saved.
        /// </summary>
        public void EditSubCatName2(string name, string oldname, string catname)
        {
            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                var i = db.SUBCATDIMENSION.Where(x => x.NAME == oldname).First();
                var catid = db.CATDIMENSION.Where(x => x.NAME == catname).Select(y => y.CATID).First();

                i.NAME = name.Trim();
                i.DELETED = false;
                i.CATID = catid;
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Exact, untrimmed name match limited to units that are not deleted.
        /// </summary>
        public List<UNITDIMENSION> UnitCheckDeleted(string newunitname)
        {
            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                return db.UNITDIMENSION.Where(x => x.NAME == newunitname && x.DELETED == false).ToList();
            }
        }

        /// <summary>
        /// Returns null when no deleted product has this barcode. SingleOrDefault throws when more
        /// than one deleted row shares it.
        /// </summary>
        public BARCODEDIMENSION GetDeletedProduct(string barcode)
        {
            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                return db.BARCODEDIMENSION.Where(x => x.BARCODE == barcode && x.DELETED == true).SingleOrDefault();
            }
        }

        /// <summary>
        /// In remote mode the unit comes from the data service. Otherwise the local lookup below
        /// runs.
        /// </summary>
        public UNITDIMENSION GetKG()
        {
            if (DataServiceFactory.UseRemote)
            {
                return DataServiceFactory.Current.GetKgUnit();
            }

            return GetKGLocal();
        }

        /// <summary>Satış birimi <c>UNITDIMENSION.NAME</c> (KG) veya İngilizce eşleşmesi yoksa yedek ada bakar.</summary>
        public UNITDIMENSION GetKGLocal()
        {
            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                // Loads every unit into memory and compares names ignoring case. The translated
                // name is tried first, then the literal "KG". The result is null when neither
                // exists.
                string kgUnitName = MelsaFen.utils.TranslateHelper.checkAndTranslate("KG");
                var units = db.UNITDIMENSION.ToList();
                var exact = units.FirstOrDefault(x =>
                    string.Equals(x.NAME, kgUnitName, StringComparison.OrdinalIgnoreCase));
                if (exact == null)
                {
                    exact = units.FirstOrDefault(x =>
                        string.Equals(x.NAME, "KG", StringComparison.OrdinalIgnoreCase));
                }
                return exact;
            }
        }

        /// <summary>Gram birimi (GR, GRAM, G benzeri).</summary>
        public UNITDIMENSION GetGramUnit()
        {
            // Takes the first unit, in GetAllUnits order, whose trimmed name is GR, GRAM or G,
            // ignoring case. Any exception gives null.
            try
            {
                var units = GetAllUnits();
                if (units == null) return null;
                return units.FirstOrDefault(x =>
                    x != null && x.NAME != null &&
                    (string.Equals(x.NAME.Trim(), "GR", StringComparison.OrdinalIgnoreCase) ||
                     string.Equals(x.NAME.Trim(), "GRAM", StringComparison.OrdinalIgnoreCase) ||
                     string.Equals(x.NAME.Trim(), "G", StringComparison.OrdinalIgnoreCase)));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>UNITDIMENSION.NAME = ADET olan satırı döndürür; yoksa oluşturmaya çalışır.</summary>
        public UNITDIMENSION GetAdetUnit()
        {
            // Local helper shared by the first lookup and the second lookup after the insert.
            UNITDIMENSION FindAdet(IEnumerable<UNITDIMENSION> units)
            {
                if (units == null) return null;
                return units.FirstOrDefault(x =>
                    x != null && x.NAME != null &&
                    string.Equals(x.NAME.Trim(), "ADET", StringComparison.OrdinalIgnoreCase));
            }

            try
            {
                var u = FindAdet(GetAllUnits());
                if (u != null) return u;
                // A failure in AddUnit is ignored. The second lookup decides the result, and it is
                // null if ADET still does not exist.
                try { AddUnit("ADET"); } catch { }
                return FindAdet(GetAllUnits());
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// In remote mode the unit comes from the data service. Otherwise the local lookup below
        /// runs.
        /// </summary>
        public UNITDIMENSION GetBarcodeScales()
        {
            if (DataServiceFactory.UseRemote)
            {
                return DataServiceFactory.Current.GetBarcodeScalesUnit();
            }

            return GetBarcodeScalesLocal();
        }

        public UNITDIMENSION GetBarcodeScalesLocal()
        {
            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                // Same two-step match as the KG lookup: the translated name first, then the
                // literal "BARKODLUTERAZI", ignoring case.
                string barcodeScaleUnitName = utils.TranslateHelper.checkAndTranslate("BARKODLUTERAZI");
                var units = db.UNITDIMENSION.ToList();
                var exact = units.FirstOrDefault(x =>
                    string.Equals(x.NAME, barcodeScaleUnitName, StringComparison.OrdinalIgnoreCase));
                if (exact == null)
                {
                    exact = units.FirstOrDefault(x =>
                        string.Equals(x.NAME, "BARKODLUTERAZI", StringComparison.OrdinalIgnoreCase));
                }
                return exact;
            }
        }

        /// <summary>
        /// Each of these setters writes its value to a single settings key through UpdateSetting.
        /// </summary>
        public void SetPrintTitle(string value)
        {
            UpdateSetting("PRINTTITLE", value);
        }

        public void SetScalesBeginCount(string value)
        {
            UpdateSetting("BSCALESBEGINCOUNT", value);
        }

        public void SetScalesEndCount(string value)
        {
            UpdateSetting("BSCALESENDCOUNT", value);
        }

        public void SetScalesType(string value)
        {
            UpdateSetting("BSCALESTYPE", value);
        }

        public void SetPrintSubTitle(string value)
        {
            UpdateSetting("PRINTSUBTITLE", value);
        }

        public void SetPrintType(string value)
        {
            UpdateSetting("PRINTTYPE", value);
        }

        public void SetPrintControl(string value)
        {
            UpdateSetting("PRINTCONTROL", value);
        }

        public void SetPrintName(string value)
        {
            UpdateSetting("PRINTNAME", value);
        }

        public void SetPrintStickerType(string value)
        {
            UpdateSetting("PRINTSTICKERTYPE", value);
        }

        public string GetPrintTitle() 
        {
            return GetSetting("PRINTTITLE");
        }

        public string GetPrintSubTitle()
        {
            return GetSetting("PRINTSUBTITLE");
        }

        public string GetPrintStickerType()
        {
            return GetSetting("PRINTSTICKERTYPE");
        }

        /// <summary>
        /// An empty value stays empty. Any value other than "POS-80" is reported as "POS-58".
        /// </summary>
        public string GetPrintType()
        {
            var value = GetSetting("PRINTTYPE");
            if (value == "")
            {
                return "";
            }

            if (value == "POS-80")
            {
                return "POS-80";
            }

            if (value == "POS-58")
            {
                return "POS-58";
            }

            return "POS-58";
        }

        /// <summary>
        /// An empty value stays empty and "1" is kept. Every other stored value is reported as "2".
        /// </summary>
        public string GetScalesType()
        {
            var value = GetSetting("BSCALESTYPE");
            if (value == "")
            {
                return "";
            }

            if (value == "1")
            {
                return "1";
            }

            return "2";
        }

        public string GetPrinterName()
        {
            return GetSetting("PRINTNAME");
        }

        /// <summary>
        /// A blank or missing value becomes "0".
        /// </summary>
        public string GetScalesBeginCount()
        {
            var value = GetSetting("BSCALESBEGINCOUNT");
            return string.IsNullOrWhiteSpace(value) ? "0" : value;
        }

        public string GetScalesEndCount()
        {
            var value = GetSetting("BSCALESENDCOUNT");
            return string.IsNullOrWhiteSpace(value) ? "0" : value;
        }

        public string GetSalesScaleComPort()
        {
            return GetSetting("SALES_SCALE_COM_PORT");
        }

        public void SetSalesScaleComPort(string portName)
        {
            // Null is stored as an empty string.
            UpdateSetting("SALES_SCALE_COM_PORT", portName ?? string.Empty);
        }

        public int GetSalesScaleModel()
        {
            // A value that is missing, not numeric, or negative is read as 0.
            if (!int.TryParse(GetSetting("SALES_SCALE_MODEL"), out int v) || v < 0) return 0;
            return v;
        }

        public void SetSalesScaleModel(int model)
        {
            // Negative models are stored as 0, which matches the read-side default.
            UpdateSetting("SALES_SCALE_MODEL", Math.Max(0, model).ToString());
        }

        public int GetSalesScaleBaud()
        {
            // A value that is missing, not numeric, zero or negative is read as 9600 baud.
            if (!int.TryParse(GetSetting("SALES_SCALE_BAUD"), out int v) || v <= 0) return 9600;
            return v;
        }

        public void SetSalesScaleBaud(int baud)
        {
            // A non-positive baud rate is stored as 9600.
            UpdateSetting("SALES_SCALE_BAUD", (baud > 0 ? baud : 9600).ToString());
        }

        /// <summary>
        /// Both paths default to 2 when there is no setting. In remote mode a non-numeric value
        /// also gives 2. In local mode the SETTINGS table is read directly, and Convert.ToInt32
        /// throws on a non-numeric value.
        /// </summary>
        public int GetPrintControl()
        {
            if (DataServiceFactory.UseRemote)
            {
                if (!int.TryParse(GetSetting("PRINTCONTROL"), out int value))
                {
                    return 2;
                }

                return value;
            }

            using (StockDatabaseEntities db = new StockDatabaseEntities())
            {
                var item = db.SETTINGS.Where(x => x.KEY == "PRINTCONTROL").FirstOrDefault();
                if (item != null) return Convert.ToInt32(item.VALUE);
                return 2;
            }
        }

    }
}
