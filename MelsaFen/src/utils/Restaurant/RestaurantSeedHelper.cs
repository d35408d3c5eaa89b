/*
 * Seeds a restaurant sample menu into the stock database and keeps the seeded rows tidy
 * afterwards. DefaultMenu supplies fixed category and item data. SeedSampleMenu walks it: it
 * resolves or creates each category, a default subcategory, unit and brand, adds each item under a
 * generated RST- barcode while skipping name or barcode collisions, and can write the resolved
 * category ids into the RestaurantMenuFilter whitelist. EnsureSeeded is the maintenance entry
 * point: it repairs mis-decoded names, soft-deletes long legacy RST- barcodes and merges
 * duplicates, then seeds only when the settings flag allows it and no active RST- product exists
 * or legacy rows were just removed. DisableAutoSeedAfterPurge sets that flag, and EnableAutoSeed,
 * which SeedSampleMenu calls itself, clears it; most steps catch and log their own exceptions so
 * one failure does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelsaFen.Business;
using MelsaFen.Data.utils;

namespace MelsaFen.utils.Restaurant
{
    /// <summary>
    /// Restoran sektörü seed helper.
    /// Hazır menü seçildiğinde kategori + varsayılan ürün ekleme.
    /// Tüm ekleme çağrıları mevcut DBOperations metodlarından geçer (AddCategory,
    /// AddSubCat, AddBarcodeDimension). Yeni motore erişim yok — doğrudan parametreler.
    /// </summary>
    public static class RestaurantSeedHelper
    {
        /// <summary>Eklenen kategori adları için ayırt edici prefix.</summary>
        public const string CategoryPrefix = "";

        /// <summary>Ürünlere otomatik verilen barkod öneki (mevcut barkodlarla çakışmasın).</summary>
        public const string BarcodePrefix = "RST-";

        /// <summary>
        /// App.Settings anahtarı: 1 ise auto-seed devre dışı (purge sonrası).
        /// Yoksa / 0 ise boş DB'de örnek menü otomatik yüklenir.
        /// </summary>
        public const string DisableAutoSeedSettingKey = "REST_DISABLE_AUTO_SEED";

        /// <summary>Örnek menü: 7 kategori, 40 ürün.</summary>
        public static List<SeedCategory> DefaultMenu()
        {
            // Builds a new list on every call, so callers can change it freely. It holds 7
            // categories with 6, 6, 5, 5, 6, 6 and 6 items, 40 in all, and every item uses a VAT
            // percent of 10.
            return new List<SeedCategory>
            {
                /* --- İÇECEKLER ------------------------------------------------ */
                new SeedCategory
                {
                    // The stored category name is Emoji, a space and Name, for example "☕ Sıcak
                    // İçecekler". Matching in this class also accepts any stored name that ends
                    // with Name, so renaming a category here changes which existing rows get
                    // reused, merged or renamed.
                    Emoji = "☕", Name = "Sıcak İçecekler",
                    Items = new List<SeedItem>
                    {
                        new SeedItem { Name = "Türk Kahvesi",     Price = 60.0,  KdvPercent = 10 },
                        new SeedItem { Name = "Espresso",         Price = 65.0,  KdvPercent = 10 },
                        new SeedItem { Name = "Cappuccino",       Price = 95.0,  KdvPercent = 10 },
                        new SeedItem { Name = "Latte",            Price = 95.0,  KdvPercent = 10 },
                        new SeedItem { Name = "Çay (Demli)",      Price = 25.0,  KdvPercent = 10 },
                        new SeedItem { Name = "Sahlep",           Price = 85.0,  KdvPercent = 10 },
                    }
                },
                new SeedCategory
                {
                    Emoji = "🥤", Name = "Soğuk İçecekler",
                    Items = new List<SeedItem>
                    {
                        new SeedItem { Name = "Su 0.5 L",         Price = 15.0,  KdvPercent = 10 },
                        new SeedItem { Name = "Maden Suyu",       Price = 30.0,  KdvPercent = 10 },
                        new SeedItem { Name = "Kola 33 cl",       Price = 60.0,  KdvPercent = 10 },
                        new SeedItem { Name = "Ayran",            Price = 30.0,  KdvPercent = 10 },
                        new SeedItem { Name = "Limonata",         Price = 75.0,  KdvPercent = 10 },
                        new SeedItem { Name = "Taze Portakal Suyu", Price = 110.0, KdvPercent = 10 },
                    }
                },

                /* --- KAHVALTI ------------------------------------------------- */
                new SeedCategory
                {
                    Emoji = "🍳", Name = "Kahvaltı",
                    Items = new List<SeedItem>
                    {
                        new SeedItem { Name = "Serpme Kahvaltı (Kişi Başı)", Price = 450.0, KdvPercent = 10 },
                        new SeedItem { Name = "Menemen",                     Price = 180.0, KdvPercent = 10 },
                        new SeedItem { Name = "Sucuklu Yumurta",             Price = 200.0, KdvPercent = 10 },
                        new SeedItem { Name = "Omlet",                        Price = 150.0, KdvPercent = 10 },
                        new SeedItem { Name = "Simit & Peynir Tabağı",       Price = 130.0, KdvPercent = 10 },
                    }
                },

                /* --- BAŞLANGIÇ / SALATA --------------------------------------- */
                new SeedCategory
                {
                    Emoji = "🥗", Name = "Başlangıç & Salata",
                    Items = new List<SeedItem>
                    {
                        new SeedItem { Name = "Mercimek Çorbası",   Price = 90.0,  KdvPercent = 10 },
                        new SeedItem { Name = "Mevsim Salata",      Price = 140.0, KdvPercent = 10 },
                        new SeedItem { Name = "Çoban Salata",       Price = 120.0, KdvPercent = 10 },
                        new SeedItem { Name = "Sezar Salata",       Price = 220.0, KdvPercent = 10 },
                        new SeedItem { Name = "Patates Kızartması", Price = 110.0, KdvPercent = 10 },
                    }
                },

                /* --- ANA YEMEKLER --------------------------------------------- */
                new SeedCategory
                {
                    Emoji = "🍽", Name = "Ana Yemekler",
                    Items = new List<SeedItem>
                    {
                        new SeedItem { Name = "Adana Kebap (Porsiyon)", Price = 380.0, KdvPercent = 10 },
                        new SeedItem { Name = "Urfa Kebap (Porsiyon)",  Price = 380.0, KdvPercent = 10 },
                        new SeedItem { Name = "Tavuk Şiş",              Price = 260.0, KdvPercent = 10 },
                        new SeedItem { Name = "Izgara Köfte",           Price = 280.0, KdvPercent = 10 },
                        new SeedItem { Name = "Levrek (Izgara)",        Price = 480.0, KdvPercent = 10 },
                        new SeedItem { Name = "Mantı (Kayseri)",        Price = 220.0, KdvPercent = 10 },
                    }
                },

                /* --- PİZZA & BURGER ------------------------------------------- */
                new SeedCategory
                {
                    Emoji = "🍕", Name = "Pizza & Burger",
                    Items = new List<SeedItem>
                    {
                        new SeedItem { Name = "Klasik Hamburger",   Price = 290.0, KdvPercent = 10 },
                        new SeedItem { Name = "Cheeseburger",       Price = 310.0, KdvPercent = 10 },
                        new SeedItem { Name = "Tavuk Burger",       Price = 260.0, KdvPercent = 10 },
                        new SeedItem { Name = "Margherita Pizza",   Price = 320.0, KdvPercent = 10 },
                        new SeedItem { Name = "Karışık Pizza",      Price = 380.0, KdvPercent = 10 },
                        new SeedItem { Name = "Sucuklu Pizza",      Price = 360.0, KdvPercent = 10 },
                    }
                },

                /* --- TATLILAR ------------------------------------------------- */
                new SeedCategory
                {
                    Emoji = "🍰", Name = "Tatlılar",
                    Items = new List<SeedItem>
                    {
                        new SeedItem { Name = "Künefe",         Price = 180.0, KdvPercent = 10 },
                        new SeedItem { Name = "Sütlaç",         Price = 130.0, KdvPercent = 10 },
                        new SeedItem { Name = "Tiramisu",       Price = 160.0, KdvPercent = 10 },
                        new SeedItem { Name = "Baklava (1 Porsiyon)", Price = 220.0, KdvPercent = 10 },
                        new SeedItem { Name = "Cheesecake",     Price = 170.0, KdvPercent = 10 },
                        new SeedItem { Name = "Dondurma Top (Tek)", Price = 60.0, KdvPercent = 10 },
                    }
                },
            };
        }

        /// <summary>Menüdeki tek ürün.</summary>
        public class SeedItem
        {
            /// <summary>
            /// Together with the category id, this is the duplicate key after NormalizeName, so two
            /// items may share a name only in different categories.
            /// </summary>
            public string Name;
            /// <summary>
            /// Sent as the price argument, and 35% of it, rounded, is sent as another argument.
            /// </summary>
            public double Price;
            /// <summary>
            /// Passed through unchanged to AddBarcodeDimension.
            /// </summary>
            public double KdvPercent;
        }

        /// <summary>Menü kategorisi ve ürünleri.</summary>
        public class SeedCategory
        {
            /// <summary>
            /// Goes in front of Name with a space to form the stored category name. An empty value
            /// leaves just Name after trimming.
            /// </summary>
            public string Emoji;
            /// <summary>
            /// The match key: both reuse of existing categories and duplicate merging compare
            /// stored names against it as a suffix.
            /// </summary>
            public string Name;
            /// <summary>
            /// Each item is added in list order under the same category and subcategory.
            /// </summary>
            public List<SeedItem> Items;
        }

        /// <summary>Sonuç özeti — UI'da gösterilir veya log'a düşer.</summary>
        public class SeedResult
        {
            /// <summary>
            /// Counts only categories that AddCategory created and that a reload could find by
            /// exact name.
            /// </summary>
            public int CategoriesAdded;
            public int ProductsAdded;
            /// <summary>
            /// Counts seed categories whose name matched an existing category; that category's id
            /// is reused.
            /// </summary>
            public int CategoriesSkipped;   // zaten var, atlandı
            /// <summary>
            /// Also counts items whose category plus normalized name already exists, and items
            /// whose barcode still collided after all retries.
            /// </summary>
            public int ProductsSkipped;     // barkod zaten var, atlandı
            /// <summary>
            /// Counts items for which AddBarcodeDimension threw. Those items are neither recorded
            /// in the dedup sets nor counted as added.
            /// </summary>
            public int ProductsFailed;
            /// <summary>
            /// Holds every resolved category id, reused or new, in menu order. The whitelist update
            /// at the end of SeedSampleMenu reads it.
            /// </summary>
            public List<int> AllCategoryIds = new List<int>(); // hepsinde SDF'de + whitelist'te olmalı
            /// <summary>
            /// Several writers add only while the list has fewer than 6 entries, but the unit and
            /// brand errors in EnsureDefaultRefs are added without that check.
            /// </summary>
            public List<string> Errors = new List<string>();
        }

        // ---------------- Public seed API ----------------

        /// <summary>
        /// SUBCAT zorunlu FK; restoran seed'inde kullanıcı göstermeyiz — gizli default.
        /// </summary>
        private static int EnsureDefaultSubcat(DBOperations dbo, int catId, string seedCategoryName, SeedResult result)
        {
            // Any exception from the lookup or the add is caught below and turned into a 0 id.
            try
            {
                // A null result is treated as no subcategories.
                var subs = dbo.GetAllSubCategories(catId) ?? new List<SUBCATDIMENSION>();
                // Reuses the first active subcategory, whatever its name. "GENEL" is created only
                // when the category has no active subcategory.
                var existing = subs.FirstOrDefault(x => x != null && !x.DELETED);
                if (existing != null)
                {
                    return existing.SUBCATID;
                }

                string subName = "GENEL";
                // AddSubCat's id is not used. The list is reloaded and the new row is found by
                // trimmed name, ignoring case.
                dbo.AddSubCat(subName, catId);
                subs = dbo.GetAllSubCategories(catId) ?? new List<SUBCATDIMENSION>();
                var created = subs.FirstOrDefault(x => x != null && !x.DELETED
                    && string.Equals((x.NAME ?? "").Trim(), subName, StringComparison.OrdinalIgnoreCase));
                if (created != null) return created.SUBCATID;

                // Keeps Errors at no more than 6 entries from this path.
                if (result.Errors.Count < 6)
                {
                    result.Errors.Add("EnsureDefaultSubcat: SUBCAT '" + subName + "' (CATID=" + catId + ") oluşturulamadı");
                }

                // Falls back to the first listed row, whatever its DELETED flag, or 0 when the
                // list is empty. The caller passes that value straight to AddBarcodeDimension.
                return subs.Count > 0 ? subs[0].SUBCATID : 0;
            }
            catch (Exception ex)
            {
                if (result.Errors.Count < 6)
                {
                    result.Errors.Add("EnsureDefaultSubcat hata: " + ex.Message);
                }
                // A 0 id is still used for every product of this category.
                return 0;
            }
        }

        /// <summary>
        /// Holds the unit and brand ids shared by all seeded products. Each stays 0 if it could not
        /// be resolved.
        /// </summary>
        private class DefaultRefs
        {
            public int UnitId;
            public int BrandId;
        }

        /// <summary>
        /// UNIT + BRAND zorunlu FK. Kullanıcı göstermeyiz — sessiz "ADET" ve "GENEL".
        /// Yoksa AddUnit/AddBrand çağrılır; hatalar result.Errors'a yazılır.
        /// </summary>
        private static DefaultRefs EnsureDefaultRefs(DBOperations dbo, SeedResult result)
        {
            // Both ids start at 0 and are filled only by the blocks that succeed.
            var refs = new DefaultRefs();

            // Units and brands each have their own try, so a unit failure does not prevent the
            // brand lookup.
            try
            {
                // Any active unit is reused. "ADET" is created only when no active unit exists at
                // all.
                var units = dbo.GetAllUnits() ?? new List<UNITDIMENSION>();
                var unit = units.FirstOrDefault(x => !x.DELETED);
                if (unit == null)
                {
                    try
                    {
                        // AddUnit's id is not used. The list is reloaded so the new row can be
                        // found.
                        dbo.AddUnit("ADET");
                        units = dbo.GetAllUnits() ?? new List<UNITDIMENSION>();
                    }
                    catch (Exception addEx)
                    {
                        // Written to Errors with no cap, unlike the subcategory and product paths.
                        result.Errors.Add("AddUnit(ADET) hata: " + addEx.Message);
                    }
                    // Runs even when AddUnit threw; it then searches the list loaded before the
                    // attempt and finds nothing, which leaves UnitId at 0.
                    unit = units.FirstOrDefault(x => !x.DELETED);
                }
                refs.UnitId = unit != null ? unit.UNITID : 0;
            }
            catch (Exception ex)
            {
                result.Errors.Add("EnsureDefaultRefs.Units hata: " + ex.Message);
            }

            try
            {
                // The arguments are passed as they stand. Any active brand is reused, and "GENEL"
                // is added only when none exists.
                var brands = dbo.GetAllBrands(null, false) ?? new List<BRANDDIMENSION>();
                var brand = brands.FirstOrDefault(x => !x.DELETED);
                if (brand == null)
                {
                    try
                    {
                        // As with units, the id is recovered by reloading rather than from the add
                        // call.
                        dbo.AddBrand("GENEL");
                        brands = dbo.GetAllBrands(null, false) ?? new List<BRANDDIMENSION>();
                    }
                    catch (Exception addEx)
                    {
                        result.Errors.Add("AddBrand(GENEL) hata: " + addEx.Message);
                    }
                    // Runs after a failed add too, in which case BrandId stays 0.
                    brand = brands.FirstOrDefault(x => !x.DELETED);
                }
                refs.BrandId = brand != null ? brand.BRANDID : 0;
            }
            catch (Exception ex)
            {
                result.Errors.Add("EnsureDefaultRefs.Brands hata: " + ex.Message);
            }

            // Never null. Callers read the ids directly.
            return refs;
        }

        /// <summary>
        /// Örnek menüyü ekler: her kategoriyi bulur veya ekler, ürünleri isim/barkod çakışmalarını atlayarak ekler.
        /// </summary>
        /// <param name="resetCategoryWhitelist">
        /// true (varsayılan): whitelist sıfırlanır, yalnızca örnek kategoriler yazılır.
        /// false: mevcut seçimin üzerine sadece örnek kategorileri ekler.
        /// </param>
        /// <param name="updateMenuWhitelist">false ise whitelist'e dokunulmaz.</param>
        public static SeedResult SeedSampleMenu(bool resetCategoryWhitelist = true, bool updateMenuWhitelist = true)
        {
            // A single result gathers the counters, ids and errors from every step, including
            // EnsureDefaultRefs and EnsureDefaultSubcat.
            var result = new SeedResult();
            // One DBOperations instance serves every add in this run.
            var dbo = new DBOperations();
            // Kullanıcı menüyü bilerek yüklediği için otomatik seed bayrağı kaldırılır.
            try { EnableAutoSeed(); } catch { }

            // Önce mevcut RST-* kayıtlarından duplicate kategorileri + ürünleri temizle
            try
            {
                // Runs before categories and products are loaded, so the lookups below see the
                // merged state. Its count covers only products soft-deleted by the cleanup, not
                // merged categories.
                int purged = CleanupRstDuplicates();
                if (purged > 0)
                {
                    Logger.Info("RestaurantSeedHelper.CleanupRstDuplicates", purged + " duplicate kaldırıldı");
                }
            }
            catch (Exception exCl) { Logger.Error("RestaurantSeedHelper.CleanupRstDuplicates", exCl.Message); }

            // Resolved once. Every product in this run gets the same unit and brand ids.
            DefaultRefs defaults = EnsureDefaultRefs(dbo, result);
            List<CATDIMENSION> allCats;
            try
            {
                // If loading fails, the list is empty, so every seed category is treated as new
                // and added.
                allCats = LoadAllActiveCategoriesUnfiltered();
            }
            catch (Exception ex)
            {
                Logger.Error("RestaurantSeedHelper.LoadAllActiveCategoriesUnfiltered", ex.Message);
                allCats = new List<CATDIMENSION>();
            }

            // Both sets compare without regard to case. They are loaded once here and updated
            // after each successful add, so collisions within this run are caught too.
            HashSet<string> existingBarcodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Key example: a product named "Türk Kahvesi" in category 12 gives "12|TURK KAHVESI".
            HashSet<string> existingProductKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase); // catid|normalizedName
            try
            {
                // Includes products from every category and barcode scheme, not only RST- ones.
                foreach (var pd in LoadAllActiveProductsUnfiltered())
                {
                    // Deleted or null rows add nothing. A product with an empty barcode still adds
                    // its name key.
                    if (pd == null || pd.DELETED) continue;
                    if (!string.IsNullOrEmpty(pd.BARCODE)) existingBarcodes.Add(pd.BARCODE);
                    if (!string.IsNullOrEmpty(pd.NAME))
                        existingProductKeys.Add(pd.CATID + "|" + NormalizeName(pd.NAME));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("RestaurantSeedHelper.LoadAllActiveProductsUnfiltered", ex.Message);
            }

            // Categories are handled in menu order. A category that cannot be resolved is skipped
            // with all its items.
            foreach (var seedCat in DefaultMenu())
            {
                // Trim drops the leading space when Emoji is empty.
                string displayName = (seedCat.Emoji + " " + seedCat.Name).Trim();

                // Adım A — Kategoriyi bul (varsa mevcut Id, yoksa ekle)
                var existing = allCats.FirstOrDefault(c => c != null
                    && !string.IsNullOrEmpty(c.NAME)
                    && (string.Equals(c.NAME.Trim(), displayName, StringComparison.OrdinalIgnoreCase)
                        || c.NAME.Trim().EndsWith(seedCat.Name, StringComparison.OrdinalIgnoreCase)));

                // A match is either the exact display name or any stored name ending with the seed
                // name, for example a stored "Kahvaltı" without the emoji. This suffix test is
                // looser than IsSeedCategoryName, which rejects names with letters or digits
                // before the seed name.
                int catId;
                if (existing != null)
                {
                    catId = existing.CATID;
                    // An existing category is reused as it stands. Its name is not changed to the
                    // display name.
                    result.CategoriesSkipped++;
                }
                else
                {
                    try
                    {
                        // AddCategory's id is not used. The new CATID comes from reloading every
                        // active category.
                        dbo.AddCategory(displayName);
                        // Tüm active kategorileri yeniden çek ki yeni CATID yakala
                        var fresh = LoadAllActiveCategoriesUnfiltered();
                        // Compares the untrimmed stored name with displayName, ignoring case.
                        var added = fresh.FirstOrDefault(c => string.Equals(c.NAME, displayName, StringComparison.OrdinalIgnoreCase));
                        if (added == null)
                        {
                            Logger.Error("RestaurantSeedHelper.AddCategory",
                                "Yeni kategori SDF'de bulunamadı: " + displayName);
                            // Skips this category and its items without writing to Errors or
                            // AllCategoryIds.
                            continue;
                        }
                        catId = added.CATID;
                        // Adding the row to allCats lets later seed categories see it.
                        allCats.Add(added);
                        result.CategoriesAdded++;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("RestaurantSeedHelper.AddCategory", ex.Message);
                        continue;
                    }
                }

                // Recorded for reused and new categories alike, so the whitelist gets both.
                result.AllCategoryIds.Add(catId);
                // One subcategory is resolved per category and shared by all its items.
                int seedSubcatId = EnsureDefaultSubcat(dbo, catId, seedCat.Name, result);

                // Adım B — Kategorinin ürünlerini ekle
                foreach (var si in seedCat.Items)
                {
                    // The key has the same shape as the ones loaded above, so an existing product
                    // with the same normalized name in this category blocks the item.
                    string prodKey = catId + "|" + NormalizeName(si.Name);
                    if (existingProductKeys.Contains(prodKey))
                    {
                        result.ProductsSkipped++;
                        continue;
                    }

                    // The barcode is random. Up to 5 more attempts are made while it collides with
                    // a known barcode, 6 candidates in all.
                    string barcode = GenerateBarcode(seedCat.Name, si.Name);
                    for (int attempt = 0; existingBarcodes.Contains(barcode) && attempt < 5; attempt++)
                        barcode = GenerateBarcode(seedCat.Name, si.Name);

                    // Only the in-memory set is checked: barcodes present at load time plus those
                    // added in this run.
                    if (existingBarcodes.Contains(barcode))
                    {
                        result.ProductsSkipped++;
                        continue;
                    }

                    try
                    {
                        // Arguments are positional. The ninth is 35% of Price rounded to two
                        // places; for example, 95.0 gives 33.25 and 60.0 gives 21.0. The other
                        // literal values go through unchanged.
                        dbo.AddBarcodeDimension(
                            barcode,
                            si.Name,
                            catId,
                            seedSubcatId,
                            defaults.BrandId,
                            defaults.UnitId,
                            9999.0,
                            si.Price,
                            Math.Round(si.Price * 0.35, 2),
                            si.KdvPercent,
                            true,
                            0,
                            0.0,
                            0.0,
                            0.0,
                            0.0,
                            null);
                        // Recorded only after a successful add, so a failed item does not block a
                        // retry in a later run.
                        existingBarcodes.Add(barcode);
                        existingProductKeys.Add(prodKey);
                        result.ProductsAdded++;
                    }
                    catch (Exception ex)
                    {
                        // The failure is counted and logged with its barcode. The loop then moves
                        // on to the next item.
                        result.ProductsFailed++;
                        string detail = ex.Message;
                        // The inner exception's message is appended, because EF wrappers often
                        // carry the real cause there.
                        if (ex.InnerException != null) detail += " | inner: " + ex.InnerException.Message;
                        Logger.Error("RestaurantSeedHelper.AddBarcodeDimension",
                            "barcode=" + barcode + " err=" + detail);
                        // Errors gets at most 6 entries from this path.
                        if (result.Errors.Count < 6)
                            result.Errors.Add(si.Name + " → " + detail);
                    }
                }
            }

            // When false, the whitelist is left untouched, even though AllCategoryIds is still
            // filled.
            if (updateMenuWhitelist)
            {
                try
                {
                    // On reset, the list starts empty and holds only the seeded ids. Otherwise the
                    // ids are merged into the current set without duplicates; for example, [3,5]
                    // merged with seeded [5,9] gives [3,5,9].
                    var current = resetCategoryWhitelist ? new List<int>() : RestaurantMenuFilter.GetEnabledCategoryIds();
                    foreach (var id in result.AllCategoryIds)
                        if (!current.Contains(id)) current.Add(id);
                    RestaurantMenuFilter.SaveEnabledCategoryIds(current);
                }
                catch (Exception exW)
                {
                    Logger.Error("RestaurantSeedHelper.SaveWhitelist", exW.Message);
                }
            }
            // The summary logs added and skipped counts. ProductsFailed and Errors are left to the
            // caller.
            Logger.Info("RestaurantSeedHelper",
                string.Format("Seed bitti: +{0} kategori, +{1} ürün ({2} kat, {3} ürün atlandı)",
                    result.CategoriesAdded, result.ProductsAdded, result.CategoriesSkipped, result.ProductsSkipped));

            return result;
        }

        /// <summary>
        /// Onarım + temizlik yapar; autoSeedWhenEmpty ise ve devre dışı değilse RST-* ürün yokken örnek menüyü ekler.
        /// </summary>
        public static string EnsureSeeded(bool autoSeedWhenEmpty = true)
        {
            // Collects a short status text, one "key=value; " part per step that did something. It
            // stays empty when nothing happened.
            string msg = "";
            try
            {
                // Names are repaired first, so the cleanup and category matching below compare the
                // repaired names.
                int moj = RepairMojibakeNames();
                if (moj > 0) msg += "mojibake-fix=" + moj + "; ";
            }
            catch (Exception exMoj) { Logger.Error("RestaurantSeedHelper.EnsureSeeded.Mojibake", exMoj.Message); }

            // Kept outside its try, because a legacy soft-delete forces seeding below even when
            // other RST- products remain.
            int legacyDeleted = 0;
            try
            {
                legacyDeleted = MigrateLongLegacyBarcodes();
                if (legacyDeleted > 0) msg += "legacy-migr=" + legacyDeleted + "; ";
            }
            catch (Exception exMig) { Logger.Error("RestaurantSeedHelper.EnsureSeeded.LegacyMigration", exMig.Message); }

            // Duplicate temizliği — mükerrer kategori+ürün temizlenir.
            try
            {
                // Merges duplicates before HasSeed is checked and before any seeding.
                int removed = CleanupRstDuplicates();
                if (removed > 0) msg += "cleanup=" + removed + "; ";
            }
            catch (Exception exCleanup) { Logger.Error("RestaurantSeedHelper.EnsureSeeded.Cleanup", exCleanup.Message); }

            // With false, only the maintenance steps above run.
            if (autoSeedWhenEmpty)
            {
                // The purge flag takes priority: no seeding while it reads "1" or "true".
                if (IsAutoSeedDisabled())
                {
                    msg += "auto-seed-disabled; ";
                }
                else if (!HasSeed() || legacyDeleted > 0)
                {
                    try
                    {
                        // If the user already configured the menu selection, the whitelist is left
                        // alone. It is reset only when nothing is configured and no ids are
                        // enabled.
                        bool userConfigured = RestaurantMenuFilter.IsMenuSelectionConfigured();
                        // SeedSampleMenu also calls EnableAutoSeed, so the setting is written even
                        // on this automatic path.
                        var r = SeedSampleMenu(
                            resetCategoryWhitelist: !userConfigured && RestaurantMenuFilter.GetEnabledCategoryIds().Count == 0,
                            updateMenuWhitelist: !userConfigured);
                        // Example message part: "seed: +7cat, +40prod, fail=0" on an empty
                        // database where every add succeeds.
                        msg += string.Format("seed: +{0}cat, +{1}prod, fail={2}", r.CategoriesAdded, r.ProductsAdded, r.ProductsFailed);
                    }
                    catch (Exception exInner)
                    {
                        Logger.Error("RestaurantSeedHelper.EnsureSeeded.Seed", exInner.Message);
                        msg += "seed-err";
                    }
                }
            }

            // Callers receive only this text. Individual errors go to the logger.
            return msg;
        }

        /// <summary>UTF-8 metni cp1252 olarak okunmuş kategori/ürün adlarını düzeltir; kategori adını kanonik listeyle eşleştirir.</summary>
        public static int RepairMojibakeNames()
        {
            // One context covers both tables. Its changes are saved together, and only when
            // something was corrected.
            int corrected = 0;
            try
            {
                using (var ctx = new StockDatabaseEntities())
                {
                    // Every active category is examined. A name without the marker characters is
                    // left as it is, even if it differs from the canonical form.
                    foreach (var row in ctx.CATDIMENSION.Where(x => !x.DELETED && x.NAME != null).ToList())
                    {
                        string fixedName = TryFixUtf8Mojibake(row.NAME);
                        if (fixedName == null) continue;
                        // A repaired name that matches a seed category is replaced with the full
                        // display name including its emoji. Otherwise the repaired text is used.
                        string canonical = TryMatchCanonicalCategoryName(fixedName) ?? fixedName;
                        // Counted only when the stored value actually changes.
                        if (!string.Equals(row.NAME, canonical, StringComparison.Ordinal))
                        {
                            row.NAME = canonical;
                            corrected++;
                        }
                    }

                    // Only active products with RST- barcodes are repaired. Category rows get no
                    // UPDATEDDATE stamp, but product rows do.
                    foreach (var row in ctx.BARCODEDIMENSION.Where(x => !x.DELETED
                        && x.BARCODE != null && x.BARCODE.StartsWith(BarcodePrefix)
                        && x.NAME != null).ToList())
                    {
                        string fixedName = TryFixUtf8Mojibake(row.NAME);
                        if (fixedName == null || string.Equals(row.NAME, fixedName, StringComparison.Ordinal))
                            continue;
                        row.NAME = fixedName;
                        row.UPDATEDDATE = DateTime.Now;
                        corrected++;
                    }

                    if (corrected > 0)
                    {
                        // If SaveChanges throws, the catch below logs it and the count still
                        // reflects the attempted changes.
                        ctx.SaveChanges();
                        Logger.Info("RestaurantSeedHelper.RepairMojibakeNames", corrected + " kayit duzeltildi");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("RestaurantSeedHelper.RepairMojibakeNames", ex.Message);
            }
            return corrected;
        }

        /// <summary>
        /// A quick presence test: any one of the six marker characters counts. Null or empty text
        /// returns false.
        /// </summary>
        private static bool LooksLikeMojibake(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            return s.IndexOf('Ä') >= 0 || s.IndexOf('Ã') >= 0 || s.IndexOf('Å') >= 0
                || s.IndexOf('ð') >= 0 || s.IndexOf('â') >= 0 || s.IndexOf('Â') >= 0;
        }

        /// <summary>
        /// Returns null when nothing should change, so callers use null to mean "keep the
        /// original".
        /// </summary>
        private static string TryFixUtf8Mojibake(string s)
        {
            if (!LooksLikeMojibake(s)) return null;
            try
            {
                // Maps the text back to its cp1252 bytes and reads those bytes as UTF-8, reversing
                // a single mis-decoding.
                byte[] raw = Encoding.GetEncoding(1252).GetBytes(s);
                string utf8Once = Encoding.UTF8.GetString(raw);
                // An empty or unchanged result means there was nothing to repair.
                if (string.IsNullOrEmpty(utf8Once) || string.Equals(utf8Once, s, StringComparison.Ordinal))
                    return null;
                // A replacement character means the bytes were not valid UTF-8, so the input was
                // not this kind of mis-decoding.
                if (utf8Once.IndexOf('�') >= 0) return null;

                // İkinci geçiş: hâlâ mojibake ise (çift kodlama)
                if (LooksLikeMojibake(utf8Once))
                {
                    // A second pass is kept only if its result is non-empty, has no replacement
                    // character and no markers. Otherwise the first-pass text stands.
                    try
                    {
                        byte[] raw2 = Encoding.GetEncoding(1252).GetBytes(utf8Once);
                        string utf8Twice = Encoding.UTF8.GetString(raw2);
                        if (!string.IsNullOrEmpty(utf8Twice)
                            && utf8Twice.IndexOf('�') < 0
                            && !LooksLikeMojibake(utf8Twice))
                        {
                            utf8Once = utf8Twice;
                        }
                    }
                    catch { /* ilk geçiş yeterli */ }
                }

                // The result may still contain marker characters, if the second pass was rejected.
                return utf8Once;
            }
            catch { return null; }
        }

        /// <summary>
        /// Menu categories are tried in order and the first hit wins. The result is always the
        /// emoji-prefixed display name.
        /// </summary>
        private static string TryMatchCanonicalCategoryName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            string trimmed = name.Trim();
            foreach (var seed in DefaultMenu())
            {
                string display = (seed.Emoji + " " + seed.Name).Trim();
                // Three tests per category: exact display name, a name ending with the plain seed
                // name, and the same suffix test after repairing the text. For example, "Tatlılar"
                // maps to "🍰 Tatlılar".
                if (string.Equals(trimmed, display, StringComparison.OrdinalIgnoreCase)) return display;
                if (trimmed.EndsWith(seed.Name ?? "", StringComparison.OrdinalIgnoreCase)) return display;
                string fixedTrim = TryFixUtf8Mojibake(trimmed) ?? trimmed;
                if (fixedTrim.EndsWith(seed.Name ?? "", StringComparison.OrdinalIgnoreCase)) return display;
            }
            // Null means no seed category matched. The caller then keeps the repaired name.
            return null;
        }

        /// <summary>
        /// Purge'den sonra çağrılır: auto-seed kapatılır ve menü whitelist'i boşaltılır.
        /// EnsureSeeded bu bayrağı okuyup örnek menü basmaz.
        /// </summary>
        public static void DisableAutoSeedAfterPurge()
        {
            // Setting the flag and clearing the whitelist share one try. If UpdateSetting throws,
            // the whitelist is not cleared.
            try
            {
                var dbo = new DBOperations();
                // "1" is one of the values IsAutoSeedDisabled treats as disabled.
                dbo.UpdateSetting(DisableAutoSeedSettingKey, "1");
                // An empty whitelist means no category is enabled in the restaurant menu after a
                // purge.
                RestaurantMenuFilter.SaveEnabledCategoryIds(new List<int>());
            }
            catch (Exception ex)
            {
                Logger.Error("RestaurantSeedHelper.DisableAutoSeedAfterPurge", ex.Message);
            }
        }

        /// <summary>Butonla bilerek yüklenen örnek menüden sonra otomatik seed tekrar açılabilir.</summary>
        public static void EnableAutoSeed()
        {
            try
            {
                var dbo = new DBOperations();
                // Writes "0" instead of removing the key. IsAutoSeedDisabled reads "0" as enabled.
                dbo.UpdateSetting(DisableAutoSeedSettingKey, "0");
            }
            catch (Exception ex)
            {
                Logger.Error("RestaurantSeedHelper.EnableAutoSeed", ex.Message);
            }
        }

        public static bool IsAutoSeedDisabled()
        {
            try
            {
                var dbo = new DBOperations();
                // A missing setting becomes an empty string, so auto-seed stays enabled by
                // default.
                string raw = (dbo.GetSetting(DisableAutoSeedSettingKey) ?? "").Trim();
                // Only "1" or "true" in any letter case disables auto-seed.
                return raw == "1" || string.Equals(raw, "true", StringComparison.OrdinalIgnoreCase);
            }
            catch { return false; }
        }

        /// <summary>
        /// RST- önekli, 20 karakterden uzun barkodlu eski kayıtlar soft-delete edilir.
        /// </summary>
        public static int MigrateLongLegacyBarcodes()
        {
            // Returns how many rows were soft-deleted. EnsureSeeded treats any positive count as a
            // reason to seed again.
            int migrated = 0;
            try
            {
                using (var ctx = new StockDatabaseEntities())
                {
                    // The prefix filter runs in the database and the length test runs in memory
                    // after ToList. Barcodes from GenerateBarcode are 4 + 8 = 12 characters, so
                    // they never exceed 20.
                    var longGuid = ctx.BARCODEDIMENSION
                        .Where(x => !x.DELETED
                            && x.BARCODE != null
                            && x.BARCODE.StartsWith(BarcodePrefix))
                        .ToList()
                        .Where(x => !string.IsNullOrEmpty(x.BARCODE) && x.BARCODE.Length > 20)
                        .ToList();
                    foreach (var b in longGuid)
                    {
                        // Rows are only flagged DELETED, not removed, and each gets an UPDATEDDATE
                        // stamp.
                        b.DELETED = true;
                        b.UPDATEDDATE = DateTime.Now;
                        migrated++;
                    }
                    if (migrated > 0)
                    {
                        // Saved only when at least one row changed.
                        ctx.SaveChanges();
                        Logger.Info("RestaurantSeedHelper.MigrateLongLegacyBarcodes", migrated + " uzun barkodlu legacy ürün soft-delete edildi");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("RestaurantSeedHelper.MigrateLongLegacyBarcodes", ex.Message);
            }
            return migrated;
        }

        /// <summary>
        /// Duplicate'leri temizler:
        /// 1) Aynı isimli seed kategorileri birleştirilir (en küçük CATID korunur, diğerleri soft-delete + RST- ürünleri taşınır)
        /// 2) Aynı isimli RST- barkodlu ürünlerden yalnızca biri korunur
        /// 3) Whitelist'teki kategorilerde aynı isimli ürünlerden RST- barkodlu olan korunur
        /// </summary>
        public static int CleanupRstDuplicates()
        {
            // Counts soft-deleted products from steps 2 and 3 only. Merged categories are not
            // included.
            int removed = 0;
            try
            {
                using (var ctx = new StockDatabaseEntities())
                {
                    // Seed names are uppercased with the current culture, like the stored names
                    // they are compared against in IsSeedCategoryName.
                    var seedNamesUp = DefaultMenu()
                        .Select(c => (c.Name ?? "").Trim().ToUpper())
                        .ToList();

                    // Loaded once. Categories deleted by a merge stay in this list, but each seed
                    // name selects its own matches.
                    var activeCats = ctx.CATDIMENSION
                        .Where(c => !c.DELETED && c.NAME != null)
                        .ToList();

                    // Adım 1 — kategori merge (tam ad veya ad ile biten)
                    foreach (string seedNameUpper in seedNamesUp)
                    {
                        if (string.IsNullOrEmpty(seedNameUpper)) continue;
                        var matches = activeCats
                            .Where(c => !string.IsNullOrEmpty(c.NAME) &&
                                        IsSeedCategoryName(c.NAME, seedNameUpper))
                            .OrderBy(c => c.CATID)
                            .ToList();

                        // One match or none means there is nothing to merge for this seed name.
                        if (matches.Count < 2) continue;

                        // The lowest CATID survives. Each other match has its active RST- products
                        // moved onto it and is then soft-deleted.
                        var keep = matches[0];
                        for (int i = 1; i < matches.Count; i++)
                        {
                            var dupCat = matches[i];
                            // Only RST- products move. Other products keep their CATID and stay on
                            // the deleted category.
                            var movBarcodes = ctx.BARCODEDIMENSION
                                .Where(p => !p.DELETED && p.CATID == dupCat.CATID &&
                                            p.BARCODE != null && p.BARCODE.StartsWith(BarcodePrefix))
                                .ToList();
                            foreach (var b in movBarcodes)
                            {
                                b.CATID = keep.CATID;
                                b.UPDATEDDATE = DateTime.Now;
                            }
                            // Category rows get no UPDATEDDATE stamp here.
                            dupCat.DELETED = true;
                        }
                    }
                    // Saved unconditionally, so the merges persist even if a later step fails.
                    ctx.SaveChanges();

                    // Adım 2 — RST-* prefixed + aynı isim tekrarı temizle
                    var allRstBarcodes = ctx.BARCODEDIMENSION
                        .Where(x => !x.DELETED
                            && x.BARCODE != null
                            && x.BARCODE.StartsWith(BarcodePrefix))
                        .ToList();

                    // Groups every active RST- product across all categories by trimmed,
                    // uppercased name. Only names that occur more than once are handled.
                    var byName = allRstBarcodes
                        .GroupBy(x => (x.NAME ?? "").Trim().ToUpper())
                        .Where(g => !string.IsNullOrEmpty(g.Key) && g.Count() > 1)
                        .ToList();
                    foreach (var grp in byName)
                    {
                        // Keeps the barcode that sorts first, ignoring case; for example,
                        // "RST-0A1B2C3D" wins over "RST-9F000000". Rows carrying the same barcode
                        // string as the kept one are also kept.
                        var keep = grp.OrderBy(x => x.BARCODE, StringComparer.OrdinalIgnoreCase).First();
                        foreach (var dup in grp)
                        {
                            if (dup.BARCODE != keep.BARCODE)
                            {
                                dup.DELETED = true;
                                dup.UPDATEDDATE = DateTime.Now;
                                removed++;
                            }
                        }
                    }

                    // Whitelist'teki kategorilerde aynı isim birden fazla kez görünürken
                    // RST- barkodlu olan kalsın, diğer kopyalar silinsin.
                    try
                    {
                        // The whitelist step has its own try, so a failure here still lets the
                        // step 2 deletions be saved below.
                        var wlIds = RestaurantMenuFilter.GetEnabledCategoryIds();
                        if (wlIds != null && wlIds.Count > 0)
                        {
                            var wlArr = wlIds.ToArray();
                            // Contains on the array becomes an IN filter over the enabled category
                            // ids. Grouping by name happens in memory and spans all enabled
                            // categories together.
                            var dupes = ctx.BARCODEDIMENSION
                                .Where(x => !x.DELETED
                                    && x.NAME != null
                                    && wlArr.Contains(x.CATID))
                                .ToList()
                                .GroupBy(x => (x.NAME ?? "").Trim().ToUpper())
                                .Where(g => !string.IsNullOrEmpty(g.Key) && g.Count() > 1)
                                .ToList();

                            foreach (var grp in dupes)
                            {
                                // Groups with no RST- product are left alone.
                                if (!grp.Any(x => x.BARCODE != null && x.BARCODE.StartsWith(BarcodePrefix))) continue;
                                // RST- rows sort first, then by barcode ignoring case. Every other
                                // row in the group is soft-deleted, including products with
                                // non-RST barcodes.
                                var keep = grp.OrderByDescending(x =>
                                        x.BARCODE != null && x.BARCODE.StartsWith(BarcodePrefix))
                                    .ThenBy(x => x.BARCODE, StringComparer.OrdinalIgnoreCase)
                                    .First();
                                foreach (var dup in grp)
                                {
                                    if (dup.BARCODE == keep.BARCODE) continue;
                                    dup.DELETED = true;
                                    dup.UPDATEDDATE = DateTime.Now;
                                    removed++;
                                }
                            }
                        }
                    }
                    catch (Exception exWl)
                    {
                        Logger.Error("RestaurantSeedHelper.CleanupRstDuplicates.Whitelist", exWl.Message);
                    }

                    // Saves only when steps 2 or 3 removed something. Step 1 was saved earlier.
                    if (removed > 0)
                        ctx.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("RestaurantSeedHelper.CleanupRstDuplicates.SaveChanges", ex.Message);
            }
            return removed;
        }

        /// <summary>
        /// Matches when the name ends with the seed name and everything before it has no letter or
        /// digit. For example, "🍕 PIZZA &amp; BURGER" matches, but "MINI PIZZA &amp; BURGER" does
        /// not.
        /// </summary>
        private static bool IsSeedCategoryName(string name, string seedNameUpper)
        {
            string up = (name ?? "").Trim().ToUpper();
            if (!up.EndsWith(seedNameUpper)) return false;
            return !up.Substring(0, up.Length - seedNameUpper.Length).Any(char.IsLetterOrDigit);
        }

        public static bool HasSeed()
        {
            try
            {
                // Seed ürünleri RST- ile başlayan barkodlarla eklenir; hiç yoksa seed yapılmamıştır.
                using (var ctx = new StockDatabaseEntities())
                {
                    // Any active RST- product counts as seeded, wherever it sits. An exception
                    // returns false, which lets EnsureSeeded attempt a seed.
                    return ctx.BARCODEDIMENSION
                              .Any(p => !p.DELETED && p.BARCODE != null && p.BARCODE.StartsWith(BarcodePrefix));
                }
            }
            catch { return false; }
        }

        // ---------------- Internals ----------------

        /// <summary>
        /// RST- öneki + 8 haneli büyük harf hex (GUID'den) barkod üretir.
        /// </summary>
        private static string GenerateBarcode(string categoryName, string productName)
        {
            // Takes the first 8 hex digits of a new GUID in uppercase, so every barcode is "RST-"
            // plus 8 characters, 12 in total. Collisions are possible, so SeedSampleMenu retries
            // against its barcode set.
            string guid = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
            return BarcodePrefix + guid;
        }

        /// <summary>Filtresiz, ada göre sıralı tüm aktif kategoriler.</summary>
        private static List<CATDIMENSION> LoadAllActiveCategoriesUnfiltered()
        {
            // The list is built before the context is disposed, so the returned entities are
            // detached. Changing them saves nothing.
            try
            {
                using (var ctx = new StockDatabaseEntities())
                    return ctx.CATDIMENSION.Where(c => c.DELETED == false).OrderBy(c => c.NAME).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error("RestaurantSeedHelper.LoadAllActiveCategoriesUnfiltered", ex.Message);
                return new List<CATDIMENSION>();
            }
        }

        /// <summary>
        /// Every active product in every category, unordered. Failures are logged and give an empty
        /// list.
        /// </summary>
        private static List<BARCODEDIMENSION> LoadAllActiveProductsUnfiltered()
        {
            try
            {
                using (var ctx = new StockDatabaseEntities())
                    return ctx.BARCODEDIMENSION.Where(p => p.DELETED == false).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error("RestaurantSeedHelper.LoadAllActiveProductsUnfiltered", ex.Message);
                return new List<BARCODEDIMENSION>();
            }
        }

        /// <summary>Türkçe karakterleri ASCII büyük harfe indirger (kültürden bağımsız karşılaştırma için).</summary>
        private static string NormalizeName(string raw)
        {
            // Null or empty input gives an empty string, so such names share one key.
            if (string.IsNullOrEmpty(raw)) return string.Empty;
            var sb = new StringBuilder(raw.Length);
            // Leading and trailing whitespace is removed before mapping.
            foreach (char ch in raw.Trim())
            {
                switch (ch)
                {
                    case 'I':
                    case 'i':
                    case 'İ':
                    case 'ı':
                        // All four dotted and dotless forms of I, in either case, become "I". This
                        // keeps the result independent of any culture's casing rules.
                        sb.Append("I"); // I ve turkish dotted/undotted aynı bucket
                        break;
                    case 'Ş': case 'ş':
                        sb.Append("S");
                        break;
                    case 'Ç': case 'ç':
                        sb.Append("C");
                        break;
                    case 'Ö': case 'ö':
                        sb.Append("O");
                        break;
                    case 'Ü': case 'ü':
                        sb.Append("U");
                        break;
                    case 'Ğ': case 'ğ':
                        sb.Append("G");
                        break;
                    // Every other character is uppercased with the invariant culture. For example,
                    // "Çay (Demli)" becomes "CAY (DEMLI)".
                    default:
                        sb.Append(char.ToUpperInvariant(ch));
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
