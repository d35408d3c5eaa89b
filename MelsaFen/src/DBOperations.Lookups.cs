/*
 * Provides the lookups and queries behind the partial DBOperations class. These cover user
 * password changes and user lists, name-existence checks and name-to-ID lookups for the category,
 * subcategory, unit and brand tables, and product searches by barcode, name, category,
 * subcategory, brand and scale barcode. Each method opens its own StockDatabaseEntities context,
 * or a raw SqlCe connection for the KDV map, and disposes it before returning, so results are
 * materialized lists or detached entities. Several public entry points send the call to
 * DataServiceFactory.Current when UseRemote is set and otherwise call their Local counterpart.
 * Most product results pass through RestaurantMenuFilter, and any exception it throws is swallowed
 * so the unfiltered result is used.
 */
#pragma warning disable CS8981 // type name only contains lowercase ASCII characters (pre-existing naming)
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Threading;
using MelsaFen.Data.utils;
using MelsaFen.Props;
using MelsaFen.utils;

namespace MelsaFen
{
    public partial class DBOperations
    {
        /// <summary>Self-service / kullanıcı yönetimi şifre değişikliği. Kayıt yoksa false.</summary>
        public bool UpdateUserPassword(string username, string password)
        {
            // A null username becomes empty and is trimmed, so a blank name returns false without
            // opening the database.
            var u = (username ?? "").Trim();
            if (string.IsNullOrEmpty(u)) return false;
            using (var stockDatabaseEntities = new StockDatabaseEntities())
            {
                // The first attempt is an exact match done by the store, which is cheap when the
                // stored name has no padding.
                var user = stockDatabaseEntities.USER.FirstOrDefault(x =>
                    x.DELETED == false && x.USERNAME == u);
                // The fallback loads every non-deleted user into memory and compares trimmed names
                // case-insensitively, so a stored "ali " matches the input "Ali".
                if (user == null)
                {
                    // SDF'deki ham USERNAME alanı (boşluk), sorguda Trim'lenmemiş olabilir.
                    user = stockDatabaseEntities.USER.Where(x => x.DELETED == false).ToList().FirstOrDefault(x =>
                        x.USERNAME != null && string.Equals(x.USERNAME.Trim(), u, StringComparison.OrdinalIgnoreCase));
                }
                if (user == null) return false;
                // The password is written exactly as passed; this method applies no transformation
                // to it.
                user.PASSWORD = password;
                // SaveChanges returns the number of written entries, so an existing user can still
                // yield false when the change tracker sees no change, as when the same password is
                // set again.
                return stockDatabaseEntities.SaveChanges() > 0;
            }
        }

        /// <summary>
        /// Tüm kullanıcıları getirir
        /// </summary>

        public List<USER> GetCompanyUser()
        {
            using (var stockDatabaseEntities = new StockDatabaseEntities())
            {
                // ToList runs the query before the context is disposed; deleted users are
                // excluded.
                var user = stockDatabaseEntities.USER.Where(x => x.DELETED == false).ToList();
                return user;
            }
        }

        /// <summary>
        /// Category names used as lookup keys are capped at this many characters by
        /// ClampCatDimensionName.
        /// </summary>
        private const int CatDimensionNameMaxLength = 50;

        private const int SubCatDimensionNameMaxLength = 50;

        /// <summary>
        /// Null or empty gives "", otherwise the name is trimmed and then cut, so a 60-character
        /// name keeps its first 50 characters.
        /// </summary>
        private static string ClampCatDimensionName(string name)
        {
            if (string.IsNullOrEmpty(name)) return "";
            var t = name.Trim();
            return t.Length > CatDimensionNameMaxLength ? t.Substring(0, CatDimensionNameMaxLength) : t;
        }

        private static string ClampSubCatDimensionName(string name)
        {
            if (string.IsNullOrEmpty(name)) return "";
            var t = name.Trim();
            return t.Length > SubCatDimensionNameMaxLength ? t.Substring(0, SubCatDimensionNameMaxLength) : t;
        }

        /// <summary>
        /// Kategori Adını kontrol eder
        /// </summary>
        public List<CATDIMENSION> CategoryCheck(string newcatname)
        {
            // Clamping makes the lookup compare against the trimmed, at most 50-character form; a
            // null argument searches for the empty string.
            var n = ClampCatDimensionName(newcatname ?? "");
            using (var stockDatabaseEntities = new StockDatabaseEntities())
            {
                // An empty list means no category has this name; more than one row is returned if
                // duplicates exist.
                var category = stockDatabaseEntities.CATDIMENSION.Where(x => x.NAME == n).ToList();
                return category;
            }
        }

