using System;
using System.Collections.Generic;
using System.Linq;
using MelsaFen.Business;
using MelsaFen.Component.GeneralPages;
using MelsaFen.Component.RestaurantPages;
using MelsaFen.Data.utils;
using MelsaFen.utils.Restaurant;
using ReportServers.StandIns;
using Xunit;

namespace MelsaFen.Tests
{
    /// <summary>
    /// Restaurant mode below the WPF windows: the helpers and stores the table map, the ticket
    /// window and the setup window call, on a database made by the schema script.
    /// </summary>
    [Collection("StockDatabase")]
    public class RestaurantTests : IClassFixture<FreshStockDatabase>
    {
        private readonly DBOperations _db = new DBOperations();

        /// <summary>A product in its own category; returns the category id.</summary>
        private int Product(string barcode, double price)
        {
            // The first id Catalog returns is the category, which callers use for combos and
            // campaigns.
            var c = _db.Catalog("RT" + barcode);
            _db.AddBarcodeDimension(barcode, "URUN " + barcode, c[0], c[1], c[2], c[3], 100, price, 0, 10, false, 5, price, 0, 0, 0);
            return c[0];
        }

        private static RestOrderItem Item(string bc, string name, double qty, double price) =>
            new RestOrderItem { Barcode = bc, Name = name, Quantity = qty, UnitPrice = price, Kdv = 10 };

        /// <summary>
        /// As WpfMainView does on ModeChanged: the sample menu is seeded (a second run adds nothing) and its
        /// photos fetched from the stand-in; then back to market mode.
        /// </summary>
        [Fact]
        public void SwitchToRestaurant_SeedsMenuOnce_FetchesPhotos_SwitchesBack()
        {
            // raised keeps the last mode string sent by the static event.
            string raised = null;
            EventHandler<string> h = (s, m) => raised = m;
            RestaurantMode.ModeChanged += h;
            var photos = new RestaurantSourcesStandIn();
            List<string> seeded = null;
            // The finally block restores market mode and unsubscribes the handler even if an
            // assert fails, since both are static.
            try
            {
                RestaurantMode.UpdateMode("RESTAURANT");
                Assert.Equal(RestaurantMode.ModeRestaurant, raised);
                Assert.True(RestaurantMode.IsRestaurantMode);
                RestaurantSeedHelper.EnsureSeeded();
                // rst rereads the live "RST-" barcodes on each call, so the counts before and
                // after the second seed are compared fresh.
                Func<List<string>> rst = () =>
                {
                    using (var e = new StockDatabaseEntities())
                        return e.BARCODEDIMENSION.Where(p => !p.DELETED && p.BARCODE.StartsWith("RST-")).Select(p => p.BARCODE).ToList();
                };
                seeded = rst();
                Assert.NotEmpty(seeded);
                RestaurantSeedHelper.EnsureSeeded();
                Assert.Equal(seeded.Count, rst().Count);
                // The cleanup must leave this user category alone even though its name ends like a
                // seeded one.
                _db.AddCategory("RT Köy Kahvaltı"); // a user's category whose name only ends like a seed category's
                RestaurantSeedHelper.CleanupRstDuplicates();
                using (var e = new StockDatabaseEntities())
                    Assert.False(e.CATDIMENSION.Single(c => c.NAME == "RT Köy Kahvaltı").DELETED);

                string dish = RestaurantSeedHelper.DefaultMenu()[0].Items[0].Name;
                photos.Photos.Add(dish);
                _db.UpdateSetting("SAMPLE_IMAGE_SOURCE_URL", photos.BaseUrl);
                var r = SampleProductImageDownloader.DownloadForSeedAsync(false, null).Result;
                // One photo is downloaded through the meal-source path and every other seed item
                // fails, so exactly one seeded product ends up with a stored image.
                Assert.Equal(1, r.Downloaded);
                Assert.Equal(1, r.FromMealDb);
                Assert.Equal(r.Total - 1, r.Failed);
                Assert.Single(seeded, b => ProductImageStore.Get(b) != null);
                // A second run skips the image already stored.
                Assert.Equal(1, SampleProductImageDownloader.DownloadForSeedAsync(false, null).Result.Skipped);
            }
            finally
            {
                RestaurantMode.UpdateMode("MARKET");
                RestaurantMode.ModeChanged -= h;
                _db.UpdateSetting("SAMPLE_IMAGE_SOURCE_URL", "");
                photos.Dispose();
                // seeded is still null if the test failed before reading it, hence the empty
                // fallback.
                foreach (var bc in seeded ?? new List<string>()) ProductImageStore.Remove(bc);
            }
            // Switching back in finally must have raised the market mode value.
            Assert.Equal(RestaurantMode.ModeMarket, raised);
            Assert.True(RestaurantMode.IsMarketMode);
        }

