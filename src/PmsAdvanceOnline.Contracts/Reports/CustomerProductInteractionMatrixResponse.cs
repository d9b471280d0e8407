/*
 * Wraps a list of customer-product rows, each with the product's name, type and category, a
 * BuyingFrequenccy count, and the quantity and value bought. The list starts empty and carries no
 * totals.
 */
namespace PmsAdvanceOnline.Contracts.Reports;

public class CustomerProductInteractionMatrixResponse
{
    public List<TempCustomerProductInteractionMatrixData> Results { get; set; } = new();
}

public class TempCustomerProductInteractionMatrixData
{
    public int CustomerId { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public string ProductName { get; set; } = string.Empty;
    public string ProductType { get; set; } = string.Empty;
    public string ProductCategory { get; set; } = string.Empty;
    public int BuyingFrequenccy { get; set; }
    public decimal TotalQuantity { get; set; }
    public decimal TotalValue { get; set; }
}
