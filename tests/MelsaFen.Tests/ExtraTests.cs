/*
 * Exercises WinForms and helper code below the WPF layer, using reflection to reach private
 * members. Call and Field reach private instance methods and fields, so QrLicense's load handler
 * can draw the company QR code and its send handler can be driven with a wrong key.
 * LicenseRejection is checked for parsing, saving, reading and clearing a pending refusal.
 * GeoLocationProbe's private parser runs under Turkish culture. A partial return writes a negative
 * sales line and a negative RETURN payment on the same transaction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using MelsaFen.Data.utils;
using MelsaFen.Model.Api.Response;
using MelsaFen.utils.Register;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelsaFen.Tests
{
    /// <summary>
    /// The licence form, the licence refusal kept for the registration form, and the
    /// receipt-based partial return, below the WPF windows that Mono cannot load.
    /// </summary>
    [Collection("StockDatabase")]
    public class ExtraTests : IClassFixture<FreshStockDatabase>
    {
        private readonly DBOperations _db = new DBOperations();

        private static object Call(object target, string method, params object[] args)
        {
            // Finds a non-public instance method by name alone, so the name must have a single
            // overload; public methods are not found.
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        private static T Field<T>(object target, string name)
        {
            // Reads a non-public instance field declared on the target's own runtime type and
            // casts it to T; private fields of base classes are not found.
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        [Fact]
        public void QrLicense_ShowsTheCompanyAsQr_AndRefusesAWrongKey()
        {
            using (var e = new StockDatabaseEntities())
            {
                e.COMPANY.Add(new COMPANY { ID = "Q1", COMPANYNAME = "Yıldız Gıda", CONTACTNAME = "Ayşe", COMPANYADRESS = "Atatürk Cd. No:1", LICENSEKEY = "" });
                e.SaveChanges();
            }

            using (var form = new QrLicense())
            {
                // The load handler is called directly, as the form is never shown; it puts the
                // company as JSON into the QR image, which ZXing decodes back here.
                Call(form, "addBrand_Load", form, EventArgs.Empty);
                var qr = new ZXing.BarcodeReader().Decode((Bitmap)Field<System.Windows.Forms.PictureBox>(form, "pictureBox1").Image);
                Assert.Equal("Yıldız Gıda", (string)JObject.Parse(qr.Text)["COMPANYNAME"]);

                Field<MetroFramework.Controls.MetroTextBox>(form, "txtNewLicense").Text = "yanlis-anahtar-0000";
                // The refusal's message box is a WPF window, which Mono lacks: what counts is that the
                // key check stopped before EnterLicense and the form did not report success.
                Record.Exception(() => Call(form, "btnSend_Click", form, EventArgs.Empty));
                Assert.Equal("", _db.GetAllCompany().Single().LICENSEKEY);
                Assert.NotEqual(System.Windows.Forms.DialogResult.OK, form.DialogResult);
            }
        }

        [Fact]
        public void LicenceRefusal_KeptUntilCleared_WithTheFieldsToMend()
        {
            // A Revoked code of 200 yields no refusal, while " 220 " with a reason and fields
            // yields one. " phone " is trimmed and marks the Phone key, and the unknown YENI_ALAN
            // appears in the message as given.
            Assert.Null(LicenseRejection.Parse(new NewLicenseResponse { Revoked = "200" }));
            var info = LicenseRejection.Parse(new NewLicenseResponse { Revoked = " 220 ", RejectReason = "Adres eksik", InvalidFields = new[] { " phone ", "YENI_ALAN" } });
            LicenseRejection.SavePending(info);

            var pending = LicenseRejection.LoadPending();
            Assert.True(LicenseRejection.Marks(pending, LicenseRejection.FieldKeys.Phone));
            Assert.False(LicenseRejection.Marks(pending, LicenseRejection.FieldKeys.Email));
            Assert.Contains("İşletme Sahibi Telefon", pending.BuildMessage());
            Assert.Contains("YENI_ALAN", pending.BuildMessage());
            LicenseRejection.ClearPending();
            Assert.Null(LicenseRejection.LoadPending());
        }

        [Fact]
        public void GeoProbe_NumericCoordinates_ReadUnderTurkishCulture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Turkish culture uses a comma as decimal separator, so the parser must read 39.92
            // without depending on the thread culture; the previous culture is restored in
            // finally.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("tr-TR");
            try
            {
                var geo = (GeoLocationProbe.GeoResult)typeof(GeoLocationProbe).GetMethod("ParseIpApiCom", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { JObject.Parse("{\"status\":\"success\",\"lat\":39.92,\"lon\":32.85}") });
                Assert.Equal(39.92, geo.Latitude);
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void PartialReturn_OnTheReceipt_LeavesTheRestReturnable()
        {
            var c = _db.Catalog("I");
            // Stock 10; selling 3 leaves 7, and returning 1 brings it to 8.
            _db.AddBarcodeDimension("869100900001", "iade urun", c[0], c[1], c[2], c[3], 10, 12.5, 8, 10, false, 0, 0, 0, 0, 0);

            long tid = _db.NewTransactionId();
            _db.AddSalesfactList(
                new List<SALESFACT> { new SALESFACT { TRANSACTIONID = tid, BARCODE = "869100900001", TIMESTAMP = DateTime.Now, QUANTITY = 3, SALESPRICE = 12.5, BUYINGPRICE = 8, KDV = 10 } },
                new List<PAYMENTHISTORY> { new PAYMENTHISTORY { TRANSACTIONID = tid, TYPE = 0, VALUE = 37.5 } });

            // As WpfPartialReturnWindow.btnIadeOnayla_Click writes a return of 1 of the 3 sold.
            var sold = _db.GetReturnedTransactionItems(tid).Single(x => x.QUANTITY > 0);
            // The return reuses the sold line's price, buying price and KDV with quantity −1, and
            // books −12.5 as a RETURN payment on the same transaction id.
            _db.AddSalesfactList(
                new List<SALESFACT> { new SALESFACT { TRANSACTIONID = tid, BARCODE = sold.BARCODE, TIMESTAMP = DateTime.Now, QUANTITY = -1, SALESPRICE = sold.SALESPRICE, BUYINGPRICE = sold.BUYINGPRICE, KDV = sold.KDV } },
                new List<PAYMENTHISTORY> { new PAYMENTHISTORY { TRANSACTIONID = tid, TYPE = (byte)TransactionType.RETURN, VALUE = -12.5 } });

            Assert.Equal(8, _db.GetProduct("869100900001").QUANTITY);
            // LoadItemsForTransaction reads the receipt back: sold minus returned is what is left.
            var lines = _db.GetReturnedTransactionItems(tid);
            // Sold lines sum to 3 and returned lines to −1, so 3 + (−1) = 2 remain returnable.
            Assert.Equal(2, lines.Where(x => x.QUANTITY > 0).Sum(x => x.QUANTITY) + lines.Where(x => x.QUANTITY < 0).Sum(x => x.QUANTITY));
            Assert.Equal(-12.5, _db.GetPaymentHistory(tid).Single(p => p.TYPE == (byte)TransactionType.RETURN).VALUE);
        }
    }
}
