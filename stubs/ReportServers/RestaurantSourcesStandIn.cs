// Stand-in for the public sources the restaurant screens read: TheMealDB's search and its photos
// (SampleProductImageDownloader, SETTINGS SAMPLE_IMAGE_SOURCE_URL) and TCMB's today.xml exchange
// rates (ExchangeRateHelper, SETTINGS EXCHANGE_RATE_SOURCE_URL). It listens on 127.0.0.1 (free port).
// A dish in Photos is found and its photo served as a PNG; other dishes and the other photo sources
// answer as not found.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using PaymentTerminals.StandIns;

namespace ReportServers.StandIns
{
    public sealed class RestaurantSourcesStandIn : LoopbackListener
    {
        private static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");
        /// <summary>Dish names that have a photo.</summary>
        public readonly HashSet<string> Photos = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Currency code → (TL per quoted unit, unit).</summary>
        public readonly Dictionary<string, Tuple<double, int>> Rates = new Dictionary<string, Tuple<double, int>>();

        protected override void Serve(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            int status = 200;
            byte[] body;
            if (path.EndsWith("/search.php"))
            {
                string dish = ctx.Request.QueryString["s"] ?? "";
                body = Encoding.UTF8.GetBytes(Photos.Contains(dish)
                    ? new JObject { ["meals"] = new JArray(new JObject { ["strMealThumb"] = BaseUrl + "/img/" + Uri.EscapeDataString(dish) + ".png" }) }.ToString()
                    : "{\"meals\":null}");
            }
            else if (path.StartsWith("/img/")) body = Png;
            else if (path.EndsWith("/today.xml"))
                body = Encoding.UTF8.GetBytes("<Tarih_Date>" + string.Concat(Rates.Select(r => string.Format(CultureInfo.InvariantCulture,
                    "<Currency Kod=\"{0}\"><Unit>{1}</Unit><ForexSelling>{2}</ForexSelling></Currency>", r.Key, r.Value.Item2, r.Value.Item1))) + "</Tarih_Date>");
            else { status = 404; body = new byte[0]; }
            ctx.Response.StatusCode = status;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }
    }
}