        /// <summary>
        /// Setup window and ticket: areas and tables, a modifier group on a dish, a combo, cancel behind the password;
        /// the phone's kitchen print and the bill through the PDF queue.
        /// </summary>
        [Fact]
        public void AreasTablesModifiersCombo_CancelBehindPassword()
        {
            int cat = Product("RTK2", 30);
            var area = RestaurantDataHelper.AddArea("RT Salon");
            RestaurantDataHelper.RenameArea(area.Id, "RT Teras");
            var table = RestaurantDataHelper.AddTable(area.Id, "RT 1", 4);
            RestaurantDataHelper.UpdateTable(table.Id, "RT 1A", 6);
            RestaurantDataHelper.SaveTableFloorPositions(new[] { Tuple.Create(table.Id, 120.0, 80.0) });
            Assert.Equal("RT Teras", RestaurantDataHelper.GetAreas().Single(a => a.Id == area.Id).Name);
            var t = RestaurantDataHelper.GetTablesByArea(area.Id).Single();
            // The saved floor position is read back: HasFloorPosition is true and FloorX is 120.
            Assert.Equal(new object[] { "RT 1A", 6, true, 120.0 }, new object[] { t.Name, t.Capacity, t.HasFloorPosition, t.FloorX });

            var g = RestaurantModifierHelper.AddGroup("RT Pisirme", 1, 1);
            RestaurantModifierHelper.AddOption(g.Id, "Az pismis", 5);
            RestaurantModifierHelper.SetGroupsForProduct("RTK2", new List<int> { g.Id });
            // The single option's extra price, 5, is read back through the product's groups.
            Assert.Equal(5, RestaurantModifierHelper.GetGroupsForProduct("RTK2").Single().Options.Single().ExtraPrice);

            // The combo sells at 45 while its component lists at 30; its own product row carries
            // the 45.
            var combo = ComboMenuStore.Upsert(new RestComboMenu
            {
                Name = "RT MENU", Price = 45,
                Components = { new ComboComponent { Barcode = "RTK2", Name = "KOFTE", ListPrice = 30 } }
            }, cat, _db.GetSubCategoryID("ALTRTRTK2"), _db.GetUnitID("BIRIMRTRTK2"), _db.GetBrandID("MARKARTRTK2"));
            Assert.True(ComboMenuStore.IsComboBarcode(combo.Barcode));
            var off = ComboMenuStore.Upsert(new RestComboMenu { Name = "RT KAPALI", Price = 40, Active = false }, cat, 0, 0, 0);
            using (var e = new StockDatabaseEntities())
            {
                Assert.Equal(45, e.BARCODEDIMENSION.Single(p => p.BARCODE == combo.Barcode).SALESPRICE);
                Assert.True(e.BARCODEDIMENSION.Single(p => p.BARCODE == off.Barcode).DELETED); // pasif combo satışta görünmez
            }

            var order = RestaurantDataHelper.OpenNewOrder(area.Id, table.Id, "rt", 2);
            // The unit price 35 is 30 plus the modifier's 5, with the choice kept as JSON on the
            // line.
            var kofte = RestaurantDataHelper.AddOrderItem(order.Id, new RestOrderItem
            {
                Barcode = "RTK2", Name = "KOFTE", Quantity = 1, UnitPrice = 35, ModifierJson = "[{\"g\":1,\"o\":1,\"n\":\"Az pismis\",\"p\":5.0}]"
            }); // as WpfModifierPickDialog saves the choice
            RestaurantDataHelper.AddOrderItem(order.Id, Item(combo.Barcode, combo.Name, 1, 45));
            // The combo is deleted while still on the order; its line stays and counts toward the
            // 45 later.
            ComboMenuStore.Delete(combo.Id);

            // 2 ayran went with the table window's send, 1 more was added: the phone's print (WpfMobileNotifiesWindow.PrintKitchen).
            var ayran = RestaurantDataHelper.AddOrderItem(order.Id, Item("RTK2", "AYRAN", 2, 10));
            RestaurantDataHelper.MarkItemSentToKitchen(order.Id, ayran.Id, true);
            // Two were sent and the quantity is raised to 3, so one is pending and the slip shows
            // "1x AYRAN".
            RestaurantDataHelper.UpdateOrderItemQuantity(order.Id, ayran.Id, 3);
            // The time is taken a second early so that the print which follows falls inside the
            // window PrintedPdf searches.
            DateTime start = DateTime.UtcNow.AddSeconds(-1);
            var pending = RestaurantDataHelper.GetOrderItems(order.Id).Where(i => i != null && i.HasPendingKitchen);
            KitchenTicketPrinter.Print(area, table, order, KitchenTicketPrinter.PendingSlip(pending), "rt", "PDF");
            string slip = SalesTests.PrintedPdf(start, "KOT");
            // The modifier is printed as a "> " line under its dish.
            Assert.Contains("> Az pismis", slip);
            Assert.Contains("1x AYRAN", slip);

            _db.AddUsers("rtadmin", HashHelper.passToHash("9999"), "Admin");
            // With no separate cancel password set, the admin's password opens the gate.
            Assert.True(RestCancelPassword.MatchesCancelGate("9999")); // ayrı şifre yokken yönetici şifresi
            RestCancelPassword.Set("4321");
            try
            {
                Assert.False(RestCancelPassword.MatchesCancelGate("9999"));
                // Once a separate password is set, the admin's no longer works, and the input is
                // trimmed before comparison.
                Assert.True(RestCancelPassword.MatchesCancelGate(" 4321 "));
            }
            finally
            {
                // Clearing in finally keeps later tests from seeing a cancel password.
                RestCancelPassword.Clear();
            }
            RestaurantDataHelper.SetItemCancelled(order.Id, kofte.Id, true, "yanlis");
            RestaurantDataHelper.SetItemGratis(order.Id, ayran.Id, true);
            // 45 is the combo alone: the 35 kofte is cancelled and the ayran is gratis.
            Assert.Equal(45, RestaurantDataHelper.GetOrderById(order.Id).GrossTotal);
            // Mono takes a print page's units as points, not 1/100 in: the bill's right-hand amounts would fall off
            // its 80 mm page, so the bill (PrintBill's items) is drawn here on a wider page scaled as on Windows.
            start = DateTime.UtcNow.AddSeconds(-1);
            var doc = new System.Drawing.Printing.PrintDocument { PrinterSettings = { PrinterName = "PDF" } };
            doc.PrintPage += (s, e) =>
            {
                // 0.72 is 72 points per inch divided by 100, turning the hundredths of an inch the
                // ticket is drawn in into points.
                e.Graphics.ScaleTransform(0.72f, 0.72f);
                // DrawTicket is private and static, so it is reached by reflection with the order
                // and items reloaded after the changes above.
                typeof(ReceiptTicketPrinter).GetMethod("DrawTicket", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null,
                    new object[] { e, null, area, table, RestaurantDataHelper.GetOrderById(order.Id), RestaurantDataHelper.GetOrderItems(order.Id), "rt", false });
            };
            doc.Print();
            // The total is printed with a decimal comma and two places.
            Assert.Contains("TOPLAM TL 45,00", SalesTests.PrintedPdf(start, "TOPLAM"));
        }

