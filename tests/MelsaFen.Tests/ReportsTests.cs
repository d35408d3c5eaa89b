using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.utils;
using MelsaFen.utils.EInvoice;
using Newtonsoft.Json.Linq;
using ReportServers.StandIns;
using Xunit;

namespace MelsaFen.Tests
{
    /// <summary>Sales report, its exports and the cari list, through the calls their windows make.</summary>
    [Collection("StockDatabase")]
    public class ReportsTests : IClassFixture<FreshStockDatabase>
    {
        private readonly DBOperations _db = new DBOperations();

        public ReportsTests(FreshStockDatabase fx)
        {
            // The tests rely on the fixture having created a fresh schema.
            Assert.True(fx.Created);
        }

        private long Sale(DateTime at, params object[] lineThenPayments)
        {
            // Payments get the transaction id but no timestamp; only sales lines carry the time.
            long tid = _db.NewTransactionId();
            var lines = lineThenPayments.OfType<SALESFACT>().ToList();
            lines.ForEach(l => { l.TRANSACTIONID = tid; l.TIMESTAMP = at; });
            var pays = lineThenPayments.OfType<PAYMENTHISTORY>().ToList();
            pays.ForEach(p => p.TRANSACTIONID = tid);
            _db.AddSalesfactList(lines, pays);
            return tid;
        }

        private static SALESFACT L(string bc, double q, double price, double buy) =>
            new SALESFACT { BARCODE = bc, QUANTITY = q, SALESPRICE = price, BUYINGPRICE = buy, KDV = 10 };

        private static PAYMENTHISTORY P(int type, double value) => new PAYMENTHISTORY { TYPE = (byte)type, VALUE = value };

