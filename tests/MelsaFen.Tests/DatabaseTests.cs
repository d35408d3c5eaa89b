/*
 * Tests the stock database layer against a freshly created SQL CE file. FreshStockDatabase makes a
 * temp folder, points XDG_DATA_HOME and the remote database path at it and runs the schema script;
 * Dispose restores those settings. TestData adds tagged catalog rows and users for these tests and
 * the bridge tests. DatabaseTests checks products, sales and cancellation, settings, users,
 * accounts, purchase invoices, CSV import, year-end reset, backup and EF against raw SQL. Each
 * test class shares one database, so each test uses its own tag and barcode prefix to keep its
 * rows apart.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.DataAccess;
using MelsaFen.Props;
using MelsaFen.utils;
using Xunit;

namespace MelsaFen.Tests
{
    /// <summary>A fresh StockDatabase.sdf made by the schema script in a temp folder (payment/pos json files too).</summary>
    public sealed class FreshStockDatabase : IDisposable
    {
        /// <summary>
        /// A new temp folder per instance gives each fixture an empty database; Dispose does not
        /// remove it.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "melsafen-db-" + Guid.NewGuid().ToString("N"));
        public readonly bool Created;
        /// <summary>
        /// The previous XDG_DATA_HOME, null included, is captured so Dispose can put it back.
        /// </summary>
        private readonly string _dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public FreshStockDatabase()
        {
            Directory.CreateDirectory(Dir);
            // The environment variable and the database path are set before EnsureCreated, so the
            // schema script and the payment and pos json files land in this folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Dir);
            FileProps.SetRemoteDatabasePath(Path.Combine(Dir, FileProps.DbName));
            // True when the file was made by this call; a second call on the same path returns
            // false, which the first test checks.
            Created = StockDatabaseSchema.EnsureCreated();
        }

        public void Dispose()
        {
            FileProps.ClearRemoteDatabasePath();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
        }
    }

    /// <summary>Catalog rows and users the tests share.</summary>
    public static class TestData
    {
        /// <summary>Category, subcategory (default: ALT+tag), brand and unit as the catalog dialogs add them; returns their ids.</summary>
        public static int[] Catalog(this DBOperations db, string tag, string sub = null)
        {
            // Names follow the tag: tag 7 gives KAT7, ALT7, MARKA7 and BIRIM7. Ids are read back
            // by name and returned as category, subcategory, brand, unit, the order
            // AddBarcodeDimension takes them.
            sub = sub ?? "ALT" + tag;
            db.AddCategory("KAT" + tag);
            int cat = db.GetCategoryID("KAT" + tag);
            db.AddSubCat(sub, cat);
            db.AddBrand("MARKA" + tag);
            db.AddUnit("BIRIM" + tag);
            return new[] { cat, db.GetSubCategoryID(sub), db.GetBrandID("MARKA" + tag), db.GetUnitID("BIRIM" + tag) };
        }

        /// <summary>A user with password 1234; returns its id.</summary>
        public static int User(this DBOperations db, string name, string status = "Kasiyer")
        {
            db.AddUsers(name, HashHelper.passToHash("1234"), status);
            // The id is read back by logging in with the same hash; Single expects exactly one
            // matching user.
            return db.Login(name, HashHelper.passToHash("1234")).Single().ID;
        }
    }

    [Collection("StockDatabase")]
    public class DatabaseTests : IClassFixture<FreshStockDatabase>
    {
        private readonly FreshStockDatabase _fx;
        private readonly DBOperations _db = new DBOperations();

        public DatabaseTests(FreshStockDatabase fx)
        {
            _fx = fx;
        }

        private int[] Catalog(string tag) => _db.Catalog(tag);

        private string Product(string barcode, int[] c, double qty, double sales, double buying)
        {
            _db.AddBarcodeDimension(barcode, "urun " + barcode, c[0], c[1], c[2], c[3], qty, sales, buying, 10, false, 5, 0, 0, 0, 0);
            return barcode;
        }

        private int User(string name) => _db.User(name);

        [Fact]
        public void FirstStartCreatesTheFile_SecondStartKeepsTheData()
        {
            // Created comes from the fixture's first EnsureCreated; the second call here must find
            // the file and keep the setting written just before.
            Assert.True(_fx.Created);
            _db.UpdateSetting("KALICI_AYAR", "kalir");
            Assert.False(StockDatabaseSchema.EnsureCreated());
            Assert.Equal("kalir", new DBOperations().GetSetting("KALICI_AYAR"));
        }

        [Fact]
        public void Product_AddFindEditSoftDeleteAndFilter()
        {
            var c = Catalog("2");
            Product("869000200001", c, 10, 12, 8);
            var p = _db.GetProduct("869000200001");
            // The name is stored upper-cased: "urun 869000200001" reads back as "URUN
            // 869000200001".
            Assert.Equal("URUN 869000200001", p.NAME);
            Assert.Equal(c[2], p.BRANDID);

            Assert.True(_db.UpdateBarcodeDimension("869000200001", "869000200001", "SUT 1L", c[0], c[1], c[2], c[3],
                10, 14.5, 8, 10, false, 5, 0, 0, 0, 0));
            Assert.Equal(14.5, _db.GetProduct("869000200001").SALESPRICE);

            // The search text "sut" finds the stored "SUT 1L" regardless of case. With 11 in place
            // of 5 in the same filter position, or with the first flag true, the product no longer
            // matches.
            var hit = _db.GetAllProducts(null, "sut", c[0], c[1], c[3], c[2], 5, 20, -1, -1, -1, -1, false, false);
            Assert.Equal("SUT 1L", hit.Single().NAME);
            Assert.Empty(_db.GetAllProducts(null, null, c[0], -1, -1, -1, 11, -1, -1, -1, -1, -1, false, false));
            Assert.Empty(_db.GetAllProducts(null, null, c[0], -1, -1, -1, -1, -1, -1, -1, -1, -1, true, false));

            // Removal is soft: GetProduct no longer finds the barcode, GetDeletedProduct still
            // returns it with DELETED set, and listings skip it.
            _db.RemoveBarcodeDimension("869000200001");
            Assert.Null(_db.GetProduct("869000200001"));
            Assert.True(_db.GetDeletedProduct("869000200001").DELETED);
            Assert.Empty(_db.GetAllProducts(null, null, c[0], -1, -1, -1, -1, -1, -1, -1, -1, -1, false, false));
        }

        [Fact]
        public void SaleOfTwoLinesWithCashAndCard_ThenCancelRestoresStock()
        {
            var c = Catalog("3");
            Product("869000300001", c, 10, 5, 3);
            Product("869000300002", c, 4, 20, 15);
            // activeUser is static, so the sale below is recorded under this user and later code
            // sees whatever was set last.
            DBOperations.activeUser = User("satisci3");
            long tid = _db.NewTransactionId();
            var now = DateTime.Now;
            _db.AddSalesfactList(new List<SALESFACT>
            {
                new SALESFACT { TRANSACTIONID = tid, BARCODE = "869000300001", TIMESTAMP = now, QUANTITY = 2, SALESPRICE = 5, BUYINGPRICE = 3, KDV = 10 },
                new SALESFACT { TRANSACTIONID = tid, BARCODE = "869000300002", TIMESTAMP = now, QUANTITY = 1, SALESPRICE = 20, BUYINGPRICE = 15, KDV = 10 }
            }, new List<PAYMENTHISTORY>
            {
                new PAYMENTHISTORY { TRANSACTIONID = tid, TYPE = 0, VALUE = 10 },
                new PAYMENTHISTORY { TRANSACTIONID = tid, TYPE = 1, VALUE = 20 }
            });

            using (var ef = new StockDatabaseEntities())
                Assert.Equal(2, ef.SALESFACT.Count(x => x.TRANSACTIONID == tid));
            // Each line lowers its product's stock by its quantity: 10 − 2 = 8 and 4 − 1 = 3. The
            // payments of 10 and 20 cover 2 × 5 + 20 = 30.
            Assert.Equal(8, _db.GetProduct("869000300001").QUANTITY);
            Assert.Equal(3, _db.GetProduct("869000300002").QUANTITY);
            Assert.Equal(new[] { 10.0, 20.0 }, _db.GetPaymentHistory(tid).OrderBy(x => x.TYPE).Select(x => x.VALUE));
            // Once the sale is stored, the next id is tid + 1.
            Assert.Equal(tid + 1, _db.NewTransactionId());

            // Cancelling moves both lines to DELETEDSALESFACT, removes the sale and payment rows
            // and adds the quantities back to 10 and 4. A second cancel of the same id returns
            // false.
            Assert.True(_db.DeleteSalesTransaction(tid, out string err), err);
            using (var ef = new StockDatabaseEntities())
            {
                Assert.Equal(2, ef.DELETEDSALESFACT.Count(x => x.TRANSACTIONID == tid));
                Assert.False(ef.SALESFACT.Any(x => x.TRANSACTIONID == tid));
                Assert.False(ef.PAYMENTHISTORY.Any(x => x.TRANSACTIONID == tid));
            }
            Assert.Equal(10, _db.GetProduct("869000300001").QUANTITY);
            Assert.Equal(4, _db.GetProduct("869000300002").QUANTITY);
            Assert.False(_db.DeleteSalesTransaction(tid, out err));
        }

        [Fact]
        public void Settings_StoreCaseInsensitiveDelete_PaymentKeysGoToPosPaymentSettings()
        {
            // A 207-character value ("MARKET " plus 200) is stored as 150 characters. Keys match
            // without regard to case for get and delete, and a missing key reads as an empty
            // string.
            _db.UpdateSetting("PRINTTITLE", "MARKET " + new string('x', 200));
            Assert.Equal(150, _db.GetSetting("printtitle").Length);
            _db.DeleteSetting("PrintTitle");
            Assert.Equal("", _db.GetSetting("PRINTTITLE"));

            // POS_PRIMARY is routed to PosPaymentSettings: GetSetting reads it back from there and
            // the local settings table stays empty for it.
            _db.UpdateSetting("POS_PRIMARY", "HUGIN");
            Assert.Equal("HUGIN", _db.GetSetting("POS_PRIMARY"));
            Assert.Equal("HUGIN", PosPaymentSettings.Get("POS_PRIMARY"));
            Assert.Equal("", _db.GetSettingLocal("POS_PRIMARY"));
        }

        [Fact]
        public void Users_LoginWithHash_WrongPasswordRefused_UserWithSalesNotDeleted()
        {
            int seller = User("kasiyer5");
            // A wrong hash finds no user, while " KASIYER5 " with the right hash finds kasiyer5,
            // so the name is trimmed and matched without regard to case.
            Assert.Empty(_db.Login("kasiyer5", HashHelper.passToHash("yanlis")));
            Assert.Single(_db.Login(" KASIYER5 ", HashHelper.passToHash("1234")));

            var c = Catalog("5");
            Product("869000500001", c, 5, 5, 3);
            DBOperations.activeUser = seller;
            _db.AddSalesfactList(new List<SALESFACT>
            {
                new SALESFACT { TRANSACTIONID = _db.NewTransactionId(), BARCODE = "869000500001", TIMESTAMP = DateTime.Now, QUANTITY = 1, SALESPRICE = 5, BUYINGPRICE = 3, KDV = 10 }
            }, new List<PAYMENTHISTORY>());
            // A user with a recorded sale cannot be deleted; a user with none can, and can no
            // longer log in.
            Assert.False(_db.DeleteUser("kasiyer5"));

            User("bos5");
            Assert.True(_db.DeleteUser("bos5"));
            Assert.Empty(_db.Login("bos5", HashHelper.passToHash("1234")));
        }

        [Fact]
        public void CustomerAccount_DebtAndCollection_BalanceReport()
        {
            Assert.True(_db.AddAccount(1, "ACME GIDA", "Ali", "5551112233", "", "Cad. 1", "IZMIR", "KONAK", "KONAK", "1234567890", "a@b.c", 1000, 1, out string msg), msg);
            int id = _db.GetAccounts(-1, "ACME GIDA", -1, null).Single().ID;
            _db.AddAccountHistory(id, DateTime.Now, 1, 0, 100, "veresiye", -1, -1);
            _db.AddAccountHistory(id, DateTime.Now, 2, 0, -30, "tahsilat", -1, -1);

            // The balance sums the history values: 100 + (−30) = 70, and the report search "acme"
            // finds the account regardless of case.
            var row = _db.GetAccountsReport(-1, "acme", -1, "", -1).Single();
            Assert.Equal(70, row.ACCOUNTHISTORYPRICE);
            Assert.Equal(2, _db.GetAccountHistory(id, -1).Count);
            // A 101-character name is refused and AddAccount returns false.
            Assert.False(_db.AddAccount(1, new string('A', 101), "", "", "", "", "", "", "", "", "", 0, 1, out msg));
        }

        [Fact]
        public void PurchaseInvoice_RaisesStockAndBuyingPrice_DeleteRevertsStock()
        {
            var c = Catalog("7");
            Product("869000700001", c, 5, 10, 7);
            Product("869000700002", c, 0, 4, 2);
            Assert.True(_db.AddAccount(2, "TEDARIK 7", "", "", "", "", "", "", "", "", "", 0, 1, out string msg), msg);
            int acc = _db.GetAccounts(-1, "TEDARIK 7", -1, null).Single().ID;

            // Each line adds its quantity to stock and sets the buying price: 5 + 10 = 15 at
            // buying 8, and 0 + 6 = 6 at 2.5.
            int inv = _db.AddInvoices("F7-001", acc, DateTime.Now, "A", null, null, 0, 0, null, null, 0);
            foreach (var line in new[] { Tuple.Create("869000700001", 10.0, 8.0), Tuple.Create("869000700002", 6.0, 2.5) })
            {
                _db.AddInvoiceDetails(inv, line.Item1, line.Item2, line.Item3, 0, 0, c[3], DateTime.Now);
                _db.UpdateBarcodeBuyingSalesPriceAndQuantity(line.Item1, line.Item3, null, line.Item2, 10);
            }
            Assert.Equal(15, _db.GetProduct("869000700001").QUANTITY);
            Assert.Equal(8, _db.GetProduct("869000700001").BUYINGPRICE);
            Assert.Equal(2, _db.GetInvoiceDetails(inv).Count);

            // The stock revert runs before the details are deleted; afterwards stock is back at 5
            // and 0 and no details remain.
            _db.RevertInvoiceStock(inv);
            _db.DeleteInvoiceDetails(inv);
            Assert.Equal(5, _db.GetProduct("869000700001").QUANTITY);
            Assert.Equal(0, _db.GetProduct("869000700002").QUANTITY);
            Assert.Empty(_db.GetInvoiceDetails(inv));
        }

        [Fact]
        public void CsvImport_ProductsAsUploadFileBuildsThem_ReadBackWithUnitAdet()
        {
            // UploadFile.uploadProduct: every row of the file gets category, subcategory, brand and unit 1.
            _db.uploadBarcode(new List<BARCODEDIMENSION> { new BARCODEDIMENSION { BARCODE = "869000900001", PRODUCTCODE = "0", NAME = "CSV URUN",
                CATID = 1, SUBCATID = 1, BRANDID = 1, UNITID = 1, QUANTITY = 3, SALESPRICE = 10, BUYINGPRICE = 8, CRITICALSTOCK = 10 } });
            // Unit id 1 in the fresh schema reads back with the name ADET.
            Assert.Equal("ADET", _db.GetAllProducts("869000900001").Single().UNITDIMENSION.NAME);
        }

        [Fact]
        public void YearEndTransfer_HistoryUpToCutOffDeleted_LaterKept_CompanyReadable()
        {
            using (var ef = new StockDatabaseEntities()) { ef.COMPANY.Add(new COMPANY { ID = "FIRMA10", COMPANYNAME = "MARKET 10", REGISTRATIONDATE = DateTime.Now }); ef.SaveChanges(); }
            Assert.True(_db.AddAccount(1, "DEVIR 10", "", "", "", "", "", "", "", "", "", 0, 1, out string msg), msg);
            int id = _db.GetAccounts(-1, "DEVIR 10", -1, null).Single().ID;
            // One entry falls a day before the cut-off passed to resetDatabase and one a few days
            // after; only the later one survives the reset.
            _db.AddAccountHistory(id, new DateTime(2025, 12, 30, 18, 0, 0), 1, 0, 100, "eski", -1, -1);
            _db.AddAccountHistory(id, new DateTime(2026, 1, 2, 9, 0, 0), 1, 0, 40, "yeni", -1, -1);

            _db.resetDatabase(new DateTime(2025, 12, 31), false, false);
            Assert.Equal("yeni", _db.GetAccountHistory(id, -1).Single().NOTE);
            // After the reset a single company row remains, and it is not the one added above.
            Assert.Equal("FENRIRA", _db.GetAllCompany().Single().COMPANYNAME);
        }

        [Fact]
        public void ComputerBackup_RightAfterASale_CopyHoldsTheSale()
        {
            Product("869001100001", Catalog("11"), 5, 5, 3);
            long tid = _db.NewTransactionId();
            using (var elsewhere = new SqlCeConnection(FileProps.ConnString))
            {
                elsewhere.Open();   // the database is open elsewhere in the running program (another screen, the bridge)
                _db.AddSalesfactList(new List<SALESFACT> { new SALESFACT { TRANSACTIONID = tid, BARCODE = "869001100001", TIMESTAMP = DateTime.Now, QUANTITY = 1, SALESPRICE = 5, BUYINGPRICE = 3, KDV = 10 } },
                    new List<PAYMENTHISTORY> { new PAYMENTHISTORY { TRANSACTIONID = tid, TYPE = 0, VALUE = 5 } });
                new BackupHelper().LocalBackup();   // MainPage.ComputerBackup
            }
            // The copy is opened at the temp backup path named by the current hour and must
            // already hold the sale committed while another connection was open.
            using (var con = new SqlCeConnection("Data Source=" + Path.GetTempPath() + @"GardatixBackup\" + DateTime.Now.Hour))
            {
                con.Open();
                Assert.Equal(1L, Convert.ToInt64(new SqlCeCommand("SELECT COUNT(*) FROM SALESFACT WHERE TRANSACTIONID = " + tid, con).ExecuteScalar()));
            }
        }

        [Fact]
        public void EfAndRawSqlSeeOneDatabase()
        {
            using (var con = new SqlCeConnection(FileProps.ConnString))
            {
                con.Open();
                // Parameters carry the key and value, and KEY and VALUE are bracketed as column
                // identifiers.
                var cmd = new SqlCeCommand("INSERT INTO SETTINGS ([KEY], [VALUE]) VALUES (@k, @v)", con);
                cmd.Parameters.AddWithValue("@k", "RAW8");
                cmd.Parameters.AddWithValue("@v", "ham");
                cmd.ExecuteNonQuery();
            }
            // EF reads the row inserted by raw SQL and writes a LOG row that raw SQL reads back
            // with the same timestamp and type, so both paths see one database file.
            using (var ef = new StockDatabaseEntities())
            {
                Assert.Equal("ham", ef.SETTINGS.Single(x => x.KEY == "RAW8").VALUE);
                ef.LOG.Add(new LOG { TIMESTAMP = new DateTime(2024, 5, 6, 7, 8, 9), TYPE = 8, TITLE = "EF8" });
                ef.SaveChanges();
            }
            using (var con = new SqlCeConnection(FileProps.ConnString))
            {
                con.Open();
                using (var r = new SqlCeCommand("SELECT [TIMESTAMP], [TYPE] FROM LOG WHERE TITLE = 'EF8'", con).ExecuteReader())
                {
                    Assert.True(r.Read());
                    Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), r.GetDateTime(0));
                    Assert.Equal(8, r.GetInt32(1));
                }
            }
        }
    }
}
