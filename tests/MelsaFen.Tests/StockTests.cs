/*
 * Exercises stock and catalog operations against a fresh database that the "StockDatabase"
 * collection shares, calling DBOperations and the page helpers directly. Windows Forms screens are
 * driven the same way throughout: the form is shown, controls are found by name, and buttons are
 * clicked. Most tests build their own category, subcategory, brand and unit through Catalog with a
 * distinct tag, and use barcodes with a distinct prefix, so rows from other tests on the same
 * database do not change their counts. Each test then asserts on what later reads return, not on
 * how the rows are stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using MelsaFen.Component;
using MelsaFen.Component.GeneralPages;
using MelsaFen.Data.utils;
using MelsaFen.Model.Api.Response;
using MelsaFen.utils;
using ClosedXML.Excel;
using Newtonsoft.Json;
using Xunit;

namespace MelsaFen.Tests
{
    /// <summary>Stock and catalog tasks through DBOperations and the helpers as the stock screens call them.</summary>
    [Collection("StockDatabase")]
    public class StockTests : IClassFixture<FreshStockDatabase>
    {
        /// <summary>
        /// xUnit makes a new instance of the test class for every test, so each test gets its own
        /// DBOperations over the shared database.
        /// </summary>
        private readonly DBOperations _db = new DBOperations();

        /// <summary>Category (with its default subcategory, as AddCategory does), brand and unit; returns their ids.</summary>
        private int[] Catalog(string tag) => _db.Catalog(tag, "KAT" + tag + " -Alt Kategorisi");

        /// <summary>
        /// The array c carries the ids in Catalog's order: category, subcategory, brand, unit. The
        /// fixed trailing arguments (10, false, 5, then four zeros) are the same for every product
        /// these tests add.
        /// </summary>
        private void Product(string barcode, string name, int[] c, double qty, double sales, double buying)
        {
            _db.AddBarcodeDimension(barcode, name, c[0], c[1], c[2], c[3], qty, sales, buying, 10, false, 5, 0, 0, 0, 0);
        }

        /// <summary>
        /// The 101 rows are named "SAYFA 200" down to "SAYFA 100" (200 − i). All the numbers have
        /// three digits, so sorting by name puts "SAYFA 100" first, and the 101st row, "SAYFA 200",
        /// alone on page 2.
        /// </summary>
        [Fact]
        public void StockList_PagesOf100_SortByName_StockoutAndLossFilters()
        {
            var c = Catalog("1");
            // Barcodes are "86910" plus i padded to seven digits, so i = 7 gives "869100000007".
            // Row 7 has a negative quantity and row 9 buys at 12 while selling at 10; the filter
            // assertions below pick out exactly these two.
            _db.uploadBarcode(Enumerable.Range(0, 101).Select(i => new BARCODEDIMENSION
            {
                BARCODE = "86910" + i.ToString("0000000"), PRODUCTCODE = "0", NAME = "SAYFA " + (200 - i), CATID = c[0], SUBCATID = c[1],
                BRANDID = c[2], UNITID = c[3], QUANTITY = i == 7 ? -2 : 1, SALESPRICE = 10, BUYINGPRICE = i == 9 ? 12 : 5, KDV = 10, CRITICALSTOCK = 10
            }).ToList());
            // Name sorting is switched on before any page is loaded, since both page assertions
            // depend on that order.
            _db.SetStockSortByName(true);

            // Page 9 is past the end on purpose: LoadStockRows takes the page by ref and writes
            // back the clamped page, 2, beside the page count.
            int page = 9;
            // The lowercase search "sayfa" still matches the uppercase names.
            var last = StockPage.LoadStockRows(_db, null, "sayfa", c[0], -1, -1, -1, -1, -1, -1, -1, -1, -1, false, false, true, ref page, out int pages);
            Assert.Equal(2, page);
            Assert.Equal(2, pages);
            Assert.Equal("SAYFA 200", last.Single().NAME);
            page = 1;
            Assert.Equal("SAYFA 100", StockPage.LoadStockRows(_db, null, null, c[0], -1, -1, -1, -1, -1, -1, -1, -1, -1, false, false, true, ref page, out pages).First().NAME);
            // Setting the middle of the three trailing flags returns only row 7, the one with
            // negative quantity.
            Assert.Equal("869100000007", StockPage.LoadStockRows(_db, null, null, c[0], -1, -1, -1, -1, -1, -1, -1, -1, -1, false, true, false, ref page, out pages).Single().BARCODE);
            // Setting the first trailing flag returns only row 9, whose buying price is above its
            // sales price. The category here is -1, so the barcode prefix "8691000" is what limits
            // the search to this test's rows.
            Assert.Equal("869100000009", StockPage.LoadStockRows(_db, "8691000", null, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, true, false, false, ref page, out pages).Single().BARCODE);
        }

        [Fact]
        public void ProductCard_EditWritesHistory_SaveRestoresDeletedProduct()
        {
            var c = Catalog("2");
            Product("869200000001", "PEYNIR", c, 4, 50, 40);
            // The removal is soft: GetDeletedProduct still returns the row and supplies the old
            // values for the history entry.
            _db.RemoveBarcodeDimension("869200000001");
            BARCODEDIMENSION deleted = _db.GetDeletedProduct("869200000001");
            Assert.NotNull(deleted);

            // Product card in restore mode: history of the old row, then the raw update that also un-deletes.
            var edited = new BARCODEDIMENSION { BARCODE = deleted.BARCODE, NAME = "PEYNIR 1KG", SALESPRICE = 60, BUYINGPRICE = 40, QUANTITY = 4, CATID = c[0], SUBCATID = c[1], BRANDID = c[2], UNITID = c[3], KDV = 10 };
            _db.AddBarcodeHistroy(deleted, edited, 0);
            // The old and new barcodes are the same. After this call, GetProduct finds the product
            // again with the new price.
            Assert.True(_db.UpdateBarcodeDimension("869200000001", "869200000001", "PEYNIR 1KG", c[0], c[1], c[2], c[3], 4, 60, 40, 10, false, 5, 0, 0, 0, 0));

            Assert.Equal(60, _db.GetProduct("869200000001").SALESPRICE);
            Assert.Contains(_db.ProductBarcodeValueHistoryAll("869200000001"), h => h.OLDVALUE == 50 && h.NEWVALUE == 60);
        }

        [Fact]
        public void Catalog_DuplicateRefused_LastSubcategoryKept_DeletedBrandReAdded()
        {
            var c = Catalog("3");
            // AddBrand: a live row of that name means "already exists".
            Assert.Single(_db.BrandCheck("MARKA3"));
            // While the brand is live, both checks return one row each. After DeleteBrand the
            // deleted check returns none, and renaming the brand to its own name makes it return
            // one row again.
            Assert.Single(_db.BrandCheckDeleted("MARKA3"));

            // Deleting a category's only subcategory, the default one Catalog created, is refused.
            Assert.False(_db.DeleteSubCat("KAT3 -Alt Kategorisi", c[1]));
            _db.AddSubCat("IKINCI3", c[0]);
            Product("869300000001", "SU", new[] { c[0], _db.GetSubCategoryID("IKINCI3"), c[2], c[3] }, 1, 1, 1);
            Assert.True(_db.DeleteSubCat("IKINCI3", _db.GetSubCategoryID("IKINCI3")));
            Assert.Equal(new[] { 1, 1 }, new[] { _db.GetProduct("869300000001").CATID, _db.GetProduct("869300000001").SUBCATID });

            // Re-adding a soft-deleted brand: AddBrand finds only the deleted row and revives it.
            _db.DeleteBrand("MARKA3", c[2]);
            Assert.Empty(_db.BrandCheckDeleted("MARKA3"));
            _db.EditBrandName("MARKA3", "MARKA3");
            Assert.Single(_db.BrandCheckDeleted("MARKA3"));

            // A brand added with the Add Brand form, still without products, is offered by Edit Brand and by the brand bulk delete (GetAllBrands).
            using (var add = new AddBrand())
            {
                // Show runs the form's Load handling before the text box is filled. The lowercase
                // "taze3" is read back as "TAZE3" by EditBrand and GetAllBrands, so names are
                // upper-cased when saved.
                add.Show();
                add.Controls.Find("brandNameTxt", true).Single().Text = "taze3";
                ((System.Windows.Forms.Button)add.Controls.Find("btnAdd", true).Single()).PerformClick();
            }
            using (var edit = new EditBrand())
            {
                edit.Show();
                Assert.Contains("TAZE3", ((System.Windows.Forms.ComboBox)edit.Controls.Find("brandCombobox", true).Single()).Items.Cast<string>());
            }
            Assert.Contains(_db.GetAllBrands(), b => b.NAME == "TAZE3");
        }

        [Fact]
        public void CategoryDeletedReAddedAndDeletedAgain_LiveRowDeleted()
        {
            var c = Catalog("9");
            _db.DeleteCategory("KAT9", c[0]);
            _db.AddCategory("KAT9");
            int cat;
            using (var ef = new StockDatabaseEntities()) cat = ef.CATDIMENSION.Single(x => x.NAME == "KAT9" && !x.DELETED).CATID;
            Product("869900000001", "UN", new[] { cat, c[1], c[2], c[3] }, 1, 1, 1);
            // Deleting by the new id marks that live row deleted and moves its product to category
            // 1.
            _db.DeleteCategory("KAT9", cat);
            using (var ef = new StockDatabaseEntities()) Assert.True(ef.CATDIMENSION.Single(x => x.CATID == cat).DELETED);
            Assert.Equal(1, _db.GetProduct("869900000001").CATID);
        }

        [Fact]
        public void ExcelImport_EachSubcategoryUnderItsRowsCategory()
        {
            using (var wb = new XLWorkbook())
            {
                var ws = wb.AddWorksheet("Stok");
                // Column 7 holds the category and column 8 the subcategory. The same subcategory
                // name appears under two categories, and each category must get its own
                // subcategory row.
                ws.Cell(2, 7).Value = "TEMIZLIK8"; ws.Cell(2, 8).Value = "DETERJAN8";
                ws.Cell(3, 7).Value = "GIDA8"; ws.Cell(3, 8).Value = "DETERJAN8";
                // The import worker's steps: caches, GENEL defaults, the sheet's dimensions, then each row's ids.
                bool cancelled = false;
                ExcelImportHelper.LoadCaches(_db);
                ExcelImportHelper.EnsureDefaultDimensions(_db);
                // The value 3 matches the last filled row. The worker and the ref cancellation
                // flag are passed as the import worker passes them, and nothing here cancels.
                ExcelImportHelper.PreCreateDimensions(_db, ws, 3, new System.ComponentModel.BackgroundWorker(), ref cancelled);
                foreach (string cat in new[] { "TEMIZLIK8", "GIDA8" })
                {
                    int catId = _db.GetCategoryID(cat);
                    // The cached lookup has to return the id that belongs to catId, not the first
                    // "DETERJAN8" it created.
                    int subId = ExcelImportHelper.GetOrCreateSubCategoryCached(_db, "DETERJAN8", catId);
                    Assert.Contains(_db.GetAllSubCategories(catId), x => x.SUBCATID == subId && x.NAME == "DETERJAN8");
                }
            }
        }

        [Fact]
        public void EditCompany_ComboFilledOnLoad_EditTileRenamesSelectedCompany()
        {
            using (var ef = new StockDatabaseEntities())
            {
                // A company is seeded only when the table is empty, so the assertions below work
                // on whichever company comes first.
                if (!ef.COMPANY.Any()) { ef.COMPANY.Add(new COMPANY { ID = "FIRMA3", COMPANYNAME = "MARKET 3" }); ef.SaveChanges(); }
            }
            string before = _db.GetAllCompany().First().COMPANYNAME;
            using (var form = new EditCompany())
            {
                form.Show();
                // After Show, the combo already holds the first company's name, and it is the
                // company the edit applies to.
                Assert.Equal(before, form.Controls.Find("companyCombobox", true).Single().Text);
                form.Controls.Find("companyNewNameTxt", true).Single().Text = "ucuz market";
                ((System.Windows.Forms.Button)form.Controls.Find("btnEdit1", true).Single()).PerformClick();
            }
            // The new name "ucuz market" is stored upper-cased.
            Assert.Equal("UCUZ MARKET", _db.GetAllCompany().First().COMPANYNAME);
        }

        [Fact]
        public void BulkPriceChange_WritesPricesAndHistoryType21And20()
        {
            var c = Catalog("4");
            Product("869400000001", "CAY", c, 10, 100, 80);
            // WpfBasketProductUpdateWindow.BtnComplete_Click for one row: +10% sales, +5 TL buying.
            _db.EditProducts("869400000001", 110, 85, 80);
            // The server response carries the new prices and the row carries the old ones. Sales
            // 100 → 110 is logged as type 21 and buying 80 → 85 as type 20.
            _db.UpdateProductsServer(new GetUpdateProductListResponse { BARCODE = "869400000001", SALESPRICE = 110, BUYINGPRICE = 85 },
                new BARCODEDIMENSION { BARCODE = "869400000001", SALESPRICE = 100, BUYINGPRICE = 80 }, 21);

            var p = _db.GetProduct("869400000001");
            Assert.Equal(new[] { 110.0, 85.0 }, new[] { p.SALESPRICE, p.BUYINGPRICE });
            var history = _db.ProductBarcodeValueHistoryAll("869400000001");
            Assert.Contains(history, h => h.TYPE == 21 && h.OLDVALUE == 100 && h.NEWVALUE == 110);
            Assert.Contains(history, h => h.TYPE == 20 && h.OLDVALUE == 80 && h.NEWVALUE == 85);
        }

        [Fact]
        public void PriceServerBuyingChange_BarcodeNotStoredExactly_HistoryStillWritten()
        {
            // The response barcode has a trailing space and no product with this barcode exists. A
            // buying-price history row is still found under the trimmed barcode.
            _db.UpdateProductsServer(new GetUpdateProductListResponse { BARCODE = "869400000009 ", SALESPRICE = 10, BUYINGPRICE = 9 },
                new BARCODEDIMENSION { BARCODE = "869400000009", SALESPRICE = 10, BUYINGPRICE = 8 }, 21);
            Assert.Contains(_db.ProductBarcodeValueHistoryAll("869400000009"), h => h.TYPE == 20 && h.NEWVALUE == 9);
        }

        [Fact]
        public void BasketPriceList_CategoryAddSkipsListedProduct_RowEditReadsDotAsDecimalInTurkish()
        {
            var c = Catalog("6");
            Product("869600000001", "TUZ", c, 1, 10, 8);
            Product("869600000002", "BIBER", c, 1, 20, 15);
            Product("869600000003", "KIMYON", c, 1, 30, 25);
            _db.UpdateSetting("BASKETPRODUCTUPDATE", "10");
            using (var form = new Component.ProductUpdate.BasketProductUpdate())
            {
                form.Show();
                form.UpdateBasketPriceRule("1", false, true, "", false, false, 0);
                var add = (System.Windows.Forms.Button)form.Controls.Find("addProductButton", true).Single();
                form.Controls.Find("barcodeTextBox", true).Single().Text = "869600000002";
                // The first click adds one product by its barcode. After a category is picked, the
                // second click adds that category's three products, and the grid ends with 3 rows
                // because the product already listed is skipped.
                add.PerformClick();
                ((System.Windows.Forms.ComboBox)form.Controls.Find("catComboBox", true).Single()).SelectedValue = c[0];
                add.PerformClick();
                var grid = (System.Windows.Forms.DataGridView)form.Controls.Find("basketGridView", true).Single();
                Assert.Equal(3, grid.Rows.Count);

                var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                // Under tr-TR the comma is the decimal separator. The edit window still reads
                // "8.5" as 8.5 and "12,5" as 12.5. The culture is restored in finally so later
                // tests parse numbers as before.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("tr-TR");
                try
                {
                    // The edit window writes into whichever grid row is selected, so row 0 is
                    // selected before it opens.
                    grid.Rows[0].Selected = true;
                    var edit = new Component.ProductUpdate.BasketProductEditItem("", "8.5", "12,5", form);
                    edit.Show();
                    ((System.Windows.Forms.Button)edit.Controls.Find("editRowButton", true).Single()).PerformClick();
                    Assert.Equal(new object[] { 8.5, 12.5 }, new[] { grid.Rows[0].Cells["NEWBUYINGPRICE"].Value, grid.Rows[0].Cells["NEWSALESPRICE"].Value });
                }
                finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            }
        }

        [Fact]
        public void PriceServer_ListsByCategory_SuggestionsOlderThanLocalChangeDropped()
        {
            var c = Catalog("5");
            Product("869500000001", "KAHVE", c, 1, 30, 20);
            Product("869500000002", "SEKER", c, 1, 40, 30);
            // A local sales change, 30 → 33, is logged now for the first product. It is newer than
            // the server's three-day-old suggestion for that product, so FetchOnlineProductsList
            // drops that suggestion and keeps only the second product's.
            _db.UpdateProductsServer(new GetUpdateProductListResponse { BARCODE = "869500000001", SALESPRICE = 33, BUYINGPRICE = 20 },
                new BARCODEDIMENSION { BARCODE = "869500000001", SALESPRICE = 30, BUYINGPRICE = 20 }, 21);
            using (var ef = new StockDatabaseEntities())
            {
                if (!ef.COMPANY.Any()) { ef.COMPANY.Add(new COMPANY { ID = "FIRMA5", COMPANYNAME = "MARKET 5" }); ef.SaveChanges(); }
            }
            string companyId = _db.GetAllCompany().First().ID;

            // The PriceServer serves the JSON files from this fresh temporary folder; a GUID in
            // the name keeps runs apart.
            string dir = Path.Combine(Path.GetTempPath(), "price-server-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "update-products.json"), JsonConvert.SerializeObject(new[]
            {
                new GetUpdateProductListResponse { BARCODE = "869500000002", CATID = "7", SALESPRICE = 45, UPDATEDDATE = DateTime.Now }
            }));
            File.WriteAllText(Path.Combine(dir, "online-update-products.json"), JsonConvert.SerializeObject(new DateAndUpdateProductsResponse
            {
                DATE = DateTime.Now,
                PRODUCTLIST = new List<OnlineMarketProductUpdateResponse>
                {
                    new OnlineMarketProductUpdateResponse { BARCODE = "869500000001", NEWVALUE = 35, UPDATEDDATE = DateTime.Now.AddDays(-3) },
                    new OnlineMarketProductUpdateResponse { BARCODE = "869500000002", NEWVALUE = 44, UPDATEDDATE = DateTime.Now.AddDays(-3) }
                }
            }));
            // Binding port 0 lets the system pick a free port. The listener is then stopped so the
            // price server can bind the same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (new PriceServer.PriceServer(dir, "http://127.0.0.1:" + port + "/"))
            {
                _db.UpdateSetting(UpdateDatabaseHelper.PriceServiceUrlSettingKey, "http://127.0.0.1:" + port + "/");
                // CATID "7" comes from the served file, which shows GetUpdateProducts reads the
                // URL from the setting just written.
                Assert.Equal("7", UpdateDatabaseHelper.GetUpdateProducts(companyId).Single().CATID);
                Assert.Equal("869500000002", OnlineProductUpdate.FetchOnlineProductsList(_db).Single().BARCODE);

                File.Delete(Path.Combine(dir, "update-products.json"));
                // With the file gone, GetUpdateProducts throws InvalidOperationException instead
                // of returning an empty list.
                Assert.Throws<InvalidOperationException>(() => UpdateDatabaseHelper.GetUpdateProducts(companyId));
            }
        }

        [Fact]
        public void UploadFile_LayoutFromResources_RestoreOnlyWhenBackupTableExists()
        {
            using (var form = new Component.UploadFile.UploadFile())
            {
                var separators = form.Controls.OfType<MetroFramework.Controls.MetroComboBox>().Select(x => x.Items.Count).OrderBy(n => n);
                // The form's two MetroComboBoxes hold 2 and 3 items; they are sorted so the
                // assertion does not depend on control order.
                Assert.Equal(new[] { 2, 3 }, separators);
                // With the TEMP_BARCODEDIMENSION table dropped, callBack returns false. Once
                // TryBarcodedimensionTempBackup has made the table again, callBack returns true.
                _db.ExecuteQuerySilent("DROP TABLE TEMP_BARCODEDIMENSION");
                Assert.False(form.callBack());
                Assert.True(_db.TryBarcodedimensionTempBackup());
                Assert.True(form.callBack());
            }
            // Export behind the admin session and the stock password: a wrong password never matches.
            Assert.False(StockAdminPassword.Matches("yanlis-sifre"));
        }

        [Fact]
        public void StockReset_PurgeNeedsAdmin_BulkDeleteRefusedWhileSalesExist()
        {
            var c = Catalog("7");
            Product("869700000001", "UN", c, 12, 20, 15);
            // Mode 0 is allowed without an admin session and sets the quantity to 0.
            Assert.True(CrudWpfOperations.RunStockReset(_db, 0));
            Assert.Equal(0, _db.GetProduct("869700000001").QUANTITY);
            Assert.False(CrudWpfOperations.RunStockReset(_db, 3));   // purge needs the Administrator session

            _db.AddBrand("BOS7");
            // The sale is for this test's product, not for brand BOS7, which has no products. The
            // bulk delete of BOS7 still throws while the sale row exists.
            var sale = new SALESFACT { TRANSACTIONID = _db.NewTransactionId(), BARCODE = "869700000001", TIMESTAMP = DateTime.Now, QUANTITY = 1, SALESPRICE = 20, BUYINGPRICE = 15, KDV = 10, USERID = 1 };
            using (var ef = new StockDatabaseEntities()) { ef.SALESFACT.Add(sale); ef.SaveChanges(); }
            Assert.Throws<InvalidOperationException>(() => _db.BulkDeleteBrands(new List<int> { _db.GetBrandID("BOS7") }));

            using (var ef = new StockDatabaseEntities()) { ef.SALESFACT.RemoveRange(ef.SALESFACT.Where(x => x.TRANSACTIONID == sale.TRANSACTIONID)); ef.SaveChanges(); }
            // With the sale removed, both brands are deleted and the count is 2. The product that
            // used brand c[2] falls back to brand 1.
            Assert.Equal(2, _db.BulkDeleteBrands(new List<int> { _db.GetBrandID("BOS7"), c[2] }));
            Assert.Equal(1, _db.GetProduct("869700000001").BRANDID);
        }
    }
}
