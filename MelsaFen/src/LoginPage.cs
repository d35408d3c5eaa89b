using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using MelsaFen.Business;
using MelsaFen.Component.GeneralPages;
using MelsaFen.Data.utils;
using MelsaFen.DataAccess;
using MelsaFen.DesktopClient;
using MelsaFen.Model.Api.Request;
using MelsaFen.utils;
using MetroFramework.Forms;
using Microsoft.Win32;

namespace MelsaFen
{
    /// <summary>
    /// Giriş ekranı: WpfLoginView'i ElementHost içinde gösterir. Başarılı girişte ana ekranı açar ve
    /// kendini gizler (Application.Run'a verilen form olarak uygulama boyunca açık kalır).
    /// </summary>
    public partial class LoginPage : MetroForm
    {
        /// <summary>Donanım değişimi sonrası onay bekleyen lisans yenileme talebinin kimliği.</summary>
        public static string refreshLicenseUuid;

        /// <summary>"Beni hatırla" bilgisinin tutulduğu HKCU alt anahtarı.</summary>
        private const string RememberKey = "Gardatix";

        /// <summary>WpfLoginView'i barındıran ElementHost. Alanlar WPF türünde tutulmaz: form türü WPF'siz
        /// ortamda da (testler) yüklenebilsin.</summary>
        private readonly Control _host;

        /// <summary>
        /// Valid only after the constructor has assigned _host.
        /// </summary>
        private WpfLoginView View => (WpfLoginView)((ElementHost)_host).Child;

        public LoginPage()
        {
            // The WPF application must exist before WpfLoginView is created.
            Program.EnsureWpfApplicationForHybridHost();
            Text = "TrendPOS";
            DisplayHeader = false;
            Padding = new Padding(0);
            FormBorderStyle = FormBorderStyle.None;
            WindowState = FormWindowState.Maximized;
            ShowInTaskbar = true;

            var view = new WpfLoginView();
            view.SetLogo(Properties.Resources.welsavia_logo);
            view.LoginRequested += View_LoginRequested;
            // Closing the login view ends the whole application, because this form stays open as
            // the run form.
            view.CloseRequested += (s, e) => Application.Exit();
            view.MinimizeRequested += (s, e) => WindowState = FormWindowState.Minimized;
            view.ForgotPasswordRequested += (s, e) => WpfForgotPasswordWindow.ShowDialogFromWinForms(this);

            _host = new ElementHost { Dock = DockStyle.Fill, Child = view };
            Controls.Add(_host);
            Load += LoginPage_Load;
        }

