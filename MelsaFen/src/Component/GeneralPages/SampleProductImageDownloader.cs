using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MelsaFen.Business;
using MelsaFen.utils;
using MelsaFen.utils.Restaurant;
using Newtonsoft.Json.Linq;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>
    /// Örnek restoran menüsünün (RST-* ürünler) fotoğraflarını internetten indirir: önce TheMealDB,
    /// sonra Wikipedia, en son Openverse. Görseller <see cref="ProductImageStore"/>'a barkod adıyla yazılır.
    /// </summary>
    public static class SampleProductImageDownloader
    {
        /// <summary>
        /// Each matched product adds to one of Downloaded, Skipped or Failed, unless the progress
        /// callback throws. The three From* counters split Downloaded by source.
        /// </summary>
        public sealed class Result
        {
            /// <summary>Örnek menüyle eşleşen ürün sayısı.</summary>
            public int Total;
            public int Downloaded;
            public int Skipped;
            public int Failed;
            public int FromMealDb;
            public int FromWikipedia;
            public int FromOpenverse;
            public List<string> Errors = new List<string>();
            /// <summary>Örnek menüyle eşleşmeyen RST-* ürünlerden ilk birkaçı.</summary>
            public List<string> Diagnostics = new List<string>();
        }

        /// <summary>
        /// One shared client serves every request. The 20 s timeout applies to each JSON lookup and
        /// to each image download. A timeout throws, and the product is counted as failed.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        /// <summary>
        /// <paramref name="overwrite"/> false ise görseli olan ürünler atlanır. <paramref name="progress"/>
        /// her üründen sonra (sıra, toplam, ad, başarı, kaynak) ile çağrılır.
        /// </summary>
        public static async Task<Result> DownloadForSeedAsync(bool overwrite, Action<int, int, string, bool, string> progress)
        {
            var result = new Result();
            // Names are compared ordinally and ignoring case. Product names are trimmed before the
            // lookup, and a null name becomes empty.
            var seedNames = new HashSet<string>(RestaurantSeedHelper.DefaultMenu().SelectMany(c => c.Items).Select(i => i.Name),
                StringComparer.OrdinalIgnoreCase);

            List<MelsaFen.Data.utils.BARCODEDIMENSION> products;
            // The context is disposed as soon as ToList returns, so it is not held open during
            // slow downloads.
            using (var db = new MelsaFen.Data.utils.StockDatabaseEntities())
                products = db.BARCODEDIMENSION
                    .Where(x => !x.DELETED && x.BARCODE.StartsWith(RestaurantSeedHelper.BarcodePrefix))
                    .ToList();
            var matched = products.Where(p => seedNames.Contains((p.NAME ?? "").Trim())).ToList();
            // At most 5 unmatched RST products are listed.
            result.Diagnostics.AddRange(products.Except(matched).Take(5).Select(p => p.BARCODE + " · " + p.NAME));
            result.Total = matched.Count;

            for (int i = 0; i < matched.Count; i++)
            {
                var product = matched[i];
                string name = (product.NAME ?? "").Trim();
                // Skipped products are reported to progress as a success with a null source.
                if (!overwrite && ProductImageStore.Get(product.BARCODE) != null)
                {
                    result.Skipped++;
                    progress?.Invoke(i + 1, matched.Count, name, true, null);
                    continue;
                }

                string source = null;
                try
                {
                    // Each parenthesised part and the whitespace before it are removed before
                    // searching. For example, "Köfte (200 gr)" becomes "Köfte".
                    string query = Regex.Replace(name, @"\s*\(.*?\)", "").Trim();
                    // A later source is tried only when the earlier one returns null. A network
                    // exception from an earlier source fails the product without trying the later
                    // ones.
                    string url = await FindMealDbImageAsync(query).ConfigureAwait(false);
                    if (url != null) source = "TheMealDB";
                    if (url == null && (url = await FindWikipediaImageAsync(query).ConfigureAwait(false)) != null) source = "Wikipedia";
                    if (url == null && (url = await FindOpenverseImageAsync(query).ConfigureAwait(false)) != null) source = "Openverse";
                    if (url == null)
                        throw new InvalidOperationException(name + ": görsel bulunamadı.");

                    // The extension comes from the image URL path and is empty if the path has
                    // none. The GUID keeps concurrent temp names apart.
                    string temp = Path.Combine(Path.GetTempPath(), "rst-" + Guid.NewGuid().ToString("N") + Path.GetExtension(new Uri(url).AbsolutePath));
                    File.WriteAllBytes(temp, await Http.GetByteArrayAsync(url).ConfigureAwait(false));
                    try
                    {
                        if (!ProductImageStore.Set(product.BARCODE, temp, out _))
                            throw new IOException(name + ": görsel kaydedilemedi.");
                    }
                    finally
                    {
                        // The temp file is deleted whether or not Set succeeded.
                        File.Delete(temp);
                    }

                    result.Downloaded++;
                    if (source == "TheMealDB") result.FromMealDb++;
                    else if (source == "Wikipedia") result.FromWikipedia++;
                    else result.FromOpenverse++;
                    progress?.Invoke(i + 1, matched.Count, name, true, source);
                }
                catch (Exception ex)
                {
                    result.Failed++;
                    result.Errors.Add(ex.Message);
                    Logger.Error("SampleProductImageDownloader", name + ": " + ex.Message);
                    // source can be non-null here when a URL was found but the download or save
                    // failed.
                    progress?.Invoke(i + 1, matched.Count, name, false, source);
                }
            }
            return result;
        }

        private static async Task<string> FindMealDbImageAsync(string query)
        {
            var json = await GetJsonAsync("https://www.themealdb.com/api/json/v1/1/search.php?s=" + Uri.EscapeDataString(query)).ConfigureAwait(false);
            return (string)json?["meals"]?.FirstOrDefault()?["strMealThumb"];
        }

        private static async Task<string> FindWikipediaImageAsync(string query)
        {
            var json = await GetJsonAsync("https://tr.wikipedia.org/api/rest_v1/page/summary/" + Uri.EscapeDataString(query.Replace(' ', '_'))).ConfigureAwait(false);
            // The full image is preferred over the thumbnail. Spaces become underscores to form
            // the page title.
            return (string)(json?["originalimage"]?["source"] ?? json?["thumbnail"]?["source"]);
        }

        private static async Task<string> FindOpenverseImageAsync(string query)
        {
            var json = await GetJsonAsync("https://api.openverse.org/v1/images/?page_size=1&q=" + Uri.EscapeDataString(query)).ConfigureAwait(false);
            return (string)json?["results"]?.FirstOrDefault()?["url"];
        }

        /// <summary>Yanıt başarılı değilse ya da JSON değilse null.</summary>
        private static async Task<JObject> GetJsonAsync(string url)
        {
            url = LicenseHelper.ServerUrl("SAMPLE_IMAGE_SOURCE_URL", url);
            using (var response = await Http.GetAsync(url).ConfigureAwait(false))
            {
                // Only a non-success status gives null and moves on to the next source. Transport
                // errors and timeouts throw instead.
                if (!response.IsSuccessStatusCode)
                    return null;
                string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                try { return JObject.Parse(body); }
                catch (Newtonsoft.Json.JsonException) { return null; }
            }
        }
    }
}
