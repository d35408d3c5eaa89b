/*
 * Lists the kinds of analytics request that can be recognised, from help and overviews to revenue,
 * product, stock, profit and trend queries; Unknown is the default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MelsaFen.Analytics
{
    /// <summary>Analiz niyet türleri.</summary>
    public enum AnalyticsIntentKind
    {
        Unknown,
        Help,
        TodayOverview,
        PeriodRevenue,
        PeriodCompare,
        TopProducts,
        TopCategories,
        LossProducts,
        LowStock,
        OrderSuggestion,
        HourlySales,
        DailyTrend,
        MonthlyTrend,
        ProfitOverview,
        CategoryDrill,
        ProductDrill
    }
}
