/*
 * Tests the till logic below its WPF view against the shared stock database. The constructor
 * creates a category, subcategory, brand and cashier under a random tag and logs that cashier in.
 * Product registers a barcode with those ids, and Basket builds a Cart from the stored product
 * rows. Call and Field reach private SalesPage members by reflection, for discounts, the cart
 * list, the Octopus socket send and its port. Receipts are checked by printing to a CUPS PDF queue
 * and reading the file back, and the Octopus forward is checked by a loopback TCP listener.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.utils;
using Xunit;

namespace MelsaFen.Tests
{
    /// <summary>
    /// The till below its WPF view: baskets as SalesPage holds them, the sale through
    /// Cart.submitSales and DBOperations, the account links, discounts and the Octopus forward.
    /// Cart.AddToCart and the customer display reference WPF windows, so Mono cannot load them:
    /// baskets are filled here with the product rows AddToCart itself adds.
    /// </summary>
    [Collection("StockDatabase")]
    public class SalesTests : IClassFixture<FreshStockDatabase>
    {
        private readonly DBOperations _db = new DBOperations();
        /// <summary>
        /// Ids taken by Product, in order: category, subcategory, brand, KG unit; index 3 is used
        /// only for kg products.
        /// </summary>
        private readonly int[] _c;

        public SalesTests(FreshStockDatabase fx)
        {
            // A fresh six-character tag per test instance keeps the category, brand and user names
            // from clashing with rows left by earlier tests in the shared database.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            _db.AddCategory("SKAT" + tag);
            int cat = _db.GetCategoryID("SKAT" + tag);
            _db.AddSubCat("SALT" + tag, cat);
            _db.AddBrand("SMARKA" + tag);
            // The KG unit is created only if no earlier run added it, so repeated runs reuse one
            // row.
            if (_db.GetKG() == null) _db.AddUnit("KG");
            _c = new[] { cat, _db.GetSubCategoryID("SALT" + tag), _db.GetBrandID("SMARKA" + tag), _db.GetKG().UNITID };
            _db.AddUsers("kasa" + tag, HashHelper.passToHash("1"), "Kasiyer");
            // Later sales are recorded under this cashier, so the constructor must finish before
            // any submitSales call.
            DBOperations.activeUser = _db.Login("kasa" + tag, HashHelper.passToHash("1")).Single().ID;
        }

        private string Product(string barcode, double qty, double price, double price3 = 0, bool kg = false)
        {
            // Piece products use the existing adet unit, and kg products use the KG unit from _c.
            int unit = kg ? _c[3] : _db.GetAdetUnit().UNITID;
            _db.AddBarcodeDimension(barcode, "urun " + barcode, _c[0], _c[1], _c[2], unit, qty, price, 1, 10, false, 0, 0, price3, 0, 0);
            return barcode;
        }

        /// <summary>A basket line as Cart.AddToCart adds it: the product row with QUANTITY set, total at the tier.</summary>
        private Cart Basket(int tier, params Tuple<string, double>[] lines)
        {
            var cart = new Cart();
            foreach (var l in lines)
            {
                BARCODEDIMENSION p = _db.GetProduct(l.Item1);
                p.QUANTITY = l.Item2;
                cart.cartList.Add(p);
                // At tier 2 a product with SALESPRICE3 set is charged that price, and any other
                // product is charged SALESPRICE; for example, 3 units at a tier-3 price of 4 add
                // 12.
                cart.totalPrice += l.Item2 * (tier == 2 && p.SALESPRICE3.HasValue ? p.SALESPRICE3.Value : p.SALESPRICE);
            }
            return cart;
        }

        /// <summary>
        /// Finds a non-public instance method by name and invokes it; the args must match its
        /// parameter list exactly.
        /// </summary>
        private static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        /// <summary>
        /// Reads a non-public instance field and casts it to T.
        /// </summary>
        private static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        [Fact]
        public void SecondOpenSaleAtPriceTier3_RecordsTier3PriceAndKeepsTheFirstBasket()
        {
            string a = Product("869100100001", 10, 5, 4);
            Cart first = Basket(0, Tuple.Create(a, 1.0)), second = Basket(2, Tuple.Create(a, 3.0));
            // Three units at the tier-3 price of 4, not the base price of 5.
            Assert.Equal(12, second.totalPrice);

            long tid = _db.NewTransactionId();
            var pay = new List<PAYMENTHISTORY> { new PAYMENTHISTORY { TYPE = 0, VALUE = second.totalPrice } };
            SalesPage.StampPaymentTransactionIds(pay, tid);
            second.submitSales(tid, (int)Constants.PAYMENT_TYPE.CASH, 0, "", "", "", "", 2, pay);

            Assert.Equal(4, _db.getProductsWithTransactionId(tid).Single().SALESPRICE);
            Assert.Equal(12, _db.GetPaymentHistory(tid).Single().VALUE);
            // Stock falls from 10 to 7 by the three sold units; the first basket's single unit was
            // never submitted.
            Assert.Equal(7, _db.GetProduct(a).QUANTITY);
            Assert.Empty(second.cartList);
            Assert.Single(first.cartList);
        }

        [Fact]
        public void KgLineTakesGrams_DecrementRemoveAndClearKeepTheTotal()
        {
            string kg = Product("869100200001", 10, 40, 0, true), piece = Product("869100200002", 10, 5);
            Cart cart = Basket(0, Tuple.Create(kg, 1.5), Tuple.Create(piece, 3.0));
            // 1.5 kg at 40 plus 3 pieces at 5 gives 60 + 15 = 75.
            Assert.Equal(75, cart.totalPrice);

            // For a kg line the amount is given in grams, so 500 becomes a quantity of 0.5.
            cart.changeAmount(kg, 500);
            Assert.Equal(0.5, cart.cartList[0].QUANTITY);
            Assert.True(cart.decrementFromCart(piece, 1));
            // 0.5 kg at 40 plus 2 pieces at 5 gives 20 + 10 = 30; the comparison allows six
            // decimal places of float error.
            Assert.Equal(30, cart.totalPrice, 6);
            cart.removeFromCart(kg);
            Assert.Equal(10, cart.totalPrice, 6);
            cart.ClearCart();
            Assert.Empty(cart.cartList);
            Assert.Equal(0, cart.totalPrice);
        }

        [Fact]
        public void PercentThenAmountDiscount_CappedAtProductTotal_AndStored()
        {
            var page = new SalesPage();
            // Uses the page's own first basket so that makeDiscount acts on it.
            Cart cart = Field<List<Cart>>(page, "cart")[0];
            Cart filled = Basket(0, Tuple.Create(Product("869100300001", 10, 5), 2.0), Tuple.Create(Product("869100300002", 10, 20), 1.0));
            cart.cartList.AddRange(filled.cartList);
            cart.totalPrice = filled.totalPrice;

            // 10 % off 2×5 + 1×20 = 30 leaves 27.
            Call(page, "makeDiscount", "%İ", 10.0);
            Assert.Equal(27, cart.totalPrice, 6);
            // An amount of 50 is larger than the 27 still due, so the discount line is held at 27
            // and the total reaches 0.
            Call(page, "makeDiscount", "-İ", 50.0);
            Assert.Equal(27, cart.cartList.Single(x => x.BARCODE == "-İ").QUANTITY, 6);
            Assert.Equal(0, cart.totalPrice, 6);

            long tid = _db.NewTransactionId();
            cart.submitSales(tid, 0, 0, "", "", "", "", 0, new List<PAYMENTHISTORY> { new PAYMENTHISTORY { TRANSACTIONID = tid, TYPE = 0, VALUE = 0 } });
            var rows = _db.getProductsWithTransactionId(tid);
            // Two product rows plus one row for each discount line, and the stored quantities
            // times prices cancel to 0.
            Assert.Equal(4, rows.Count);
            Assert.Equal(0, rows.Sum(r => r.QUANTITY * r.SALESPRICE), 6);
        }

        [Fact]
        public void QuickSaleSlot21_FallsOnTab2_TabRenamed_TileRemoved()
        {
            string a = Product("869100400001", 1, 3);
            _db.AddQuickSalesProduct(a, 21);
            int max = _db.GetQuickSalesMaxCount();
            int slot = _db.FastSales().Single(p => p.BARCODE == a).QUICKSALES;
            // The slot asked for was 21, and the test checks only that the stored slot lies on the
            // second tab, past one tab's maximum and within two.
            Assert.True(slot > max && slot <= 2 * max);

            // The name is saved with surrounding spaces and read back trimmed.
            _db.SaveQuickSalesTabName(1, " İçecekler ");
            Assert.Equal("İçecekler", _db.LoadQuickSalesTabNames()[1]);
            _db.DeleteQuickSalesProduct(a);
            Assert.DoesNotContain(_db.FastSales(), p => p.BARCODE == a);
        }

        [Fact]
        public void FindByNameFragment_AndPriceCheck()
        {
            string a = Product("869100500001", 1, 7.5);
            // Product stores the name as "urun " + barcode, so part of the barcode also matches by
            // name.
            Assert.Contains(_db.GetProductByName("100500001"), p => p.BARCODE == a);
            Assert.Equal(7.5, _db.GetProduct(a).SALESPRICE);
        }

        [Fact]
        public void SplitSaleWithAccountShare_WritesSaleStockPaymentAndAccountDebtAndCollection()
        {
            Assert.True(_db.AddAccount(1, "MUSTERI S6", "", "", "", "", "", "", "", "", "", 0, 1, out string msg), msg);
            int acc = _db.GetAccounts(-1, "MUSTERI S6", -1, null).Single().ID;
            string a = Product("869100600001", 10, 5), b = Product("869100600002", 4, 20);
            Cart cart = Basket(0, Tuple.Create(a, 2.0), Tuple.Create(b, 1.0));

            // As WpfPartialPaymentWindow returns an account share: one ON_CREDIT row for the total,
            // the cash taken now as a pending collection.
            long tid = _db.NewTransactionId();
            var pay = new List<PAYMENTHISTORY> { new PAYMENTHISTORY { TYPE = (byte)PaymentMethod.ON_CREDIT, VALUE = 30 } };
            SalesPage.StampPaymentTransactionIds(pay, tid);
            // The account is linked before submitSales, with 30 owed and a 10 cash share.
            SalesPage.CommitOnCreditAccountLinks(_db, tid, 30, acc, new List<Tuple<int, double, string>> { Tuple.Create((int)PaymentMethod.CASH, 10.0, "") });
            cart.submitSales(tid, (int)Constants.PAYMENT_TYPE.PARTIAL, 0, "", "", "", "", 0, pay);

            Assert.Equal(2, _db.getProductsWithTransactionId(tid).Count);
            Assert.Equal(3, _db.GetPaymentHistory(tid).Single().TYPE);
            Assert.Equal(8, _db.GetProduct(a).QUANTITY);
            var history = _db.GetAccountHistory(acc, -1);
            // Sorted descending: the 30 debt for the sale, then the 10 collection stored as -10.
            Assert.Equal(new[] { 30.0, -10.0 }, history.OrderByDescending(h => h.PRICE).Select(h => (double)h.PRICE));
            Assert.All(history, h => Assert.Equal(tid, h.TRANSACTIONID));
        }

        /// <summary>Text of the first PDF the CUPS queue "PDF" (cups-pdf, set up by .ci/run) wrote since start that holds every mark.</summary>
        internal static string PrintedPdf(DateTime start, params string[] marks)
        {
            // Fails early with a setup hint when the PDF printer queue is absent.
            Assert.True(System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>().Contains("PDF"),
                "CUPS queue 'PDF' missing: .ci/run installs cups, cups-pdf, poppler-utils and adds it");
            string outDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            string text = null;
            // Polls up to 100 times with a 100 ms sleep after each pass, about ten seconds in all,
            // because the printed file is written asynchronously.
            for (int i = 0; i < 100 && text == null; i++, System.Threading.Thread.Sleep(100))
                foreach (string f in Directory.Exists(outDir) ? Directory.GetFiles(outDir, "*.pdf").Where(f => File.GetLastWriteTimeUtc(f) >= start) : new string[0])
                {
                    var p = Process.Start(new ProcessStartInfo("pdftotext", "-raw \"" + f + "\" -") { UseShellExecute = false, RedirectStandardOutput = true });
                    string t = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    // A file is taken only if its pdftotext output holds every mark, which skips
                    // PDFs printed by other tests in the same window.
                    if (marks.All(t.Contains)) text = t;
                }
            Assert.NotNull(text);
            return text;
        }

        /// <summary>
        /// The receipt of a two-line sale with a 10 % and a 4,50 discount, printed by Cart.submitSales through
        /// POSPrint to the PDF queue and read back with pdftotext: a discount prints as one item at its total.
        /// </summary>
        [Fact]
        public void ReceiptOfTwoLinesAndDiscount_PrintedToThePdfQueue()
        {
            // One second of slack before now, so a file whose write time is slightly earlier than
            // this reading is still found.
            DateTime start = DateTime.UtcNow.AddSeconds(-1);
            // A unique receipt title serves as the mark that picks this receipt's PDF.
            string title = "FIS" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();

            var page = new SalesPage();
            Cart cart = Field<List<Cart>>(page, "cart")[0];
            Cart filled = Basket(0, Tuple.Create(Product("869100610001", 10, 5), 2.0), Tuple.Create(Product("869100610002", 10, 20), 1.0));
            cart.cartList.AddRange(filled.cartList);
            cart.totalPrice = filled.totalPrice;
            Call(page, "makeDiscount", "%İ", 10.0);
            Call(page, "makeDiscount", "-İ", 4.5);
            long tid = _db.NewTransactionId();
            cart.submitSales(tid, (int)Constants.PAYMENT_TYPE.CASH, 1, "PDF", "POS-80", title, "SUBE", 0,
                new List<PAYMENTHISTORY> { new PAYMENTHISTORY { TRANSACTIONID = tid, TYPE = 0, VALUE = 22.5 } });

            string text = PrintedPdf(start, title);
            Assert.Contains("Ödeme Şekli: Nakit", text);
            Assert.Contains("URUN 869100610001", text);
            Assert.Contains("2 adet x 5,00 = 10,00", text);
            Assert.Contains("1 adet x 20,00 = 20,00", text);
            // 10 % of 30 prints as one item of -3,00, and the amount discount prints as one item
            // of -4,50, leaving 30 − 3 − 4,50 = 22,50.
            Assert.Contains("1 adet x -3,00 = -3,00", text);
            Assert.Contains("1 adet x -4,50 = -4,50", text);
            Assert.Contains("İŞLEM TUTARI : 22,50 TL", text);
            Assert.Contains("***MALİ DEĞERİ YOKTUR***", text);
        }

        [Fact]
        public void ReturnOfTheBasket_NegativeLinesRefundRowAndStockBack()
        {
            string a = Product("869100700001", 5, 8);
            Cart cart = Basket(0, Tuple.Create(a, 2.0));
            cart.returnProduct(1, 0);

            // Reads the id one below the next one issued, taken as the id the return used.
            long tid = _db.NewTransactionId() - 1;
            // Quantity 2 is returned as -2, refunded as 2 × 8 = -16, and stock rises from 5 to 7.
            Assert.Equal(-2, _db.getProductsWithTransactionId(tid).Single().QUANTITY);
            var refund = _db.GetPaymentHistory(tid).Single();
            Assert.Equal((byte)TransactionType.RETURN, refund.TYPE);
            Assert.Equal(-16, refund.VALUE);
            Assert.Equal(7, _db.GetProduct(a).QUANTITY);
        }

        [Fact]
        public void ScannedBarcodeForwardedToOctopus_OnLoopback()
        {
            // Port 0 lets the OS choose a free loopback port, which is then written into the
            // page's private Port field.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var page = new SalesPage();
                typeof(SalesPage).GetField("Port", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, ((IPEndPoint)listener.LocalEndpoint).Port);
                Call(page, "sendToSocketOctopus", "8691009000011");
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    var buf = new byte[64];
                    int n = peer.GetStream().Read(buf, 0, buf.Length);
                    // The bytes received are decoded with the platform default encoding and must
                    // equal the scanned barcode exactly.
                    Assert.Equal("8691009000011", Encoding.Default.GetString(buf, 0, n));
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void OctopusConnectionClosedAfterTheBarcode()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var page = new SalesPage();
                typeof(SalesPage).GetField("Port", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, ((IPEndPoint)listener.LocalEndpoint).Port);
                Call(page, "sendToSocketOctopus", "8691009000028");
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    // A five-second receive timeout makes a connection that is left open fail the
                    // test instead of hanging.
                    peer.ReceiveTimeout = 5000;
                    var buf = new byte[64];
                    Assert.Equal(13, peer.GetStream().Read(buf, 0, buf.Length));
                    // After the 13 barcode bytes, a read of 0 shows that the sender closed the
                    // connection.
                    Assert.Equal(0, peer.GetStream().Read(buf, 0, buf.Length));
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void StandardScaleKgFrame_ReadAsGrams_InTurkishAndEnglishCulture()
        {
            var held = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // "1.250kg" must give 1250 grams in both cultures, although tr-TR uses a comma as
                // its decimal separator.
                foreach (string c in new[] { "en-US", "tr-TR" })
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(c);
                    Assert.True(MelsaFen.utils.Scale.ScaleProtocols.TryParseGrams(MelsaFen.utils.Scale.ScaleModel.Standart_Fenrira, "S  1.250kg", out decimal grams));
                    Assert.Equal(1250m, grams);
                }
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = held; }
        }
    }
}
