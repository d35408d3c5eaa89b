/*
 * Reads products, sales rankings, categories and brands for the catalog, either from the local
 * StockDatabaseEntities context or, when DataServiceFactory.UseRemote is set, from RemoteDbClient.
 * Each local method opens and disposes its own context, so returned entities are detached and only
 * navigation properties loaded with Include are usable afterwards. Most lookups then pass the rows
 * through RestaurantMenuFilter to drop what the current mode hides; a failure there is caught, and
 * the unfiltered rows are returned instead. The category and brand lists can carry a placeholder
 * row with id -1 holding a caller-supplied title.
 */
using System;
using System.Collections.Generic;
using MelsaFen.Data.utils;
using System.Linq;
using MelsaFen.DataAccess;
using MelsaFen.Model.Api.Response;

namespace MelsaFen
{
    public partial class DBOperations
    {
        #region mobil
        /// <summary>
        /// Returns non-deleted products of one brand and subcategory that have an update date,
        /// newest update first. The remote path is not consulted here.
        /// </summary>
        public List<BARCODEDIMENSION> GetProductBySubcatIdAndBrandId(int subcatId, int brandId)
        {
            using (var stockDb = new StockDatabaseEntities())
            {
                var products = stockDb.BARCODEDIMENSION.Where(x => x.BRANDID == brandId && x.SUBCATID == subcatId && x.DELETED == false && x.UPDATEDDATE != null).OrderByDescending(x => x.UPDATEDDATE).ToList();

                try
                {
                    // If FilterByMode throws, the assignment never happens, so the caller gets the
                    // full query result rather than an empty list.
                    products = MelsaFen.utils.Restaurant.RestaurantMenuFilter.FilterByMode(products).ToList();
                }
                catch { }

                return products;
            }
        }

