using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using MelsaFen.Component.RestaurantPages;
using MelsaFen.DesktopClient;

namespace MelsaFen.utils.Restaurant
{
    /// <summary>
    /// Ek kasada RestaurantDataHelper / RestaurantCheckoutHelper işlemlerinin uzak ikizleri: her çağrı ana kasanın
    /// köprüsündeki /api/rest/* rotasına (BridgeRestApiHandlers) gider, işlem ana kasanın SDF'inde yapılır.
    /// Alan ve masa listeleri ayarlar (REST_AREAS / REST_TABLES) üzerinden okunur.
    /// </summary>
    public static class RemoteRestaurantClient
    {
        /// <summary>
        /// A new client is built on every call, so a changed effective configuration applies from
        /// the next request.
        /// </summary>
        private static DesktopClientApi Api()
        {
            return new DesktopClientApi(HqBranchCatalog.EffectiveClientConfig());
        }

        private static JObject Get(string path)
        {
            // Blocks the caller until the response arrives. GetResult rethrows the original
            // exception rather than an AggregateException, which the message filter in
            // GetOrderById depends on.
            return Api().GetAsync("rest/" + path).GetAwaiter().GetResult();
        }

        private static JObject Send(string method, string path, object body)
        {
            // A null body is sent as an empty JSON object, e.g. for DELETE.
            return Api().SendUserAsync(method, "rest/" + path, body ?? new { }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Ids are escaped so characters such as '/' or '?' stay inside one path segment. A null id
        /// gives an empty segment.
        /// </summary>
        private static string Order(string orderId) => "orders/" + Uri.EscapeDataString(orderId ?? "");
        private static string Item(string orderId, string itemId) => Order(orderId) + "/items/" + Uri.EscapeDataString(itemId ?? "");

        /// <summary>
        /// A missing or JSON-null token gives a null order.
        /// </summary>
        private static RestOrder ToOrder(JToken t) => t == null || t.Type == JTokenType.Null ? null : t.ToObject<RestOrder>();

        /// <summary>
        /// A response without an "items" array gives an empty list, and null entries are dropped.
        /// </summary>
        private static List<RestOrder> ToOrders(JObject o) =>
            (o["items"] as JArray ?? new JArray()).Select(ToOrder).Where(x => x != null).ToList();

        /// <summary>Masa haritası ana kasada değişmiş olabilir: alan/masa ayarları bir sonraki okumada yeniden çekilir.</summary>
        public static void InvalidateMapCache()
        {
            RestaurantSettingsStore.Invalidate("REST_AREAS");
            RestaurantSettingsStore.Invalidate("REST_TABLES");
        }

        /// <summary>Ana kasanın menüsü (kategori + arama); ek kasada yerel ürün tablosu yoktur.</summary>
        public static List<MelsaFen.Data.utils.BARCODEDIMENSION> GetMenuProducts(int catId, string search) =>
            MelsaFen.DataAccess.RemoteApiDataService.MapProductList(Get("menu?catId=" + catId.ToString(CultureInfo.InvariantCulture) +
                                                                       "&search=" + Uri.EscapeDataString(search ?? "")));

        /// <summary>
        /// When the table has no open order, a missing or null "order" property gives null.
        /// </summary>
        public static RestOrder GetOpenOrderForTable(int tableId) =>
            ToOrder(Get("tables/" + tableId.ToString(CultureInfo.InvariantCulture) + "/order")["order"]);

        public static List<RestOrder> GetAllOpenOrders() => ToOrders(Get("orders/open"));

        public static List<RestOrder> GetOpenWalkInOrders() => ToOrders(Get("orders/walkin"));

        public static RestOrder OpenNewOrder(int areaId, int tableId, string openedByUser, int guestCount) =>
            ToOrder(Send("POST", "orders", new { areaId, tableId, openedByUser, guestCount }));

        public static RestOrder OpenNewWalkInOrder(string openedByUser, string customerName) =>
            ToOrder(Send("POST", "orders/walkin", new { openedByUser, customerName }));

        /// <summary>Ana kasa bilinmeyen adisyonu 404 ile yanıtlar: null.</summary>
        public static RestOrder GetOrderById(string orderId)
        {
            try
            {
                return ToOrder(Get(Order(orderId)));
            }
            catch (Exception ex) when (ex.Message.StartsWith("HTTP 404", StringComparison.Ordinal))
            {
                return null;
            }
        }

        public static void UpdateOrderCharges(string orderId, double coverPerGuest, double servicePercent, double discountTotal) =>
            Send("PUT", Order(orderId) + "/charges", new { coverPerGuest, servicePercent, discountTotal });

        public static void UpdateOrderGuestCount(string orderId, int guestCount) =>
            Send("PUT", Order(orderId) + "/guests", new { guestCount });

        public static void UpdateOrderCustomerName(string orderId, string name) =>
            Send("PUT", Order(orderId) + "/customer", new { name });

        public static void CancelOrder(string orderId, string reason) =>
            Send("POST", Order(orderId) + "/cancel", new { reason });

        /// <summary>
        /// Unlike ToOrders, entries that are not JSON objects become null items and are kept in the
        /// list.
        /// </summary>
        public static List<RestOrderItem> GetOrderItems(string orderId) =>
            (Get(Order(orderId) + "/items")["items"] as JArray ?? new JArray()).Select(ItemFromJson).ToList();

        public static RestOrderItem AddOrderItem(string orderId, RestOrderItem item)
        {
            if (item == null) throw new ArgumentNullException("item");
            // OrderId is not in the body; the order comes from the path.
            return ItemFromJson(Send("POST", Order(orderId) + "/items", new
            {
                item.Id, item.Barcode, item.Name, item.Quantity, item.SentQuantity, item.UnitPrice, item.Kdv, item.Note,
                item.ModifierJson, item.SentToKitchen, item.KitchenStatus, item.Cancelled, item.IsGratis, item.AddedAt,
                item.AddedByUserId, item.CampaignName
            }));
        }

        /// <summary>
        /// Kalem alanları tek tek okunur: RestOrderItem'ın WPF görünüm özelliği (NameDecoration) yansımayla
        /// okunursa PresentationCore yüklenmeye çalışılır.
        /// </summary>
        internal static RestOrderItem ItemFromJson(JToken t)
        {
            var o = t as JObject;
            if (o == null) return null;
            // Keys are matched ignoring case, so both camelCase and PascalCase responses are read.
            Func<string, JToken> v = k => o.GetValue(k, StringComparison.OrdinalIgnoreCase);
            Func<string, string> s = k => v(k) == null || v(k).Type == JTokenType.Null ? null : v(k).ToString();
            Func<string, double> d = k => MelsaFen.DataAccess.RemoteApiDataService.ToDouble(v(k));
            // Accepts JSON booleans or numbers, where any nonzero value is true. A missing key is
            // false.
            Func<string, bool> b = k => v(k) != null && (v(k).Type == JTokenType.Boolean ? v(k).Value<bool>() : d(k) != 0);
            DateTime added;
            DateTime.TryParse(s("addedAt"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out added);
            // A string the JSON reader already turned into a Date token is taken as a typed value,
            // because its ToString output depends on culture. If neither path works, added stays
            // DateTime.MinValue.
            if (v("addedAt") != null && v("addedAt").Type == JTokenType.Date) added = v("addedAt").Value<DateTime>();
            return new RestOrderItem
            {
                Id = s("id"), OrderId = s("orderId"), Barcode = s("barcode"), Name = s("name"),
                Quantity = v("quantity") == null ? 1 : d("quantity"), SentQuantity = d("sentQuantity"), UnitPrice = d("unitPrice"),
                Kdv = d("kdv"), Note = s("note"), ModifierJson = s("modifierJson"), SentToKitchen = b("sentToKitchen"),
                KitchenStatus = (KitchenItemStatus)(int)d("kitchenStatus"), Cancelled = b("cancelled"), IsGratis = b("isGratis"),
                AddedAt = added, AddedByUserId = (int)d("addedByUserId"), CampaignName = s("campaignName")
            };
        }

        public static void UpdateOrderItemQuantity(string orderId, string itemId, double quantity) =>
            Send("PUT", Item(orderId, itemId) + "/quantity", new { quantity });

        public static void RemoveOrderItem(string orderId, string itemId) =>
            Send("DELETE", Item(orderId, itemId), null);

        public static void UpdateOrderItemNote(string orderId, string itemId, string note) =>
            Send("PUT", Item(orderId, itemId) + "/note", new { note });

        public static void MarkItemSentToKitchen(string orderId, string itemId, bool sent) =>
            Send("PUT", Item(orderId, itemId) + "/sent", new { sent });

        /// <summary>
        /// A null itemIds sends an empty list. The result is the count the server reports, or 0
        /// when the response has none.
        /// </summary>
        public static int MarkItemsKitchenStatus(string orderId, IEnumerable<string> itemIds, KitchenItemStatus status)
        {
            var r = Send("POST", Order(orderId) + "/kitchen-status",
                new { itemIds = (itemIds ?? Enumerable.Empty<string>()).ToList(), status = (int)status });
            return r["count"]?.Value<int>() ?? 0;
        }

        public static void UpdateOrderItemModifier(string orderId, string itemId, string name, double unitPrice, string modifierJson) =>
            Send("PUT", Item(orderId, itemId) + "/modifier", new { name, unitPrice, modifierJson });

        public static void SetItemGratis(string orderId, string itemId, bool isGratis) =>
            Send("PUT", Item(orderId, itemId) + "/gratis", new { isGratis });

        public static void SetItemCancelled(string orderId, string itemId, bool isCancelled, string reason) =>
            Send("PUT", Item(orderId, itemId) + "/cancel", new { isCancelled, reason });

        public static void MoveOrderToTable(string orderId, int areaId, int tableId) =>
            Send("POST", Order(orderId) + "/move", new { areaId, tableId });

        public static void MergeOrders(string sourceOrderId, string targetOrderId) =>
            Send("POST", Order(sourceOrderId) + "/merge", new { targetOrderId });

        public static RestOrder SplitOrderToTable(string sourceOrderId, List<string> itemIds, int areaId, int tableId, string openedByUser) =>
            ToOrder(Send("POST", Order(sourceOrderId) + "/split", new { itemIds, areaId, tableId, openedByUser }));

        /// <summary>paidItemIds boşsa adisyonun tamamı, doluysa yalnız seçilen kalemler ödenir (ana kasada).</summary>
        public static RestaurantCheckoutHelper.CheckoutResult Checkout(string orderId,
            IList<PaymentEntry> payments, IList<string> paidItemIds)
        {
            // Only type and amount are sent for each payment. Null payments give an empty array.
            var list = new JArray();
            foreach (var p in payments ?? new List<PaymentEntry>())
                list.Add(new JObject { ["type"] = p.Type, ["amount"] = p.Amount });
            // A null paidItemIds is sent as an empty list, which pays the whole order, not
            // nothing.
            var body = new { payments = list, itemIds = paidItemIds ?? new List<string>() };
            return Send("POST", Order(orderId) + "/checkout", body).ToObject<RestaurantCheckoutHelper.CheckoutResult>();
        }
    }
}
