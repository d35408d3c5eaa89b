/*
 * Turns a selected Turkish province, district, neighbourhood and optional street into coordinates
 * by querying the Nominatim search service with progressively coarser address strings.
 * ResolveAsync trims the inputs and checks a per-address cache. It then builds the query list with
 * BuildQueries and sends each query through SearchOnceAsync until one hit lies within 45 km of the
 * optional district reference point. Every request first passes ThrottleAsync, which shares the
 * Gate lock and last-request timestamp with the cache, so requests from all callers start at least
 * 1.1 seconds apart. Successful and failed outcomes are both cached, and no entry is ever removed
 * here, so a failed address is not queried again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using MelsaFen.Business;

namespace MelsaFen.utils.Register
{
    /// <summary>
    /// Secilen Turkiye adresini Nominatim (OpenStreetMap) ile koordinata cevirir.
    /// https://operations.osmfoundation.org/policies/nominatim/
    /// </summary>
    public static class AddressGeocodeProbe
    {
        /// <summary>
        /// Used for both the cancellation token and HttpClient.Timeout, so a single search is
        /// abandoned after 8 seconds.
        /// </summary>
        private const int TimeoutMs = 8000;
        private const string UserAgent = "TrendPOS/3.25 (register-geocode; https://pos-vendor.example)";
        private const string SearchUrl = "https://nominatim.openstreetmap.org/search";

        /// <summary>
        /// One lock guards both Cache and _lastRequestUtc; it is held only around dictionary access
        /// and the throttle arithmetic, never across an await.
        /// </summary>
        private static readonly object Gate = new object();
        /// <summary>
        /// Keyed by the normalized "province|district|neighbourhood|street" string; holds failures
        /// too, so repeat calls for an unresolvable address are answered from memory.
        /// </summary>
        private static readonly Dictionary<string, GeoHit> Cache =
            new Dictionary<string, GeoHit>(StringComparer.Ordinal);
        /// <summary>
        /// Earliest start time reserved for the next request; MinValue lets the very first request
        /// go immediately.
        /// </summary>
        private static DateTime _lastRequestUtc = DateTime.MinValue;

        /// <summary>
        /// A hit farther than this from the caller's district coordinates is treated as a
        /// wrong-place match, and the next, coarser query is tried.
        /// </summary>
        private const double MaxKmFromDistrict = 45.0;

        /// <summary>
        /// Lookup result; when Success is false the other properties stay at their defaults, and
        /// Query records which built query string produced the hit.
        /// </summary>
        public sealed class GeoHit
        {
            public bool Success { get; internal set; }
            public double Latitude { get; internal set; }
            public double Longitude { get; internal set; }
            public string DisplayName { get; internal set; }
            public string Query { get; internal set; }
        }

        /// <summary>
        /// districtLat/districtLon are an optional anchor: when both are 0 the distance filter is
        /// skipped entirely.
        /// </summary>
        public static async System.Threading.Tasks.Task<GeoHit> ResolveAsync(
            string province, string district, string neighbourhood, string street = null, double districtLat = 0, double districtLon = 0)
        {
            province = (province ?? "").Trim();
            district = (district ?? "").Trim();
            neighbourhood = (neighbourhood ?? "").Trim();
            street = (street ?? "").Trim();
            // Province and district are the minimum input; without them no request is sent and
            // nothing is cached.
            if (province.Length == 0 || district.Length == 0)
                return new GeoHit { Success = false };

            // Empty parts stay in the key, so "A|B||" and "A|B|C|" are separate cache entries.
            string cacheKey = TurkishAddressData.NormalizeKey(province + "|" + district + "|" + neighbourhood + "|" + street);
            lock (Gate)
            {
                GeoHit cached;
                if (Cache.TryGetValue(cacheKey, out cached))
                    return cached;
            }

            List<string> queries = BuildQueries(province, district, neighbourhood, street);
            GeoHit best = null;
            // Queries run from most to least specific; the first acceptable hit wins and the
            // remaining queries are never sent, each sent one costing at least the throttle gap.
            foreach (string q in queries)
            {
                GeoHit hit = await SearchOnceAsync(q).ConfigureAwait(false);
                if (hit != null && hit.Success)
                {
                    // Example: with a district anchor, a hit 60 km away exceeds 45, is logged and
                    // skipped; a hit 10 km away is accepted and ends the loop.
                    if (districtLat != 0 || districtLon != 0)
                    {
                        double dist = TurkishAddressData.DistanceKm(districtLat, districtLon, hit.Latitude, hit.Longitude);
                        if (dist > MaxKmFromDistrict)
                        {
                            Logger.Info("AddressGeocodeProbe", "uzak eslesme atlandi km=" + dist.ToString("0.#", CultureInfo.InvariantCulture) + " q=" + q);
                            continue;
                        }
                    }

                    best = hit;
                    break;
                }
            }

            if (best == null)
                best = new GeoHit { Success = false };

            lock (Gate)
            {
                Cache[cacheKey] = best;
            }

            Logger.Info("AddressGeocodeProbe",
                best.Success
                    ? "ok lat=" + best.Latitude.ToString("0.######", CultureInfo.InvariantCulture) +
                      " lon=" + best.Longitude.ToString("0.######", CultureInfo.InvariantCulture) +
                      " q=" + best.Query
                    : "bulunamadi " + province + "/" + district + "/" + neighbourhood);

            return best;
        }

        /// <summary>
        /// Produces up to four strings, each ending with ", Türkiye": street plus neighbourhood
        /// (only when both are set), neighbourhood, the rewritten neighbourhood form, and always
        /// the district line; with only province and district, the list holds just the district
        /// line.
        /// </summary>
        private static List<string> BuildQueries(string province, string district, string neighbourhood, string street)
        {
            List<string> list = new List<string>(4);
            string cleanNb = TurkishAddressData.StripNeighbourhoodSuffix(neighbourhood);

            if (street.Length > 0 && neighbourhood.Length > 0)
                list.Add(street + ", " + neighbourhood + ", " + district + ", " + province + ", Türkiye");
            if (neighbourhood.Length > 0)
            {
                list.Add(neighbourhood + ", " + district + ", " + province + ", Türkiye");
                // The rewritten form is added only when stripping changed the name (ignoring case)
                // and left something; it re-appends " Mahallesi" to the stripped name.
                if (!string.Equals(cleanNb, neighbourhood, StringComparison.OrdinalIgnoreCase) && cleanNb.Length > 0)
                    list.Add(cleanNb + " Mahallesi, " + district + ", " + province + ", Türkiye");
            }

            // Always present, so a district-level point is still found when every finer query
            // misses.
            list.Add(district + ", " + province + ", Türkiye");
            return list;
        }

        /// <summary>
        /// Returns null on any failure (non-success status, empty body, no results, 0,0 coordinates
        /// or an exception), so ResolveAsync just moves to the next query; only the first of up to
        /// three results is used.
        /// </summary>
        private static async System.Threading.Tasks.Task<GeoHit> SearchOnceAsync(string query)
        {
            try
            {
                // Awaited inside the try and before the request, so failing queries still consume
                // a throttle slot.
                await ThrottleAsync().ConfigureAwait(false);

                // Assigns the process-wide protocol set, which affects every later connection in
                // the process.
                System.Net.ServicePointManager.SecurityProtocol =
                    System.Net.SecurityProtocolType.Tls |
                    System.Net.SecurityProtocolType.Tls11 |
                    System.Net.SecurityProtocolType.Tls12;

                // countrycodes=tr limits matches to Turkey; escaping keeps commas and Turkish
                // letters intact in the URL.
                string uri = SearchUrl +
                             "?q=" + Uri.EscapeDataString(query) +
                             "&format=json&limit=3&countrycodes=tr&addressdetails=0";

                using (System.Threading.CancellationTokenSource cts =
                    new System.Threading.CancellationTokenSource(TimeoutMs))
                using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(TimeoutMs) })
                {
                    client.DefaultRequestHeaders.UserAgent.ParseAdd(UserAgent);
                    client.DefaultRequestHeaders.Accept.ParseAdd("application/json");
                    using (HttpResponseMessage response = await client.GetAsync(uri, cts.Token).ConfigureAwait(false))
                    {
                        if (!response.IsSuccessStatusCode)
                            return null;
                        string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        if (string.IsNullOrWhiteSpace(text))
                            return null;
                        JArray arr = JArray.Parse(text);
                        if (arr.Count == 0)
                            return null;
                        JObject first = arr[0] as JObject;
                        if (first == null)
                            return null;
                        double lat = Dbl(first, "lat");
                        double lon = Dbl(first, "lon");
                        // Dbl returns 0 for missing or unparsable values, so a 0,0 pair is treated
                        // as no result.
                        if (lat == 0 && lon == 0)
                            return null;
                        return new GeoHit
                        {
                            Success = true,
                            Latitude = lat,
                            Longitude = lon,
                            DisplayName = first["display_name"] != null ? first["display_name"].ToString() : "",
                            Query = query
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                // Timeouts, cancellations, HTTP errors and JSON parse errors all end here as a log
                // line and a null result.
                Logger.Info("AddressGeocodeProbe", "sorgu basarisiz (" + query + "): " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Reserves the next send slot under the lock, then waits outside it. Example: slot at 10.0
        /// s, now 10.4 s, so the delay is 0.7 s and the slot moves to 11.1 s; a second caller at
        /// 10.5 s then waits 1.7 s, landing at 12.2 s.
        /// </summary>
        private static async System.Threading.Tasks.Task ThrottleAsync()
        {
            TimeSpan delay;
            lock (Gate)
            {
                TimeSpan minGap = TimeSpan.FromSeconds(1.1);
                DateTime now = DateTime.UtcNow;
                DateTime next = _lastRequestUtc + minGap;
                delay = next - now;
                if (delay < TimeSpan.Zero)
                    delay = TimeSpan.Zero;
                _lastRequestUtc = DateTime.UtcNow + delay;
            }

            if (delay > TimeSpan.Zero)
                await System.Threading.Tasks.Task.Delay(delay).ConfigureAwait(false);
        }

        /// <summary>
        /// Parses the token text with the invariant culture so a '.' decimal separator works on any
        /// machine locale; a missing, null or unparsable value yields 0.
        /// </summary>
        private static double Dbl(JObject o, string name)
        {
            JToken t = o[name];
            if (t == null || t.Type == JTokenType.Null)
                return 0;
            double d;
            if (!double.TryParse(t.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return 0;
            return d;
        }
    }
}
