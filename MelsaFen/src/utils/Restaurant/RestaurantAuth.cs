/*
 * Adds UI around the permission rules for the signed-in user, taken from MainPage.user[0]. Can and
 * Require ask RestaurantStaffPermissions; Require shows a warning box when the answer is no.
 * RequireOrAdminApproval and RequireAdminApproval let an admin approve the action on the spot by
 * entering a username and password, which are checked against the stored user list. The session
 * itself is not changed. RequireCancelPassword runs the cancel-password dialog and lets the user
 * reset the password and retry before answering.
 */
using System;
using System.Linq;
using System.Windows;
using MelsaFen.Business;
using MelsaFen.Component.RestaurantPages;
using MelsaFen.Data.utils;

namespace MelsaFen.utils.Restaurant
{
    /// <summary>Oturumdaki kullanicinin yetki kontrolleri (MainPage.user).</summary>
    public static class RestaurantAuth
    {
        /// <summary>
        /// Only the first entry of MainPage.user is checked. A missing session or any exception
        /// counts as not admin.
        /// </summary>
        public static bool CurrentUserIsAdmin()
        {
            try
            {
                if (MainPage.user == null || MainPage.user.Count == 0) return false;
                return string.Equals(MainPage.user[0].STATUS, "Admin", StringComparison.OrdinalIgnoreCase);
            }
            catch { return false; }
        }

        /// <summary>Admin her seyi yapabilir; diger roller sadece izin listesinde olanlari.</summary>
        public static bool Can(string action)
        {
            // An empty action, an admin user or an action listed for the user's normalised role
            // returns true.
            return RestaurantStaffPermissions.Can(action);
        }

        /// <summary>Admin degilse veya izin yoksa uyari gosterip false doner.</summary>
        public static bool Require(Window owner, string action, string actionLabel = null)
        {
            if (Can(action)) return true;
            // The explicit label wins, then the display name from ActionLabels, and finally the
            // raw action key.
            var label = actionLabel ?? (RestaurantStaffPermissions.ActionLabels.ContainsKey(action)
                ? RestaurantStaffPermissions.ActionLabels[action]
                : action);
            string detail = "Bu işlem için yetkiniz yok: " + label + "\n\nRol: " + RestaurantStaffPermissions.CurrentRole();
            // Without an owner, the box is shown through the ownerless overload so it is not tied
            // to a window.
            if (owner != null)
                MessageBox.Show(owner, detail, "Yetki", MessageBoxButton.OK, MessageBoxImage.Warning);
            else
                MessageBox.Show(detail, "Yetki", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        /// <summary>Izin yoksa bir Admin kullanicinin adi ve sifresiyle onay ister. Onay verilirse true.</summary>
        public static bool RequireOrAdminApproval(Window owner, string action, string actionLabel = null)
        {
            if (Can(action)) return true;
            // Unlike Require, an unknown action falls back to a generic approval title instead of
            // the raw key.
            string label = actionLabel ?? (RestaurantStaffPermissions.ActionLabels.ContainsKey(action)
                ? RestaurantStaffPermissions.ActionLabels[action]
                : "Yönetici Onayı");
            return RequireAdminApproval(owner, label);
        }

        /// <summary>Aktif kullanici Admin degilse, sistemdeki bir Admin'in kullanici adi + sifresini ister.
        /// Dogruysa true. Aktif kullanici degistirilmez (sadece onay).</summary>
        public static bool RequireAdminApproval(Window owner, string actionLabel)
        {
            // An admin session is approved without any prompt.
            if (CurrentUserIsAdmin()) return true;
            var username = MelsaFen.Component.RestaurantPages.PromptInputDialog.Show(owner,
                "Bu işlem için yönetici onayı gerekiyor.\n\nYönetici kullanıcı adı:",
                actionLabel ?? "Yönetici Onayı", "", false);
            // Cancelling or leaving the field blank stops the approval silently, without an error
            // box.
            if (string.IsNullOrWhiteSpace(username)) return false;
            var pass = MelsaFen.Component.RestaurantPages.PromptInputDialog.Show(owner,
                "Yönetici şifresi:",
                actionLabel ?? "Yönetici Onayı", "", true);
            if (string.IsNullOrWhiteSpace(pass)) return false;
            string hashedInput;
            try
            {
                // The entered password is hashed with HashHelper.passToHash and compared as an
                // exact ordinal string against the stored PASSWORD hash.
                hashedInput = HashHelper.passToHash(pass);
                var dbOps = new DBOperations();
                var users = dbOps.GetAllUsers() ?? new System.Collections.Generic.List<USER>();
                // A match needs all three conditions: the username (compared case-insensitively),
                // a STATUS of Admin, and the same password hash. A correct password for a user who
                // is not an admin is rejected.
                var admin = users.FirstOrDefault(u =>
                    !string.IsNullOrEmpty(u.USERNAME)
                    && string.Equals(u.USERNAME, username, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(u.STATUS, "Admin", StringComparison.OrdinalIgnoreCase)
                    && string.Equals(u.PASSWORD, hashedInput, StringComparison.Ordinal));
                if (admin == null)
                {
                    MessageBox.Show(owner, "Yönetici kimliği doğrulanamadı.", actionLabel ?? "Yetki",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                // Approval only answers yes; MainPage.user still holds the original non-admin
                // user.
                return true;
            }
            catch (Exception ex)
            {
                // Hashing or database errors are logged and shown, and the answer is a refusal.
                Logger.Error("RestaurantAuth.RequireAdminApproval", ex.Message);
                MessageBox.Show(owner, "Yetki doğrulama sırasında hata: " + ex.Message, actionLabel ?? "Yetki",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>Iptal islemleri icin sifre dogrulamasi. Sifre unutulursa sifirlama penceresi acilir
        /// ve tekrar sorulur. Dogrulanirsa true.</summary>
        public static bool RequireCancelPassword(Window owner, string actionLabel = null)
        {
            string label = actionLabel ?? "İptal Onayı";
            try
            {
                // Picks the prompt wording according to whether a separate cancel password has
                // been configured.
                bool dedicated = RestCancelPassword.IsConfigured();
                string hint = dedicated
                    ? "İptal için şifreyi giriniz."
                    : "İptal için yönetici / iptal şifresini giriniz.\n(Ayarlar → Uygulama Modu’ndan ayrı iptal şifresi tanımlayabilirsiniz.)";

                // Repeats only when the user asked to reset a forgotten password; any other way of
                // closing the dialog ends the loop.
                while (true)
                {
                    var win = new MelsaFen.Component.GeneralPages.WpfCancelPasswordWindow(hint, dedicated)
                    {
                        Owner = owner
                    };
                    var dr = win.ShowDialog();
                    if (win.ForgotRequested)
                    {
                        new MelsaFen.Component.GeneralPages.WpfForgotCancelPasswordWindow
                        {
                            Owner = owner
                        }.ShowDialog();
                        // The reset window may have created a dedicated password, so the flag is
                        // read again before the dialog is reopened.
                        dedicated = RestCancelPassword.IsConfigured();
                        hint = "İptal için şifreyi giriniz.";
                        continue;
                    }

                    // Both conditions are required: closing with OK is not enough unless the
                    // dialog also verified the password.
                    return dr == true && win.Verified;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("RestaurantAuth.RequireCancelPassword", ex.Message);
                MessageBox.Show(owner, "İptal doğrulama hatası: " + ex.Message, label,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
    }
}
