/*
 * Keeps a capped list of mobile notifications as one JSON array under a single
 * RestaurantSettingsStore key, and supports loading, filtering for pending entries, adding and
 * changing status. Every change reloads the whole array, modifies it and saves it back inside the
 * Gate lock, so writers within this process do not overwrite each other's entries.
 * MobileNotifyItem is the stored record. MobileNotifyHub is a static event that other windows
 * subscribe to, and callers raise it themselves after a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MelsaFen.utils.Restaurant
{
    /// <summary>Mobil bildirimler (ödeme isteği, yazdırma) — RestaurantSettingsStore'da JSON olarak.</summary>
    public static class MobileNotifyStore
    {
        public const string SettingsKey = "REST_MOBILE_NOTIFIES";

        public const string StatusPending = "pending";
        public const string StatusAcked = "acked";
        public const string StatusDone = "done";
        public const string StatusDismissed = "dismissed";

        public const string TypePaymentRequest = "PaymentRequest";
        public const string TypeKitchenPrint = "KitchenPrint";
        public const string TypeReceiptPrint = "ReceiptPrint";

        /// <summary>
        /// Guards each load-modify-save cycle. A lock object only serializes threads within one
        /// process.
        /// </summary>
        private static readonly object Gate = new object();
        /// <summary>
        /// Upper limit on stored entries; Add trims the list back to this size.
        /// </summary>
        private const int MaxItems = 80;

        /// <summary>
        /// Unlike the private loader, this method logs a failure before falling back to an empty
        /// list.
        /// </summary>
        public static List<MobileNotifyItem> LoadAll()
        {
            lock (Gate)
            {
                try
                {
                    string raw = RestaurantSettingsStore.Load(SettingsKey);
                    if (string.IsNullOrWhiteSpace(raw)) return new List<MobileNotifyItem>();
                    List<MobileNotifyItem> list = JsonConvert.DeserializeObject<List<MobileNotifyItem>>(raw);
                    return list ?? new List<MobileNotifyItem>();
                }
                catch (Exception ex)
                {
                    Business.Logger.Error("MobileNotifyStore.LoadAll", ex.Message);
                    return new List<MobileNotifyItem>();
                }
            }
        }

        public static List<MobileNotifyItem> GetPending()
        {
            // The status match ignores case, and results are ordered newest first by CreatedAt.
            return LoadAll()
                .Where(n => n != null && string.Equals(n.Status, StatusPending, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(n => n.CreatedAt)
                .ToList();
        }

        public static int CountPending()
        {
            return GetPending().Count;
        }

        public static MobileNotifyItem Add(MobileNotifyItem item)
        {
            if (item == null) throw new ArgumentNullException("item");
            lock (Gate)
            {
                List<MobileNotifyItem> list = LoadAllUnlocked();
                if (string.IsNullOrWhiteSpace(item.Id))
                    item.Id = "n-" + Guid.NewGuid().ToString("N").Substring(0, 12);
                if (item.CreatedAt == default(DateTime))
                    item.CreatedAt = DateTime.UtcNow;
                if (string.IsNullOrWhiteSpace(item.Status))
                    item.Status = StatusPending;
                if (item.ItemIds == null) item.ItemIds = new List<string>();
                // New entries go to the front of the list.
                list.Insert(0, item);
                // Over the cap, pending entries are kept ahead of every other status, newest first
                // within each group, and then the list is cut to MaxItems. Example: with 80
                // entries of which 10 are pending, adding one more drops the oldest non-pending
                // entry.
                if (list.Count > MaxItems)
                    list = list
                        .OrderByDescending(n => string.Equals(n.Status, StatusPending, StringComparison.OrdinalIgnoreCase))
                        .ThenByDescending(n => n.CreatedAt)
                        .Take(MaxItems).ToList();
                SaveUnlocked(list);
                return item;
            }
        }

        public static MobileNotifyItem GetById(string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return null;
            return LoadAll().FirstOrDefault(n =>
                n != null && string.Equals(n.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        public static bool UpdateStatus(string id, string status)
        {
            if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(status)) return false;
            lock (Gate)
            {
                List<MobileNotifyItem> list = LoadAllUnlocked();
                MobileNotifyItem found = list.FirstOrDefault(n =>
                    n != null && string.Equals(n.Id, id, StringComparison.OrdinalIgnoreCase));
                if (found == null) return false;
                found.Status = status;
                // ReadAt is stamped only the first time the item leaves pending; setting it back
                // to pending keeps the earlier stamp.
                if (!string.Equals(status, StatusPending, StringComparison.OrdinalIgnoreCase))
                {
                    if (found.ReadAt == null) found.ReadAt = DateTime.UtcNow;
                }
                SaveUnlocked(list);
                return true;
            }
        }

        /// <summary>
        /// Called in this class only while Gate is already held. Any load or parse error yields an
        /// empty list without logging.
        /// </summary>
        private static List<MobileNotifyItem> LoadAllUnlocked()
        {
            try
            {
                string raw = RestaurantSettingsStore.Load(SettingsKey);
                if (string.IsNullOrWhiteSpace(raw)) return new List<MobileNotifyItem>();
                return JsonConvert.DeserializeObject<List<MobileNotifyItem>>(raw)
                    ?? new List<MobileNotifyItem>();
            }
            catch { return new List<MobileNotifyItem>(); }
        }

        /// <summary>
        /// Save errors are logged and swallowed, so Add and UpdateStatus still return as if the
        /// write succeeded.
        /// </summary>
        private static void SaveUnlocked(List<MobileNotifyItem> list)
        {
            try
            {
                RestaurantSettingsStore.Save(SettingsKey,
                    JsonConvert.SerializeObject(list ?? new List<MobileNotifyItem>()));
            }
            catch (Exception ex)
            {
                Business.Logger.Error("MobileNotifyStore.Save", ex.Message);
            }
        }
    }

    /// <summary>
    /// Stored record for one notification. Every property round-trips through the JSON array, and
    /// Status is compared against the Status constants ignoring case.
    /// </summary>
    public sealed class MobileNotifyItem
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string OrderId { get; set; }
        public int TableId { get; set; }
        public string TableName { get; set; }
        public string AreaName { get; set; }
        public double NetTotal { get; set; }
        public List<string> ItemIds { get; set; }
        public string RequestedByUser { get; set; }
        public string Note { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Status { get; set; }
        public DateTime? ReadAt { get; set; }
    }

    /// <summary>Başka pencereler yeni bildirimde yenilensin diye.</summary>
    public static class MobileNotifyHub
    {
        /// <summary>
        /// A static event: subscribers stay referenced until they unsubscribe.
        /// </summary>
        public static event EventHandler Changed;

        public static void RaiseChanged()
        {
            try
            {
                // Copying to a local ensures the null check and the call use the same delegate,
                // even if a handler unsubscribes in between. The sender is null because the hub
                // has no instance, and any exception thrown by a handler is swallowed.
                EventHandler h = Changed;
                if (h != null) h(null, EventArgs.Empty);
            }
            catch { }
        }
    }
}
