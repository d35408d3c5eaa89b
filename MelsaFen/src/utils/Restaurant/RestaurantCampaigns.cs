/*
 * Defines time-limited price campaigns and works out which one, if any, changes an item's price.
 * RestCampaign holds a campaign's weekdays, daily time window, scope (all items, categories or
 * barcodes) and price rule. CampaignPricing stores the whole list as JSON under REST_CAMPAIGNS
 * through RestaurantSettingsStore. Resolve checks each campaign against the time and the item,
 * keeps the lowest resulting price, clamps it at zero and rounds it to two decimals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace MelsaFen.utils.Restaurant
{
    /// <summary>Restoran kampanya tanimlari (normal etiket fiyatinin ustune yazilir).</summary>
    public class RestCampaign
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
        /// <summary>
        /// Uses .NET DayOfWeek numbers, where Sunday is 0, so the default means Monday to Friday. A
        /// null or empty list means every day.
        /// </summary>
        public List<int> DaysOfWeek { get; set; } = new List<int> { 1, 2, 3, 4, 5 };
        /// <summary>
        /// Read by TryParseTime. If either bound cannot be parsed, the campaign is active all day
        /// on its days.
        /// </summary>
        public string StartTime { get; set; } = "11:00";
        public string EndTime { get; set; } = "15:00";
        /// <summary>
        /// Matched case-insensitively as All, Category or Product; any other value matches every
        /// item.
        /// </summary>
        public string Scope { get; set; } = "All";
        public List<int> CategoryIds { get; set; } = new List<int>();
        public List<string> Barcodes { get; set; } = new List<string>();
        /// <summary>
        /// FixedPrice makes Value the new price, FixedOff subtracts Value, and any other value
        /// treats Value as a percentage off.
        /// </summary>
        public string PriceType { get; set; } = "PercentOff";
        public double Value { get; set; } = 10;
    }

    public sealed class CampaignPriceResult
    {
        public double Price { get; set; }
        public string CampaignName { get; set; }
        public string CampaignId { get; set; }
        public bool Applied => !string.IsNullOrEmpty(CampaignId);
    }

    public static class CampaignPricing
    {
        public const string Key = "REST_CAMPAIGNS";

        public static List<RestCampaign> LoadAll()
        {
            // A missing, blank or unreadable setting yields an empty list, so items keep their
            // base price.
            try
            {
                var raw = RestaurantSettingsStore.Load(Key);
                if (string.IsNullOrWhiteSpace(raw)) return new List<RestCampaign>();
                // Replace: kayıtlı gün listesi varsayılan Pzt–Cuma listesinin üstüne eklenmesin.
                return JsonConvert.DeserializeObject<List<RestCampaign>>(raw, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace }) ?? new List<RestCampaign>();
            }
            catch { return new List<RestCampaign>(); }
        }

        public static void SaveAll(List<RestCampaign> list)
        {
            // A null list is saved as an empty JSON array.
            RestaurantSettingsStore.Save(Key, JsonConvert.SerializeObject(list ?? new List<RestCampaign>()));
        }

        public static CampaignPriceResult Resolve(string barcode, int categoryId, double basePrice, DateTime? atUtcOrLocal = null)
        {
            // Reads the stored list on every call; the overload below lets callers reuse a list
            // they already loaded.
            return Resolve(LoadAll(), barcode, categoryId, basePrice, atUtcOrLocal);
        }

        /// <summary>UI tarafinda cache'lenmis kampanya listesiyle hesaplama (disk okuma yok).</summary>
        public static CampaignPriceResult Resolve(IList<RestCampaign> campaigns, string barcode, int categoryId, double basePrice, DateTime? atUtcOrLocal = null)
        {
            var result = new CampaignPriceResult { Price = basePrice };
            // A negative base price comes back unchanged, with no campaign applied.
            if (basePrice < 0) return result;

            // The value is used as given, with no time-zone conversion, for both the weekday and
            // time-of-day checks.
            var now = atUtcOrLocal ?? DateTime.Now;
            if (campaigns == null || campaigns.Count == 0) return result;

            RestCampaign best = null;
            double bestPrice = basePrice;

            foreach (var c in campaigns)
            {
                if (c == null || !c.Enabled) continue;
                if (!IsActiveNow(c, now)) continue;
                if (!MatchesScope(c, barcode, categoryId)) continue;

                var p = ApplyPrice(c, basePrice);
                // The first matching campaign is always taken, even if its price is above the base
                // price. After that, only a strictly lower price replaces it, so ties keep the
                // earlier campaign in list order.
                if (best == null || p < bestPrice)
                {
                    best = c;
                    bestPrice = p;
                }
            }

            if (best != null)
            {
                // For example, a base of 80 with FixedOff 100 gives -20, which is stored as 0. A
                // result of 33.333 is stored as 33.33.
                result.Price = Math.Round(Math.Max(0, bestPrice), 2, MidpointRounding.AwayFromZero);
                result.CampaignId = best.Id;
                result.CampaignName = best.Name;
            }
            return result;
        }

        public static RestCampaign GetActiveBanner(DateTime? at = null)
        {
            var now = at ?? DateTime.Now;
            // Ignores scope and price, and returns the first enabled campaign that is active now,
            // in stored order.
            return LoadAll().FirstOrDefault(c => c != null && c.Enabled && IsActiveNow(c, now));
        }

        public static bool IsActiveNow(RestCampaign c, DateTime now)
        {
            if (c.DaysOfWeek != null && c.DaysOfWeek.Count > 0)
            {
                var dow = (int)now.DayOfWeek;
                if (!c.DaysOfWeek.Contains(dow)) return false;
            }

            if (!TryParseTime(c.StartTime, out var start) || !TryParseTime(c.EndTime, out var end))
                return true;

            var tod = now.TimeOfDay;
            // The start is inclusive and the end is exclusive. Equal bounds give an empty window,
            // so such a campaign is never active.
            if (end >= start)
                return tod >= start && tod < end;

            // Handles windows that cross midnight. For example, 22:00 to 02:00 is active at 23:30
            // and at 01:00, but not at 03:00.
            return tod >= start || tod < end;
        }

        private static bool MatchesScope(RestCampaign c, string barcode, int categoryId)
        {
            var scope = (c.Scope ?? "All").Trim();
            if (string.Equals(scope, "All", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(scope, "Category", StringComparison.OrdinalIgnoreCase))
                return c.CategoryIds != null && c.CategoryIds.Contains(categoryId);
            if (string.Equals(scope, "Product", StringComparison.OrdinalIgnoreCase))
            {
                // A blank barcode never matches a product-scoped campaign; barcodes are compared
                // case-insensitively.
                if (c.Barcodes == null || string.IsNullOrWhiteSpace(barcode)) return false;
                return c.Barcodes.Any(b => string.Equals(b, barcode, StringComparison.OrdinalIgnoreCase));
            }
            return true;
        }

        private static double ApplyPrice(RestCampaign c, double basePrice)
        {
            var t = (c.PriceType ?? "PercentOff").Trim();
            if (string.Equals(t, "FixedPrice", StringComparison.OrdinalIgnoreCase))
                return c.Value;
            if (string.Equals(t, "FixedOff", StringComparison.OrdinalIgnoreCase))
                return basePrice - c.Value;
            // For example, a Value of 10 on 80 gives 72. Values above 100 give negative prices,
            // which Resolve clamps to zero.
            return basePrice * (1.0 - c.Value / 100.0);
        }

        private static bool TryParseTime(string s, out TimeSpan ts)
        {
            ts = TimeSpan.Zero;
            if (string.IsNullOrWhiteSpace(s)) return false;
            // Accepts 24-hour times with a colon or a dot, such as "9:30" or "11.00". Other forms
            // like "11:00:30" fall through to TimeSpan parsing.
            if (DateTime.TryParseExact(s.Trim(), new[] { "HH:mm", "H:mm", "HH.mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
            {
                ts = dt.TimeOfDay;
                return true;
            }
            return TimeSpan.TryParse(s, CultureInfo.InvariantCulture, out ts);
        }
    }
}