        /// <summary>A kitchen slip longer than its page goes on over further pages, so its last item prints too.</summary>
        [Fact]
        public void LongKitchenSlip_GoesOnToFurtherPages()
        {
            DateTime start = DateTime.UtcNow.AddSeconds(-1);
            // Ninety lines with no area, table or order are enough to overflow one page.
            KitchenTicketPrinter.Print(null, null, null, Enumerable.Range(1, 90).Select(i => Item("RTK7", "YEMEK" + i, 1, 10)).ToList(), "rt", "PDF");
            // The newline keeps "YEMEK1" from matching YEMEK10 to YEMEK19, and finding "YEMEK90"
            // shows that the last page was printed.
            SalesTests.PrintedPdf(start, "1x YEMEK1\n", "1x YEMEK90");
        }

        [Fact]
        public void MoveSplitMerge_GuestsAndCharges()
        {
            Product("RTK3", 30);
            var area = RestaurantDataHelper.AddArea("RT Bahce");
            var t1 = RestaurantDataHelper.AddTable(area.Id, "RT B1", 4);
            var t2 = RestaurantDataHelper.AddTable(area.Id, "RT B2", 4);
            var t3 = RestaurantDataHelper.AddTable(area.Id, "RT B3", 4);
            var order = RestaurantDataHelper.OpenNewOrder(area.Id, t1.Id, "rt", 2);
            RestaurantDataHelper.AddOrderItem(order.Id, Item("RTK3", "KOFTE", 1, 30));
            var ayran = RestaurantDataHelper.AddOrderItem(order.Id, Item("RTK3", "AYRAN", 2, 10));

            RestaurantDataHelper.MoveOrderToTable(order.Id, area.Id, t2.Id);
            // Moving frees the first table, and the same order id is now open on the second.
            Assert.Null(RestaurantDataHelper.GetOpenOrderForTable(t1.Id));
            Assert.Equal(order.Id, RestaurantDataHelper.GetOpenOrderForTable(t2.Id).Id);

            // Splitting the ayran (2 × 10 = 20) opens a new order on the third table, leaving 30
            // on the original.
            var split = RestaurantDataHelper.SplitOrderToTable(order.Id, new List<string> { ayran.Id }, area.Id, t3.Id, "rt");
            Assert.Equal(20, RestaurantDataHelper.GetOrderById(split.Id).GrossTotal);
            Assert.Equal(30, RestaurantDataHelper.GetOrderById(order.Id).GrossTotal);

            // Merging back closes the third table's order and leaves both items on the original.
            RestaurantDataHelper.MergeOrders(split.Id, order.Id);
            Assert.Null(RestaurantDataHelper.GetOpenOrderForTable(t3.Id));
            Assert.Equal(2, RestaurantDataHelper.GetOrderItems(order.Id).Count);

            RestaurantDataHelper.UpdateOrderGuestCount(order.Id, 4);
            RestaurantDataHelper.UpdateOrderCharges(order.Id, 5, 10, 3);
            // 50 of items + 20 cover (4 × 5) + 5 service − 3 = 72. Service is 10% of the 50 of
            // items only, since 10% of 70 would give 74.
            Assert.Equal(72, RestaurantDataHelper.GetOrderById(order.Id).ComputeNetTotal()); // 50 + 4×5 + %10 − 3
        }

