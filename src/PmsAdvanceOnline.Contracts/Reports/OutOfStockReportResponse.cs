using PmsAdvanceOnline.Contracts.Product;

namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// Products whose summed stock is zero or less, including products with no stock rows.
/// </summary>
public class OutOfStockReportResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public int ProductCount { get; set; }
    public List<ProductListItemResponse> Products { get; set; } = new();
}
