using PmsAdvanceOnline.Contracts.Product;

namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// Products below their minimum stock, with the quantity each lacks to reach it.
/// </summary>
public class LowStockReportResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public int ProductCount { get; set; }
    public decimal TotalShortageQuantity { get; set; }
    public List<ProductListItemResponse> Products { get; set; } = new();
}
