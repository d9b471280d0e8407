/*
 * Shapes the analytics overview payload as one object holding a KPI set, a daily sales series and
 * two top-item lists. Each nested object and list is created empty, so a response with no data
 * still carries an empty KPI set and empty arrays rather than nulls.
 */
namespace PmsAdvanceOnline.Contracts.Analytics;

/// <summary>
/// Headline KPIs, the last 7 days of sales and the top products and parties of 30 days.
/// </summary>
public class AnalyticsOverviewResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public AnalyticsKpiSetResponse Kpis { get; set; } = new();
    public List<AnalyticsTrendPointResponse> SalesLast7Days { get; set; } = new();
    public List<AnalyticsTopItemResponse> TopProducts30Days { get; set; } = new();
    public List<AnalyticsTopItemResponse> TopParties30Days { get; set; } = new();
}

/// <summary>
/// Money totals are decimal, while the invoice and low-stock figures are int counts.
/// </summary>
public class AnalyticsKpiSetResponse
{
    public decimal TodaySales { get; set; }
    public decimal MonthSales { get; set; }
    public decimal TodayPurchase { get; set; }
    public decimal MonthPurchase { get; set; }
    public int TodayInvoiceCount { get; set; }
    public int LowStockCount { get; set; }
}

public class AnalyticsTrendPointResponse
{
    public string Label { get; set; } = string.Empty;
    public decimal Value { get; set; }
}

public class AnalyticsTopItemResponse
{
    public string Name { get; set; } = string.Empty;
    public decimal Value { get; set; }
}
