/*
 * Exercises the start-up and registration decisions that Program.Main, the login form and the
 * registration form make, by calling the same static methods those forms call.
 * Program.NextStartGate is called again after each change to the store's state: company row, first
 * user, license, pending rejection. Every call must return the gate for that state. Login,
 * registration validation, version checks, sidebar translation, the progress modal and the startup
 * backup are each covered by their own test. The tests share one database fixture, so any user,
 * setting or company they leave behind is seen by the tests that run after them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MelsaFen.Business;
using MelsaFen.Component.GeneralPages;
using MelsaFen.Data.utils;
using MelsaFen.Props;
using MelsaFen.utils;
using MelsaFen.utils.Register;
using Xunit;

namespace MelsaFen.Tests
{
    /// <summary>Start and registration: what Program.Main, the login form and the
    /// registration form decide, through the methods they call; the forms themselves host WPF and do not run under Mono.</summary>
    [Collection("StockDatabase")]
    public class ShellTests : IClassFixture<FreshStockDatabase>
    {
        [Fact]
        public void StartUp_PreparesTheDatabase_ThenGatesGoRegisterLicenseLogin()
        {
            // PrepareDatabase must seed ACTIVE_INTEGRATION as "0" and create the internal super
            // user; with no company row yet, the gate is Register.
            Program.PrepareDatabase();
            var db = new DBOperations();
            Assert.Equal("0", db.GetSetting("ACTIVE_INTEGRATION"));
            Assert.Contains(db.GetAllUsers(), u => u.USERNAME == SecurityCredentials.InternalSuperUsername);
            Assert.Equal(Program.StartGate.Register, Program.NextStartGate(db));

            using (var e = new StockDatabaseEntities())
            {
                // A company row whose license key is empty still leads to Register.
                e.COMPANY.Add(new COMPANY { ID = "P1", COMPANYNAME = "FENRIRA", CONTACTNAME = "FENRIRA", COMPANYADRESS = "FENRIRA", LICENSEKEY = "" });
                e.SaveChanges();
            }
            Assert.Equal(Program.StartGate.Register, Program.NextStartGate(db));

            db.UpdateCompanyTrial(new COMPANY { ID = "C1", COMPANYNAME = "Yıldız Gıda", CONTACTNAME = "Ayşe", COMPANYADRESS = "Atatürk Cd. No:1 Çankaya/Ankara", LICENSEKEY = "" });
            // Registered, no store user: every start asks for the first one (AddFirstUser saves it so; its type holds WPF fields).
            Assert.Equal(Program.StartGate.FirstUser, Program.NextStartGate(db));
            // Once a store user exists, the gate moves on to License; entering a license then
            // moves it on to Login.
            db.AddUsers("yonetici", HashHelper.passToHash("1"), "Admin");
            Assert.Equal(Program.StartGate.License, Program.NextStartGate(db));
            db.EnterLicense("ABCD1234ABCD1234");
            Assert.Equal(Program.StartGate.Login, Program.NextStartGate(db));

            // A pending license rejection sends the start back to Register even though the store
            // is licensed; it is cleared afterwards so later tests do not inherit it.
            LicenseRejection.SavePending(new LicenseRejection.RejectionInfo { Reason = "Adres eksik", Fields = new[] { "STREET" } });
            Assert.Equal(Program.StartGate.Register, Program.NextStartGate(db));
            LicenseRejection.ClearPending();
        }

        [Fact]
        public void Login_RightPasswordOpensTheSession_WrongOneIsRefused()
        {
            var db = new DBOperations();
            db.AddUsers("kasa1", HashHelper.passToHash("1234"), "Kasiyer");
            Assert.False(Program.NeedsFirstUser(db));
            // Cleared first so the assertion after the wrong password proves that a failed login
            // leaves the session empty.
            MainPage.user = null;

            Assert.Empty(LoginPage.TryLocalLogin("kasa1", "12345"));
            Assert.Null(MainPage.user);

            // The spaces around the username are trimmed; on success the returned list itself
            // becomes MainPage.user, and the user's ID becomes DBOperations.activeUser.
            var users = LoginPage.TryLocalLogin(" kasa1 ", "1234");
            Assert.Equal("kasa1", Assert.Single(users).USERNAME);
            Assert.Same(users, MainPage.user);
            Assert.Equal(users[0].ID, DBOperations.activeUser);
            // A cashier login does not grant the right to manage VAT rates.
            Assert.False(KdvRatesAccess.CanManage);
            Assert.True(db.DeleteUser("kasa1")); // the start test wants a store with no user, whichever runs first
        }

        [Fact]
        public void Registration_FieldsCheckedAsRegisterPageChecksThem()
        {
            // Only the phone, district, tobacco/alcohol flag and cigarette TAPDK number change
            // between cases; every other field is filled with a valid value.
            List<string> Check(string phone, string district, int tobaccoAlcohol, string cigaretteTapdk) =>
                RegisterPageValidation.ValidateRequiredFields("Yıldız Gıda Market", "Ayşe", "Demir", phone, "ayse@ornek.com",
                    "Ankara", district, "Atatürk Caddesi", "12/A", "", tobaccoAlcohol, cigaretteTapdk, "", false, "");

            // A mobile number is accepted with or without +90 and with spaces or parentheses; a
            // TAPDK number is needed only when the tobacco/alcohol flag is 1.
            Assert.Empty(Check("(530) 123 45 67", "Çankaya", 1, "12345678PT"));
            Assert.Empty(Check("+90 530 123 45 67", "Çankaya", 0, ""));
            // Three fields are broken here: a number that does not start with 5, an empty
            // district, and a TAPDK number without its suffix, so exactly three messages are
            // expected. The assertions check two of them by their text.
            var problems = Check("0430 123", "", 1, "12345678");
            Assert.Equal(3, problems.Count);
            Assert.Contains(problems, p => p.Contains("5 ile başlamalı"));
            Assert.Contains(problems, p => p.Contains("Sigara Tapdk"));
        }

        [Fact]
        public void Version_TheReleaseNotesLastOne_ReadByNotesAndUpdateCheck()
        {
            var v = typeof(Program).Assembly.GetName().Version;
            // The Major.Minor of the built assembly must have release notes marked as a major
            // release.
            Assert.True(VersionReleaseNotesProvider.GetNotesForVersion(v.Major + "." + v.Minor).IsMajorRelease);
            BackupServersForTests.PointSettings();
            // The text of check.xml is kept so that the finally block can restore it.
            string xml = Path.Combine(BackupServersForTests.S3.Root, BackupServersForTests.Bucket, "UPDATER", "check.xml"), held = File.ReadAllText(xml);
            File.WriteAllText(xml, held.Replace("99.0.0.0", "3.25.0.0"));
            // The cache is cleared both before the check and after the restore, so neither this
            // test nor a later one reads stale XML.
            ServerHelper.InvalidateCheckXmlCache();
            try { Assert.False(new Update().CheckUpdate()); }
            finally { File.WriteAllText(xml, held); ServerHelper.InvalidateCheckXmlCache(); }
        }

        /// <summary>The hidden menu MainPage hands to the sidebar offers Fiyat Güncelleme (İşletme) and
        /// Devir İşlemleri (Sistem), and MainPage_Load's Translate turns every text of it into English and Arabic.</summary>
        [Fact]
        public void Sidebar_PriceUpdateAndTransferInTheirGroups_EveryTextTranslated()
        {
            // Each tuple gives a top-level group text, the Name of an item and the item's expected
            // text. Find only searches the group's direct items.
            var menu = MainPage.BuildMenuStrip();
            foreach (var item in new[] { ("İşletme", "priceUpdateToolStripMenuItem", "Fiyat Güncelleme"), ("Sistem", "transferMarketToolStripMenuItem", "Devir İşlemleri") })
                Assert.Equal(item.Item3, Assert.Single(menu.Items.OfType<ToolStripMenuItem>().Single(g => g.Text == item.Item1).DropDownItems.Find(item.Item2, false)).Text);

            // Walks the menu recursively, listing each item's text before the texts of its
            // children, so every menu built the same way gives the same order.
            IEnumerable<string> Texts(ToolStripItemCollection items) => items.OfType<ToolStripMenuItem>().SelectMany(i => Texts(i.DropDownItems).Prepend(i.Text));
            string[] Sidebar(string language)
            {
                // A new strip is built for each language, so each translation starts from the
                // original texts.
                var strip = MainPage.BuildMenuStrip();
                TranslateHelper.choosenLanguage = language;
                using (var form = new Form { Controls = { strip } })
                {
                    TranslateHelper.Translate(form.Controls, form);
                    return Texts(strip.Items).ToArray();
                }
            }
            try
            {
                string[] tr = Sidebar("TR"), en = Sidebar("EN"), ar = Sidebar("AR");
                // Entries are compared by position: at every index, the Turkish, English and
                // Arabic texts must all differ from one another.
                Assert.Empty(tr.Where((t, i) => en[i] == t || ar[i] == t || ar[i] == en[i]));
            }
            finally { TranslateHelper.choosenLanguage = "TR"; }
        }

        /// <summary>Basket's worker shows the progress modal; the work may end before its Load.</summary>
        [Fact]
        public void ProgressModal_WorkEndedBeforeLoad_StillCloses()
        {
            // Clearing the flag before the modal is created means the work has already finished
            // when the modal's Load runs.
            GardatixProgressModal.isLoading = false;
            var modal = new GardatixProgressModal();
            modal.Show();
            // Messages are pumped for up to 60 × 50 ms = 3 s so that Load can run and close the
            // modal.
            for (int i = 0; i < 60 && !modal.IsDisposed; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
            Assert.True(modal.IsDisposed);
        }

        [Fact]
        public void Start_BackupUploaded_NotAgainWithinTwoHours()
        {
            // Kept so it can be restored after BackupTests has pointed the store somewhere else.
            string db = FileProps.DatabasePath;
            // A store pointed at the backup stand-ins, as BackupTests sets it up; the call is MainPage.ShowStartupPopups' (WPF).
            using (new BackupTests())
            {
                new BackupHelper().DeleteTemp();
                // Counts the upload log entries whose Status is "True"; the first call must add
                // exactly one, and a second call made straight afterwards must add none.
                int uploads = BackupServersForTests.Api.Logs.Count(l => l.Status == "True");
                new BackupHelper().BackUpWithCheckDate();
                Assert.Equal(uploads + 1, BackupServersForTests.Api.Logs.Count(l => l.Status == "True"));
                new BackupHelper().BackUpWithCheckDate();
                Assert.Equal(uploads + 1, BackupServersForTests.Api.Logs.Count(l => l.Status == "True"));
            }
            FileProps.SetRemoteDatabasePath(db);
        }
    }
}
