/*
 * Turns a free-text analytics question into an AnalyticsIntent: its kind, confidence, chart hint,
 * top-N limit and time range. Route tries three paths in order, and the first that applies
 * returns. First a follow-up that reuses the previous kind and range from AnalyticsSessionMemory,
 * then a comparison against the remembered question, then keyword scoring across all intent kinds.
 * AnalyticsTimeParser fills time fields along each path, and Score keeps the highest weighted
 * match.
 */
using System;
using System.Text.RegularExpressions;

namespace MelsaFen.Analytics
{
 internal static class AnalyticsIntentRouter
 {
 public static AnalyticsIntent Route(string question, AnalyticsSessionMemory memory)
 {
 // Defaults are Unknown kind, "auto" chart, top 10 and zero confidence; later steps overwrite only
 // what they detect.
 var n = new AnalyticsIntent { RawQuestion = question ?? "", Kind = AnalyticsIntentKind.Unknown, ChartHint = "auto", TopN = 10, Confidence = 0 };
 string raw = (question ?? "").Trim();
 string q = raw.ToLowerInvariant();
 // A blank or whitespace-only question becomes Help with full confidence, so the caller can show
 // example questions.
 if (q.Length == 0)
 {
 n.Kind = AnalyticsIntentKind.Help;
 n.Confidence = 1;
 return n;
 }

 if (TryApplyFollowUp(q, memory, n)) return n;

 // Comparative chains before generic period (e.g. "geçen haftaya göre düştüm mü")
 if ((Contains(q, "göre") || Contains(q, "gore") || Contains(q, "düştüm") || Contains(q, "dustum") ||
 Contains(q, "neden") || Contains(q, "karşılaştır") || Contains(q, "karsilastir")) &&
 memory != null && memory.LastKind != AnalyticsIntentKind.Unknown && memory.LastKind != AnalyticsIntentKind.Help &&
 memory.LastKind != AnalyticsIntentKind.PeriodCompare)
 {
 n.Kind = AnalyticsIntentKind.PeriodCompare;
 n.Start = memory.LastStart != default(DateTime) ? memory.LastStart : DateTime.Today;
 n.End = memory.LastEnd != default(DateTime) ? memory.LastEnd : DateTime.Now;
 AnalyticsTimeParser.ParseInto(q, n);
 AnalyticsTimeParser.FillComparePeriod(n, q);
 n.Confidence = 0.85;
 n.ChartHint = "bar";
 return n;
 }

 AnalyticsTimeParser.ParseInto(q, n);

 // Takes the number from the first alternative that matched. A zero, or a value too large for
 // int.TryParse, leaves the default of 10. Larger values are capped, so "top 100" gives TopN 50.
 var mTop = Regex.Match(q, @"en\s+çok\s+(\d+)|top\s*(\d+)|(\d+)\s*ürün");
 if (mTop.Success)
 {
 for (int gi = 1; gi <= 3; gi++)
 {
 if (!mTop.Groups[gi].Success) continue;
 int v;
 if (!int.TryParse(mTop.Groups[gi].Value, out v) || v <= 0) break;
 n.TopN = Math.Min(50, v);
 break;
 }
 }

 // The first matching family wins, checked in the order line, bar, pie, card. A hint set here is
 // kept, because the per-kind defaults below only replace "auto".
 if (ContainsAny(q, "line", "çizgi", "cizgi", "trend", "zaman")) n.ChartHint = "line";
 else if (ContainsAny(q, "bar", "sütun", "sutun", "çubuk", "cubuk")) n.ChartHint = "bar";
 else if (ContainsAny(q, "pasta", "pie", "donut", "oran", "pay", "yüzde", "yuzde")) n.ChartHint = "pie";
 else if (ContainsAny(q, "kart", "kpi", "özet", "ozet")) n.ChartHint = "card";

 double best = 0;
 AnalyticsIntentKind k = AnalyticsIntentKind.Unknown;

 // Call order matters only on exact ties, since Score replaces on strictly greater. Help's weight
 // of 1.0 plus any bonus beats every other kind.
 Score(ref best, ref k, q, AnalyticsIntentKind.Help, 1.0, "yardım", "yardim", "ne sorabilir", "öneri soru", "ornek soru", "örnek soru", "help", "ne yapabilirsin");
 Score(ref best, ref k, q, AnalyticsIntentKind.OrderSuggestion, 0.96, "ne sipariş", "sipariş vermeli", "siparis vermeli", "sipariş listesi", "siparis listesi", "ne almalı", "ne almali", "tedarik", "sipariş öner", "siparis oner");
 Score(ref best, ref k, q, AnalyticsIntentKind.LowStock, 0.95, "stok bitecek", "kritik stok", "azalan stok", "stok uyarı", "stok uyari", "stoğu bit", "stogu bit", "stokta yok", "low stock", "stok durumu");
 Score(ref best, ref k, q, AnalyticsIntentKind.LossProducts, 0.93, "zarar", "zarar eden", "zararda", "negatif kâr", "negatif kar", "zararlı ürün", "zararli");
 Score(ref best, ref k, q, AnalyticsIntentKind.TopCategories, 0.92, "kategori", "kategoriler", "en çok kazandıran kategori", "en cok kazandiran kategori", "kategori ciro", "kategori satış", "kategori pay", "pasta");
 Score(ref best, ref k, q, AnalyticsIntentKind.TopProducts, 0.94, "en çok satan", "en cok satan", "top ürün", "top urun", "çok satan", "cok satan", "en fazla satılan", "best seller", "ürün sırala", "kâr getiren", "kar getiren", "en çok kâr", "en cok kar");
 Score(ref best, ref k, q, AnalyticsIntentKind.HourlySales, 0.90, "saatlik", "saat saat", "hangi saat", "yoğunluk", "yogunluk", "saat dağılım", "saat dagilim");
 Score(ref best, ref k, q, AnalyticsIntentKind.MonthlyTrend, 0.91, "aylık trend", "aylik trend", "12 ay", "yıllık satış", "yillik satis", "ay ay", "aylık satış", "aylik satis");
 Score(ref best, ref k, q, AnalyticsIntentKind.DailyTrend, 0.86, "günlük trend", "gunluk trend", "gün gün", "gun gun", "satış trendi", "satis trendi");
 Score(ref best, ref k, q, AnalyticsIntentKind.PeriodCompare, 0.93, "karşılaştır", "karsilastir", "geçen aya", "gecen aya", "geçen yıla", "gecen yila", "bu yıl ile", "bu yil ile", "neden düş", "neden dus", "geçen haftaya", "gecen haftaya", "bu ay ile", "geçen ayı", "gecen ayi");
 Score(ref best, ref k, q, AnalyticsIntentKind.ProfitOverview, 0.85, "kârım", "karim", "kâr ne", "kar ne", "kazanç", "kazanc", "marj", "profit");
 Score(ref best, ref k, q, AnalyticsIntentKind.TodayOverview, 0.88, "bugün işler", "bugun isler", "işler nasıl", "isler nasil", "nasıl gidiyor", "nasil gidiyor", "gün özeti", "gun ozeti", "bugünkü", "bugunku");
 Score(ref best, ref k, q, AnalyticsIntentKind.PeriodRevenue, 0.80, "ciro", "hasılat", "hasilat", "gelir", "kaç para", "kac para", "grafikle göster");

 // With no keyword hit, the question is treated as a revenue query with a low 0.40 confidence
 // rather than left Unknown.
 if (k == AnalyticsIntentKind.Unknown)
 {
 k = AnalyticsIntentKind.PeriodRevenue;
 best = 0.40;
 }

 n.Kind = k;
 n.Confidence = best;

 // Comparison kinds also need the previous period filled in, using the current Start/End as the
 // base.
 if (k == AnalyticsIntentKind.PeriodCompare)
 AnalyticsTimeParser.FillComparePeriod(n, q);
 if (k == AnalyticsIntentKind.DailyTrend && n.ChartHint == "auto") n.ChartHint = "line";
 if (k == AnalyticsIntentKind.MonthlyTrend && n.ChartHint == "auto") n.ChartHint = "line";
 if ((k == AnalyticsIntentKind.TopProducts || k == AnalyticsIntentKind.TopCategories ||
 k == AnalyticsIntentKind.LossProducts || k == AnalyticsIntentKind.LowStock || k == AnalyticsIntentKind.OrderSuggestion) && n.ChartHint == "auto") n.ChartHint = "bar";
 if ((k == AnalyticsIntentKind.TodayOverview || k == AnalyticsIntentKind.PeriodRevenue || k == AnalyticsIntentKind.ProfitOverview) && n.ChartHint == "auto") n.ChartHint = "card";

 AnalyticsTimeParser.ApplyDefaults(n);
 return n;
 }

