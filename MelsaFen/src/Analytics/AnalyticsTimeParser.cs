/*
 * Turns Turkish or English time phrases in a question into the Start and End of an
 * AnalyticsIntent, and optionally an earlier window to compare against. ParseInto tests phrase
 * groups in a fixed order and returns on the first match, falling back to today from midnight up
 * to now. FillComparePeriod reads the range ParseInto filled to build the comparison window.
 * ApplyDefaults repairs a range that was never set or is inverted. Phrase checks are ordinal
 * substring tests on the lowercased text through ContainsAny.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace MelsaFen.Analytics
{
    internal static class AnalyticsTimeParser
    {
        /// <summary>
        /// Used only to parse the digit groups captured by the two regexes.
        /// </summary>
        private static readonly CultureInfo Tr = CultureInfo.GetCultureInfo("tr-TR");

        public static void ApplyDefaults(AnalyticsIntent intent)
        {
            // Both still at their default means nothing set a range, so it becomes today from
            // midnight to now.
            if (intent.Start == default(DateTime) && intent.End == default(DateTime))
            {
                intent.End = DateTime.Now;
                intent.Start = DateTime.Today;
            }
            // An empty or inverted range becomes one day less a second from Start: Start 5 Mar
            // 00:00 gives End 5 Mar 23:59:59, but a Start with a time of day ends at that time the
            // next day minus one second.
            if (intent.End <= intent.Start)
                intent.End = intent.Start.AddDays(1).AddSeconds(-1);
        }

        public static void ParseInto(string q, AnalyticsIntent intent)
        {
            if (string.IsNullOrWhiteSpace(q))
            {
                intent.Start = DateTime.Today;
                intent.End = DateTime.Now;
                return;
            }
            // Lowercasing once lets every phrase below be written in lower case; because the first
            // match returns, a question naming both today and yesterday gets today.
            string lower = q.ToLowerInvariant();

            if (ContainsAny(lower, "bugün", "bugun", "today"))
            {
                intent.Start = DateTime.Today;
                intent.End = DateTime.Now;
                return;
            }
            if (ContainsAny(lower, "dün", "dun", "yesterday"))
            {
                intent.Start = DateTime.Today.AddDays(-1);
                intent.End = DateTime.Today.AddSeconds(-1);
                return;
            }
            if (ContainsAny(lower, "bu hafta", "buhafta"))
            {
                var sw = StartOfWeek(DateTime.Today);
                intent.Start = sw;
                intent.End = DateTime.Now;
                return;
            }
            if (ContainsAny(lower, "geçen hafta", "gecen hafta", "geçenh afta", "last week"))
            {
                // Runs from the Monday a week before this one up to one second before this week's
                // Monday midnight.
                var sw = StartOfWeek(DateTime.Today);
                intent.Start = sw.AddDays(-7);
                intent.End = sw.AddSeconds(-1);
                return;
            }
            if (ContainsAny(lower, "bu ay", "buay", "this month"))
            {
                intent.Start = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                intent.End = DateTime.Now;
                return;
            }
            if (ContainsAny(lower, "geçen ay", "gecen ay", "geçenay", "last month"))
            {
                // For today 15 Mar this gives 1 Feb 00:00 to the last day of February at 23:59:59,
                // so the month length comes from the calendar.
                var first = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                var prevFirst = first.AddMonths(-1);
                intent.Start = prevFirst;
                intent.End = first.AddSeconds(-1);
                return;
            }
            if (ContainsAny(lower, "bu yıl", "bu yil", "this year"))
            {
                intent.Start = new DateTime(DateTime.Today.Year, 1, 1);
                intent.End = DateTime.Now;
                return;
            }
            if (ContainsAny(lower, "geçen yıl", "gecen yil", "geçen sene", "last year"))
            {
                intent.Start = new DateTime(DateTime.Today.Year - 1, 1, 1);
                intent.End = new DateTime(DateTime.Today.Year, 1, 1).AddSeconds(-1);
                return;
            }

            // Runs before the fixed 30 and 7 day phrases, so "son 30 gün" lands here; the count is
            // clamped to 1..366 and today counts as the first day, so 7 gives midnight six days
            // ago through now.
            var rxGun = Regex.Match(lower, @"son\s+(\d+)\s*g[uü]n");
            if (rxGun.Success)
            {
                int gun = int.Parse(rxGun.Groups[1].Value, Tr);
                gun = Math.Max(1, Math.Min(gun, 366));
                intent.End = DateTime.Now;
                intent.Start = DateTime.Today.AddDays(-(gun - 1));
                return;
            }
            // Also runs before the "12 ay" phrase, so "son 12 ay" takes this path and starts on
            // the same calendar day twelve months back, not on the first of a month; the count is
            // clamped to 1..36.
            var rxAy = Regex.Match(lower, @"son\s+(\d+)\s*ay");
            if (rxAy.Success)
            {
                int ay = int.Parse(rxAy.Groups[1].Value, Tr);
                ay = Math.Max(1, Math.Min(ay, 36));
                intent.End = DateTime.Now;
                intent.Start = DateTime.Today.AddMonths(-ay);
                return;
            }
            // Twelve calendar months including the current one: today 15 Mar 2024 goes back 11
            // months to 15 Apr 2023, then snaps to 1 Apr 2023.
            if (ContainsAny(lower, "12 ay", "on iki ay", "yıllık", "yillik", "12-month"))
            {
                intent.End = DateTime.Now;
                intent.Start = DateTime.Today.AddMonths(-11);
                intent.Start = new DateTime(intent.Start.Year, intent.Start.Month, 1);
                return;
            }
            if (ContainsAny(lower, "30 gün", "30 gun", "son 30", "bir ay"))
            {
                intent.End = DateTime.Now;
                intent.Start = DateTime.Today.AddDays(-29);
                return;
            }
            if (ContainsAny(lower, "7 gün", "7 gun", "son 7"))
            {
                intent.End = DateTime.Now;
                intent.Start = DateTime.Today.AddDays(-6);
                return;
            }

            intent.Start = DateTime.Today;
            intent.End = DateTime.Now;
        }

        /// <summary>Karşılaştırma zaman aralığı (geçen aya göre, son 2 hafta vs önceki, geçen yıla göre).</summary>
        public static void FillComparePeriod(AnalyticsIntent intent, string q)
        {
            string lower = (q ?? "").ToLowerInvariant();
            // A comparison is built when one of these words appears or the intent is already a
            // PeriodCompare.
            bool wantsCompare = ContainsAny(lower,
                "karşılaştır", "karsilastir", "göre", "gore", "vs", "versus",
                "geçen aya", "gecen aya", "geçen yıla", "gecen yila", "önceki", "onceki",
                "düştüm", "dustum", "neden");
            if (!wantsCompare && intent.Kind != AnalyticsIntentKind.PeriodCompare)
                return;

            // Span in days, at least 1: Start 1 Mar 00:00 and End 1 Mar 14:00 give 0.58, which is
            // raised to 1, so the window becomes 28 Feb 00:00 to 28 Feb 23:59:59.
            double days = Math.Max(1, (intent.End - intent.Start).TotalDays);
            if (ContainsAny(lower, "geçen yıl", "gecen yil", "geçen sene", "yıl ile", "yila göre"))
            {
                // The same dates one year earlier; AddYears maps 29 Feb to 28 Feb in a non-leap
                // year.
                intent.CompareStart = intent.Start.AddYears(-1);
                intent.CompareEnd = intent.End.AddYears(-1);
            }
            else
            {
                // The comparison window ends just before Start and goes back the same length,
                // snapped to midnight, for example Start 1 Mar with 7 days gives 22 Feb 00:00 to
                // 28 Feb 23:59:59.
                intent.CompareEnd = intent.Start.AddSeconds(-1);
                intent.CompareStart = intent.Start.AddDays(-days).Date;
            }
        }

        private static DateTime StartOfWeek(DateTime d)
        {
            // Maps Sunday (0) to 6 and Monday (1) to 0, so subtracting it lands on Monday; a
            // Wednesday goes back 2 days.
            int dow = ((int)d.DayOfWeek + 6) % 7;
            return d.Date.AddDays(-dow);
        }

        private static bool ContainsAny(string hay, params string[] needles)
        {
            // An ordinal, case-sensitive substring search, so callers must pass lowercased text
            // for the lowercase phrases to match.
            foreach (string n in needles)
                if (hay.IndexOf(n, StringComparison.Ordinal) >= 0)
                    return true;
            return false;
        }
    }
}