        /// <summary>Kullanıcı oluşturmada aynı kullanıcı adı kontrolü — silinmemiş kullanıcılar, boşluk ve büyük/küçük harf farkı gözetilmeden.</summary>
        public List<USER> AddUserCheck(string newusername)
        {
            // Trimming here matches the trimmed stored names compared below, so " Ali" and "ali"
            // count as the same user.
            var u = (newusername ?? "").Trim();
            using (var stockDatabaseEntities = new StockDatabaseEntities())
            {
                // The comparison runs in memory after loading all non-deleted users, because Trim
                // and OrdinalIgnoreCase are applied in C# rather than in the store query.
                return stockDatabaseEntities.USER.Where(x => !x.DELETED).ToList().Where(x =>
                    x.USERNAME != null && string.Equals(x.USERNAME.Trim(), u, StringComparison.OrdinalIgnoreCase)
                ).ToList();
            }
        }

        /// <summary>
        /// Birim Adını kontrol eder
        /// </summary>
        public List<UNITDIMENSION> UnitCheck(string newunitname)
        {
            using (var stockDatabaseEntities = new StockDatabaseEntities())
            {
                // Unlike the category check, the name is neither trimmed nor clamped, so
                // surrounding spaces make it a different name.
                var unitname = stockDatabaseEntities.UNITDIMENSION.Where(x => x.NAME == newunitname).ToList();
                return unitname;
            }
        }

        /// <summary>
        /// Alt Kategori Adını kontrol eder
        /// </summary>
        public List<SUBCATDIMENSION> SubCatCheck(string newsubcatname)
        {
            using (var stockDatabaseEntities = new StockDatabaseEntities())
            {
                // The raw name is compared as given, with no trimming or clamping.
                var subcategory = stockDatabaseEntities.SUBCATDIMENSION.Where(x => x.NAME == newsubcatname).ToList();
                return subcategory;
            }
        }

        /// <summary>
        /// Marka Adını kontrol eder
        /// </summary>
        public List<BRANDDIMENSION> BrandCheck(string newbrandname)
        {
            using (var stockDatabaseEntities = new StockDatabaseEntities())
            {
                // The raw name is compared as given; an empty list means the brand name is unused.
                var brandname = stockDatabaseEntities.BRANDDIMENSION.Where(x => x.NAME == newbrandname).ToList();
                return brandname;
            }
        }

        /// <summary>
        /// Combobox'da seçilen Kategori İD'sini getirir.
        /// </summary>
        public int GetCategoryID(string selectedValue)
        {
            // The key is clamped the same way as in CategoryCheck so both methods resolve the same
            // name.
            var key = ClampCatDimensionName(selectedValue ?? "");
            using (var stockDatabaseEntities = new StockDatabaseEntities())
            {
                // First throws InvalidOperationException when no category has this name; callers
                // must pass an existing name.
                var CatId = stockDatabaseEntities.CATDIMENSION.Where(y => y.NAME == key).Select(x => x.CATID).First();
                return CatId;
            }
        }

        /// <summary>
        /// Kullanıcının İD'sini getirir
        /// </summary>

        public int GetUserID()
        {
            using (var stockDatabaseEntities = new StockDatabaseEntities())
            {
                // This takes the ID of whatever row the query returns first, with no filter on
                // DELETED and no ordering; First throws if the USER table is empty.
                var UserId = stockDatabaseEntities.USER.Select(x => x.ID).First();
                return UserId;
            }
        }

        /// <summary>
        /// Combobox'da seçilen Alt Kategori İD'sini getirir.
        /// </summary>
        public int GetSubCategoryID(string selectedValue)
        {
            using (var stockDatabaseEntities = new StockDatabaseEntities())
            {
                // The name is compared untrimmed, and First throws InvalidOperationException when
                // there is no match.
                var SubCatId = stockDatabaseEntities.SUBCATDIMENSION.Where(y => y.NAME == selectedValue).Select(x => x.SUBCATID).First();
                return SubCatId;
            }
        }