        /// <summary>
        /// Numeric filters use -1 to mean "not applied" and string filters use null, so a genuine
        /// value of -1 can never be filtered on. With every default, the method returns all
        /// non-deleted products except the three barcodes excluded below.
        /// </summary>
        public List<BARCODEDIMENSION> GetAllProducts(string barcode = null, string name = null, int catid = -1, int subcatid = -1, int unitid = -1, int brandid = -1
            , double lowquantity = -1, double highquantity = -1
            , double lowsalesprice = -1, double highsalesprice = -1
            , double lowbuyingprice = -1, double highbuyingprice = -1
            , bool lossProducts = false, bool stockuotProducts = false)
        {
            if (DataServiceFactory.UseRemote)
            {
                // The remote call receives the same filters plus a trailing null, and its result
                // skips the local mode filter.
                return RemoteDbClient.GetAllProducts(barcode, name, catid, subcatid, unitid, brandid, lowquantity, highquantity,
                    lowsalesprice, highsalesprice, lowbuyingprice, highbuyingprice, lossProducts, stockuotProducts, null);
            }
            using (StockDatabaseEntities stockDb = new StockDatabaseEntities())
            {
                // The Include calls load unit, category, subcategory and brand with each row,
                // because the context is disposed before callers read them. Barcode matches by
                // prefix, while the name is upper-cased and matched anywhere, so a lower-case
                // search still matches names stored in upper case.
                List<BARCODEDIMENSION> products = stockDb.BARCODEDIMENSION.Include("UNITDIMENSION")
                    .Include("CATDIMENSION").Include("SUBCATDIMENSION").Include("BRANDDIMENSION").Where(x => x.DELETED == false
                    && (barcode == null || x.BARCODE.StartsWith(barcode))
                    && x.BARCODE != "%İ" && x.BARCODE != "%M" && x.BARCODE != "-İ"
                    && (name == null || x.NAME.Contains(name.ToUpper()))
                    && (catid == -1 || x.CATID == catid) && (subcatid == -1 || x.SUBCATID == subcatid) && (unitid == -1 || x.UNITID == unitid) && (brandid == -1 || x.BRANDID == brandid)
                    && (lowquantity == -1 || x.QUANTITY >= lowquantity) && (highquantity == -1 || x.QUANTITY <= highquantity)
                    && (lowsalesprice == -1 || x.SALESPRICE >= lowsalesprice) && (highsalesprice == -1 || x.SALESPRICE <= highsalesprice)
                    && (lowbuyingprice == -1 || x.BUYINGPRICE >= lowbuyingprice) && (highbuyingprice == -1 || x.BUYINGPRICE <= highbuyingprice)
                    && (lossProducts == false || x.SALESPRICE <= x.BUYINGPRICE)
                    && (stockuotProducts == false || x.QUANTITY < 0)).ToList();

                List<BARCODEDIMENSION> filteredProducts;
                if (products.Count > 200)
                {
                    filteredProducts = products;
                }
                else
                {
                    filteredProducts = stockDb.BARCODEDIMENSION.Include("UNITDIMENSION")
                    .Include("CATDIMENSION").Include("SUBCATDIMENSION").Include("BRANDDIMENSION").Where(x => x.DELETED == false
                    && (barcode == null || x.BARCODE.StartsWith(barcode))
                    && x.BARCODE != "%İ" && x.BARCODE != "%M" && x.BARCODE != "-İ"
                    && (name == null || x.NAME.Contains(name.ToUpper()))
                    && (catid == -1 || x.CATID == catid) && (subcatid == -1 || x.SUBCATID == subcatid) && (unitid == -1 || x.UNITID == unitid) && (brandid == -1 || x.BRANDID == brandid)
                    && (lowquantity == -1 || x.QUANTITY >= lowquantity) && (highquantity == -1 || x.QUANTITY <= highquantity)
                    && (lowsalesprice == -1 || x.SALESPRICE >= lowsalesprice) && (highsalesprice == -1 || x.SALESPRICE <= highsalesprice)
                    && (lowbuyingprice == -1 || x.BUYINGPRICE >= lowbuyingprice) && (highbuyingprice == -1 || x.BUYINGPRICE <= highbuyingprice)
                    && (lossProducts == false || x.SALESPRICE <= x.BUYINGPRICE)
                    && (stockuotProducts == false || x.QUANTITY < 0)).ToList();
                }

                try
                {
                    // The mode filter runs only on a non-empty list; an exception is logged and
                    // leaves filteredProducts unfiltered.
                    if (filteredProducts != null && filteredProducts.Count > 0)
                        filteredProducts = MelsaFen.utils.Restaurant.RestaurantMenuFilter.FilterByMode(filteredProducts).ToList();
                }
                catch (Exception ex)
                {
                    MelsaFen.Business.Logger.Error("DBOperations.GetAllProducts.ModeFilter", ex.Message);
                }

                return filteredProducts;
            }
        }

