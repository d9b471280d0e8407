/*
 * Carries totals of quantity, profit and invoice amount for a date range, and a BuyerCount. It
 * also carries one item per product with its own quantity, invoice amount and profit.
 */
namespace PmsAdvanceOnline.Contracts.Reports;

public class LowMarginProductDependenceResponse
{
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    /// <summary>
    /// Every figure in this file is double rather than decimal.
    /// </summary>
    public double TotalQuantity { get; set; }
    public double TotalProfit { get; set; }
    public double TotalInvoiceAmount { get; set; }
    public int BuyerCount { get; set; }
    public List<LowMarginProductDependenceItemResponse> Items { get; set; } = new();
}

public class LowMarginProductDependenceItemResponse
{
    public int ProductCode { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public double TotalQuantity { get; set; }
    public double TotalInvoiceAmount { get; set; }
    public double ProfitAmount { get; set; }
}
