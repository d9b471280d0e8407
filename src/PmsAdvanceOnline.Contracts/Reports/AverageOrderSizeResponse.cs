/*
 * Holds the range's totals and averages, then one row per customer with that customer's order
 * count, totals and averages.
 */
namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// The average invoice of the range by value, quantity and lines, overall and by customer.
/// </summary>
public class AverageOrderSizeResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int TotalCustomers { get; set; }
    public int TotalOrders { get; set; }
    public decimal TotalValue { get; set; }
    public decimal TotalQuantity { get; set; }
    public int TotalLines { get; set; }
    /// <summary>
    /// The three averages are stored values set next to the totals; nothing in this class divides
    /// the totals by TotalOrders.
    /// </summary>
    public decimal AverageOrderValue { get; set; }
    public decimal AverageOrderQuantity { get; set; }
    public decimal AverageLinesPerOrder { get; set; }
    public List<AverageOrderSizeRowResponse> Customers { get; set; } = new();
}

/// <summary>
/// One customer's row holds its order count, its value and quantity totals, and their averages per
/// order. Unlike the overall figures, it has no line count.
/// </summary>
public class AverageOrderSizeRowResponse
{
    public int CustomerCode { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public int OrderCount { get; set; }
    public decimal TotalValue { get; set; }
    public decimal TotalQuantity { get; set; }
    public decimal AverageOrderValue { get; set; }
    public decimal AverageOrderQuantity { get; set; }
}
