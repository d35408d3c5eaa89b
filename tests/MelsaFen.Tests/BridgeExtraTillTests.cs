/*
 * Runs the extra-till setup end to end in one process. ExtraTillFixture starts a TCP gateway on a
 * free loopback port and attaches a bridge session for a random store. That session approves each
 * pair_request and sends each request through BridgeRequestRouter against the local database. The
 * fixture then pairs two clients over the LAN and logs them in as an Admin and a Kasiyer user.
 * BridgeExtraTillTests activates those configs so DataServiceFactory goes remote, or calls the
 * gateway API directly, then checks the rows on the main till's side. ShippedSecretTests repeats
 * attach, LAN pairing and a stock read in a separate AppDomain, calling
 * MobileGatewayHost.ProcessHttp without sockets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.DataAccess;
using MelsaFen.DesktopClient;
using MelsaFen.MobileBridge;
using MireVik;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelsaFen.Tests
{
    /// <summary>
    /// Main till: the gateway's TCP server on a free loopback port with the in-process bridge attached (approves
    /// pairing, answers requests through BridgeRequestRouter). Extra PC: paired over the LAN, logged in as admin and as cashier.
    /// </summary>
    public sealed class ExtraTillFixture : IDisposable
    {
        /// <summary>
        /// As a field initializer this runs before the constructor body, so the schema exists and
        /// the database path is set before the bridge is attached and users are added.
        /// </summary>
        public readonly FreshStockDatabase Db = new FreshStockDatabase();
        /// <summary>
        /// A random eight-hex suffix gives each fixture its own store id at the gateway.
        /// </summary>
        public readonly string Gateway, Store = "EK" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly DesktopClientConfig Admin, Cashier;
        private readonly TcpGatewayServer _server;
        private readonly EmbeddedGatewayBridgeSession _session;

        public ExtraTillFixture()
        {
            // Port 0 lets the OS pick a free port; the probe is stopped right away so
            // TcpGatewayServer can bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = new TcpGatewayServer(port);
            _server.Start();
            Gateway = "http://127.0.0.1:" + port;
            // The bridge must be attached before Pair, since the main-till side of pairing and
            // login is answered through this session's callback.
            _session = Attach(Store);
            var db = new DBOperations();
            // Both users go into the fixture database before pairing so the logins inside Pair can
            // succeed; every test user here has password 1234.
            db.AddUsers("ekadmin", HashHelper.passToHash("1234"), "Admin");
            db.AddUsers("ekkasa", HashHelper.passToHash("1234"), "Kasiyer");
            Admin = Pair(Store, "ekadmin");
            Cashier = Pair(Store, "ekkasa");
        }

        /// <summary>
        /// Registers PC1 for the store with a V10 signature over store, machine name and an ISO
        /// timestamp. The callback replies to each pair_request with an approved pair_response
        /// carrying the same requestId. It passes each request message to BridgeRequestRouter with
        /// the store context and ignores any other message type.
        /// </summary>
        internal static EmbeddedGatewayBridgeSession Attach(string store, string market = "EK Market", bool shipped = false)
        {
            // Same secret as MireVikTests sets, so the gateway's check agrees whichever class starts first; shipped:
            // the App.config's, handed over by EmbeddedMobileGateway and signed with as CloudBridgeService does.
            var secret = shipped ? CloudBridgeConfig.Load().RegisterSecret : "mirevik-test-secret";
            if (shipped) EmbeddedMobileGateway.EnsureStarted();
            else Environment.SetEnvironmentVariable("TRENDPOS_BRIDGE_SECRET", secret);
            var ctx = BridgeStoreContext.Load("", false);
            // The time is cut to whole seconds first, so the Unix value and the ISO string built
            // from it name the same instant that the signature covers.
            long unix = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            string iso = DateTimeOffset.FromUnixTimeSeconds(unix).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
            // Declared before Connect so the callback closure can reply through the same session
            // object once Connect has returned it.
            EmbeddedGatewayBridgeSession session = null;
            session = EmbeddedGatewayBridge.Connect(store, "PC1", iso, unix,
                BridgeCrypto.ComputeRegisterSignatureV10(secret, store, "PC1", iso), msg =>
                {
                    var m = JObject.Parse(msg);
                    if ((string)m["type"] == "pair_request")
                        session.SendAsync(new JObject { ["type"] = "pair_response", ["requestId"] = m["requestId"], ["approved"] = true }.ToString());
                    else if ((string)m["type"] == "request")
                        session.SendAsync(BridgeRequestRouter.Handle(m, ctx).ToString());
                }, market);
            return session;
        }

        /// <summary>LAN pairing as DesktopClientPairHelper does it, then the user's login (null: device only).</summary>
        public DesktopClientConfig Pair(string store, string user)
        {
            DesktopClientConfig cfg;
            if (store == Store) // the program's own LAN pairing: the store comes from the gateway's /health
                cfg = DesktopClientPairHelper.PairLanAsync("127.0.0.1", new Uri(Gateway).Port, null).Result;
            else
            {
                // For a store other than the fixture's own, the pair call is made directly with a
                // fresh random device id and an explicit store id. The config is then filled from
                // the response's storeId and deviceToken.
                var deviceId = Guid.NewGuid().ToString("N");
                var body = new DesktopClientApi(null).PairLanAsync(Gateway + "/api/v1/", deviceId, "Ek PC", store).Result;
                cfg = new DesktopClientConfig
                {
                    Enabled = true, ApiBaseUrl = Gateway + "/api/v1/", StoreId = (string)body["storeId"], DeviceId = deviceId,
                    DeviceToken = (string)body["deviceToken"], RemoteSdfUncPath = "remote-api"
                };
            }
            // A null user leaves the config with the device token only; otherwise the token from a
            // login with password 1234 becomes UserBearerToken.
            if (user != null)
                cfg.UserBearerToken = (string)new DesktopClientApi(cfg).LoginAsync(user, "1234").Result["token"];
            return cfg;
        }

        /// <summary>
        /// Tears down in reverse order of setup: bridge session, then gateway server, then the
        /// database and its environment overrides.
        /// </summary>
        public void Dispose()
        {
            _session.Dispose();
            _server.Stop();
            Db.Dispose();
        }
    }

    /// <summary>
    /// Sharing the StockDatabase collection with the database tests keeps xUnit from running them
    /// in parallel, as they all use the process-wide database path.
    /// </summary>
    [Collection("StockDatabase")]
    public class BridgeExtraTillTests : IClassFixture<ExtraTillFixture>
    {
        private readonly ExtraTillFixture _f;
        /// <summary>
        /// Outside DesktopClientRuntime.Activate this works on the fixture database directly;
        /// inside it, reads such as GetProduct go over HTTP to the main till.
        /// </summary>
        private readonly DBOperations _db = new DBOperations();

        public BridgeExtraTillTests(ExtraTillFixture f) { _f = f; }

        /// <summary>
        /// Each call tags the catalog rows with EK plus the barcode, so the brand created here is
        /// MARKAEK followed by the barcode. The buying price is 4.
        /// </summary>
        private string Product(string barcode, double qty, double price)
        {
            var c = _db.Catalog("EK" + barcode);
            _db.AddBarcodeDimension(barcode, "URUN " + barcode, c[0], c[1], c[2], c[3], qty, price, 4, 10, false, 5, 0, 0, 0, 0);
            return barcode;
        }

        /// <summary>
        /// Unwraps one level of AggregateException from Wait or Result, so the assertion sees the
        /// inner exception and its message. Any exception type passes; no exception fails the test.
        /// </summary>
        private static Exception Fails(Action a) => Assert.ThrowsAny<Exception>(() =>
        {
            try { a(); } catch (AggregateException ex) { throw ex.InnerException; }
        });

        /// <summary>A default cashier's sale on the extra PC: scan and quick sale, id from the main till, lines and payments committed there at its prices, stock down.</summary>
        [Fact]
        public void SaleThroughRemoteDataService_CommittedOnMainTill()
        {
            // Stock 10 at 12.5; the sale of 2 below should leave 8.
            var bc = Product("8691000000010", 10, 12.5);
            _db.AddQuickSalesProductLocal(bc, 1);
            // From here DataServiceFactory resolves to the remote service with the cashier's
            // token. Clear in finally restores local mode even when an assertion fails, so later
            // tests in the collection see the local database.
            DesktopClientRuntime.Activate(_f.Cashier);
            long tid;
            try
            {
                Assert.True(DataServiceFactory.UseRemote);
                var remote = Assert.IsType<RemoteApiDataService>(DataServiceFactory.Current);
                Assert.Equal(12.5, _db.GetProduct(bc).SALESPRICE); // DBOperations → HTTP → main till
                Assert.Contains(remote.GetQuickSalesProducts(), p => p.BARCODE == bc);
                // The transaction id is issued by the main till over the bridge, and the sale rows
                // below are keyed by it.
                tid = remote.NewTransactionId();
                remote.CommitSale(
                    new List<SALESFACT> { new SALESFACT { TRANSACTIONID = tid, BARCODE = bc, QUANTITY = 2, SALESPRICE = 12.5, BUYINGPRICE = 4, KDV = 10, TIMESTAMP = DateTime.Now } },
                    new List<PAYMENTHISTORY> { new PAYMENTHISTORY { TRANSACTIONID = tid, TYPE = 0, VALUE = 25 } });
            }
            finally
            {
                DesktopClientRuntime.Clear();
            }
            // Read after Clear, straight from the database the bridge wrote to: 10 − 2 = 8 in
            // stock, one line at 12.5 and one payment of 2 × 12.5 = 25.
            using (var e = new StockDatabaseEntities())
            {
                Assert.Equal(8, e.BARCODEDIMENSION.Single(b => b.BARCODE == bc).QUANTITY);
                Assert.Equal(12.5, e.SALESFACT.Single(s => s.TRANSACTIONID == tid).SALESPRICE);
                Assert.Equal(25, e.PAYMENTHISTORY.Single(p => p.TRANSACTIONID == tid).VALUE);
            }
        }

        /// <summary>Remote mode with the main till's bridge gone: the gateway's message reaches the extra PC.</summary>
        [Fact]
        public void MainTillOffline_GivesGatewayMessage()
        {
            // A second store with its own bridge session is paired without a user, then its
            // session is disposed so the gateway has no main till for that store.
            var store = "EK" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var session = ExtraTillFixture.Attach(store);
            var cfg = _f.Pair(store, null);
            session.Dispose();
            DesktopClientRuntime.Activate(cfg);
            try
            {
                // The text comes from the gateway; the test only checks that the client carries it
                // through in the exception message.
                Assert.Contains("Mağaza bilgisayarına ulaşılamıyor", Fails(() => DataServiceFactory.Current.NewTransactionId()).Message);
            }
            finally
            {
                DesktopClientRuntime.Clear();
            }
        }

        /// <summary>
        /// Passes when some entry of the items array has the given key equal to value; the whole
        /// JSON is the failure message.
        /// </summary>
        private static void Has(JObject list, string key, string value) =>
            Assert.True(list["items"].Any(j => (string)j[key] == value), list.ToString());

        [Fact]
        public void AccountsCatalogUsersReportsSettings_FromClient_CashierRefused()
        {
            var admin = new DesktopClientApi(_f.Admin);
            var cashier = new DesktopClientApi(_f.Cashier);
            // The admin creates a customer account and finds it by name search; Single requires
            // exactly one match.
            admin.PostUserAsync("cari", new { type = 1, name = "EK MUSTERI", phone = "5551112233" }).Wait();
            var acc = admin.GetAsync("cari?search=EK MUSTERI").Result["items"].Single();
            admin.PostUserAsync("cari/hareket", new { AccountId = (int)acc["id"], Type = 1, Price = 40.0, Note = "ek" }).Wait();
            // The movement of 40 posted above is the account's only one, so its price reads back
            // as 40.
            Assert.Equal(40, (double)admin.GetAsync("cari/hareket/" + acc["id"]).Result["items"].Single()["price"]);

            var bc = Product("8691000000027", 1, 1);
            admin.PostUserAsync("birimler", new { name = "EK KOLI" }).Wait();
            Has(admin.GetAsync("markalar").Result, "name", "MARKAEK" + bc); // markalar: only brands with products
            Has(admin.GetAsync("birimler").Result, "name", "EK KOLI");
            Has(admin.GetAsync("users").Result, "username", "ekkasa");
            Assert.NotNull(admin.GetAsync("satislar?baslangic=2000-01-01&bitis=2100-01-01").Result["items"]);
            Assert.NotNull(admin.GetAsync("invoices").Result["items"]);

            // A setting written by the admin is visible to the cashier through the pos settings
            // read, while the cashier's writes below are refused.
            admin.PutUserAsync("ayarlar/PRINTTITLE", new { value = "EK BASLIK" }).Wait();
            Assert.Equal("EK BASLIK", (string)cashier.GetAsync("ayarlar/pos").Result["settings"]["PRINTTITLE"]);

            // Cashier writes to users and to brand deletion fail, with 403 in the message that
            // Fails unwraps.
            Assert.Contains("403", Fails(() => cashier.PostUserAsync("users", new { username = "ekx", password = "1" }).Wait()).Message);
            Assert.Contains("403", Fails(() => cashier.PostUserAsync("markalar/delete/1", null).Wait()).Message);
        }

        /// <summary>Online yazarkasa: the main till queues a fiscal job for an online extra PC, which claims and completes it.</summary>
        [Fact]
        public void FiscalJob_QueuedClaimedCompleted()
        {
            var pc = new DesktopClientApi(_f.Admin);
            var dev = _f.Admin.DeviceId;
            // The session call reports the admin's device as Online, the state in which the main
            // till queues fiscal jobs for it.
            Assert.Equal("Online", (string)pc.PostUserAsync("ek-kasa/session", new { deviceName = "Ek PC" }).Result["offlineState"]);
            // Enqueued directly in the main till's store for this device id; Value unwraps the
            // returned id.
            long jobId = EkKasaFiscalStore.EnqueueJob(dev, 1, "Sale", 77, 25, false, "{\"total\":25}").Value;

            var job = pc.PostUserAsync("ek-kasa/jobs/claim", new { }).Result["job"];
            // The id is read under three key casings, so the check holds whichever casing the job
            // JSON uses.
            Assert.Equal(jobId, (long)(job["ID"] ?? job["Id"] ?? job["id"]));
            // A second claim gets a JSON null job: a claimed job is not handed out again.
            Assert.Equal(JTokenType.Null, pc.PostUserAsync("ek-kasa/jobs/claim", new { }).Result["job"].Type);
            Assert.True((bool)pc.PostUserAsync("ek-kasa/jobs/complete", new { jobId, success = true, resultJson = "{\"z\":1}" }).Result["ok"]);
            // Completing the same job a second time returns ok false.
            Assert.False((bool)pc.PostUserAsync("ek-kasa/jobs/complete", new { jobId, success = true }).Result["ok"]);
        }
    }

    /// <summary>
    /// DisableParallelization keeps this collection from running alongside any other, since the
    /// secret and the embedded gateway are process-wide.
    /// </summary>
    [CollectionDefinition("Shipped secret", DisableParallelization = true)]
    public class ShippedSecretCollection { }

    /// <summary>
    /// Alone, as the gateway's secret is process-wide (MireVikTests sets its own), and in a fresh domain: under Mono the
    /// first System.Web.HttpUtility call (the payment stand-ins') swaps in the web configuration, and App.config reads come back empty.
    /// </summary>
    [Collection("Shipped secret")]
    public class ShippedSecretTests
    {
        [Fact]
        public void ShippedSecret_BridgeAttachesToEmbeddedGateway_PhonePairsOverLanReadsStock()
        {
            // DoCallBack runs the static scenario inside the new domain with the current domain's
            // setup, so it gets its own statics and configuration state.
            AppDomain.CreateDomain("shipped-secret", null, AppDomain.CurrentDomain.SetupInformation).DoCallBack(ShippedSecretScenario);
        }

        private static void ShippedSecretScenario()
        {
            // Its own fresh database inside the new domain, with one product priced 7 for sale and
            // an Admin user.
            using (new FreshStockDatabase())
            {
                var db = new DBOperations();
                var c = db.Catalog("J1");
                db.AddBarcodeDimension("8691000000034", "URUN J1", c[0], c[1], c[2], c[3], 3, 7, 4, 10, false, 5, 0, 0, 0, 0);
                db.AddUsers("j1admin", HashHelper.passToHash("1234"), "Admin");
                var store = "J1" + Guid.NewGuid().ToString("N").Substring(0, 8);
                // shipped: true takes the secret from CloudBridgeConfig and starts the embedded
                // gateway; the session ends before the database is disposed.
                using (ExtraTillFixture.Attach(store, shipped: true))
                {
                    // Feeds a request straight into ProcessHttp as if from a LAN address. A null
                    // body makes it a GET, and any other body a POST with that body as JSON. The
                    // bearer token goes into the Authorization header, and the response body is
                    // returned as a JObject.
                    Func<string, object, string, JObject> http = (path, body, bearer) => JObject.FromObject(MobileGatewayHost.ProcessHttp(new GatewayHttpRequest
                    {
                        Method = body == null ? "GET" : "POST", Path = "/api/v1/" + path, Query = "", RemoteIp = "192.168.50.7",
                        Body = JObject.FromObject(body ?? new { }), Headers = new Dictionary<string, string> { ["Authorization"] = "Bearer " + bearer }
                    }).Body);
                    // Runs three steps in order. LAN pairing yields a device token, and login with
                    // that token yields a user token. The barcode stock read with the user token
                    // returns the sales price 7 set above.
                    var device = (string)http("pair/lan", new { deviceId = "j1tel", deviceName = "Telefon", storeId = store }, "")["deviceToken"];
                    var user = (string)http("stores/" + store + "/api/login", new { username = "j1admin", password = "1234" }, device)["token"];
                    Assert.Equal(7, (double)http("stores/" + store + "/api/stok/barkod/8691000000034", null, user)["salesPrice"]);
                }
            }
        }
    }
}
