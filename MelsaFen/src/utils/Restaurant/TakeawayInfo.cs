/*
 * Stores a takeaway order's customer details as JSON in RestaurantSettingsStore, under one key per
 * order made from a fixed prefix plus the order id. TakeawayInfo is the record and starts with
 * every field as an empty string. TakeawayInfoStore reads, writes, checks and blanks that key.
 * Errors are logged or swallowed and reads fall back to an empty record, so these methods never
 * hand back null and never throw.
 */
using System;
using Newtonsoft.Json;

namespace MelsaFen.utils.Restaurant
{
    public class TakeawayInfo
    {
        public string CustomerName { get; set; } = "";
        public string Phone { get; set; } = "";
        public string Address { get; set; } = "";
        public string Note { get; set; } = "";

        /// <summary>
        /// True only when all four fields are null, empty or whitespace.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return string.IsNullOrWhiteSpace(CustomerName)
                    && string.IsNullOrWhiteSpace(Phone)
                    && string.IsNullOrWhiteSpace(Address)
                    && string.IsNullOrWhiteSpace(Note);
            }
        }
    }

    /// <summary>
    /// Paket siparişin müşteri bilgilerini, sipariş bazında
    /// RestaurantSettingsStore'a "REST_TAKEAWAY_INFO_{orderId}" anahtarıyla JSON olarak yazar.
    /// </summary>
    public static class TakeawayInfoStore
    {
        private const string KeyPrefix = "REST_TAKEAWAY_INFO_";

        public static TakeawayInfo Get(string orderId)
        {
            // A blank order id returns a fresh empty record rather than null.
            if (string.IsNullOrWhiteSpace(orderId)) return new TakeawayInfo();
            try
            {
                string raw = RestaurantSettingsStore.Load(KeyPrefix + orderId);
                if (string.IsNullOrWhiteSpace(raw)) return new TakeawayInfo();
                // A stored JSON literal null deserializes to null, which is also replaced by an
                // empty record.
                return JsonConvert.DeserializeObject<TakeawayInfo>(raw) ?? new TakeawayInfo();
            }
            catch (Exception ex)
            {
                Business.Logger.Error("TakeawayInfoStore.Get", ex.Message);
                return new TakeawayInfo();
            }
        }

        public static void Save(string orderId, TakeawayInfo info)
        {
            // A blank order id is ignored; a null info is saved as an empty record.
            if (string.IsNullOrWhiteSpace(orderId)) return;
            try
            {
                if (info == null) info = new TakeawayInfo();
                string raw = JsonConvert.SerializeObject(info, Formatting.None);
                RestaurantSettingsStore.Save(KeyPrefix + orderId, raw);
            }
            catch (Exception ex)
            {
                Business.Logger.Error("TakeawayInfoStore.Save", ex.Message);
            }
        }

        /// <summary>
        /// orderId için saklanmış (boş olmayan) TakeawayInfo var mı?
        /// </summary>
        public static bool IsTakeawayOrder(string orderId)
        {
            if (string.IsNullOrWhiteSpace(orderId)) return false;
            try
            {
                string raw = RestaurantSettingsStore.Load(KeyPrefix + orderId);
                // Only the presence of stored text counts here. Even a record with every field
                // blank serializes to non-blank JSON and returns true, while the empty string
                // written by Delete returns false.
                return !string.IsNullOrWhiteSpace(raw);
            }
            catch { return false; }
        }

        /// <summary>Sipariş için saklanan bilgiyi boşaltır.</summary>
        public static void Delete(string orderId)
        {
            if (string.IsNullOrWhiteSpace(orderId)) return;
            try
            {
                // Deleting writes an empty string instead of removing the key; Get and
                // IsTakeawayOrder both treat that as nothing stored.
                RestaurantSettingsStore.Save(KeyPrefix + orderId, "");
            }
            catch (Exception ex)
            {
                Business.Logger.Error("TakeawayInfoStore.Delete", ex.Message);
            }
        }
    }
}
