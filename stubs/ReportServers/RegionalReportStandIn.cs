// Stand-in for the regional best-seller report server (TopSalesProductsList/TopSalesProducts): each
// market's district and province and weekly / monthly sales are held here; a request is answered with
// the other markets' averages beside the caller's own figures, or refused when its region has too few.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PaymentTerminals.StandIns;

namespace ReportServers.StandIns
{
    public sealed class RegionalReportStandIn : LoopbackHttpPeer
    {
        public sealed class Market { public string Province, District; }
        public sealed class SaleRow { public string CompanyId, Barcode, Name; public double Weekly, Monthly, Price; }

        public readonly Dictionary<string, Market> Markets = new Dictionary<string, Market>();
        public readonly List<SaleRow> Sales = new List<SaleRow>();
        public DateTime ReportDate = DateTime.Today;

        protected override Tuple<int, JToken> Answer(PeerRequest r)
        {
            if (r.Method != "POST" || !r.Path.EndsWith("/api/TopSalesProductsList/TopSalesProducts", StringComparison.OrdinalIgnoreCase))
                return Reply(404, new JObject { ["message"] = "no route " + r.Path });
            string company = (string)r.Json?["COMPANYID"] ?? "";
            bool district = (bool?)r.Json?["ISDISTRICT"] ?? false;
            int need = Math.Max(1, (int?)r.Json?["MARKETCOUNT"] ?? 0);
            string barcode = (string)r.Json?["BARCODE"];
            if (!Markets.TryGetValue(company, out Market me))
                return Reply(200, new JObject { ["success"] = false, ["message"] = "Firma kaydı bulunamadı." });

            var peers = Markets.Where(m => m.Key != company && m.Value.Province == me.Province && (!district || m.Value.District == me.District))
                .Select(m => m.Key).ToList();
            if (peers.Count < need)
                return Reply(200, new JObject { ["success"] = false, ["message"] = "Rapor oluşturulamadı: " + (district ? "ilçenizde" : "ilinizde") + " yeterli satış verisi yok." });

            var data = new JArray(Sales.Where(s => peers.Contains(s.CompanyId) && (string.IsNullOrEmpty(barcode) || s.Barcode == barcode))
                .GroupBy(s => s.Barcode)
                .Select(g =>
                {
                    var mine = Sales.Where(s => s.CompanyId == company && s.Barcode == g.Key).ToList();
                    return new JObject
                    {
                        ["BARCODE"] = g.Key,
                        ["NAME"] = g.First().Name,
                        ["WEEKLYAVG"] = Math.Round(g.Sum(s => s.Weekly) / peers.Count, 2),
                        ["MYWEEKLYAVG"] = mine.Sum(s => s.Weekly),
                        ["MONTHLYAVG"] = Math.Round(g.Sum(s => s.Monthly) / peers.Count, 2),
                        ["MYMONTHLYAVG"] = mine.Sum(s => s.Monthly),
                        ["SALESPRICEAVG"] = Math.Round(g.Average(s => s.Price), 2),
                        ["MYSALESPRICEAVG"] = mine.Count == 0 ? 0 : mine.Average(s => s.Price)
                    };
                })
                .OrderByDescending(o => (double)o["WEEKLYAVG"]));
            return Reply(200, new JObject { ["success"] = true, ["message"] = "", ["result"] = new JObject { ["DATE"] = ReportDate, ["DATA"] = data } });
        }
    }
}
