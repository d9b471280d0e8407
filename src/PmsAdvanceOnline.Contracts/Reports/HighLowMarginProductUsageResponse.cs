/*
 * Carries sales totals for a date range (quantity, profit and amount) and a product count. It also
 * carries one item per product with its quantity, invoice amount and profit.
 */
namespace PmsAdvanceOnline.Contracts.Reports;

public class HighLowMarginProductUsageResponse
{
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    /// <summary>
    /// All quantities and amounts here are double, not decimal as in most other contracts.
    /// </summary>
    public double TotalSalesQty { get; set; }
    public double TotalSalesProfit { get; set; }
    public double TotalSalesAmount { get; set; }
    public int ProductCount { get; set; }
    public List<HighLowMarginProductUsageItemResponse> Items { get; set; } = new();
}

public class HighLowMarginProductUsageItemResponse
{
    public int ProductId { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public double TotalQuantity { get; set; }
    public double TotalInvoiceAmount { get; set; }
    public double ProfitAmount { get; set; }
}
