/*
 * Carries customer activity over a range in two forms. The first is summary counts with one
 * CustomerActivityRowResponse per customer. The second is a separate Results list of
 * TempCustomerActivityReportData rows keyed by CustomerId, each holding the last activity and
 * purchase dates, a day gap, quantity, bill count and source.
 */
namespace PmsAdvanceOnline.Contracts.Reports;

public class CustomerActivityReportResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int TotalCustomers { get; set; }
    public int CustomersWithOrders { get; set; }
    public int CustomersWithPlatformAccount { get; set; }
    public int EngagedCustomers { get; set; }
    public List<CustomerActivityRowResponse> Customers { get; set; } = new();
    /// <summary>
    /// Results is independent of Customers; either may be filled, and both start empty.
    /// </summary>
    public List<TempCustomerActivityReportData> Results { get; set; } = new();
}

public class CustomerActivityRowResponse
{
    public int CustomerCode { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public string Mobile { get; set; } = string.Empty;
    public int OrderCount { get; set; }
    public decimal Quantity { get; set; }
    public decimal Revenue { get; set; }
    public DateTime? LastOrderDate { get; set; }
    public bool HasPlatformAccount { get; set; }
    /// <summary>
    /// PlatformDate is nullable and sits beside the HasPlatformAccount flag, so a row can have no
    /// platform date.
    /// </summary>
    public DateTime? PlatformDate { get; set; }
}

public class TempCustomerActivityReportData
{
    public int CustomerId { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public DateTime LastActivityDate { get; set; }
    public DateTime LastPurchaseDate { get; set; }
    /// <summary>
    /// The day gap is a double, while both dates beside it are DateTime values that cannot be null.
    /// </summary>
    public double DaysDifferenceBetweenActivity { get; set; }
    public decimal TotalNumberOfQuantity { get; set; }
    public int TotalBillCount { get; set; }
    /// <summary>
    /// CustomerSource is the only nullable string here, and it has no empty default.
    /// </summary>
    public string? CustomerSource { get; set; }
}