        [Fact]
        public void ReportOverTwoDays_TotalsAddUp_DeliveryAndCariSplit_TopProductQuestion()
        {
            // c holds the four ids Catalog returns for the prefix, and they are passed through to
            // the product rows in order.
            int[] c = _db.Catalog("R");
            _db.AddBarcodeDimension("0869100000011", "elma", c[0], c[1], c[2], c[3], 50, 10, 6, 10, false, 5, 0, 0, 0, 0);
            _db.AddBarcodeDimension("0869100000012", "peynir", c[0], c[1], c[2], c[3], 50, 30, 20, 10, false, 5, 0, 0, 0, 0);
            // activeUser is static, so it stays set for any later test in the same process.
            DBOperations.activeUser = _db.User("raporcu");

            // 10:00 keeps every sale well inside the day bounds used by the report below.
            DateTime today = DateTime.Now.Date.AddHours(10), yesterday = today.AddDays(-1);
            Sale(yesterday, L("0869100000011", 2, 10, 6), P(0, 20));                  // nakit
            Sale(today, L("0869100000012", 1, 30, 20), P(1, 30));                      // kart
            Sale(today, L("0869100000011", 1, 10, 6), P(5, 10));                       // paket servis nakit
            // Sold and returned: the return lines are written as ReturnProduct does (same id, refund type 2)
            // and stay on that receipt.
            long ret = Sale(today, L("0869100000011", 1, 10, 6), P(0, 10));
            // The return is quantity −1 at 10, on the same transaction five minutes later, with a
            // type-2 refund of −10.
            _db.AddSalesfactList(new List<SALESFACT> { new SALESFACT { TRANSACTIONID = ret, BARCODE = "0869100000011", TIMESTAMP = today.AddMinutes(5), QUANTITY = -1, SALESPRICE = 10, BUYINGPRICE = 6, KDV = 10 } },
                new List<PAYMENTHISTORY> { P(2, -10) }.Select(p => { p.TRANSACTIONID = ret; return p; }).ToList());
            Sale(today, L("0869100000012", 1, 30, 20), P(3, 30));                      // cari (veresiye)

            // F1 in the window: yesterday 00:00 .. today 23:59, no filters.
            var rows = SalesReportComputation.Compute(_db, yesterday.Date, today.Date.AddHours(23).AddMinutes(59), -1, -1, -1, "", -1, -1, out SalesReportTotalsVm t);

            // Six rows: the five sold lines plus the return line.
            Assert.Equal(6, rows.Count);
            // 60 = 20 + 30 + 10 + 10 − 10. The cari sale of 30 is left out of these totals and
            // appears only in the cari figures. Cash 30 = 20 + 10 (delivery) + 10 − 10, credit 30
            // is the card sale, and food is 0.
            Assert.Equal(60, t.TotalPrice, 2);
            Assert.Equal(t.TotalPrice, t.TotalCash + t.TotalCredit + t.TotalFood, 2);
            Assert.Equal(30, t.TotalCash, 2);
            Assert.Equal(30, t.TotalCredit, 2);
            // Profit 22 = 8 + 10 + 4 + 4 − 4 and quantity 4 = 2 + 1 + 1 + 1 − 1. There are four
            // receipts, without the cari one.
            Assert.Equal(22, t.TotalProfit, 2);
            Assert.Equal(4, t.TotalQuantity, 2);
            Assert.Equal(4, t.TransactionCount);
            // The delivery receipt is reported on its own, and its 10 is also part of TotalCash
            // above.
            Assert.Equal(new double[] { 1, 10, 10 }, new[] { t.PaketReceiptCount, t.TotalPaketServisPrice, t.TotalPaketCash });
            Assert.Equal(new double[] { 1, 30, 10 }, new[] { t.CariReceiptCount, t.TotalCariPrice, t.TotalCariProfit });
            Assert.Contains(rows, r => r.Price < 0 && r.IsNegativeAmount);

            // The "Performans" question over the same facts: today's leader by revenue (cari sale included).
            var top = new MelsaFen.Analytics.AnalyticsOrchestrator(_db).Ask("Bugün en çok satan 10 ürün");
            Assert.True(top.Ok, top.Summary);
            Assert.Equal("0869100000012", top.Table[0]["Barkod"]);
            Assert.Equal(60.0, top.Table[0]["Ciro"]);

            // Yesterday, now with a receipt of a product sold under cost and a 5 discount, and a cash collection of 40:
            // revenue 20 + 15 − 5, 2 receipts, 3 items; the collection is no receipt line, the discount no product.
            Assert.True(_db.AddAccount(1, "MUSTERI R", "", "", "", "", "", "", "", "", "", 0, 1, out string msg), msg);
            // The −40 collection goes to account history, not to sales lines, so it must not
            // change yesterday's receipt figures.
            _db.AddAccountHistory(_db.GetAccounts(-1, "MUSTERI R", -1, null).Single().ID, yesterday, 2, 0, -40, "tahsilat", -1L, -1);
            Sale(yesterday, L("0869100000012", 1, 15, 20), L("-İ", 5, -1, 0), P(0, 10));
            // The facts cache is cleared so that the next question sees the receipt just written.
            MelsaFen.Analytics.AnalyticsFactsCache.Clear();
            var day = new MelsaFen.Analytics.AnalyticsOrchestrator(_db).Ask("Dün ciro");
            // Values in rows 0, 1, 3 and 4 of the table are: 30 = 20 + 15 − 5; −2 = 8 + (15 − 20)
            // − 5; 2 receipts; and 3 items, which are two elma and one peynir, with the discount
            // line not counted.
            Assert.Equal(new object[] { 30.0, -2.0, 2, 3.0 }, new[] { 0, 1, 3, 4 }.Select(i => day.Table[i]["Değer"]));
            // Only peynir, sold at 15 against a buying price of 20, is under cost yesterday.
            Assert.Equal("0869100000012", Assert.Single(new MelsaFen.Analytics.AnalyticsOrchestrator(_db).Ask("Dün zarar eden ürünler").Table)["Barkod"]);
            // As a follow-up the loss question keeps its kind; asked again from cache, the first question is remembered.
            var ai = new MelsaFen.Analytics.AnalyticsOrchestrator(_db);
            ai.Ask("Dün ciro");
            // Asked right after a revenue question, the loss question must still be routed as
            // LossProducts.
            Assert.Equal("LossProducts", ai.Ask("Dün zarar eden ürünler").IntentId);
            ai.Ask("Dün ciro");
            Assert.Equal(MelsaFen.Analytics.AnalyticsIntentKind.PeriodRevenue, ai.Memory.LastKind);
            // Yesterday is compared with the day before, one whole day.
            Assert.Equal(today.Date.AddDays(-2), MelsaFen.Analytics.AnalyticsIntentRouter.Route("dün ile karşılaştır", null).CompareStart);
        }

