/*
 * Serves the restaurant routes of the bridge by matching the lower-cased path segments of a
 * request and calling the restaurant data and checkout helpers. Handle deals with map, menu and
 * table lookups first. It then resolves the order named in segments[2], sending item routes to
 * HandleItems and order actions to a switch on verb and segment. Write actions are gated through
 * Guard by the session role, and payment, kitchen-print and receipt-print requests become entries
 * in the mobile notification store. The caller's session is held in an instance field for one
 * Handle call, and the helpers read it for role and user name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using MelsaFen.Component.RestaurantPages;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.MobileBridge
{
    /// <summary>
    /// Garson uygulamasının ve ek kasanın (RemoteRestaurantClient) /api/rest/* rotaları: ana kasada
    /// RestaurantDataHelper / RestaurantCheckoutHelper çalıştırılır. Rol izinleri RestaurantStaffPermissions'tan;
    /// ödeme / mutfak / fiş istekleri MobileNotifyStore'a düşer (kasadaki mobil bildirimler).
    ///   GET  rest/map, rest/menu?catId=&amp;search=, rest/orders/open, rest/orders/walkin, rest/tables/{masa}/order
    ///   POST rest/orders, rest/orders/walkin
    ///   GET  rest/orders/{id}, rest/orders/{id}/items;  POST rest/orders/{id}/items
    ///   PUT  rest/orders/{id}/items/{kalem}/{quantity|note|sent|modifier|gratis|cancel};  DELETE rest/orders/{id}/items/{kalem}
    ///   POST rest/orders/{id}/{kitchen-status|cancel|move|merge|split|checkout|payment-request|kitchen-print|receipt-print}
    ///   PUT  rest/orders/{id}/{charges|guests|customer}
    /// </summary>
    internal sealed class BridgeRestApiHandlers
    {
        /// <summary>
        /// Maps the last route segment to a notification type; only these three POST routes reach
        /// HandleNotify.
        /// </summary>
        private static readonly Dictionary<string, string> NotifyTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "payment-request", MobileNotifyStore.TypePaymentRequest },
            { "kitchen-print", MobileNotifyStore.TypeKitchenPrint },
            { "receipt-print", MobileNotifyStore.TypeReceiptPrint }
        };

        /// <summary>
        /// Set at the start of each Handle call; Guard, OpenedBy, HandleItems and HandleNotify read
        /// it and all allow it to be null.
        /// </summary>
        private BridgeSession _session;

        public BridgeHttpResult Handle(string verb, string normalized, string[] segments, JObject body,
            Dictionary<string, string> query, BridgeSession session)
        {
            _session = session;
            // A missing body becomes an empty object, so every field read below falls back to its
            // default instead of failing.
            body = body ?? new JObject();
            var n = segments.Length;
            // segments[0] is never inspected here; routing starts from segments[1].
            var s1 = n > 1 ? segments[1].ToLowerInvariant() : "";

            if (s1 == "map" && verb == "GET")
                return BridgeHttpResult.Ok(new
                {
                    areas = RestaurantDataHelper.GetAreas(),
                    tables = RestaurantDataHelper.GetTables(),
                    openOrders = RestaurantDataHelper.GetAllOpenOrders(),
                    walkInOrders = RestaurantDataHelper.GetOpenWalkInOrders()
                });
            if (s1 == "menu" && verb == "GET")
            {
                int catId;
                // A missing or non-numeric catId leaves catId at 0; the search text comes from
                // either "search" or "arama".
                int.TryParse(BridgeJsonHelper.Query(query, "catId") ?? "0", out catId);
                return BridgeHttpResult.Ok(BridgeStockMapper.Map(
                    RestaurantMenuFilter.GetMenuProducts(catId, BridgeJsonHelper.Query(query, "search", "arama")), false));
            }
            // Example: GET rest/tables/12/order returns the open order of table 12; a non-numeric
            // table segment becomes 0.
            if (s1 == "tables" && n == 4 && IsSeg(segments[3], "order") && verb == "GET")
                return BridgeHttpResult.Ok(new { order = RestaurantDataHelper.GetOpenOrderForTable(ParseInt(segments[2])) });
            // Anything that is not map, menu, a table order or an orders route ends here with 404,
            // including wrong verbs on the routes above.
            if (s1 != "orders")
                return BridgeHttpResult.Text(404, "Restoran rotası bulunamadı: " + normalized);

            // Guard returns null when the role may act, so the right side of ?? runs only then,
            // and a refused role causes no data change. Guest count defaults to 1 when the body
            // omits it.
            if (n == 2 && verb == "POST")
                return Guard(RestaurantStaffPermissions.OpenTable) ?? BridgeHttpResult.Ok(RestaurantDataHelper.OpenNewOrder(
                    BridgeJsonHelper.Int(body, "areaId"), BridgeJsonHelper.Int(body, "tableId"),
                    OpenedBy(body), BridgeJsonHelper.Int(body, 1, "guestCount")));
            if (n == 3 && IsSeg(segments[2], "open") && verb == "GET")
                return BridgeHttpResult.Ok(RestaurantDataHelper.GetAllOpenOrders());
            if (n == 3 && IsSeg(segments[2], "walkin") && verb == "GET")
                return BridgeHttpResult.Ok(RestaurantDataHelper.GetOpenWalkInOrders());
            if (n == 3 && IsSeg(segments[2], "walkin") && verb == "POST")
                return Guard(RestaurantStaffPermissions.OpenTable) ?? BridgeHttpResult.Ok(
                    RestaurantDataHelper.OpenNewWalkInOrder(OpenedBy(body), BridgeJsonHelper.Str(body, "customerName")));
            // Any verb other than POST on rest/orders itself gets 405.
            if (n < 3)
                return BridgeHttpResult.Text(405, "Method not allowed.");

            // The order id is URL-decoded and must resolve to an existing order before any action
            // runs; otherwise the request gets 404.
            var orderId = Uri.UnescapeDataString(segments[2]);
            var order = RestaurantDataHelper.GetOrderById(orderId);
            if (order == null) return BridgeHttpResult.Text(404, "Adisyon bulunamadı: " + orderId);
            if (n == 3 && verb == "GET") return BridgeHttpResult.Ok(order);
            var s3 = segments[3].ToLowerInvariant();
            // Everything under items, whatever the verb, goes to HandleItems with the order
            // already loaded.
            if (s3 == "items") return HandleItems(verb, segments, body, order);

            switch (verb + " " + s3)
            {
                case "POST kitchen-status":
                {
                    // Status defaults to Sent when absent. The permission checked depends on the
                    // target status: Ready needs MarkReady, Served needs MarkServed, and any other
                    // value needs SendKitchen.
                    var status = (KitchenItemStatus)BridgeJsonHelper.Int(body, (int)KitchenItemStatus.Sent, "status");
                    var action = status == KitchenItemStatus.Ready ? RestaurantStaffPermissions.MarkReady
                        : status == KitchenItemStatus.Served ? RestaurantStaffPermissions.MarkServed
                        : RestaurantStaffPermissions.SendKitchen;
                    return Guard(action) ?? BridgeHttpResult.Ok(new
                    {
                        ok = true,
                        count = RestaurantDataHelper.MarkItemsKitchenStatus(orderId, BridgeJsonHelper.StringList(body["itemIds"]), status)
                    });
                }
                case "POST cancel":
                    return Guard(RestaurantStaffPermissions.CancelOrder) ??
                           Done(() => RestaurantDataHelper.CancelOrder(orderId, BridgeJsonHelper.Str(body, "reason")));
                case "POST move":
                    return Guard(RestaurantStaffPermissions.SplitMove) ?? Done(() => RestaurantDataHelper.MoveOrderToTable(orderId,
                        BridgeJsonHelper.Int(body, "areaId"), BridgeJsonHelper.Int(body, "tableId")));
                case "POST merge":
                    return Guard(RestaurantStaffPermissions.SplitMove) ?? Done(() =>
                        RestaurantDataHelper.MergeOrders(orderId, BridgeJsonHelper.Str(body, "targetOrderId")));
                case "POST split":
                    return Guard(RestaurantStaffPermissions.SplitMove) ?? BridgeHttpResult.Ok(RestaurantDataHelper.SplitOrderToTable(orderId,
                        BridgeJsonHelper.StringList(body["itemIds"]), BridgeJsonHelper.Int(body, "areaId"),
                        BridgeJsonHelper.Int(body, "tableId"), OpenedBy(body)));
                case "POST checkout":
                    return Guard(RestaurantStaffPermissions.Checkout) ?? HandleCheckout(order, body);
                case "PUT charges":
                    return Guard(RestaurantStaffPermissions.Charges) ?? Done(() => RestaurantDataHelper.UpdateOrderCharges(orderId,
                        BridgeJsonHelper.Dbl(body, "coverPerGuest"), BridgeJsonHelper.Dbl(body, "servicePercent"),
                        BridgeJsonHelper.Dbl(body, "discountTotal")));
                // Guest count and customer name updates are not role-gated; a missing guestCount
                // is sent as 1.
                case "PUT guests":
                    return Done(() => RestaurantDataHelper.UpdateOrderGuestCount(orderId, BridgeJsonHelper.Int(body, 1, "guestCount")));
                case "PUT customer":
                    return Done(() => RestaurantDataHelper.UpdateOrderCustomerName(orderId, BridgeJsonHelper.Str(body, "name", "customerName")));
            }

            string notifyType;
            // Only reached for segments the switch did not handle; non-POST verbs and unknown
            // segments fall through to 404.
            if (verb == "POST" && NotifyTypes.TryGetValue(s3, out notifyType))
                return HandleNotify(notifyType, order, body);
            return BridgeHttpResult.Text(404, "Restoran rotası bulunamadı: " + normalized);
        }

        private BridgeHttpResult HandleItems(string verb, string[] segments, JObject body, RestOrder order)
        {
            // The segment count decides the form: four segments address the item list, while five
            // or six address one item (segments[4]) plus an optional operation (segments[5]).
            if (segments.Length == 4 && verb == "GET")
                return BridgeHttpResult.Ok(RestaurantDataHelper.GetOrderItems(order.Id).Select(ItemDto).ToList());
            if (segments.Length == 4 && verb == "POST")
            {
                var item = RemoteRestaurantClient.ItemFromJson(body);
                // An item without a positive AddedByUserId is attributed to the logged-in user.
                if (item.AddedByUserId <= 0 && _session != null) item.AddedByUserId = _session.UserId;
                return BridgeHttpResult.Ok(ItemDto(RestaurantDataHelper.AddOrderItem(order.Id, item)));
            }
            if (segments.Length < 5) return BridgeHttpResult.Text(405, "Method not allowed.");

            var itemId = Uri.UnescapeDataString(segments[4]);
            // DELETE needs only the item id; any trailing segment is ignored.
            if (verb == "DELETE")
                return Done(() => RestaurantDataHelper.RemoveOrderItem(order.Id, itemId));
            var op = segments.Length > 5 ? segments[5].ToLowerInvariant() : "";
            // Non-PUT verbs get 405; a PUT with a missing or unknown operation segment gets 404.
            if (verb != "PUT") return BridgeHttpResult.Text(405, "Method not allowed.");
            switch (op)
            {
                // Quantity, note and modifier changes run without a role check.
                case "quantity":
                    return Done(() => RestaurantDataHelper.UpdateOrderItemQuantity(order.Id, itemId, BridgeJsonHelper.Dbl(body, "quantity")));
                case "note":
                    return Done(() => RestaurantDataHelper.UpdateOrderItemNote(order.Id, itemId, BridgeJsonHelper.Str(body, "note")));
                // For sent, gratis and cancel, a missing flag defaults to 1, so the body must send
                // 0 explicitly to clear the state.
                case "sent":
                    return Guard(RestaurantStaffPermissions.SendKitchen) ?? Done(() =>
                        RestaurantDataHelper.MarkItemSentToKitchen(order.Id, itemId, BridgeJsonHelper.Int(body, 1, "sent") != 0));
                case "modifier":
                    return Done(() => RestaurantDataHelper.UpdateOrderItemModifier(order.Id, itemId, BridgeJsonHelper.Str(body, "name"),
                        BridgeJsonHelper.Dbl(body, "unitPrice"), BridgeJsonHelper.Str(body, "modifierJson")));
                case "gratis":
                    return Guard(RestaurantStaffPermissions.Gratis) ?? Done(() =>
                        RestaurantDataHelper.SetItemGratis(order.Id, itemId, BridgeJsonHelper.Int(body, 1, "isGratis") != 0));
                case "cancel":
                    return Guard(RestaurantStaffPermissions.CancelItem) ?? Done(() => RestaurantDataHelper.SetItemCancelled(order.Id, itemId,
                        BridgeJsonHelper.Int(body, 1, "isCancelled") != 0, BridgeJsonHelper.Str(body, "reason")));
            }
            return BridgeHttpResult.Text(404, "Bilinmeyen kalem işlemi: " + op);
        }

        private static BridgeHttpResult HandleCheckout(RestOrder order, JObject body)
        {
            var payments = new List<PaymentEntry>();
            // Only object elements of payments are read; a missing type or amount becomes 0.
            foreach (var p in (body["payments"] as JArray ?? new JArray()).OfType<JObject>())
                payments.Add(new PaymentEntry
                {
                    Type = BridgeJsonHelper.Int(p, "type"),
                    Amount = BridgeJsonHelper.Dbl(p, "amount")
                });
            // An empty or missing payments array is refused with 400 before any order items are
            // read.
            if (payments.Count == 0) return BridgeHttpResult.Text(400, "Ödeme listesi boş.");
            var items = RestaurantDataHelper.GetOrderItems(order.Id);
            var paidItemIds = BridgeJsonHelper.StringList(body["itemIds"]);
            // Listed itemIds settle only those items, while an empty or missing list settles the
            // whole order with the same payments.
            var result = paidItemIds.Count > 0
                ? RestaurantCheckoutHelper.CompletePartialItems(order, items, paidItemIds, payments)
                : RestaurantCheckoutHelper.CompleteOrder(order, items, payments);
            // The paid total is logged with at most two decimals, so 12.5 appears as "12.5" and
            // 12.0 as "12".
            MobileBridgeTraceLog.Info("rest_checkout", "order=" + order.Id + " tid=" + result.TransactionId + " paid=" +
                result.TotalPaid.ToString("0.##", CultureInfo.InvariantCulture));
            return BridgeHttpResult.Ok(result);
        }

        /// <summary>Garsonun isteği kasanın mobil bildirim listesine eklenir.</summary>
        private BridgeHttpResult HandleNotify(string type, RestOrder order, JObject body)
        {
            // A missing table or area record leaves the name empty rather than failing.
            var table = RestaurantDataHelper.GetTables().FirstOrDefault(t => t.Id == order.TableId);
            var area = RestaurantDataHelper.GetAreas().FirstOrDefault(a => a.Id == order.AreaId);
            var itemIds = BridgeJsonHelper.StringList(body["itemIds"]);
            // Example: items A at 30, B at 20 marked gratis, and C at 15, with itemIds [A, B],
            // give 30. With no itemIds, the order's net total is used instead.
            var selectedTotal = RestaurantDataHelper.GetOrderItems(order.Id)
                .Where(i => !i.Cancelled && !i.IsGratis && itemIds.Contains(i.Id)).Sum(i => i.LineTotal);
            var added = MobileNotifyStore.Add(new MobileNotifyItem
            {
                Type = type,
                OrderId = order.Id,
                TableId = order.TableId,
                TableName = table != null ? table.Name : "",
                AreaName = area != null ? area.Name : "",
                NetTotal = itemIds.Count == 0 ? order.ComputeNetTotal() : selectedTotal,
                ItemIds = itemIds,
                RequestedByUser = _session != null ? _session.Username : "",
                Note = BridgeJsonHelper.Str(body, "note")
            });
            // Signals a change in the notification store after the entry has been added.
            MobileNotifyHub.RaiseChanged();
            return BridgeHttpResult.Ok(new { ok = true, id = added.Id });
        }

        /// <summary>Rol izni yoksa 403; izin varsa null.</summary>
        private BridgeHttpResult Guard(string action)
        {
            // Without a session the role is null, and CanForRole alone decides.
            var role = _session != null ? _session.Role : null;
            if (RestaurantStaffPermissions.CanForRole(role, action)) return null;
            string label;
            // The 403 text shows the action's label when one is defined, and otherwise the raw
            // action key.
            RestaurantStaffPermissions.ActionLabels.TryGetValue(action, out label);
            return BridgeHttpResult.Text(403, "Bu işlem için yetkiniz yok: " + (label ?? action));
        }

        private string OpenedBy(JObject body)
        {
            var by = BridgeJsonHelper.Str(body, "openedByUser", "openedBy");
            // The body's openedByUser or openedBy wins over the session user name; with neither
            // present, an empty string is used.
            return by.Length > 0 ? by : _session != null ? _session.Username : "";
        }

        private static BridgeHttpResult Done(Action action)
        {
            // Runs the update and reports a fixed {ok:true}; exceptions are not caught here and
            // propagate to the caller.
            action();
            return BridgeHttpResult.Ok(new { ok = true });
        }

        /// <summary>Kalemin yalnız veri alanları (RestOrderItem'ın WPF görünüm özellikleri hariç).</summary>
        private static object ItemDto(RestOrderItem i)
        {
            if (i == null) return null;
            return new
            {
                i.Id, i.OrderId, i.Barcode, i.Name, i.Quantity, i.SentQuantity, i.UnitPrice, i.Kdv, i.Note,
                i.ModifierJson, i.SentToKitchen, i.KitchenStatus, i.Cancelled, i.IsGratis, i.AddedAt,
                i.AddedByUserId, i.CampaignName, i.LineTotal
            };
        }

        private static bool IsSeg(string seg, string value)
        {
            return string.Equals(seg, value, StringComparison.OrdinalIgnoreCase);
        }

        private static int ParseInt(string s)
        {
            int v;
            // Non-integer text returns 0.
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0;
        }
    }
}