        /// <summary>
        /// Ayran paid alone by food card, then the rest in cash and card with cover, service and discount;
        /// the dish's recipe takes its ingredient below the critical level.
        /// </summary>
        [Fact]
        public void Checkout_PerItemFoodCard_ThenFullCashAndCard()
        {
            Product("RTK4", 30);
            Product("RTA4", 15);
            // A 150 g portion from a 1000 g pack costing 400 costs 150 × 400 / 1000 = 60.
            var kiyma = RecipeStore.SaveIngredient(new RecipeIngredient { Name = "RT Kiyma", PackQty = 1000, PackPrice = 400, StockQty = 1000, CriticalQty = 800 });
            RecipeStore.SaveRecipe(new ProductRecipe { Barcode = "RTK4", Lines = { new RecipeLine { IngredientId = kiyma.Id, Qty = 150 } } });
            Assert.Equal(60, RecipeStore.ComputeCost(RecipeStore.GetRecipe("RTK4")));

            var area = RestaurantDataHelper.AddArea("RT Ic");
            var table = RestaurantDataHelper.AddTable(area.Id, "RT I1", 4);
            var order = RestaurantDataHelper.OpenNewOrder(area.Id, table.Id, "rt", 2);
            RestaurantDataHelper.AddOrderItem(order.Id, Item("RTK4", "KOFTE", 2, 30));
            var ayran = RestaurantDataHelper.AddOrderItem(order.Id, Item("RTA4", "AYRAN", 1, 15));
            // The charges are cover 5, service 10% and discount 4.
            RestaurantDataHelper.UpdateOrderCharges(order.Id, 5, 10, 4);
            // Without a bill printer configured, the print reports the Turkish "not defined" error
            // instead of printing.
            Assert.Contains("Adisyon yazıcısı tanımlı değil", ReceiptTicketPrinter.Print(area, table, order,
                RestaurantDataHelper.GetOrderItems(order.Id), "rt").LastError); // yazıcısız kurulumda hesap fişi

            // Only the ayran is paid, 15 by type 4, so the order stays open with one item left.
            var part = RestaurantCheckoutHelper.CompletePartialItems(RestaurantDataHelper.GetOrderById(order.Id),
                RestaurantDataHelper.GetOrderItems(order.Id), new List<string> { ayran.Id },
                new List<PaymentEntry> { new PaymentEntry { Type = 4, Amount = 15 } });
            Assert.False(part.OrderClosed);
            Assert.Equal(1, part.RemainingItemCount);
            Assert.Equal(order.Id, RestaurantDataHelper.GetOpenOrderForTable(table.Id).Id);

            // What remains is 60 of kofte + 10 cover (2 guests × 5) + 6 service (10% of 60) − 4 =
            // 72. The 82 paid leaves 10 change.
            var full = RestaurantCheckoutHelper.CompleteOrder(RestaurantDataHelper.GetOrderById(order.Id),
                RestaurantDataHelper.GetOrderItems(order.Id),
                new List<PaymentEntry> { new PaymentEntry { Type = 0, Amount = 50 }, new PaymentEntry { Type = 1, Amount = 32 } }); // 10 change
            Assert.True(full.OrderClosed);
            Assert.Null(RestaurantDataHelper.GetOpenOrderForTable(table.Id));
            Assert.Single(full.StockWarnings); // 1000 − 2×150 = 700 ≤ 800
            // The ingredient's stored stock drops from 1000 to 700 after two portions.
            Assert.Equal(700, RecipeStore.LoadIngredients().Single(i => i.Id == kiyma.Id).StockQty);

            using (var e = new StockDatabaseEntities())
            {
                // The partial receipt holds just the ayran line and a single type-4 payment.
                var p1 = e.SALESFACT.Where(s => s.TRANSACTIONID == part.TransactionId).ToList();
                Assert.Equal("RTA4", p1.Single().BARCODE);
                Assert.Equal(4, e.PAYMENTHISTORY.Single(p => p.TRANSACTIONID == part.TransactionId).TYPE);

                var rows = e.SALESFACT.Where(s => s.TRANSACTIONID == full.TransactionId).ToList()
                    .ToDictionary(s => s.BARCODE, s => s.QUANTITY * s.SALESPRICE);
                // Cover and service are folded into one "%M" line (10 + 6 = 16), and the discount
                // becomes a "%İ" line of −4.
                Assert.Equal(new Dictionary<string, double> { ["RTK4"] = 60, ["%M"] = 16, ["%İ"] = -4 }, rows); // kuver 2×5 + servis 6
                // The cash payment is stored net of change (50 − 10 = 40), and the card payment
                // stays 32.
                Assert.Equal(new[] { "0:40", "1:32" }, e.PAYMENTHISTORY.Where(p => p.TRANSACTIONID == full.TransactionId).ToList()
                    .Select(p => p.TYPE + ":" + p.VALUE).OrderBy(x => x));
            }
        }

