/*
 * Drives invoices, cari accounts, on-credit sales, returns, a KG invoice line and the token
 * e-document list against the database that FreshStockDatabase creates. Each test sets up its own
 * products and accounts under a distinct catalog tag, barcode and name. It then calls the
 * DBOperations and store methods in the order the windows call them, so stock, prices, payment
 * rows and account history can be checked after each step. Account and OnCreditSale wrap the
 * repeated setup, and Get and Call reach private members of the invoice page by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MelsaFen.Component.SaleOnCreditPages;
using MelsaFen.Data.utils;
using MelsaFen.utils;
using MelsaFen.utils.EInvoice;
using Xunit;

namespace MelsaFen.Tests
{
    /// <summary>Invoices and cari accounts through the calls WpfAddInvoiceWindow, the cari windows and their save helper make.</summary>
    [Collection("StockDatabase")]
    public class InvoiceCariTests : IClassFixture<FreshStockDatabase>
    {
        /// <summary>
        /// Tests use barcodes, tags and account names of their own, so one test's rows never match
        /// another test's lookups in the same database.
        /// </summary>
        private readonly DBOperations _db = new DBOperations();

        public InvoiceCariTests(FreshStockDatabase fx)
        {
            // Every test fails at construction when the fixture could not create the database,
            // instead of failing later on a missing table.
            Assert.True(fx.Created);
        }

        /// <summary>
        /// The four returned ids fill the catalog positions of AddBarcodeDimension. The fourth sits
        /// where the KG test passes a unit id, and it is reused as the unit of invoice lines.
        /// </summary>
        private int[] Catalog(string tag) => _db.Catalog(tag);

        /// <summary>
        /// Creates an account of the given type and returns its ID. Single() throws unless exactly
        /// one account carries the name, so each test needs a name of its own.
        /// </summary>
        private int Account(int type, string name)
        {
            // The phone is "0532" followed by the name's length, so "TEDARIK I1" gives "053210".
            // The out message from AddAccount becomes the assertion text on failure.
            Assert.True(_db.AddAccount(type, name, "", "0532" + name.Length, "", "", "", "", "", "", "", 0, 1, out string msg), msg);
            return _db.GetAccounts(-1, name, -1, null).Single().ID;
        }

        /// <summary>An on-credit sale as the till books it: sale lines, a cari payment row and the account debt on the receipt.</summary>
        private long OnCreditSale(int acc, params SALESFACT[] lines)
        {
            // One fresh transaction id ties the sale lines, the payment row and the account
            // movement together; the return test later finds the receipt through it.
            long tid = _db.NewTransactionId();
            // For example, the ledger test sells 2 × 40 + 1 × 25, giving 105.
            double total = lines.Sum(l => l.QUANTITY * l.SALESPRICE);
            // The caller's SALESFACT objects are changed in place: each gets the id, the current
            // time and a KDV of 10.
            foreach (var l in lines) { l.TRANSACTIONID = tid; l.TIMESTAMP = DateTime.Now; l.KDV = 10; }
            // The whole total is booked as one TYPE 3 payment row; the return test expects this 3
            // next to its own TYPE 2 refund row.
            _db.AddSalesfactList(lines.ToList(), new List<PAYMENTHISTORY> { new PAYMENTHISTORY { TRANSACTIONID = tid, TYPE = 3, VALUE = total } });
            // The debt is a type 1 movement of the same total carrying the transaction id, which
            // is how the return test reads and lowers that balance.
            _db.AddAccountHistory(acc, DateTime.Now, 1, 0, total, "", tid);
            return tid;
        }

        [Fact]
        public void IncomingEInvoice_SavedAsTheWindowDoes_ListedSearchedEditedAndDebitsTheFirm()
        {
            var c = Catalog("I1");
            // Starts the product at quantity 4; the invoice adds 10, giving the 14 asserted below.
            _db.AddBarcodeDimension("869120000001", "un", c[0], c[1], c[2], c[3], 4, 20, 12, 10, false, 5, 0, 0, 0, 0);
            int firm = Account(2, "TEDARIK I1");
            DateTime at = DateTime.Now.AddMinutes(-5);

            // SaveInvoice for type 2 (no waybill): header with ETTN/TAPDK, a line, price/stock, history, the firm's debt.
            int inv = _db.AddInvoices("GIB2024000000011", firm, at, null, null, null, 12, 0, "6f1c-ettn", "TAPDK-1", 2);
            // The product is read before the stock update so AddBarcodeHistroy receives both the
            // old and the new state.
            var before = _db.GetProduct("869120000001");
            // A line of 10 at 11. The third amount, 11, equals 10 % of the 110 line total, and 110
            // + 11 is the 121 booked as the firm's debt.
            _db.AddInvoiceDetails(inv, "869120000001", 10, 11, 11, 0, c[3], at);
            // Quantity 10 is added to stock (4 + 10 = 14), while buying and sales prices become 11
            // and 22.
            _db.UpdateBarcodeBuyingSalesPriceAndQuantity("869120000001", 11, 22, 10, 10);
            _db.AddBarcodeHistroy(before, _db.GetProduct("869120000001"), 1);
            // A type 3 movement with no transaction (-1) but with the invoice id, which the
            // GetAccountHistory check reads back.
            _db.AddAccountHistory(firm, at, 3, 0, 121, "", -1L, inv);

            Assert.Equal(new[] { 14, 11, 22.0 }, new[] { _db.GetProduct("869120000001").QUANTITY, _db.GetProduct("869120000001").BUYINGPRICE, _db.GetProduct("869120000001").SALESPRICE });
            // The filter "tedarik i1" finds "TEDARIK I1", so the name search ignores case. PRICE
            // is the line total 10 × 11 = 110, and KDV is the header's 12.
            var listed = _db.GetInvoices("", "tedarik i1").Single();
            Assert.Equal(new[] { 10, 110, 12.0 }, new[] { listed.QUANTITY, listed.PRICE, listed.KDV });
            // An invoice-number filter that matches nothing yields an empty list rather than every
            // invoice.
            Assert.Empty(_db.GetInvoices("YOK", ""));
            Assert.Equal(121, _db.GetAccountsReport(2, "TEDARIK I1", -1, "", -1).Single().ACCOUNTHISTORYPRICE);
            Assert.Equal(inv, _db.GetAccountHistory(firm, 3).Single().INVOICEID);

            // Edit: header rewritten, old stock reverted, lines written again; the account movement stays.
            _db.UpdateInvoiceHeader(inv, "GIB2024000000012", firm, at, null, null, null, 6, 0, "6f1c-ettn", "", 2);
            // Reverting before rewriting takes the old 10 back out (14 → 4), and adding 5 then
            // gives the 9 asserted below. Without the revert, stock would reach 19.
            _db.RevertInvoiceStock(inv);
            _db.DeleteInvoiceDetails(inv);
            // A line of 5 at 11; 5.5 is again 10 % of the 55 line total.
            _db.AddInvoiceDetails(inv, "869120000001", 5, 11, 5.5, 0, c[3], at);
            _db.UpdateBarcodeBuyingSalesPriceAndQuantity("869120000001", 11, 22, 5, 10);
            var d = _db.GetInvoiceDetails(inv).Single();
            // The new invoice number and the emptied TAPDK read back from the detail row, while
            // the ETTN is unchanged.
            Assert.Equal(new[] { "GIB2024000000012", "6f1c-ettn", "" }, new[] { d.INVOICENO, d.ETTN, d.TAPDK });
            // The null waybill date comes back as DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, d.WAYBILLDATE);
            Assert.Equal(9, _db.GetProduct("869120000001").QUANTITY);
            // The edit touches header, lines and stock only; the firm keeps its single 121
            // movement.
            Assert.Single(_db.GetAccountHistory(firm, -1));
        }

        [Fact]
        public void DebtAndCashCollectionOfPickedProducts_LedgerPaidUnpaid_HistoryRemoveAndDelete()
        {
            var c = Catalog("I2");
            // Two products of 50 units at 40 and 25, the prices the sale below uses.
            _db.AddBarcodeDimension("869120000002", "cay", c[0], c[1], c[2], c[3], 50, 40, 30, 10, false, 5, 0, 0, 0, 0);
            _db.AddBarcodeDimension("869120000003", "seker", c[0], c[1], c[2], c[3], 50, 25, 20, 10, false, 5, 0, 0, 0, 0);
            int acc = Account(1, "MUSTERI I2");
            // UpdateAccount sets the phone that the customer report then finds by its "0555"
            // prefix.
            Assert.True(_db.UpdateAccount(acc, 1, "MUSTERI I2", "Ayse", "05550000002", "", "", "", "", "", "", "", 500, 1, out string msg), msg);
            Assert.Equal("05550000002", _db.GetAccountsReport((int)AccountType.Customer, "", -1, "0555", -1).Single().PHONE);
            long tid = OnCreditSale(acc, new SALESFACT { BARCODE = "869120000002", QUANTITY = 2, SALESPRICE = 40 },
                new SALESFACT { BARCODE = "869120000003", QUANTITY = 1, SALESPRICE = 25 });

            // Cash collection of the picked lines, as CariAddAccountHistorySaveHelper saves it when no terminal
            // is in use (its WPF message boxes keep the helper itself from loading under Mono).
            var ledger = CariProductPaymentStore.LoadProductLedger(acc, true);
            Assert.Equal(105, ledger.Sum(l => l.RemainAmount), 2);
            var tea = ledger.Single(l => l.Barcode == "869120000002");
            // Both teas are paid at the ledger's unit price and VAT, carrying the sale's
            // transaction id so the payment matches that sale line.
            var picked = new List<OdealIntegrationHelper.OdealCariSaleLine>
            {
                new OdealIntegrationHelper.OdealCariSaleLine { Name = tea.Name, Barcode = tea.Barcode, Quantity = 2, UnitGrossPrice = tea.UnitPrice, VatPercent = tea.VatPercent, TransactionId = tid }
            };
            // The collection of 2 × 40 is booked first as a type 2 movement of -80 with no
            // transaction or invoice. GetLatestHistoryId must run after this row exists to hand
            // its id to AddPayments.
            _db.AddAccountHistory(acc, DateTime.Now, 2, 0, -80, "tahsilat", -1L, -1);
            CariProductPaymentStore.AddPayments(acc, CariProductPaymentStore.GetLatestHistoryId(acc, 2), picked);

            // With tea fully paid, the open ledger keeps only the sugar line, while the full
            // ledger still shows tea marked as paid.
            Assert.Equal("869120000003", CariProductPaymentStore.LoadProductLedger(acc, true).Single().Barcode);
            Assert.True(CariProductPaymentStore.LoadProductLedger(acc, false).Single(l => l.Barcode == "869120000002").IsFullyPaid);
            var hist = _db.GetAccountHistory(acc, -1);
            // Sorted by price, the history holds the 105 sale debt, then the -80 collection.
            Assert.Equal(new[] { 105, -80.0 }, hist.OrderByDescending(h => h.PRICE).Select(h => (double)h.PRICE));
            // The balance is 105 − 80 = 25.
            Assert.Equal(25, _db.GetAccountsReport(1, "MUSTERI I2", -1, "", -1).Single().ACCOUNTHISTORYPRICE);

            // Removing the collection row leaves only the sale movement; the account can then be
            // deleted with that movement still on it.
            _db.RemoveAccountHistory(hist.Single(h => h.TYPE == 2).ID);
            Assert.Single(_db.GetAccountHistory(acc, -1));
            _db.DeleteAccount(acc);
            Assert.Empty(_db.GetAccounts(acc));
        }

        [Fact]
        public void ReturnOneLineOfAnOnCreditReceipt_RefundRowBalanceLowered_SecondReturnRefused()
        {
            var c = Catalog("I3");
            _db.AddBarcodeDimension("869120000004", "kahve", c[0], c[1], c[2], c[3], 10, 60, 45, 10, false, 5, 0, 0, 0, 0);
            int acc = Account(1, "MUSTERI I3");
            // Selling 2 at 60 from a stock of 10 leaves 8.
            long tid = OnCreditSale(acc, new SALESFACT { BARCODE = "869120000004", QUANTITY = 2, SALESPRICE = 60, BUYINGPRICE = 45 });
            Assert.Equal(8, _db.GetProduct("869120000004").QUANTITY);

            // WpfReceiptDetailsWindow.BtnReturn_Click for the selected line.
            var item = _db.GetReturnedTransactionItems(tid).Single();
            // The check is true while the line can still be returned and false once it has been,
            // which is what refuses a second return.
            Assert.True(_db.ReturnedAccountCheck(item.BARCODE, tid));
            // The return is a line of -2 at the original prices plus a TYPE 2 refund of -2 × 60 =
            // -120 on the same transaction; stock goes back to 10.
            _db.AddSalesfactList(new List<SALESFACT> { new SALESFACT { TRANSACTIONID = tid, BARCODE = item.BARCODE, TIMESTAMP = DateTime.Now, QUANTITY = -item.QUANTITY, SALESPRICE = item.SALESPRICE, BUYINGPRICE = item.BUYINGPRICE, KDV = item.KDV } },
                new List<PAYMENTHISTORY> { new PAYMENTHISTORY { TRANSACTIONID = tid, TYPE = 2, VALUE = -item.QUANTITY * item.SALESPRICE } });
            // Lowers the transaction's account movement by 120, from 120 to the 0 asserted below.
            _db.UpdateAccountHistoryPrice(60 * 2 * -1, tid);

            Assert.False(_db.ReturnedAccountCheck(item.BARCODE, tid));
            Assert.Equal(10, _db.GetProduct("869120000004").QUANTITY);
            Assert.Equal(0, _db.GetAccountBalanceByTransactionId(tid));
            // The receipt's payment rows are 3 from the sale and 2 from the refund.
            Assert.Equal(new[] { 2, 3 }, _db.GetPaymentHistory(tid).Select(p => (int)p.TYPE).OrderBy(t => t));
        }

        [Fact]
        public void KgLineOnTheInvoiceForm_KeptToTheGram_AmountsInLiraAlsoAfterRepricing()
        {
            var c = Catalog("I5");
            // The KG unit is added only when the database has none.
            if (_db.GetKG() == null) _db.AddUnit("KG");
            var kg = _db.GetKG();
            _db.AddBarcodeDimension("869120000005", "peynir", c[0], c[1], c[2], kg.UNITID, 2, 100, 80, 10, false, 0, 0, 0, 0, 0);
            using (var page = new MelsaFen.Component.InvoicePages.AddInvoicePage(0))
            {
                // 1234 g at 80 per kg with 10 % KDV, as the line dialog hands it back; then the repricing an owner pick runs.
                Call(page, "addProductToSalesGrid", new CustomBarcodedimension { BARCODE = "869120000005", NAME = "peynir", UNITID = kg.UNITID, UNITNAME = kg.NAME, QUANTITY = 1234, BUYINGPRICE = 80, SALESPRICE = 100, KDV = 10 });
                // The empty step checks the grid as first filled; the second pass runs
                // UpdateGridPrices and expects the same numbers.
                foreach (var step in new[] { "", "UpdateGridPrices" })
                {
                    if (step != "") Call(page, step);
                    var row = ((System.Windows.Forms.DataGridView)Get(page, "salesGrid")).Rows[0];
                    // Cell 3 shows 1.234 kg, and the total is 1.234 × 80 = 98.72. KDV is 10 % of
                    // that, 9.872, shown as 9.87.
                    Assert.Equal(new[] { 1.234, 98.72, 9.87 }, new[] { row.Cells[3].Value, ((System.Windows.Forms.Control)Get(page, "totalBalanceLabel")).Text,
                        ((System.Windows.Forms.Control)Get(page, "totalKdvLabel")).Text }.Select(Convert.ToDouble));
                }
            }
        }

        /// <summary>
        /// Only private instance members are looked up.
        /// </summary>
        private const BindingFlags Bf = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// GetField and GetMethod return null for a renamed member, so these helpers then throw
        /// NullReferenceException.
        /// </summary>
        private static object Get(object o, string f) => o.GetType().GetField(f, Bf).GetValue(o);
        private static object Call(object o, string m, params object[] a) => o.GetType().GetMethod(m, Bf).Invoke(o, a);

        [Fact]
        public async Task EDocumentList_TokenProvider_ListsTheSalesKeptOnThisPc()
        {
            // Keeps the id between 7,000,000,000 and 7,999,999,999, varying from run to run; the
            // basket id holds a new Guid so only this entry matches.
            long tid = DateTime.UtcNow.Ticks % 1000000000L + 7000000000L;
            string basket = "BSK-I12-" + Guid.NewGuid().ToString("N");
            TokenSaleRefStore.Save(TokenRefScope.Market, tid, new TokenSaleRefEntry { BasketId = basket, ReceiptNo = "0042", TotalAmount = 150, IsCard = true, SavedUtc = DateTime.UtcNow });

            // A range of today to today includes the entry saved just now.
            var rows = await EInvoiceDocumentsService.LoadAsync(PosProviderKind.Token, DateTime.Today, DateTime.Today, EBelgeDirection.Both);
            var row = Assert.Single(rows, r => r.Reference == basket);
            // "Kart" follows from IsCard, and the amount is written with two decimals and a comma
            // separator.
            Assert.Equal(new[] { "0042", "Kart", "150,00" }, new[] { row.InvoiceNumber, row.PaymentStatus, row.AmountText });
            // A window from 9 to 5 days back leaves the entry out, so the date range is applied.
            Assert.DoesNotContain(await EInvoiceDocumentsService.LoadAsync(PosProviderKind.Token, DateTime.Today.AddDays(-9), DateTime.Today.AddDays(-5), EBelgeDirection.Both), r => r.Reference == basket);
        }
    }
}
