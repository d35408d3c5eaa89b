/*
 * Runs the desktop bridge's HTTP routes and the restaurant ticket helpers on the database that the
 * fixture creates. Call serializes each body with the extra PC's camelCase, null-dropping settings
 * and passes it to a new BridgeApiHandlers with the bearer header and query, returning status and
 * body. Login creates a user with a role and returns the token later calls send, so per-role rules
 * (Admin, Kasiyer, Garson) can be checked. Product adds stock rows through DBOperations so results
 * can be read back from the database. The last test sends the same kind of calls through the
 * embedded gateway instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.MobileBridge;
using MelsaFen.utils;
using MelsaFen.utils.Restaurant;
using MireVik;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Xunit;

namespace MelsaFen.Tests
{
    /// <summary>
    /// Desktop bridge and restaurant tickets on a database made by the schema script:
    /// bridge routes through BridgeApiHandlers.Dispatch with bodies serialized as the extra PC's DesktopClientApi does.
    /// </summary>
    [Collection("StockDatabase")]
    public class RestaurantBridgeTests : IClassFixture<FreshStockDatabase>
    {
        /// <summary>
        /// The camelCase resolver turns Barcode into barcode and all-caps names such as SALESPRICE
        /// into salesprice; null-valued properties are left out.
        /// </summary>
        private static readonly JsonSerializer ExtraPc = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        });

        private readonly DBOperations _db = new DBOperations();
        /// <summary>
        /// Built anew for each test, since xUnit creates a class instance per test.
        /// </summary>
        private readonly BridgeStoreContext _store = BridgeStoreContext.Load("", false);

        private BridgeHttpResult Call(string method, string path, object body = null, string token = null,
            Dictionary<string, string> query = null)
        {
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (token != null) headers["Authorization"] = "Bearer " + token;
            // A null body sends no JSON. The JObject cast gives null for arrays, so the raw token
            // is also passed as the last argument.
            var json = body == null ? null : JToken.FromObject(body, ExtraPc);
            // A new handler and auth service serve each call, yet tokens from one Call are
            // accepted by later ones, so a token does not depend on the instance that issued it.
            return new BridgeApiHandlers(_store, new BridgeAuthService()).Dispatch(method, path, json as JObject, headers,
                query ?? new Dictionary<string, string>(), null, json);
        }

        private static JToken J(BridgeHttpResult r) => JToken.FromObject(r.Body);

        private static JToken Ok(BridgeHttpResult r)
        {
            // The failure message carries the status and the body.
            Assert.True(r.Status == 200, r.Status + " " + J(r));
            return J(r);
        }

        private string Login(string user, string status)
        {
            // The stored hash is passToHash of "1234", and the status is the role the routes
            // check.
            _db.AddUsers(user, HashHelper.passToHash("1234"), status);
            var r = Call("POST", "/api/login", new { username = user, password = "1234" });
            Assert.Equal(200, r.Status);
            return (string)J(r)["token"];
        }

        private string Product(string barcode, double qty, double price)
        {
            var c = _db.Catalog("RB" + barcode);
            // Buying price 4; the 11 is what the partial-update test reads back as SALESPRICE2.
            _db.AddBarcodeDimension(barcode, "URUN " + barcode, c[0], c[1], c[2], c[3], qty, price, 4, 10, false, 5, 11, 0, 0, 0);
            return barcode;
        }

        /// <summary>The product's unit row is missing: search and barcode read still answer.</summary>
        [Fact]
        public void LoginAndStockSearch_CashierRefusedAdminRoutes()
        {
            var bc = "8690000000011";
            var c = _db.Catalog("RB" + bc);
            // -7 is passed as the unit id, and no unit row exists for it.
            _db.AddBarcodeDimension(bc, "URUN " + bc, c[0], c[1], c[2], -7, 10, 12.5, 4, 10, false, 5, 11, 0, 0, 0);
            Assert.Equal(401, Call("POST", "/api/login", new { username = "rbadmin", password = "yanlis" }).Status);
            var admin = Login("rbadmin", "Admin");
            var cashier = Login("rbkasa", "Kasiyer");

            // Without a token, even the stock search gets 401.
            Assert.Equal(401, Call("GET", "/api/stok", query: new Dictionary<string, string> { ["search"] = bc }).Status);
            var list = Call("GET", "/api/stok", token: admin, query: new Dictionary<string, string> { ["search"] = bc });
            Assert.Equal(200, list.Status);
            // Searching by the exact barcode yields one row.
            var row = J(list).Single();
            Assert.Equal(bc, (string)row["barcode"]);
            Assert.Equal(12.5, (double)row["salesPrice"]);
            Assert.Equal(12.5, (double)Ok(Call("GET", "/api/stok/barkod/" + bc, token: admin))["salesPrice"]);

            // A cashier gets 403 on user creation, the extra-till route, and changing or deleting
            // these settings.
            Assert.Equal(403, Call("POST", "/api/users", new { username = "x1", password = "1" }, cashier).Status);
            Assert.Equal(403, Call("GET", "/api/ek-kasa/sdf", token: cashier).Status);
            Assert.Equal(403, Call("PUT", "/api/ayarlar/CASHIERSTOCK", new { value = "1" }, cashier).Status);
            Assert.Equal(403, Call("DELETE", "/api/ayarlar/USERDASH_1", token: cashier).Status);
            Ok(Call("PUT", "/api/ayarlar/FAVORITES_LIST", new { value = bc }, cashier)); // other settings (favourites) stay open to a cashier
        }

        [Fact]
        public void UserRenamed_NewPasswordAndRoleKept()
        {
            var admin = Login("rbyonetici", "Admin");
            Login("rbeski", "Kasiyer");
            // AddUserCheck looks the user up by name to get the id for the PUT.
            int id = _db.AddUserCheck("rbeski").Single().ID;
            Ok(Call("PUT", "/api/users/" + id, new { username = "rbyeni", status = "Admin", password = "5678" }, admin));
            // Login with the new name and password succeeds and reports the Admin role.
            Assert.True((bool)Ok(Call("POST", "/api/login", new { username = "rbyeni", password = "5678" }))["user"]["isAdmin"]);
        }

        /// <summary>The second line's barcode is no product: nothing of the invoice is written.</summary>
        [Fact]
        public void InvoiceWithUnknownBarcode_WritesNothing()
        {
            var bc = Product("8690000000059", 5, 10);
            var admin = Login("rbfatura", "Admin");
            // The supplier account is created through the route; its id is then read straight from
            // the entities.
            Ok(Call("POST", "/api/cari", new { type = 2, name = "RB TEDARIKCI", phone = "5550000001" }, admin));
            int accountId;
            using (var e = new StockDatabaseEntities())
                accountId = e.ACCOUNTS.Single(a => a.NAME == "RB TEDARIKCI").ID;
            // The second line's barcode has no product row.
            var lines = new[] { new { barcode = bc, quantity = 3.0, price = 8.0 }, new { barcode = "8690000000066", quantity = 1.0, price = 1.0 } };
            Assert.Equal(400, Call("POST", "/api/invoices/create", new { invoiceNo = "RB1", serialNo = "A", accountId, details = lines }, admin).Status);
            // The first line's stock is still 5 and the account has no invoice, so no part of the
            // request was kept.
            Assert.Equal(5, _db.GetProduct(bc).QUANTITY);
            using (var e = new StockDatabaseEntities())
                Assert.False(e.INVOICES.Any(i => i.ACCOUNTID == accountId));
        }

        /// <summary>The extra PC's CommitSale body goes out camelCased (SALESPRICE → "salesprice").</summary>
        [Fact]
        public void SaleFromExtraPc_KeepsItsPricesAndLowersStock()
        {
            var bc = Product("8690000000028", 10, 12.5);
            var admin = Login("rbsatis", "Admin");
            // The transaction id comes from the new-receipt route.
            long tid = (long)Ok(Call("GET", "/api/satis/yeni-fis", token: admin))["transactionId"];
            // Kept so the test can confirm the sale route leaves activeUser as it found it.
            var prevUser = DBOperations.activeUser;
            // Property names follow the extra PC's types; the serializer lowercases them on the
            // way out.
            var sale = new
            {
                transactionId = tid,
                lines = new[] { new { Barcode = bc, QUANTITY = 2.0, SALESPRICE = 12.5, BUYINGPRICE = 4.0, KDV = 10.0, Timestamp = DateTime.Now.ToString("o") } },
                payments = new[] { new { TYPE = (byte)0, VALUE = 25.0, TRANSACTIONID = tid } }
            };
            Ok(Call("POST", "/api/satis/yap", sale, admin));

            // Selling 2 from 10 leaves 8.
            Assert.Equal(8, _db.GetProduct(bc).QUANTITY);
            using (var e = new StockDatabaseEntities())
            {
                Assert.Equal(12.5, e.SALESFACT.Single(s => s.TRANSACTIONID == tid).SALESPRICE);
                // The single payment is 2 × 12.5 = 25.
                Assert.Equal(25, e.PAYMENTHISTORY.Single(p => p.TRANSACTIONID == tid).VALUE);
            }
            Assert.Equal(prevUser, DBOperations.activeUser);
        }

        [Fact]
        public void PartialProductUpdate_KeepsNameAndSecondPrice()
        {
            var bc = Product("8690000000035", 3, 7);
            var admin = Login("rbstok", "Admin");
            // Only salePrice is sent; the other fields must survive the update.
            Assert.Equal(200, Call("PUT", "/api/stok/" + bc, new { salePrice = 9.0 }, admin).Status);
            var p = _db.GetProduct(bc);
            Assert.Equal("URUN " + bc, p.NAME);
            Assert.Equal(9, p.SALESPRICE);
            Assert.Equal(11, p.SALESPRICE2);
        }

        [Fact]
        public void AccountMovementFromPhone_IsThePhoneUsers_TillUserUnchanged()
        {
            var admin = Login("rbcari", "Admin");
            // The admin's user id is looked up with the same hash so the movement's USERID can be
            // compared.
            int adminId = _db.Login("rbcari", HashHelper.passToHash("1234")).Single().ID;
            Ok(Call("POST", "/api/cari", new { type = 1, name = "RB MUSTERI", phone = "5550000000" }, admin));
            int accountId;
            using (var e = new StockDatabaseEntities())
                accountId = e.ACCOUNTS.Single(a => a.NAME == "RB MUSTERI").ID;
            // Zero makes it visible if the route writes the phone user's id into the till's active
            // user.
            DBOperations.activeUser = 0;

            Ok(Call("POST", "/api/cari/hareket", new { AccountId = accountId, Type = 1, Price = 40.0, Note = "tel" }, admin));

            Assert.Equal(0, DBOperations.activeUser);
            // The movement is recorded under the user whose token made the call.
            Assert.Equal(adminId, _db.GetAccountHistory(accountId, -1).Single().USERID);
        }

        /// <summary>Waiter app: open a table, add an item, ask for payment; the till's notifications list shows it.</summary>
        [Fact]
        public void WaiterAsksForPayment_TillIsNotified_CancelRefusedForWaiter()
        {
            var area = RestaurantDataHelper.AddArea("RB Salon");
            var table = RestaurantDataHelper.AddTable(area.Id, "RB M1", 4);
            var garson = Login("rbgarson", "Garson");

            var order = Ok(Call("POST", "/api/rest/orders", new { areaId = area.Id, tableId = table.Id, guestCount = 2 }, garson));
            // The order id is read from the "Id" property.
            string orderId = (string)order["Id"];
            var item = Ok(Call("POST", "/api/rest/orders/" + orderId + "/items",
                new { barcode = "RST-RB1", name = "ADANA", quantity = 2.0, unitPrice = 40.0 }, garson));
            // A waiter cancelling an item is refused with 403.
            Assert.Equal(403, Call("PUT", "/api/rest/orders/" + orderId + "/items/" + (string)item["Id"] + "/cancel",
                new { isCancelled = true, reason = "yanlis" }, garson).Status);

            Ok(Call("POST", "/api/rest/orders/" + orderId + "/payment-request", new { note = "nakit" }, garson));
            // The pending notification for this order carries the table, the waiter and a NetTotal
            // of 2 × 40 = 80.
            var n = MobileNotifyStore.GetPending().Single(x => x.OrderId == orderId);
            Assert.Equal(MobileNotifyStore.TypePaymentRequest, n.Type);
            Assert.Equal("RB M1", n.TableName);
            Assert.Equal(80, n.NetTotal);
            Assert.Equal("rbgarson", n.RequestedByUser);
        }

        /// <summary>
        /// Table order: cover and service on the bill; a kitchen ticket to a printer that is not installed fails and
        /// leaves the items pending; a cancelled line leaves the total.
        /// </summary>
        [Fact]
        public void TableOrder_ChargesKitchenTicketAndCancel()
        {
            var bc = Product("RST-RB2", 50, 30);
            var area = RestaurantDataHelper.AddArea("RB Bahce");
            var table = RestaurantDataHelper.AddTable(area.Id, "RB B1", 4);
            var order = RestaurantDataHelper.OpenNewOrder(area.Id, table.Id, "rb", 2);
            // Opening again on the same table, even with a different guest count, returns the same
            // order.
            Assert.Equal(order.Id, RestaurantDataHelper.OpenNewOrder(area.Id, table.Id, "rb", 3).Id);
            var kofte = RestaurantDataHelper.AddOrderItem(order.Id, new RestOrderItem { Barcode = bc, Name = "KOFTE", Quantity = 2, UnitPrice = 30, Kdv = 10 });
            RestaurantDataHelper.AddOrderItem(order.Id, new RestOrderItem { Barcode = bc, Name = "AYRAN", Quantity = 1, UnitPrice = 15 });
            RestaurantDataHelper.UpdateOrderCharges(order.Id, 5, 10, 0);
            // Items make 2 × 30 + 15 = 75; cover for 2 guests is 10; service at 10 % of 75 is 7.5.
            // Taken on 85, it would give 93.5 instead.
            Assert.Equal(92.5, RestaurantDataHelper.GetOrderById(order.Id).ComputeNetTotal()); // 75 + 2×5 kuver + %10 servis

            var items = RestaurantDataHelper.GetOrderItems(order.Id);
            // Printing to a printer that is not installed throws an InvalidOperationException
            // whose message names the printer.
            var ex = Assert.Throws<InvalidOperationException>(() =>
                KitchenTicketPrinter.Print(area, table, order, items, "rb", "RB-YOK-YAZICI"));
            Assert.Contains("RB-YOK-YAZICI", ex.Message);
            // The failed print leaves every item pending for the kitchen.
            Assert.All(RestaurantDataHelper.GetOrderItems(order.Id), i => Assert.True(i.HasPendingKitchen));

            RestaurantDataHelper.MarkItemSentToKitchen(order.Id, kofte.Id, true);
            RestaurantDataHelper.SetItemCancelled(order.Id, kofte.Id, true, "musteri vazgecti");
            // With KOFTE sent and then cancelled, only AYRAN's 15 stays in the gross total, and
            // AYRAN is the only item still pending.
            Assert.Equal(15, RestaurantDataHelper.GetOrderById(order.Id).GrossTotal);
            Assert.Single(RestaurantDataHelper.GetOrderItems(order.Id), i => i.HasPendingKitchen);
        }

        /// <summary>Embedded mode: the gateway forwards store API calls to the in-process bridge (BridgeRequestRouter).</summary>
        [Fact]
        public void ThroughEmbeddedGateway_PairedPcLogsInAndSearches()
        {
            var bc = Product("8690000000042", 6, 21);
            Login("rbgw", "Admin");
            var store = "RB" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Attaches an extra-till session for the new store; it is disposed in the finally.
            var session = ExtraTillFixture.Attach(store, "RB Market");
            try
            {
                // Splits the path at '?' into Path and a Query that keeps its leading '?'.
                Func<string, string, object, string, GatewayHttpResponse> http = (method, path, body, bearer) =>
                    MobileGatewayHost.ProcessHttp(new GatewayHttpRequest
                    {
                        Method = method, Path = path.Split('?')[0], Query = path.Contains("?") ? "?" + path.Split('?')[1] : "",
                        RemoteIp = "127.0.0.1", Body = body == null ? new JObject() : JObject.FromObject(body),
                        Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["Authorization"] = "Bearer " + bearer }
                    });
                var pair = JObject.FromObject(http("POST", "/api/v1/pair/lan", new { deviceId = "rbpc", deviceName = "Ek PC", storeId = store }, "").Body);
                // Login through the store prefix uses the device token; the stock search then uses
                // the token that login returned.
                var login = http("POST", "/api/v1/stores/" + store + "/api/login", new { username = "rbgw", password = "1234" }, (string)pair["deviceToken"]);
                Assert.Equal(200, login.Status);
                var token = (string)JObject.FromObject(login.Body)["token"];
                var stock = http("GET", "/api/v1/stores/" + store + "/api/stok?search=" + bc, null, token);
                Assert.Equal(200, stock.Status);
                Assert.Equal(21, (double)JToken.FromObject(stock.Body).Single()["salesPrice"]);
            }
            finally
            {
                // Disposed even when an assertion fails.
                session.Dispose();
            }
        }
    }
}
