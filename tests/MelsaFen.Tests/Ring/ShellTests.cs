using System.Collections.Generic;
using System.Linq;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.utils;
using MelsaFen.utils.Register;
using Xunit;

namespace MelsaFen.Tests.Ring
{
    /// <summary>Start (issue 5) and registration (issue 9): what Program.Main, the login form and the
    /// registration form decide, through the methods they call; the forms themselves host WPF and do not run under Mono.</summary>
    [Collection("StockDatabase")]
    public class ShellTests : IClassFixture<FreshStockDatabase>
    {
        [Fact]
        public void StartUp_PreparesTheDatabase_ThenGatesGoRegisterLicenseLogin()
        {
            Program.PrepareDatabase();
            var db = new DBOperations();
            Assert.Equal("0", db.GetSetting("ACTIVE_INTEGRATION"));
            Assert.Contains(db.GetAllUsers(), u => u.USERNAME == SecurityCredentials.InternalSuperUsername);
            Assert.Equal(Program.StartGate.Register, Program.NextStartGate(db));

            using (var e = new StockDatabaseEntities())
            {
                e.COMPANY.Add(new COMPANY { ID = "P1", COMPANYNAME = "FENRIRA", CONTACTNAME = "FENRIRA", COMPANYADRESS = "FENRIRA", LICENSEKEY = "" });
                e.SaveChanges();
            }
            Assert.Equal(Program.StartGate.Register, Program.NextStartGate(db));

            db.UpdateCompanyTrial(new COMPANY { ID = "C1", COMPANYNAME = "Yıldız Gıda", CONTACTNAME = "Ayşe", COMPANYADRESS = "Atatürk Cd. No:1 Çankaya/Ankara", LICENSEKEY = "" });
            Assert.Equal(Program.StartGate.License, Program.NextStartGate(db));
            db.EnterLicense("ABCD1234ABCD1234");
            Assert.Equal(Program.StartGate.Login, Program.NextStartGate(db));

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
            MainPage.user = null;

            Assert.Empty(LoginPage.TryLocalLogin("kasa1", "12345"));
            Assert.Null(MainPage.user);

            var users = LoginPage.TryLocalLogin(" kasa1 ", "1234");
            Assert.Equal("kasa1", Assert.Single(users).USERNAME);
            Assert.Same(users, MainPage.user);
            Assert.Equal(users[0].ID, DBOperations.activeUser);
            Assert.False(KdvRatesAccess.CanManage);
        }

        [Fact]
        public void Registration_FieldsCheckedAsRegisterPageChecksThem()
        {
            List<string> Check(string phone, string district, int tobaccoAlcohol, string cigaretteTapdk) =>
                RegisterPageValidation.ValidateRequiredFields("Yıldız Gıda Market", "Ayşe", "Demir", phone, "ayse@ornek.com",
                    "Ankara", district, "Atatürk Caddesi", "12/A", "", tobaccoAlcohol, cigaretteTapdk, "", false, "");

            Assert.Empty(Check("(530) 123 45 67", "Çankaya", 1, "12345678PT"));
            Assert.Empty(Check("+90 530 123 45 67", "Çankaya", 0, ""));
            var problems = Check("0430 123", "", 1, "12345678");
            Assert.Equal(3, problems.Count);
            Assert.Contains(problems, p => p.Contains("5 ile başlamalı"));
            Assert.Contains(problems, p => p.Contains("Sigara Tapdk"));
        }

        /// <summary>Issue 21: the hidden menu MainPage hands to the sidebar offers Fiyat Güncelleme (İşletme) and
        /// Devir İşlemleri (Sistem), under keys ClickMenuItem finds, with texts the resources translate.</summary>
        [Fact]
        public void MainMenu_PriceUpdateAndTransferItems_InTheirGroups()
        {
            var menu = MainPage.BuildMenuStrip();
            foreach (var item in new[] { ("İşletme", "priceUpdateToolStripMenuItem", "Fiyat Güncelleme"), ("Sistem", "transferMarketToolStripMenuItem", "Devir İşlemleri") })
            {
                var group = menu.Items.OfType<System.Windows.Forms.ToolStripMenuItem>().Single(g => g.Text == item.Item1);
                Assert.Equal(item.Item3, Assert.Single(group.DropDownItems.Find(item.Item2, false)).Text);
                Assert.NotNull(en_local.ResourceManager.GetString(item.Item3));
            }
        }
    }
}