        /// <summary>
        /// Combobox'da seçilen Ürün Birimi İD'sini getirir.
        /// </summary>
        public int GetUnitID(string selectedValue)
        {
            using (var stockDatabaseEntities = new StockDatabaseEntities())
            {
                // A blank selection returns 0 before any query runs.
                if (string.IsNullOrWhiteSpace(selectedValue))
                    return 0;
                var trimmed = selectedValue.Trim();
                // FirstOrDefault yields 0 for an unknown name as well, so callers see 0 for both
                // "nothing selected" and "not found".
                var UnitId = stockDatabaseEntities.UNITDIMENSION.Where(y => y.NAME == trimmed).Select(x => x.UNITID).FirstOrDefault();
                return UnitId;
            }
        }

        /// <summary>
        /// Combobox'da seçilen Marka İD'sini getirir.
        /// </summary>
        public int GetBrandID(string selectedValue)
        {
            using (var stockDatabaseEntities = new StockDatabaseEntities())
            {
                // The name is compared untrimmed, and First throws InvalidOperationException when
                // no brand matches.
                var BrandId = stockDatabaseEntities.BRANDDIMENSION.Where(y => y.NAME == selectedValue).Select(x => x.BRANDID).First();
                return BrandId;
            }
        }

        /// <summary>
        /// Ürünün bilgilerini alır
        /// </summary>
        public BARCODEDIMENSION GetProduct(string barcode)
        {
            // In remote mode the remote service handles the whole lookup, and the local fallback
            // matching and mode filter below are not applied here.
            if (DataAccess.DataServiceFactory.UseRemote)
                return DataAccess.DataServiceFactory.Current.GetProduct(barcode);
            return GetProductLocal(barcode);
        }

        /// <summary>Ödeme ekranı KDV güncellemesi: aktif ürünlerin barkod → KDV haritası tek sorguda.</summary>
        public System.Collections.Generic.Dictionary<string, double> GetActiveProductKdvMap(System.Collections.Generic.IEnumerable<string> barcodesFilter = null)
        {
            // Keys are case-insensitive, so a later lookup with "abc" finds a row stored as "ABC".
            var map = new System.Collections.Generic.Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            System.Collections.Generic.HashSet<string> filter = null;
            // A null filter means every active product is returned; a non-null filter limits the
            // map to the listed barcodes.
            if (barcodesFilter != null)
            {
                filter = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var b in barcodesFilter)
                {
                    if (!string.IsNullOrWhiteSpace(b)) filter.Add(b.Trim());
                }
                // If the filter held only blank entries, an empty map is returned without opening
                // the database.
                if (filter.Count == 0) return map;
            }