        private void LoginPage_Load(object sender, EventArgs e)
        {
            TranslateHelper.Translate(Controls, this);
            try
            {
                // OpenSubKey returns null when nothing has been saved yet. Registry errors are
                // logged and leave the fields empty.
                using (var key = Registry.CurrentUser.OpenSubKey(RememberKey))
                {
                    if (key != null)
                        View.LoadCredentials(key.GetValue("Username") as string, key.GetValue("Password") as string);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("LoginPage.LoadCredentials", ex.Message);
            }

            // Güncelleme kontrolü arka planda; bitene kadar giriş düğmesi kilitli.
            if (DesktopClientRuntime.IsEkKasa)
                return;
            // Ek kasa skips the update check, so the login button is never locked there.
            View.SetStartupUpdateCheckBusy(true);
            // The continuation runs on the UI thread because it touches the view. Result is read
            // only after RanToCompletion, so a faulted check just unlocks the button without
            // updating.
            Task.Run(() => new Update().CheckUpdate()).ContinueWith(t =>
            {
                View.SetStartupUpdateCheckBusy(false);
                if (t.Status == TaskStatus.RanToCompletion && t.Result)
                    new Update().DoUpdate();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>Tema/preset değişince giriş görünümünü yeniden boyar.</summary>
        public void RefreshWpfLoginTheme()
        {
            View.ApplyPresetTheme();
        }

        /// <summary>Kullanıcı değiştirme: şifre temizlenir, giriş ekranı yeniden gösterilir.</summary>
        public void ShowForSwitchUser()
        {
            View.ClearPasswordForSwitchUser();
            // Clears any error left over from the previous session.
            View.ShowError("");
            ShowInTaskbar = true;
            Show();
            // Maximized after Show so the form comes back full-screen even if it was minimized
            // before being hidden.
            WindowState = FormWindowState.Maximized;
            Activate();
        }

        private void View_LoginRequested(object sender, LoginEventArgs e)
        {
            try
            {
                // Ek kasa authenticates against the main register's API; otherwise the local USER
                // table is used.
                List<USER> users = DesktopClientRuntime.IsEkKasa
                    ? TryRemoteLogin(e.Username, e.Password)
                    : TryLocalLogin(e.Username, e.Password);
                if (users == null || users.Count == 0)
                {
                    View.ShowError(TranslateHelper.checkAndTranslate("Kullanıcı adı veya Şifre yanlış!"));
                    return;
                }

                // The license is checked only for local logins, and only after the credentials
                // have matched.
                if (!DesktopClientRuntime.IsEkKasa && !PassLicenseCheck())
                    return;

                // Credentials are saved only after a fully successful login, license check
                // included.
                SaveRememberMe(e);
                View.ShowSuccess("");
                var main = new MainPage();
                main.Show();
                // Hidden, not closed, so the application keeps running and a user switch can show
                // this same form again.
                Hide();
            }
            catch (Exception ex)
            {
                Logger.Error("LoginPage.Login", ex.ToString());
                View.ShowError(LicenseHelper.FormatLoginError(ex, DesktopClientRuntime.IsEkKasa));
            }
        }

        /// <summary>
        /// Yerel giriş: şifre özeti ile USER tablosuna bakar; eşleşirse oturum kullanıcısını
        /// (<see cref="MainPage.user"/>, <see cref="DBOperations.activeUser"/>, KDV yetkisi) ayarlar.
        /// </summary>
        public static List<USER> TryLocalLogin(string username, string password)
        {
            // A null password is hashed as the empty string. Session fields change only when a
            // user matches.
            string hash = HashHelper.passToHash(password ?? "");
            List<USER> users = new DBOperations().Login(username, hash);
            if (users != null && users.Count > 0)
            {
                MainPage.user = users;
                DBOperations.activeUser = users[0].ID;
                KdvRatesAccess.SetFromLogin(users[0].USERNAME, hash);
            }
            return users;
        }
        /// <summary>Ek kasa: ana kasanın API'sinde oturum açar, belirteci eşleşme ayarına yazar.</summary>
        private static List<USER> TryRemoteLogin(string username, string password)
        {
            var cfg = DesktopClientRuntime.Config;
            var res = new DesktopClientApi(cfg).LoginAsync(username, password).GetAwaiter().GetResult();
            if (res == null)
                return null;
            int id;
            // The first present key wins: user.id, then user.ID, then userId. If none parses, id
            // stays 0.
            int.TryParse(res["user"]?["id"]?.ToString() ?? res["user"]?["ID"]?.ToString() ?? res["userId"]?.ToString(), out id);
            cfg.LastUsername = username;
            // The token key is tried as token, then accessToken, then bearer, and may end up null.
            cfg.UserBearerToken = res["token"]?.ToString() ?? res["accessToken"]?.ToString() ?? res["bearer"]?.ToString();
            cfg.Save();
            DataServiceFactory.Current.SetActiveUser(id);
            // Remote logins have no local hash for KDV access, so any value from an earlier
            // session is cleared.
            KdvRatesAccess.Clear();
            // STATUS defaults to "Kasiyer" when the response carries none.
            var user = new USER
            {
                ID = id,
                USERNAME = username,
                STATUS = res["user"]?["status"]?.ToString() ?? res["user"]?["STATUS"]?.ToString() ?? "Kasiyer"
            };
            MainPage.user = new List<USER> { user };
            return MainPage.user;
        }

        /// <summary>
        /// Lisans, bu makinenin donanım kimliğinden üretilen anahtarla eşleşmeli. Eşleşmiyorsa (donanım
        /// değişimi) yenileme talebi gönderilir ve onay beklenir; onaylanana kadar giriş yapılmaz.
        /// Eşleşiyorsa sunucu kontrolü yapılır: sunucuya ulaşılamaması girişi engellemez, sunucunun iptal
        /// ettiği lisansla giriş yapılmaz.
        /// </summary>
        private bool PassLicenseCheck()
        {
            var dbo = new DBOperations();
            COMPANY company = dbo.GetAllCompany().FirstOrDefault();
            if (company == null || string.IsNullOrEmpty(company.LICENSEKEY))
            {
                View.ShowError(TranslateHelper.checkAndTranslate("Lisans bulunamadı. Lütfen lisans anahtarını giriniz."));
                return false;
            }

            string machineIds = Hash.GetIDs(company);
            if (!MachineKeyMatches(company, machineIds))
            {
                // Static, so the refresh request is sent at most once per process. Later failing
                // logins reuse the same id and wait again.
                if (string.IsNullOrEmpty(refreshLicenseUuid))
                {
                    refreshLicenseUuid = LicenseHelper.SendRefreshLicense(new RefreshLicenseRequest
                    {
                        CompanyId = company.ID,
                        NewLicenseId = machineIds,
                        OldLicenseId = company.LICENSEID,
                        OldLicenseKey = company.LICENSEKEY,
                        CompanyName = company.COMPANYNAME,
                        ContactName = company.CONTACTNAME,
                        ContactSurName = company.CONTACTSURNAME,
                        ContactPhone = company.CONTACTMOBILE,
                        ContactAdress = company.COMPANYADRESS,
                        RequestCompanyName = company.COMPANYNAME,
                        RequestContactName = company.CONTACTNAME,
                        RequestContactSurName = company.CONTACTSURNAME,
                        RequestContactPhone = company.CONTACTMOBILE,
                        RequestContactAdress = company.COMPANYADRESS
                    });
                }
                // If sending returned no id, no wait dialog is shown and the re-check below fails.
                if (!string.IsNullOrEmpty(refreshLicenseUuid))
                {
                    using (var wait = new AwaitVerify(refreshLicenseUuid))
                        wait.ShowDialog(this);
                }
                // Onay geldiyse AwaitVerify yeni anahtarı yazmıştır.
                company = dbo.GetAllCompany().FirstOrDefault();
                // After the wait, the key must match this machine, otherwise login stays blocked.
                if (company == null || !MachineKeyMatches(company, Hash.GetIDs(company)))
                {
                    View.ShowError(TranslateHelper.checkAndTranslate("Lisans bu bilgisayar için geçerli değil. Lisans yenileme onayı bekleniyor."));
                    return false;
                }
            }

            MelsaFen.Model.Api.Response.NewLicenseResponse control = null;
            try
            {
                control = LicenseHelper.SendLicenseControl(company);
            }
            catch (Exception ex)
            {
                // Sunucuya ulaşılamaması girişi engellemez (çevrimdışı kasa).
                Logger.Error("LoginPage.LicenseControl", LicenseHelper.FormatUserError(ex));
            }
            // A Revoked value of "200" or "210" blocks login and overwrites the stored key. A null
            // result, as when the server is unreachable, lets login through.
            if (control != null && (control.Revoked == "200" || control.Revoked == "210"))
            {
                dbo.UpdateLicenseKey("REVOKED");
                View.ShowError(TranslateHelper.checkAndTranslate("Lisansınız usulsüz kullanım nedeniyle iptal edilmiştir."));
                return false;
            }
            return true;
        }

        private static bool MachineKeyMatches(COMPANY company, string machineIds)
        {
            // Ordinal comparison, so the key match is case-sensitive.
            return string.Equals(company.LICENSEKEY, HashHelper.CreateLicenseKey(machineIds), StringComparison.Ordinal);
        }

        private static void SaveRememberMe(LoginEventArgs e)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(RememberKey))
                {
                    // With Remember me off, empty strings overwrite the stored values instead of
                    // deleting the key.
                    key?.SetValue("Username", e.RememberMe ? e.Username ?? "" : "");
                    key?.SetValue("Password", e.RememberMe ? e.Password ?? "" : "");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("LoginPage.SaveRememberMe", ex.Message);
            }
        }
    }
}
