/*
 * Holds a parsed analytics question and the query parameters of the previous turn.
 * AnalyticsTimeParser fills Start and End, and FillComparePeriod fills the comparison window only
 * when a comparison is wanted.
 */
using System;

namespace MelsaFen.Analytics
{
    public sealed class AnalyticsIntent
    {
        public AnalyticsIntentKind Kind { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        /// <summary>
        /// Stays null when no comparison is built; FillComparePeriod sets this and CompareEnd
        /// together in both of its branches.
        /// </summary>
        public DateTime? CompareStart { get; set; }
        public DateTime? CompareEnd { get; set; }
        public int TopN { get; set; } = 10;
        public string ChartHint { get; set; }
        public string RawQuestion { get; set; }
        public double Confidence { get; set; }
        public string FilterKey { get; set; }
    }

    /// <summary>Son turn hafizası — yalnız sorgu parametreleri, sipariş/mali veri YOK.</summary>
    public sealed class AnalyticsSessionMemory
    {
        public AnalyticsIntentKind LastKind { get; set; }
        public DateTime LastStart { get; set; }
        public DateTime LastEnd { get; set; }
        public string LastMetricLabel { get; set; }
        public string LastQuestion { get; set; }
    }
}
