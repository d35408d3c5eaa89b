/*
 * Estimates the machine's location from its public IP for the registration window and compares it
 * with the address the user picked. ProbeAsync runs on a thread-pool thread and tries up to three
 * JSON geolocation providers in turn through TryUrl, each with its own parser. When a provider
 * gives coordinates but no names, ProbeAsync fills the province from them, then stores the outcome
 * in one shared cache field guarded by Gate. A cached success short-circuits later probes; a
 * cached failure is kept for Cached readers but ignored by the next probe, and ClearFailedCache
 * drops it. Compare turns a GeoResult plus the selected province and district into a match flag, a
 * distance and at most one warning text.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;
using MelsaFen.Business;

namespace MelsaFen.utils.Register
{
    /// <summary>
    /// Kayit penceresi icin kaba IP tabanli konum tahmini ve secilen adresle karsilastirma.
    /// </summary>
    public static class GeoLocationProbe
    {
        /// <summary>
        /// Applied as both the connect timeout and the read/write timeout of each provider request.
        /// </summary>
        private const int TimeoutMs = 6000;
        private static readonly object Gate = new object();
        /// <summary>
        /// Latest probe outcome, successful or not; read and written only under Gate.
        /// </summary>
        private static GeoResult _cached;

        /// <summary>
        /// Provider-neutral location; Province and District hold the provider's region and city
        /// text as given, unless ProbeAsync fills Province from coordinates.
        /// </summary>
        public sealed class GeoResult
        {
            public bool Success { get; internal set; }
            public string Province { get; internal set; }
            public string District { get; internal set; }
            public double Latitude { get; internal set; }
            public double Longitude { get; internal set; }
            public string PublicIp { get; internal set; }
            public string CountryCode { get; internal set; }
        }

        /// <summary>
        /// Evaluated stays false when there is no usable geo result or no selected province name;
        /// DistanceKm stays -1 when no distance could be computed.
        /// </summary>
        public sealed class Comparison
        {
            public bool Evaluated { get; internal set; }
            public bool ProvinceMatches { get; internal set; }
            public double DistanceKm { get; internal set; }
            public string Warning { get; internal set; }
            public string GeoProvinceDisplay { get; internal set; }
        }

        public static GeoResult Cached
        {
            // Can be null before any probe finishes, or hold a failed result.
            get { lock (Gate) { return _cached; } }
        }

        /// <summary>Basarisiz onbellegi temizle.</summary>
        public static void ClearFailedCache()
        {
            // Only a failure is dropped; a successful result stays and keeps short-circuiting
            // ProbeAsync.
            lock (Gate)
            {
                if (_cached != null && !_cached.Success)
                    _cached = null;
            }
        }

        public static System.Threading.Tasks.Task<GeoResult> ProbeAsync()
        {
            // Moves the blocking HttpWebRequest calls off the caller's thread.
            return System.Threading.Tasks.Task.Run(delegate()
            {
                lock (Gate)
                {
                    // Only a success is reused; a cached failure falls through to a fresh probe.
                    if (_cached != null && _cached.Success)
                        return _cached;
                }

                try
                {
                    // Process-wide settings; any exception while setting them is swallowed so
                    // probing still proceeds.
                    ServicePointManager.SecurityProtocol =
                        SecurityProtocolType.Tls |
                        SecurityProtocolType.Tls11 |
                        SecurityProtocolType.Tls12;
                    ServicePointManager.Expect100Continue = false;
                }
                catch { }

                // 1) ip-api.com — HTTP ucretsiz
                GeoResult res = TryUrl(
                    "http://ip-api.com/json/?fields=status,message,country,countryCode,regionName,city,lat,lon,query",
                    ParseIpApiCom);
                // 2) ipwho.is — HTTPS yedek
                if (res == null || !res.Success)
                    res = TryUrl("https://ipwho.is/", ParseIpWho);
                // 3) ipapi.co
                if (res == null || !res.Success)
                    res = TryUrl("https://ipapi.co/json/", ParseIpApiCo);

                // Each parser returns null when its provider reports an error, so here null and
                // Success=false mean the same: no provider produced a location.
                if (res == null)
                    res = new GeoResult { Success = false };

                if (res.Success)
                {
                    // A provider success with neither names nor coordinates is downgraded to a
                    // failure; with coordinates but no names, Province comes from the
                    // nearest-province lookup with a 400.0 limit, and if that finds nothing the
                    // result stays a success with an empty Province.
                    bool hasName = !string.IsNullOrWhiteSpace(res.Province) || !string.IsNullOrWhiteSpace(res.District);
                    bool hasCoord = res.Latitude != 0 || res.Longitude != 0;
                    if (!hasName && !hasCoord)
                    {
                        res.Success = false;
                    }
                    else if (!hasName && hasCoord)
                    {
                        TurkishAddressData.Province nearest = TurkishAddressData.FindNearestProvince(res.Latitude, res.Longitude, 400.0);
                        if (nearest != null)
                            res.Province = nearest.Name;
                    }
                }

                lock (Gate)
                {
                    // Failures are stored too, so Cached always reflects the latest attempt.
                    _cached = res;
                }

                Logger.Info("GeoLocationProbe",
                    res.Success
                        ? "ip=" + res.PublicIp + " ulke=" + res.CountryCode + " il=" + res.Province +
                          " ilce=" + res.District + " lat=" +
                          res.Latitude.ToString("0.######", CultureInfo.InvariantCulture) + " lon=" +
                          res.Longitude.ToString("0.######", CultureInfo.InvariantCulture)
                        : "konum tahmini alinamadi");

                return res;
            });
        }

        /// <summary>
        /// Does one synchronous GET and passes the parsed object to the provider parser. A non-200
        /// status, a missing stream, an empty body or an HTML body (starting with "&lt;") yields
        /// null. GetResponse throws WebException for error statuses, so those, along with timeouts
        /// and JSON errors, are logged and also yield null.
        /// </summary>
        private static GeoResult TryUrl(string url, Func<JObject, GeoResult> parser)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "GET";
                req.Timeout = TimeoutMs;
                req.ReadWriteTimeout = TimeoutMs;
                req.UserAgent = "TrendPOS/3.25 (register-geo)";
                req.Accept = "application/json";
                req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                // Uses the system proxy with the current user's default credentials, so requests
                // can pass authenticating proxies.
                req.Proxy = WebRequest.DefaultWebProxy;
                if (req.Proxy != null)
                    req.Proxy.Credentials = CredentialCache.DefaultCredentials;

                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                {
                    if (resp.StatusCode != HttpStatusCode.OK)
                        return null;
                    using (Stream stream = resp.GetResponseStream())
                    {
                        if (stream == null)
                            return null;
                        using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8))
                        {
                            string text = reader.ReadToEnd();
                            if (string.IsNullOrWhiteSpace(text) || text.TrimStart().StartsWith("<"))
                                return null;
                            JObject json = JObject.Parse(text);
                            return parser(json);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Info("GeoLocationProbe", "saglayici basarisiz (" + url + "): " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Rejects only an explicit boolean false in "success"; a missing or non-boolean field
        /// counts as success.
        /// </summary>
        private static GeoResult ParseIpWho(JObject o)
        {
            if (o["success"] != null && o["success"].Type == JTokenType.Boolean && !(bool)o["success"])
                return null;
            return new GeoResult
            {
                Success = true,
                PublicIp = Str(o, "ip"),
                CountryCode = Str(o, "country_code"),
                Province = Str(o, "region"),
                District = Str(o, "city"),
                Latitude = Dbl(o, "latitude"),
                Longitude = Dbl(o, "longitude")
            };
        }

        /// <summary>
        /// The presence of any "error" field, whatever its value, marks the response as failed.
        /// </summary>
        private static GeoResult ParseIpApiCo(JObject o)
        {
            if (o["error"] != null)
                return null;
            return new GeoResult
            {
                Success = true,
                PublicIp = Str(o, "ip"),
                CountryCode = Str(o, "country_code"),
                Province = Str(o, "region"),
                District = Str(o, "city"),
                Latitude = Dbl(o, "latitude"),
                Longitude = Dbl(o, "longitude")
            };
        }

        /// <summary>
        /// Requires status "success", ignoring case; this provider uses different field names, such
        /// as "query" for the IP and "lat"/"lon" for coordinates.
        /// </summary>
        private static GeoResult ParseIpApiCom(JObject o)
        {
            if (!string.Equals(Str(o, "status"), "success", StringComparison.OrdinalIgnoreCase))
                return null;
            return new GeoResult
            {
                Success = true,
                PublicIp = Str(o, "query"),
                CountryCode = Str(o, "countryCode"),
                Province = Str(o, "regionName"),
                District = Str(o, "city"),
                Latitude = Dbl(o, "lat"),
                Longitude = Dbl(o, "lon")
            };
        }

        /// <summary>
        /// Missing or JSON-null fields become "", so GeoResult strings are never null after
        /// parsing.
        /// </summary>
        private static string Str(JObject o, string name)
        {
            JToken t = o[name];
            return t != null && t.Type != JTokenType.Null ? t.ToString() : "";
        }

        /// <summary>
        /// Numeric tokens are cast directly, and string tokens are parsed with the invariant
        /// culture; a missing or unparsable value becomes 0, which callers read as "no coordinate".
        /// </summary>
        private static double Dbl(JObject o, string name)
        {
            JToken t = o[name];
            if (t == null || t.Type == JTokenType.Null)
                return 0;
            if (t.Type == JTokenType.Float || t.Type == JTokenType.Integer)
                return (double)t;
            double d;
            if (!double.TryParse(t.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return 0;
            return d;
        }

        /// <summary>Il secildikten sonra karsilastirmayi yeni il/ilce ile yap.</summary>
        public static Comparison Compare(GeoResult geo, TurkishAddressData.Province province, TurkishAddressData.District district)
        {
            return Compare(geo, province != null ? province.Name : "", district);
        }

        /// <summary>
        /// Resolves the geo province by name, falling back to the nearest province from
        /// coordinates, and resolves the selected province. It then compares their normalized keys
        /// and measures the distance from the district centre, or else the province centre. At most
        /// one warning is chosen, in priority order: a non-TR country, then a province mismatch,
        /// then a same-province distance of 150 km or more.
        /// </summary>
        public static Comparison Compare(GeoResult geo, string selectedProvinceName, TurkishAddressData.District district)
        {
            Comparison cmp = new Comparison
            {
                Evaluated = false,
                DistanceKm = -1,
                ProvinceMatches = false,
                Warning = "",
                GeoProvinceDisplay = ""
            };
            if (geo == null || !geo.Success)
                return cmp;

            string selectedName = (selectedProvinceName ?? "").Trim();
            if (selectedName.Length == 0)
                return cmp;

            cmp.Evaluated = true;

            // The province name is preferred; if the provider gave only a city, that text is tried
            // as a province name.
            string rawGeoProvince = FirstNonEmpty(geo.Province, geo.District);
            TurkishAddressData.Province geoProvince = TurkishAddressData.FindProvince(rawGeoProvince);
            if (geoProvince == null && (geo.Latitude != 0 || geo.Longitude != 0))
                geoProvince = TurkishAddressData.FindNearestProvince(geo.Latitude, geo.Longitude, 400.0);

            // When no known province resolves, the raw provider text is still displayed and
            // compared.
            string geoProvinceDisplayName = geoProvince != null ? geoProvince.Name : rawGeoProvince;
            cmp.GeoProvinceDisplay = geoProvinceDisplayName ?? "";

            string geoKey = TurkishAddressData.NormalizeKey(geoProvinceDisplayName);

            TurkishAddressData.Province selectedProvince = TurkishAddressData.FindProvince(selectedName);
            string selectedDisplayName = selectedProvince != null ? selectedProvince.Name : selectedName;
            string selectedKey = TurkishAddressData.NormalizeKey(selectedDisplayName);
            // Both keys must be non-empty, so two unresolved empty names never count as a match.
            cmp.ProvinceMatches = geoKey.Length > 0 && selectedKey.Length > 0 && geoKey == selectedKey;

            // Needs both coordinates non-zero; the district centre takes precedence over the
            // province centre, and otherwise DistanceKm stays -1.
            if (district != null && geo.Latitude != 0 && geo.Longitude != 0)
            {
                cmp.DistanceKm = TurkishAddressData.DistanceKm(
                    district.Latitude, district.Longitude, geo.Latitude, geo.Longitude);
            }
            else if (selectedProvince != null && geo.Latitude != 0 && geo.Longitude != 0)
            {
                cmp.DistanceKm = TurkishAddressData.DistanceKm(
                    selectedProvince.Latitude, selectedProvince.Longitude, geo.Latitude, geo.Longitude);
            }

            // An empty country code is not treated as foreign; a foreign code returns before any
            // province warning is considered.
            if (!string.IsNullOrEmpty(geo.CountryCode) &&
                !geo.CountryCode.Equals("TR", StringComparison.OrdinalIgnoreCase))
            {
                cmp.Warning = "İnternet bağlantınız Türkiye dışında görünüyor — adresi yine de kontrol edin.";
                return cmp;
            }

            // VPN / ISP farklı il gösterebiliyor; yalnızca uyar.
            if (!cmp.ProvinceMatches && geoKey.Length > 0)
            {
                cmp.Warning = "Bağlantınız \"" + geoProvinceDisplayName +
                              "\" ilinden görünüyor ama adres \"" + selectedDisplayName +
                              "\" seçildi. Mobil/kurumsal hatlarda bu normal olabilir; adres doğruysa devam edebilirsiniz.";
                return cmp;
            }

            // Example: provinces match but the connection point is 180 km from the chosen
            // district, so the warning shows "180 km" and ProvinceMatches is reset to false.
            // Callers reading only the flag then also see a mismatch. With DistanceKm at -1 this
            // never fires.
            if (cmp.ProvinceMatches && cmp.DistanceKm >= 150)
            {
                cmp.Warning = "Seçilen adres, bağlantı konumunuzdan uzak görünüyor (" +
                              cmp.DistanceKm.ToString("0", CultureInfo.InvariantCulture) +
                              " km). Adresi kontrol edin.";
                cmp.ProvinceMatches = false;
            }

            return cmp;
        }

        /// <summary>
        /// Returns the first value that is not null or whitespace, trimmed, or "" when there is
        /// none.
        /// </summary>
        private static string FirstNonEmpty(params string[] values)
        {
            if (values == null)
                return "";
            for (int i = 0; i < values.Length; i++)
            {
                if (!string.IsNullOrWhiteSpace(values[i]))
                    return values[i].Trim();
            }
            return "";
        }
    }
}
