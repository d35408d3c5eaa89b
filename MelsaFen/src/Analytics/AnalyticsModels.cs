/*
 * Defines the result shape for an analytics question: a summary text, an optional chart of named
 * numeric series, a table of row dictionaries, insight and action lists, and clickable drill
 * targets. Fail builds the error form, giving callers empty collections to iterate instead of
 * nulls.
 */
using System;
using System.Collections.Generic;

namespace MelsaFen.Analytics
{
    public sealed class AnalyticsResponse
    {
        public bool Ok { get; set; } = true;
        public string Summary { get; set; }
        public AnalyticsChart Chart { get; set; }
        /// <summary>
        /// Each row maps a column name to its cell value.
        /// </summary>
        public List<Dictionary<string, object>> Table { get; set; }
        public List<string> Insights { get; set; }
        public List<string> Actions { get; set; }
        public string IntentId { get; set; }
        public long ElapsedMs { get; set; }
        public string Error { get; set; }
        public List<AnalyticsDrillTarget> DrillTargets { get; set; }

        /// <summary>
        /// Summary falls back to a fixed Turkish message when message is null, while Error keeps
        /// the null; Chart and DrillTargets stay null on failure.
        /// </summary>
        public static AnalyticsResponse Fail(string message) => new AnalyticsResponse
        {
            Ok = false,
            Error = message,
            Summary = message ?? "Bu bilgi bulunamadı.",
            Insights = new List<string>(),
            Actions = new List<string>(),
            Table = new List<Dictionary<string, object>>()
        };
    }

    /// <summary>Grafikten detaya inmek için tıklanabilir hedef.</summary>
    public sealed class AnalyticsDrillTarget
    {
        public string Kind { get; set; }
        public string Key { get; set; }
        public string Label { get; set; }
    }

    public sealed class AnalyticsChart
    {
        public string Type { get; set; }
        public string Title { get; set; }
        public List<string> XAxis { get; set; }
        public List<AnalyticsSeries> Series { get; set; }
        public string Unit { get; set; }
        public List<AnalyticsDrillTarget> DrillTargets { get; set; }
    }

    public sealed class AnalyticsSeries
    {
        public string Name { get; set; }
        public List<double> Data { get; set; }
    }
}