            // Raw ADO.NET reads just two columns in one pass instead of loading full entities.
            using (var sqlConnection = new SqlCeConnection(FileProps.ConnString))
            using (var cmd = new SqlCeCommand("SELECT BARCODE, KDV FROM BARCODEDIMENSION WHERE DELETED=@d", sqlConnection))
            {
                // DELETED is bound to false, so only active products are read.
                cmd.Parameters.AddWithValue("@d", false);
                sqlConnection.Open();
                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // Barcodes are trimmed so padded stored values match trimmed filter
                        // entries; blank barcodes are skipped.
                        var bc = ((rdr[0]?.ToString()) ?? "").Trim();
                        if (bc.Length == 0) continue;
                        if (filter != null && !filter.Contains(bc)) continue;
                        // If two rows share a barcode after trimming, the later row read
                        // overwrites the earlier one; a NULL KDV is stored as 0.
                        map[bc] = rdr[1] == DBNull.Value ? 0d : Convert.ToDouble(rdr[1]);
                    }
                }
            }
            // Barcodes that appear in the filter but not in the table are simply absent from the
            // map.
            return map;
        }

        /// <summary>Ürünü yerel veritabanından barkodla getirir.</summary>
        public BARCODEDIMENSION GetProductLocal(string barcode)
        {
            using (var stockDatabaseEntities = new StockDatabaseEntities())
            {
                // A null barcode throws NullReferenceException here; callers must pass a string.
                var searchBarcode = barcode.Trim();

                // 1) Tam eşleşme
                var barcodeDimension = stockDatabaseEntities.BARCODEDIMENSION
                    .Include("UNITDIMENSION")
                    .Where(x => x.BARCODE == searchBarcode && x.DELETED == false)
                    .FirstOrDefault();

                // 2) Eşleşme yoksa: aynı uzunlukta, aranan barkodla başlayan kayıt
                if (barcodeDimension == null)
                {
                    barcodeDimension = stockDatabaseEntities.BARCODEDIMENSION
                        .Include("UNITDIMENSION")
                        .Where(x => x.BARCODE.StartsWith(searchBarcode) && x.BARCODE.Length == searchBarcode.Length && x.DELETED == false)
                        .FirstOrDefault();
                }

                // Neither the exact match nor the prefix match found an active product.
                if (barcodeDimension == null)
                    return null;

                // Sistem satış barkodları mod filtresine girmez.
                if (IsSystemSalesBarcode(barcodeDimension.BARCODE))
                    return barcodeDimension;

                // Geçerli modda görünmeyen ürün açılmaz.
                try
                {
                    // Any exception from the mode filter is swallowed, and the product is returned
                    // as if it were visible.
                    if (!utils.Restaurant.RestaurantMenuFilter.IsProductVisibleInCurrentMode(barcodeDimension))
                        return null;
                }
                catch { }

                // The returned entity has UNITDIMENSION already loaded, so it can be read after
                // the context is disposed.
                return barcodeDimension;
            }
        }

        /// <summary>
        /// Satış (tarama) akışında metin ile ürün arama
        /// </summary>
        /// <param name="value"> Aranacak ürün adı veya barkod</param>
        public List<BARCODEDIMENSION> GetProductByNameByBarcode(string value)
        {
            // Remote search is capped at 20 results, the same cap the local path applies after
            // filtering.
            if (DataAccess.DataServiceFactory.UseRemote)
                return DataAccess.DataServiceFactory.Current.SearchProducts(value, 20);

            using (var stockDatabaseEntities = new StockDatabaseEntities())
            {
                // Names are trimmed and uppercased but the search value is used as passed, so a
                // lowercase value can only match by exact barcode; the newest 40 rows are fetched.
                var productNameByBarcode = stockDatabaseEntities.BARCODEDIMENSION
                    .Include("UNITDIMENSION")
                    .Where(x => (x.NAME.Trim().ToUpper().Contains(value) || x.BARCODE == value) && x.DELETED == false)
                    .OrderByDescending(x => x.UPDATEDDATE)
                    .Take(40)
                    .ToList();

                // The two special product rows are taken out of search results by their exact
                // names.
                var muhtelif = productNameByBarcode.FirstOrDefault(r => r.NAME == "MUHTELİF");
                var iskonto = productNameByBarcode.FirstOrDefault(r => r.NAME == "İSKONTO");
                // Remove with a null argument finds nothing and leaves the list unchanged when a
                // special row was not fetched.
                productNameByBarcode.Remove(muhtelif);
                productNameByBarcode.Remove(iskonto);

                try
                {
                    // Filtering happens before cutting to 20, so hidden products do not use up
                    // slots; if the filter throws, up to 40 rows are returned.
                    productNameByBarcode = utils.Restaurant.RestaurantMenuFilter.FilterByMode(productNameByBarcode).Take(20).ToList();
                }
                catch { }

                return productNameByBarcode;
            }
        }

        /// <summary>
        /// Ürün adına göre arama
        /// </summary>
        public List<BARCODEDIMENSION> GetProductByName(string name)
        {
            // This uses the same 20-result cap in both remote and local mode.
            if (DataAccess.DataServiceFactory.UseRemote)
                return DataAccess.DataServiceFactory.Current.SearchProducts(name, 20);
            return GetProductByNameLocal(name, 20);
        }

        /// <summary>Ürün adına göre yerel veritabanında arama.</summary>
        public List<BARCODEDIMENSION> GetProductByNameLocal(string name, int take = 20)
        {
            using (var stockDatabaseEntities = new StockDatabaseEntities())
            {
                // Invariant uppercasing makes the search case-insensitive against the store-side
                // ToUpper of names; a blank query returns an empty list without querying.
                var query = (name ?? "").Trim().ToUpperInvariant();
                if (string.IsNullOrEmpty(query))
                    return new List<BARCODEDIMENSION>();

                // Twice the requested count is fetched, at least 2, to leave room for rows the
                // mode filter removes; for take 20, 40 rows are read and at most 20 are returned.
                var products = stockDatabaseEntities.BARCODEDIMENSION
                    .AsNoTracking()
                    .Include("UNITDIMENSION")
                    .Where(x => x.DELETED == false && x.NAME != null && x.NAME.ToUpper().Contains(query))
                    .OrderByDescending(x => x.UPDATEDDATE)
                    .Take(Math.Max(take, 1) * 2)
                    .ToList();
                try
                {
                    // If the filter throws, the unfiltered rows are cut to the requested count
                    // instead.
                    return utils.Restaurant.RestaurantMenuFilter.FilterByMode(products).Take(take).ToList();
                }
                catch { return products.Take(take).ToList(); }
            }
        }

        /// <summary>
        /// Barkodlu terazi ürününü getirir.
        /// </summary>
        public BARCODEDIMENSION GetBarcodeScalesProduct(string barcode)
        {
            if (DataAccess.DataServiceFactory.UseRemote)
                return DataAccess.DataServiceFactory.Current.GetBarcodeScalesProduct(barcode);
            return GetBarcodeScalesProductLocal(barcode);
        }

        /// <summary>Kategoriye göre ürünleri getirir.</summary>
        public List<BARCODEDIMENSION> GetProductByCatId(int catId)
        {
            using (var stockDatabaseEntities = new StockDatabaseEntities())
            {
                // Rows with a null UPDATEDDATE are excluded, and the rest are ordered newest
                // first.
                var prod = stockDatabaseEntities.BARCODEDIMENSION
                    .Where(x => x.CATID == catId && x.DELETED == false && x.UPDATEDDATE != null)
                    .OrderByDescending(x => x.UPDATEDDATE)
                    .ToList();
                try
                {
                    // When the mode filter throws, the full unfiltered category list is returned.
                    return utils.Restaurant.RestaurantMenuFilter.FilterByMode(prod).ToList();
                }
                catch { return prod; }
            }
        }

        /// <summary>
        /// Alt Kategoriye göre ürünleri getirir
        /// </summary>
        public List<BARCODEDIMENSION> GetProductBySubCatId(int subcatId)
        {
            using (var stockDatabaseEntities = new StockDatabaseEntities())
            {
                // Rows without UPDATEDDATE are left out, as in the category query.
                var prod = stockDatabaseEntities.BARCODEDIMENSION
                    .Where(x => x.SUBCATID == subcatId && x.DELETED == false && x.UPDATEDDATE != null)
                    .OrderByDescending(x => x.UPDATEDDATE)
                    .ToList();
                try
                {
                    return utils.Restaurant.RestaurantMenuFilter.FilterByMode(prod).ToList();
                }
                catch { return prod; }
            }
        }

        /// <summary>
        /// Markaya göre ürünleri getirir.
        /// </summary>
        public List<BARCODEDIMENSION> GetProductByBrandId(int brandId)
        {
            using (var stockDatabaseEntities = new StockDatabaseEntities())
            {
                // Only active products with a set UPDATEDDATE are returned, ordered newest first.
                var prod = stockDatabaseEntities.BARCODEDIMENSION
                    .Where(x => x.BRANDID == brandId && x.DELETED == false && x.UPDATEDDATE != null)
                    .OrderByDescending(x => x.UPDATEDDATE)
                    .ToList();
                try
                {
                    return utils.Restaurant.RestaurantMenuFilter.FilterByMode(prod).ToList();
                }
                catch { return prod; }
            }
        }

        /// <summary>Barkodlu terazi ürününü yerel veritabanından getirir.</summary>
        public BARCODEDIMENSION GetBarcodeScalesProductLocal(string barcode)
        {
            using (StockDatabaseEntities stockDatabaseEntities = new StockDatabaseEntities())
            {
                // The scale unit's name is resolved through TranslateHelper so it matches the unit
                // name as stored in the current language.
                string barcodeScaleUnitName = TranslateHelper.checkAndTranslate("BARKODLUTERAZI");
                // A product matches only when its barcode equals the trimmed input and its unit is
                // the scale unit; a null barcode throws.
                var barcodeDimension = stockDatabaseEntities.BARCODEDIMENSION.Include("UNITDIMENSION").Where(x => x.BARCODE == barcode.Trim() && x.UNITDIMENSION.NAME == barcodeScaleUnitName && x.DELETED == false).FirstOrDefault();
                if (barcodeDimension == null)
                    return null;
                try
                {
                    // A product hidden in the current mode returns null, but an exception from the
                    // filter lets the product through.
                    if (!utils.Restaurant.RestaurantMenuFilter.IsProductVisibleInCurrentMode(barcodeDimension))
                        return null;
                }
                catch { }
                return barcodeDimension;
            }
        }
    }
}