        /// <summary>Reservations, staff permissions, an hourly campaign and a category colour.</summary>
        [Fact]
        public void ReservationsPermissionsCampaignsColours()
        {
            int cat = Product("RTK5", 50);
            var area = RestaurantDataHelper.AddArea("RT Rez");
            var table = RestaurantDataHelper.AddTable(area.Id, "RT R1", 4);
            // Tomorrow at 20:00 for 90 minutes, so the reservation runs until 21:30.
            var at = DateTime.Today.AddDays(1).AddHours(20);
            ReservationStore.Upsert(new RestReservation { AreaId = area.Id, TableId = table.Id, CustomerName = "RT Ayse", StartsAt = at, DurationMinutes = 90 });
            var rez = ReservationStore.GetForDate(at.Date).Single(r => r.TableId == table.Id);
            // A 21:00–22:00 booking overlaps it, while one starting at 21:30 does not, so the end
            // time is exclusive. At 19:30 the table already counts as reserved.
            Assert.Equal(rez.Id, ReservationStore.FindConflict(table.Id, at.AddMinutes(60), 60).Id);
            Assert.Null(ReservationStore.FindConflict(table.Id, at.AddMinutes(90), 60));
            Assert.True(ReservationStore.GetActiveByTable(at.AddMinutes(-30)).ContainsKey(table.Id));
            ReservationStore.Delete(rez.Id);

            Assert.False(RestaurantStaffPermissions.CanForRole("Garson", RestaurantStaffPermissions.CancelItem));
            var perms = RestaurantStaffPermissions.Load();
            perms.Roles["Garson"].Add(RestaurantStaffPermissions.CancelItem);
            RestaurantStaffPermissions.Save(perms);
            // The role is matched regardless of case ("garson"), and Save(null) afterwards resets
            // the permissions.
            Assert.True(RestaurantStaffPermissions.CanForRole("garson", RestaurantStaffPermissions.CancelItem));
            RestaurantStaffPermissions.Save(null);

            CampaignPricing.SaveAll(new List<RestCampaign> { new RestCampaign
            {
                // Days 6 and 0 are Saturday and Sunday in DayOfWeek numbering.
                Id = "rt1", Name = "RT Hafta sonu", DaysOfWeek = new List<int> { 6, 0 }, Scope = "Category", CategoryIds = { cat }, Value = 20
            } });
            // This gives the next Saturday at 12:00, or today at 12:00 if today is Saturday.
            var saturdayNoon = DateTime.Today.AddDays(((int)DayOfWeek.Saturday - (int)DateTime.Today.DayOfWeek + 7) % 7).AddHours(12);
            // 40 is 50 less 20%; reading Value as a fixed 20 would give 30.
            Assert.Equal(40, CampaignPricing.Resolve("RTK5", cat, 50, saturdayNoon).Price);
            Assert.False(CampaignPricing.Resolve("RTK5", cat, 50, saturdayNoon.AddHours(3)).Applied); // 15:00 dahil değil
            Assert.False(CampaignPricing.Resolve("RTK5", cat, 50, saturdayNoon.AddDays(2)).Applied); // pazartesi
            // Saving an empty list removes the campaign for later tests.
            CampaignPricing.SaveAll(new List<RestCampaign>());

            RestaurantCategoryStyleStore.Set(cat, new RestaurantCategoryStyleStore.CatStyle { Color1 = "#FF0000", Gradient = false });
            // The cache is invalidated so that Get reads the colour just stored.
            RestaurantCategoryStyleStore.InvalidateCache();
            Assert.Equal("#FF0000", RestaurantCategoryStyleStore.Get(cat).Color1);
        }

