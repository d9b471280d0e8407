namespace PmsAdvanceOnline.Contracts.Dashboard;

/// <summary>
/// The own company, the last 30 days of sales and purchases, the stock counts and the monthly
/// sales trend.
/// </summary>
public class DashboardOverviewResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public CompanyProfileResponse? Company { get; set; }
    public decimal Sales30Days { get; set; }
    public int InvoiceCount30Days { get; set; }
    public decimal Purchase30Days { get; set; }
    public int ProductCount { get; set; }
    public int LowStockCount { get; set; }
    public int OutOfStockCount { get; set; }
    public List<TrendPoint> MonthlySales { get; set; } = new();
}
