/*
 * Decides which products, categories, brands and sales rows are shown depending on
 * RestaurantMode.IsRestaurantMode, treating barcodes that start with the RST- prefix as restaurant
 * menu items. The enabled menu categories are kept as a JSON integer list through
 * RestaurantSettingsStore, and a separate settings flag records that a selection was saved. Most
 * filters read that list through GetEnabledCategoryIds and use it as a category whitelist in
 * restaurant mode, while shop mode hides RST- items. Several methods open their own
 * StockDatabaseEntities context, and on a database error they log and fall back to the unfiltered
 * input or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelsaFen.Data.utils;

namespace MelsaFen.utils.Restaurant
{
    public static class RestaurantMenuFilter
    {
        /// <summary>
        /// Settings key for the JSON array of enabled category ids, read and written only through
        /// RestaurantSettingsStore.
        /// </summary>
        private const string Key = "REST_MENU_CATEGORIES";
        /// <summary>
        /// Settings key for the flag that MarkMenuSelectionConfigured sets to "1" through
        /// DBOperations.
        /// </summary>
        private const string KeyConfigured = "REST_MENU_CONFIGURED";
        /// <summary>RestaurantStockPickerWindow ile uyumlu menü barkod ön eki (sabit dizgi; yanlış sınıflandırma önlenir).</summary>
        public const string RestaurantBarcodePrefix = "RST-";

        /// <summary>
        /// Restoran kafe menüsü için hiç seçim yapılmadıysa false.
        /// Bayrak + CATEGORIES birlikte okunur (DB geçici hatası ayarları silmez).
        /// </summary>
        public static bool IsMenuSelectionConfigured()
        {
            // The flag counts when it is "1" or "true" (any case) after trimming. A missing flag
            // becomes an empty string and falls through to the stored category list. Any
            // exception, from either read, yields false.
            try
            {
                var db = new DBOperations();
                var flag = (db.GetSetting(KeyConfigured) ?? "").Trim();
                if (flag == "1" || string.Equals(flag, "true", StringComparison.OrdinalIgnoreCase))
                    return true;

                // Bayrak eksikse eski surumlerde kaydedilmis kategoriler hala geçerli
                return !string.IsNullOrWhiteSpace(RestaurantSettingsStore.Load(Key));
            }
            catch { return false; }
        }

        /// <summary>
        /// Errors are only logged, so callers are not told when the flag could not be written.
        /// </summary>
        public static void MarkMenuSelectionConfigured()
        {
            try { new DBOperations().UpdateSetting(KeyConfigured, "1"); }
            catch (Exception ex) { Business.Logger.Error("RestaurantMenuFilter.MarkMenuSelectionConfigured", ex.Message); }
        }

        /// <summary>Barkod menü önekiyle mi (büyük/küçük harf duyarsız).</summary>
        public static bool IsRestaurantBarcode(string barcode)
        {
            // A null or empty barcode is false; "rst-12" and "RST-12" are both true.
            return !string.IsNullOrEmpty(barcode) &&
                   barcode.StartsWith(RestaurantBarcodePrefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks run in a fixed order: null rows are dropped, rows with a blank barcode are kept,
        /// system sales barcodes are kept, shop mode keeps everything that is not RST-, and
        /// restaurant mode keeps RST- rows plus rows whose barcode maps to a whitelisted category.
        /// A null or empty input is returned as is, with null turned into a new list.
        /// </summary>
        public static List<ReportSalesDimension> FilterSalesFactsByMode(List<ReportSalesDimension> facts)
        {
            if (facts == null || facts.Count == 0)
                return facts ?? new List<ReportSalesDimension>();

            var restaurantMode = RestaurantMode.IsRestaurantMode;
            HashSet<int> whitelist = null;
            Dictionary<string, int> barcodeToCat = null;
            if (restaurantMode)
            {
                // If reading the saved ids throws, the whitelist is empty, and in restaurant mode
                // only blank, system and RST- rows survive.
                try { whitelist = new HashSet<int>(GetEnabledCategoryIds()); }
                catch { whitelist = new HashSet<int>(); }

                if (whitelist.Count > 0)
                {
                    // The lookup ignores case so a sales barcode matches its product whatever its
                    // letter case.
                    barcodeToCat = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                    try
                    {
                        using (var db = new StockDatabaseEntities())
                        {
                            var rows = db.BARCODEDIMENSION
                                .Where(x => !x.DELETED && x.BARCODE != null && x.BARCODE != "")
                                .Select(x => new { x.BARCODE, x.CATID })
                                .ToList();
                            foreach (var x in rows)
                            {
                                // When one barcode appears on several non-deleted products, the
                                // first row returned keeps its category, and the query sets no
                                // order.
                                if (!barcodeToCat.ContainsKey(x.BARCODE))
                                    barcodeToCat[x.BARCODE] = x.CATID;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MelsaFen.Business.Logger.Error("RestaurantMenuFilter.FilterSalesFactsByMode.map", ex.Message);
                        // With no map, every non-RST, non-system row is dropped in restaurant mode
                        // by the check further down.
                        barcodeToCat = null; 
                    }
                }
            }

            var outRows = new List<ReportSalesDimension>(facts.Count);
            foreach (var f in facts)
            {
                if (f == null) continue;
                var raw = f.BARCODE ?? "";
                if (string.IsNullOrWhiteSpace(raw))
                {
                    outRows.Add(f);
                    continue;
                }

                bool isRst = IsRestaurantBarcode(raw);
                // This runs before any mode check, so system sales rows appear in both modes even
                // if they carry the RST- prefix.
                if (DBOperations.IsSystemSalesBarcode(raw))
                {
                    outRows.Add(f);
                    continue;
                }

                // MARKET modu: RST-* satirlarini asla gosterme.
                if (!restaurantMode)
                {
                    if (!isRst)
                        outRows.Add(f);
                    continue;
                }

                // RESTORAN modu: RST-* her zaman görünür.
                if (isRst)
                {
                    outRows.Add(f);
                    continue;
                }

                // Example: with whitelist {3}, barcode "123" mapped to category 3 is kept, while
                // one mapped to 5 or not found at all is dropped.
                if (whitelist != null && whitelist.Count > 0 && barcodeToCat != null &&
                    barcodeToCat.TryGetValue(raw, out int cat) && whitelist.Contains(cat))
                {
                    outRows.Add(f);
                }
            }
            return outRows;
        }

        /// <summary>
        /// Runs a one-element sequence through FilterByMode so a single product follows exactly the
        /// same rules; null is never visible.
        /// </summary>
        public static bool IsProductVisibleInCurrentMode(BARCODEDIMENSION p)
        {
            if (p == null) return false;
            return FilterByMode(new[] { p }).Any();
        }

        /// <summary>
        /// A brand is shown when at least one of its non-deleted products would be visible in the
        /// current mode. Example: a brand whose products are all RST- is hidden in shop mode and
        /// shown in restaurant mode. On any error all non-null brands are returned unfiltered.
        /// </summary>
        public static List<BRANDDIMENSION> FilterBrandsByMode(IEnumerable<BRANDDIMENSION> brands)
        {
            if (brands == null) return new List<BRANDDIMENSION>();
            var all = brands.Where(b => b != null).ToList();
            try
            {
                using (var db = new StockDatabaseEntities())
                {
                    var restaurantMode = RestaurantMode.IsRestaurantMode;
                    var prefix = RestaurantBarcodePrefix;
                    HashSet<int> whitelist = null;
                    if (restaurantMode)
                    {
                        try { whitelist = new HashSet<int>(GetEnabledCategoryIds()); }
                        catch { whitelist = new HashSet<int>(); }
                    }

                    // Loads every non-deleted product's brand, barcode and category into memory
                    // and evaluates visibility there.
                    var rows = db.BARCODEDIMENSION
                        .Where(x => !x.DELETED)
                        .Select(x => new { x.BRANDID, x.BARCODE, x.CATID })
                        .ToList();

                    var visibleBrandIds = new HashSet<int>();
                    var usedBrandIds = new HashSet<int>();
                    foreach (var r in rows)
                    {
                        bool isRst = !string.IsNullOrEmpty(r.BARCODE) &&
                                     r.BARCODE.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
                        bool show;
                        if (!restaurantMode)
                            show = !isRst;
                        else
                            show = isRst || (whitelist != null && whitelist.Count > 0 && whitelist.Contains(r.CATID));
                        usedBrandIds.Add(r.BRANDID);
                        if (show) visibleBrandIds.Add(r.BRANDID);
                    }

                    // In shop mode, as with categories, a brand is hidden only when all its products
                    // are RST-; a brand with no products stays visible.
                    return all.Where(b => visibleBrandIds.Contains(b.BRANDID) || (!restaurantMode && !usedBrandIds.Contains(b.BRANDID))).ToList();
                }
            }
            catch (Exception ex)
            {
                MelsaFen.Business.Logger.Error("RestaurantMenuFilter.FilterBrandsByMode", ex.Message);
                return all;
            }
        }

        /// <summary>
        /// The Where is deferred, so the predicate runs when the result is enumerated, but the mode
        /// and the whitelist are read once, at call time. A null source gives an empty list.
        /// </summary>
        public static IEnumerable<BARCODEDIMENSION> FilterByMode(IEnumerable<BARCODEDIMENSION> source)
        {
            if (source == null) return new List<BARCODEDIMENSION>();
            var restaurantMode = RestaurantMode.IsRestaurantMode;
            HashSet<int> whitelistCatIds = null;
            if (restaurantMode)
            {
                try { whitelistCatIds = new HashSet<int>(GetEnabledCategoryIds()); }
                catch { whitelistCatIds = new HashSet<int>(); }
            }
            return source.Where(p =>
            {
                if (p == null) return false;
                // System sales barcodes pass in both modes before the RST- check.
                if (DBOperations.IsSystemSalesBarcode(p.BARCODE)) return true;

                bool isRst = IsRestaurantBarcode(p.BARCODE);
                if (!restaurantMode)
                    return !isRst;

                if (isRst) return true;
                // The product's own CATID is used directly, with no barcode lookup; an empty
                // whitelist hides every non-RST product in restaurant mode.
                return whitelistCatIds != null && whitelistCatIds.Contains(p.CATID);
            });
        }

        /// <summary>
        /// In restaurant mode a category is kept when it has at least one non-deleted RST- product,
        /// whatever the saved whitelist holds. In shop mode a category is hidden only when all of
        /// its non-deleted products are RST-. A category with no non-deleted products forms no
        /// group and so stays visible. Errors return all non-null categories.
        /// </summary>
        public static List<CATDIMENSION> FilterCategoriesByMode(IEnumerable<CATDIMENSION> cats)
        {
            if (cats == null) return new List<CATDIMENSION>();
            var restaurantMode = RestaurantMode.IsRestaurantMode;
            var all = cats.Where(c => c != null).ToList();
            try
            {
                using (var db = new StockDatabaseEntities())
                {
                    var prefix = RestaurantBarcodePrefix;

                    if (restaurantMode)
                    {
                        var validCatIds = db.BARCODEDIMENSION
                            .Where(x => !x.DELETED && x.BARCODE.StartsWith(prefix))
                            .Select(x => x.CATID)
                            .Distinct()
                            .ToList();
                        // Category ids are compared in memory against the list fetched above,
                        // keeping the input order.
                        return all.Where(c => validCatIds.Contains(c.CATID)).ToList();
                    }
                    else
                    {
                        var rstOnlyCatIds = db.BARCODEDIMENSION
                            .Where(x => !x.DELETED)
                            .GroupBy(x => x.CATID)
                            .Where(g => g.All(x => x.BARCODE.StartsWith(prefix)))
                            .Select(g => g.Key)
                            .ToList();
                        return all.Where(c => !rstOnlyCatIds.Contains(c.CATID)).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                MelsaFen.Business.Logger.Error("RestaurantMenuFilter.FilterCategoriesByMode", ex.Message);
                return all;
            }
        }

        /// <summary>
        /// Searches products for the current mode. A catId of zero or less applies no category
        /// filter. Names are matched against the upper-cased term and barcodes against the trimmed
        /// term as typed. Restaurant mode returns only RST- products and shop mode excludes them.
        /// Results are ordered by name and capped at max, and any error gives an empty list.
        /// </summary>
        public static List<BARCODEDIMENSION> SearchProductsForCurrentMode(int catId, string search, int max = 300)
        {
            var restaurantMode = RestaurantMode.IsRestaurantMode;
            var s = (search ?? "").Trim();
            var sUpper = s.ToUpper();

            try
            {
                using (var db = new StockDatabaseEntities())
                {
                    // Excludes deleted products, three fixed barcode values and unnamed products,
                    // and eagerly loads the related entities so they stay usable after the context
                    // is disposed.
                    var query = db.BARCODEDIMENSION
                        .Include("UNITDIMENSION").Include("CATDIMENSION")
                        .Include("SUBCATDIMENSION").Include("BRANDDIMENSION")
                        .Where(x => x.DELETED == false &&
                                    x.BARCODE != "%İ" && x.BARCODE != "%M" && x.BARCODE != "-İ" &&
                                    x.NAME != null && x.NAME != "");

                    if (catId > 0) query = query.Where(x => x.CATID == catId);
                    if (!string.IsNullOrEmpty(sUpper))
                        query = query.Where(x => x.NAME.Contains(sUpper) || x.BARCODE.StartsWith(s));

                    if (restaurantMode)
                        query = query.Where(x => x.BARCODE.StartsWith(RestaurantBarcodePrefix));
                    else
                        query = query.Where(x => !x.BARCODE.StartsWith(RestaurantBarcodePrefix));

                    return query.OrderBy(x => x.NAME).Take(max).ToList();
                }
            }
            catch (Exception ex)
            {
                MelsaFen.Business.Logger.Error("RestaurantMenuFilter.SearchProductsForCurrentMode", ex.Message);
                return new List<BARCODEDIMENSION>();
            }
        }

        // ========== Menü kategori seçimi (restoran) ==========
        public static List<int> GetEnabledCategoryIds()
        {
            // An empty or whitespace value, invalid JSON, or the JSON literal null all give an
            // empty list. Exceptions thrown by Load itself are not caught here, and the callers in
            // this class catch them.
            var raw = RestaurantSettingsStore.Load(Key);
            if (string.IsNullOrWhiteSpace(raw)) return new List<int>();
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(raw) ?? new List<int>();
            }
            catch (Exception ex)
            {
                MelsaFen.Business.Logger.Error("RestaurantMenuFilter.GetEnabledCategoryIds", ex.Message);
                return new List<int>();
            }
        }

        /// <summary>
        /// Boş = restoran modunda hiç kategori gösterilmez.
        /// </summary>
        public static void SaveEnabledCategoryIds(IEnumerable<int> ids)
        {
            // Duplicates and non-positive ids are removed, so [3,3,0,-1,5] is stored as [3,5].
            // Saving an empty list still marks the selection as configured.
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(
                (ids ?? Enumerable.Empty<int>()).Distinct().Where(i => i > 0).ToList());
            RestaurantSettingsStore.Save(Key, json);
            MarkMenuSelectionConfigured();
        }

        public static bool IsCategoryEnabled(int catId)
        {
            var ids = GetEnabledCategoryIds();
            // With no saved ids every category counts as enabled in shop mode and none in
            // restaurant mode.
            if (ids.Count == 0) return !RestaurantMode.IsRestaurantMode;
            return ids.Contains(catId);
        }

        /// <summary>
        /// Kafe menüsünde gösterilecek kategoriler.
        /// Hiç kategori seçilmediyse restoran modunda BOŞ liste döner — zorla tüm kategoriler gösterilmez.
        /// </summary>
        public static List<CATDIMENSION> GetMenuCategories()
        {
            List<CATDIMENSION> all;
            // A failure to read categories is treated as having none.
            try { all = new DBOperations().GetAllCategories(null, false) ?? new List<CATDIMENSION>(); }
            catch { all = new List<CATDIMENSION>(); }

            var ids = GetEnabledCategoryIds();
            if (ids.Count == 0)
            {
                if (!RestaurantMode.IsRestaurantMode) return all;
                return new List<CATDIMENSION>();
            }
            // Keeps the order returned by GetAllCategories.
            return all.Where(c => ids.Contains(c.CATID)).ToList();
        }

        /// <summary>
        /// Kafe menüsünde gösterilecek ürünler.
        /// Restoran modunda kategori seçimi yoksa boş liste döner.
        /// </summary>
        public static List<BARCODEDIMENSION> GetMenuProducts(int catId, string search, int max = 300)
        {
            // Unlike SearchProductsForCurrentMode, this limits results by the category whitelist
            // instead of the RST- prefix, and it removes products with duplicate names. With no
            // whitelist, restaurant mode returns nothing and shop mode applies no category limit.
            var ids = GetEnabledCategoryIds();
            var hasWhitelist = ids.Count > 0;
            if (!hasWhitelist && RestaurantMode.IsRestaurantMode) return new List<BARCODEDIMENSION>();
            var s = (search ?? "").Trim();
            var sUpper = s.ToUpper();
            List<BARCODEDIMENSION> rows;
            try
            {
                using (var db = new StockDatabaseEntities())
                {
                    var q = db.BARCODEDIMENSION
                        .Include("UNITDIMENSION").Include("CATDIMENSION")
                        .Include("SUBCATDIMENSION").Include("BRANDDIMENSION")
                        .Where(x => x.DELETED == false &&
                                    x.BARCODE != "%İ" && x.BARCODE != "%M" && x.BARCODE != "-İ" &&
                                    x.NAME != null && x.NAME != "");

                    if (catId > 0) q = q.Where(x => x.CATID == catId);

                    if (!string.IsNullOrEmpty(sUpper))
                        q = q.Where(x => x.NAME.Contains(sUpper) || x.BARCODE.StartsWith(s));

                    if (hasWhitelist)
                    {
                        // The ids are copied into an array for the query's Contains.
                        var enabledArr = ids.ToArray();
                        q = q.Where(x => enabledArr.Contains(x.CATID));
                    }

                    // Fazladan satir cek: sonra ayni adli urunler ayiklanir
                    rows = q.OrderBy(x => x.NAME).Take(Math.Max(max, 50) * 2).ToList();
                }
            }
            catch (Exception ex)
            {
                MelsaFen.Business.Logger.Error("RestaurantMenuFilter.GetMenuProducts", ex.Message);
                return new List<BARCODEDIMENSION>();
            }

            // Gridde ayni isimli urunlerin iki kez gorunmesini onle
            try
            {
                // Groups by trimmed, upper-cased name, drops groups whose key is blank, and keeps
                // the product with the lowest barcode ignoring case. Example: "Tea" with RST-2 and
                // "tea " with RST-1 collapse to the RST-1 product. The survivors are sorted by
                // name again and cut to max.
                rows = rows
                    .GroupBy(p => (p.NAME ?? "").Trim().ToUpperInvariant())
                    .Where(g => !string.IsNullOrEmpty(g.Key))
                    .Select(g => g.OrderBy(p => p.BARCODE, StringComparer.OrdinalIgnoreCase).First())
                    .OrderBy(p => p.NAME)
                    .Take(max)
                    .ToList();
            }
            catch (Exception ex)
            {
                // If this step fails, the rows stay undeduplicated and can hold up to twice max
                // items.
                MelsaFen.Business.Logger.Error("RestaurantMenuFilter.GetMenuProducts.dedupe", ex.Message);
            }
            return rows;
        }
    }
}
