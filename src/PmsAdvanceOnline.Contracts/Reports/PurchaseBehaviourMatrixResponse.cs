namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// Customers placed in a two-by-two matrix: order count and revenue, each high (at or above the
/// average over customers) or low.
/// </summary>
public class PurchaseBehaviourMatrixResponse
{
    /// <summary>
    /// Holds the customer count and the two averages the matrix splits on, and the matrix cells
    /// with their counts and revenue. It also holds one row per customer that names its cell by the
    /// same Frequency, Value and Segment strings.
    /// </summary>
    public DateTime GeneratedAtUtc { get; set; }
    public int TotalCustomers { get; set; }
    public decimal AverageOrderCount { get; set; }
    public decimal AverageRevenue { get; set; }
    /// <summary>
    /// Cells and Customers share no key other than those three strings, so their text must match
    /// for a customer to be placed in its cell.
    /// </summary>
    public List<PurchaseBehaviourCellResponse> Cells { get; set; } = new();
    public List<PurchaseBehaviourCustomerResponse> Customers { get; set; } = new();
}

public class PurchaseBehaviourCellResponse
{
    public string Frequency { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
    public string Segment { get; set; } = string.Empty;
    public int CustomerCount { get; set; }
    public int OrderCount { get; set; }
    public decimal Revenue { get; set; }
}

public class PurchaseBehaviourCustomerResponse
{
    public int CustomerCode { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public int OrderCount { get; set; }
    public decimal Revenue { get; set; }
    /// <summary>
    /// AverageOrderValue is stored per customer; nothing here divides Revenue by OrderCount.
    /// </summary>
    public decimal AverageOrderValue { get; set; }
    public string Frequency { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
    public string Segment { get; set; } = string.Empty;
}
