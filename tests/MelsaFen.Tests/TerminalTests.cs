/*
 * Drives the payment-terminal helpers (TokenIntegrationHelper, HuginIntegrationHelper,
 * OdealIntegrationHelper, IngenicoIntegrationHelper) the way the till calls them, against local
 * servers on 127.0.0.1. Each test first saves the provider choice and its settings, then runs the
 * async flow inside RunUi, on an STA thread with its own message loop and a SynchronizationContext
 * that marshals back to that thread. Assertions read what the local servers recorded (baskets,
 * documents, refunds, cancellations), the helpers' LastBasketPostError, and the sale-reference
 * stores used for later refunds. The static _tid counter gives each sale a transaction id not used
 * before in the run. The constructor sets the poll interval and timeout that the wait dialogs use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using MelsaFen.Component.GeneralPages;
using MelsaFen.Data.utils;
using MelsaFen.utils;
using Newtonsoft.Json.Linq;
using PaymentTerminals.StandIns;
using Xunit;

namespace MelsaFen.Tests
{
    /// <summary>
    /// Payment terminals through the helpers as SalesPage, the return windows and the cari
    /// window call them, against loopback stand-ins; every base-URL setting points at 127.0.0.1.
    /// </summary>
    [Collection("StockDatabase")]
    public class TerminalTests : IClassFixture<FreshStockDatabase>
    {
        /// <summary>
        /// The counter is seeded from the clock so that ids differ between runs: a seed ending in
        /// 123456789 gives a first NextTid of 123456790.
        /// </summary>
        private static long _tid = DateTime.UtcNow.Ticks % 1000000000L;

        public TerminalTests(FreshStockDatabase fx)
        {
            // These are static and the constructor runs before every test. The wait dialogs poll
            // every 150 ms and give up after 30 s, within RunUi's 3-minute limit.
            PosPollingWaitDialog.PollIntervalMs = 150;
            PosPollingWaitDialog.TimeoutSeconds = 30;
            // The customer display is a WPF window, absent under Mono: its first use fails once at type
            // load (as when the till starts); the wait dialogs' own try/catch covers every later use.
            try { TouchCustomerDisplay(); } catch { }
        }

        /// <summary>
        /// NoInlining keeps the reference to CustomerDisplayService inside this method. A type load
        /// failure is then thrown when this call runs, inside the constructor's try, and not when
        /// the constructor itself is compiled.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void TouchCustomerDisplay() { var _ = MelsaFen.CustomerDisplay.CustomerDisplayService.Instance; }

        /// <summary>The wait dialogs' owner (SalesPage): notes each time a dialog reads it.</summary>
        private sealed class Owner : IWin32Window
        {
            /// <summary>
            /// Called on every read of Handle, so a test can record which thread a dialog read its
            /// owner from.
            /// </summary>
            private readonly Action _read;
            public Owner(Action read) { _read = read; }
            /// <summary>
            /// Zero means no real parent window, while the read is still recorded.
            /// </summary>
            public IntPtr Handle { get { _read(); return IntPtr.Zero; } }
        }

        /// <summary>
        /// Interlocked keeps ids unique even when flows run on other threads.
        /// </summary>
        private static long NextTid() { return Interlocked.Increment(ref _tid); }

        /// <summary>
        /// Posts to the flow's own UI thread through a control made on it: Mono's WinForms context posts to
        /// whichever thread first used WinForms in the process, which need not be this one.
        /// </summary>
        private sealed class UiThreadContext : SynchronizationContext
        {
            /// <summary>
            /// CreateControl forces the window handle on the constructing thread. BeginInvoke and
            /// Invoke need that handle, and they run their callback on the thread that made it.
            /// </summary>
            private readonly Control _marshal = new Control();
            public UiThreadContext() { _marshal.CreateControl(); }
            /// <summary>
            /// Continuations after await arrive here and are queued to the UI thread without
            /// blocking the caller.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { _marshal.BeginInvoke(d, new[] { state }); }
            public override void Send(SendOrPostCallback d, object state) { _marshal.Invoke(d, new[] { state }); }
            /// <summary>
            /// Returning the same instance means every copy still marshals through the one control.
            /// </summary>
            public override SynchronizationContext CreateCopy() { return this; }
        }

        /// <summary>Runs the flow on a UI thread with a message loop, as the till does, and waits for it.</summary>
        private static void RunUi(Func<Task> body)
        {
            Exception error = null;
            // With AutoInstall off, creating controls on the flow's thread does not replace
            // UiThreadContext with WinForms' own context. The setting is restored in finally, even
            // when the thread times out.
            bool autoInstall = WindowsFormsSynchronizationContext.AutoInstall;
            WindowsFormsSynchronizationContext.AutoInstall = false;
            try
            {
                var t = new Thread(() =>
                {
                    try
                    {
                        // The context is installed before body starts, so every await inside the
                        // flow resumes on this thread.
                        SynchronizationContext.SetSynchronizationContext(new UiThreadContext());
                        Task task = body();
                        // DoEvents pumps the queued BeginInvoke callbacks and dialog messages that
                        // the flow depends on. Blocking on the task instead would hang the thread,
                        // because its continuations need this same message loop.
                        while (!task.IsCompleted) { Application.DoEvents(); Thread.Sleep(5); }
                        // A failed or faulted flow throws here and is stored in error for the test
                        // thread to rethrow.
                        task.GetAwaiter().GetResult();
                    }
                    catch (Exception ex) { error = ex; }
                });
                // WinForms dialogs need a single-threaded apartment.
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
                Assert.True(t.Join(TimeSpan.FromMinutes(3)), "UI flow did not finish");
            }
            finally { WindowsFormsSynchronizationContext.AutoInstall = autoInstall; }
            // ExceptionDispatchInfo rethrows the flow's own exception, with its original stack
            // trace, on the test thread.
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>2 × 17,50 (KDV %1) + 65,00 (KDV %20) − 5,00 basket discount = 95,00.</summary>
        private static List<BARCODEDIMENSION> Basket()
        {
            // The discount line encodes its amount as quantity 5 times price −1, which gives the
            // −5.
            return new List<BARCODEDIMENSION>
            {
                new BARCODEDIMENSION { BARCODE = "8690000000101", NAME = "SÜT 1L", QUANTITY = 2, SALESPRICE = 17.5, KDV = 1 },
                new BARCODEDIMENSION { BARCODE = "8690000000202", NAME = "DETERJAN", QUANTITY = 1, SALESPRICE = 65, KDV = 20 },
                new BARCODEDIMENSION { BARCODE = "-İ", NAME = "İNDİRİM", QUANTITY = 5, SALESPRICE = -1 }
            };
        }

        private static List<PAYMENTHISTORY> Paid(long tid, byte type, double value)
        {
            return new List<PAYMENTHISTORY> { new PAYMENTHISTORY { TRANSACTIONID = tid, TYPE = type, VALUE = value } };
        }

        /// <summary>
        /// Passing no cloud server leaves both URLs empty, which is how the hub tests call it.
        /// Clearing the token cache keeps the next call from reusing a token issued by an earlier
        /// test's server.
        /// </summary>
        private static void UseToken(TokenCloudStandIn cloud, bool hub)
        {
            PosIntegrationConfig.Save(false, true, false, false, PosProviderKind.Token);
            PosPaymentSettings.Set("TOKEN_USE_INTEGRATION_HUB", hub ? "1" : "0");
            PosPaymentSettings.Set("TOKEN_HUB_COMPANY_NAME", "TrendPOS Test");
            PosPaymentSettings.Set("TOKEN_API_BASEURL", cloud?.BaseUrl ?? "");
            PosPaymentSettings.Set("TOKEN_AUTH_URL", cloud?.AuthUrl ?? "");
            PosPaymentSettings.Set("TOKEN_CLIENT_ID", "client");
            PosPaymentSettings.Set("TOKEN_CLIENT_SECRET", "secret");
            PosPaymentSettings.Set("TOKEN_TERMINAL_ID", "AV00000001");
            PosPaymentSettings.Set("TOKEN_FISCAL_MAP", "");
            TokenIntegrationHelper.ClearAccessTokenCache();
        }

        [Fact]
        public void Token_CloudCardSale_Booked_DeviceCancelNotBooked_RefundAndCariCollectionSent()
        {
            using (var cloud = new TokenCloudStandIn())
            {
                UseToken(cloud, hub: false);
                long tid = NextTid(), cancelled = NextTid();
                RunUi(async () =>
                {
                    // The returned string is the basket id that the cloud server keys its recorded
                    // baskets by.
                    string basket = await TokenIntegrationHelper.ProcessTokenPaymentAsync(Paid(tid, 1, 95), Basket(), 95);
                    JObject sent = cloud.Baskets[basket];
                    // Totals are sent in kuruş: 95 TL becomes 9500. Only two items are sent; the
                    // discount line is folded into the total rather than sent as an item.
                    Assert.Equal(9500, (long)sent["grossTotal"]);
                    Assert.Equal(new[] { 2, 4 }, sent["items"].Select(i => (int)i["sectionNo"]));   // %1 → kısım 2, %20 → kısım 4
                    Assert.Equal(PaymentTypeCodes.TokenPayCreditCard, (int)sent["paymentItems"][0]["type"]);
                    // A paid basket returns the transaction id, and the sale reference is saved
                    // for refund lookup.
                    Assert.Equal(tid, await TokenIntegrationHelper.AwaitPaymentAndRecordSaleAsync(null, tid, basket, true, 95));
                    Assert.Equal(basket, TokenSaleRefStore.GetForRefundLookup(tid).BasketId);

                    cloud.DeviceOutcome = "CANCELLED";
                    string second = await TokenIntegrationHelper.ProcessTokenPaymentAsync(Paid(cancelled, 1, 95), Basket(), 95);
                    // A cancel on the device returns null, sets the error text, and saves no
                    // reference.
                    Assert.Null(await TokenIntegrationHelper.AwaitPaymentAndRecordSaleAsync(null, cancelled, second, true, 95));
                    Assert.Equal("İptal Edildi.", TokenIntegrationHelper.LastBasketPostError);
                    Assert.Null(TokenSaleRefStore.GetForRefundLookup(cancelled));

                    cloud.DeviceOutcome = "COMPLETED";
                    Assert.True(await TokenIntegrationHelper.ProcessTokenRefundAsync(tid, Basket(), 95, true, true));
                    // The refund is the last basket posted. It is linked to the sale through
                    // relatedReceiptNo, which is the transaction id as text.
                    JObject refund = cloud.Baskets.Values.Last();
                    Assert.True((bool)refund["isRefund"]);
                    Assert.Equal(tid.ToString(), (string)refund["relatedReceiptNo"]);

                    string cari = await TokenIntegrationHelper.SendCurrentAccountPaymentAsync("ALİ VELİ", "", "", "GİRDİ", "MERKEZİ", 150, true, "", "1234567890", null, "42");
                    // The account collection goes out as document type 9002, with 150 TL sent as
                    // 15000.
                    Assert.Equal(9002, (int)cloud.Baskets[cari]["documentType"]);
                    Assert.Equal(15000, (long)cloud.Baskets[cari]["grossTotal"]);
                    Assert.NotNull(await TokenIntegrationHelper.AwaitPaymentAndRecordSaleAsync(null, NextTid(), cari, true, 150));
                });
            }
        }

        /// <summary>A split sale's pending cari collections: each one's wait dialog opens on the till's UI thread.</summary>
        [Fact]
        public void Token_PendingCariCollections_WaitDialogsOnUiThread()
        {
            using (var cloud = new TokenCloudStandIn())
            {
                UseToken(cloud, hub: false);
                RunUi(async () =>
                {
                    var ui = Thread.CurrentThread;
                    var onUi = new List<bool>();
                    // Each of the two pending collections opens a wait dialog that reads
                    // Owner.Handle. Each read records whether it ran on the flow's UI thread.
                    await TokenIntegrationHelper.SendPendingCariCollectionsAsTokenInfoReceiptsAsync(new Owner(() => onUi.Add(Thread.CurrentThread == ui)), 1, NextTid(),
                        new List<Tuple<int, double, string>> { Tuple.Create(1, 40.0, ""), Tuple.Create(1, 60.0, "") });
                    // A distinct result of exactly [true] proves that at least one read happened
                    // and that every read was on the UI thread.
                    Assert.Equal(new[] { true }, onUi.Distinct());
                });
            }
        }

        /// <summary>An unpaid or incomplete basket status keeps the basket open rather than reading as paid.</summary>
        [Fact]
        public void Token_Odeal_UnpaidOrIncompleteStatus_NotPaid()
        {
            // Both mapping methods are private static, so they are reached by reflection. Each
            // must map "UNPAID" and "INCOMPLETE" to "ACTIVE".
            var flags = BindingFlags.NonPublic | BindingFlags.Static;
            foreach (var status in new object[] { "UNPAID", "INCOMPLETE" })
            {
                Assert.Equal("ACTIVE", typeof(TokenIntegrationHelper).GetMethod("MapStatus", flags).Invoke(null, new[] { status }));
                Assert.Equal("ACTIVE", typeof(OdealIntegrationHelper).GetMethod("MapOdealStatusToken", flags).Invoke(null, new[] { status }));
            }
        }

        /// <summary>First run makes each store; a store file cut short (a crash mid-write) is kept, not replaced by the next sale's entry.</summary>
        [Fact]
        public void SaleRefStores_FirstRunSaves_CutShortFileKept()
        {
            // Deleting the store files first simulates a first run; deleting them in finally stops
            // later tests from reading this test's entries.
            var paths = new[] { "hugin_sale_refs_restaurant.json", "token_sale_refs_restaurant.json" }.Select(n => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, n)).ToList();
            paths.ForEach(File.Delete);
            try
            {
                long tid = NextTid();
                HuginSaleRefStore.Save(TokenRefScope.Restaurant, tid, new HuginSaleRefEntry { DocumentId = "D1" });
                TokenSaleRefStore.Save(TokenRefScope.Restaurant, tid, new TokenSaleRefEntry { BasketId = "B1" });
                Assert.Equal("D1", HuginSaleRefStore.Get(TokenRefScope.Restaurant, tid).DocumentId);
                Assert.Equal("B1", TokenSaleRefStore.Get(TokenRefScope.Restaurant, tid).BasketId);

                // Keeping only the first 20 characters leaves JSON that no longer parses, as a
                // write stopped partway would.
                var cut = paths.Select(p => File.ReadAllText(p).Substring(0, 20)).ToList();
                for (int i = 0; i < 2; i++) File.WriteAllText(paths[i], cut[i]);
                HuginSaleRefStore.Save(TokenRefScope.Restaurant, NextTid(), new HuginSaleRefEntry { DocumentId = "D2" });
                TokenSaleRefStore.Save(TokenRefScope.Restaurant, NextTid(), new TokenSaleRefEntry { BasketId = "B2" });
                // After one more save to each store, both files still hold exactly the cut-short
                // text.
                Assert.Equal(cut, paths.Select(File.ReadAllText));
            }
            finally { paths.ForEach(File.Delete); }
        }

        [Fact]
        public void Token_RejectedBasket_RateLimit_Unreachable_NothingBooked()
        {
            // With a 100 TL receipt limit, the 150 TL basket is rejected with the limit message
            // and the 95 TL basket goes through.
            using (var cloud = new TokenCloudStandIn { ReceiptLimitTl = 100 })
            {
                UseToken(cloud, hub: false);
                RunUi(async () =>
                {
                    Assert.Null(await TokenIntegrationHelper.ProcessTokenPaymentAsync(Paid(NextTid(), 1, 150), Basket(), 150));
                    Assert.Contains("Fiş limiti aşıldı", TokenIntegrationHelper.LastBasketPostError);

                    string basket = await TokenIntegrationHelper.ProcessTokenPaymentAsync(Paid(NextTid(), 0, 95), Basket(), 95);
                    cloud.RateLimitPolls = 1;
                    Assert.Equal("RATE_LIMITED", await TokenIntegrationHelper.PollTokenBasketAsync(basket));
                    int requests = cloud.Log.Count;
                    Assert.Equal("RATE_LIMITED", await TokenIntegrationHelper.PollTokenBasketAsync(basket));   // 45 s cool-down: no request
                    Assert.Equal(requests, cloud.Log.Count);
                    // Zeroing the private cool-down field ends the 45 s wait, so later polls in
                    // this or other tests do reach the server.
                    typeof(TokenIntegrationHelper).GetField("_pollCoolDownUntilTicks", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, 0L);

                    // Nothing listens on port 1, so posting the basket fails and the error reports
                    // the server unreachable.
                    PosPaymentSettings.Set("TOKEN_API_BASEURL", "http://127.0.0.1:1");
                    Assert.Null(await TokenIntegrationHelper.ProcessTokenPaymentAsync(Paid(NextTid(), 1, 95), Basket(), 95));
                    Assert.Contains("ulaşılamadı", TokenIntegrationHelper.LastBasketPostError);
                });
            }
        }

        [Fact]
        public void Token_UsbHubCashSale_DeviceReceiptKept_ScreenClosedRefused()
        {
            // Hub mode needs no cloud server, so both URLs stay empty.
            UseToken(null, hub: true);
            long tid = NextTid();
            try
            {
                RunUi(async () =>
                {
                    string basket = await TokenIntegrationHelper.ProcessTokenPaymentAsync(Paid(tid, 0, 95), Basket(), 95);
                    // Hub basket ids start with "HUB-". The saved reference is marked IsHub and
                    // holds the device's own receipt number.
                    Assert.StartsWith("HUB-", basket);
                    Assert.Equal(tid, await TokenIntegrationHelper.AwaitPaymentAndRecordSaleAsync(null, tid, basket, false, 95));
                    TokenSaleRefEntry saved = TokenSaleRefStore.GetForRefundLookup(tid);
                    Assert.True(saved.IsHub);
                    Assert.NotEqual(tid.ToString(), saved.ReceiptNo);        // ÖKC fiş no, separate from the TID
                    // Through the hub, VAT rate 20 maps to department 4.
                    Assert.Equal(4, TokenIntegrationHelper.FetchFiscalFromWireHubInteractive("TrendPOS Test").Map[20]);

                    // This variable makes the hub report that the sale screen is closed, so the
                    // next payment is refused with that message.
                    Environment.SetEnvironmentVariable("TOKENHUB_STANDIN_OUTCOME", "SCREEN_CLOSED");
                    Assert.Null(await TokenIntegrationHelper.ProcessTokenPaymentAsync(Paid(NextTid(), 0, 95), Basket(), 95));
                    Assert.Contains("satış ekranında değil", TokenIntegrationHelper.LastBasketPostError);
                });
            }
            finally
            {
                // The variable and the hub flag are reset even if the flow fails, so later Token
                // tests use the cloud path.
                Environment.SetEnvironmentVariable("TOKENHUB_STANDIN_OUTCOME", null);
                PosPaymentSettings.Set("TOKEN_USE_INTEGRATION_HUB", "0");
            }
        }

        [Fact]
        public void Hugin_CardSaleAfterPaperOut_Booked_DeclinedCardNotBooked_RefundVoided()
        {
            // The first document stops on PAPER_OUT. The sale completes only after the paper
            // button in the wait dialog has been pressed.
            using (var hugin = new HuginS1StandIn { DeviceOutcome = "PAPER_OUT" })
            {
                PosIntegrationConfig.Save(false, false, true, false, PosProviderKind.Hugin);
                PosPaymentSettings.Set("HUGIN_LINK_MODE", "WIFI");
                PosPaymentSettings.Set("HUGIN_BASEURL", hugin.BaseUrl);
                PosPaymentSettings.Set("HUGIN_SOFTWARE_ID", "1234567890");
                PosPaymentSettings.Set("HUGIN_HARDWARE_ID", "02:1A:2B:3C:4D:5E");
                PosPaymentSettings.Set("HUGIN_SERIAL_NO", hugin.SerialNo);
                long tid = NextTid();
                RunUi(async () =>
                {
                    // The cashier presses "Kağıt Takıldı — Tamam" once the paper button shows.
                    var clicker = new System.Windows.Forms.Timer { Interval = 100 };
                    // A WinForms timer ticks on the UI thread through the loop RunUi pumps. Each
                    // tick clicks any visible, enabled button whose text starts with "Kağıt" in
                    // any open HuginPaymentWaitDialog, standing in for the cashier.
                    clicker.Tick += (s, e) =>
                    {
                        foreach (var b in Application.OpenForms.OfType<HuginPaymentWaitDialog>().SelectMany(f => f.Controls.OfType<Button>()))
                            if (b.Visible && b.Enabled && b.Text.StartsWith("Kağıt")) b.PerformClick();
                    };
                    clicker.Start();
                    string doc = await HuginIntegrationHelper.ProcessHuginPaymentAsync(Paid(tid, 1, 95), Basket(), 95);
                    Assert.Equal(tid, await HuginIntegrationHelper.AwaitPaymentAndRecordSaleAsync(null, tid, doc, Paid(tid, 1, 95), Basket(), 95, true));
                    clicker.Stop();
                    // The completed document is CLOSED, and its device receipt number is what
                    // refund lookup returns for this transaction id.
                    Assert.Equal("CLOSED", (string)hugin.Documents[doc]["state"]);
                    Assert.Equal((string)hugin.Documents[doc]["receiptNo"], HuginSaleRefStore.GetForRefundLookup(tid).ReceiptNo);

                    hugin.DeviceOutcome = "CANCELLED";
                    long declined = NextTid();
                    string doc2 = await HuginIntegrationHelper.ProcessHuginPaymentAsync(Paid(declined, 1, 95), Basket(), 95);
                    Assert.Null(await HuginIntegrationHelper.AwaitPaymentAndRecordSaleAsync(null, declined, doc2, Paid(declined, 1, 95), Basket(), 95, true));
                    // A declined card returns null and books nothing; the error says the card
                    // operation was cancelled.
                    Assert.Contains("Kart işlemi iptal edildi", HuginIntegrationHelper.LastBasketPostError);

                    Assert.True(await HuginIntegrationHelper.ProcessHuginRefundAsync(tid, Basket(), 95, true, true));
                    // The refund voids the first sale's "eft" value on the device.
                    Assert.Equal((string)hugin.Documents[doc]["eft"], (string)hugin.Refunds.Last()["void"]);
                });
            }
        }

        [Fact]
        public void Odeal_CardSale_Booked_DeviceCancelNotBooked_PaymentCancelledOnReturn()
        {
            using (var odeal = new OdealApiStandIn())
            {
                PosIntegrationConfig.Save(true, false, false, false, PosProviderKind.Odeal);
                // The API base URL carries the /api/v1 path, while the callback base is the server
                // root.
                PosPaymentSettings.Set("ODEAL_BASEURL", odeal.BaseUrl + "/api/v1");
                PosPaymentSettings.Set("ODEAL_CALLBACK_BASEURL", odeal.BaseUrl);
                PosPaymentSettings.Set("ODEAL_SECRETKEY", odeal.SecretKey);
                PosPaymentSettings.Set("ODEAL_MERCHANTKEY", odeal.MerchantKey);
                PosPaymentSettings.Set("ODEAL_DEVICEKEY", odeal.DeviceKey);
                long tid = NextTid();
                RunUi(async () =>
                {
                    string rc = await OdealIntegrationHelper.ProcessOdealPaymentAsync(Paid(tid, 1, 95), Basket(), 95, OdealIntegrationHelper.ExternalDeviceKey);
                    // The basket's gross price is 95, in TL, not in kuruş.
                    Assert.Equal(95m, (decimal)odeal.Baskets[rc]["price"]["grossPrice"]);
                    // ShowDialog runs its own modal loop and returns once polling has reached a
                    // final result, which is then read from PollResult.
                    using (var wait = new OdealPaymentWaitDialog(rc, true, 95))
                    {
                        wait.ShowDialog();
                        Assert.Equal("COMPLETED", wait.PollResult);
                    }

                    odeal.DeviceOutcome = "CANCELLED";
                    string rc2 = await OdealIntegrationHelper.ProcessOdealPaymentAsync(Paid(NextTid(), 1, 95), Basket(), 95, OdealIntegrationHelper.ExternalDeviceKey);
                    using (var wait = new OdealPaymentWaitDialog(rc2, true, 95))
                    {
                        wait.ShowDialog();
                        Assert.Equal("CANCELLED", wait.PollResult);
                    }
                    // After a device cancel, the open basket is deleted.
                    Assert.True(await OdealIntegrationHelper.DeleteBasketAsync(rc2));

                    // GetRefCode(tid) yields the first sale's reference code. Only that payment
                    // ends up in the cancelled list; the cancelled basket is not in it.
                    Assert.True(await OdealIntegrationHelper.CancelPaymentAsync(OdealIntegrationHelper.PaxPhysicalId, OdealIntegrationHelper.GetRefCode(tid)));
                    Assert.Equal(new List<string> { rc }, odeal.CancelledPayments);
                });
            }
        }

        /// <summary>After «Anahtarları Gir» the key's age is read back, so the renewal warning can show.</summary>
        [Fact]
        public void Odeal_DeviceKeyUpdated_AgeReadBack()
        {
            // Marking the device key as updated now makes its age read back as under one hour.
            OdealIntegrationHelper.MarkDeviceKeyUpdatedNow();
            Assert.True(OdealIntegrationHelper.GetDeviceKeyAgeHours() < 1);
        }

        [Fact]
        public void Ingenico_CardSale_ReceiptBack_CariCollection_UnreachableDeviceRefused()
        {
            var device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            int port = ((IPEndPoint)device.LocalEndpoint).Port;
            PosIntegrationConfig.Save(false, false, false, true, PosProviderKind.Ingenico);
            var db = new DBOperations();
            db.UpdateSetting("INGENICO_IP", "127.0.0.1");
            db.UpdateSetting("INGENICO_PORT", port.ToString());
            RunUi(async () =>
            {
                // The returned receipt reference starts with "Z0001-F".
                Assert.StartsWith("Z0001-F", await IngenicoIntegrationHelper.ProcessIngenicoPaymentAsync(Paid(NextTid(), 1, 95), Basket(), 95));
                Assert.NotNull(await IngenicoIntegrationHelper.ProcessIngenicoCariCollectionAsync("ALİ VELİ", "1234567890", 150, true, "01-01-2025", "42"));

                device.Stop();
                Assert.Null(await IngenicoIntegrationHelper.ProcessIngenicoPaymentAsync(Paid(NextTid(), 1, 95), Basket(), 95));
                Assert.Contains("ECR bağlantısı", IngenicoIntegrationHelper.LastBasketPostError);
            });
        }

        /// <summary>
        /// No wait dialog opens here, so the test awaits the helpers directly instead of going
        /// through RunUi.
        /// </summary>
        [Fact]
        public async Task Settings_ConnectionTests_And_FiscalDepartments_ForEachDevice()
        {
            var device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            int port = ((IPEndPoint)device.LocalEndpoint).Port;
            using (var cloud = new TokenCloudStandIn())
            using (var hugin = new HuginS1StandIn())
            {
                UseToken(cloud, hub: false);
                // A wrong client secret fails authentication; the right one passes.
                Assert.False((await TokenIntegrationHelper.TestAuthenticateAsync(cloud.AuthUrl, "client", "wrong")).Ok);
                Assert.True((await TokenIntegrationHelper.TestAuthenticateAsync(cloud.AuthUrl, "client", "secret")).Ok);
                var fiscal = await TokenIntegrationHelper.FetchFiscalParametersInteractiveAsync(cloud.AuthUrl, "client", "secret", cloud.BaseUrl, "AV00000001");
                Assert.Equal(4, fiscal.Map[20]);
                // Fetching the fiscal parameters also caches the receipt limit, 12000 TL.
                Assert.Equal(12000d, TokenIntegrationHelper.GetCachedReceiptLimitTl().Value);

                var ing = await IngenicoIntegrationHelper.TestConnectionAsync("127.0.0.1", port, true);
                Assert.True(ing.Ok, ing.Detail);
                // VAT rate 10 maps to department index 3 in what FetchAndSaveDepartments saves.
                Assert.Equal(3, IngenicoIntegrationHelper.FetchAndSaveDepartments("127.0.0.1", port).VatToDeptIndex[10]);
                // Nothing listens on port 1, so the connection test reports failure.
                Assert.False((await IngenicoIntegrationHelper.TestConnectionAsync("127.0.0.1", 1, true)).Ok);

                PosPaymentSettings.Set("HUGIN_LINK_MODE", "WIFI");
                PosPaymentSettings.Set("HUGIN_BASEURL", hugin.BaseUrl);
                PosPaymentSettings.Set("HUGIN_SOFTWARE_ID", "1234567890");
                PosPaymentSettings.Set("HUGIN_HARDWARE_ID", "02:1A:2B:3C:4D:5E");
                // Pairing returns the serial number the device server reports and saves it.
                Assert.Equal(hugin.SerialNo, await HuginIntegrationHelper.PairAndSaveSerialAsync());
            }
            // The listener is stopped only after both servers have been disposed.
            device.Stop();
        }
    }
}
