/*
 * Mirrors DBOperations operations for a terminal by turning each one into a blocking HTTP call
 * through DesktopClientApi. JSON "items" arrays are mapped back into the local entity types. Reads
 * go through Get and writes through Send. Both wait synchronously, so callers block until the
 * response arrives, and API failures surface as exceptions unless a method catches them. Filters
 * the endpoint is not given are applied afterwards in memory, with -1 or null meaning "no filter".
 * Str, Bool and Date turn missing or null tokens into null, false and default(DateTime).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using MelsaFen.Data.utils;
using MelsaFen.DesktopClient;
using MelsaFen.utils;

namespace MelsaFen.DataAccess
{
    /// <summary>
    /// Ek kasada DBOperations'ın uzak ikizleri: her çağrı ana kasanın köprü API'sine
    /// (stores/{StoreId}/api/…) gider; ana kasa aynı DBOperations metodunu kendi SDF'inde çalıştırır.
    /// </summary>
    public static class RemoteDbClient
    {
        /// <summary>
        /// Builds a new API client per call, from the given config or else from
        /// HqBranchCatalog.EffectiveClientConfig().
        /// </summary>
        private static DesktopClientApi Api(DesktopClientConfig cfg = null)
        {
            return new DesktopClientApi(cfg ?? HqBranchCatalog.EffectiveClientConfig());
        }

        /// <summary>
        /// Returns the response's "items" array, or an empty array when that key is missing or not
        /// an array, so list methods then return empty lists.
        /// </summary>
        private static JArray Get(string path, DesktopClientConfig cfg = null)
        {
            var o = Api(cfg).GetAsync(path).GetAwaiter().GetResult();
            return o["items"] as JArray ?? new JArray();
        }

        /// <summary>
        /// Has no config parameter, so every write goes to the effective client config; the
        /// response body is discarded.
        /// </summary>
        private static void Send(string method, string path, object body)
        {
            // GetAwaiter().GetResult() blocks the calling thread and rethrows the original
            // exception rather than wrapping it in an AggregateException.
            Api().SendUserAsync(method, path, body).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Null becomes an empty string before escaping, so a null search term sends an empty value
        /// instead of throwing.
        /// </summary>
        private static string Esc(string s) => Uri.EscapeDataString(s ?? "");
        private static string Str(JToken t) => t == null || t.Type == JTokenType.Null ? null : t.ToString();
        private static int Int(JToken t) => RemoteApiDataService.ToInt(t);
        private static double Dbl(JToken t) => RemoteApiDataService.ToDouble(t);
        /// <summary>
        /// Accepts a JSON boolean or a numeric value, where any nonzero number counts as true: true
        /// or 1 gives true, and 0 or null gives false.
        /// </summary>
        private static bool Bool(JToken t) => t != null && (t.Type == JTokenType.Boolean ? t.Value<bool>() : Int(t) != 0);

        /// <summary>
        /// Date tokens are used directly. Strings are parsed with the invariant culture, keeping
        /// their DateTimeKind. An unparsable string yields default(DateTime), because TryParse sets
        /// d to that value on failure.
        /// </summary>
        private static DateTime Date(JToken t)
        {
            if (t == null || t.Type == JTokenType.Null) return default(DateTime);
            if (t.Type == JTokenType.Date) return t.Value<DateTime>();
            DateTime d;
            DateTime.TryParse(t.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out d);
            return d;
        }

        #region Katalog (kategoriler, altkategoriler, markalar, birimler)

        public static List<BRANDDIMENSION> GetAllBrands()
        {
            // Deleted records are included; callers filter on DELETED themselves, as
            // GetAllSubCategories does.
            return Get("markalar").Select(j => new BRANDDIMENSION { BRANDID = Int(j["id"]), NAME = Str(j["name"]), DELETED = Bool(j["deleted"]) }).ToList();
        }

        public static List<CATDIMENSION> GetAllCategories()
        {
            return Get("kategoriler").Select(j => new CATDIMENSION { CATID = Int(j["id"]), NAME = Str(j["name"]), DELETED = Bool(j["deleted"]) }).ToList();
        }

        public static List<SUBCATDIMENSION> GetAllSubCat()
        {
            return Get("altkategoriler").Select(j => new SUBCATDIMENSION
            {
                SUBCATID = Int(j["id"]), CATID = Int(j["catId"]), NAME = Str(j["name"]), DELETED = Bool(j["deleted"])
            }).ToList();
        }

        /// <summary>
        /// Downloads every subcategory, then keeps only the undeleted ones of catid, sorted by
        /// name.
        /// </summary>
        public static List<SUBCATDIMENSION> GetAllSubCategories(int catid)
        {
            return GetAllSubCat().Where(x => x.CATID == catid && !x.DELETED).OrderBy(x => x.NAME).ToList();
        }

        public static List<UNITDIMENSION> GetAllUnits()
        {
            return Get("birimler").Select(j => new UNITDIMENSION { UNITID = Int(j["id"]), NAME = Str(j["name"]), DELETED = Bool(j["deleted"]) }).ToList();
        }

        public static void AddBrand(string name) => Send("POST", "markalar", new { name });
        public static void AddCategory(string name) => Send("POST", "kategoriler", new { name });
        public static void AddUnit(string name) => Send("POST", "birimler", new { name });
        public static void AddSubCat(string name, int catid) => Send("POST", "altkategoriler", new { name, catId = catid });

        /// <summary>
        /// The id is resolved by an exact match on the old name in a freshly fetched list. When
        /// names are duplicated, the first match is renamed.
        /// </summary>
        public static void EditBrandName(string name, string oldname) =>
            Rename("markalar", GetAllBrands().Where(x => x.NAME == oldname).Select(x => x.BRANDID), name, oldname);
        public static void EditCatName(string name, string oldname) =>
            Rename("kategoriler", GetAllCategories().Where(x => x.NAME == oldname).Select(x => x.CATID), name, oldname);
        public static void EditSubCatName(string name, string oldname) =>
            Rename("altkategoriler", GetAllSubCat().Where(x => x.NAME == oldname).Select(x => x.SUBCATID), name, oldname);
        public static void EditUnitName(string name, string oldname) =>
            Rename("birimler", GetAllUnits().Where(x => x.NAME == oldname).Select(x => x.UNITID), name, oldname);

        /// <summary>Ana kasa kaydı id ile günceller; eski ad listede yoksa yerel sürüm gibi hata verir.</summary>
        private static void Rename(string kind, IEnumerable<int> ids, string name, string oldname)
        {
            // DefaultIfEmpty(0) turns "no match" into 0. The check below rejects that value, and
            // it rejects any non-positive id from the server the same way.
            var id = ids.DefaultIfEmpty(0).First();
            if (id <= 0)
                throw new InvalidOperationException("Kayıt bulunamadı: " + oldname);
            Send("PUT", kind + "/" + id.ToString(CultureInfo.InvariantCulture), new { name });
        }

        /// <summary>
        /// Deletes go by id in the path and send no body.
        /// </summary>
        public static void DeleteBrand(string name, int id) => Send("POST", "markalar/delete/" + id, null);
        public static void DeleteCategory(string name, int id) => Send("POST", "kategoriler/delete/" + id, null);
        public static void DeleteUnit(string name, int id) => Send("POST", "birimler/delete/" + id, null);

        /// <summary>Ana kasa son alt kategoriyi silmeyi 400 ile reddeder: false.</summary>
        public static bool DeleteSubCat(string name, int id)
        {
            try
            {
                // Only exceptions whose message starts with "400" become false. Any other failure
                // propagates to the caller.
                Send("POST", "altkategoriler/delete/" + id, null);
                return true;
            }
            catch (Exception ex) when (ex.Message.StartsWith("400", StringComparison.Ordinal))
            {
                return false;
            }
        }

        #endregion

        #region Ürün / stok

        /// <summary>
        /// Ana kasadan tam listeyi (ad aramasıyla) alır, kalan filtreleri yerel GetAllProducts gibi uygular.
        /// </summary>
        public static List<BARCODEDIMENSION> GetAllProducts(string barcode, string name, int catid, int subcatid, int unitid, int brandid,
            double lowquantity, double highquantity, double lowsalesprice, double highsalesprice,
            double lowbuyingprice, double highbuyingprice, bool lossProducts, bool stockuotProducts, DesktopClientConfig cfg)
        {
            // Only the name goes to the server as the search term. The barcode prefix and every
            // numeric or flag filter run here on the full list. For example, catid 5 with
            // lowquantity 10 keeps rows where CATID is 5 and QUANTITY is at least 10. Because -1
            // means "off", a real bound of -1 cannot be expressed.
            var json = Api(cfg).GetAsync("stok?full=1" + (name == null ? "" : "&search=" + Esc(name))).GetAwaiter().GetResult();
            return RemoteApiDataService.MapProductList(json).Where(x =>
                (barcode == null || x.BARCODE.StartsWith(barcode))
                && (catid == -1 || x.CATID == catid) && (subcatid == -1 || x.SUBCATID == subcatid)
                && (unitid == -1 || x.UNITID == unitid) && (brandid == -1 || x.BRANDID == brandid)
                && (lowquantity == -1 || x.QUANTITY >= lowquantity) && (highquantity == -1 || x.QUANTITY <= highquantity)
                && (lowsalesprice == -1 || x.SALESPRICE >= lowsalesprice) && (highsalesprice == -1 || x.SALESPRICE <= highsalesprice)
                && (lowbuyingprice == -1 || x.BUYINGPRICE >= lowbuyingprice) && (highbuyingprice == -1 || x.BUYINGPRICE <= highbuyingprice)
                && (lossProducts == false || x.SALESPRICE <= x.BUYINGPRICE)
                && (stockuotProducts == false || x.QUANTITY < 0)).ToList();
        }

        public static void AddBarcodeDimension(string barcode, string name, int catid, int subcatid, int brandid, int unitid,
            double quantity, double salesprice, double buyingprice, double kdv, bool yerli, int criticalstock,
            double salesprice2, double salesprice3, double salesprice4, double salesprice5, string productCode)
        {
            // The anonymous member names (catId, salePrice, criticalLevel, …) are the JSON keys
            // the server reads, so renaming them changes the request.
            Send("POST", "stok", new
            {
                barcode, name, catId = catid, subCatId = subcatid, brandId = brandid, unitId = unitid, quantity,
                salePrice = salesprice, buyingPrice = buyingprice, kdv, yerli, criticalLevel = criticalstock,
                salesPrice2 = salesprice2, salesPrice3 = salesprice3, salesPrice4 = salesprice4, salesPrice5 = salesprice5, productCode
            });
        }

        /// <summary>Ana kasa ürünü eski barkoduyla günceller; başarısızlık false döner (yerel sürüm gibi).</summary>
        public static bool UpdateBarcodeDimension(string oldbarcode, string newbarcode, string name, int catid, int subcatid, int brandid, int unitid,
            double quantity, double salesprice, double buyingprice, double kdv, bool yerli, int criticalstock,
            double salesprice2, double salesprice3, double salesprice4, double salesprice5, string productCode)
        {
            try
            {
                // The old barcode is trimmed and escaped into the path, while the new one travels
                // in the body, which allows the barcode itself to change. Any failure is logged
                // and returned as false instead of thrown.
                Send("PUT", "stok/" + Esc((oldbarcode ?? "").Trim()), new
                {
                    barcode = newbarcode, name, catId = catid, subCatId = subcatid, brandId = brandid, unitId = unitid, quantity,
                    salePrice = salesprice, buyingPrice = buyingprice, kdv, yerli, criticalLevel = criticalstock,
                    salesPrice2 = salesprice2, salesPrice3 = salesprice3, salesPrice4 = salesprice4, salesPrice5 = salesprice5, productCode
                });
                return true;
            }
            catch (Exception ex)
            {
                MelsaFen.Business.Logger.Error("RemoteDbClient.UpdateBarcodeDimension", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sent as a one-element array to the bulk-delete endpoint.
        /// </summary>
        public static void RemoveBarcodeDimension(string barcode) => Send("POST", "stok/toplusil", new[] { barcode });

        /// <summary>Miktara ekleme (delta), yerel UpdateQuantity gibi.</summary>
        public static void UpdateQuantity(string barcode, double quantity) =>
            Send("POST", "stok/miktar-delta", new[] { new { barcode, newQuantity = quantity } });

        public static void SetQuickSales(string barcode, int index) => Send("POST", "stok/hizlisatis", new { barcode, index });

        #endregion

        #region Ayarlar

        /// <summary>
        /// The key is escaped into the path, so keys with spaces or slashes remain a single path
        /// segment.
        /// </summary>
        public static void UpdateSetting(string key, string value) => Send("PUT", "ayarlar/" + Esc(key), new { value });
        public static void DeleteSetting(string key) => Send("DELETE", "ayarlar/" + Esc(key), null);

        public static List<USER> GetAllUsers()
        {
            // Users come back sorted by username.
            return Get("users").Select(j => new USER { ID = Int(j["id"]), USERNAME = Str(j["username"]), STATUS = Str(j["status"]) })
                .OrderBy(x => x.USERNAME).ToList();
        }

        #endregion

        #region Cari

        public static bool AddAccount(int type, string name, string contact, string phone, string phone2, string address, string city,
            string district, string vdaire, string vkn, string mail, double limit, int status, out string errorMessage)
        {
            return TrySend("POST", "cari", new { type, name, contact, phone, phone2, address, city, district, vdaire, vkn, mail, limit, status }, out errorMessage);
        }

        public static bool UpdateAccount(int accountid, int type, string name, string contact, string phone, string phone2, string address,
            string city, string district, string vdaire, string vkn, string mail, double limit, int status, out string errorMessage)
        {
            return TrySend("PUT", "cari/" + accountid, new { type, name, contact, phone, phone2, address, city, district, vdaire, vkn, mail, limit, status }, out errorMessage);
        }

        /// <summary>
        /// Turns any exception from Send into false plus its message; errorMessage stays null on
        /// success.
        /// </summary>
        private static bool TrySend(string method, string path, object body, out string errorMessage)
        {
            errorMessage = null;
            try
            {
                Send(method, path, body);
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The id is sent as an invariant-culture string inside a one-element array, while
        /// RemoveAccountHistory sends numeric ids.
        /// </summary>
        public static void DeleteAccount(int id) => Send("POST", "cari/toplusil", new[] { id.ToString(CultureInfo.InvariantCulture) });

        /// <summary>Ana kasa adla arar; tür, durum, telefon ve bakiye filtreleri burada uygulanır.</summary>
        public static List<ReportAccounts> GetAccountsReport(int filteredType, string filteredName, int filteredStatus, string filteredPhone, int filteredTotal,
            DesktopClientConfig cfg = null)
        {
            // Only the name goes to the server; type, status, phone and balance filters run here.
            // Phone matching is a substring test, with a null phone treated as empty. Any
            // filteredTotal other than -1 keeps only nonzero balances. For example, type 1 with
            // total 0 keeps customers (type 1) that have any nonzero balance.
            return Get("cari?search=" + Esc(filteredName), cfg).Select(j => new ReportAccounts
            {
                ID = Int(j["id"]), TYPE = Int(j["type"]), NAME = Str(j["name"]), PHONE = Str(j["phone"]),
                LIMIT = Dbl(j["limit"]), STATUS = Int(j["status"]), ACCOUNTHISTORYPRICE = Dbl(j["balance"])
            }).Where(a => (filteredType == -1 || a.TYPE == filteredType) && (filteredStatus == -1 || a.STATUS == filteredStatus)
                          && (string.IsNullOrEmpty(filteredPhone) || (a.PHONE ?? "").Contains(filteredPhone))
                          && (filteredTotal == -1 || a.ACCOUNTHISTORYPRICE != 0)).ToList();
        }

        public static List<ACCOUNTHISTORY> GetAccountHistory(int accountid, int type)
        {
            // A missing transactionId or invoiceId becomes null, but a present transactionId must
            // parse as a long or the call throws. The type filter runs locally, and -1 keeps all
            // entries.
            return Get("cari/hareket/" + accountid).Select(j => new ACCOUNTHISTORY
            {
                ID = Int(j["id"]), ACCOUNTID = Int(j["accountId"]), TIMESTAMP = Date(j["timestamp"]), TYPE = Int(j["type"]),
                PRICE = Dbl(j["price"]), NOTE = Str(j["note"]),
                TRANSACTIONID = Str(j["transactionId"]) == null ? (long?)null : long.Parse(Str(j["transactionId"]), CultureInfo.InvariantCulture),
                INVOICEID = Str(j["invoiceId"]) == null ? (int?)null : Int(j["invoiceId"]),
                DELETED = Bool(j["deleted"]), USERID = Int(j["userId"]), PAYMENTSTATUS = Int(j["paymentstatus"])
            }).Where(h => type == -1 || h.TYPE == type).ToList();
        }

        public static void RemoveAccountHistory(int id) => Send("POST", "cari/hareket/toplusil", new[] { id });

        #endregion

        #region Satış / fatura raporları

        public static List<ReportSalesDimension> GetSalesFact(DateTime startDate, DateTime endDate, int catid, int subcatid, int brandid,
            string name, int salesStatus, int userid, DesktopClientConfig cfg)
        {
            // Dates go as escaped round-trip "o" strings. Every filter is sent to the server, so
            // nothing is filtered afterwards.
            var path = "satislar?baslangic=" + Esc(startDate.ToString("o", CultureInfo.InvariantCulture))
                       + "&bitis=" + Esc(endDate.ToString("o", CultureInfo.InvariantCulture)) + "&arama=" + Esc(name)
                       + "&catId=" + catid + "&subCatId=" + subcatid + "&brandId=" + brandid
                       + "&salesStatus=" + salesStatus + "&userId=" + userid;
            return Get(path, cfg).Select(j => new ReportSalesDimension
            {
                TRANSACTIONID = (long)Dbl(j["transactionId"]), BARCODE = Str(j["barcode"]), NAME = Str(j["productName"]),
                QUANTITY = Dbl(j["quantity"]), TIMESTAMP = Date(j["timestamp"]), BUYINGPRICE = Dbl(j["buyingPrice"]),
                SALESPRICE = Dbl(j["salesPrice"]), CASHVALUE = Dbl(j["cashValue"]), CREDITVALUE = Dbl(j["creditValue"]),
                ONSALESVALUE = Dbl(j["onSalesValue"]), FOODVALUE = Dbl(j["foodValue"])
            }).ToList();
        }

        public static void DeleteSalesTransaction(long transactionId) => Send("POST", "satislar/sil", new { transactionId });

        public static List<ReportInvoices> GetInvoices(string invoiceno, string companyname, DesktopClientConfig cfg)
        {
            // The company name is searched on the server; the invoice-number substring filter runs
            // here, with an empty invoiceno keeping all.
            return Get("invoices?search=" + Esc(companyname), cfg).Select(j => new ReportInvoices
            {
                ID = Int(j["invoiceId"]), INVOICENO = Str(j["invoiceNo"]), OWNERNAME = Str(j["customerName"]),
                TIMESTAMP = Date(j["date"]), QUANTITY = Dbl(j["item"]), PRICE = Dbl(j["price"])
            }).Where(i => string.IsNullOrEmpty(invoiceno) || (i.INVOICENO ?? "").Contains(invoiceno)).ToList();
        }

        public static List<ReportInvoices> GetInvoiceDetails(int invoiceid)
        {
            // Each detail row carries the invoice id passed in, not one read from the response.
            return Get("invoicedetails/" + invoiceid).Select(j => new ReportInvoices
            {
                ID = invoiceid, BARCODE = Str(j["barcode"]), PRODUCTNAME = Str(j["productName"]), QUANTITY = Dbl(j["quantity"]),
                UNITNAME = Str(j["unitName"]), PRICE = Dbl(j["price"]), DISCOUNT = Dbl(j["discount"]), KDV = Dbl(j["kdv"])
            }).ToList();
        }

        #endregion
    }
}
