using PmsAdvanceOnline.Contracts.Product;

namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// Current stock of every product: counts by state, total quantity and value at purchase rate.
/// </summary>
public class StockSummaryResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public int TotalProducts { get; set; }
    public int InStockProducts { get; set; }
    public int LowStockProducts { get; set; }
    public int OutOfStockProducts { get; set; }
    public decimal TotalQuantity { get; set; }
    public decimal TotalStockValue { get; set; }
    public List<ProductListItemResponse> Products { get; set; } = new();
}
