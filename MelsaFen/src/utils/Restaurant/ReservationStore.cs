/*
 * Stores table reservations as one JSON list under a settings key and answers calendar and
 * table-map queries over it. Reads use LoadAll, which returns an empty list on any error. Upsert
 * and Delete load through LoadForWrite inside a shared lock, so within the process they run one at
 * a time, and a load failure stops them before saving. Queries reload the full list and skip
 * cancelled and no-show entries. Time overlaps rely on EndsAt, which treats any duration under 15
 * minutes as 15.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using MelsaFen.Business;

namespace MelsaFen.utils.Restaurant
{
    public class RestReservation
    {
        public string Id { get; set; }
        public int AreaId { get; set; }
        public int TableId { get; set; }
        public string CustomerName { get; set; }
        public string Phone { get; set; }
        public DateTime StartsAt { get; set; }
        /// <summary>
        /// Computed and never set: a 120-minute booking at 19:00 ends at 21:00, and a duration of 0
        /// or less ends 15 minutes after the start.
        /// </summary>
        public DateTime EndsAt => StartsAt.AddMinutes(Math.Max(15, DurationMinutes));
        public int GuestCount { get; set; } = 2;
        public int DurationMinutes { get; set; } = 120;
        public ReservationStatus Status { get; set; } = ReservationStatus.Pending;
        public string Notes { get; set; }
        public string CreatedByUser { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        /// <summary>
        /// A half-open window: a 19:00–21:00 booking is active at 19:00 but not at 21:00. Pending,
        /// confirmed and seated bookings all count.
        /// </summary>
        public bool IsActiveAt(DateTime when)
        {
            return Status != ReservationStatus.Cancelled
                && Status != ReservationStatus.NoShow
                && when >= StartsAt
                && when < EndsAt;
        }

        /// <summary>Rezervasyon iptal/gelmedi değilse ve henüz bitmediyse true.</summary>
        public bool IsUpcomingOrCurrent(DateTime now)
        {
            // A seated booking still counts until its end time has passed.
            if (Status == ReservationStatus.Cancelled || Status == ReservationStatus.NoShow) return false;
            return EndsAt > now;
        }

        public string StatusLabel
        {
            get
            {
                switch (Status)
                {
                    case ReservationStatus.Pending: return "Beklemede";
                    case ReservationStatus.Confirmed: return "Onaylı";
                    case ReservationStatus.Seated: return "Oturdu";
                    case ReservationStatus.NoShow: return "Gelmedi";
                    case ReservationStatus.Cancelled: return "İptal";
                    // Statuses without a Turkish label fall back to the enum name.
                    default: return Status.ToString();
                }
            }
        }
    }

    public static class ReservationStore
    {
        private const string SETTINGS_KEY = "REST_RESERVATIONS";
        /// <summary>
        /// Shared by Upsert and Delete so that their load-modify-save sequences do not overlap.
        /// </summary>
        private static readonly object _lock = new object();

        public static List<RestReservation> LoadAll()
        {
            try
            {
                string json = RestaurantSettingsStore.Load(SETTINGS_KEY);
                if (string.IsNullOrWhiteSpace(json)) return new List<RestReservation>();
                return JsonConvert.DeserializeObject<List<RestReservation>>(json) ?? new List<RestReservation>();
            }
            catch (Exception ex)
            {
                Logger.Error("ReservationStore.LoadAll", ex.Message);
                // Unreadable data gives an empty list; Upsert and Delete load through LoadForWrite,
                // which throws instead, so the stored value is not saved over.
                return new List<RestReservation>();
            }
        }

        /// <summary>
        /// Parses the same way as LoadAll, but errors are logged and rethrown, so a write never
        /// starts from an empty list that would replace unreadable data.
        /// </summary>
        private static List<RestReservation> LoadForWrite()
        {
            try
            {
                string json = RestaurantSettingsStore.Load(SETTINGS_KEY);
                if (string.IsNullOrWhiteSpace(json)) return new List<RestReservation>();
                return JsonConvert.DeserializeObject<List<RestReservation>>(json) ?? new List<RestReservation>();
            }
            catch (Exception ex)
            {
                Logger.Error("ReservationStore.LoadForWrite", ex.Message);
                throw;
            }
        }

        public static void SaveAll(List<RestReservation> list)
        {
            try
            {
                string json = JsonConvert.SerializeObject(list ?? new List<RestReservation>());
                RestaurantSettingsStore.Save(SETTINGS_KEY, json);
            }
            catch (Exception ex)
            {
                Logger.Error("ReservationStore.SaveAll", ex.Message);
            }
        }

        public static RestReservation Get(string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return null;
            return LoadAll().FirstOrDefault(r => r != null && string.Equals(r.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        public static void Upsert(RestReservation r)
        {
            if (r == null) return;
            // The Id is assigned before locking and stays on the caller's object, so a new
            // reservation can be looked up right after Upsert.
            if (string.IsNullOrWhiteSpace(r.Id)) r.Id = Guid.NewGuid().ToString("N").Substring(0, 12);
            lock (_lock)
            {
                var list = LoadForWrite();
                // Matching ignores case. An existing entry is replaced at its index, which keeps
                // the list order; a new one is appended.
                int i = list.FindIndex(x => x != null && string.Equals(x.Id, r.Id, StringComparison.OrdinalIgnoreCase));
                if (i < 0) list.Add(r);
                else list[i] = r;
                SaveAll(list);
            }
        }

        public static void Delete(string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return;
            lock (_lock)
            {
                var list = LoadForWrite();
                // Removes every entry with that Id; an unknown Id still rewrites the list
                // unchanged.
                list.RemoveAll(x => x != null && string.Equals(x.Id, id, StringComparison.OrdinalIgnoreCase));
                SaveAll(list);
            }
        }

        public static List<RestReservation> GetForDate(DateTime date)
        {
            // Selects by start time within the day [00:00, next 00:00), so a booking starting at
            // 23:30 the day before is excluded even if it runs into this date.
            DateTime d0 = date.Date;
            DateTime d1 = d0.AddDays(1);
            return LoadAll()
                .Where(r => r != null
                    && r.Status != ReservationStatus.Cancelled
                    && r.Status != ReservationStatus.NoShow
                    && r.StartsAt >= d0 && r.StartsAt < d1)
                .OrderBy(r => r.StartsAt)
                .ToList();
        }

        /// <summary>Aynı masada zaman örtüşen aktif rezervasyon — yoksa null.</summary>
        public static RestReservation FindConflict(int tableId, DateTime startsAt, int durationMinutes, string excludeId = null)
        {
            // A table id of zero or less never conflicts.
            if (tableId <= 0) return null;
            DateTime end = startsAt.AddMinutes(Math.Max(15, durationMinutes));
            foreach (var r in LoadAll())
            {
                if (r == null || r.TableId != tableId) continue;
                if (r.Status == ReservationStatus.Cancelled || r.Status == ReservationStatus.NoShow) continue;
                // excludeId lets an edited reservation skip its own stored entry.
                if (!string.IsNullOrWhiteSpace(excludeId) && string.Equals(r.Id, excludeId, StringComparison.OrdinalIgnoreCase)) continue;
                // Two bookings overlap when each starts before the other ends; touching bookings
                // don't, so 19:00–21:00 and a new 21:00 start can coexist. The first match in
                // stored order is returned, which is not necessarily the earliest.
                if (r.StartsAt < end && r.EndsAt > startsAt) return r;
            }
            return null;
        }

        /// <summary>
        /// Bugün için masa harita rozeti: aynı anda aktif veya yaklaşan (ör. 60dk içinde) rezervasyonlar.
        /// </summary>
        public static Dictionary<int, RestReservation> GetActiveByTable(DateTime now, int upcomingWindowMinutes = 60)
        {
            var map = new Dictionary<int, RestReservation>();
            foreach (var r in LoadAll())
            {
                if (r == null || r.TableId <= 0) continue;
                if (r.Status == ReservationStatus.Cancelled || r.Status == ReservationStatus.NoShow) continue;
                bool active = r.IsActiveAt(now);
                // Upcoming means starting within the window: at 18:15 with 60 minutes, a 19:00
                // start counts and a 19:30 start does not.
                bool soon = !active && r.StartsAt > now
                    && (r.StartsAt - now).TotalMinutes <= upcomingWindowMinutes;
                if (!active && !soon) continue;

                RestReservation existing;
                // For each table the earliest start wins, so an active booking, which started at
                // or before now, always outranks an upcoming one.
                if (map.TryGetValue(r.TableId, out existing))
                {
                    if (r.StartsAt < existing.StartsAt) map[r.TableId] = r; // daha erken olan öncelikli
                }
                else map[r.TableId] = r;
            }
            return map;
        }
    }
}
