namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// Each product category's (PCategory) contribution to the sales value and to the quantity sold
/// in a range.
/// </summary>
public class CategoryContributionReportResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int CategoryCount { get; set; }
    public decimal TotalQuantity { get; set; }
    public decimal TotalSales { get; set; }
    public List<CategoryContributionReportRowResponse> Rows { get; set; } = new();
}

public class CategoryContributionReportRowResponse
{
    public string CategoryName { get; set; } = string.Empty;
    public int ProductCount { get; set; }
    public int CustomerCount { get; set; }
    public decimal Quantity { get; set; }
    public decimal QuantityContributionPercent { get; set; }
    public decimal SalesAmount { get; set; }
    public decimal SalesContributionPercent { get; set; }
}
