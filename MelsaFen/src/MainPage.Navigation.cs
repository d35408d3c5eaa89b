/*
 * Connects the main screen's tiles, sidebar keys and hidden-menu items to the windows they open,
 * and runs the startup popups once the form is first shown. WireNavigation subscribes to view
 * events and wires hidden menu items by name through OnMenu. Sidebar keys reach OpenMenuKey, which
 * first tries those same menu items and otherwise treats the key as a restaurant module. Menu
 * items, sidebar keys and a few tiles run through RunHandler, which logs and shows any exception
 * instead of letting it escape the event. SaveUser keeps the user-form validation and writes apart
 * from the dialog, so it needs only a DBOperations and plain strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using MelsaFen.Business;
using MelsaFen.Component;
using MelsaFen.Component.AnalyticsPages;
using MelsaFen.Component.GeneralPages;
using MelsaFen.Component.ReportPages;
using MelsaFen.Component.RestaurantPages;
using MelsaFen.Component.SaleOnCreditPages;
using MelsaFen.Component.StockPages;
using MelsaFen.Props;
using MelsaFen.utils;

namespace MelsaFen
{
    /// <summary>
    /// Ana ekranın kutucuk, kısayol ve kenar menüsü işleyicileri: her anahtar kendi modül penceresini açar.
    /// </summary>
    public partial class MainPage
    {
        partial void WireNavigation()
        {
            // Only the Sales and Top Products tiles are wrapped in RunHandler (Sales through
            // OpenChild); exceptions from the other tiles' window factories are not caught here.
            View.SalesMenuClicked += (s, e) => OpenChild(new SalesPage());
            View.StockMenuClicked += (s, e) => MainPageNavigator.OpenWpfWindow(this, () => new WpfStockWindow());
            View.ReportsMenuClicked += (s, e) => MainPageNavigator.OpenWpfWindow(this, () => new WpfSalesReportWindow());
            View.AnalyticsMenuClicked += (s, e) => MainPageNavigator.OpenWpfWindow(this, () => new WpfAnalyticsChatWindow());
            View.CreditMenuClicked += (s, e) => MainPageNavigator.OpenWpfWindow(this, () => new WpfCariWindow());
            View.InvoicesMenuClicked += (s, e) => MainPageNavigator.OpenWpfWindow(this, () => new WpfInvoiceWindow());
            View.PricesMenuClicked += (s, e) => MainPageNavigator.OpenWpfWindow(this, () => new WpfBasketProductUpdateWindow());
            // The method itself is passed as the factory, so a new embedded form and host window
            // are built each time the factory is invoked.
            View.OnlinePricesMenuClicked += (s, e) => MainPageNavigator.OpenWpfWindow(this, OnlinePricesWindow);
            View.SwitchUserRequested += (s, e) => SwitchUser();
            View.TopProductsMenuClicked += (s, e) => RunHandler("TopProducts", ShowTopProducts);
            // Sidebar entries arrive as string keys; see OpenMenuKey for how a key is resolved.
            View.MenuItemClicked += OpenMenuKey;

            // One DBOperations is shared by both bulk-delete lambdas. The category and brand lists
            // are queried on click, not here, so each opening shows current rows.
            var db = new DBOperations();
            // OnMenu matches by item Name. A key absent from the hidden menu is skipped without
            // error, so each string must equal a name given in BuildMenuStrip.
            OnMenu("addCategoryToolStripMenuItem", () => new AddCategory().ShowDialog(this));
            OnMenu("editCategoryToolStripMenuItem", () => new EditCategory().ShowDialog(this));
            OnMenu("deleteCategoryToolStripMenuItem", () => ShowBulkDelete(BulkDeleteTarget.Category, "Kategori Silme",
                db.GetAllCategories().Select(c => new BulkDeleteItem { Id = c.CATID, Name = c.NAME }), db.BulkDeleteCategories));
            OnMenu("addSubCatToolStripMenuItem", () => new AddSubCat().ShowDialog(this));
            OnMenu("editSubCatToolStripMenuItem", () => new EditSubCat().ShowDialog(this));
            OnMenu("deleteSubCatToolStripMenuItem", () => new DeleteSubCat().ShowDialog(this));
            OnMenu("addBrandToolStripMenuItem", () => new AddBrand().ShowDialog(this));
            OnMenu("editBrandToolStripMenuItem", () => new EditBrand().ShowDialog(this));
            OnMenu("deleteBrandToolStripMenuItem", () => ShowBulkDelete(BulkDeleteTarget.Brand, "Marka Silme",
                db.GetAllBrands().Select(b => new BulkDeleteItem { Id = b.BRANDID, Name = b.NAME }), db.BulkDeleteBrands));
            OnMenu("editUnitToolStripMenuItem", () => new EditUnit().ShowDialog(this));
            OnMenu("deleteUnitToolStripMenuItem", () => new DeleteUnit().ShowDialog(this));
            OnMenu("stockToolStripMenuItem", () => MainPageNavigator.OpenWpfWindow(this, () => new WpfStockWindow()));
            OnMenu("priceUpdateToolStripMenuItem", () => MainPageNavigator.OpenWpfWindow(this, () => new WpfUpdatePriceWindow()));
            OnMenu("reportsToolStripMenuItem", () => MainPageNavigator.OpenWpfWindow(this, () => new WpfSalesReportWindow()));
            OnMenu("invoicesToolStripMenuItem", () => MainPageNavigator.OpenWpfWindow(this, () => new WpfInvoiceWindow()));
            OnMenu("AddUserToolStripMenuItem", () => ShowUserWindow(false));
            OnMenu("editUserToolStripMenuItem", () => ShowUserWindow(true));
            OnMenu("DeleteUserToolStripMenuItem", () => new DeleteUserPage().ShowDialog(this));
            OnMenu("cashierSettingsToolStripMenuItem", () => WpfCashierSettingsWindow.ShowDialogFromWinForms(this));
            OnMenu("companyToolStripMenuItem", () => new EditCompany().ShowDialog(this));
            OnMenu("internetBackupToolStripMenuItem", InternetBackup);
            OnMenu("computerBackupToolStripMenuItem", ComputerBackup);
            OnMenu("transferMarketToolStripMenuItem", () => new Component.TransferMarket.TransferMarket().ShowDialog(this));
            OnMenu("settingsToolStripMenuItem", () => WpfSettingsWindow.ShowDialogStandalone(null));
            OnMenu("aboutToolStripMenuItem", () => WpfAboutUsWindow.ShowDialogFromWinForms(this));

            // Shown fires after Load, so the popups appear over a sized main window whose loading
            // overlay Load has already hidden.
            Shown += (s, e) => ShowStartupPopups();
        }

        private void OnMenu(string key, Action open)
        {
            // Searching all children descends into nested drop-downs, so a leaf such as
            // addCategoryToolStripMenuItem, two levels under the Katalog group, is found from the
            // top-level Items.
            var item = menuStrip1.Items.Find(key, true).FirstOrDefault();
            if (item != null)
                item.Click += (s, e) => RunHandler(key, open);
        }

        /// <summary>
        /// Runs a module opener and turns any exception into a log entry tagged "MainPage." plus
        /// the key, and an error box. The full exception text is logged, while the user sees only
        /// its Message.
        /// </summary>
        private void RunHandler(string key, Action open)
        {
            try
            {
                open();
            }
            catch (Exception ex)
            {
                Logger.Error("MainPage." + key, ex.ToString());
                ThemedMessageBox.ShowFromWinForms(this, ex.Message, "Hata",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>Kenar menüsü anahtarı: gizli menüde varsa onu tıklar, değilse restoran anahtarlarını açar.</summary>
        private void OpenMenuKey(string key)
        {
            // Hidden-menu keys take priority. A match is clicked, which reaches RunHandler through
            // the handler OnMenu attached, and nothing else runs.
            if (ClickMenuItem(key))
                return;
            switch (key)
            {
                case "rst_add_product":
                    RunHandler(key, () => WpfAddEditProductWindow.ShowDialogFromWinForms(this, ""));
                    break;
                case "rst_combo":
                    RunHandler(key, () => MainPageNavigator.OpenWpfWindow(this, () => new WpfComboMenuManagerWindow()));
                    break;
                case "rst_reservations":
                    RunHandler(key, () => MainPageNavigator.OpenWpfWindow(this, () => new WpfReservationsWindow()));
                    break;
                // Any other key is handed to WpfRestaurantSetupWindow.Create unchanged, so a new
                // setup key needs no case here as long as Create accepts it.
                default:
                    RunHandler(key, () => MainPageNavigator.OpenWpfWindow(this, () => WpfRestaurantSetupWindow.Create(key)));
                    break;
            }
        }

        /// <summary>Çok satanlar [F5]: bölgesel rapor (ilçe, veri yoksa il geneli); satırlar ya da raporun kullanıcı mesajı gösterilir.</summary>
        private void ShowTopProducts()
        {
            // Only the first company row is used; with none, COMPANYID is sent as null. ISDISTRICT
            // true asks for district-level figures.
            var company = new DBOperations().GetAllCompany().FirstOrDefault();
            var result = RegionalReportFetcher.Fetch(new Model.Api.Request.TopSalesProductsRequest { COMPANYID = company?.ID, ISDISTRICT = true });
            // A MessageKind other than None replaces the list with the report's own message.
            // Otherwise each DATA row becomes one line, regional value against the store's own,
            // e.g. "Çay (123): haftalık 40 / siz 25 · aylık 160 / siz 90 · fiyat 52 / siz 50".
            string text = result.MessageKind != RegionalReportUserMessageKind.None ? result.UserMessage : string.Join("\n",
                result.Response.DATA.Select(r => r.NAME + " (" + r.BARCODE + "): haftalık " + r.WEEKLYAVG + " / siz " + r.MYWEEKLYAVG + " · aylık " + r.MONTHLYAVG + " / siz " + r.MYMONTHLYAVG + " · fiyat " + r.SALESPRICEAVG + " / siz " + r.MYSALESPRICEAVG));
            // Only the Error kind gets the error icon; every other message kind is shown as
            // information.
            ThemedMessageBox.ShowFromWinForms(this, text, TranslateHelper.checkAndTranslate("Bölgesel Raporlar [F5]"), System.Windows.MessageBoxButton.OK,
                result.MessageKind == RegionalReportUserMessageKind.Error ? System.Windows.MessageBoxImage.Error : System.Windows.MessageBoxImage.Information);
        }

        /// <summary>Online Zam [F8]: OnlineProductUpdate gömülü kipte, bir modül penceresinin içinde; form kapanınca pencere de kapanır.</summary>
        private static System.Windows.Window OnlinePricesWindow()
        {
            // TopLevel must be false for a Form to be placed as a child control, here inside a
            // WindowsFormsHost.
            var form = new OnlineProductUpdate(true) { TopLevel = false, WindowState = FormWindowState.Normal };
            var window = new System.Windows.Window { Title = TranslateHelper.checkAndTranslate(form.Text), Content = new System.Windows.Forms.Integration.WindowsFormsHost { Child = form } };
            WpfToolWindowTheme.Prepare(window, true);
            // Lets keyboard input reach the hosted WinForms controls while this WPF window runs
            // modeless alongside the WinForms message loop.
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(window);
            // Closing the form from its own controls also closes the host window. The form is
            // shown before returning, so it is visible as soon as the window appears.
            form.FormClosed += (s, e) => window.Close();
            form.Show();
            return window;
        }

        /// <summary>Modül formu ana ekranın sahipliğinde açılır; kapanınca ana ekrana dönülür.</summary>
        private void OpenChild(Form child)
        {
            // The child's type name, e.g. SalesPage, becomes the RunHandler log key.
            RunHandler(child.GetType().Name, () =>
            {
                // An owned form stays above the main screen and minimises with it.
                child.Owner = this;
                MainPageNavigator.OpenChildFormNonModal(this, child);
            });
        }

        private void ShowBulkDelete(BulkDeleteTarget target, string title, IEnumerable<BulkDeleteItem> items, Func<List<int>, int> delete)
        {
            // Called before any WPF window is constructed, as the other WPF-opening methods here
            // also do.
            Program.EnsureWpfApplicationForHybridHost();
            // The item sequence is materialised once here, which is when the category or brand
            // query actually runs. A null translation falls back to the untranslated title.
            var window = new WpfBulkDeleteWindow(target, items.ToList(), TranslateHelper.checkAndTranslate(title) ?? title, delete);
            // Setting Owner to this form's handle makes the modal WPF dialog owned by the main
            // screen, so it stays in front of it.
            new System.Windows.Interop.WindowInteropHelper(window) { Owner = Handle };
            window.ShowDialog();
        }

        /// <summary>Kullanıcı ekleme / düzenleme (rol ve kasiyer kutucuk yetkileriyle).</summary>
        private void ShowUserWindow(bool edit)
        {
            Program.EnsureWpfApplicationForHybridHost();
            var dbo = new DBOperations();
            var window = new WpfUserWindow
            {
                HeaderText = TranslateHelper.checkAndTranslate(edit ? "Kullanıcı Düzenleme" : "Kullanıcı Ekleme"),
                ActionButtonText = TranslateHelper.checkAndTranslate(edit ? "Güncelle" : "Kaydet"),
                UseComboBox = edit,
                UseUsername = true,
                UsePasswords = true,
                UseRole = true
            };
            // Role strings are saved as shown. SaveUser writes cashier tile flags only when the
            // role is exactly "Kasiyer".
            window.SetRoleComboBoxItems(new List<string> { "Admin", "Kasiyer", "Garson" });
            if (edit)
            {
                // Picking a user reloads the username, role and cashier tile flags from the
                // database. An unknown name leaves the fields as they were.
                window.OnEditUserComboSelectionChanged = name =>
                {
                    var u = dbo.AddUserCheck(name).FirstOrDefault();
                    if (u == null)
                        return;
                    window.SetUsername(u.USERNAME);
                    window.SetRole(u.STATUS);
                    window.SetCashierDashboardFlagsFromString(dbo.GetUserDashboardFlags(u.ID));
                };
                // Deleted users and internal super-user accounts are never offered for editing.
                window.SetComboBoxItems(dbo.GetAllUsers()
                    .Where(u => !u.DELETED && !SecurityCredentials.IsInternalSuperUsername(u.USERNAME))
                    .Select(u => u.USERNAME).ToList());
            }
            // In add mode the selection is replaced by null, so SaveUser treats the entry as a new
            // user. In edit mode the combo selection, possibly empty, becomes existing.
            window.OnSaveAction = (selected, username, pass1, pass2, role, flags) =>
            {
                string error = SaveUser(dbo, edit ? selected : null, username, pass1, pass2, role, flags);
                ThemedMessageBox.Show(window, error ?? TranslateHelper.checkAndTranslate("Kullanıcı güncelleme işlemi başarı ile sonuçlanmıştır."),
                    error == null ? "Bilgi" : "Uyarı", System.Windows.MessageBoxButton.OK,
                    error == null ? System.Windows.MessageBoxImage.Information : System.Windows.MessageBoxImage.Warning);
                // On error the dialog stays open so the fields can be corrected; only success
                // closes it.
                if (error == null)
                    window.CloseDialog();
            };
            new System.Windows.Interop.WindowInteropHelper(window) { Owner = Handle };
            window.ShowDialog();
        }

        /// <summary>
        /// Yeni kullanıcıyı ekler ya da <paramref name="existing"/> kullanıcıyı günceller (boş şifre eskisini
        /// korur). Kasiyerin kutucuk yetkileri ayrıca yazılır. Hata varsa mesajı, başarıda null döner.
        /// </summary>
        internal static string SaveUser(DBOperations dbo, string existing, string username, string pass1, string pass2, string role, string flags)
        {
            // A null username becomes empty and surrounding spaces are dropped before any check or
            // write.
            username = (username ?? "").Trim();
            bool edit = existing != null;
            // In edit mode an empty selection means no user was picked.
            if (edit && existing.Length == 0)
                return TranslateHelper.checkAndTranslate("Kullanıcı seçiniz.");
            // The comparison ignores case, so "ADMIN" is refused too.
            if (edit && existing.Equals("admin", StringComparison.OrdinalIgnoreCase))
                return TranslateHelper.checkAndTranslate("Admin kullanıcısının parolası değiştirilemez.");
            // A password is required only for new users. In edit mode an empty pass1 means the
            // stored hash is kept.
            if (username.Length == 0 || (!edit && string.IsNullOrEmpty(pass1)) || string.IsNullOrEmpty(role))
                return TranslateHelper.checkAndTranslate("Kullanıcı adı veya Şifre boş bırakılamaz!");
            // Both password fields must match exactly, including both being empty in the
            // keep-password case.
            if (pass1 != pass2)
                return TranslateHelper.checkAndTranslate("Girdiğiniz şifre ile şifre tekrarı alanına yazdığınız bilgiler aynı değil.");
            // The duplicate lookup is skipped when the name is unchanged ignoring case; e.g.
            // editing "ali" to "Ali" skips it. For a new user, existing is null, Equals returns
            // false and the lookup always runs.
            if (!username.Equals(existing, StringComparison.OrdinalIgnoreCase) && dbo.AddUserCheck(username).Count > 0)
                return TranslateHelper.checkAndTranslate("Bu isimle kayıtlı bir kullanıcı mevcut! Lütfen farklı bir kullanıcı adı giriniz.");

            // There are three write paths. A new user is inserted with a hashed password. An edit
            // without a password renames first when the name differs ordinally, so the status
            // update finds the row under its new name. An edit with a password rewrites name, hash
            // and role in one call.
            if (!edit)
                dbo.AddUsers(username, HashHelper.passToHash(pass1), role);
            else if (string.IsNullOrEmpty(pass1))
            {
                if (username != existing)
                    dbo.EditUserName(username, existing);
                dbo.EditUserStatu(username, role);
            }
            else
                dbo.userInformationUpdate(existing, username, HashHelper.passToHash(pass1), role);

            // The row is read back by its final username to get its ID. Flags are written only for
            // Kasiyer with non-empty flags, so other roles leave any stored flags as they are.
            var saved = dbo.AddUserCheck(username).FirstOrDefault();
            if (saved != null && role == "Kasiyer" && !string.IsNullOrEmpty(flags))
                dbo.SetUserDashboardFlags(saved.ID, flags);
            return null;
        }

        /// <summary>Kullanıcı değiştir: oturum kapanır, giriş ekranı yeniden açılır, ana ekran kapanır.</summary>
        private void SwitchUser()
        {
            // Clears the static session user and KdvRatesAccess, so the next login starts without
            // them.
            user = null;
            KdvRatesAccess.Clear();
            // This must be set before Close; otherwise FormClosed calls Application.Exit and the
            // login screen would end with the application.
            SuppressExitOnCloseForCashierFlow = true;
            // An already open LoginPage is reused rather than a second one being created.
            var login = Application.OpenForms.OfType<LoginPage>().FirstOrDefault() ?? new LoginPage();
            login.ShowForSwitchUser();
            Close();
        }

        private void InternetBackup()
        {
            // The continuation runs on the UI thread through the captured synchronization context,
            // so resetting the cursor and showing the box happen on the form's thread.
            UseWaitCursor = true;
            Task.Run(() => new BackupHelper().DatabaseBackUp()).ContinueWith(t =>
            {
                UseWaitCursor = false;
                // Result is read only after RanToCompletion, because reading it on a faulted task
                // would throw. A fault and a false result both show BackupHelper's last-error
                // text.
                bool ok = t.Status == TaskStatus.RanToCompletion && t.Result;
                ThemedMessageBox.ShowFromWinForms(this,
                    ok ? TranslateHelper.checkAndTranslate("Yedek alınmıştır.") : BackupHelper.UserFriendlyLastError(),
                    ok ? "Bilgi" : "Hata", System.Windows.MessageBoxButton.OK,
                    ok ? System.Windows.MessageBoxImage.Information : System.Windows.MessageBoxImage.Error);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>Veritabanı dosyasının bu saatin yerel yedek yuvasına (%TEMP%\GardatixBackup\saat) kopyasını alır.</summary>
        private void ComputerBackup()
        {
            // The slot name is the current hour, 0 to 23; e.g. at 14:30 the path ends in "\14".
            string slot = Path.GetTempPath() + @"GardatixBackup\" + (DateTime.Now.Hour % 24);
            new BackupHelper().LocalBackup();
            // Success is judged from the slot file, not from a return value: the file must exist
            // and have been written within the last minute. E.g. checked at 14:30, a slot written
            // at 14:10 the previous day counts as a failure.
            bool ok = File.Exists(slot) && File.GetLastWriteTime(slot) >= DateTime.Now.AddMinutes(-1);
            ThemedMessageBox.ShowFromWinForms(this,
                TranslateHelper.checkAndTranslate(ok ? "Yedek alınmıştır." : "Dosya kopyalanamadı.") + (ok ? "\n" + slot : ""),
                ok ? "Bilgi" : "Hata", System.Windows.MessageBoxButton.OK,
                ok ? System.Windows.MessageBoxImage.Information : System.Windows.MessageBoxImage.Error);
        }

        /// <summary>
        /// Açılışta: bu sürümün notları gizlenmediyse sürüm notları, duyuru görseli varsa duyuru, ardından
        /// otomatik yedek ve sunucudaki etkin anketler (arka planda).
        /// </summary>
        private void ShowStartupPopups()
        {
            var dbo = new DBOperations();
            try
            {
                var version = typeof(MainPage).Assembly.GetName().Version;
                string appVersion = version.Major + "." + version.Minor;
                var hidden = (dbo.GetSetting("VERSIONINFOPAGE") ?? "").Split(',');
                if (!hidden.Contains(appVersion))
                    WpfVersionInformationHostWindow.ShowDialogFromWinForms(this);
                if (File.Exists(Path.Combine(Application.StartupPath, "images", "banner.png")))
                    new BannerPopup().Show(this);
            }
            catch (Exception ex)
            {
                Logger.Error("MainPage.StartupPopups", ex.Message);
            }

            // Ek kasa skips both the automatic backup and the survey fetch.
            if (DesktopClient.DesktopClientRuntime.IsEkKasa)
                return;
            // Otomatik yedek: son 2 saatte alınmadıysa arka planda internete yedeklenir.
            Task.Run(() => new BackupHelper().BackUpWithCheckDate());
            string companyId = dbo.GetAllCompany().FirstOrDefault()?.ID;
            // Without a company ID no surveys are requested.
            if (string.IsNullOrEmpty(companyId))
                return;
            Task.Run(() => DynamicSurveyHelper.GetSurveysHelper(companyId)).ContinueWith(t =>
            {
                // This runs on the UI thread. Faulted or cancelled fetches are dropped, and
                // nothing happens if the form was closed meanwhile. The result goes into the
                // static surveys field before it is shown.
                if (t.Status != TaskStatus.RanToCompletion || IsDisposed)
                    return;
                surveys = t.Result;
                if (surveys != null && surveys.Count > 0)
                    WpfDynamicSurveyWindow.ShowDialogFromWinForms(this, surveys, companyId);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
