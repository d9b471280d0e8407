using PmsAdvanceOnline.Contracts.Product;

namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// Products that are low or out of stock, with the count of each state.
/// </summary>
public class StockAlertReportResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public int ProductCount { get; set; }
    public int LowStockCount { get; set; }
    public int OutOfStockCount { get; set; }
    public List<ProductListItemResponse> Products { get; set; } = new();
}
