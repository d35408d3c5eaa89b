/*
 * Turns a parsed analytics intent into a ready-to-render response. Execute picks a builder by
 * intent kind. Most builders read the sales fact rows for the intent's period through LoadFacts
 * and then group them by barcode, category, hour, day or month. Each builder fills an
 * AnalyticsResponse with a Turkish summary, an optional chart, a table of string-keyed rows,
 * insights and actions, using the shared helpers at the bottom. Some builders write back into the
 * intent they receive: BuildCompare may fill the comparison period, and the trend builders replace
 * Start and End. Discount and misc lines are counted in money totals but kept out of unit counts
 * and product or category rankings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelsaFen.utils;

namespace MelsaFen.Analytics
{
    /// <summary>
    /// Analitik niyetleri dönem filtreli satış satırlarından yanıta çevirir.
    /// </summary>
    internal static class AnalyticsExecutors
    {
        /// <summary>
        /// Every string.Format, ToString and date label in this class uses this culture, so N2
        /// gives Turkish separators (1234.5 shows as "1.234,50") and month and weekday names come
        /// out in Turkish.
        /// </summary>
        private static readonly System.Globalization.CultureInfo Tr = System.Globalization.CultureInfo.GetCultureInfo("tr-TR");

        /// <summary>
        /// Builders read sales rows only through this method, so they all go through
        /// AnalyticsFactsCache.GetOrLoad. The builders here only read the returned list and never
        /// add or remove rows.
        /// </summary>
        public static List<ReportSalesDimension> LoadFacts(DBOperations dbo, DateTime start, DateTime end)
        {
            return AnalyticsFactsCache.GetOrLoad(dbo, start, end);
        }

        /// <summary>
        /// Routes on intent.Kind alone. Several kinds share one builder, and any kind not listed
        /// gets a failed response with a fixed Turkish hint rather than an exception from this
        /// switch.
        /// </summary>
        public static AnalyticsResponse Execute(DBOperations dbo, AnalyticsIntent intent)
        {
            switch (intent.Kind)
            {
                case AnalyticsIntentKind.Help:
                    return BuildHelp();

                // These three kinds produce the same totals, table and chart. Only ProfitOverview
                // changes the summary sentence, from revenue to profit and margin.
                case AnalyticsIntentKind.TodayOverview:
                case AnalyticsIntentKind.PeriodRevenue:
                case AnalyticsIntentKind.ProfitOverview:
                    return BuildRevenueOverview(dbo, intent);

                case AnalyticsIntentKind.PeriodCompare:
                    return BuildCompare(dbo, intent);

                case AnalyticsIntentKind.TopProducts:
                    return BuildTopProducts(dbo, intent);

                case AnalyticsIntentKind.TopCategories:
                    return BuildTopCategories(dbo, intent);

                case AnalyticsIntentKind.LossProducts:
                    return BuildLossProducts(dbo, intent);

                case AnalyticsIntentKind.LowStock:
                    return BuildLowStock(dbo, intent);

                case AnalyticsIntentKind.OrderSuggestion:
                    return BuildOrderSuggestion(dbo, intent);

                case AnalyticsIntentKind.CategoryDrill:
                    return BuildCategoryDrill(dbo, intent);

                case AnalyticsIntentKind.ProductDrill:
                    return BuildProductDrill(dbo, intent);

                case AnalyticsIntentKind.HourlySales:
                    return BuildHourly(dbo, intent);

                case AnalyticsIntentKind.DailyTrend:
                    return BuildDailyTrend(dbo, intent);

                case AnalyticsIntentKind.MonthlyTrend:
                    return BuildMonthlyTrend(dbo, intent);

                default:
                    // Unhandled kinds end here, so a new AnalyticsIntentKind needs its own case or
                    // it always answers with this message.
                    return AnalyticsResponse.Fail("Bu soruyu henüz anlayamadım. Sol taraftaki önerilerden birini deneyin.");
            }
        }

        /// <summary>
        /// Builds a static catalogue response without touching the database. There is no chart, and
        /// the table is an empty list rather than null, so consumers can iterate it.
        /// </summary>
        private static AnalyticsResponse BuildHelp()
        {
            return new AnalyticsResponse
            {
                Ok = true,
                IntentId = "help",
                Summary = "WelsaVia Analitik Asistan — hazır soru kataloğu (serbest soru kapalı).",
                Insights = new List<string>
                {
                    "Bugün / dün / ciro / kâr özetleri",
                    "Kategori (bar veya pasta) ve top ürünler",
                    "Saatlik, günlük, aylık trend",
                    "Dönem karşılaştırma ve sipariş önerisi"
                },
                Actions = new List<string>
                {
                    "Soldaki katalogdan bir soru seçin",
                    "Dönem isteyen sorularda haplarla Bugün · Hafta · Ay seçin"
                },
                Table = new List<Dictionary<string, object>>()
            };
        }

        /// <summary>
        /// Sums revenue, cost, unit count and distinct receipts over the period, then derives
        /// profit, margin and average values. The results go into a summary line, a six-row
        /// Metrik/Değer table and a three-bar card chart.
        /// </summary>
        private static AnalyticsResponse BuildRevenueOverview(DBOperations dbo, AnalyticsIntent intent)
        {
            var facts = LoadFacts(dbo, intent.Start, intent.End);
            // An empty period fails early, so every division below works on at least one fact row.
            if (facts.Count == 0)
                return AnalyticsResponse.Fail("Bu dönemde satış kaydı bulunamadı.");

            // Revenue and cost take every line, discount lines included. qty leaves discount lines
            // out because their QUANTITY holds an amount, not units.
            double revenue = 0; double cost = 0; double qty = 0;
            // Receipts are counted as distinct TRANSACTIONID values. Five lines spread over two
            // transactions count as two receipts.
            var tickets = new HashSet<long>();
            foreach (var f in facts)
            {
                // Line revenue is QUANTITY × SALESPRICE. For a discount line this product carries
                // the discount into revenue.
                var line = f.QUANTITY * f.SALESPRICE;
                revenue += line;
                cost += f.QUANTITY * f.BUYINGPRICE;
                if (!IsDiscountLine(f)) qty += f.QUANTITY;
                tickets.Add(f.TRANSACTIONID);
            }

            // A margin is only computed when revenue exceeds one kuruş. Otherwise it is 0, which
            // avoids dividing by zero or by a near-zero value. Example: revenue 200 and cost 150
            // give profit 50 and margin 25.
            double profit = revenue - cost;
            double margin = revenue > 0.01 ? (profit / revenue) * 100.0 : 0;
            string period = FormatPeriod(intent.Start, intent.End);

            // ProfitOverview shows profit and margin. The other two kinds show revenue, receipt
            // count and unit count.
            string summary = intent.Kind == AnalyticsIntentKind.ProfitOverview
                ? string.Format(Tr, "{0} kâr: ₺{1:N2} (marj %{2:N1})", period, profit, margin)
                : string.Format(Tr, "{0} ciro: ₺{1:N2} · {2} fiş · {3:N0} adet", period, revenue, tickets.Count, qty);

            // Each table row is a Metrik/Değer pair built by Row. Margin and unit count are
            // rounded here, while the money values stay unrounded.
            var table = new List<Dictionary<string, object>>
            {
                Row("Ciro", revenue),
                Row("Kâr", profit),
                Row("Marj %", Math.Round(margin, 1)),
                Row("Fiş adedi", tickets.Count),
                Row("Satış adedi", Math.Round(qty, 2)),
                Row("Maliyet", cost)
            };

            var insights = new List<string>();
            // The average receipt is revenue divided by distinct receipts. Example: 900 over 3
            // receipts gives 300.
            insights.Add(string.Format(Tr, "Ortalama fiş tutarı ₺{0:N2}.", tickets.Count > 0 ? revenue / tickets.Count : 0));
            // Margin under 10 adds a warning and margin over 35 adds praise. A margin of 10 to 35,
            // such as 25, adds no margin line.
            if (margin < 10) insights.Add("Marj düşük görünüyor; alış fiyatlarını ve kampanyaları gözden geçirin.");
            else if (margin > 35) insights.Add("Marj sağlıklı görünüyor.");
            // Revenue per unit is only shown when real units were sold. This keeps a period of
            // only discount lines from dividing by zero.
            if (qty > 0) insights.Add(string.Format(Tr, "Birim başına ortalama ciro ₺{0:N2}.", revenue / qty));

            var actions = new List<string>();
            // This uses a different threshold from the warning above. A margin of 12 gets the
            // price-update action but no low-margin insight.
            if (margin < 15)
                actions.Add("Düşük marjlı ürünlerde fiyat güncellemesi düşünün.");
            actions.Add("Detay için 'en çok satan 10 ürün' veya 'kategori' sorun.");

            // IntentId is the kind's enum name, so the three kinds that share this builder stay
            // distinguishable to the consumer.
            return new AnalyticsResponse
            {
                Ok = true,
                IntentId = intent.Kind.ToString(),
                Summary = summary,
                Chart = new AnalyticsChart
                {
                    Type = "card",
                    Title = period + " özet",
                    Unit = "₺",
                    XAxis = new List<string> { "Ciro", "Kâr", "Maliyet" },
                    Series = new List<AnalyticsSeries>
                    {
                        new AnalyticsSeries { Name = "₺", Data = new List<double> { Math.Round(revenue, 2), Math.Round(profit, 2), Math.Round(cost, 2) } }
                    }
                },
                Table = table,
                Insights = insights,
                Actions = actions
            };
        }

        /// <summary>
        /// Compares revenue and profit of the intent period with a comparison period. It adds
        /// per-category and per-product revenue deltas to name the biggest movers, and lists the
        /// five weakest categories in the table.
        /// </summary>
        private static AnalyticsResponse BuildCompare(DBOperations dbo, AnalyticsIntent intent)
        {
            // If either comparison bound is missing, the parser is asked to derive both from the
            // raw question. A null question is replaced by the generic word "karşılaştır". Only
            // CompareStart is checked after this fill.
            if (!intent.CompareStart.HasValue || !intent.CompareEnd.HasValue)
            {
                AnalyticsTimeParser.FillComparePeriod(intent, intent.RawQuestion ?? "karşılaştır");
                if (!intent.CompareStart.HasValue)
                    return AnalyticsResponse.Fail("Karşılaştırma dönemi belirlenemedi.");
            }

            // Neither period is required to have sales. Empty lists simply give zero totals and
            // percentages.
            var cur = LoadFacts(dbo, intent.Start, intent.End);
            var prev = LoadFacts(dbo, intent.CompareStart.Value, intent.CompareEnd.Value);

            double curR = SumRevenue(cur);
            double prevR = SumRevenue(prev);
            double curP = SumProfit(cur);
            double prevP = SumProfit(prev);
            // The percentage change is relative to the previous value once that exceeds 0.01.
            // Otherwise it is 100 when the current value is positive and 0 when it is not.
            // Example: 1000 → 800 gives -20, and 0 → 50 gives 100.
            double pctRevenue = prevR > 0.01 ? ((curR - prevR) / prevR) * 100.0 : (curR > 0 ? 100 : 0);
            double pctProfit = prevP > 0.01 ? ((curP - prevP) / prevP) * 100.0 : (curP > 0 ? 100 : 0);

            string p2 = FormatPeriod(intent.Start, intent.End);
            string p1 = FormatPeriod(intent.CompareStart.Value, intent.CompareEnd.Value);
            // The summary prints the absolute percentage with a direction verb, so -20 reads
            // "%20,0 düştü". A change of exactly 0 counts as an increase.
            string verb = pctRevenue >= 0 ? "arttı" : "düştü";
            string summary = string.Format(Tr, "Ciro {0}: ₺{1:N2} → önceki ({2}): ₺{3:N2} · %{4:N1} {5}.",
                p2, curR, p1, prevR, Math.Abs(pctRevenue), verb);

            // Category deltas use the catalogue's barcode-to-category map. Product deltas are
            // keyed by barcode and need no map.
            var byCat = DiffByKey(cur, prev, ResolveCategoryMap(dbo), true);
            var byProd = DiffByKey(cur, prev, null, false);

            var insights = new List<string>();
            // The profit change is printed without its sign or a direction word. The direction can
            // only be read from the two amounts that follow it.
            insights.Add(string.Format(Tr, "Kâr değişimi: %{0:N1} (₺{1:N2} → ₺{2:N2}).", Math.Abs(pctProfit), prevP, curP));

            // worstCat and bestCat come from the same list and can be the same category. The ±0.5
            // thresholds keep rounding noise from being reported as a mover.
            var worstCat = byCat.OrderBy(x => x.Delta).FirstOrDefault();
            var bestCat = byCat.OrderByDescending(x => x.Delta).FirstOrDefault();
            if (worstCat != null && worstCat.Delta < -0.5)
                insights.Add(string.Format(Tr, "En çok düşen kategori: {0} (Δ ₺{1:N2}).", worstCat.Name, worstCat.Delta));
            if (bestCat != null && bestCat.Delta > 0.5)
                insights.Add(string.Format(Tr, "En çok artan kategori: {0} (Δ ₺{1:N2}).", bestCat.Name, bestCat.Delta));

            // Only the product that fell most is reported. No product that rose is reported.
            var worstProd = byProd.OrderBy(x => x.Delta).FirstOrDefault();
            if (worstProd != null && worstProd.Delta < -0.5)
                insights.Add(string.Format(Tr, "En çok düşen ürün: {0} (Δ ₺{1:N2}).", worstProd.Name, worstProd.Delta));

            // Changes beyond ±10 % get a strong statement. The "close to before" line is only
            // added when nothing else was added above, that is when the profit line is the only
            // insight.
            if (pctRevenue < -10)
                insights.Add("Belirgin ciro düşüşü — aşağıdaki kırılımlara bakın.");
            else if (pctRevenue > 10)
                insights.Add("Belirgin ciro artışı — güçlü kalemleri pekiştirin.");
            else if (insights.Count < 2)
                insights.Add("Ciro önceki döneme yakın seyrediyor.");

            var actions = new List<string>();
            // When revenue dropped, actions point at the worst category if one exists, even one
            // whose delta was too small to be reported as an insight.
            if (pctRevenue < 0)
            {
                if (worstCat != null)
                    actions.Add(string.Format(Tr, "{0} kategorisinde stok/fiyat/kampanya kontrolü yapın.", worstCat.Name));
                actions.Add("Düşen ürünlerde vitrin ve hızlı satış butonlarını gözden geçirin.");
            }
            else
            {
                actions.Add("Artışı sürdürmek için çok satan ürünlerin stoğunu kontrol edin.");
            }

            // The four headline rows come first. The category rows added below use the same
            // Metrik/Değer keys with a "Kat: " prefix.
            var table = new List<Dictionary<string, object>>
            {
                Row("Dönem A (önceki) ciro", prevR),
                Row("Dönem B (şimdi) ciro", curR),
                Row("Ciro Δ %", Math.Round(pctRevenue, 1)),
                Row("Kâr Δ %", Math.Round(pctProfit, 1))
            };
            // These are the five lowest deltas. With few categories some of them can be positive.
            foreach (var d in byCat.OrderBy(x => x.Delta).Take(5))
                table.Add(new Dictionary<string, object> { { "Metrik", "Kat: " + d.Name }, { "Değer", Math.Round(d.Delta, 2) } });

            // The x-axis order is previous period then current, matching the order of both series'
            // data.
            return new AnalyticsResponse
            {
                Ok = true,
                IntentId = "PeriodCompare",
                Summary = summary,
                Chart = new AnalyticsChart
                {
                    Type = "bar",
                    Title = "Dönem karşılaştırması + kategori etkisi",
                    Unit = "₺",
                    XAxis = new List<string> { p1, p2 },
                    Series = new List<AnalyticsSeries>
                    {
                        new AnalyticsSeries { Name = "Ciro", Data = new List<double> { Math.Round(prevR, 2), Math.Round(curR, 2) } },
                        new AnalyticsSeries { Name = "Kâr", Data = new List<double> { Math.Round(prevP, 2), Math.Round(curP, 2) } }
                    }
                },
                Table = table,
                Insights = insights,
                Actions = actions
            };
        }

        /// <summary>
        /// Category names are resolved once per call through the catalogue and passed to the
        /// aggregators as a barcode → name map.
        /// </summary>
        private static Dictionary<string, string> ResolveCategoryMap(DBOperations dbo)
        {
            return AnalyticsCatalog.ResolveCategoryMap(dbo);
        }

        /// <summary>
        /// Holds one key's revenue in the current and previous period. Delta is computed on every
        /// read, so it always reflects the latest sums.
        /// </summary>
        private sealed class DeltaRow
        {
            public string Name;
            public double Cur;
            public double Prev;
            public double Delta { get { return Cur - Prev; } }
        }

        /// <summary>
        /// Merges both periods into one case-insensitive map, so a key seen in either period gets
        /// exactly one row. Category mode files lines with an empty or unmapped barcode under
        /// "Diğer". Product mode skips lines without a barcode. Example: a barcode sold 3 × 10
        /// before and 1 × 10 now gives Prev 30, Cur 10 and Delta -20. A key present only now has
        /// Prev 0.
        /// </summary>
        private static List<DeltaRow> DiffByKey(List<ReportSalesDimension> cur, List<ReportSalesDimension> prev,
            Dictionary<string, string> catByBarcode, bool useCategory)
        {
            var map = new Dictionary<string, DeltaRow>(StringComparer.OrdinalIgnoreCase);
            // Each fact feeds only the side chosen by isCur. Discount lines are skipped, so deltas
            // reflect product revenue only.
            Action<IEnumerable<ReportSalesDimension>, bool> acc = (facts, isCur) =>
            {
                foreach (var f in facts)
                {
                    if (IsDiscountLine(f)) continue;
                    string key;
                    string display;
                    if (useCategory)
                    {
                        string c = "Diğer";
                        // The catByBarcode null check lets the product path pass null. In category
                        // mode, a null map sends every line to "Diğer".
                        if (!string.IsNullOrEmpty(f.BARCODE) && catByBarcode != null && catByBarcode.ContainsKey(f.BARCODE))
                            c = catByBarcode[f.BARCODE];
                        key = c;
                        display = c;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(f.BARCODE)) continue;
                        key = f.BARCODE;
                        display = string.IsNullOrEmpty(f.NAME) ? f.BARCODE : f.NAME;
                    }
                    DeltaRow row;
                    if (!map.TryGetValue(key, out row))
                    {
                        // The display name is fixed when the row is created, from the first line
                        // seen for that key.
                        row = new DeltaRow { Name = display };
                        map[key] = row;
                    }
                    double line = f.QUANTITY * f.SALESPRICE;
                    if (isCur) row.Cur += line; else row.Prev += line;
                }
            };
            // The previous period is read first, so for a key sold in both periods the name comes
            // from the older data.
            acc(prev, false);
            acc(cur, true);
            return map.Values.ToList();
        }

        /// <summary>
        /// Running totals for one barcode or category. Profit is derived from Revenue and Cost on
        /// read, so only those two need updating.
        /// </summary>
        private sealed class LineAgg
        {
            public string Key;
            public string Name;
            public double Qty;
            public double Revenue;
            public double Cost;
            public double Profit { get { return Revenue - Cost; } }
        }

        /// <summary>
        /// Ranks products by revenue, or by profit when the question asks for it. It returns the
        /// top TopN with chart, table and product drill targets.
        /// </summary>
        private static AnalyticsResponse BuildTopProducts(DBOperations dbo, AnalyticsIntent intent)
        {
            var facts = LoadFacts(dbo, intent.Start, intent.End);
            if (facts.Count == 0)
                return AnalyticsResponse.Fail("Bu dönemde satış kaydı bulunamadı.");

            var map = new Dictionary<string, LineAgg>(StringComparer.OrdinalIgnoreCase);
            foreach (var f in facts)
            {
                // Lines without a barcode and discount lines are left out, so they never enter the
                // product ranking.
                if (string.IsNullOrEmpty(f.BARCODE) || IsDiscountLine(f)) continue;
                LineAgg agg;
                if (!map.TryGetValue(f.BARCODE, out agg))
                {
                    // A null name falls back to the barcode. An empty name stays empty until a
                    // later line supplies one, which is handled below.
                    agg = new LineAgg { Key = f.BARCODE, Name = f.NAME ?? f.BARCODE };
                    map[f.BARCODE] = agg;
                }
                agg.Qty += f.QUANTITY;
                agg.Revenue += f.QUANTITY * f.SALESPRICE;
                agg.Cost += f.QUANTITY * f.BUYINGPRICE;
                if (string.IsNullOrEmpty(agg.Name) && !string.IsNullOrEmpty(f.NAME)) agg.Name = f.NAME;
            }

            // Profit ranking is chosen by plain substring search in the lower-cased question. Both
            // the circumflex and plain spellings of the phrases are accepted, and any other
            // wording ranks by revenue.
            string qLower = (intent.RawQuestion ?? "").ToLowerInvariant();
            bool byProfit = qLower.IndexOf("kâr getir", StringComparison.Ordinal) >= 0 || qLower.IndexOf("kar getir", StringComparison.Ordinal) >= 0
                || qLower.IndexOf("kâr eden ürün", StringComparison.Ordinal) >= 0 || qLower.IndexOf("en çok kâr", StringComparison.Ordinal) >= 0
                || qLower.IndexOf("en cok kar", StringComparison.Ordinal) >= 0;
            var sorted = byProfit
                ? map.Values.OrderByDescending(x => x.Profit).ToList()
                : map.Values.OrderByDescending(x => x.Revenue).ToList();
            // A TopN of zero or less takes nothing and ends in the failure below.
            var top = sorted.Take(intent.TopN).ToList();
            if (top.Count == 0)
                return AnalyticsResponse.Fail("Ürün satış özeti üretilemedi.");

            // The same drill list goes to both the chart and the response. Each target carries the
            // barcode as Key, which BuildProductDrill later reads from FilterKey.
            var drill = top.Select(t => new AnalyticsDrillTarget { Kind = "product", Key = t.Key, Label = t.Name }).ToList();
            // Labels are cut to 22 characters for the axis. Full names stay in the table and drill
            // labels.
            var labels = top.Select(t => Trunc(t.Name, 22)).ToList();
            var values = top.Select(t => Math.Round(byProfit ? t.Profit : t.Revenue, 2)).ToList();
            var rows = top.Select(t => new Dictionary<string, object>
            {
                { "Ürün", t.Name },
                { "Barkod", t.Key },
                { "Adet", Math.Round(t.Qty, 2) },
                { "Ciro", Math.Round(t.Revenue, 2) },
                { "Kâr", Math.Round(t.Profit, 2) }
            }).ToList();

            // top[0] is safe here because an empty top list has already returned.
            string summary = byProfit
                ? string.Format(Tr, "{0} — kâra göre ilk {1} ürün. Lider: {2} (₺{3:N2}).", FormatPeriod(intent.Start, intent.End), top.Count, top[0].Name, top[0].Profit)
                : string.Format(Tr, "{0} — ciroya göre ilk {1} ürün. Lider: {2} (₺{3:N2}).", FormatPeriod(intent.Start, intent.End), top.Count, top[0].Name, top[0].Revenue);

            // The leader-share insight divides the leader's revenue by all period revenue,
            // including discount lines and lines without a barcode. Example: 300 out of 1200 shows
            // 25.
            return new AnalyticsResponse
            {
                Ok = true,
                IntentId = "TopProducts",
                Summary = summary,
                Chart = new AnalyticsChart
                {
                    Type = intent.ChartHint == "pie" ? "pie" : "bar",
                    Title = byProfit ? "En çok kâr getiren ürünler" : "En çok ciro getiren ürünler",
                    Unit = "₺",
                    XAxis = labels,
                    Series = new List<AnalyticsSeries> { new AnalyticsSeries { Name = byProfit ? "Kâr" : "Ciro", Data = values } },
                    DrillTargets = drill
                },
                Table = rows,
                DrillTargets = drill,
                Insights = new List<string>
                {
                    string.Format(Tr, "İlk ürün toplam cironun %{0:N0}'ini oluşturuyor olabilir; çeşitliliği kontrol edin.", SumRevenue(facts) > 0 ? (top[0].Revenue / SumRevenue(facts)) * 100.0 : 0),
                    "Satıra veya çubuğa tıklayarak ürün detayına inebilirsiniz."
                },
                Actions = new List<string>
                {
                    "Lider ürünlerde kritik stok seviyesini yükseltin.",
                    "İkinci sıradaki ürünlerle çapraz satış deneyin."
                }
            };
        }

        /// <summary>
        /// Groups non-discount lines by catalogue category, with unmapped or barcode-less lines
        /// under "Diğer". It always ranks by revenue and keeps the top TopN.
        /// </summary>
        private static AnalyticsResponse BuildTopCategories(DBOperations dbo, AnalyticsIntent intent)
        {
            var facts = LoadFacts(dbo, intent.Start, intent.End);
            if (facts.Count == 0)
                return AnalyticsResponse.Fail("Bu dönemde satış kaydı bulunamadı.");

            // The map is built once per call. A barcode that is missing from it counts as "Diğer".
            var catMap = ResolveCategoryMap(dbo);
            var map = new Dictionary<string, LineAgg>(StringComparer.OrdinalIgnoreCase);
            foreach (var f in facts)
            {
                if (IsDiscountLine(f)) continue;
                string cat = "Diğer";
                if (!string.IsNullOrEmpty(f.BARCODE) && catMap.ContainsKey(f.BARCODE))
                    cat = catMap[f.BARCODE];
                LineAgg agg;
                if (!map.TryGetValue(cat, out agg))
                {
                    agg = new LineAgg { Key = cat, Name = cat };
                    map[cat] = agg;
                }
                agg.Qty += f.QUANTITY;
                agg.Revenue += f.QUANTITY * f.SALESPRICE;
                agg.Cost += f.QUANTITY * f.BUYINGPRICE;
            }

            // Profit is shown in the table but never used for ordering here.
            var top = map.Values.OrderByDescending(x => x.Revenue).Take(intent.TopN).ToList();
            if (top.Count == 0)
                return AnalyticsResponse.Fail("Kategori özeti üretilemedi.");

            var labels = top.Select(t => Trunc(t.Name, 20)).ToList();
            var rows = top.Select(t => new Dictionary<string, object>
            {
                { "Kategori", t.Name },
                { "Ciro", Math.Round(t.Revenue, 2) },
                { "Kâr", Math.Round(t.Profit, 2) },
                { "Adet", Math.Round(t.Qty, 2) }
            }).ToList();

            // top[0] is the highest-revenue category, even though the wording calls it the most
            // profitable.
            string summary = string.Format(Tr, "En kazançlı kategori: {0} (ciro ₺{1:N2}, kâr ₺{2:N2}).", top[0].Name, top[0].Revenue, top[0].Profit);
            // Drill targets carry the category name as Key, because BuildCategoryDrill matches
            // FilterKey against category names, not ids.
            var drill = top.Select(t => new AnalyticsDrillTarget { Kind = "category", Key = t.Name, Label = t.Name }).ToList();
            return new AnalyticsResponse
            {
                Ok = true,
                IntentId = "TopCategories",
                Summary = summary,
                Chart = new AnalyticsChart
                {
                    Type = intent.ChartHint == "pie" ? "pie" : "bar",
                    Title = "Kategori cirosu",
                    Unit = "₺",
                    XAxis = labels,
                    Series = new List<AnalyticsSeries> { new AnalyticsSeries { Name = "Ciro", Data = top.Select(t => Math.Round(t.Revenue, 2)).ToList() } },
                    DrillTargets = drill
                },
                Table = rows,
                DrillTargets = drill,
                Insights = new List<string>
                {
                    string.Format(Tr, "{0} kategorisi önde.", top[0].Name),
                    top.Count > 1 ? string.Format(Tr, "İkinci: {0} (₺{1:N2}).", top[1].Name, top[1].Revenue) : "Tek kategori baskın.",
                    "Kategoriye tıklayarak ürün kırılımına inebilirsiniz."
                },
                Actions = new List<string>
                {
                    "Güçlü kategoride stok derinliğini artırın.",
                    "Zayıf kategorilerde kampanya veya raf payı azaltın."
                }
            };
        }

        /// <summary>
        /// Aggregates per barcode like BuildTopProducts and keeps only products whose total profit
        /// over the period is negative.
        /// </summary>
        private static AnalyticsResponse BuildLossProducts(DBOperations dbo, AnalyticsIntent intent)
        {
            var facts = LoadFacts(dbo, intent.Start, intent.End);
            if (facts.Count == 0)
                return AnalyticsResponse.Fail("Bu dönemde satış kaydı bulunamadı.");

            var map = new Dictionary<string, LineAgg>(StringComparer.OrdinalIgnoreCase);
            foreach (var f in facts)
            {
                if (string.IsNullOrEmpty(f.BARCODE) || IsDiscountLine(f)) continue;
                LineAgg agg;
                if (!map.TryGetValue(f.BARCODE, out agg))
                {
                    agg = new LineAgg { Key = f.BARCODE, Name = f.NAME ?? f.BARCODE };
                    map[f.BARCODE] = agg;
                }
                agg.Qty += f.QUANTITY;
                agg.Revenue += f.QUANTITY * f.SALESPRICE;
                agg.Cost += f.QUANTITY * f.BUYINGPRICE;
            }

            // Anything above -0.01 is treated as break-even. The rest is ordered most negative
            // first. Example: profits -50, -5 and -0.005 give [-50, -5].
            var losses = map.Values.Where(x => x.Profit < -0.01).OrderBy(x => x.Profit).Take(intent.TopN).ToList();
            // No losses is a successful answer, without a chart and with an empty table, not a
            // failure.
            if (losses.Count == 0)
                return new AnalyticsResponse
                {
                    Ok = true,
                    IntentId = "LossProducts",
                    Summary = "Bu dönemde negatif kârlı ürün görünmüyor.",
                    Insights = new List<string> { "Satış fiyatları maliyetin üzerinde." },
                    Actions = new List<string> { "Marjı düşük ürünleri ayrıca kontrol edin." },
                    Table = new List<Dictionary<string, object>>()
                };

            // Each loss product gets a product drill target keyed by barcode.
            var drill = losses.Select(t => new AnalyticsDrillTarget { Kind = "product", Key = t.Key, Label = t.Name }).ToList();
            return new AnalyticsResponse
            {
                Ok = true,
                IntentId = "LossProducts",
                Summary = string.Format(Tr, "{0} ürün zarar yazmış. En kötüsü: {1} (₺{2:N2}).",
                    losses.Count, losses[0].Name, losses[0].Profit),
                Chart = new AnalyticsChart
                {
                    Type = "bar",
                    Title = "Zarar eden ürünler (kâr)",
                    Unit = "₺",
                    XAxis = losses.Select(t => Trunc(t.Name, 22)).ToList(),
                    Series = new List<AnalyticsSeries> { new AnalyticsSeries { Name = "Kâr", Data = losses.Select(t => Math.Round(t.Profit, 2)).ToList() } },
                    DrillTargets = drill
                },
                Table = losses.Select(t => new Dictionary<string, object>
                {
                    { "Ürün", t.Name },
                    { "Barkod", t.Key },
                    { "Ciro", Math.Round(t.Revenue, 2) },
                    { "Kâr", Math.Round(t.Profit, 2) }
                }).ToList(),
                DrillTargets = drill,
                Insights = new List<string>
                {
                    "Zarar genelde yanlış alış/satış fiyatı veya ağır iskontodan gelir.",
                    "İade satırları da negatif etki yapabilir.",
                    "Ürüne tıklayarak detaya inebilirsiniz."
                },
                Actions = new List<string>
                {
                    "Alış ve satış fiyatını güncelleyin.",
                    "Gerekirse ürünü kampanyadan çıkarın veya stoğu eritin."
                }
            };
        }

        /// <summary>
        /// Lists products at or below their critical stock when stock is tracked. When it is not
        /// tracked, it returns a relabelled order suggestion based on sales speed.
        /// </summary>
        private static AnalyticsResponse BuildLowStock(DBOperations dbo, AnalyticsIntent intent)
        {
            // The stock-usage snapshot decides which branch runs, and its Turkish summary is
            // repeated in every branch.
            var usageSnap = AnalyticsStockUsage.Evaluate();
            if (!usageSnap.TracksStock)
            {
                // Stok düzenli girilmiyorsa kritik liste yanıltıcı olur; satış hızına göre sipariş önerisi döndürülür.
                AnalyticsResponse salesSuggestion = BuildOrderSuggestion(dbo, intent);
                // A failed suggestion, for example one with no sales, is returned unchanged,
                // without the LowStock relabelling.
                if (!salesSuggestion.Ok)
                    return salesSuggestion;

                // The suggestion response is reused in place. IntentId and Summary are
                // overwritten, and the original summary is appended after the explanation.
                salesSuggestion.IntentId = "LowStock";
                salesSuggestion.Summary =
                    "Bu mağazada stok miktarları düzenli girilmiyor; kritik stok uyarısı güvenilir değil. " +
                    "Bunun yerine satış hızına göre sipariş önerisi:" +
                    (string.IsNullOrEmpty(salesSuggestion.Summary) ? "" : " " + salesSuggestion.Summary);

                // The lists are created if null. Insert(0) and then Insert(1) put the usage
                // summary first and the stock-entry hint second, ahead of the suggestion's own
                // insights.
                if (salesSuggestion.Insights == null) salesSuggestion.Insights = new List<string>();
                salesSuggestion.Insights.Insert(0, usageSnap.SummaryTr);
                salesSuggestion.Insights.Insert(1,
                    "Stok takibi açmak için ürün kartlarında miktar girin veya irsaliye/fatura ile stok hareketi yapın.");

                if (salesSuggestion.Actions == null) salesSuggestion.Actions = new List<string>();
                salesSuggestion.Actions.Insert(0,
                    "İsterseniz doğrudan «Ne sipariş vermeliyim?» diye sorun.");
                return salesSuggestion;
            }

            var rows = new List<Dictionary<string, object>>();
            try
            {
                // Yalnız aktif modda görünen ürünler sayılır.
                var critical = AnalyticsCatalog.LoadProducts(dbo)
                    .Where(b => b != null && AnalyticsCatalog.IsVisibleInCurrentMode(b.BARCODE, b.CATID))
                    .Where(b =>
                    {
                        // A CRITICALSTOCK of zero or less falls back to 5. Example: CRITICALSTOCK
                        // 0 with quantity 4 is listed, and CRITICALSTOCK 10 with quantity 12 is
                        // not.
                        double crit = b.CRITICALSTOCK > 0 ? b.CRITICALSTOCK : 5d;
                        return (double)b.QUANTITY <= crit;
                    })
                    .OrderBy(b => (double)b.QUANTITY)
                    .Take(intent.TopN)
                    .ToList();

                // Rows keep the ascending-stock order from the query, so the first row is the
                // product with the least stock.
                foreach (var b in critical)
                {
                    rows.Add(new Dictionary<string, object>
                    {
                        { "Ürün", b.NAME },
                        { "Barkod", b.BARCODE },
                        { "Stok", Math.Round((double)b.QUANTITY, 2) },
                        { "Kritik", b.CRITICALSTOCK > 0 ? b.CRITICALSTOCK : 5d },
                        { "Satış Fiyatı", Math.Round((double)b.SALESPRICE, 2) }
                    });
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading products ends the request with the exception message,
                // rather than showing a partial list.
                return AnalyticsResponse.Fail("Stok okunamadı: " + ex.Message);
            }

            // No critical product is a successful, chart-less answer that points to the order
            // suggestion.
            if (rows.Count == 0)
                return new AnalyticsResponse
                {
                    Ok = true,
                    IntentId = "LowStock",
                    Summary = "Kritik stok altında ürün yok. " + usageSnap.SummaryTr,
                    Insights = new List<string> { usageSnap.SummaryTr, "Stok seviyeleri kritik eşiğin üzerinde." },
                    Actions = new List<string> { "Çok satanlarda yine de haftalık sipariş planı yapın.", "«Ne sipariş vermeliyim?» ile satış hızına göre liste alın." },
                    Table = new List<Dictionary<string, object>>()
                };

            // Chart labels and values are read back from the table rows by key, so they stay
            // aligned with the table order.
            var labels = rows.Select(r => Trunc(Convert.ToString(r["Ürün"]), 22)).ToList();
            var data = rows.Select(r => Convert.ToDouble(r["Stok"])).ToList();

            // rows[0] is the lowest-stock product and is named as the priority.
            return new AnalyticsResponse
            {
                Ok = true,
                IntentId = "LowStock",
                Summary = string.Format(Tr, "{0} ürün kritik stokta veya altında. Öncelik: {1}.", rows.Count, rows[0]["Ürün"]),
                Chart = new AnalyticsChart
                {
                    Type = "bar",
                    Title = "Kritik stok",
                    Unit = "adet",
                    XAxis = labels,
                    Series = new List<AnalyticsSeries> { new AnalyticsSeries { Name = "Stok", Data = data } }
                },
                Table = rows,
                Insights = new List<string>
                {
                    usageSnap.SummaryTr,
                    "Kritik stok = üründeki CRITICALSTOCK (yoksa varsayılan 5).",
                    "Sipariş listesini tedarikçiye göre gruplayın."
                },
                Actions = new List<string>
                {
                    "Bu listeye göre sipariş verin.",
                    "Çok satan + düşük stok ürünlerde acil tedarik.",
                    "«Ne sipariş vermeliyim?» ile satış hızı + stok birleşik öneri alın."
                }
            };
        }

        /// <summary>
        /// Estimates daily sales speed per barcode over a window and suggests enough stock for
        /// seven days. The current stock is subtracted only when stock is tracked.
        /// </summary>
        private static AnalyticsResponse BuildOrderSuggestion(DBOperations dbo, AnalyticsIntent intent)
        {
            // Hız penceresi: dönem verilmediyse veya 3 günden kısaysa son 14 gün, aksi halde çözülmüş dönem.
            DateTime endDate = intent.End == default(DateTime) ? DateTime.Now : intent.End;
            // An unset Start gives a 14-day window ending at endDate's date.
            DateTime startDate = intent.Start == default(DateTime)
                ? endDate.Date.AddDays(-14)
                : intent.Start;
            // A window shorter than three days is too thin for a speed estimate and is widened to
            // 14 days. Example: today 00:00 to 15:00 is 0.6 days, so Start moves back to 14 days
            // ago.
            if ((endDate - startDate).TotalDays < 3)
                startDate = endDate.Date.AddDays(-14);

            var facts = LoadFacts(dbo, startDate, endDate);
            if (facts.Count == 0)
                return AnalyticsResponse.Fail("Sipariş önerisi için bu dönemde satış kaydı bulunamadı.");

            // Days counts calendar dates inclusively and is never below 1. Example: from the 1st
            // at 00:00 to the 15th gives 14 + 1 = 15.
            double days = Math.Max(1, (endDate.Date - startDate.Date).TotalDays + 1);
            var map = new Dictionary<string, LineAgg>(StringComparer.OrdinalIgnoreCase);
            foreach (var f in facts)
            {
                if (string.IsNullOrEmpty(f.BARCODE) || IsDiscountLine(f)) continue;
                LineAgg agg;
                if (!map.TryGetValue(f.BARCODE, out agg))
                {
                    agg = new LineAgg { Key = f.BARCODE, Name = f.NAME ?? f.BARCODE };
                    map[f.BARCODE] = agg;
                }
                agg.Qty += f.QUANTITY;
                agg.Revenue += f.QUANTITY * f.SALESPRICE;
                agg.Cost += f.QUANTITY * f.BUYINGPRICE;
                if (string.IsNullOrEmpty(agg.Name) && !string.IsNullOrEmpty(f.NAME)) agg.Name = f.NAME;
            }

            // Evaluated again here, independently of BuildLowStock's snapshot, so this method also
            // works when Execute calls it directly.
            var usage = AnalyticsStockUsage.Evaluate();

            // Stok takibi varsa güncel miktarı al; yoksa sipariş önerisini yalnız satış hızından türet.
            var stockByBarcode = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            // Any error while reading products is swallowed and leaves the map partial or empty.
            // Affected products are then treated as having 0 stock.
            if (usage.TracksStock)
            {
                try
                {
                    foreach (var b in AnalyticsCatalog.LoadProducts(dbo))
                    {
                        if (b == null || string.IsNullOrEmpty(b.BARCODE)) continue;
                        // If a barcode appears more than once in the catalogue, the last quantity
                        // read wins.
                        stockByBarcode[b.BARCODE] = (double)b.QUANTITY;
                    }
                }
                catch { }
            }

            var rows = new List<Dictionary<string, object>>();
            // Products whose net quantity is 0.01 or less, for example after returns, give no
            // speed and are skipped.
            foreach (var agg in map.Values.Where(x => x.Qty > 0.01))
            {
                // Example: 30 units over 15 days gives a daily speed of 2 and a 7-day target of
                // 14. With stock 5 the suggestion is ceil(9) = 9, and with stock 20 it is 0.
                double daily = agg.Qty / days;
                double target = daily * 7; // hedef haftalık tampon
                double current = 0;
                // A barcode missing from the stock map leaves current at 0, so the whole target is
                // suggested.
                stockByBarcode.TryGetValue(agg.Key, out current);
                // Without tracking the suggestion is at least 1. Example: a daily speed of 0.2
                // gives a target of 1.4, which rounds up to 2.
                double suggested = usage.TracksStock
                    ? Math.Max(0, Math.Ceiling(target - Math.Max(0, current)))
                    : Math.Max(1, Math.Ceiling(target));
                // Tracked products that already cover the target are dropped. Untracked products
                // selling under 0.15 a day, about one unit a week, are dropped as slow.
                if (suggested < 0.5 && usage.TracksStock) continue;
                if (!usage.TracksStock && daily < 0.15) continue;
                // The "Mevcut stok" value is a number when stock is tracked and the text "takip
                // yok" when it is not, so that column's type depends on the mode.
                rows.Add(new Dictionary<string, object>
                {
                    { "Ürün", agg.Name },
                    { "Barkod", agg.Key },
                    { "Günlük hız", Math.Round(daily, 2) },
                    { "Önerilen", suggested },
                    { "Mevcut stok", usage.TracksStock ? (object)Math.Round(current, 2) : "takip yok" },
                    { "Ciro", Math.Round(agg.Revenue, 2) }
                });
            }

            // Larger suggestions come first, and ties are broken by revenue. The values are read
            // back from the row dictionaries with Convert.
            var ordered = rows
                .OrderByDescending(r => Convert.ToDouble(r["Önerilen"]))
                .ThenByDescending(r => Convert.ToDouble(r["Ciro"]))
                .Take(intent.TopN)
                .ToList();

            // No candidates is a successful answer whose wording depends on whether stock is
            // tracked.
            if (ordered.Count == 0)
            {
                return new AnalyticsResponse
                {
                    Ok = true,
                    IntentId = "OrderSuggestion",
                    Summary = usage.TracksStock
                        ? "Mevcut stok, son satış hızına göre 7 günlük ihtiyacı karşılıyor görünüyor."
                        : "Belirgin sipariş adayı yok (yavaş satış veya veri yetersiz).",
                    Insights = new List<string> { usage.SummaryTr },
                    Actions = new List<string> { "Dönemi genişletip tekrar sorun (ör. son 30 gün)." },
                    Table = new List<Dictionary<string, object>>()
                };
            }

            // Labels, values and drill targets are all built from the ordered rows, so they keep
            // the same order.
            var labels = ordered.Select(r => Trunc(Convert.ToString(r["Ürün"]), 22)).ToList();
            var data = ordered.Select(r => Convert.ToDouble(r["Önerilen"])).ToList();
            var drill = ordered.Select(r => new AnalyticsDrillTarget { Kind = "product", Key = Convert.ToString(r["Barkod"]), Label = Convert.ToString(r["Ürün"]) }).ToList();

            // The 7-day horizon is passed as the number 7d and formatted with N0, so it prints as
            // "7".
            string summary = usage.TracksStock
                ? string.Format(Tr, "Satış hızı + mevcut stoka göre {0} ürün için ~{1:N0} günlük sipariş önerisi. Öncelik: {2}.", ordered.Count, 7d, ordered[0]["Ürün"])
                : string.Format(Tr, "Stok girilmediği için yalnızca satış hızına göre {0} ürünlük sipariş listesi (~{1:N0} gün). Öncelik: {2}.", ordered.Count, 7d, ordered[0]["Ürün"]);

            // The insights show the speed window with the short date pattern of the Turkish
            // culture, together with the inclusive day count used in the division.
            return new AnalyticsResponse
            {
                Ok = true,
                IntentId = "OrderSuggestion",
                Summary = summary,
                Chart = new AnalyticsChart
                {
                    Type = "bar",
                    Title = "Önerilen sipariş (adet)",
                    Unit = "adet",
                    XAxis = labels,
                    Series = new List<AnalyticsSeries> { new AnalyticsSeries { Name = "Öneri", Data = data } },
                    DrillTargets = drill
                },
                Table = ordered,
                DrillTargets = drill,
                Insights = new List<string>
                {
                    usage.SummaryTr,
                    string.Format(Tr, "Hız hesabı: {0:d} – {1:d} ({2:N0} gün).", startDate, endDate, days),
                    usage.TracksStock
                        ? "Öneri = (günlük satış × 7) − mevcut stok (eksi olursa 0)."
                        : "Stok takibi yok: öneri ≈ günlük satış × 7. Gerçek depo miktarını bilmiyoruz."
                },
                Actions = new List<string>
                {
                    "Listeyi tedarikçi / kategoriye göre gruplayın.",
                    usage.TracksStock
                        ? "Kritik stok listesini de kontrol edin."
                        : "İleride stok girmeye başlarsanız öneriler otomatik stok düşerek netleşir."
                }
            };
        }

        /// <summary>
        /// Lists the products of one category, matched by name, over the period, ranked by revenue.
        /// It shows at least 15 products even when TopN is smaller.
        /// </summary>
        private static AnalyticsResponse BuildCategoryDrill(DBOperations dbo, AnalyticsIntent intent)
        {
            // FilterKey is trimmed and compared case-insensitively with the resolved category
            // name. "Diğer" selects barcodes that have no mapped category.
            string cat = (intent.FilterKey ?? "").Trim();
            if (cat.Length == 0) return AnalyticsResponse.Fail("Kategori seçilmedi.");

            var facts = LoadFacts(dbo, intent.Start, intent.End);
            if (facts.Count == 0) return AnalyticsResponse.Fail("Bu dönemde satış kaydı bulunamadı.");

            var catMap = ResolveCategoryMap(dbo);
            var map = new Dictionary<string, LineAgg>(StringComparer.OrdinalIgnoreCase);
            foreach (var f in facts)
            {
                // Lines without a barcode are skipped, so they never show up in a drill, even
                // though the category ranking counts them under "Diğer".
                if (string.IsNullOrEmpty(f.BARCODE) || IsDiscountLine(f)) continue;
                string barCat = "Diğer";
                if (catMap.ContainsKey(f.BARCODE)) barCat = catMap[f.BARCODE];
                if (!string.Equals(barCat, cat, StringComparison.OrdinalIgnoreCase)) continue;

                LineAgg agg;
                if (!map.TryGetValue(f.BARCODE, out agg))
                {
                    agg = new LineAgg { Key = f.BARCODE, Name = f.NAME ?? f.BARCODE };
                    map[f.BARCODE] = agg;
                }
                agg.Qty += f.QUANTITY;
                agg.Revenue += f.QUANTITY * f.SALESPRICE;
                agg.Cost += f.QUANTITY * f.BUYINGPRICE;
                if (string.IsNullOrEmpty(agg.Name) && !string.IsNullOrEmpty(f.NAME)) agg.Name = f.NAME;
            }

            // Math.Max raises the list to at least 15 products. Example: TopN 10 shows up to 15,
            // and TopN 20 shows up to 20.
            var top = map.Values.OrderByDescending(x => x.Revenue).Take(Math.Max(intent.TopN, 15)).ToList();
            if (top.Count == 0)
                return AnalyticsResponse.Fail("«" + cat + "» kategorisinde ürün satışı yok.");

            var drill = top.Select(t => new AnalyticsDrillTarget { Kind = "product", Key = t.Key, Label = t.Name }).ToList();
            // Each product row becomes a drill target keyed by barcode, leading on to
            // BuildProductDrill.
            return new AnalyticsResponse
            {
                Ok = true,
                IntentId = "CategoryDrill",
                Summary = string.Format(Tr, "«{0}» — {1} ürün. Lider: {2} (₺{3:N2}).", cat, top.Count, top[0].Name, top[0].Revenue),
                Chart = new AnalyticsChart
                {
                    Type = "bar",
                    Title = cat + " · ürün cirosu",
                    Unit = "₺",
                    XAxis = top.Select(t => Trunc(t.Name, 22)).ToList(),
                    Series = new List<AnalyticsSeries> { new AnalyticsSeries { Name = "Ciro", Data = top.Select(t => Math.Round(t.Revenue, 2)).ToList() } },
                    DrillTargets = drill
                },
                Table = top.Select(t => new Dictionary<string, object>
                {
                    { "Ürün", t.Name },
                    { "Barkod", t.Key },
                    { "Adet", Math.Round(t.Qty, 2) },
                    { "Ciro", Math.Round(t.Revenue, 2) },
                    { "Kâr", Math.Round(t.Profit, 2) }
                }).ToList(),
                DrillTargets = drill,
                Insights = new List<string>
                {
                    string.Format(Tr, "Dönem: {0}.", FormatPeriod(intent.Start, intent.End)),
                    "Ürüne tıklayarak stok / son satış özetine inebilirsiniz."
                },
                Actions = new List<string>
                {
                    "Bu kategoride zayıf ürünleri raftan veya menüden gözden geçirin."
                }
            };
        }

        /// <summary>
        /// Combines one barcode's sales lines in the period with its catalogue card and returns a
        /// field/value table, the most recent sales and a daily revenue line chart.
        /// </summary>
        private static AnalyticsResponse BuildProductDrill(DBOperations dbo, AnalyticsIntent intent)
        {
            string barcode = (intent.FilterKey ?? "").Trim();
            if (barcode.Length == 0) return AnalyticsResponse.Fail("Ürün seçilmedi.");

            var facts = LoadFacts(dbo, intent.Start, intent.End);
            // No sales in the period is not a failure here. The card data and a "no sales" summary
            // are still returned.
            var lines = facts.Where(f => string.Equals(f.BARCODE, barcode, StringComparison.OrdinalIgnoreCase)).OrderByDescending(f => f.TIMESTAMP).ToList();

            // The name starts as the barcode. Because lines run newest first, the oldest line with
            // a name overwrites it last, and a catalogue card name replaces it after that.
            string name = barcode;
            double qty = 0, revenue = 0, cost = 0;
            foreach (var f in lines)
            {
                if (!string.IsNullOrEmpty(f.NAME)) name = f.NAME;
                qty += f.QUANTITY;
                revenue += f.QUANTITY * f.SALESPRICE;
                cost += f.QUANTITY * f.BUYINGPRICE;
            }

            // These stay 0 when the card is not found, and the rows that show them are then left
            // out.
            double stock = 0, price = 0, buy = 0, minStock = 0;
            string catName = "";
            bool foundProd = false;
            try
            {
                // Any lookup error is swallowed, and the method carries on with sales data only.
                MelsaFen.Data.utils.BARCODEDIMENSION p = AnalyticsCatalog.FindProduct(dbo, barcode);
                if (p != null)
                {
                    foundProd = true;
                    if (!string.IsNullOrEmpty(p.NAME)) name = p.NAME;
                    stock = p.QUANTITY; price = p.SALESPRICE; buy = p.BUYINGPRICE; minStock = p.CRITICALSTOCK;
                    catName = AnalyticsCatalog.CategoryName(dbo, p.CATID);
                }
            }
            catch { }

            // Only used here to relabel the stock row and to add its summary to the insights.
            var usage = AnalyticsStockUsage.Evaluate();

            // Gün bazında ciro ve adet
            var byDay = lines.GroupBy(f => f.TIMESTAMP.Date).OrderBy(g => g.Key)
                .Select(g => new { Day = g.Key, Rev = g.Sum(x => x.QUANTITY * x.SALESPRICE), Qty = g.Sum(x => x.QUANTITY) }).ToList();

            // The table is a vertical list of Alan/Değer pairs. Category and card rows are added
            // only when their data was found.
            var rows = new List<Dictionary<string, object>>();
            rows.Add(new Dictionary<string, object> { { "Alan", "Ürün" }, { "Değer", name } });
            rows.Add(new Dictionary<string, object> { { "Alan", "Barkod" }, { "Değer", barcode } });
            if (!string.IsNullOrEmpty(catName)) rows.Add(new Dictionary<string, object> { { "Alan", "Kategori" }, { "Değer", catName } });
            rows.Add(new Dictionary<string, object> { { "Alan", "Dönem adet" }, { "Değer", Math.Round(qty, 2) } });
            rows.Add(new Dictionary<string, object> { { "Alan", "Dönem ciro" }, { "Değer", Math.Round(revenue, 2) } });
            rows.Add(new Dictionary<string, object> { { "Alan", "Dönem kâr" }, { "Değer", Math.Round(revenue - cost, 2) } });
            if (foundProd)
            {
                rows.Add(new Dictionary<string, object> { { "Alan", "Satış fiyatı" }, { "Değer", Math.Round(price, 2) } });
                rows.Add(new Dictionary<string, object> { { "Alan", "Alış fiyatı" }, { "Değer", Math.Round(buy, 2) } });
                rows.Add(new Dictionary<string, object> { { "Alan", usage.TracksStock ? "Stok" : "Stok (takip zayıf)" }, { "Değer", Math.Round(stock, 2) } });
                // A critical stock row is shown only when the card sets a positive threshold.
                if (minStock > 0) rows.Add(new Dictionary<string, object> { { "Alan", "Kritik stok" }, { "Değer", minStock } });
            }
            // Up to eight individual sales are listed, newest first, because lines are already in
            // descending time order.
            foreach (var f in lines.Take(8))
            {
                rows.Add(new Dictionary<string, object>
                {
                    { "Alan", "Satış " + f.TIMESTAMP.ToString("dd.MM HH:mm", Tr) },
                    { "Değer", string.Format(Tr, "{0:N2} ad · ₺{1:N2}", f.QUANTITY, f.QUANTITY * f.SALESPRICE) }
                });
            }

            AnalyticsChart chart = null;
            // One day of sales gives no meaningful trend, so the chart stays null unless at least
            // two distinct days exist.
            if (byDay.Count >= 2)
            {
                chart = new AnalyticsChart
                {
                    Type = "line",
                    Title = "Günlük ciro",
                    Unit = "₺",
                    XAxis = byDay.Select(d => d.Day.ToString("dd.MM", Tr)).ToList(),
                    Series = new List<AnalyticsSeries> { new AnalyticsSeries { Name = "Ciro", Data = byDay.Select(d => Math.Round(d.Rev, 2)).ToList() } }
                };
            }

            // Without sales, the summary mentions card stock when the card was found. With sales,
            // it reports the period's revenue and unit count.
            string summary = lines.Count == 0
                ? string.Format(Tr, "{0} — seçili dönemde satış yok.{1}", name, foundProd ? string.Format(Tr, " Kart stok: {0:N2}.", stock) : "")
                : string.Format(Tr, "{0} — {1}: ₺{2:N2} ciro, {3:N2} adet.", name, FormatPeriod(intent.Start, intent.End), revenue, qty);

            return new AnalyticsResponse
            {
                Ok = true,
                IntentId = "ProductDrill",
                Summary = summary,
                Chart = chart,
                Table = rows,
                Insights = new List<string>
                {
                    usage.SummaryTr,
                    foundProd ? "Ürün kartı SDF'den okundu." : "Ürün kartı bulunamadı; yalnız satış satırları gösteriliyor."
                },
                Actions = new List<string>
                {
                    "Fiyat veya stok için Stok ekranından ürün kartını açın.",
                    "Kategori listesine dönmek için «En çok kazandıran kategori» sorun."
                }
            };
        }

        /// <summary>
        /// Spreads the period's revenue over 24 hour-of-day buckets, summing across all days, and
        /// reports the busiest hour.
        /// </summary>
        private static AnalyticsResponse BuildHourly(DBOperations dbo, AnalyticsIntent intent)
        {
            var facts = LoadFacts(dbo, intent.Start, intent.End);
            if (facts.Count == 0)
                return AnalyticsResponse.Fail("Bu dönemde satış kaydı bulunamadı.");

            // Index i holds the revenue of hour i. The hour is clamped to 0–23 before indexing.
            var hours = new double[24];
            foreach (var f in facts)
            {
                int h = Math.Max(0, Math.Min(23, f.TIMESTAMP.Hour));
                hours[h] += f.QUANTITY * f.SALESPRICE;
            }

            // A strict comparison keeps the earliest hour when two hours tie for the maximum.
            int peak = 0;
            for (int i = 1; i < 24; i++) if (hours[i] > hours[peak]) peak = i;
            // Labels run "00:00" to "23:00", so the chart always has 24 points, including empty
            // hours.
            var labels = Enumerable.Range(0, 24).Select(h => h.ToString("00") + ":00").ToList();

            // The table keeps only hours above 0.01, while the chart shows all 24 values.
            return new AnalyticsResponse
            {
                Ok = true,
                IntentId = "HourlySales",
                Summary = string.Format(Tr, "En yoğun saat: {0}:00 (₺{1:N2}).", peak, hours[peak]),
                Chart = new AnalyticsChart
                {
                    Type = "line",
                    Title = "Saatlik ciro dağılımı",
                    Unit = "₺",
                    XAxis = labels,
                    Series = new List<AnalyticsSeries> { new AnalyticsSeries { Name = "Ciro", Data = hours.Select(v => Math.Round(v, 2)).ToList() } }
                },
                Table = Enumerable.Range(0, 24).Where(h => hours[h] > 0.01).Select(h => new Dictionary<string, object>
                {
                    { "Saat", h.ToString("00") + ":00" }, { "Ciro", Math.Round(hours[h], 2) }
                }).ToList(),
                Insights = new List<string>
                {
                    string.Format(Tr, "Yoğun saatlerde personel planını güçlendirin ({0}:00).", peak),
                    "Sakin saatlerde kampanya veya vitrin çalışması deneyebilirsiniz."
                },
                Actions = new List<string>
                {
                    "Yoğun saatte hızlı ürünleri öne çıkarın.",
                    "Sakin dilimde envanter sayımı planlayın."
                }
            };
        }

        /// <summary>
        /// Shows revenue per calendar day. Ranges shorter than two days are replaced with the last
        /// 30 days, and the new range is written back into the intent.
        /// </summary>
        private static AnalyticsResponse BuildDailyTrend(DBOperations dbo, AnalyticsIntent intent)
        {
            if ((intent.End - intent.Start).TotalDays < 2)
            {
                // The widened range starts 29 days before today at midnight and ends now, which
                // covers 30 calendar days including today.
                intent.End = DateTime.Now;
                intent.Start = DateTime.Today.AddDays(-29);
            }

            var facts = LoadFacts(dbo, intent.Start, intent.End);
            if (facts.Count == 0)
                return AnalyticsResponse.Fail("Bu dönemde satış kaydı bulunamadı.");

            // Days without sales get no group, so they are missing from the axis rather than shown
            // as zero.
            var byDay = facts.GroupBy(f => f.TIMESTAMP.Date).OrderBy(g => g.Key)
                .Select(g => new { Day = g.Key, Rev = g.Sum(x => x.QUANTITY * x.SALESPRICE) }).ToList();

            var labels = byDay.Select(d => d.Day.ToString("dd.MM", Tr)).ToList();
            var values = byDay.Select(d => Math.Round(d.Rev, 2)).ToList();
            // The total adds the already-rounded daily values, so it matches the chart points.
            double total = values.Sum();
            // First() cannot throw here because non-empty facts always produce at least one day
            // group.
            var best = byDay.OrderByDescending(d => d.Rev).First();

            // With the Turkish culture, {0:dddd} gives the Turkish weekday name of the best day.
            return new AnalyticsResponse
            {
                Ok = true,
                IntentId = "DailyTrend",
                Summary = string.Format(Tr, "{0} günlük ciro toplamı ₺{1:N2}. En yüksek gün: {2:dd.MM.yyyy} (₺{3:N2}).", byDay.Count, total, best.Day, best.Rev),
                Chart = new AnalyticsChart
                {
                    Type = "line",
                    Title = "Günlük satış trendi",
                    Unit = "₺",
                    XAxis = labels,
                    Series = new List<AnalyticsSeries> { new AnalyticsSeries { Name = "Ciro", Data = values } }
                },
                Table = byDay.Select(d => new Dictionary<string, object>
                {
                    { "Gün", d.Day.ToString("dd.MM.yyyy", Tr) }, { "Ciro", Math.Round(d.Rev, 2) }
                }).ToList(),
                Insights = new List<string>
                {
                    string.Format(Tr, "Ortalama günlük ciro ₺{0:N2}.", byDay.Count > 0 ? total / byDay.Count : 0),
                    string.Format(Tr, "Zirve: {0:dddd} ({0:dd.MM}).", best.Day)
                },
                Actions = new List<string>
                {
                    "Zayıf günlerde promosyon deneyin.",
                    "Güçlü gün stok hazırlığını öne alın."
                }
            };
        }

        /// <summary>
        /// Ignores the requested period and always covers the current month plus the 11 before it,
        /// writing that range back into the intent. Example: in March, the range starts on the
        /// first of April of the previous year.
        /// </summary>
        private static AnalyticsResponse BuildMonthlyTrend(DBOperations dbo, AnalyticsIntent intent)
        {
            intent.End = DateTime.Now;
            intent.Start = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-11);

            var facts = LoadFacts(dbo, intent.Start, intent.End);
            if (facts.Count == 0)
                return AnalyticsResponse.Fail("Bu dönemde satış kaydı bulunamadı.");

            // Groups by year and month. Months without sales are missing, so "Son {0} ay" counts
            // only the months that have data.
            var byMonth = facts.GroupBy(f => new { f.TIMESTAMP.Year, f.TIMESTAMP.Month })
                .OrderBy(g => g.Key.Year).ThenBy(g => g.Key.Month)
                .Select(g => new
                {
                    Label = new DateTime(g.Key.Year, g.Key.Month, 1).ToString("MMM yy", Tr),
                    Rev = g.Sum(x => x.QUANTITY * x.SALESPRICE)
                }).ToList();

            // Labels use the Turkish "MMM yy" pattern, with an abbreviated month name and a
            // two-digit year.
            return new AnalyticsResponse
            {
                Ok = true,
                IntentId = "MonthlyTrend",
                Summary = string.Format(Tr, "Son {0} ay toplam ciro ₺{1:N2}.", byMonth.Count, byMonth.Sum(x => x.Rev)),
                Chart = new AnalyticsChart
                {
                    Type = "line",
                    Title = "Aylık satış trendi",
                    Unit = "₺",
                    XAxis = byMonth.Select(m => m.Label).ToList(),
                    Series = new List<AnalyticsSeries> { new AnalyticsSeries { Name = "Ciro", Data = byMonth.Select(m => Math.Round(m.Rev, 2)).ToList() } }
                },
                Table = byMonth.Select(m => new Dictionary<string, object>
                {
                    { "Ay", m.Label }, { "Ciro", Math.Round(m.Rev, 2) }
                }).ToList(),
                Insights = new List<string>
                {
                    "Mevsimsel dalgalanmaları stok ve personel planına yansıtın."
                },
                Actions = new List<string>
                {
                    "Düşük aylarda kategori bazlı kampanya planlayın."
                }
            };
        }

        /// <summary>
        /// Adds every line, discount lines included, so the result matches the revenue total in
        /// BuildRevenueOverview.
        /// </summary>
        private static double SumRevenue(IEnumerable<ReportSalesDimension> facts)
        {
            double t = 0;
            foreach (var f in facts) t += f.QUANTITY * f.SALESPRICE;
            return t;
        }

        /// <summary>
        /// Per-line profit is QUANTITY × (SALESPRICE − BUYINGPRICE), which equals summed revenue
        /// minus summed cost.
        /// </summary>
        private static double SumProfit(IEnumerable<ReportSalesDimension> facts)
        {
            double t = 0;
            foreach (var f in facts) t += f.QUANTITY * (f.SALESPRICE - f.BUYINGPRICE);
            return t;
        }

        /// <summary>
        /// Discount and misc lines (%İ, -İ, %M) hold an amount in QUANTITY, not a product: they
        /// count in revenue and profit, but not in item counts or product and category lists,
        /// as in the sales report.
        /// </summary>
        private static bool IsDiscountLine(ReportSalesDimension f) =>
            f.BARCODE == "%İ" || f.BARCODE == "-İ" || f.BARCODE == "-i" || f.BARCODE == "%M";

        /// <summary>
        /// Builds the two-key Metrik/Değer row used by the summary-style tables. BuildCompare
        /// builds its category rows inline with the same keys.
        /// </summary>
        private static Dictionary<string, object> Row(string metric, object value)
        {
            return new Dictionary<string, object> { { "Metrik", metric }, { "Değer", value } };
        }

        /// <summary>
        /// Compares dates only, so a range from today 00:00 to now prints as a single date, while
        /// longer ranges print as "start – end".
        /// </summary>
        private static string FormatPeriod(DateTime start, DateTime end)
        {
            if (start.Date == end.Date)
                return start.ToString("dd.MM.yyyy", Tr);
            return start.ToString("dd.MM.yyyy", Tr) + " – " + end.ToString("dd.MM.yyyy", Tr);
        }

        /// <summary>
        /// Null or empty input becomes "". Input is trimmed before measuring. Longer text is cut to
        /// n − 1 characters plus an ellipsis, so the result is n characters. Example: a
        /// 25-character name with n = 22 becomes 21 characters plus "…".
        /// </summary>
        private static string Trunc(string s, int n)
        {
            if (string.IsNullOrEmpty(s)) return "";
            s = s.Trim();
            return s.Length > n ? s.Substring(0, n - 1) + "…" : s;
        }
    }
}
