using System;
using System.Linq;
using System.Windows.Forms;
using MelsaFen.Business;
using MelsaFen.Component.GeneralPages;
using MelsaFen.DataAccess;
using MelsaFen.DesktopClient;
using MelsaFen.utils;
using MelsaFen.utils.Register;

namespace MelsaFen
{
    /// <summary>
    /// Uygulamanın giriş noktası: ek kasa modu, WPF host, veritabanı hazırlığı, dil, kayıt ve lisans
    /// kapıları, ardından giriş ekranı.
    /// </summary>
    public static class Program
    {
        /// <summary>Başlangıçta gösterilecek ilk ekran.</summary>
        public enum StartGate
        {
            Register,
            FirstUser,
            License,
            Login
        }

        private static bool _sharedThemeLoaded;

        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Ek kasa (terminal) modu kendi eşleştirme ve giriş akışını çalıştırır; eşleşmiş ayar da bir
            // sonraki açılışta ek kasa olarak başlatır.
            if (DesktopClientBootstrap.ShouldRunClientMode(args) || DesktopClientConfig.Load().IsPaired)
            {
                DesktopClientBootstrap.TryRun();
                return;
            }

            EnsureWpfApplicationForHybridHost();
            PrepareDatabase();
            WpfMainView.IsDarkMode = ThemeHelper.IsDark;

            // İlk açılış: dil seçilmemişse sor (kaydedilince uygulama yeniden başlar).
            if (!IsLanguageChosen(new DBOperations().GetSetting("LANGUAGE")))
                WpfChooseLanguageWindow.ShowDialogFromWinForms(null, true);

            if (!PassStartGates())
                return;

            // Yardımcı uygulamalar (tbackup, Garnerix) ayarda açıksa arka planda kurulur ve firmaya kaydedilir.
            if (new DBOperations().GarnerixControl(Props.AppProps.DBGarnerixName))
                System.Threading.Tasks.Task.Run(() => { new GarneRixInstallation().GarneRixInstallationStart(); new NewGarneRixInstallation().NewGarneRixInstallationStart(); });

            Application.Run(new LoginPage());

            new Update().ClosingCheck();
            WpfYouTubePlayerWindow.Shutdown();
        }

        /// <summary>
        /// WinForms host içinde tek bir WPF Application oluşturur (kapanış yalnızca açıkça), ortak tema
        /// sözlüklerini uygulama kaynaklarına bir kez ekler.
        /// </summary>
        public static void EnsureWpfApplicationForHybridHost()
        {
            var app = System.Windows.Application.Current;
            if (app == null)
            {
                try
                {
                    app = new System.Windows.Application { ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown };
                }
                catch
                {
                    // Aynı anda başka bir iş parçacığı oluşturduysa onu kullan.
                    app = System.Windows.Application.Current;
                }
            }
            if (app == null)
                return;

            try
            {
                if (app.ShutdownMode != System.Windows.ShutdownMode.OnExplicitShutdown)
                    app.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
                if (_sharedThemeLoaded)
                    return;
                _sharedThemeLoaded = true;
                foreach (string name in new[] { "WpfSharedTheme.xaml", "WpfModalFormBrushes.xaml" })
                    app.Resources.MergedDictionaries.Add(new System.Windows.ResourceDictionary
                    {
                        Source = new Uri("pack://application:,,,/MelsaFen;component/Component/Themes/" + name, UriKind.Absolute)
                    });
            }
            catch (Exception ex)
            {
                Logger.Error("Program.EnsureWpfApplicationForHybridHost", ex.Message);
            }
        }

