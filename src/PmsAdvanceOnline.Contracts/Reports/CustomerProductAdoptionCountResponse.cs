/*
 * Wraps a list of rows, each naming a product and a month with a customer count, the product's
 * type and category, quantity and value. Month is a string, so its format is whatever the producer
 * writes.
 */
namespace PmsAdvanceOnline.Contracts.Reports;

public class CustomerProductAdoptionCountResponse
{
    public List<TempCustomerProductAdoptionCountData> Results { get; set; } = new();
}

public class TempCustomerProductAdoptionCountData
{
    public string ProductName { get; set; } = string.Empty;
    public string Month { get; set; } = string.Empty;
    public int NumberOfCustomers { get; set; }
    public string ProductType { get; set; } = string.Empty;
    public string ProductCategory { get; set; } = string.Empty;
    public decimal TotalQuantity { get; set; }
    public decimal TotalValue { get; set; }
}