 /// <summary>
 /// Returns true after fully populating n, which Route then returns unchanged. It needs a previous
 /// meaningful kind, plus either a follow-up phrase or a short question naming a scope such as
 /// products or stock.
 /// </summary>
 static bool TryApplyFollowUp(string q, AnalyticsSessionMemory memory, AnalyticsIntent n)
 {
 if (memory == null || memory.LastKind == AnalyticsIntentKind.Unknown || memory.LastKind == AnalyticsIntentKind.Help) return false;
 bool follow = ContainsAny(q, "peki", "ya şimdi", "ya simdi", "aynısını", "aynisini", "bunu ", "şimdi ", "simdi ", "o zaman", "peki ya", "bir de ", "birde ");
 bool shortScope = q.Length <= 40 && ContainsAny(q, "kategor", "ürün", "urun", "stok", "sipariş", "siparis", "saatlik", "kâr", "kar", "7 gün", "7 gun", "30 gün", "30 gun", "bu hafta", "geçen ay", "gecen ay");
 if (!follow && !shortScope) return false;
 if (!follow && q.Length > 55) return false;

 AnalyticsTimeParser.ParseInto(q, n);
 // When the question names no range, the remembered range carries over, with End falling back to
 // now.
 if (n.Start == default(DateTime) && memory.LastStart != default(DateTime))
 {
 n.Start = memory.LastStart;
 n.End = memory.LastEnd != default(DateTime) ? memory.LastEnd : DateTime.Now;
 }

 // Starts from the remembered kind, so "peki bu hafta" keeps the last kind with a new range. The
 // ordered checks let "kategori" win over "ürün", and stock win over orders.
 var k = memory.LastKind;
 if (ContainsAny(q, "kategor")) k = AnalyticsIntentKind.TopCategories;
 else if (ContainsAny(q, "stok bitecek", "kritik stok", "stok")) k = AnalyticsIntentKind.LowStock;
 else if (ContainsAny(q, "sipariş", "siparis", "tedarik")) k = AnalyticsIntentKind.OrderSuggestion;
 else if (ContainsAny(q, "zarar", "negatif kâr", "negatif kar")) k = AnalyticsIntentKind.LossProducts;
 else if (ContainsAny(q, "ürün", "urun", "satan")) k = AnalyticsIntentKind.TopProducts;
 else if (ContainsAny(q, "saatlik")) k = AnalyticsIntentKind.HourlySales;
 else if (ContainsAny(q, "kâr", "kar ", "marj")) k = AnalyticsIntentKind.ProfitOverview;
 else if (ContainsAny(q, "karşılaştır", "karsilastir", "neden", "göre", "gore")) k = AnalyticsIntentKind.PeriodCompare;

 n.Kind = k;
 n.Confidence = 0.80;
 // The hint is reset rather than inherited. List-type kinds get "bar" after ApplyDefaults, and
 // other kinds stay "auto".
 n.ChartHint = "auto";
 if (k == AnalyticsIntentKind.PeriodCompare) AnalyticsTimeParser.FillComparePeriod(n, q);
 AnalyticsTimeParser.ApplyDefaults(n);
 if (k == AnalyticsIntentKind.TopProducts || k == AnalyticsIntentKind.TopCategories || k == AnalyticsIntentKind.LowStock || k == AnalyticsIntentKind.OrderSuggestion) n.ChartHint = "bar";
 return true;
 }

 /// <summary>
 /// Each matching key scores weight plus 0.002 per character, capped at 0.05. For example, "kritik
 /// stok" (11 chars) gives 0.95 + 0.022 = 0.972. Longer, more specific phrases therefore edge out
 /// shorter ones.
 /// </summary>
 static void Score(ref double best, ref AnalyticsIntentKind kind, string q, AnalyticsIntentKind candidate, double weight, params string[] keys)
 {
 foreach (var key in keys)
 {
 if (string.IsNullOrEmpty(key)) continue;
 if (q.IndexOf(key, StringComparison.Ordinal) < 0) continue;
 double w = weight + Math.Min(0.05, key.Length * 0.002);
 if (w > best) { best = w; kind = candidate; }
 }
 }

 /// <summary>
 /// Ordinal, case-sensitive match. Callers pass the already lowercased question.
 /// </summary>
 static bool Contains(string hay, string needle)
 {
 return hay.IndexOf(needle, StringComparison.Ordinal) >= 0;
 }

 static bool ContainsAny(string hay, params string[] needles)
 {
 // Stops at the first needle found. An empty needle list yields false.
 foreach (var x in needles) if (Contains(hay, x)) return true;
 return false;
 }
 }
}