        /// <summary>
        /// Yerel SALESFACT tablosundan en çok satan barkodları çeker.
        /// </summary>
        public List<TopSalesProductsResponse> GetLocalTopSalesProducts(int limit)
        {
            // Any exception, including a database failure, is logged and yields whatever was
            // collected so far, possibly an empty list, rather than propagating.
            var result = new List<TopSalesProductsResponse>();
            try
            {
                using (StockDatabaseEntities stockDb = new StockDatabaseEntities())
                {
                    // Reads four times as many barcode groups as requested, leaving room for
                    // products that are missing or hidden by the mode filter. For example, limit
                    // 10 reads the top 40 groups; limit 0 or below still reads 4.
                    int take = Math.Max(limit, 1) * 4;
                    var grouped = stockDb.SALESFACT
                        .Where(x => x.BARCODE != null)
                        .GroupBy(x => x.BARCODE)
                        .Select(g => new
                        {
                            Barcode = g.Key,
                            TotalQty = g.Sum(x => x.QUANTITY)
                        })
                        .OrderByDescending(x => x.TotalQty)
                        .Take(take)
                        .ToList();

                    foreach (var item in grouped)
                    {
                        // One extra query per grouped barcode; a barcode with no product row is
                        // skipped and does not count toward the limit.
                        var product = stockDb.BARCODEDIMENSION.FirstOrDefault(x => x.BARCODE == item.Barcode);
                        if (product != null)
                        {
                            try
                            {
                                // A product hidden in the current mode is skipped. If the
                                // visibility check throws, the product is kept.
                                if (!MelsaFen.utils.Restaurant.RestaurantMenuFilter.IsProductVisibleInCurrentMode(product))
                                    continue;
                            }
                            catch { }

                            // Only the summed quantity and the product's current sales price are
                            // filled from local data; the other averages are set to zero.
                            result.Add(new TopSalesProductsResponse
                            {
                                BARCODE = product.BARCODE,
                                NAME = product.NAME,
                                MYMONTHLYAVG = (double)item.TotalQty,
                                MYSALESPRICEAVG = (double)product.SALESPRICE,
                                WEEKLYAVG = 0,
                                MYWEEKLYAVG = 0,
                                MONTHLYAVG = 0,
                                SALESPRICEAVG = 0,
                            });
                            // Checked after adding, so a limit of 0 or less still returns one
                            // item.
                            if (result.Count >= limit)
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MelsaFen.Business.Logger.Error("GetLocalTopSalesProducts", ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Returns every product with an update date, deleted rows included, with no mode filter
        /// and no remote path.
        /// </summary>
        public List<BARCODEDIMENSION> GetModifiedProduct()
        {
            using (var stockDb = new StockDatabaseEntities())
            {
                var products = stockDb.BARCODEDIMENSION.Where(x => x.UPDATEDDATE != null).ToList();
                return products;
            }
        }

        /// <summary>
        /// Only rows whose manual-matching flag equals 1 are returned.
        /// </summary>
        public List<ORDERPROVIDERBARCODES> GetManuelMatchingProduct()
        {
            using (var stockDb = new StockDatabaseEntities())
            {
                var products = stockDb.ORDERPROVIDERBARCODES.Where(x => x.ISMANUELMATCHINGPRODUCT == 1).ToList();
                return products;
            }
        }
        #endregion

        #region Category
        /// <summary>
        /// With a title, a placeholder category with CATID -1 is added. Concat appends it and
        /// Reverse flips the whole list, so the placeholder comes first and the categories follow
        /// in reverse order. For A, B, C this gives placeholder, C, B, A.
        /// </summary>
        public List<CATDIMENSION> GetAllCategories(string title = null, bool modeAware = true)
        {
            if (DataAccess.DataServiceFactory.UseRemote)
            {
                // The remote branch ignores modeAware and returns the remote list without mode
                // filtering.
                var cats = DataAccess.RemoteDbClient.GetAllCategories();
                if (title != null)
                {
                    var item = new CATDIMENSION()
                    {
                        CATID = -1,
                        NAME = title
                    };
                    return cats.Concat(new[] { item }).Reverse().ToList();
                }
                return cats;
            }
            using (var stockDb = new StockDatabaseEntities())
            {
                // Deleted categories are excluded and the rest are sorted by name before the
                // optional mode filter.
                List<CATDIMENSION> list = stockDb.CATDIMENSION.OrderBy(x => x.NAME).Where(y => y.DELETED == false).ToList();
                if (modeAware)
                {
                    // A failing category filter is logged, and the sorted, unfiltered list is
                    // kept.
                    try { list = MelsaFen.utils.Restaurant.RestaurantMenuFilter.FilterCategoriesByMode(list); }
                    catch (Exception ex) { MelsaFen.Business.Logger.Error("DBOperations.GetAllCategories.ModeFilter", ex.Message); }
                }
                if (title != null)
                {
                    var item = new CATDIMENSION()
                    {
                        CATID = -1,
                        NAME = title
                    };
                    return list.Concat(new[] { item }).Reverse().ToList();
                }
                return list;
            }
        }
        #endregion

        #region Brand

        /// <summary>
        /// Same shape as GetAllCategories: the placeholder BRANDID -1 comes first, and the brands
        /// follow in reverse name order.
        /// </summary>
        public List<BRANDDIMENSION> GetAllBrands(string title = null, bool modeAware = true)
        {
            if (DataAccess.DataServiceFactory.UseRemote)
            {
                // The remote list is returned as received, with no deleted-row or mode filtering.
                var brands = DataAccess.RemoteDbClient.GetAllBrands();
                if (title != null)
                {
                    var item = new BRANDDIMENSION()
                    {
                        BRANDID = -1,
                        NAME = title
                    };
                    return brands.Concat(new[] { item }).Reverse().ToList();
                }
                return brands;
            }
            using (var stockDb = new StockDatabaseEntities())
            {
                List<BRANDDIMENSION> list = stockDb.BRANDDIMENSION.OrderBy(x => x.NAME).Where(y => y.DELETED == false).ToList();
                if (modeAware)
                {
                    try { list = MelsaFen.utils.Restaurant.RestaurantMenuFilter.FilterBrandsByMode(list); }
                    catch (Exception ex) { MelsaFen.Business.Logger.Error("DBOperations.GetAllBrands.ModeFilter", ex.Message); }
                }
                if (title != null)
                {
                    var item = new BRANDDIMENSION()
                    {
                        BRANDID = -1,
                        NAME = title
                    };
                    return list.Concat(new[] { item }).Reverse().ToList();
                }

                return list;
            }
        }

        /// <summary>
        /// Clamps take to 1..300, replacing values below 1 with 80: take 0 becomes 80 and take 500
        /// becomes 300. A null or blank query returns no brands, only the placeholder when a title
        /// is given.
        /// </summary>
        public List<BRANDDIMENSION> SearchBrands(string query, int take = 80, string title = null, bool modeAware = true)
        {
            if (take < 1) take = 80;
            if (take > 300) take = 300;
            var q = (query ?? "").Trim();
            List<BRANDDIMENSION> list;
            if (DataAccess.DataServiceFactory.UseRemote)
            {
                // Remotely, all brands are fetched and matched in memory with a case-insensitive
                // substring search, skipping null entries and deleted rows.
                list = DataAccess.RemoteDbClient.GetAllBrands() ?? new List<BRANDDIMENSION>();
                if (string.IsNullOrEmpty(q))
                    list = new List<BRANDDIMENSION>();
                else
                    list = list.Where(x => x != null && !x.DELETED && (x.NAME ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0)
                        .OrderBy(x => x.NAME).Take(take).ToList();
            }
            else
            {
                using (var stockDb = new StockDatabaseEntities())
                {
                    if (string.IsNullOrEmpty(q))
                        list = new List<BRANDDIMENSION>();
                    else
                    {
                        // Locally, both sides are lower-cased so the database comparison is
                        // case-insensitive regardless of the column's collation.
                        var qLower = q.ToLowerInvariant();
                        list = stockDb.BRANDDIMENSION.Where(y => y.DELETED == false && y.NAME != null && y.NAME.ToLower().Contains(qLower))
                            .OrderBy(x => x.NAME).Take(take).ToList();
                    }
                }
            }
            // The mode filter is skipped for an empty list and may shorten the list below take,
            // since it runs after the limit.
            if (modeAware && list.Count > 0)
            {
                try
                {
                    list = MelsaFen.utils.Restaurant.RestaurantMenuFilter.FilterBrandsByMode(list);
                }
                catch (Exception ex)
                {
                    MelsaFen.Business.Logger.Error("DBOperations.SearchBrands.ModeFilter", ex.Message);
                }
            }
            if (title != null)
            {
                var item = new BRANDDIMENSION()
                {
                    BRANDID = -1,
                    NAME = title
                };
                // Unlike GetAllBrands, the placeholder is prepended without reversing, so the
                // matches keep their name order.
                list = new[] { item }.Concat(list).ToList();
            }
            return list;
        }

        /// <summary>
        /// Ids of zero or below return null without a query, which also keeps the -1 placeholder id
        /// from matching anything.
        /// </summary>
        public BRANDDIMENSION GetBrandById(int brandId)
        {
            if (brandId <= 0)
                return null;

            if (DataAccess.DataServiceFactory.UseRemote)
            {
                var all = DataAccess.RemoteDbClient.GetAllBrands() ?? new List<BRANDDIMENSION>();
                // Remote lookup scans the full brand list in memory; a deleted brand yields null.
                return all.FirstOrDefault(x => x != null && x.BRANDID == brandId && !x.DELETED);
            }

            using (var stockDb = new StockDatabaseEntities())
            {
                // Locally, a missing or deleted brand returns null.
                return stockDb.BRANDDIMENSION.FirstOrDefault(x => x.BRANDID == brandId && x.DELETED == false);
            }
        }

        #endregion
    }
}
