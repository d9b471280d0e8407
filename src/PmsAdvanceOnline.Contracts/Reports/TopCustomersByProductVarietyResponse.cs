namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// Customers ranked by how many different products they bought in the range.
/// </summary>
public class TopCustomersByProductVarietyResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int TotalCustomers { get; set; }
    public int TotalProducts { get; set; }
    public decimal AverageProductsPerCustomer { get; set; }
    /// <summary>
    /// Starts as an empty list, so a response built with no customers carries an empty list rather
    /// than null.
    /// </summary>
    public List<TopCustomersByProductVarietyRowResponse> Customers { get; set; } = new();
}

/// <summary>
/// One entry of Customers.
/// </summary>
public class TopCustomersByProductVarietyRowResponse
{
    public int Rank { get; set; }
    public int CustomerCode { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public int ProductCount { get; set; }
    public int OrderCount { get; set; }
    public decimal TotalQuantity { get; set; }
    public decimal TotalValue { get; set; }
}
