/*
 * Holds one summary row per customer type with counts and revenue. It then holds one row per
 * customer with that customer's type, cash and credit order counts, revenue and last purchase
 * date.
 */
namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// Customers classified Cash, Credit or Mixed by the types of their invoices.
/// </summary>
public class CustomerTypeClassificationResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public int TotalCustomers { get; set; }
    /// <summary>
    /// Types and Customers are separate lists linked only by the CustomerType string, so the two
    /// must use the same text for a customer to match its summary.
    /// </summary>
    public List<CustomerTypeSummaryResponse> Types { get; set; } = new();
    public List<CustomerTypeRowResponse> Customers { get; set; } = new();
}

public class CustomerTypeSummaryResponse
{
    public string CustomerType { get; set; } = string.Empty;
    public int CustomerCount { get; set; }
    public int OrderCount { get; set; }
    public decimal Revenue { get; set; }
}

public class CustomerTypeRowResponse
{
    public int CustomerCode { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public string Mobile { get; set; } = string.Empty;
    public string CustomerType { get; set; } = string.Empty;
    public int CashOrders { get; set; }
    public int CreditOrders { get; set; }
    public decimal Revenue { get; set; }
    /// <summary>
    /// This date is nullable, so a customer can be listed with no purchase date.
    /// </summary>
    public DateTime? LastPurchaseDate { get; set; }
}
