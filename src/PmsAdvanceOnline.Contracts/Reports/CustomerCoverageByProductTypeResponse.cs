/*
 * Wraps a list of rows, each giving one customer's product category, loyalty level, and the
 * quantity and value bought. The list starts empty, and there are no totals or date range.
 */
namespace PmsAdvanceOnline.Contracts.Reports;

public class CustomerCoverageByProductTypeResponse
{
    public List<TempCustomerCoverageByProductTypeData> Results { get; set; } = new();
}

public class TempCustomerCoverageByProductTypeData
{
    public int CustomerId { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public string ProductCategory { get; set; } = string.Empty;
    public string LoyaltyLevel { get; set; } = string.Empty;
    public decimal TotalQuantity { get; set; }
    public decimal TotalValue { get; set; }
}
