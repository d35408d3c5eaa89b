/*
 * Defines the restaurant action keys, their display labels and which roles may perform them. The
 * role-to-actions map is stored as JSON under REST_STAFF_PERMS through RestaurantSettingsStore,
 * and built-in defaults are used whenever nothing usable is stored. Any user status is reduced to
 * Admin, Garson or Kasiyer. Admin is allowed everything, and the other two roles look up their
 * lists, falling back to Garson's list when their own is missing. Can answers for the current
 * session user; CanForRole and ActionsForRole answer for any status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using MelsaFen.Component.RestaurantPages;

namespace MelsaFen.utils.Restaurant
{
    /// <summary>
    /// Restoran rolleri ve izinleri. Admin daima tam yetki.
    /// Diger kullanicilar USER.STATUS rolu (Kasiyer / Garson / vb.) ile eslesen izin listesini kullanir.
    /// Aktif kullanici: MainPage.user[0].
    /// </summary>
    public static class RestaurantStaffPermissions
    {
        /// <summary>
        /// The settings key under which the PermStore JSON is saved.
        /// </summary>
        public const string Key = "REST_STAFF_PERMS";

        // ── Aksiyon anahtarlari ──
        public const string OpenTable = "OpenTable";            // Masa/adisyon ac
        public const string SendKitchen = "SendKitchen";        // Mutfaga gonder
        public const string MarkReady = "MarkReady";            // Hazir isaretle
        public const string MarkServed = "MarkServed";          // Servis edildi
        public const string Gratis = "Gratis";                  // Ikram
        public const string CancelItem = "CancelItem";          // Kalem iptali
        public const string CancelOrder = "CancelOrder";        // Adisyon iptali
        public const string Charges = "Charges";                // Kuver/Servis/Indirim
        public const string SplitMove = "SplitMove";            // Bol/Tasi/Birlestir
        public const string Checkout = "Checkout";              // Hesap al
        public const string ManageSetup = "ManageSetup";        // Restoran yonetimi
        public const string ViewReports = "ViewReports";        // Raporlar
        public const string ApplyCampaignOverride = "ApplyCampaignOverride";

        /// <summary>
        /// Admin's default list and ActionsForRole for Admin are built from this array, so a new
        /// action must be added here as well as to ActionLabels.
        /// </summary>
        public static readonly string[] AllActions = new[]
        {
            OpenTable, SendKitchen, MarkReady, MarkServed, Gratis, CancelItem, CancelOrder,
            Charges, SplitMove, Checkout, ManageSetup, ViewReports, ApplyCampaignOverride
        };

        /// <summary>
        /// Used by RestaurantAuth to name an action in prompts; keys missing here are shown raw.
        /// </summary>
        public static readonly Dictionary<string, string> ActionLabels = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { OpenTable, "Masa / adisyon aç" },
            { SendKitchen, "Mutfağa gönder" },
            { MarkReady, "Hazır işaretle" },
            { MarkServed, "Servis edildi" },
            { Gratis, "İkram" },
            { CancelItem, "Kalem iptal" },
            { CancelOrder, "Adisyon iptal" },
            { Charges, "Kuver / servis / indirim" },
            { SplitMove, "Böl / taşı / birleştir" },
            { Checkout, "Hesap al" },
            { ManageSetup, "Restoran yönetimi" },
            { ViewReports, "Raporlar" },
            { ApplyCampaignOverride, "Kampanya fiyatı ez" }
        };

        /// <summary>
        /// Because Roles has an initializer, Json.NET's default creation handling fills that same
        /// dictionary when loading, so role lookups stay case-insensitive.
        /// </summary>
        public class PermStore
        {
            public Dictionary<string, List<string>> Roles { get; set; } = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        }

        public static PermStore Load()
        {
            try
            {
                var raw = RestaurantSettingsStore.Load(Key);
                if (!string.IsNullOrWhiteSpace(raw))
                {
                    var parsed = JsonConvert.DeserializeObject<PermStore>(raw);
                    // A stored map with no roles is treated as unset. Clearing every role and
                    // saving therefore brings the defaults back on the next load.
                    if (parsed != null && parsed.Roles != null && parsed.Roles.Count > 0) return parsed;
                }
            }
            catch { }
            // Read or parse errors are swallowed and also lead to the defaults.
            return CreateDefaults();
        }

        public static void Save(PermStore store)
        {
            // Saving null stores the defaults instead of an empty map.
            if (store == null) store = CreateDefaults();
            RestaurantSettingsStore.Save(Key, JsonConvert.SerializeObject(store));
        }

        /// <summary>
        /// Kasiyer gets nine actions, including CancelItem, and Garson gets five. Neither gets
        /// Gratis, CancelOrder, ManageSetup or ApplyCampaignOverride.
        /// </summary>
        public static PermStore CreateDefaults()
        {
            return new PermStore
            {
                Roles = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase)
                {
                    { "Admin", AllActions.ToList() },
                    { "Kasiyer", new List<string>
                        {
                            OpenTable, SendKitchen, MarkReady, MarkServed, Checkout, Charges, SplitMove, ViewReports, CancelItem
                        }
                    },
                    { "Garson", new List<string>
                        {
                            OpenTable, SendKitchen, MarkReady, MarkServed, Checkout
                        }
                    }
                }
            };
        }

        public static string CurrentRole()
        {
            try
            {
                // With no session user the role is Kasiyer, not the more limited Garson.
                if (MainPage.user == null || MainPage.user.Count == 0) return "Kasiyer";
                // Uses the same mapping as NormalizeRole, applied to the first session user's
                // STATUS.
                var st = MainPage.user[0].STATUS ?? "Kasiyer";
                if (string.Equals(st, "Admin", StringComparison.OrdinalIgnoreCase)) return "Admin";
                if (string.Equals(st, "Garson", StringComparison.OrdinalIgnoreCase)) return "Garson";
                // Diger tum roller Kasiyer olarak izlenir
                return "Kasiyer";
            }
            catch { return "Kasiyer"; }
        }

        public static bool Can(string action)
        {
            // An empty action key is always allowed.
            if (string.IsNullOrEmpty(action)) return true;
            // Admins are allowed without reading the stored permissions.
            if (RestaurantAuth.CurrentUserIsAdmin()) return true;
            return CanForRole(CurrentRole(), action);
        }

        public static bool CanForRole(string roleOrStatus, string action)
        {
            if (string.IsNullOrEmpty(action)) return true;
            var role = NormalizeRole(roleOrStatus);
            if (string.Equals(role, "Admin", StringComparison.OrdinalIgnoreCase)) return true;
            // The stored permissions are read again on every check, so edits take effect without a
            // restart.
            var store = Load();
            List<string> allow;
            // A role missing from the stored map falls back to Garson's list. For example, a store
            // holding only Admin and Garson gives a Kasiyer the Garson actions. If Garson is
            // missing too, the answer is no.
            if (!store.Roles.TryGetValue(role, out allow) || allow == null)
            {
                if (!store.Roles.TryGetValue("Garson", out allow) || allow == null)
                    return false;
            }
            // Action keys are compared case-insensitively.
            return allow.Any(a => string.Equals(a, action, StringComparison.OrdinalIgnoreCase));
        }

        public static string NormalizeRole(string status)
        {
            if (string.IsNullOrWhiteSpace(status)) return "Kasiyer";
            if (string.Equals(status, "Admin", StringComparison.OrdinalIgnoreCase)) return "Admin";
            if (string.Equals(status, "Garson", StringComparison.OrdinalIgnoreCase)) return "Garson";
            // Every status other than Admin or Garson, including unknown ones, is treated as
            // Kasiyer.
            return "Kasiyer";
        }

        public static List<string> ActionsForRole(string roleOrStatus)
        {
            var role = NormalizeRole(roleOrStatus);
            if (string.Equals(role, "Admin", StringComparison.OrdinalIgnoreCase))
                return AllActions.ToList();
            var store = Load();
            List<string> list;
            if (store.Roles.TryGetValue(role, out list) && list != null)
                return list.ToList();
            if (store.Roles.TryGetValue("Garson", out list) && list != null)
                return list.ToList();
            // Empty only when neither the role nor Garson has a list in the store.
            return new List<string>();
        }
    }
}
