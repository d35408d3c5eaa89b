/*
 * Keeps the restaurant floor plan and its orders. Areas and tables are stored as two JSON lists
 * through RestaurantSettingsStore. Orders and their line items are ORDER and ORDERPRODUCT rows
 * filtered by provider 999. Most public order and item methods first check UseRemote and, when it
 * is set, hand the call to RemoteRestaurantClient; otherwise they query their own
 * StockDatabaseEntities context or insert through DBOperations. Item writes that change price,
 * quantity, gratis or cancel state end with RecalculateOrderTotal, which rebuilds the order total
 * from its items. Kitchen and pricing flags per item travel as ItemMeta JSON in BARCODELIST, and
 * order charges as JSON in INVOICEADDRESS.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.DataAccess;

namespace MelsaFen.utils.Restaurant
{
    /// <summary>
    /// Restoran modu icin DB islemleri. DBOperations.cs'e DOKUNULMAZ — bu helper onun generic
    /// metodlarini kullanarak calisir, kendi EF context'iyle sorgu yapar.
    /// 
    /// Tablo haritalamalari:
    ///   ORDER.PROVIDERID       = 999 (restoran modu)
    ///   ORDER.ORDERID          = string ORDERID (RST- prefix + alan/masa + zaman + GUID parcasi)
    ///   ORDER.SHOPID           = TableId (masa) — string olarak
    ///   ORDER.CONFIRMATIONID   = AreaId (alan) — string olarak
    ///   ORDER.SUPPLIERID       = OpenedByUser (acan kullanici)
    ///   ORDER.TOTALPRICE       = GrossTotal
    ///   ORDER.DELIVERYSTATUS   = Status (1=Open, 2=Closed, 3=Cancelled)
    ///   ORDER.CUSTOMER_PHONE   = GuestCount (kapak sayisi, int string olarak)
    ///   ORDER.CUSTOMER_NAME    = CustomerName (musteri adi)
    ///   ORDER.CLIENT_NOTE      = Note
    ///   ORDER.INVOICEADDRESS   = JSON: discount+cover+service = DiscountTotal, CoverFeePerGuest, ServicePercent
    ///   ORDER.IS_PROMO_APPLIED = her zaman false
    ///   ORDER.DELIVERYTYPE     = 99 (restoran ozel)
    /// 
    /// Tablo/Alan (Area) listesi: RestaurantSettingsStore icinde 2 kayit (REST_AREAS, REST_TABLES) — JSON
    /// </summary>
    public static class RestaurantDataHelper
    {
        /// <summary>
        /// Keys under which GetAreas and GetTables read, and SaveAreas and SaveTables write, the
        /// complete JSON lists.
        /// </summary>
        private const string SettingKeyAreas = "REST_AREAS";
        private const string SettingKeyTables = "REST_TABLES";
        /// <summary>
        /// Table and area id given to walk-in orders; its invariant string "-1" in SHOPID is what
        /// separates walk-in rows from table rows in GetAllOpenOrders and GetOpenWalkInOrders.
        /// </summary>
        private const int WalkInTableId = -1;

        // ----------------------- uzak restoran gecidi -----------------------
        private static bool UseRemote
        {
            // Read on each access, so a change to DataServiceFactory.UseRemote applies from the
            // next call of any method here.
            get { return MelsaFen.DataAccess.DataServiceFactory.UseRemote; }
        }

        // ----------------------- settings yardimcilari -----------------------
        /// <summary>Restoran alanlari/masalari RestaurantSettingsStore uzerinden okunur/yazilir.</summary>
        private static string LoadLongSetting(string key)
        {
            // GetAreas and GetTables treat a null, empty or whitespace result from here as an
            // empty list.
            return RestaurantSettingsStore.Load(key);
        }

        private static void SaveLongSetting(string key, string value)
        {
            // The stored value is replaced as a whole; SaveAreas and SaveTables pass the full
            // serialized list, never a change set.
            RestaurantSettingsStore.Save(key, value);
        }

        // ----------------------- Areas (alan) -----------------------
        public static List<RestArea> GetAreas()
        {
            var json = LoadLongSetting(SettingKeyAreas);
            // A missing or blank setting means no areas have been defined yet and is not logged.
            if (string.IsNullOrWhiteSpace(json))
                return new List<RestArea>();

            try
            {
                // A JSON literal null deserializes to null, so the fallback keeps the result
                // non-null for callers that call Max, Add or RemoveAll on it.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<RestArea>>(json) ?? new List<RestArea>();
            }
            catch (Exception ex)
            {
                // Unreadable JSON is logged and read as empty; a later save from a caller that
                // started from this list would then store only what it added.
                Logger.Error("RestaurantDataHelper.GetAreas", ex.Message);
                return new List<RestArea>();
            }
        }

        public static void SaveAreas(List<RestArea> areas)
        {
            // A null list is stored as an empty JSON array, which clears all areas.
            if (areas == null) areas = new List<RestArea>();
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(areas, Newtonsoft.Json.Formatting.None);
            SaveLongSetting(SettingKeyAreas, json);
            // Remote terminals cache the table map, so an area change drops that cache and the
            // next read reloads it.
            if (UseRemote) RemoteRestaurantClient.InvalidateMapCache();
        }

        public static RestArea AddArea(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Alan adi bos olamaz.");

            var areas = GetAreas();
            // Ids are the current maximum plus one, so gaps are not reused; e.g. ids 1, 2 and 5
            // give 6. Deleting the highest id lets that id be handed out again.
            int nextId = areas.Count == 0 ? 1 : areas.Max(a => a.Id) + 1;
            // SortOrder follows the same maximum-plus-one rule, placing the new area after the
            // current last one.
            int nextOrder = areas.Count == 0 ? 1 : areas.Max(a => a.SortOrder) + 1;

            var newArea = new RestArea
            {
                Id = nextId,
                Name = name.Trim(),
                SortOrder = nextOrder,
                Active = true
            };
            areas.Add(newArea);
            SaveAreas(areas);
            return newArea;
        }

        public static void RenameArea(int areaId, string newName)
        {
            if (string.IsNullOrWhiteSpace(newName))
                throw new ArgumentException("Alan adi bos olamaz.");

            var areas = GetAreas();
            var target = areas.FirstOrDefault(x => x.Id == areaId);
            // An unknown id is ignored and nothing is saved.
            if (target == null) return;
            target.Name = newName.Trim();
            SaveAreas(areas);
        }

        public static void DeleteArea(int areaId)
        {
            var areas = GetAreas();
            // Areas are saved first and tables in a second, separate write.
            areas.RemoveAll(x => x.Id == areaId);
            SaveAreas(areas);

            // Bu alana ait masalar da silinir
            var tables = GetTables();
            // Every table whose AreaId matches is removed, active or not; open orders pointing at
            // those tables are not touched here.
            tables.RemoveAll(t => t.AreaId == areaId);
            SaveTables(tables);
        }

        // ----------------------- Tables (masa) -----------------------
        public static List<RestTable> GetTables()
        {
            var json = LoadLongSetting(SettingKeyTables);
            if (string.IsNullOrWhiteSpace(json))
                return new List<RestTable>();

            try
            {
                // A JSON literal null falls back to an empty list, as in GetAreas.
                var list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<RestTable>>(json) ?? new List<RestTable>();

                // Eski masalari yeni alan konumuna goc et (idempotent).
                foreach (var t in list)
                {
                    // Tables that already have a floor position are skipped, so repeated reads
                    // give the same result.
                    if (t == null || t.HasFloorPosition) continue;
                    // Both legacy coordinates at or below zero count as unset; e.g. X=0, Y=30 is
                    // migrated, X=0, Y=0 is not.
                    if (t.X <= 0 && t.Y <= 0) continue;
                    // The migration only changes the returned objects; it reaches storage when a
                    // caller saves the list again, as the add, update, position and delete methods
                    // here do.
                    t.FloorX = t.X;
                    t.FloorY = t.Y;
                    t.HasFloorPosition = true;
                }

                return list;
            }
            catch (Exception ex)
            {
                Logger.Error("RestaurantDataHelper.GetTables", ex.Message);
                // Unreadable JSON is logged and read as an empty table list.
                return new List<RestTable>();
            }
        }

        public static void SaveTables(List<RestTable> tables)
        {
            // A null list is stored as an empty JSON array, which clears all tables.
            if (tables == null) tables = new List<RestTable>();
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(tables, Newtonsoft.Json.Formatting.None);
            SaveLongSetting(SettingKeyTables, json);
            // Ek terminalde masa haritasi onbellegini gecersiz kil.
            if (UseRemote) RemoteRestaurantClient.InvalidateMapCache();
        }

        public static List<RestTable> GetTablesByArea(int areaId)
        {
            // Unlike GetTables this drops inactive tables, and sorts the rest by Id.
            return GetTables().Where(t => t.AreaId == areaId && t.Active).OrderBy(t => t.Id).ToList();
        }

        public static RestTable AddTable(int areaId, string name, int capacity)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Masa adi bos olamaz.");

            var tables = GetTables();
            // Same maximum-plus-one id rule as areas; the area id is stored as given without
            // checking that the area exists.
            int nextId = tables.Count == 0 ? 1 : tables.Max(t => t.Id) + 1;

            var newTable = new RestTable
            {
                Id = nextId,
                AreaId = areaId,
                Name = name.Trim(),
                Capacity = capacity > 0 ? capacity : 4,
                Active = true
            };
            tables.Add(newTable);
            SaveTables(tables);
            return newTable;
        }

        public static void UpdateTable(int tableId, string newName, int newCapacity)
        {
            var tables = GetTables();
            var t = tables.FirstOrDefault(x => x.Id == tableId);
            if (t == null) return;
            // A blank name keeps the old name, and the next line keeps the old capacity when the
            // new one is zero or negative, so a caller can update just one of them.
            if (!string.IsNullOrWhiteSpace(newName)) t.Name = newName.Trim();
            if (newCapacity > 0) t.Capacity = newCapacity;
            SaveTables(tables);
        }

        /// <summary>
        /// Surukle-birak sonrasi yerlesim. tableId + cm (alan haritasinda sol/ust, birim: cm).
        /// </summary>
        public static void SaveTableFloorPositions(IEnumerable<Tuple<int, double, double>> positions)
        {
            // A null sequence returns without reading or writing.
            if (positions == null) return;
            var tables = GetTables();
            // Set only when an id matched, so a call with no matching ids causes no write and no
            // remote cache drop.
            bool dirty = false;
            foreach (var p in positions)
            {
                // Item1 is the table id, Item2 the left offset and Item3 the top offset; an
                // unknown id is skipped.
                var t = tables.FirstOrDefault(x => x.Id == p.Item1);
                if (t == null) continue;
                t.HasFloorPosition = true;
                // Offsets dragged past the left or top edge are clamped to 0.
                t.FloorX = Math.Max(0, p.Item2);
                t.FloorY = Math.Max(0, p.Item3);
                // The legacy integer X and Y mirror the floor position with Math.Round's default
                // banker's rounding; e.g. 12.5 becomes 12 and 13.5 becomes 14.
                t.X = (int)Math.Round(t.FloorX); // geriye donuk uyumluluk
                t.Y = (int)Math.Round(t.FloorY);
                dirty = true;
            }
            // One save covers all moved tables.
            if (dirty) SaveTables(tables);
        }

        public static void DeleteTable(int tableId)
        {
            var tables = GetTables();
            // Only the table entry is removed; orders whose SHOPID holds this id stay as they are.
            tables.RemoveAll(x => x.Id == tableId);
            SaveTables(tables);
        }

        // ----------------------- Order (adisyon) -----------------------

        /// <summary>
        /// Bir masanin acik adisyonunu doner (yoksa null).
        /// </summary>
        public static RestOrder GetOpenOrderForTable(int tableId)
        {
            // Remote terminals ask the remote client and skip the local database entirely.
            if (UseRemote) return RemoteRestaurantClient.GetOpenOrderForTable(tableId);

            // SHOPID is a string column, so the id is formatted with invariant culture to match
            // how ApplyDomainToRow wrote it.
            var shopIdStr = tableId.ToString(CultureInfo.InvariantCulture);
            // DELIVERYSTATUS is a short column, so the enum value is cast once for the query.
            const short openStatus = (short)RestOrderStatus.Open;
            using (var sdb = new StockDatabaseEntities())
            {
                var row = sdb.ORDER
                    .FirstOrDefault(o => o.PROVIDERID == 999 && o.SHOPID == shopIdStr && o.DELIVERYSTATUS == openStatus);
                // If several open rows exist for one table, FirstOrDefault returns just one of
                // them.
                return row == null ? null : MapFromOrderRow(row);
            }
        }

        /// <summary>
        /// Tüm acik masa adisyonlari. Acik gel-al (WalkIn, TableId == -1)
        /// adisyonlar buna DAHIL EDILMEZ; bunlar GetOpenWalkInOrders ile ayri cekilir.
        /// </summary>
        public static List<RestOrder> GetAllOpenOrders()
        {
            // Remote mode returns the remote list as it is.
            if (UseRemote) return RemoteRestaurantClient.GetAllOpenOrders();

            const short openStatus = (short)RestOrderStatus.Open;
            // Rows with SHOPID "-1" are walk-in orders and are excluded from this list.
            var walkInShop = WalkInTableId.ToString(CultureInfo.InvariantCulture);
            using (var sdb = new StockDatabaseEntities())
            {
                // The first ToList runs the query; MapFromOrderRow then runs in memory, since a
                // method call cannot be translated to SQL.
                return sdb.ORDER
                    .Where(o => o.PROVIDERID == 999
                                && o.DELIVERYSTATUS == openStatus
                                && o.SHOPID != walkInShop)
                    .ToList()
                    .Select(MapFromOrderRow)
                    .ToList();
            }
        }

        /// <summary>
        /// Yeni adisyon acar. Masada zaten acik adisyon varsa yenisini acmaz,
        /// onu dondurur (idempotent).
        /// </summary>
        public static RestOrder OpenNewOrder(int areaId, int tableId, string openedByUser, int guestCount)
        {
            // The remote call receives the raw guest count; the clamping below applies only
            // locally.
            if (UseRemote) return RemoteRestaurantClient.OpenNewOrder(areaId, tableId, openedByUser, guestCount);

            // Guest count is raised to at least 1 and then capped at the table capacity; e.g. 6
            // guests on a 4-seat table become 4.
            if (guestCount < 1) guestCount = 1;
            // Kisi sayisi masa kapasitesini asmaz
            if (tableId > 0)
            {
                // A table id of zero or below skips the lookup, and any failure reading tables is
                // swallowed so the order still opens with the uncapped count.
                try
                {
                    var tbl = GetTables()?.FirstOrDefault(t => t.Id == tableId);
                    if (tbl != null && tbl.Capacity > 0 && guestCount > tbl.Capacity)
                        guestCount = tbl.Capacity;
                }
                catch { }
            }
            // An existing open order is returned as stored, without this call's area, user or
            // guest count.
            var existing = GetOpenOrderForTable(tableId);
            if (existing != null) return existing;

            // Id shape is RST-area-table-timestamp-six hex chars; e.g. area 2, table 7 gives
            // RST-2-7-<yyyyMMddHHmmss>-<6 hex>, the GUID part keeping two orders opened in the
            // same second apart.
            var orderId = string.Format(
                CultureInfo.InvariantCulture,
                "RST-{0}-{1}-{2:yyyyMMddHHmmss}-{3}",
                areaId, tableId, DateTime.Now, Guid.NewGuid().ToString("N").Substring(0, 6));

            // OpenedAt comes from a second DateTime.Now call, so it can differ slightly from the
            // timestamp inside the id.
            var order = new RestOrder
            {
                Id = orderId,
                AreaId = areaId,
                TableId = tableId,
                OpenedAt = DateTime.Now,
                OpenedByUser = openedByUser ?? "",
                GuestCount = guestCount,
                Status = RestOrderStatus.Open,
                GrossTotal = 0,
                DiscountTotal = 0
            };

            // isNew makes CREATEDATE and UPDATEDATE both equal OpenedAt.
            var newRow = MapToOrderRow(order, isNew: true);
            var ops = new DBOperations();
            // The insert goes through DBOperations rather than a context of this helper.
            ops.AddNewOrder(newRow);

            // The in-memory order is returned; it is not re-read from the database.
            return order;
        }

        /// <summary>
        /// Gel-al adisyonu ac (PROVIDERID 999, SHOPID = -1 = masasiz). Her cagrida yeni adisyon olusturur.
        /// Mevcut OpenNewOrder ile AYNI semayla yazar; masa sorgulari SHOPID != "-1" filtresi
        /// sayesinde onu bir masa adisyonu sanmaz.
        /// </summary>
        public static RestOrder OpenNewWalkInOrder(string openedByUser, string customerName)
        {
            // Remote mode forwards the name and user unchanged.
            if (UseRemote) return RemoteRestaurantClient.OpenNewWalkInOrder(openedByUser, customerName);

            // WI marks walk-in ids; there is no per-table check, so each call adds a new row.
            var orderId = string.Format(
                CultureInfo.InvariantCulture,
                "RST-WI-{0:yyyyMMddHHmmss}-{1}",
                DateTime.Now, Guid.NewGuid().ToString("N").Substring(0, 6));

            // AreaId and TableId are both -1, so SHOPID and CONFIRMATIONID are written as "-1" and
            // the row shows up only in GetOpenWalkInOrders.
            var order = new RestOrder
            {
                Id = orderId,
                AreaId = WalkInTableId,
                TableId = WalkInTableId,
                OpenedAt = DateTime.Now,
                OpenedByUser = openedByUser ?? "",
                CustomerName = customerName ?? "",
                GuestCount = 1,
                Status = RestOrderStatus.Open,
                GrossTotal = 0,
                DiscountTotal = 0
            };

            // Written with the same mapping as table orders, including CUSTOMER_NAME from
            // customerName.
            var newRow = MapToOrderRow(order, isNew: true);
            var ops = new DBOperations();
            ops.AddNewOrder(newRow);

            return order;
        }

        /// <summary>Acik gel-al (SHOPID = -1) adisyonlari.</summary>
        public static List<RestOrder> GetOpenWalkInOrders()
        {
            // Remote mode returns the remote list in whatever order it comes.
            if (UseRemote) return RemoteRestaurantClient.GetOpenWalkInOrders();

            const short openStatus = (short)RestOrderStatus.Open;
            var walkInShop = WalkInTableId.ToString(CultureInfo.InvariantCulture);
            using (var sdb = new StockDatabaseEntities())
            {
                // Rows are filtered in SQL, then mapped and sorted newest first in memory.
                return sdb.ORDER
                    .Where(o => o.PROVIDERID == 999
                                && o.DELIVERYSTATUS == openStatus
                                && o.SHOPID == walkInShop)
                    .ToList()
                    .Select(MapFromOrderRow)
                    .OrderByDescending(x => x.OpenedAt)
                    .ToList();
            }
        }

        /// <summary>
        /// Adisyon baslik bilgilerini gunceller (servis/kapak/indirim/kisi sayisi/alan/masa).
        /// </summary>
        public static void UpdateOrderHeader(RestOrder order)
        {
            // Remote mode sends charges, guest count and, only when non-blank, the customer name
            // as separate calls; area, table, note and status are not sent on this path.
            if (UseRemote)
            {
                if (order == null) return;
                RemoteRestaurantClient.UpdateOrderCharges(order.Id, order.CoverFeePerGuest, order.ServicePercent, order.DiscountTotal);
                RemoteRestaurantClient.UpdateOrderGuestCount(order.Id, order.GuestCount);
                if (!string.IsNullOrWhiteSpace(order.CustomerName))
                    RemoteRestaurantClient.UpdateOrderCustomerName(order.Id, order.CustomerName);
                return;
            }

            // Local mode ignores a null order or one without an id.
            if (order == null || string.IsNullOrWhiteSpace(order.Id)) return;
            // Kisi sayisi en az 1
            if (order.GuestCount < 1) order.GuestCount = 1;
            // Masa kapasitesini geçmez (ör. 2 kisilik masada 4 kişi secenegi engelle)
            if (order.TableId > 0)
            {
                try
                {
                    // The capped guest count is also written back into the caller's object before
                    // the row is updated.
                    var tbl = GetTables()?.FirstOrDefault(t => t.Id == order.TableId);
                    if (tbl != null && tbl.Capacity > 0 && order.GuestCount > tbl.Capacity)
                        order.GuestCount = tbl.Capacity;
                }
                catch { }
            }
            using (var sdb = new StockDatabaseEntities())
            {
                // An order id that matches no restaurant row makes the call do nothing.
                var row = sdb.ORDER.FirstOrDefault(o => o.PROVIDERID == 999 && o.ORDERID == order.Id);
                if (row == null) return;
                // Captured because ApplyDomainToRow copies the caller's GrossTotal into
                // TOTALPRICE.
                var keptTotal = row.TOTALPRICE;
                // isNew false leaves CREATEDATE as stored and stamps UPDATEDATE; every other
                // mapped column, including status and CHECKOUTDATE, takes the caller's value.
                ApplyDomainToRow(order, row, isNew: false);
                // The order total is kept from the database; it is maintained by the item methods.
                row.TOTALPRICE = keptTotal;
                sdb.SaveChanges();
            }
        }

        public static void CloseOrder(string orderId, double finalTotal, string paymentSummary)
        {
            // Closing throws on a remote terminal instead of doing nothing.
            if (UseRemote)
                throw new InvalidOperationException("Ek terminalde adisyon kapatma ödeme (checkout) API'si ile yapılır.");

            using (var sdb = new StockDatabaseEntities())
            {
                var row = sdb.ORDER.FirstOrDefault(o => o.PROVIDERID == 999 && o.ORDERID == orderId);
                // An unknown id is ignored without error.
                if (row == null) return;
                row.DELIVERYSTATUS = (short)RestOrderStatus.Closed;
                // finalTotal replaces the item-derived total, and no recalculation runs
                // afterwards, so the closed row keeps the amount the caller passed.
                row.TOTALPRICE = finalTotal;
                row.CHECKOUTDATE = DateTime.Now;
                row.UPDATEDATE = DateTime.Now;
                // A null or empty summary leaves PAYMENTMETHOD as it was.
                if (!string.IsNullOrEmpty(paymentSummary))
                {
                    // Uzunsa 100 karaktere kisalt
                    string safe = paymentSummary.Length > 100 ? paymentSummary.Substring(0, 100) : paymentSummary;
                    // e.g. a 130-character summary keeps its first 100 characters.
                    row.PAYMENTMETHOD = safe;
                }
                sdb.SaveChanges();
            }

        }

        public static void CancelOrder(string orderId, string reason)
        {
            // Remote mode forwards the reason unchanged.
            if (UseRemote) { RemoteRestaurantClient.CancelOrder(orderId, reason); return; }

            using (var sdb = new StockDatabaseEntities())
            {
                var row = sdb.ORDER.FirstOrDefault(o => o.PROVIDERID == 999 && o.ORDERID == orderId);
                // An unknown id is ignored; the order's items are left in place.
                if (row == null) return;
                row.DELIVERYSTATUS = (short)RestOrderStatus.Cancelled;
                row.CHECKOUTDATE = DateTime.Now;
                row.UPDATEDATE = DateTime.Now;
                // The reason is appended after a " | IPTAL: " separator, keeping any earlier note
                // text.
                if (!string.IsNullOrEmpty(reason))
                    row.CLIENT_NOTE = (row.CLIENT_NOTE ?? "") + " | IPTAL: " + reason;
                sdb.SaveChanges();
            }

        }

        // ----------------------- Order items -----------------------

        public static List<RestOrderItem> GetOrderItems(string orderId)
        {
            // Remote mode returns the remote list in whatever order it comes.
            if (UseRemote) return RemoteRestaurantClient.GetOrderItems(orderId);

            using (var sdb = new StockDatabaseEntities())
            {
                // Items are ordered by AddedAt, which comes from CREATEDATE or the current time
                // when that is null.
                return sdb.ORDERPRODUCT
                    .Where(p => p.PROVIDERID == 999 && p.ORDERID == orderId)
                    .ToList()
                    .Select(MapFromItemRow)
                    .OrderBy(i => i.AddedAt)
                    .ToList();
            }
        }

        /// <summary>Her acik adisyon icin mutfak durumu sayimi (Sent, Ready).</summary>
        public static Dictionary<string, int[]> GetKitchenWaitingReadyCounts(IEnumerable<string> orderIds)
        {
            // Blank ids are dropped and duplicates merged case-insensitively; each remaining id
            // gets a {0, 0} entry, so callers can index without checking.
            var ids = (orderIds ?? Enumerable.Empty<string>())
                .Where(id => !string.IsNullOrWhiteSpace(id))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            // Index 0 counts Sent items and index 1 Ready items; cancelled items count in neither.
            var map = new Dictionary<string, int[]>(StringComparer.OrdinalIgnoreCase);
            foreach (var id in ids)
                map[id] = new int[] { 0, 0 };
            // No ids means no query and no remote calls.
            if (ids.Count == 0) return map;

            if (UseRemote)
            {
                // One remote call per order; a failed call leaves that order at {0, 0} instead of
                // failing the whole batch.
                foreach (var oid in ids)
                {
                    try
                    {
                        var items = RemoteRestaurantClient.GetOrderItems(oid) ?? new List<RestOrderItem>();
                        int waiting = 0, ready = 0;
                        foreach (var i in items)
                        {
                            if (i == null || i.Cancelled) continue;
                            if (i.KitchenStatus == KitchenItemStatus.Sent) waiting++;
                            else if (i.KitchenStatus == KitchenItemStatus.Ready) ready++;
                        }
                        // The pair is replaced rather than incremented, so each order's counts
                        // come from that one call.
                        map[oid] = new[] { waiting, ready };
                    }
                    catch { }
                }
                return map;
            }

            using (var sdb = new StockDatabaseEntities())
            {
                // Local mode loads the items of all listed orders in one query.
                foreach (var row in sdb.ORDERPRODUCT
                             .Where(p => p.PROVIDERID == 999 && ids.Contains(p.ORDERID))
                             .ToList())
                {
                    var item = MapFromItemRow(row);
                    if (item == null || item.Cancelled || string.IsNullOrEmpty(item.OrderId)) continue;
                    int[] c;
                    // A row whose order id is not already a key gets its own counter pair.
                    if (!map.TryGetValue(item.OrderId, out c))
                    {
                        c = new int[] { 0, 0 };
                        map[item.OrderId] = c;
                    }
                    // Statuses other than Sent and Ready, such as Waiting, are counted nowhere.
                    if (item.KitchenStatus == KitchenItemStatus.Sent) c[0]++;
                    else if (item.KitchenStatus == KitchenItemStatus.Ready) c[1]++;
                }
            }
            return map;
        }

        public static RestOrderItem AddOrderItem(string orderId, RestOrderItem item)
        {
            // The remote path returns before the null checks, so those checks guard only local
            // mode.
            if (UseRemote) return RemoteRestaurantClient.AddOrderItem(orderId, item);

            if (item == null) throw new ArgumentNullException("item");
            if (string.IsNullOrWhiteSpace(orderId)) throw new ArgumentException("OrderId bos olamaz.");

            // The caller's item is changed in place and the same object is returned.
            item.OrderId = orderId;
            // A default AddedAt counts as unset and becomes the current time.
            item.AddedAt = item.AddedAt == default(DateTime) ? DateTime.Now : item.AddedAt;
            // A blank id gets a 32-character GUID; this id is the PRODUCTID that every later item
            // method matches on.
            if (string.IsNullOrWhiteSpace(item.Id))
                item.Id = Guid.NewGuid().ToString("N");

            var row = MapToItemRow(item);
            var ops = new DBOperations();
            ops.AddNewOrderProduct(row);

            // The order total is rebuilt from all items after the insert.
            RecalculateOrderTotal(orderId);
            return item;
        }

        public static void UpdateOrderItemQuantity(string orderId, string itemId, double newQuantity)
        {
            if (UseRemote) { RemoteRestaurantClient.UpdateOrderItemQuantity(orderId, itemId, newQuantity); return; }

            using (var sdb = new StockDatabaseEntities())
            {
                // itemId is matched against PRODUCTID, where MapToItemRow stored RestOrderItem.Id.
                var row = sdb.ORDERPRODUCT.FirstOrDefault(p => p.PROVIDERID == 999 && p.ORDERID == orderId && p.PRODUCTID == itemId);
                if (row == null) return;
                row.TOTALCOUNT = newQuantity;
                // The line total is quantity times unit price, rounded half away from zero; e.g.
                // 0.5 x 2.25 = 1.125 becomes 1.13. A zero quantity keeps the row with a 0 total.
                row.TOTALPRICE = Math.Round(newQuantity * (row.PRICE ?? 0), 2, MidpointRounding.AwayFromZero);
                sdb.SaveChanges();
            }
            // Runs after the context is disposed, so the recalculation reads the saved row in its
            // own context.
            RecalculateOrderTotal(orderId);
        }

        public static void RemoveOrderItem(string orderId, string itemId)
        {
            if (UseRemote) { RemoteRestaurantClient.RemoveOrderItem(orderId, itemId); return; }

            using (var sdb = new StockDatabaseEntities())
            {
                var row = sdb.ORDERPRODUCT.FirstOrDefault(p => p.PROVIDERID == 999 && p.ORDERID == orderId && p.PRODUCTID == itemId);
                if (row == null) return;
                // The row is deleted outright, unlike SetItemCancelled, which keeps the row and
                // leaves it out of the total.
                sdb.ORDERPRODUCT.Remove(row);
                sdb.SaveChanges();
            }
            RecalculateOrderTotal(orderId);
        }

        public static void UpdateOrderItemNote(string orderId, string itemId, string note)
        {
            if (UseRemote) { RemoteRestaurantClient.UpdateOrderItemNote(orderId, itemId, note); return; }

            using (var sdb = new StockDatabaseEntities())
            {
                var row = sdb.ORDERPRODUCT.FirstOrDefault(p => p.PROVIDERID == 999 && p.ORDERID == orderId && p.PRODUCTID == itemId);
                if (row == null) return;
                // A null note is stored as an empty string; the total is not touched.
                row.NOTE = note ?? "";
                sdb.SaveChanges();
            }
        }

        /// <summary>
        /// Tekil urun -> mutfaga gonderildi flag'i.
        /// </summary>
        public static void MarkItemSentToKitchen(string orderId, string itemId, bool sent)
        {
            // true marks the whole quantity as sent; false resets the item to Waiting with nothing
            // sent.
            if (UseRemote) { RemoteRestaurantClient.MarkItemSentToKitchen(orderId, itemId, sent); return; }

            if (sent)
                MarkItemKitchenCaughtUp(orderId, itemId, KitchenItemStatus.Sent);
            else
                MarkItemKitchenStatus(orderId, itemId, KitchenItemStatus.Waiting);
        }

        /// <summary>
        /// Mutfak durumunu ayarlar; gonderilen miktar kalemin tum miktarina cekilir.
        /// </summary>
        public static void MarkItemKitchenCaughtUp(string orderId, string itemId, KitchenItemStatus status)
        {
            // Remote mode uses the batch status call with a single id.
            if (UseRemote) { RemoteRestaurantClient.MarkItemsKitchenStatus(orderId, new[] { itemId }, status); return; }

            using (var sdb = new StockDatabaseEntities())
            {
                var row = sdb.ORDERPRODUCT.FirstOrDefault(p => p.PROVIDERID == 999 && p.ORDERID == orderId && p.PRODUCTID == itemId);
                if (row == null) return;
                // The whole ItemMeta is read and written back, so Kdv, modifier, gratis and cancel
                // fields survive the change.
                var meta = ParseItemMeta(row.BARCODELIST);
                meta.KitchenStatus = (int)status;
                // Any status whose value is 1 or more sets SentToKitchen.
                meta.SentToKitchen = (int)status >= 1;
                // The sent quantity catches up to the current quantity; e.g. 3 ordered with 1 sent
                // before becomes 3 sent.
                meta.SentQuantity = row.TOTALCOUNT ?? 0;
                row.BARCODELIST = SerializeItemMeta(meta);
                sdb.SaveChanges();
            }
        }

        /// <summary>
        /// Mutfak durumunu ayarlar. Waiting gonderilen miktari sifirlar; Sent ve gonderilen
        /// miktar yoksa tum miktar gonderilmis sayilir.
        /// </summary>
        public static void MarkItemKitchenStatus(string orderId, string itemId, KitchenItemStatus status)
        {
            if (UseRemote) { RemoteRestaurantClient.MarkItemsKitchenStatus(orderId, new[] { itemId }, status); return; }

            using (var sdb = new StockDatabaseEntities())
            {
                var row = sdb.ORDERPRODUCT.FirstOrDefault(p => p.PROVIDERID == 999 && p.ORDERID == orderId && p.PRODUCTID == itemId);
                if (row == null) return;
                var meta = ParseItemMeta(row.BARCODELIST);
                meta.KitchenStatus = (int)status;
                // Status value 0 clears the sent quantity entirely.
                if ((int)status == 0)
                    meta.SentQuantity = 0;
                else if (status == KitchenItemStatus.Sent && meta.SentQuantity <= 0)
                    meta.SentQuantity = row.TOTALCOUNT ?? 0;
                // The 0.0001 tolerance treats tiny floating leftovers as nothing sent.
                meta.SentToKitchen = (int)status >= 1 || meta.SentQuantity > 0.0001;
                row.BARCODELIST = SerializeItemMeta(meta);
                sdb.SaveChanges();
            }
        }

        /// <summary>
        /// SentQuantity'yi verilen miktara (0..toplam) ayarlar; SentToKitchen/KitchenStatus buna
        /// gore guncellenir. Uzak modda islem yapmaz.
        /// </summary>
        public static void SetItemSentQuantity(string orderId, string itemId, double sentQuantity)
        {
            // Remote mode returns at once without any effect.
            if (UseRemote) return;

            using (var sdb = new StockDatabaseEntities())
            {
                var row = sdb.ORDERPRODUCT.FirstOrDefault(p =>
                    p.PROVIDERID == 999 && p.ORDERID == orderId && p.PRODUCTID == itemId);
                if (row == null) return;

                var meta = ParseItemMeta(row.BARCODELIST);
                double total = row.TOTALCOUNT ?? 0;
                // Clamped into 0..quantity; e.g. 7 on a 5-quantity item stores 5, and -1 stores 0.
                meta.SentQuantity = Math.Max(0, Math.Min(sentQuantity, total));
                meta.SentToKitchen = meta.SentQuantity > 0.0001;
                // Nothing sent forces Waiting; any sent amount raises a lower status to Sent but
                // keeps a higher one such as Ready.
                if (!meta.SentToKitchen)
                    meta.KitchenStatus = (int)KitchenItemStatus.Waiting;
                else if (meta.KitchenStatus < (int)KitchenItemStatus.Sent)
                    meta.KitchenStatus = (int)KitchenItemStatus.Sent;
                row.BARCODELIST = SerializeItemMeta(meta);
                sdb.SaveChanges();
            }
        }

        /// <summary>Mutfak: Waiting / Sent / Ready toplu geçiş.</summary>
        public static int MarkItemsKitchenStatus(string orderId, IEnumerable<string> itemIds, KitchenItemStatus status)
        {
            // Remote mode returns the remote client's count.
            if (UseRemote) return RemoteRestaurantClient.MarkItemsKitchenStatus(orderId, itemIds, status);

            int n = 0;
            // A null id list returns 0 in local mode.
            if (itemIds == null) return 0;
            foreach (var iid in itemIds)
            {
                if (string.IsNullOrWhiteSpace(iid)) continue;
                // Sent goes through the catch-up path, so the whole quantity counts as sent; every
                // other status goes through MarkItemKitchenStatus.
                if (status == KitchenItemStatus.Sent)
                    MarkItemKitchenCaughtUp(orderId, iid, status);
                else
                    MarkItemKitchenStatus(orderId, iid, status);
                // The count includes non-blank ids that match no row, because the per-item calls
                // return silently.
                n++;
            }
            return n;
        }

        public static void UpdateOrderItemModifier(string orderId, string itemId, string newName, double newUnitPrice, string modifierJson)
        {
            // Remote mode forwards all four values unchanged.
            if (UseRemote) { RemoteRestaurantClient.UpdateOrderItemModifier(orderId, itemId, newName, newUnitPrice, modifierJson); return; }

            using (var sdb = new StockDatabaseEntities())
            {
                var row = sdb.ORDERPRODUCT.FirstOrDefault(p => p.PROVIDERID == 999 && p.ORDERID == orderId && p.PRODUCTID == itemId);
                if (row == null) return;
                // An empty name keeps the old product name, while the unit price is always
                // replaced.
                if (!string.IsNullOrEmpty(newName)) row.PRODUCTNAME = newName;
                row.PRICE = newUnitPrice;
                var meta = ParseItemMeta(row.BARCODELIST);
                // A null modifier is stored as an empty string inside the meta JSON.
                meta.Modifier = modifierJson ?? "";
                row.BARCODELIST = SerializeItemMeta(meta);
                // The line total is recomputed from the stored quantity and the new unit price,
                // with the same half-away-from-zero rounding used for quantity changes.
                row.TOTALPRICE = Math.Round((row.TOTALCOUNT ?? 0) * newUnitPrice, 2, MidpointRounding.AwayFromZero);
                sdb.SaveChanges();
            }
            RecalculateOrderTotal(orderId);
        }

        public static void SetItemGratis(string orderId, string itemId, bool isGratis)
        {
            // Remote mode forwards the flag unchanged.
            if (UseRemote) { RemoteRestaurantClient.SetItemGratis(orderId, itemId, isGratis); return; }

            using (var sdb = new StockDatabaseEntities())
            {
                var row = sdb.ORDERPRODUCT.FirstOrDefault(p => p.PROVIDERID == 999 && p.ORDERID == orderId && p.PRODUCTID == itemId);
                if (row == null) return;
                var meta = ParseItemMeta(row.BARCODELIST);
                // Gratis and cancelled exclude each other: setting one true clears the other,
                // while setting it false leaves the other as it was.
                meta.IsGratis = isGratis;
                if (isGratis) meta.Cancelled = false; // ikram iptali kaldirir
                row.BARCODELIST = SerializeItemMeta(meta);
                sdb.SaveChanges();
            }
            // The total is rebuilt, because gratis items are left out of the sum.
            RecalculateOrderTotal(orderId);
        }

        public static void SetItemCancelled(string orderId, string itemId, bool isCancelled, string reason)
        {
            if (UseRemote) { RemoteRestaurantClient.SetItemCancelled(orderId, itemId, isCancelled, reason); return; }

            using (var sdb = new StockDatabaseEntities())
            {
                var row = sdb.ORDERPRODUCT.FirstOrDefault(p => p.PROVIDERID == 999 && p.ORDERID == orderId && p.PRODUCTID == itemId);
                if (row == null) return;
                var meta = ParseItemMeta(row.BARCODELIST);
                // Cancelling also clears gratis on the next line.
                meta.Cancelled = isCancelled;
                if (isCancelled) meta.IsGratis = false; // iptal ikramsiz
                row.BARCODELIST = SerializeItemMeta(meta);
                // The reason is appended to the item note only when cancelling, after a " | IPTAL:
                // " separator.
                if (isCancelled && !string.IsNullOrEmpty(reason))
                    row.NOTE = (row.NOTE ?? "") + " | IPTAL: " + reason;
                sdb.SaveChanges();
            }
            // The total is rebuilt, because cancelled items are left out of the sum.
            RecalculateOrderTotal(orderId);
        }

        public static void UpdateOrderCharges(string orderId, double coverPerGuest, double servicePercent, double discountTotal)
        {
            // Remote mode forwards the raw values, without the clamping below.
            if (UseRemote) { RemoteRestaurantClient.UpdateOrderCharges(orderId, coverPerGuest, servicePercent, discountTotal); return; }

            using (var sdb = new StockDatabaseEntities())
            {
                var row = sdb.ORDER.FirstOrDefault(o => o.PROVIDERID == 999 && o.ORDERID == orderId);
                if (row == null) return;
                // Negative values are stored as 0; the keys cover, service and discount are the
                // ones MapFromOrderRow reads back.
                var meta = new
                {
                    cover = Math.Max(0, coverPerGuest),
                    service = Math.Max(0, servicePercent),
                    discount = Math.Max(0, discountTotal)
                };
                // The whole INVOICEADDRESS value is replaced, so all three charges must be passed
                // together.
                row.INVOICEADDRESS = Newtonsoft.Json.JsonConvert.SerializeObject(meta, Newtonsoft.Json.Formatting.None);
                row.UPDATEDATE = DateTime.Now;
                // TOTALPRICE is not touched; the charges are stored beside the item total, not
                // folded into it.
                sdb.SaveChanges();
            }
        }

        public static void UpdateOrderGuestCount(string orderId, int guestCount)
        {
            if (UseRemote) { RemoteRestaurantClient.UpdateOrderGuestCount(orderId, guestCount); return; }

            // Values below 1 become 1; this method does not cap at table capacity as OpenNewOrder
            // and UpdateOrderHeader do.
            if (guestCount < 1) guestCount = 1;
            using (var sdb = new StockDatabaseEntities())
            {
                var row = sdb.ORDER.FirstOrDefault(o => o.PROVIDERID == 999 && o.ORDERID == orderId);
                if (row == null) return;
                // Guest count is kept in CUSTOMER_PHONE as an invariant-culture number string.
                row.CUSTOMER_PHONE = guestCount.ToString(CultureInfo.InvariantCulture);
                row.UPDATEDATE = DateTime.Now;
                sdb.SaveChanges();
            }
        }

        public static void UpdateOrderCustomerName(string orderId, string name)
        {
            if (UseRemote) { RemoteRestaurantClient.UpdateOrderCustomerName(orderId, name); return; }

            using (var sdb = new StockDatabaseEntities())
            {
                var row = sdb.ORDER.FirstOrDefault(o => o.PROVIDERID == 999 && o.ORDERID == orderId);
                if (row == null) return;
                // A null name is stored as an empty string.
                row.CUSTOMER_NAME = name ?? "";
                row.UPDATEDATE = DateTime.Now;
                sdb.SaveChanges();
            }
        }

        public static void MoveOrderToTable(string orderId, int newAreaId, int newTableId)
        {
            // Remote mode skips the local occupancy check.
            if (UseRemote) { RemoteRestaurantClient.MoveOrderToTable(orderId, newAreaId, newTableId); return; }

            // Moving onto the table the order already occupies passes, because the open order
            // found there has the same id.
            var targetOpen = GetOpenOrderForTable(newTableId);
            if (targetOpen != null && targetOpen.Id != orderId)
                throw new InvalidOperationException("Hedef masada zaten açık bir adisyon var. Önce birleştir veya kapat.");

            using (var sdb = new StockDatabaseEntities())
            {
                var row = sdb.ORDER.FirstOrDefault(o => o.PROVIDERID == 999 && o.ORDERID == orderId);
                if (row == null) return;
                // Only SHOPID and CONFIRMATIONID change; items stay attached through ORDERID.
                row.SHOPID = newTableId.ToString(CultureInfo.InvariantCulture);
                row.CONFIRMATIONID = newAreaId.ToString(CultureInfo.InvariantCulture);
                row.UPDATEDATE = DateTime.Now;
                sdb.SaveChanges();
            }
        }

        public static void MergeOrders(string sourceOrderId, string targetOrderId)
        {
            if (UseRemote) { RemoteRestaurantClient.MergeOrders(sourceOrderId, targetOrderId); return; }

            // Same id, compared ordinally, is refused before anything is read.
            if (string.Equals(sourceOrderId, targetOrderId, StringComparison.Ordinal))
                throw new InvalidOperationException("Aynı adisyon birleştirilemez.");

            RestOrder src = null, dst = null;
            // Both orders are read before items move so their charges can be combined later; a
            // failed lookup just skips that step.
            try
            {
                src = GetOrderById(sourceOrderId);
                dst = GetOrderById(targetOrderId);
            }
            catch { }

            using (var sdb = new StockDatabaseEntities())
            {
                // Every item of the source is moved, cancelled and gratis ones included.
                var items = sdb.ORDERPRODUCT
                    .Where(p => p.PROVIDERID == 999 && p.ORDERID == sourceOrderId)
                    .ToList();
                // Items are recreated under the target id and the source rows removed; PRODUCTID
                // clashes get new ids.
                RelocateOrderProducts(sdb, items, targetOrderId);

                var src2 = sdb.ORDER.FirstOrDefault(o => o.PROVIDERID == 999 && o.ORDERID == sourceOrderId);
                if (src2 != null)
                {
                    // The emptied source is marked Cancelled, not deleted, with a note pointing to
                    // the target.
                    src2.DELIVERYSTATUS = (short)RestOrderStatus.Cancelled;
                    src2.CHECKOUTDATE = DateTime.Now;
                    src2.UPDATEDATE = DateTime.Now;
                    src2.CLIENT_NOTE = (src2.CLIENT_NOTE ?? "") + " | MERGED→" + targetOrderId;
                }
                // One SaveChanges commits the moved items and the source status together.
                sdb.SaveChanges();
            }

            // Kisi sayisi/kapak/servis/indirim hedefe tasinir (kisi ve indirim toplanir, kapak ve servis en buyugu)
            if (src != null && dst != null)
            {
                try
                {
                    // e.g. target 2 guests and source 3 give 5; a target below 1 counts as 1 and a
                    // negative source as 0.
                    int gTarget = Math.Max(1, dst.GuestCount) + Math.Max(0, src.GuestCount);
                    // Cover and service take the larger of the two, while discounts add up, e.g.
                    // 10 + 5 = 15.
                    double covTarget = Math.Max(dst.CoverFeePerGuest, src.CoverFeePerGuest);
                    double servTarget = Math.Max(dst.ServicePercent, src.ServicePercent);
                    double discTarget = dst.DiscountTotal + src.DiscountTotal;
                    UpdateOrderGuestCount(targetOrderId, gTarget);
                    UpdateOrderCharges(targetOrderId, covTarget, servTarget, discTarget);
                }
                catch (Exception ex)
                {
                    // A failure carrying charges is logged, and the merge itself stays in place.
                    Logger.Error("MergeOrders.CarryCharges", ex.Message);
                }
            }

            // Runs whether or not carrying charges succeeded, so the target total reflects the
            // merged items.
            RecalculateOrderTotal(targetOrderId);
        }

        /// <summary>
        /// Secilen kalemleri (ORDERPRODUCT) hedef masaya/adisyona tasir (satir kopya + kaynak sil).
        /// Yeni adisyon ACIK olusturulur (AreaId/TableId = hedef). Her iki adisyonun toplami yeniden hesaplanir.
        /// </summary>
        public static RestOrder SplitOrderToTable(string sourceOrderId, List<string> itemIdsToMove, int targetAreaId, int targetTableId, string newOpenedByUser)
        {
            // Remote mode skips every local check below.
            if (UseRemote)
                return RemoteRestaurantClient.SplitOrderToTable(sourceOrderId, itemIdsToMove, targetAreaId, targetTableId, newOpenedByUser);

            // An empty selection throws before anything is read or opened.
            if (itemIdsToMove == null || itemIdsToMove.Count == 0)
                throw new InvalidOperationException("Bölünecek kalem seçilmedi.");

            var source = GetOrderById(sourceOrderId);
            if (source == null)
                throw new InvalidOperationException("Kaynak adisyon bulunamadı.");

            // Splitting onto the source's own table is refused.
            if (targetTableId == source.TableId)
                throw new InvalidOperationException("Aynı masaya bölünemez. Boş bir masa seçin.");

            // Any open order on the target blocks the split, so OpenNewOrder below creates a new
            // order instead of returning an existing one.
            var blocking = GetOpenOrderForTable(targetTableId);
            if (blocking != null)
                throw new InvalidOperationException("Hedef masada zaten açık adisyon var. Önce o hesabı kapatın veya başka masa seçin.");

            // The new order starts with 1 guest, and with the source's user when no user is given.
            var newOrder = OpenNewOrder(targetAreaId, targetTableId, newOpenedByUser ?? source.OpenedByUser, 1);

            using (var sdb = new StockDatabaseEntities())
            {
                // Matching is ordinal and done in memory after loading all source items; selected
                // ids not found in the source are ignored.
                var idSet = new HashSet<string>(itemIdsToMove ?? new List<string>(), StringComparer.Ordinal);
                var toMove = sdb.ORDERPRODUCT
                    .Where(p => p.PROVIDERID == 999 && p.ORDERID == sourceOrderId)
                    .ToList()
                    .Where(p => idSet.Contains(p.PRODUCTID))
                    .ToList();
                // The new order already exists at this point, so an error while moving items
                // leaves it open and empty.
                RelocateOrderProducts(sdb, toMove, newOrder.Id);
                sdb.SaveChanges();
            }

            // Both totals are rebuilt, since items left one order and joined the other.
            RecalculateOrderTotal(sourceOrderId);
            RecalculateOrderTotal(newOrder.Id);
            // Re-read to return the stored state with its new total; the in-memory order is the
            // fallback when the read finds nothing.
            return GetOrderById(newOrder.Id) ?? newOrder;
        }

        /// <summary>
        /// Moves rows to another order by adding a changed copy and removing the original; nothing
        /// is written until the caller saves.
        /// </summary>
        private static void RelocateOrderProducts(StockDatabaseEntities sdb, List<ORDERPRODUCT> items, string targetOrderId)
        {
            if (items == null || items.Count == 0 || string.IsNullOrWhiteSpace(targetOrderId))
                return;

            // PRODUCTIDs already on the target are collected so moved items never reuse one of
            // them.
            var existing = sdb.ORDERPRODUCT
                .Where(p => p.PROVIDERID == 999 && p.ORDERID == targetOrderId)
                .Select(p => p.PRODUCTID)
                .ToList();
            var taken = new HashSet<string>(existing ?? new List<string>(), StringComparer.Ordinal);

            foreach (var src in items)
            {
                if (src == null) continue;
                var newPid = src.PRODUCTID;
                // A blank or taken id is replaced by ITM- plus 10 hex characters; e.g. moving item
                // A onto an order that already has A gives ITM-xxxxxxxxxx.
                if (string.IsNullOrEmpty(newPid) || taken.Contains(newPid))
                    newPid = "ITM-" + Guid.NewGuid().ToString("N").Substring(0, 10);
                // New ids join the set too, so two moved items that share an id also end up
                // distinct.
                taken.Add(newPid);

                var clone = CloneOrderProduct(src, targetOrderId, newPid);
                sdb.ORDERPRODUCT.Add(clone);
                // Remove marks the tracked source row for deletion in the same context as the
                // added copy.
                sdb.ORDERPRODUCT.Remove(src);
            }
        }

        private static ORDERPRODUCT CloneOrderProduct(ORDERPRODUCT src, string newOrderId, string newProductId)
        {
            // Every mapped column is copied except ORDERID and PRODUCTID, so kitchen meta, notes
            // and CREATEDATE, and with it the item order, survive the move.
            return new ORDERPRODUCT
            {
                PROVIDERID = src.PROVIDERID,
                ORDERID = newOrderId,
                PRODUCTID = newProductId,
                PRODUCTCODE = src.PRODUCTCODE,
                PRODUCTNAME = src.PRODUCTNAME,
                TOTALCOUNT = src.TOTALCOUNT,
                PRICE = src.PRICE,
                TOTALPRICE = src.TOTALPRICE,
                HASBARCODE = src.HASBARCODE,
                BARCODELIST = src.BARCODELIST,
                TYPE = src.TYPE,
                NOTE = src.NOTE,
                MAXPOSSIBLEPRICE = src.MAXPOSSIBLEPRICE,
                MINPOSSIBLEPRICE = src.MINPOSSIBLEPRICE,
                ISPROVISIONAVAILABLE = src.ISPROVISIONAVAILABLE,
                MAXTOTALWEIGHT = src.MAXTOTALWEIGHT,
                MINTOTALWEIGHT = src.MINTOTALWEIGHT,
                TOTALWEIGHT = src.TOTALWEIGHT,
                CREATEDATE = src.CREATEDATE
            };
        }

        /// <summary>Geriye donuk uyumluluk — masa gerektirir.</summary>
        public static RestOrder SplitOrder(string sourceOrderId, List<string> itemIdsToMove, string newOpenedByUser)
        {
            var source = GetOrderById(sourceOrderId);
            if (source == null)
                throw new InvalidOperationException("Kaynak adisyon bulunamadı.");
            throw new InvalidOperationException("Aynı masaya bölünemez. Boş bir masa seçin.");
        }

        public static RestOrder GetOrderById(string orderId)
        {
            // Remote mode forwards the id, blank or not.
            if (UseRemote) return RemoteRestaurantClient.GetOrderById(orderId);

            // A blank id returns null without a query.
            if (string.IsNullOrWhiteSpace(orderId)) return null;
            using (var sdb = new StockDatabaseEntities())
            {
                var row = sdb.ORDER.FirstOrDefault(o => o.PROVIDERID == 999 && o.ORDERID == orderId);
                return row == null ? null : MapFromOrderRow(row);
            }
        }

        /// <summary>
        /// Sums the TOTALPRICE of the order's items, skipping cancelled and gratis ones; e.g. lines
        /// of 10, 5 gratis and 3 cancelled give 10.
        /// </summary>
        private static void RecalculateOrderTotal(string orderId)
        {
            using (var sdb = new StockDatabaseEntities())
            {
                var items = sdb.ORDERPRODUCT
                    .Where(p => p.PROVIDERID == 999 && p.ORDERID == orderId)
                    .ToList();

                // Iptal ve ikram kalemleri toplama katilmaz
                double sum = 0;
                foreach (var it in items)
                {
                    // Cancel and gratis state comes from the meta JSON, not from the TYPE column.
                    var meta = ParseItemMeta(it.BARCODELIST);
                    if (meta.Cancelled || meta.IsGratis) continue;
                    sum += (it.TOTALPRICE ?? 0);
                }

                // A missing order row means nothing is saved; otherwise the sum is rounded to two
                // decimals half away from zero.
                var row = sdb.ORDER.FirstOrDefault(o => o.PROVIDERID == 999 && o.ORDERID == orderId);
                if (row != null)
                {
                    row.TOTALPRICE = Math.Round(sum, 2, MidpointRounding.AwayFromZero);
                    row.UPDATEDATE = DateTime.Now;
                    sdb.SaveChanges();
                }
            }
        }

        // ----------------------- Mapping helpers -----------------------

        private static ORDER MapToOrderRow(RestOrder o, bool isNew)
        {
            // A fresh row, filled by the same routine that UpdateOrderHeader uses on existing
            // rows.
            var row = new ORDER();
            ApplyDomainToRow(o, row, isNew);
            return row;
        }

        /// <summary>
        /// Writes every mapped order column from the domain object; isNew decides which timestamps
        /// are set.
        /// </summary>
        private static void ApplyDomainToRow(RestOrder o, ORDER row, bool isNew)
        {
            row.PROVIDERID = 999; // restoran modu
            row.ORDERID = o.Id;
            row.SHOPID = o.TableId.ToString(CultureInfo.InvariantCulture);
            row.CONFIRMATIONID = o.AreaId.ToString(CultureInfo.InvariantCulture);
            row.SUPPLIERID = o.OpenedByUser ?? "";
            row.TOTALPRICE = o.GrossTotal;
            row.DELIVERYTYPE = 99; // restoran ozel
            row.DELIVERYSTATUS = (short)o.Status;
            // Existing payment text is kept; on a new row it becomes an empty string.
            row.PAYMENTMETHOD = row.PAYMENTMETHOD ?? "";
            row.PAYMENTMETHODID = 0;
            row.CUSTOMER_NAME = o.CustomerName ?? "";
            // Columns with no restaurant use are set to fixed empty, false or zero values.
            row.CUSTOMER_EMAIL = "";
            row.CUSTOMER_PHONE = o.GuestCount.ToString(CultureInfo.InvariantCulture);
            row.CLIENT_NOTE = o.Note ?? "";
            row.DO_NOT_KNOCK = false;
            row.IS_PROMO_APPLIED = false;
            // Charges go under the keys cover, service and discount, the same ones
            // UpdateOrderCharges writes and MapFromOrderRow reads.
            row.INVOICEADDRESS = Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                cover = o.CoverFeePerGuest,
                service = o.ServicePercent,
                discount = o.DiscountTotal
            }, Newtonsoft.Json.Formatting.None);
            row.MAX_POSSIBLE_AMOUNT_MERCHANT_CAN_CHARGE = 0;
            row.MIN_POSSIBLE_AMOUNT_MERCHANT_CAN_CHARGE = 0;
            // New rows take both timestamps from OpenedAt; updates stamp only UPDATEDATE with the
            // current time.
            if (isNew)
            {
                row.CREATEDATE = o.OpenedAt;
                row.UPDATEDATE = o.OpenedAt;
            }
            else
            {
                row.UPDATEDATE = DateTime.Now;
            }
            // CHECKOUTDATE always follows ClosedAt, so an update carrying a null ClosedAt clears
            // it.
            row.CHECKOUTDATE = o.ClosedAt;
        }

        private static RestOrder MapFromOrderRow(ORDER row)
        {
            // A null status reads as 1 and a null CREATEDATE as the current time.
            var o = new RestOrder
            {
                Id = row.ORDERID,
                Status = (RestOrderStatus)(row.DELIVERYSTATUS ?? 1),
                OpenedByUser = row.SUPPLIERID ?? "",
                CustomerName = row.CUSTOMER_NAME ?? "",
                Note = row.CLIENT_NOTE ?? "",
                OpenedAt = row.CREATEDATE ?? DateTime.Now,
                ClosedAt = row.CHECKOUTDATE,
                GrossTotal = row.TOTALPRICE ?? 0
            };

            int areaInt, tableInt, guestInt;
            // A null or unparseable area or table reads as 0, since TryParse sets its out value to
            // 0 on failure.
            int.TryParse(row.CONFIRMATIONID ?? "0", out areaInt);
            int.TryParse(row.SHOPID ?? "0", out tableInt);
            // Guest count falls back to 1 when it is missing or not a number.
            if (!int.TryParse(row.CUSTOMER_PHONE ?? "1", out guestInt)) guestInt = 1;
            o.AreaId = areaInt;
            o.TableId = tableInt;
            o.GuestCount = guestInt;

            // Cover/service/discount JSON'dan
            try
            {
                if (!string.IsNullOrWhiteSpace(row.INVOICEADDRESS))
                {
                    // Parsed dynamically so each charge is read on its own; a missing or
                    // non-numeric key leaves that field unchanged, and unreadable JSON leaves all
                    // three unchanged.
                    dynamic meta = Newtonsoft.Json.JsonConvert.DeserializeObject(row.INVOICEADDRESS);
                    if (meta != null)
                    {
                        try { o.CoverFeePerGuest = (double)meta.cover; } catch { }
                        try { o.ServicePercent = (double)meta.service; } catch { }
                        try { o.DiscountTotal = (double)meta.discount; } catch { }
                    }
                }
            }
            catch { }

            return o;
        }

        /// <summary>
        /// Builds a new item row, packing Kdv, modifier, kitchen, cancel, gratis, user and campaign
        /// data into the BARCODELIST JSON.
        /// </summary>
        private static ORDERPRODUCT MapToItemRow(RestOrderItem i)
        {
            var row = new ORDERPRODUCT
            {
                PROVIDERID = 999,
                ORDERID = i.OrderId,
                PRODUCTID = i.Id
            };
            row.PRODUCTCODE = i.Barcode ?? "";
            row.PRODUCTNAME = i.Name ?? "";
            row.TOTALCOUNT = i.Quantity;
            row.PRICE = i.UnitPrice;
            // LineTotal is stored as given; it is not recomputed from quantity and unit price
            // here.
            row.TOTALPRICE = i.LineTotal;
            row.HASBARCODE = true;
            // SentToKitchen is true when the flag, a status value of 1 or more, or a positive sent
            // quantity says so; a status above Waiting is kept, otherwise it becomes Sent if
            // anything was sent, else Waiting.
            row.BARCODELIST = SerializeItemMeta(new ItemMeta
            {
                Kdv = i.Kdv,
                Modifier = i.ModifierJson,
                SentToKitchen = i.SentToKitchen || (int)i.KitchenStatus >= 1 || i.SentQuantity > 0.0001,
                KitchenStatus = i.KitchenStatus > KitchenItemStatus.Waiting
                    ? (int)i.KitchenStatus
                    : (i.SentToKitchen || i.SentQuantity > 0.0001 ? (int)KitchenItemStatus.Sent : (int)KitchenItemStatus.Waiting),
                SentQuantity = i.SentQuantity,
                SentQuantitySet = true,
                Cancelled = i.Cancelled,
                IsGratis = i.IsGratis,
                AddedByUserId = i.AddedByUserId,
                CampaignName = i.CampaignName
            });
            // TYPE mirrors the flags as text, with cancelled taking priority; later flag changes
            // rewrite only BARCODELIST, so TYPE keeps its insert-time value.
            row.TYPE = i.Cancelled ? "cancelled" : (i.IsGratis ? "gratis" : "normal");
            row.NOTE = i.Note ?? "";
            row.MAXPOSSIBLEPRICE = 0;
            row.MINPOSSIBLEPRICE = 0;
            row.ISPROVISIONAVAILABLE = "";
            row.MAXTOTALWEIGHT = 0;
            row.MINTOTALWEIGHT = 0;
            row.TOTALWEIGHT = 0;
            // CREATEDATE holds AddedAt, which GetOrderItems sorts by.
            row.CREATEDATE = i.AddedAt;
            return row;
        }

        /// <summary>
        /// JSON shape stored in ORDERPRODUCT.BARCODELIST; item flags are read through ParseItemMeta
        /// and written through SerializeItemMeta.
        /// </summary>
        private class ItemMeta
        {
            public double Kdv;
            public string Modifier;
            public bool SentToKitchen;
            public int KitchenStatus;   // KitchenItemStatus casted
            public double SentQuantity;
            /// <summary>
            /// Not written to JSON; it records whether the stored JSON had a SentQuantity key,
            /// letting MapFromItemRow tell legacy rows from an explicit zero.
            /// </summary>
            [Newtonsoft.Json.JsonIgnore]
            public bool SentQuantitySet;
            public bool Cancelled;      // iptal
            public bool IsGratis;       // ikram
            public int AddedByUserId;
            public string CampaignName; // Kampanya bilgisi
        }

        private static RestOrderItem MapFromItemRow(ORDERPRODUCT p)
        {
            // Blank or unreadable JSON gives an all-default meta, which reads as a Waiting item
            // with nothing sent.
            var meta = ParseItemMeta(p.BARCODELIST);

            // KitchenStatus: BARCODELIST JSON yoksa (eski kayitlarda) SentToKitchen flag da
            // olmadikca Waiting kabul eder.
            var ks = (KitchenItemStatus)Math.Max(0, Math.Min(3, meta.KitchenStatus));
            // Legacy rows with status 0 but the sent flag set are treated as Sent.
            if ((int)ks == 0 && meta.SentToKitchen) ks = KitchenItemStatus.Sent;

            double total = p.TOTALCOUNT ?? 0;
            double sent;
            // Explicit value when the key existed, else the full quantity for rows flagged as
            // sent, else 0; e.g. a legacy row with SentToKitchen and quantity 4 reads as 4 sent.
            if (meta.SentQuantitySet)
                sent = Math.Max(0, meta.SentQuantity);
            else if (meta.SentToKitchen || (int)ks >= (int)KitchenItemStatus.Sent)
                sent = total; // eski kayit: bayrak varsa tamami gider
            else
                sent = 0;
            // Sent never exceeds the current quantity, e.g. after a quantity was lowered.
            if (sent > total) sent = total;

            // Missing text columns become empty strings, and SentToKitchen is rebuilt from the
            // sent amount, the stored flag and the status together.
            var it = new RestOrderItem
            {
                Id = p.PRODUCTID ?? "",
                OrderId = p.ORDERID ?? "",
                Barcode = p.PRODUCTCODE ?? "",
                Name = p.PRODUCTNAME ?? "",
                Quantity = total,
                SentQuantity = sent,
                UnitPrice = p.PRICE ?? 0,
                Note = p.NOTE ?? "",
                AddedAt = p.CREATEDATE ?? DateTime.Now,
                Kdv = meta.Kdv,
                ModifierJson = meta.Modifier,
                SentToKitchen = sent > 0.0001 || meta.SentToKitchen || (int)ks >= (int)KitchenItemStatus.Sent,
                KitchenStatus = ks,
                Cancelled = meta.Cancelled,
                IsGratis = meta.IsGratis,
                AddedByUserId = meta.AddedByUserId,
                CampaignName = meta.CampaignName
            };
            return it;
        }

        private static ItemMeta ParseItemMeta(string json)
        {
            // Blank input yields default values with SentQuantitySet false.
            if (string.IsNullOrWhiteSpace(json)) return new ItemMeta();
            try
            {
                var m = Newtonsoft.Json.JsonConvert.DeserializeObject<ItemMeta>(json) ?? new ItemMeta();
                try
                {
                    // The second parse only checks whether SentQuantity was present, because a
                    // missing key and a stored zero deserialize to the same value.
                    var jo = Newtonsoft.Json.Linq.JObject.Parse(json);
                    m.SentQuantitySet = jo.Property("SentQuantity") != null;
                }
                catch
                {
                    // If the key check fails, the item is read through the legacy path.
                    m.SentQuantitySet = false;
                }
                return m;
            }
            catch { return new ItemMeta(); }
        }

        private static string SerializeItemMeta(ItemMeta meta)
        {
            // The flag only changes the in-memory object, since it is not serialized; the written
            // JSON always holds the SentQuantity key, so later reads take the explicit path.
            if (meta != null) meta.SentQuantitySet = true;
            return Newtonsoft.Json.JsonConvert.SerializeObject(meta ?? new ItemMeta(), Newtonsoft.Json.Formatting.None);
        }
    }
}