        /// <summary>
        /// Veritabanı dosyası yoksa oluşturur, ardından her açılışta çalışan sağlama adımlarını sırayla
        /// çalıştırır. Bir adımın hatası loglanır, diğerlerini durdurmaz.
        /// </summary>
        public static void PrepareDatabase()
        {
            var dbo = new DBOperations();
            RunStartupStep("StockDatabaseSchema", () => StockDatabaseSchema.EnsureCreated());
            RunStartupStep("EnsureLegacyBarcodeValueHistorySchema", DBOperations.EnsureLegacyBarcodeValueHistorySchema);
            RunStartupStep("EnsureActiveIntegrationDefaultForFreshInstall", DBOperations.EnsureActiveIntegrationDefaultForFreshInstall);
            RunStartupStep("CheckAndCreateIndexes", dbo.CheckAndCreateIndexes);
            RunStartupStep("FixBarcodesAtStartup", dbo.FixBarcodesAtStartup);
            RunStartupStep("SetDefaultSystemBarcodes", dbo.SetDefaultSystemBarcodes);
            RunStartupStep("CorrectCustomerAccountSigns", dbo.CorrectCustomerAccountSigns);
            RunStartupStep("EnsureAccountHistoryDeletedDefaults", () => StockDatabaseIntegrityCheck.EnsureAccountHistoryDeletedDefaults());
            RunStartupStep("EnsureDimensionIdentitySeeds", StockDatabaseIntegrityCheck.EnsureDimensionIdentitySeeds);
            RunStartupStep("LogDiagnosticsIfIssues", StockDatabaseIntegrityCheck.LogDiagnosticsIfIssues);
            RunStartupStep("InternalSuperUserBootstrap", InternalSuperUserBootstrap.Ensure);
            RunStartupStep("PosIntegrationConfig", PosIntegrationConfig.EnsureMigrated);
        }

        private static void RunStartupStep(string name, Action step)
        {
            try
            {
                step();
            }
            catch (Exception ex)
            {
                Logger.Error("Program.Startup." + name, ex.Message);
            }
        }

        /// <summary>LANGUAGE ayarı TR, EN veya AR ise dil seçilmiş sayılır.</summary>
        public static bool IsLanguageChosen(string language)
        {
            return language == "TR" || language == "EN" || language == "AR";
        }

        /// <summary>
        /// Firma kaydı yoksa veya kurulumdaki yer tutucu firma duruyorsa kayıt; mağaza kullanıcısı yoksa
        /// ilk kullanıcı; lisans anahtarı boşsa lisans girişi; aksi halde doğrudan giriş ekranı.
        /// </summary>
        public static StartGate NextStartGate(DBOperations dbo)
        {
            if (dbo.IsCompanyTableEmpty())
                return StartGate.Register;
            var company = dbo.GetAllCompany().FirstOrDefault();
            // Lisans reddi bekleyen kayıt da düzeltilmek üzere kayıt ekranına döner.
            if (company != null && IsPlaceholderCompany(company) || LicenseRejection.LoadPending() != null)
                return StartGate.Register;
            if (NeedsFirstUser(dbo))
                return StartGate.FirstUser;
            if (dbo.LicenseFormVisible())
                return StartGate.License;
            return StartGate.Login;
        }

        /// <summary>Veritabanı sıfırlamasının yazdığı yer tutucu firma (UpdateCompanyTrial bunu değiştirir).</summary>
        public static bool IsPlaceholderCompany(MelsaFen.Data.utils.COMPANY company)
        {
            return company.CONTACTNAME == "FENRIRA" && company.COMPANYADRESS == "FENRIRA";
        }

        /// <summary>Dahili Yönetici dışında silinmemiş kullanıcı yoksa ilk kullanıcı oluşturulmalı.</summary>
        public static bool NeedsFirstUser(DBOperations dbo)
        {
            return !dbo.GetAllUsers().Any(u => !u.DELETED && !SecurityCredentials.IsInternalSuperUsername(u.USERNAME));
        }

        /// <summary>
        /// Kayıt, ilk kullanıcı ve lisans kapılarını sırayla geçirir. Bir form kapanıp kapı
        /// hâlâ açılmadıysa false döner ve uygulama giriş ekranına geçmeden kapanır.
        /// </summary>
        private static bool PassStartGates()
        {
            var dbo = new DBOperations();
            if (NextStartGate(dbo) == StartGate.Register)
            {
                using (var register = new RegisterPage())
                    Application.Run(register);
                if (NextStartGate(dbo) == StartGate.Register)
                    return false;
            }

            if (NextStartGate(dbo) == StartGate.FirstUser)
            {
                using (var firstUser = new AddFirstUser())
                    Application.Run(firstUser);
                if (NextStartGate(dbo) == StartGate.FirstUser)
                    return false;
            }

            if (NextStartGate(dbo) == StartGate.License)
            {
                using (var license = new QrLicense())
                    license.ShowDialog();
                if (NextStartGate(dbo) != StartGate.Login)
                    return false;
            }
            return true;
        }
    }
}
