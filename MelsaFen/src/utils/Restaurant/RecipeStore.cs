/*
 * Keeps restaurant ingredients and product recipes as two JSON arrays, each stored under one key
 * through RestaurantSettingsStore, and derives costs and stock movements from them. Every change
 * is a read-modify-write: the whole list is loaded, edited in memory and written back in full.
 * Plain loads swallow read errors and return an empty list, while the add, update and delete paths
 * load strictly so a failed read stops them before anything is saved. ComputeCost, SuggestPrice
 * and ActualFoodCostPercent form a pricing chain from recipe lines to a sale price. DeductForSale
 * subtracts recipe quantities from ingredient stock after a sale and reports ingredients that
 * newly reached their critical level.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelsaFen.utils.Restaurant
{
    /// <summary>
    /// Malzeme ve reçete depolama (DB Settings üzerinden).
    /// </summary>
    public static class RecipeStore
    {
        /// <summary>
        /// Settings keys for the two lists; RestaurantSettingsStore may split the JSON stored under
        /// each key across several numbered rows.
        /// </summary>
        private const string KeyIngredients = "REST_INGREDIENTS";
        private const string KeyRecipes = "REST_RECIPES";

        // ── Malzemeler ──
        public static List<RecipeIngredient> LoadIngredients()
        {
            try
            {
                var json = RestaurantSettingsStore.Load(KeyIngredients);
                if (string.IsNullOrWhiteSpace(json))
                    return new List<RecipeIngredient>();
                return JsonConvert.DeserializeObject<List<RecipeIngredient>>(json)
                       ?? new List<RecipeIngredient>();
            }
            catch (Exception ex)
            {
                // Unreadable JSON is logged and yields an empty list; SaveIngredient and
                // DeleteIngredient read the stored list strictly instead.
                Business.Logger.Error("RecipeStore.LoadIngredients", ex.Message);
                return new List<RecipeIngredient>();
            }
        }

        public static void SaveIngredients(List<RecipeIngredient> list)
        {
            try
            {
                // A null list is written as an empty JSON array; errors are logged and rethrown so
                // callers know nothing was stored.
                var json = JsonConvert.SerializeObject(list ?? new List<RecipeIngredient>(),
                                                       Formatting.None);
                RestaurantSettingsStore.Save(KeyIngredients, json);
            }
            catch (Exception ex)
            {
                Business.Logger.Error("RecipeStore.SaveIngredients", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Unlike LoadIngredients, this lets read and JSON errors propagate; if a corrupt stored
        /// list were read as empty here, the following save would replace it with just the edited
        /// item.
        /// </summary>
        private static List<RecipeIngredient> LoadIngredientsStrict()
        {
            var json = RestaurantSettingsStore.Load(KeyIngredients);
            if (string.IsNullOrWhiteSpace(json))
                return new List<RecipeIngredient>();
            return JsonConvert.DeserializeObject<List<RecipeIngredient>>(json)
                   ?? new List<RecipeIngredient>();
        }

        /// <summary>Yeni malzeme ekler veya var olanı günceller (Id'ye göre).</summary>
        public static RecipeIngredient SaveIngredient(RecipeIngredient ing)
        {
            var all = LoadIngredientsStrict();
            if (ing.Id <= 0)
            {
                // New ids are one above the current maximum, so for stored ids 1 and 4 the new
                // item gets 5, and an empty list starts at 1; the passed object itself receives
                // the id and is returned.
                ing.Id = all.Count == 0 ? 1 : all.Max(x => x.Id) + 1;
            }
            int idx = all.FindIndex(x => x.Id == ing.Id);
            // An existing id replaces the whole stored object rather than merging fields.
            if (idx >= 0) all[idx] = ing;
            else all.Add(ing);
            SaveIngredients(all);
            return ing;
        }

        public static void DeleteIngredient(int id)
        {
            var all = LoadIngredientsStrict();
            // Recipe lines that still point at the removed id are left as they are; ComputeCost
            // and DeductForSale skip ids they cannot find.
            all.RemoveAll(x => x.Id == id);
            SaveIngredients(all);
        }

        // ── Reçeteler ──
        public static List<ProductRecipe> LoadRecipes()
        {
            try
            {
                var json = RestaurantSettingsStore.Load(KeyRecipes);
                if (string.IsNullOrWhiteSpace(json))
                    return new List<ProductRecipe>();
                return JsonConvert.DeserializeObject<List<ProductRecipe>>(json)
                       ?? new List<ProductRecipe>();
            }
            catch (Exception ex)
            {
                Business.Logger.Error("RecipeStore.LoadRecipes", ex.Message);
                return new List<ProductRecipe>();
            }
        }

        public static void SaveRecipes(List<ProductRecipe> list)
        {
            try
            {
                var json = JsonConvert.SerializeObject(list ?? new List<ProductRecipe>(),
                                                       Formatting.None);
                RestaurantSettingsStore.Save(KeyRecipes, json);
            }
            catch (Exception ex)
            {
                Business.Logger.Error("RecipeStore.SaveRecipes", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Reads the same way as LoadIngredientsStrict and serves SaveRecipe and DeleteRecipe, so a
        /// failed read is not saved over.
        /// </summary>
        private static List<ProductRecipe> LoadRecipesStrict()
        {
            var json = RestaurantSettingsStore.Load(KeyRecipes);
            if (string.IsNullOrWhiteSpace(json))
                return new List<ProductRecipe>();
            return JsonConvert.DeserializeObject<List<ProductRecipe>>(json)
                   ?? new List<ProductRecipe>();
        }

        public static ProductRecipe GetRecipe(string barcode)
        {
            // A blank barcode returns null, as does a barcode with no recipe; matching ignores
            // case, and read errors also end as null through the lenient LoadRecipes.
            if (string.IsNullOrWhiteSpace(barcode)) return null;
            return LoadRecipes().FirstOrDefault(r =>
                string.Equals(r.Barcode, barcode, StringComparison.OrdinalIgnoreCase));
        }

        public static void SaveRecipe(ProductRecipe recipe)
        {
            // A null recipe or one without a barcode is ignored without error; otherwise the
            // barcode, compared without case, decides between replacing an entry and appending
            // one.
            if (recipe == null || string.IsNullOrWhiteSpace(recipe.Barcode)) return;
            var all = LoadRecipesStrict();
            int idx = all.FindIndex(r => string.Equals(r.Barcode, recipe.Barcode, StringComparison.OrdinalIgnoreCase));
            if (idx >= 0) all[idx] = recipe;
            else all.Add(recipe);
            SaveRecipes(all);
        }

        public static void DeleteRecipe(string barcode)
        {
            var all = LoadRecipesStrict();
            all.RemoveAll(r => string.Equals(r.Barcode, barcode, StringComparison.OrdinalIgnoreCase));
            SaveRecipes(all);
        }

        /// <summary>Reçetenin toplam maliyetini hesapla (malzeme fiyatlarına göre).</summary>
        public static double ComputeCost(ProductRecipe recipe, List<RecipeIngredient> ingredients = null)
        {
            if (recipe == null || recipe.Lines == null || recipe.Lines.Count == 0)
                return 0;
            // Callers pricing many recipes can pass an already loaded ingredient list to avoid
            // reading storage once per recipe.
            var ings = ingredients ?? LoadIngredients();
            double total = 0;
            foreach (var line in recipe.Lines)
            {
                var ing = ings.FirstOrDefault(x => x.Id == line.IngredientId);
                // Lines whose ingredient no longer exists add nothing, while inactive ingredients
                // are still costed. Example: a 1000 g pack at 50 gives UnitCost 0.05, so a 200 g
                // line adds 10.
                if (ing == null) continue;
                total += ing.UnitCost * line.Qty;
            }
            return Math.Round(total, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>Hedef food cost'a göre önerilen satış fiyatı.</summary>
        public static double SuggestPrice(double cost, double targetFoodCostPercent)
        {
            // Zero or negative cost gives 0, and the target percent is held between 5 and 95 so
            // the divisor is never zero and the price is at most twenty times the cost.
            if (cost <= 0) return 0;
            double pct = targetFoodCostPercent;
            if (pct < 5) pct = 5;
            if (pct > 95) pct = 95;
            // Example: cost 10 at 30% gives 33.33, and the ceiling of the doubled value raises it
            // to 33.5; prices always round up, never down.
            double price = cost / (pct / 100.0);
            // 0,50 TL'ye yuvarla
            return Math.Ceiling(price * 2) / 2.0;
        }

        public static double ActualFoodCostPercent(double cost, double salesPrice)
        {
            // Returns the cost share of the price as a percent with one decimal, or 0 when either
            // value is not positive; cost 10 at price 33.5 gives 29.85, returned as 29.9.
            if (salesPrice <= 0 || cost <= 0) return 0;
            return Math.Round((cost / salesPrice) * 100.0, 1, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Satış sonrası reçetelerden stok düşüm. Her barkod × satış miktarı.
        /// Eşiğin altına inen malzeme varsa kritik mesajı döner (boşsa kritik yok).
        /// </summary>
        public static List<string> DeductForSale(Dictionary<string, double> soldQtyByBarcode)
        {
            var notes = new List<string>();
            try
            {
                // The notes stay empty whenever nothing is deducted: no sales, no recipes or no
                // ingredients.
                if (soldQtyByBarcode == null || soldQtyByBarcode.Count == 0)
                    return notes;
                var recipes = LoadRecipes();
                if (recipes.Count == 0)
                    return notes; // reçetesiz satış (ürün stokundan) — malzeme dokunmaz

                var ings = LoadIngredients();
                if (ings.Count == 0)
                    return notes;

                bool anyChanged = false;
                // Holds ids of ingredients that went from above their threshold to at or below it
                // during this call; the set gives one note for an ingredient shared by several
                // sold products, and ingredients already critical before the sale are not reported
                // again.
                var crossed = new HashSet<int>();

                foreach (var kv in soldQtyByBarcode)
                {
                    // Blank barcodes and non-positive sold quantities are skipped, as are products
                    // without a recipe, whose ingredients are not touched.
                    if (string.IsNullOrWhiteSpace(kv.Key) || kv.Value <= 0) continue;
                    var recipe = recipes.FirstOrDefault(r => string.Equals(r.Barcode, kv.Key, StringComparison.OrdinalIgnoreCase));
                    if (recipe == null || recipe.Lines == null) continue;
                    foreach (var line in recipe.Lines)
                    {
                        if (line == null || line.Qty <= 0) continue;
                        var ing = ings.FirstOrDefault(x => x.Id == line.IngredientId);
                        if (ing == null) continue;
                        bool wasCrit = ing.IsCritical;
                        // Each recipe line removes its quantity times the sold quantity, so 150 g
                        // with 2 sold removes 300 g; the result is rounded to three decimals and
                        // is not held at zero, and inactive ingredients are deducted too.
                        ing.StockQty = Math.Round(ing.StockQty - line.Qty * kv.Value, 3, MidpointRounding.AwayFromZero);
                        anyChanged = true;
                        if (!wasCrit && ing.IsCritical)
                            crossed.Add(ing.Id);
                    }
                }

                // The whole ingredient list is written once after all deductions, and only when at
                // least one line changed stock.
                if (anyChanged) SaveIngredients(ings);

                // Messages are built after saving, from the updated stock; if saving throws, the
                // catch logs it and the list comes back empty.
                foreach (var id in crossed)
                {
                    var ing = ings.FirstOrDefault(x => x.Id == id);
                    if (ing != null)
                        notes.Add(string.Format("{0}: {1:0.##} {2} kaldı (kritik: {3:0.##} {2})", ing.Name, ing.StockQty, ing.Unit, ing.CriticalQty));
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed deduction never raises to the
                // caller, which gets whatever notes were collected.
                Business.Logger.Error("RecipeStore.DeductForSale", ex.Message);
            }
            return notes;
        }

        /// <summary>Stok/kritik uyarı için kritik eşiğe değmiş olanlar.</summary>
        public static List<RecipeIngredient> GetCriticalIngredients()
        {
            try
            {
                // Only active ingredients with a positive critical threshold and stock at or below
                // it are returned; any error gives an empty list.
                return LoadIngredients().Where(x => x.Active && x.IsCritical).ToList();
            }
            catch { return new List<RecipeIngredient>(); }
        }
    }
}
