/*
 * Stores restaurant combo menus as one JSON list under a single settings key and mirrors each
 * combo into a BARCODEDIMENSION product row, so the combo can be sold like any other barcode.
 * Upsert loads the list strictly, replaces or appends the combo by Id, saves the whole list, then
 * creates or updates the product row. Delete removes the combo from the list and only flags its
 * product row as deleted. Every read and write rebuilds the full list from storage, and the
 * barcode assigned on first save is what links a stored combo to its product row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using MelsaFen.Business;
using MelsaFen.Data.utils;

namespace MelsaFen.utils.Restaurant
{
    /// <summary>
    /// Restoran menü model objesi. Kullanıcı birden fazla ham ürünü (Hot Dog + Patates + İçecek)
    /// tek bir masa siparişi haline getirip fiyatlandırır. Ayrı bir prefix (RST-CMB-) ile
    /// sistemdeki diğer ürünlerle çakışmaz.
    /// Silinirken model listeden çıkarılır; BARCODEDIMENSION'daki ürün satırı silinmez,
    /// DELETED olarak işaretlenir (geçmiş satış raporlarında bozulmasın diye).
    /// </summary>
    public class RestComboMenu
    {
        /// <summary>
        /// Blank until Upsert assigns a 12-character lowercase hex value; lookups by Id ignore
        /// case.
        /// </summary>
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        /// <summary>
        /// Kept once assigned, because SyncBarcodeDimension and Delete find the product row by this
        /// exact value; a changed barcode would get a new row, and the old one would stay as it
        /// was.
        /// </summary>
        public string Barcode { get; set; } = "";
        public double Price { get; set; }
        /// <summary>
        /// Copied into the product row's KDV column on every sync.
        /// </summary>
        public double KdvPercent { get; set; } = 10;
        public string Description { get; set; } = "";
        /// <summary>
        /// False hides the combo from GetActive and sets the product row's DELETED flag on the next
        /// sync.
        /// </summary>
        public bool Active { get; set; } = true;
        public List<ComboComponent> Components { get; set; } = new List<ComboComponent>();
        public DateTime CreatedAt { get; set; } = DateTime.Now;
        public DateTime UpdatedAt { get; set; } = DateTime.Now;
    }

    /// <summary>Bir combo'da yer alan ham bir ürün satırı.</summary>
    public class ComboComponent
    {
        public string Barcode { get; set; } = "";
        public string Name { get; set; } = "";
        public double Quantity { get; set; } = 1;
        public double ListPrice { get; set; }
    }

    public static class ComboMenuStore
    {
        /// <summary>
        /// Settings key under which the entire combo list is stored as one JSON string.
        /// </summary>
        private const string Key = "REST_COMBO_MENUS";
        public const string ComboBarcodePrefix = "RST-CMB-";

        public static List<RestComboMenu> LoadAll() => LoadAll(false);

        /// <summary>
        /// Missing or whitespace data and a JSON null both give an empty list. With rethrow false,
        /// a read or parse error is logged and also gives an empty list. Upsert and Delete pass
        /// true, so unreadable stored data throws instead of being saved over as an empty list.
        /// </summary>
        private static List<RestComboMenu> LoadAll(bool rethrow)
        {
            try
            {
                string json = RestaurantSettingsStore.Load(Key);
                if (string.IsNullOrWhiteSpace(json)) return new List<RestComboMenu>();
                return JsonConvert.DeserializeObject<List<RestComboMenu>>(json)
                       ?? new List<RestComboMenu>();
            }
            catch (Exception ex)
            {
                Logger.Error("ComboMenuStore.LoadAll", ex.Message);
                if (rethrow) throw;
                return new List<RestComboMenu>();
            }
        }

        public static void SaveAll(List<RestComboMenu> list)
        {
            try
            {
                // A null list is saved as an empty JSON array, which clears all combos.
                if (list == null) list = new List<RestComboMenu>();
                string json = JsonConvert.SerializeObject(list, Formatting.None);
                RestaurantSettingsStore.Save(Key, json);
            }
            catch (Exception ex) { Logger.Error("ComboMenuStore.SaveAll", ex.Message); }
        }

        /// <summary>
        /// Null entries and inactive combos are dropped; the rest are sorted by Name.
        /// </summary>
        public static List<RestComboMenu> GetActive()
            => LoadAll().Where(c => c != null && c.Active).OrderBy(c => c.Name).ToList();

        public static RestComboMenu GetById(string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return null;
            return LoadAll().FirstOrDefault(c => string.Equals(c.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Validation runs before any storage access. An edit removes the old entry and appends the
        /// new one, so an edited combo moves to the end of the stored list. The product row is
        /// synced only after the list is saved, and sync failures are only logged, so the returned
        /// combo may have no matching row.
        /// </summary>
        public static RestComboMenu Upsert(RestComboMenu combo, int catId, int subCatId, int unitId, int brandId)
        {
            if (combo == null) throw new ArgumentNullException(nameof(combo));
            if (string.IsNullOrWhiteSpace(combo.Name)) throw new InvalidOperationException("Combo adı boş olamaz.");

            var list = LoadAll(true);
            if (string.IsNullOrWhiteSpace(combo.Id))
            {
                // A 32-digit hex GUID cut to its first 12 digits, e.g. 3f9a1c2b7d4e.
                combo.Id = Guid.NewGuid().ToString("N").Substring(0, 12);
                combo.CreatedAt = DateTime.Now;
            }
            if (string.IsNullOrWhiteSpace(combo.Barcode))
                combo.Barcode = ComboBarcodePrefix + combo.Id.Substring(0, Math.Min(8, combo.Id.Length)).ToUpperInvariant();
            combo.UpdatedAt = DateTime.Now;

            var existing = list.FirstOrDefault(x => string.Equals(x.Id, combo.Id, StringComparison.OrdinalIgnoreCase));
            if (existing != null) list.Remove(existing);
            list.Add(combo);
            SaveAll(list);

            SyncBarcodeDimension(combo, catId, subCatId, unitId, brandId);
            return combo;
        }

        /// <summary>Combo'yu listeden çıkarır; BARCODEDIMENSION satırı DELETED işaretlenir ki geçmiş raporlar bozulmasın.</summary>
        public static void Delete(string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return;
            // Loads strictly, so a read failure aborts before anything is removed.
            var list = LoadAll(true);
            var existing = list.FirstOrDefault(x => string.Equals(x.Id, id, StringComparison.OrdinalIgnoreCase));
            if (existing == null) return;
            list.Remove(existing);
            SaveAll(list);

            // The row is flagged only after the list is saved; a database error is logged and
            // leaves the row unflagged while the combo is already gone from the list.
            try
            {
                using (var db = new StockDatabaseEntities())
                {
                    var dim = db.BARCODEDIMENSION.FirstOrDefault(b => b.BARCODE == existing.Barcode);
                    if (dim != null) { dim.DELETED = true; db.SaveChanges(); }
                }
            }
            catch (Exception ex) { Logger.Error("ComboMenuStore.Delete.BD", ex.Message); }
        }

        /// <summary>Combo'yu sipariş akışında standart ürün gibi gösteren barkod satırı oluşturur.</summary>
        private static void SyncBarcodeDimension(RestComboMenu combo, int catId, int subCatId, int unitId, int brandId)
        {
            try
            {
                using (var db = new StockDatabaseEntities())
                {
                    // The lookup does not filter on DELETED, so a previously flagged row is found
                    // and updated here too.
                    var dim = db.BARCODEDIMENSION.FirstOrDefault(b => b.BARCODE == combo.Barcode);
                    if (dim == null)
                    {
                        // New rows get fixed values for product code, buying price, critical stock
                        // and quick sales; QUANTITY is set to 9999 here and reset to it on every
                        // update.
                        dim = new MelsaFen.Data.utils.BARCODEDIMENSION
                        {
                            BARCODE = combo.Barcode,
                            PRODUCTCODE = "0",
                            NAME = combo.Name,
                            SALESPRICE = combo.Price,
                            BUYINGPRICE = 0,
                            KDV = combo.KdvPercent,
                            QUANTITY = 9999,
                            CATID = catId, SUBCATID = subCatId, UNITID = unitId, BRANDID = brandId,
                            UPDATEDDATE = DateTime.Now,
                            DELETED = !combo.Active,
                            YERLI = false,
                            CRITICALSTOCK = 0,
                            QUICKSALES = 0
                        };
                        db.BARCODEDIMENSION.Add(dim);
                    }
                    else
                    {
                        // Only name, price, tax, classification ids, quantity, date and the
                        // DELETED flag are refreshed; other columns keep their stored values.
                        dim.NAME = combo.Name;
                        dim.SALESPRICE = combo.Price;
                        dim.KDV = combo.KdvPercent;
                        dim.CATID = catId;
                        dim.SUBCATID = subCatId;
                        dim.UNITID = unitId;
                        dim.BRANDID = brandId;
                        dim.QUANTITY = 9999;
                        dim.UPDATEDDATE = DateTime.Now;
                        // Deactivating a combo hides its product row, and reactivating restores
                        // it. New rows are likewise created hidden when Active is false.
                        dim.DELETED = !combo.Active;
                    }
                    db.SaveChanges();
                }
            }
            catch (Exception ex) { Logger.Error("ComboMenuStore.SyncBD", ex.Message); }
        }

        /// <summary>Barkod combo önekine (RST-CMB-) sahip mi?</summary>
        public static bool IsComboBarcode(string barcode)
            => !string.IsNullOrEmpty(barcode) && barcode.StartsWith(ComboBarcodePrefix, StringComparison.OrdinalIgnoreCase);
    }
}
