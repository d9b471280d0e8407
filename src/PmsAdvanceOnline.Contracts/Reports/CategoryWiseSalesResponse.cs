/*
 * Shapes the category sales report as plain settable properties: the range and report-wide counts
 * and totals sit on the response, with one row object per category.
 */
namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// Sales in a range per product category (PCategory), with each category's share of the sales.
/// </summary>
public class CategoryWiseSalesResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int CategoryCount { get; set; }
    public int InvoiceCount { get; set; }
    public decimal TotalQuantity { get; set; }
    public decimal TotalSales { get; set; }
    /// <summary>
    /// Starts as an empty list, not null, so a range with no sales still gives callers a usable
    /// Rows collection.
    /// </summary>
    public List<CategoryWiseSalesRowResponse> Rows { get; set; } = new();
}

public class CategoryWiseSalesRowResponse
{
    public string CategoryName { get; set; } = string.Empty;
    public int ProductCount { get; set; }
    public int InvoiceCount { get; set; }
    public int CustomerCount { get; set; }
    public decimal Quantity { get; set; }
    public decimal SalesAmount { get; set; }
    public decimal SharePercent { get; set; }
}
