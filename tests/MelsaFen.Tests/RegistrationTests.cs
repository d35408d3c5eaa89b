/*
 * Drives registration, licence polling, password recovery and user management through their
 * non-window helpers, against one loopback host that plays both licence server and OTP service.
 * The constructor points both base-URL settings at that host, and Dispose blanks them and stops
 * it, so each test talks only to loopback. Codes the host would send by SMS or e-mail are read
 * back from its Inbox, keyed by phone or address. Private form members are reached by reflection.
 * Record.Exception swallows the WPF boxes Mono cannot show, so the assertions check the state left
 * behind.
 */
using System;
using System.Linq;
using System.Reflection;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.Model.Api.Response;
using MelsaFen.utils;
using MelsaFen.utils.Register;
using RegistrationServers.StandIns;
using Xunit;

namespace MelsaFen.Tests
{
    /// <summary>
    /// Registration, licence polling, users and password recovery, below the WPF windows, with
    /// the licence host and registration panel as loopback stand-ins (the licence stand-in always refuses).
    /// </summary>
    [Collection("StockDatabase")]
    public class RegistrationTests : IClassFixture<FreshStockDatabase>, IDisposable
    {
        private readonly DBOperations _db = new DBOperations();
        private readonly LicenseHostStandIn _host = new LicenseHostStandIn();

        /// <summary>
        /// xUnit builds a new instance for each test, so both settings are rewritten before every
        /// test; the fixture argument is not otherwise used here.
        /// </summary>
        public RegistrationTests(FreshStockDatabase fx)
        {
            _db.UpdateSetting("LICENSE_SERVER_BASEURL", _host.BaseUrl);
            _db.UpdateSetting("OTP_SERVICE_BASEURL", _host.BaseUrl);
        }

        public void Dispose()
        {
            // Blanking the URLs keeps later classes on the same database from calling a host that
            // has already been disposed.
            _db.UpdateSetting("LICENSE_SERVER_BASEURL", "");
            _db.UpdateSetting("OTP_SERVICE_BASEURL", "");
            _host.Dispose();
        }

        [Fact]
        public void Register_OtpChecked_CompanySaved_LicenceRefusedAndKept()
        {
            // The host files the SMS under the +90 form of the ten-digit mobile given here.
            var otp = RegistrationOtpService.Target.Owner;
            Assert.True(RegistrationOtpService.SendCodeAsync(otp, "PROV-1", "Ayşe Demir", "5301112233").Result.Success);
            string sms = _host.Inbox["+905301112233"];
            // The wrong code is chosen so it can never equal the real one: if the SMS happens to
            // be 111111, then 222222 is sent instead.
            var wrong = RegistrationOtpService.VerifyCodeAsync(otp, "PROV-1", "Ayşe Demir", "5301112233", sms == "111111" ? "222222" : "111111").Result;
            Assert.False(wrong.Success);
            // One failed attempt leaves two, and the right code is still accepted after it.
            Assert.Contains("Kalan deneme: 2", wrong.Message);
            Assert.True(RegistrationOtpService.VerifyCodeAsync(otp, "PROV-1", "Ayşe Demir", "5301112233", sms).Result.Success);

            var company = new COMPANY { ID = "R1", LICENSEID = "R1", COMPANYNAME = "Yıldız Gıda", CONTACTNAME = "Ayşe", CONTACTSURNAME = "Demir",
                CONTACTMOBILE = "5301112233", CONTACTEMAIL = "", COMPANYADRESS = "Atatürk Cd. No:1 Çankaya/Ankara", COMPANYTAXNO = "", LICENSEKEY = "" };
            // RegisterPage.SaveCompany (its type holds WPF fields Mono cannot load): the installer's placeholder is replaced.
            using (var e = new StockDatabaseEntities())
            {
                // An installer-style placeholder row is written first, so that the save below has
                // something to replace.
                e.COMPANY.Add(new COMPANY { ID = "P1", COMPANYNAME = "FENRIRA", CONTACTNAME = "FENRIRA", COMPANYADRESS = "FENRIRA", LICENSEKEY = "" });
                e.SaveChanges();
            }
            // Single would throw if UpdateCompanyTrial added a row instead of overwriting the
            // placeholder, so these two asserts also prove the replacement happens in place.
            Assert.True(Program.IsPlaceholderCompany(_db.GetAllCompany().Single()));
            _db.UpdateCompanyTrial(company);
            Assert.Equal("Yıldız Gıda", _db.GetAllCompany().Single().COMPANYNAME);

            NewLicenseResponse response = LicenseHelper.SendNewLicense(company);
            Assert.True(LicenseRejection.IsRejection(response));
            LicenseRejection.SavePending(LicenseRejection.Parse(response));
            var pending = LicenseRejection.LoadPending();
            // The stored rejection flags e-mail but not phone. While it is pending, the start gate
            // sends the user back to registration, and no licence key is written.
            Assert.True(LicenseRejection.Marks(pending, LicenseRejection.FieldKeys.Email));
            Assert.False(LicenseRejection.Marks(pending, LicenseRejection.FieldKeys.Phone));
            Assert.Equal(Program.StartGate.Register, Program.NextStartGate(_db));
            Assert.Equal("", _db.GetAllCompany().Single().LICENSEKEY);
            // Clearing the pending rejection keeps it from steering the start gate of later tests.
            LicenseRejection.ClearPending();
        }

