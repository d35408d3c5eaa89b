/*
 * Resolves products against their categories for the analysis features, reading through the remote
 * data service or directly from the local entity context depending on
 * DataServiceFactory.UseRemote. ResolveCategoryMap filters every product through
 * IsVisibleInCurrentMode, so restaurant and non-restaurant modes see separate catalogs.
 * LoadProducts returns products without that filter, and callers apply it themselves. Each public
 * method catches exceptions and returns an empty map, empty list, null or empty string instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using MelsaFen.Data.utils;
using MelsaFen.DataAccess;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.Analytics
{
    /// <summary>Product &gt; category mapping and MainPOS catalog helpers for Analiz.</summary>
    internal static class AnalyticsCatalog
    {
        public static Dictionary<string, string> ResolveCategoryMap(DBOperations dbo)
        {
            // Keys are barcodes compared case-insensitively, so a repeated barcode keeps the
            // category of the last row seen.
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                if (DataServiceFactory.UseRemote)
                {
                    var catNames = new Dictionary<int, string>();
                    // If loading categories fails, catNames stays empty, so every product is still
                    // mapped, just to "Diğer".
                    try
                    {
                        foreach (CATDIMENSION c in (dbo.GetAllCategories(null, true) ?? new List<CATDIMENSION>()))
                        {
                            // Only non-negative category ids are kept.
                            if (c == null || c.CATID < 0) continue;
                            catNames[c.CATID] = string.IsNullOrEmpty(c.NAME) ? "Diğer" : c.NAME;
                        }
                    }
                    catch
                    {
                    }

                    foreach (BARCODEDIMENSION p in LoadProducts(dbo))
                    {
                        if (p == null || string.IsNullOrEmpty(p.BARCODE)) continue;
                        if (!IsVisibleInCurrentMode(p.BARCODE, p.CATID)) continue;
                        string name;
                        if (!catNames.TryGetValue(p.CATID, out name) || string.IsNullOrEmpty(name))
                            name = "Diğer";
                        map[p.BARCODE] = name;
                    }

                    // Returning here keeps the remote path from also opening the local database.
                    return map;
                }

                // The outer catch returns whatever was added before a failure, so the result can
                // be a partial map.
                using (var ctx = new StockDatabaseEntities())
                {
                    // Join is an inner join, so a product whose CATID has no category row is left
                    // out of the map, unlike the remote path, which maps it to "Diğer".
                    var q = ctx.BARCODEDIMENSION
                               .Join(ctx.CATDIMENSION, b => b.CATID, c => c.CATID,
                                     (b, c) => new { b, c })
                               .Where(x => x.b.DELETED == false);
                    foreach (var row in q.Select(x => new { x.b.BARCODE, x.b.CATID, Cat = x.c.NAME }).ToList())
                    {
                        if (string.IsNullOrEmpty(row.BARCODE)) continue;
                        if (!IsVisibleInCurrentMode(row.BARCODE, row.CATID)) continue;
                        map[row.BARCODE] = string.IsNullOrEmpty(row.Cat) ? "Diğer" : row.Cat;
                    }
                }
            }
            catch { }
            return map;
        }

        /// <summary>
        /// Both a null result and any exception become an empty list. No mode filtering happens
        /// here.
        /// </summary>
        public static List<BARCODEDIMENSION> LoadProducts(DBOperations dbo)
        {
            try
            {
                if (DataServiceFactory.UseRemote)
                    return dbo.GetAllProducts(null, null, -1, -1, -1, -1, -1d, -1d, -1d, -1d, -1d, -1d,
                                              false, false)
                           ?? new List<BARCODEDIMENSION>();

                using (var ctx = new StockDatabaseEntities())
                    return ctx.BARCODEDIMENSION.Where(b => b.DELETED == false).ToList();
            }
            catch
            {
                return new List<BARCODEDIMENSION>();
            }
        }

        public static BARCODEDIMENSION FindProduct(DBOperations dbo, string barcode)
        {
            // Blank input returns null without any lookup. Other input is trimmed before both the
            // remote and the local search.
            if (string.IsNullOrWhiteSpace(barcode)) return null;
            barcode = barcode.Trim();
            try
            {
                if (DataServiceFactory.UseRemote)
                {
                    List<BARCODEDIMENSION> list = dbo.GetAllProducts(barcode, null, -1, -1, -1, -1,
                                                                     -1d, -1d, -1d, -1d, -1d, -1d, false, false);
                    // The remote result is checked again for an exact case-insensitive barcode
                    // match, and a null list yields null.
                    return list?.FirstOrDefault(x => string.Equals(x.BARCODE, barcode, StringComparison.OrdinalIgnoreCase));
                }

                // A non-deleted row is preferred, and a deleted row with the same barcode is
                // returned only when no live one exists.
                using (var ctx = new StockDatabaseEntities())
                    return ctx.BARCODEDIMENSION.FirstOrDefault(x => x.BARCODE == barcode && x.DELETED == false)
                           ?? ctx.BARCODEDIMENSION.FirstOrDefault(x => x.BARCODE == barcode);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Always queries dbo, regardless of UseRemote. An unknown id, a null name or a failure all
        /// yield "".
        /// </summary>
        public static string CategoryName(DBOperations dbo, int catId)
        {
            try
            {
                var cats = dbo.GetAllCategories(null, true) ?? new List<CATDIMENSION>();
                var hit = cats.FirstOrDefault(x => x != null && x.CATID == catId);
                return hit == null ? "" : (hit.NAME ?? "");
            }
            catch { return ""; }
        }

        /// <summary>
        /// Outside restaurant mode, only barcodes that are not restaurant menu items are visible.
        /// In restaurant mode, menu barcodes are always visible, and any other product is visible
        /// only when its category is enabled. For example, catId 5 with enabled {3, 5} is visible,
        /// while an empty enabled set or a failed lookup hides it.
        /// </summary>
        public static bool IsVisibleInCurrentMode(string barcode, int catId)
        {
            bool restaurant = RestaurantMode.IsRestaurantMode;
            bool isCatalogRestaurant = RestaurantMenuFilter.IsRestaurantBarcode(barcode);
            if (!restaurant)
                return !isCatalogRestaurant;
            if (isCatalogRestaurant) return true;
            try
            {
                HashSet<int> enabled = new HashSet<int>(RestaurantMenuFilter.GetEnabledCategoryIds());
                return enabled.Count > 0 && enabled.Contains(catId);
            }
            catch { return false; }
        }
    }
}