        /// <summary>A stored list that cannot be read is not saved over by the next change: the change fails instead.</summary>
        [Fact]
        public void UnreadableStoredLists_AreNotOverwritten()
        {
            var keys = new[] { "REST_COMBO_MENUS", "REST_RESERVATIONS", "REST_INGREDIENTS", "REST_RECIPES" };
            // "[{" is a JSON fragment that cannot be parsed, written under each of the four keys.
            foreach (var k in keys) RestaurantSettingsStore.Save(k, "[{");
            try
            {
                Assert.ThrowsAny<Exception>(() => ComboMenuStore.Upsert(new RestComboMenu { Name = "RT YENI" }, 0, 0, 0, 0));
                Assert.ThrowsAny<Exception>(() => ReservationStore.Upsert(new RestReservation { CustomerName = "RT Ali" }));
                Assert.ThrowsAny<Exception>(() => RecipeStore.SaveIngredient(new RecipeIngredient { Name = "RT Un" }));
                Assert.ThrowsAny<Exception>(() => RecipeStore.SaveRecipe(new ProductRecipe { Barcode = "RTK5" }));
                // Every key must still hold the fragment after all four writes have failed.
                Assert.All(keys, k => Assert.Equal("[{", RestaurantSettingsStore.Load(k)));
            }
            finally
            {
                // Blanking the keys in finally leaves the stores readable for later tests.
                foreach (var k in keys) RestaurantSettingsStore.Save(k, "");
            }
        }

        /// <summary>WpfCurrencyDialog's rates: TCMB's today.xml from the stand-in, per-unit quotes divided out.</summary>
        [Fact]
        public void CurrencyCalculator_RatesFromStandIn()
        {
            using (var tcmb = new RestaurantSourcesStandIn())
            {
                // USD is quoted per single unit at 38.5, and JPY per 100 units at 25.
                tcmb.Rates["USD"] = Tuple.Create(38.5, 1);
                tcmb.Rates["JPY"] = Tuple.Create(25.0, 100);
                _db.UpdateSetting("EXCHANGE_RATE_SOURCE_URL", tcmb.BaseUrl);
                try
                {
                    Assert.True(ExchangeRateHelper.EnsureFreshAsync(true).Result);
                }
                finally
                {
                    _db.UpdateSetting("EXCHANGE_RATE_SOURCE_URL", "");
                }
            }
            // The fetched rates stay in memory after the setting is blanked, tagged with the
            // source TCMB.
            Assert.Equal("TCMB", ExchangeRateHelper.LastSource);
            Assert.True(ExchangeRateHelper.TryConvertFromTry(385, "usd", out double usd));
            // 385 / 38.5 = 10, and the lower-case code "usd" is accepted.
            Assert.Equal(10, usd, 6);
            Assert.True(ExchangeRateHelper.TryConvertToTry(1000, "JPY", out double tl));
            // 1000 × 25 / 100 = 250.
            Assert.Equal(250, tl, 6);
        }
    }
}
