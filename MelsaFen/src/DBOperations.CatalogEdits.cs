/*
 * Catalog-editing operations on the stock database: changing product rows, renaming and adding
 * units, categories and brands, soft-deleting categories and brands, and changing user records.
 * Several public methods first check DataAccess.DataServiceFactory.UseRemote and, when it is set,
 * pass the same arguments to RemoteDbClient and return. Otherwise each call opens its own
 * StockDatabaseEntities context or a SQL Server Compact connection on Props.FileProps.ConnString.
 * Deletions are soft: rows get DELETED = true, and products are first moved to an empty-named
 * brand, category or subcategory so they still point at a live row. AddUnit and AddCategory
 * prepare the identity column before inserting and retry once on a duplicate key.
 */
using System.Collections.Generic;
using System.Linq;
using MelsaFen.Data.utils;

namespace MelsaFen
{
    public partial class DBOperations
    {
        /// <summary>
        /// Soft-deletes every brand except the empty-named one after moving every product onto it.
        /// Returns false before touching data when the permission check fails or the backup call
        /// returns false. Returns false, with only the message logged, when anything in the update
        /// throws, and true after the final SaveChanges succeeds.
        /// </summary>
        public bool DeleteAllBrandsFromStockDatabase()
        {
            if (!utils.KdvRatesAccess.CanManage)
            {
                Business.Logger.Error("DeleteAllBrandsFromStockDatabase", "Yetkisiz deneme.");
                return false;
            }
            // The backup runs before any write, so a failed backup stops the operation with
            // nothing changed.
            if (!MelsaFen.utils.DatabaseSafety.TryBackupStockDatabase("DeleteAllBrands"))
            {
                Business.Logger.Error("DeleteAllBrandsFromStockDatabase", "SDF yedeği alınamadı; işlem iptal.");
                return false;
            }

            try
            {
                using (StockDatabaseEntities sdb = new StockDatabaseEntities())
                {
                    // EMPTY kaydi tum urunlerin fallback'i olarak kalsin.
                    var empty = sdb.BRANDDIMENSION.FirstOrDefault(x => x.NAME == "" && !x.DELETED)
                              ?? sdb.BRANDDIMENSION.FirstOrDefault(x => x.NAME == "");
                    // A non-deleted empty-named brand is preferred and a deleted one is the
                    // fallback. Only when neither exists is a new one created, and it is saved at
                    // once so the database assigns BRANDID before it is read below.
                    if (empty == null)
                    {
                        empty = new BRANDDIMENSION { NAME = "", DELETED = false };
                        sdb.BRANDDIMENSION.Add(empty);
                        sdb.SaveChanges();
                    }
                    int emptyBrandId = empty.BRANDID;

                    // Tum urunlerin BRANDID'sini EMPTY'ye cevir, sonra kalan markalari sil.
                    foreach (var p in sdb.BARCODEDIMENSION.Where(x => x.BRANDID != emptyBrandId).ToList())
                        p.BRANDID = emptyBrandId;
                    // Runs after the products have been repointed, so no product is left
                    // referencing a brand being flagged. Brands are flagged as deleted and never
                    // removed.
                    foreach (var b in sdb.BRANDDIMENSION.Where(x => x.BRANDID != emptyBrandId).ToList())
                        b.DELETED = true;
                    // The fallback lookup may have returned a deleted row, so its flag is cleared
                    // here. The single SaveChanges below writes the product moves, the brand flags
                    // and this reset together.
                    empty.DELETED = false;

                    sdb.SaveChanges();
                }
                Business.Logger.Info("DeleteAllBrandsFromStockDatabase", "Tüm markalar soft-delete edildi.");
                return true;
            }
            catch (System.Exception ex)
            {
                Business.Logger.Error("DeleteAllBrandsFromStockDatabase", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Ensures CATDIMENSION("") and SUBCATDIMENSION("") exist and are not soft-deleted, and that
        /// SUBCATDIMENSION("") is linked to CATDIMENSION("").
        /// </summary>
        private static void EnsureEmptyCategoryRefs(StockDatabaseEntities sdb)
        {
            // The lookup ignores DELETED, so a soft-deleted empty category is revived instead of
            // duplicated.
            var emptyCat = sdb.CATDIMENSION.FirstOrDefault(x => x.NAME == "");
            if (emptyCat == null)
            {
                emptyCat = new CATDIMENSION { NAME = "", DELETED = false };
                sdb.CATDIMENSION.Add(emptyCat);
                // Saved at once so CATID is assigned before the subcategory lookup and insert use
                // it.
                sdb.SaveChanges();
            }
            else if (emptyCat.DELETED)
            {
                emptyCat.DELETED = false;
                sdb.SaveChanges();
            }

            // The first choice is the empty-named subcategory already under the empty category.
            // Failing that, any empty-named subcategory is taken, then revived and re-parented
            // below.
            var emptySub = sdb.SUBCATDIMENSION.FirstOrDefault(x => x.NAME == "" && x.CATID == emptyCat.CATID);
            if (emptySub == null)
            {
                emptySub = sdb.SUBCATDIMENSION.FirstOrDefault(x => x.NAME == "");
            }

            if (emptySub == null)
            {
                emptySub = new SUBCATDIMENSION { NAME = "", CATID = emptyCat.CATID, DELETED = false };
                sdb.SUBCATDIMENSION.Add(emptySub);
                sdb.SaveChanges();
            }
            else
            {
                if (emptySub.DELETED)
                {
                    emptySub.DELETED = false;
                }
                if (emptySub.CATID != emptyCat.CATID)
                {
                    emptySub.CATID = emptyCat.CATID;
                }
                sdb.SaveChanges();
            }
        }

        /// <summary>
        /// Edit Product
        /// </summary>
        public bool UpdateBarcodeDimension(string oldbarcode, string newbarcode, string name, int catid, int subcatid, int brandid, int unitid,
            double quantity, double salesprice, double buyingprice, double kdv, bool yerli, int criticalstock, double salesprice2, double salesprice3, double salesprice4, double salesprice5, string productCode = null)
        {
            // In remote mode the whole update is delegated and its result is returned unchanged.
            if (DataAccess.DataServiceFactory.UseRemote)
                return DataAccess.RemoteDbClient.UpdateBarcodeDimension(oldbarcode, newbarcode, name, catid, subcatid, brandid, unitid,
                    quantity, salesprice, buyingprice, kdv, yerli, criticalstock, salesprice2, salesprice3, salesprice4, salesprice5, productCode);

            using (System.Data.SqlServerCe.SqlCeConnection cn = new System.Data.SqlServerCe.SqlCeConnection(Props.FileProps.ConnString))
            {
                // BARCODE and PRODUCTCODE join the SET list only when needed, and their parameters
                // are added under the same conditions, so the SQL text and parameters stay
                // matched. The comparison is untrimmed: "A1 " versus "A1" counts as a change and
                // writes the trimmed "A1".
                string barcodeStr = "";
                if (oldbarcode != newbarcode)
                {
                    barcodeStr = "BARCODE = @BARCODE,";
                }
                // A null productCode leaves the stored code alone. Any non-null value is passed
                // through NormalizeProductCodeColumn and overwrites it.
                string productCodeStr = productCode != null ? "PRODUCTCODE=@PRODUCTCODE," : "";

                System.Data.SqlServerCe.SqlCeCommand cmd = new System.Data.SqlServerCe.SqlCeCommand(
                    "UPDATE BARCODEDIMENSION SET " + barcodeStr + productCodeStr + "NAME=@NAME,CATID=@CATID,SUBCATID=@SUBCATID,BRANDID=@BRANDID,UNITID=@UNITID,QUANTITY=@QUANTITY,SALESPRICE=@SALESPRICE,SALESPRICE2=@SALESPRICE2,SALESPRICE3=@SALESPRICE3,SALESPRICE4=@SALESPRICE4,SALESPRICE5=@SALESPRICE5,BUYINGPRICE=@BUYINGPRICE,KDV=@KDV,DELETED=@DELETED,YERLI=@YERLI,CRITICALSTOCK=@CRITICALSTOCK WHERE LTRIM(RTRIM(BARCODE)) = @searchBarcode", cn);

                // The stored barcode and the old barcode are both trimmed before matching, so
                // padding on either side still finds the row.
                cmd.Parameters.AddWithValue("@searchBarcode", oldbarcode.Trim());

                if (oldbarcode != newbarcode)
                {
                    cmd.Parameters.AddWithValue("@BARCODE", newbarcode.Trim());
                }

                if (productCode != null)
                {
                    cmd.Parameters.AddWithValue("@PRODUCTCODE", NormalizeProductCodeColumn(productCode));
                }

                // Names are stored upper-cased using the current culture.
                cmd.Parameters.AddWithValue("@NAME", name.ToUpper());
                cmd.Parameters.AddWithValue("@CATID", catid);
                cmd.Parameters.AddWithValue("@SUBCATID", subcatid);
                cmd.Parameters.AddWithValue("@BRANDID", brandid);
                cmd.Parameters.AddWithValue("@UNITID", unitid);
                cmd.Parameters.AddWithValue("@QUANTITY", quantity);
                cmd.Parameters.AddWithValue("@SALESPRICE", salesprice);
                // A zero secondary price (2 to 5) is written as NULL rather than 0. SALESPRICE,
                // BUYINGPRICE and the other values are written as given, even when zero.
                if (salesprice2 == 0)
                    cmd.Parameters.AddWithValue("@SALESPRICE2", System.DBNull.Value);
                else
                    cmd.Parameters.AddWithValue("@SALESPRICE2", salesprice2);
                if (salesprice3 == 0)
                    cmd.Parameters.AddWithValue("@SALESPRICE3", System.DBNull.Value);
                else
                    cmd.Parameters.AddWithValue("@SALESPRICE3", salesprice3);
                if (salesprice4 == 0)
                    cmd.Parameters.AddWithValue("@SALESPRICE4", System.DBNull.Value);
                else
                    cmd.Parameters.AddWithValue("@SALESPRICE4", salesprice4);
                if (salesprice5 == 0)
                    cmd.Parameters.AddWithValue("@SALESPRICE5", System.DBNull.Value);
                else
                    cmd.Parameters.AddWithValue("@SALESPRICE5", salesprice5);
                cmd.Parameters.AddWithValue("@BUYINGPRICE", buyingprice);
                cmd.Parameters.AddWithValue("@KDV", kdv);
                // Every edit also clears the soft-delete flag on the matched rows, which revives a
                // deleted product.
                cmd.Parameters.AddWithValue("@DELETED", false);
                cmd.Parameters.AddWithValue("@YERLI", yerli);
                cmd.Parameters.AddWithValue("@CRITICALSTOCK", criticalstock);

                cn.Open();
                int i = cmd.ExecuteNonQuery();
                // No match is logged and returned as false instead of thrown. If several rows
                // share the trimmed barcode, all are updated and true is returned.
                if (i == 0)
                {
                    Business.Logger.Error("UpdateBarcodeDimension", "Update affected 0 rows for barcode: " + oldbarcode);
                }
                return i > 0;
            }
        }

        /// <summary>
        /// Copies prices from the given list onto existing rows and stamps UPDATEDDATE with local
        /// time. The whole table is loaded once and searched in memory, and all changes go out in
        /// one SaveChanges. Items with no matching row are skipped, and a buying price of 0 or less
        /// keeps the stored one.
        /// </summary>
        public void UpdateBarcodeDimensionEntity(List<BARCODEDIMENSION> barcodeDimensionList)
        {
            using (StockDatabaseEntities sdb = new StockDatabaseEntities())
            {
                List<BARCODEDIMENSION> list = sdb.BARCODEDIMENSION.ToList();
                foreach (var item in barcodeDimensionList)
                {
                    // The match is exact and untrimmed. If barcodes repeat, only the first loaded
                    // row receives the values.
                    BARCODEDIMENSION row = list.FirstOrDefault(x => x.BARCODE == item.BARCODE);
                    if (row != null)
                    {
                        row.SALESPRICE = item.SALESPRICE;
                        if (item.BUYINGPRICE > 0)
                        {
                            row.BUYINGPRICE = item.BUYINGPRICE;
                        }
                        row.UPDATEDDATE = System.DateTime.Now;
                    }
                }
                sdb.SaveChanges();
            }
        }

        /// <summary>
        /// Edit product sales price
        /// </summary>
        public void EditProducts(string barcode, double salesprice, double buyingPrice = 0, double oldBuyingPrice = 0)
        {
            using (System.Data.SqlServerCe.SqlCeConnection cn = new System.Data.SqlServerCe.SqlCeConnection(Props.FileProps.ConnString))
            {
                // BUYINGPRICE joins the SET clause only when it differs from oldBuyingPrice. With
                // both at the default 0 only SALESPRICE changes, while buyingPrice 12.5 with
                // oldBuyingPrice 10 writes both columns.
                string buyingPricePart = buyingPrice == oldBuyingPrice ? "" : ", BUYINGPRICE=@BUYINGPRICE ";
                System.Data.SqlServerCe.SqlCeCommand cmd = new System.Data.SqlServerCe.SqlCeCommand(
                    "UPDATE BARCODEDIMENSION SET SALESPRICE=@SALESPRICE" + buyingPricePart + " WHERE LTRIM(RTRIM(BARCODE)) = LTRIM(RTRIM(@OLDBARCODE))", cn);
                // Both sides are trimmed in the SQL, so a padded barcode still matches.
                cmd.Parameters.AddWithValue("@OLDBARCODE", barcode);
                cmd.Parameters.AddWithValue("@BARCODE", barcode);
                cmd.Parameters.AddWithValue("@SALESPRICE", salesprice);
                if (buyingPrice != oldBuyingPrice)
                {
                    cmd.Parameters.AddWithValue("@BUYINGPRICE", buyingPrice);
                }
                cn.Open();
                // The affected-row count is discarded, so a barcode that matches nothing finishes
                // without notice.
                cmd.ExecuteNonQuery();
            }
        }

        public void EditUnitName(string name, string oldname)
        {
            if (DataAccess.DataServiceFactory.UseRemote)
            {
                DataAccess.RemoteDbClient.EditUnitName(name, oldname);
                return;
            }

            // Null names become empty strings, and both names are trimmed before the lookup and
            // the write.
            string newKey = (name ?? "").Trim();
            string oldKey = (oldname ?? "").Trim();

            using (StockDatabaseEntities sdb = new StockDatabaseEntities())
            {
                // First an exact match among non-deleted units, checked in the database. Then a
                // trimmed, case-insensitive match done in memory over all non-deleted units. There
                // is no step for deleted rows, so renaming a soft-deleted unit throws below.
                UNITDIMENSION nowBrand = sdb.UNITDIMENSION.FirstOrDefault(x => !x.DELETED && x.NAME == oldKey);
                if (nowBrand == null)
                {
                    nowBrand = sdb.UNITDIMENSION.Where(x => !x.DELETED).ToList().FirstOrDefault(x =>
                        x.NAME != null && string.Equals(x.NAME.Trim(), oldKey, System.StringComparison.OrdinalIgnoreCase));
                }
                if (nowBrand == null)
                {
                    throw new System.InvalidOperationException("Birim bulunamadı: '" + oldKey + "'");
                }

                nowBrand.NAME = newKey;
                nowBrand.DELETED = false;
                sdb.SaveChanges();
            }
        }

        public void AddUnit(string name)
        {
            if (DataAccess.DataServiceFactory.UseRemote)
            {
                DataAccess.RemoteDbClient.AddUnit(name);
                return;
            }

            // The identity helper runs before the insert. A duplicate-key failure is caught by the
            // filter, and the catch runs the helper again and retries once with a new context. A
            // second failure, or any other exception, reaches the caller.
            utils.SqlCeIdentityHelper.EnsureNextIdentity(Props.FileProps.ConnString, "UNITDIMENSION", "UNITID");
            try
            {
                using (StockDatabaseEntities sdb = new StockDatabaseEntities())
                {
                    UNITDIMENSION unit = new UNITDIMENSION();
                    unit.NAME = name.Trim();
                    unit.DELETED = false;
                    sdb.UNITDIMENSION.Add(unit);
                    sdb.SaveChanges();
                }
            }
            catch (System.Exception ex) when (utils.SqlCeIdentityHelper.IsDuplicateKeyException(ex))
            {
                utils.SqlCeIdentityHelper.EnsureNextIdentity(Props.FileProps.ConnString, "UNITDIMENSION", "UNITID");
                using (StockDatabaseEntities sdb = new StockDatabaseEntities())
                {
                    UNITDIMENSION unit = new UNITDIMENSION();
                    unit.NAME = name.Trim();
                    unit.DELETED = false;
                    sdb.UNITDIMENSION.Add(unit);
                    sdb.SaveChanges();
                }
            }
        }

        public void EditCatName(string name, string oldname)
        {
            if (DataAccess.DataServiceFactory.UseRemote)
            {
                DataAccess.RemoteDbClient.EditCatName(name, oldname);
                return;
            }

            string newKey = (name ?? "").Trim();
            string oldKey = (oldname ?? "").Trim();

            using (StockDatabaseEntities sdb = new StockDatabaseEntities())
            {
                // Same lookup as EditBrandName: exact among non-deleted rows, then trimmed and
                // case-insensitive in memory, then exact among all rows including deleted ones. In
                // that last case the DELETED reset below revives the category under its new name.
                CATDIMENSION nowBrand = sdb.CATDIMENSION.FirstOrDefault(x => !x.DELETED && x.NAME == oldKey);
                if (nowBrand == null)
                {
                    nowBrand = sdb.CATDIMENSION.Where(x => !x.DELETED).ToList().FirstOrDefault(x =>
                        x.NAME != null && string.Equals(x.NAME.Trim(), oldKey, System.StringComparison.OrdinalIgnoreCase));
                }
                if (nowBrand == null) nowBrand = sdb.CATDIMENSION.FirstOrDefault(x => x.NAME == oldKey);
                if (nowBrand == null)
                {
                    throw new System.InvalidOperationException("Kategori bulunamadı: '" + oldKey + "'");
                }

                nowBrand.NAME = newKey;
                nowBrand.DELETED = false;
                sdb.SaveChanges();
            }
        }

        /// <summary>
        /// Delete product category
        /// </summary>
        public void DeleteCategory(string catname, int catid)
        {
            if (DataAccess.DataServiceFactory.UseRemote)
            {
                DataAccess.RemoteDbClient.DeleteCategory(catname, catid);
                return;
            }

            using (StockDatabaseEntities sdb = new StockDatabaseEntities())
            {
                // Makes sure an active empty category and subcategory exist before a target for
                // this category's products is searched.
                EnsureEmptyCategoryRefs(sdb);
                // The target is an active empty-named subcategory whose parent is active and is
                // not the category being deleted. When the empty category itself is deleted, its
                // own empty subcategory is excluded, so its products need another such subcategory
                // or the call throws.
                SUBCATDIMENSION subCAT = (from x in sdb.SUBCATDIMENSION
                                          where x.NAME == "" && !x.DELETED && x.CATID != catid
                                                && sdb.CATDIMENSION.Any(c => c.CATID == x.CATID && !c.DELETED)
                                          select x).FirstOrDefault();

                // The filter is on CATID only, so products in every subcategory of this category
                // are moved, whatever their subcategory's state.
                List<BARCODEDIMENSION> barcodes = (from x in sdb.BARCODEDIMENSION where x.CATID == catid select x).ToList();

                if (barcodes.Count > 0)
                {
                    if (subCAT == null)
                    {
                        throw new System.InvalidOperationException(
                            "Bu kategoride ürünler bulunuyor ve taşınacak 'Boş' alt kategori yok. Lütfen önce ürünleri başka bir kategoriye taşıyın.");
                    }
                    foreach (var item in barcodes)
                    {
                        item.CATID = subCAT.CATID;
                        item.SUBCATID = subCAT.SUBCATID;
                    }
                }

                // Every subcategory under the category is flagged, including the ones products
                // were just moved off.
                List<SUBCATDIMENSION> subCATS = (from x in sdb.SUBCATDIMENSION where x.CATID == catid select x).ToList();
                foreach (var item in subCATS)
                {
                    item.DELETED = true;
                }

                // A missing category row is allowed, and the product and subcategory changes are
                // still saved.
                CATDIMENSION category = (from x in sdb.CATDIMENSION where x.CATID == catid select x).FirstOrDefault();

                if (category != null)
                {
                    category.DELETED = true;
                }
                // One save writes the product moves and all the flags together. If the exception
                // above was thrown, only the saves made inside EnsureEmptyCategoryRefs have
                // reached the database.
                sdb.SaveChanges();
            }
        }

        /// <summary>
        /// Adds the given entities as they are in one SaveChanges, with no remote-mode branch,
        /// identity preparation or name checks.
        /// </summary>
        public void UploadCategory(List<CATDIMENSION> blist)
        {
            using (StockDatabaseEntities sdb = new StockDatabaseEntities())
            {
                sdb.CATDIMENSION.AddRange(blist);
                sdb.SaveChanges();
            }
        }

        /// <summary>
        /// Add product category
        /// </summary>
        public void AddCategory(string categoryname)
        {
            if (DataAccess.DataServiceFactory.UseRemote)
            {
                DataAccess.RemoteDbClient.AddCategory(categoryname);
                return;
            }

            // The name is stored in the form ClampCatDimensionName returns. An empty result is
            // rejected before any database work, and a null argument is treated as empty.
            string name = ClampCatDimensionName(categoryname ?? "");
            if (name.Length == 0)
            {
                throw new System.ArgumentException("Kategori adı boş olamaz.", nameof(categoryname));
            }
            // The same identity preparation and single retry on a duplicate key as in AddUnit,
            // using the name computed above.
            utils.SqlCeIdentityHelper.EnsureNextIdentity(Props.FileProps.ConnString, "CATDIMENSION", "CATID");
            try
            {
                using (StockDatabaseEntities sdb = new StockDatabaseEntities())
                {
                    CATDIMENSION cat = new CATDIMENSION();
                    cat.NAME = name;
                    cat.DELETED = false;
                    sdb.CATDIMENSION.Add(cat);
                    sdb.SaveChanges();
                }
            }
            catch (System.Exception ex) when (utils.SqlCeIdentityHelper.IsDuplicateKeyException(ex))
            {
                utils.SqlCeIdentityHelper.EnsureNextIdentity(Props.FileProps.ConnString, "CATDIMENSION", "CATID");
                using (StockDatabaseEntities sdb = new StockDatabaseEntities())
                {
                    CATDIMENSION cat = new CATDIMENSION();
                    cat.NAME = name;
                    cat.DELETED = false;
                    sdb.CATDIMENSION.Add(cat);
                    sdb.SaveChanges();
                }
            }
        }

        public void EditBrandName(string brandname, string oldname)
        {
            if (DataAccess.DataServiceFactory.UseRemote)
            {
                DataAccess.RemoteDbClient.EditBrandName(brandname, oldname);
                return;
            }

            string newKey = (brandname ?? "").Trim();
            string oldKey = (oldname ?? "").Trim();

            using (StockDatabaseEntities sdb = new StockDatabaseEntities())
            {
                // Exact match among non-deleted brands first, then a trimmed, case-insensitive
                // match in memory over non-deleted brands. Last comes an exact match that includes
                // deleted rows, which the DELETED reset below then revives.
                BRANDDIMENSION nowBrand = sdb.BRANDDIMENSION.FirstOrDefault(x => !x.DELETED && x.NAME == oldKey);
                if (nowBrand == null)
                {
                    nowBrand = sdb.BRANDDIMENSION.Where(x => !x.DELETED).ToList().FirstOrDefault(x =>
                        x.NAME != null && string.Equals(x.NAME.Trim(), oldKey, System.StringComparison.OrdinalIgnoreCase));
                }
                if (nowBrand == null) nowBrand = sdb.BRANDDIMENSION.FirstOrDefault(x => x.NAME == oldKey);
                if (nowBrand == null)
                {
                    throw new System.InvalidOperationException("Marka bulunamadı: '" + oldKey + "'");
                }

                nowBrand.NAME = newKey;
                nowBrand.DELETED = false;
                sdb.SaveChanges();
            }
        }

        public void EditUserStatu(string user, string newstatu)
        {
            using (StockDatabaseEntities sdb = new StockDatabaseEntities())
            {
                // First() throws when no user has exactly this name. The new status is trimmed
                // before it is saved.
                var nowUser = (from x in sdb.USER where x.USERNAME == user select x).First();
                nowUser.STATUS = newstatu.Trim();
                sdb.SaveChanges();
            }
        }
        public void EditUserPassword(string user, string newpass)
        {
            using (StockDatabaseEntities sdb = new StockDatabaseEntities())
            {
                // Stores the trimmed string passed in, and throws when no user has exactly this
                // name.
                var nowUser = (from x in sdb.USER where x.USERNAME == user select x).First();
                nowUser.PASSWORD = newpass.Trim();
                sdb.SaveChanges();
            }
        }

        public void EditUserName(string newusername, string oldusername)
        {
            using (StockDatabaseEntities sdb = new StockDatabaseEntities())
            {
                // The old name must match exactly, or First() throws. The new name is trimmed and
                // saved without checking whether another user already has it.
                var nowUser = (from x in sdb.USER where x.USERNAME == oldusername select x).First();
                nowUser.USERNAME = newusername.Trim();
                sdb.SaveChanges();
            }
        }

        /// <summary>
        /// Upload brands to the brand table
        /// </summary>
        public void AddBrandUpload(List<BRANDDIMENSION> blist)
        {
            // Inserts the given brand entities as provided in a single SaveChanges.
            using (StockDatabaseEntities sdb = new StockDatabaseEntities())
            {
                sdb.BRANDDIMENSION.AddRange(blist);
                sdb.SaveChanges();
            }
        }
    }
}