        [Fact]
        public void ReportRowsExportedToXlsxAndCsv_FileHoldsTheRows()
        {
            var facts = new List<ReportSalesDimension>
            {
                new ReportSalesDimension { TRANSACTIONID = 7, BARCODE = "0869000000017", NAME = "süt; 1L", TIMESTAMP = new DateTime(2024, 3, 3, 14, 5, 0), QUANTITY = 2, SALESPRICE = 12.5, BUYINGPRICE = 9, CASHVALUE = 25 },
                new ReportSalesDimension { TRANSACTIONID = 8, BARCODE = "%İ", NAME = "İSKONTO", TIMESTAMP = new DateTime(2024, 3, 3, 14, 6, 0), QUANTITY = 1, SALESPRICE = 3, CASHVALUE = 3 }
            };
            // The report rows are computed straight from the given facts, with no database call.
            var rows = SalesReportComputation.ComputeFromFacts(facts, null, out _);
            // A unique temp folder keeps parallel or repeated runs from sharing files.
            string dir = Path.Combine(Path.GetTempPath(), "melsafen-export-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);

            string xlsx = Path.Combine(dir, "r.xlsx");
            ExcelExportHelper.WriteSalesReportXlsx(rows, "Satis Raporu", xlsx);
            using (var wb = new XLWorkbook(xlsx))
            {
                var ws = wb.Worksheet(1);
                // Barcodes are in column 2 and amounts in column 8. The "%İ" line comes out as −3
                // although its price is 3, and row 4 is empty, so there are exactly two data rows.
                Assert.Equal("BARKOD", ws.Cell(1, 2).GetString());
                Assert.Equal("0869000000017", ws.Cell(2, 2).GetString());
                Assert.Equal(25, ws.Cell(2, 8).GetDouble(), 2);
                Assert.Equal(-3, ws.Cell(3, 8).GetDouble(), 2);
                Assert.True(ws.Cell(4, 1).IsEmpty());
            }

            string csv = Path.Combine(dir, "r.csv");
            ExcelExportHelper.WriteSalesReportCsv(rows, csv);
            string[] lines = File.ReadAllLines(csv);
            // Three lines: one header and the two rows.
            Assert.Equal(3, lines.Length);
            // Fields are separated by ";", a name containing ";" is quoted, the time is written
            // day.month.year, and decimals use a comma with two places. The last field, 7,00,
            // equals 25 − 2 × 9.
            Assert.StartsWith("7;0869000000017;\"süt; 1L\";2;03.03.2024 14:05:00;9,00;12,50;25,00;7,00", lines[1]);
        }

        [Fact]
        public void FirmAccount_InvoiceAndPayment_BalanceListedAndExported()
        {
            Assert.True(_db.AddAccount(2, "TOPTANCI R", "Veli", "05321112233", "", "", "", "", "", "", "", 0, 1, out string msg), msg);
            int id = _db.GetAccounts(-1, "TOPTANCI R", -1, null).Single().ID;
            // The type-3 entry of 500 and the type-4 entry of −200 net to 300.
            _db.AddAccountHistory(id, DateTime.Now, 3, 0, 500, "", -1L, -1);
            _db.AddAccountHistory(id, DateTime.Now, 4, 0, -200, "", -1L, -1);

            // WpfCariWindow.RefreshGrid with the "Firma" type filter; a firm's balance is shown negated.
            var acc = _db.GetAccountsReport(2, "", -1, "", -1).Single(a => a.ID == id);
            Assert.Equal(300, acc.ACCOUNTHISTORYPRICE);
            // The same account must not appear under type filter 1.
            Assert.DoesNotContain(_db.GetAccountsReport(1, "", -1, "", -1), a => a.ID == id);
            // "Bakiye 0 olanlarıda göster" unticked: an account whose rows net to zero is left out.
            Assert.True(_db.AddAccount(2, "TOPTANCI S", "", "", "", "", "", "", "", "", "", 0, 1, out msg), msg);
            int zero = _db.GetAccounts(-1, "TOPTANCI S", -1, null).Single().ID;
            _db.AddAccountHistory(zero, DateTime.Now, 3, 0, 100, "", -1L, -1);
            _db.AddAccountHistory(zero, DateTime.Now, 4, 0, -100, "", -1L, -1);
            // With the last argument 0, the zero-balance TOPTANCI S is dropped, leaving only the
            // first account for the name prefix.
            Assert.Equal(new[] { id }, _db.GetAccountsReport(2, "TOPTANCI", -1, "", 0).Select(a => a.ID));

            string path = Path.Combine(Path.GetTempPath(), "melsafen-cari-" + Guid.NewGuid().ToString("N") + ".xlsx");
            // The exported balance is the listed one negated, −300.
            var rowStrings = new List<string[]> { new[] { acc.ID.ToString(), acc.NAME, "Firma", acc.PHONE, "", (-acc.ACCOUNTHISTORYPRICE).ToString("0.00") } };
            // The phone (index 3 of the header array) is expected back as text with its leading
            // zero, and the balance as the number −300.
            ExcelExportHelper.WriteRowStringsXlsx(rowStrings, "Cari Raporu", new[] { "CARİ KOD", "ÜNVANI", "TÜR", "TELEFONU", "TARİH", "BAKİYE" }, new[] { 3 }, path);
            using (var wb = new XLWorkbook(path))
            {
                var ws = wb.Worksheet(1);
                Assert.Equal("05321112233", ws.Cell(2, 4).GetString());
                Assert.Equal(-300, ws.Cell(2, 6).GetDouble(), 2);
            }
        }

        [Fact]
        public async Task EBelge_LoginAgainstPortal_ListOutgoing_ViewAsReceipt()
        {
            using (var portal = new EBelgePortalStandIn())
            {
                // The portal accepts only this user and password pair.
                portal.Users["api@market"] = "s3cret";
                DateTime at = DateTime.Today.AddHours(11);
                portal.Invoices.Add(JObject.FromObject(new
                {
                    direction = "OUTGOING", issueDate = at, invoiceNumber = "EAR2024000000001", ettn = "6f1c-ettn", BARKOD = "vkntckn:1234567890",
                    lines = new[] { new { name = "Elma", quantity = 2.0, unitCode = "KGM", unitPrice = 30.0, vatRate = 10.0 }, new { name = "Su", quantity = 1.0, unitCode = "C62", unitPrice = 12.0, vatRate = 20.0 } }
                }));
                // The incoming invoice must be filtered out by the Outgoing direction below.
                portal.Invoices.Add(JObject.FromObject(new { direction = "INCOMING", issueDate = at, invoiceNumber = "GIB2024000000009", lines = new object[0] }));
                PosPaymentSettings.Set("ODEAL_EBELGE_BASEURL", portal.BaseUrl + "/");
                PosPaymentSettings.Set("ODEAL_EBELGE_USER", "api@market");
                PosPaymentSettings.Set("ODEAL_EBELGE_PASSWORD", "yanlis");
                // LoginAsync with null arguments reads the stored settings, whose wrong password
                // makes the portal refuse; the refusal surfaces as InvalidOperationException.
                await Assert.ThrowsAsync<InvalidOperationException>(() => OdealEBelgeApiClient.LoginAsync(null, null, null));
                PosPaymentSettings.Set("ODEAL_EBELGE_PASSWORD", "s3cret");

                // The range runs from yesterday to today for that provider kind, and exactly one
                // outgoing row is expected.
                var row = Assert.Single(await EInvoiceDocumentsService.LoadAsync(PosProviderKind.Odeal, at.Date.AddDays(-1), at.Date, EBelgeDirection.Outgoing));
                Assert.Equal("EAR2024000000001", row.InvoiceNumber);
                var m = EInvoiceReceiptBuilder.FromDocumentRow(row, new COMPANY { COMPANYNAME = "MARKET" });
                // The unit codes KGM and C62 become KG and ADET.
                Assert.Equal(new[] { "KG", "ADET" }, m.Lines.Select(l => l.Unit));
                // Unit prices include VAT: 60 / 1.1 leaves 5.45 VAT and 12 / 1.2 leaves 2. That
                // gives VAT 7.45, gross 72 and net 72 − 7.45 = 64.55.
                Assert.Equal(new[] { 72, 7.45, 64.55 }, new[] { m.GrandTotal, m.VatTotal, m.NetTotal });
                // The document's BARKOD field passes through unchanged as the QR payload.
                Assert.Equal("vkntckn:1234567890", m.QrPayload);

                // The e-Fatura window seeds these placeholders into blank settings: they are no credentials.
                PosPaymentSettings.Set("ODEAL_EBELGE_USER", "<EBELGE_API_USER>");
                // A user setting left at its placeholder text counts as having no credentials.
                Assert.False(OdealEBelgeApiClient.HasCredentials());
            }
        }

        [Fact]
        public void RegionalTopSellers_DistrictTooSmall_FallsBackToProvince()
        {
            using (var server = new RegionalReportStandIn())
            {
                // C1 and C3 are in KONAK, and C2 is in BORNOVA.
                server.Markets["C1"] = new RegionalReportStandIn.Market { Province = "IZMIR", District = "KONAK" };
                server.Markets["C2"] = new RegionalReportStandIn.Market { Province = "IZMIR", District = "BORNOVA" };
                server.Markets["C3"] = new RegionalReportStandIn.Market { Province = "IZMIR", District = "KONAK" };
                server.Sales.Add(new RegionalReportStandIn.SaleRow { CompanyId = "C2", Barcode = "8690001", Name = "Su", Weekly = 40, Monthly = 160, Price = 10 });
                server.Sales.Add(new RegionalReportStandIn.SaleRow { CompanyId = "C3", Barcode = "8690001", Name = "Su", Weekly = 20, Monthly = 80, Price = 12 });
                server.Sales.Add(new RegionalReportStandIn.SaleRow { CompanyId = "C1", Barcode = "8690001", Name = "Su", Weekly = 5, Monthly = 20, Price = 11 });
                _db.UpdateSetting("REGIONAL_REPORT_BASEURL", server.BaseUrl);

                // Two other markets are asked for: the district has one, so the province answers.
                var request = new MelsaFen.Model.Api.Request.TopSalesProductsRequest { COMPANYID = "C1", MARKETCOUNT = 2, ISDISTRICT = true };
                // When the district holds too few other markets, Fetch flips ISDISTRICT to false
                // on the very request object it was given.
                var result = RegionalReportFetcher.Fetch(request);
                Assert.False(request.ISDISTRICT);
                var row = Assert.Single(result.Response.DATA);
                // 30 = (40 + 20) / 2 over C2 and C3; 5 is C1's own weekly figure; 11 is the mean
                // price whether or not C1's own 11 joins 10 and 12.
                Assert.Equal(new[] { 30, 5, 11.0 }, new[] { row.WEEKLYAVG, row.MYWEEKLYAVG, row.SALESPRICEAVG });
                // Two requests reach the server: the district one and the province retry.
                Assert.Equal(2, server.Log.Count);
            }
        }
    }
}
