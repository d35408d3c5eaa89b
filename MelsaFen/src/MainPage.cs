/*
 * Hosts the WPF main view inside a borderless WinForms form and keeps an invisible MenuStrip whose
 * item names double as sidebar keys. The constructor builds that menu, wraps the view in an
 * ElementHost, then calls WireNavigation, which needs both. Load fills in the user info and
 * cashier or waiter restrictions, and for admins builds the sidebar from the menu's translated
 * texts. Sidebar clicks come back as keys and are resolved by ClickMenuItem against the same menu,
 * so each name is defined once in BuildMenuStrip. Closing ends the application unless
 * SuppressExitOnCloseForCashierFlow is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using MelsaFen.Business;
using MelsaFen.Component.GeneralPages;
using MelsaFen.Data.utils;
using MelsaFen.DesktopClient;
using MelsaFen.utils;
using MetroFramework.Forms;
using Survey = MelsaFen.Model.Api.Response.DynamicSurveyResponse.Survey;

namespace MelsaFen
{
    /// <summary>
    /// Ana ekran: WpfMainView'i ElementHost içinde gösterir. Kenar menüsü gizli MenuStrip'ten
    /// kurulur (öğe adları menü anahtarlarıdır); modüller MainPage.Navigation.cs'deki işleyicilerle
    /// açılır. Kapanınca uygulama biter (kasiyer akışında giriş ekranına dönüş hariç).
    /// </summary>
    public partial class MainPage : MetroForm
    {
        /// <summary>Oturumdaki kullanıcı (giriş ekranı doldurur).</summary>
        public static List<USER> user;

        /// <summary>Sunucudan alınan etkin anketler.</summary>
        public static List<Survey> surveys;

        /// <summary>True iken form kapanması uygulamayı sonlandırmaz (giriş ekranına dönüş).</summary>
        public bool SuppressExitOnCloseForCashierFlow { get; set; }

        /// <summary>WpfMainView'i barındıran ElementHost. Alanlar WPF türünde tutulmaz: MainPage.user gibi
        /// statik üyeler WPF'siz ortamda da (testler) kullanılabilsin.</summary>
        private readonly Control _host;
        /// <summary>
        /// The field initializer runs before the constructor body, so the menu exists when
        /// WireNavigation searches it.
        /// </summary>
        private readonly MenuStrip menuStrip1 = BuildMenuStrip();

        /// <summary>
        /// Casts on every access, so it is valid only after the constructor has assigned _host.
        /// </summary>
        private WpfMainView View => (WpfMainView)((ElementHost)_host).Child;

        public MainPage()
        {
            // Runs before WpfMainView is constructed.
            Program.EnsureWpfApplicationForHybridHost();
            Text = "TrendPOS";
            DisplayHeader = false;
            Padding = new Padding(0);
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = true;

            // The invisible strip is added to Controls so it is part of the form's control tree.
            Controls.Add(menuStrip1);

            var view = new WpfMainView();
            view.CloseRequested += (s, e) => Close();
            view.MinimizeRequested += (s, e) => WindowState = FormWindowState.Minimized;
            // The view forwards function keys here; see HandleDashboardHotKey.
            view.DashboardHotKeyBridge = HandleDashboardHotKey;
            _host = new ElementHost { Dock = DockStyle.Fill, Child = view };
            // Must follow the _host assignment, because WireNavigation reads View, which casts
            // _host.
            WireNavigation();

            Controls.Add(_host);
            // Puts the filling host at the front of the z-order, over the hidden menu strip.
            _host.BringToFront();

            Load += MainPage_Load;
            FormClosed += MainPage_FormClosed;
        }

        /// <summary>Modül açan işleyiciler (MainPage.Navigation.cs) görünüm olaylarına burada bağlanır.</summary>
        partial void WireNavigation();

        private void MainPage_Load(object sender, EventArgs e)
        {
            ApplyWorkingAreaBounds();
            TranslateHelper.Translate(Controls, this);
            try
            {
                var dbo = new DBOperations();
                // Only the first entry of the static list is the session user. With a null or
                // empty list, status is "", so neither cashier nor waiter mode is set.
                USER u = user != null && user.Count > 0 ? user[0] : null;
                string status = u?.STATUS ?? "";
                View.SetUserInfo(u?.USERNAME, status);
                // Tile flags are read only for an actual user outside ek kasa mode; otherwise null
                // is passed.
                string flags = u != null && !DesktopClientRuntime.IsEkKasa ? dbo.GetUserDashboardFlags(u.ID) : null;
                View.ApplyCashierRestrictions(dbo,
                    string.Equals(status, "Kasiyer", StringComparison.OrdinalIgnoreCase), flags,
                    string.Equals(status, "Garson", StringComparison.OrdinalIgnoreCase));
                // Ek kasada fiyat/katalog değişiklikleri ana kasada yapılır.
                if (DesktopClientRuntime.IsEkKasa)
                    View.SetDashboardPriceTilesVisible(false);
                // Kenar menüsü (katalog, kullanıcı, sistem) yalnız yöneticiye; kasiyer kutucuklarla çalışır.
                bool admin = string.Equals(status, "Admin", StringComparison.OrdinalIgnoreCase);
                // Non-admins get an empty list and so no sidebar entries. The status comparison
                // ignores case, so "admin" also qualifies.
                View.PopulateMenu(admin ? BuildSidebarGroups() : new List<SidebarMenuGroup>());
                View.RefreshYouTubeFeatureVisibility();
            }
            catch (Exception ex)
            {
                // A load failure is only logged; the form stays open with whatever was applied
                // before the error.
                Logger.Error("MainPage.Load", ex.Message);
            }
            finally
            {
                // In finally so the loading overlay is removed even when loading fails.
                View.HideStartupLoadingOverlay();
            }
        }

        private void MainPage_FormClosed(object sender, FormClosedEventArgs e)
        {
            // With the flag set, as SwitchUser does, only this form closes and the login screen
            // keeps the application alive.
            if (!SuppressExitOnCloseForCashierFlow)
                Application.Exit();
        }

        /// <summary>Formu bulunduğu ekranın çalışma alanına (görev çubuğu hariç) yerleştirir.</summary>
        public void ApplyWorkingAreaBounds()
        {
            // Leaving Maximized first makes the assigned Bounds apply to the shown window. The
            // target is the screen holding the largest part of the form.
            WindowState = FormWindowState.Normal;
            Bounds = Screen.FromControl(this).WorkingArea;
        }

        /// <summary>Renk şablonunu ana görünüme ve form zeminine uygular.</summary>
        public void ApplyGlobalThemePreset(string presetId)
        {
            View.ApplyUiPreset(presetId);
            // Derives one shell colour from the preset and the dark-mode flag. It is applied to
            // both the form and the host so their edges match the view.
            WpfThemePreset.GetSalesPageShellColors(presetId, ThemeHelper.IsDark, out System.Drawing.Color shell);
            BackColor = shell;
            _host.BackColor = shell;
        }

        /// <summary>YouTube özelliği açılıp kapanınca kenar menüsü düğmesini günceller.</summary>
        public void RefreshYouTubeUi()
        {
            View.RefreshYouTubeFeatureVisibility();
        }

        /// <summary>F5 çok satanlar, F7 toplu fiyat, F8 online zam: kutucuk görünürse onun akışı.</summary>
        private bool HandleDashboardHotKey(Keys key, bool shift, bool ctrl, bool alt)
        {
            // Any modifier means not handled, so key combinations pass through to the view.
            if (shift || ctrl || alt)
                return false;
            System.Windows.Controls.Button tile =
                key == Keys.F5 ? View.TileTopProducts :
                key == Keys.F7 ? View.TileTopluFiyat :
                key == Keys.F8 ? View.TileOnlineZam : null;
            // A tile hidden for the user's role or mode makes the hotkey do nothing and report it
            // unhandled.
            if (tile == null || !tile.IsVisible)
                return false;
            // Raising ClickEvent runs the tile's own click handlers, so the hotkey and a mouse
            // click share one path. Returning true tells the view the key was consumed.
            tile.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, tile));
            return true;
        }

        /// <summary>Gizli menü: öğe adları kenar menüsünün anahtarları, metinleri çevrilir.</summary>
        internal static MenuStrip BuildMenuStrip()
        {
            // Item Name is the key used by OnMenu, ClickMenuItem and the sidebar; Text is what is
            // displayed and translated.
            var menuStrip1 = new MenuStrip { Visible = false };
            menuStrip1.Items.Add(MenuGroup("Katalog",
                MenuItem("categoryOperationsStripMenuItem", "Kategori İşlemleri",
                    MenuItem("addCategoryToolStripMenuItem", "Kategori Ekleme"),
                    MenuItem("editCategoryToolStripMenuItem", "Kategori Düzenleme"),
                    MenuItem("deleteCategoryToolStripMenuItem", "Kategori Silme")),
                MenuItem("subCatOperationsToolStripMenuItem", "Alt Kategori İşlemleri",
                    MenuItem("addSubCatToolStripMenuItem", "Alt Kategori Ekleme"),
                    MenuItem("editSubCatToolStripMenuItem", "Alt Kategori Düzenleme"),
                    MenuItem("deleteSubCatToolStripMenuItem", "Alt Kategori Silme")),
                MenuItem("brandOperationsToolStripMenuItem", "Marka İşlemleri",
                    MenuItem("addBrandToolStripMenuItem", "Marka Ekleme"),
                    MenuItem("editBrandToolStripMenuItem", "Marka Düzenleme"),
                    MenuItem("deleteBrandToolStripMenuItem", "Marka Silme")),
                MenuItem("unitOperationsToolStripMenuItem", "Birim İşlemleri",
                    MenuItem("editUnitToolStripMenuItem", "Birim Düzenleme"),
                    MenuItem("deleteUnitToolStripMenuItem", "Birim Silme"))));
            menuStrip1.Items.Add(MenuGroup("İşletme",
                MenuItem("stockToolStripMenuItem", "Stok"),
                MenuItem("priceUpdateToolStripMenuItem", "Fiyat Güncelleme"),
                MenuItem("reportsToolStripMenuItem", "Raporlar"),
                MenuItem("invoicesToolStripMenuItem", "Faturalar"),
                MenuItem("userOperationsToolStripMenuItem", "Kullanıcı İşlemleri",
                    MenuItem("AddUserToolStripMenuItem", "Kullanıcı Ekleme"),
                    MenuItem("editUserToolStripMenuItem", "Kullanıcı Düzenleme"),
                    MenuItem("DeleteUserToolStripMenuItem", "Kullanıcı Silme"),
                    MenuItem("cashierSettingsToolStripMenuItem", "Kasiyer Yetkisi")),
                MenuItem("companyToolStripMenuItem", "Firma Bilgileri")));
            menuStrip1.Items.Add(MenuGroup("Sistem",
                MenuItem("backupToolStripMenuItem", "Yedek Al",
                    MenuItem("internetBackupToolStripMenuItem", "İnternete Yedek Al"),
                    MenuItem("computerBackupToolStripMenuItem", "Bilgisayara Yedek Al")),
                MenuItem("transferMarketToolStripMenuItem", "Devir İşlemleri"),
                MenuItem("settingsToolStripMenuItem", "Ayarlar"),
                MenuItem("aboutToolStripMenuItem", "Hakkında")));
            return menuStrip1;
        }

        /// <summary>
        /// Top-level groups get no Name, so they can never be found or clicked by key.
        /// </summary>
        private static ToolStripMenuItem MenuGroup(string text, params ToolStripMenuItem[] items)
        {
            var group = new ToolStripMenuItem(text);
            group.DropDownItems.AddRange(items);
            return group;
        }

        /// <summary>
        /// With no children the params array is empty and the item stays a leaf.
        /// </summary>
        private static ToolStripMenuItem MenuItem(string name, string text, params ToolStripMenuItem[] children)
        {
            var item = new ToolStripMenuItem(text) { Name = name };
            item.DropDownItems.AddRange(children);
            return item;
        }

        /// <summary>Gizli menüyü (çevrilmiş metinleriyle) kenar menüsü gruplarına çevirir.</summary>
        private List<SidebarMenuGroup> BuildSidebarGroups()
        {
            // Builds one group per top-level item from its current Text, so it gives translated
            // headers only after the translation in Load.
            return menuStrip1.Items.OfType<ToolStripMenuItem>()
                .Select(g => new SidebarMenuGroup { Header = g.Text, Items = ToSidebarItems(g.DropDownItems) })
                .ToList();
        }

        private static List<SidebarMenuItem> ToSidebarItems(ToolStripItemCollection items)
        {
            // Recurses through drop-downs; leaves get Children = null rather than an empty list.
            return items.OfType<ToolStripMenuItem>().Select(i => new SidebarMenuItem
            {
                Text = i.Text,
                MenuItemName = i.Name,
                Children = i.DropDownItems.Count > 0 ? ToSidebarItems(i.DropDownItems) : null
            }).ToList();
        }

        /// <summary>Kenar menüsünden gelen anahtarın gizli menüdeki öğesini tıklar; yoksa false.</summary>
        private bool ClickMenuItem(string key)
        {
            // A null or empty key returns false without searching. Find searches nested levels,
            // and PerformClick fires the Click handler attached by OnMenu, which goes through
            // RunHandler.
            var item = string.IsNullOrEmpty(key) ? null : menuStrip1.Items.Find(key, true).FirstOrDefault();
            if (item == null)
                return false;
            item.PerformClick();
            return true;
        }
    }
}