        [Fact]
        public void AwaitVerify_RefusedPollRetriesEveryMinute_StopsAfterFifteen()
        {
            // The static uuid is set to the form's own id, so that its blanking when polling stops
            // can be seen.
            LoginPage.refreshLicenseUuid = "uuid-1";
            using (var form = new AwaitVerify("uuid-1"))
            {
                // The private tick handler is invoked directly instead of waiting for the timer to
                // fire.
                var tick = typeof(AwaitVerify).GetMethod("timer_Tick", BindingFlags.NonPublic | BindingFlags.Instance);
                var timer = (System.Windows.Forms.Timer)typeof(AwaitVerify).GetField("timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                tick.Invoke(form, new object[] { timer, EventArgs.Empty });
                // After a refused (403) poll, the timer keeps running and its interval is set to
                // 60000 ms, one minute.
                Assert.Equal(60000, timer.Interval);
                Assert.True(timer.Enabled);
                Assert.Contains("403", (string)typeof(AwaitVerify).GetField("exMessage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));

                // With the counter at 14, the next tick is the fifteenth poll, where the form
                // gives up.
                typeof(AwaitVerify).GetField("counter", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, 14);
                // The closing notice is a WPF box, which Mono lacks: what counts is the stop before it.
                Record.Exception(() => tick.Invoke(form, new object[] { timer, EventArgs.Empty }));
                // Stopping both disables the timer and blanks the shared uuid.
                Assert.False(timer.Enabled);
                Assert.Equal("", LoginPage.refreshLicenseUuid);
            }
        }

        [Fact]
        public void ForgotPassword_CodeSentAndChecked_ThenNewPasswordSaved()
        {
            // Only the hash of "eski" is stored; the login at the end expects the plain "yeni" to
            // find exactly one user.
            _db.AddUsers("mudur", HashHelper.passToHash("eski"), "Admin");
            var sent = LicenseHelper.SendForgotPassword(new SendForgotPasswordModel { COMPANYID = "R1", FULLNAME = "mudur", PHONE = "", EMAIL = "ayse@ornek.com", LANGUAGE = "tr" });
            Assert.True(sent.Success);

            // A fixed wrong code has to be refused with the Turkish "Kod hatalı" error before the
            // mailed code is tried.
            var check = new CheckForgotPasswordModel { COMPANYID = "R1", FULLNAME = "mudur", PHONE = "", EMAIL = "ayse@ornek.com", CODE = "000000", LANGUAGE = "tr" };
            var refused = LicenseHelper.CheckForgotPasswordCode(check);
            Assert.False(refused.Success);
            Assert.Contains("Kod hatalı", refused.Error);
            // The real code is read from the inbox under the e-mail address it was sent to.
            check.CODE = _host.Inbox["ayse@ornek.com"];
            var ok = LicenseHelper.CheckForgotPasswordCode(check);
            Assert.True(ok.Success);

            // The username returned by the successful check names the user whose password is
            // replaced.
            Assert.True(_db.UpdateUserPassword(ok.Username, HashHelper.passToHash("yeni")));
            Assert.Single(LoginPage.TryLocalLogin("mudur", "yeni"));
        }
    }

    /// <summary>Users on a database of their own: the first-user gate needs a users table no other test has filled.</summary>
    [Collection("StockDatabase")]
    public class UsersTests : IClassFixture<FreshStockDatabase>
    {
        /// <summary>
        /// This class gets its own fixture instance, so the users table starts empty for the
        /// first-user gate.
        /// </summary>
        private readonly DBOperations _db = new DBOperations();

        [Fact]
        public void Users_FirstAddEditDelete_AdminAndUserWithSalesStay()
        {
            // AddFirstUser.CreateFirstUser sits in a form type holding WPF fields Mono cannot load; its gate is checked here.
            Assert.True(Program.NeedsFirstUser(_db));
            // In these calls, SaveUser returns null on success and a message when it refuses. A
            // null first argument adds a user, and a name edits that user.
            Assert.Null(MainPage.SaveUser(_db, null, "admin", "1", "1", "Admin", null));
            Assert.False(Program.NeedsFirstUser(_db));

            Assert.Null(MainPage.SaveUser(_db, null, "kasa7", "7", "7", "Kasiyer", null));
            // Passwords that do not match ("8" against "9") are refused, and so is an empty
            // original name with empty passwords.
            Assert.NotNull(MainPage.SaveUser(_db, null, "kasa8", "8", "9", "Kasiyer", null));
            Assert.NotNull(MainPage.SaveUser(_db, "", "kasa8", "", "", "Kasiyer", null));
            // Editing kasa7 changes its password and stores the dashboard flag string, which is
            // read back by the user's id.
            Assert.Null(MainPage.SaveUser(_db, "kasa7", "kasa7", "77", "77", "Kasiyer", "1010101010"));
            var kasa7 = _db.AddUserCheck("kasa7").Single();
            Assert.Equal("1010101010", _db.GetUserDashboardFlags(kasa7.ID));
            Assert.Single(LoginPage.TryLocalLogin("kasa7", "77"));
            // Changing the admin's password through this call is expected to be refused.
            Assert.NotNull(MainPage.SaveUser(_db, "admin", "admin", "2", "2", "Admin", null));

            Assert.Null(MainPage.SaveUser(_db, null, "kasa9", "9", "9", "Kasiyer", null));
            using (var e = new StockDatabaseEntities())
            {
                // This sale under kasa9's id is what keeps that user from being deleted below.
                e.SALESFACT.Add(new SALESFACT { TRANSACTIONID = 9, BARCODE = "869000900001", TIMESTAMP = DateTime.Now, QUANTITY = 1, SALESPRICE = 5, USERID = _db.AddUserCheck("kasa9").Single().ID });
                e.SaveChanges();
            }

            // Each name is deleted on a fresh page whose combo holds "admin" and that name, as the
            // private click handler reads the combo's text.
            foreach (var name in new[] { "admin", "kasa9", "kasa7" })
                using (var page = new DeleteUserPage())
                {
                    var combo = (System.Windows.Forms.ComboBox)typeof(DeleteUserPage).GetField("deleteUserCombobox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
                    combo.Items.AddRange(new object[] { "admin", name });
                    combo.Text = name;
                    // A refusal is shown in a WPF box, which Mono lacks; the users left tell the outcome.
                    Record.Exception(() => typeof(DeleteUserPage).GetMethod("btnDeleteuser1_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { page, EventArgs.Empty }));
                }
            // The result: admin stays, kasa9 stays because it has a sale, and kasa7 is removed.
            Assert.Single(_db.AddUserCheck("admin"));
            Assert.Single(_db.AddUserCheck("kasa9"));
            Assert.Empty(_db.AddUserCheck("kasa7"));
        }
    }
}
