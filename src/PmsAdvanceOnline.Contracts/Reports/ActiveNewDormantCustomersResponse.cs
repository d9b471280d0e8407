namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// Customers who bought in the range, each marked Active, New or Dormant as of the end date.
/// </summary>
public class ActiveNewDormantCustomersResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int NewWithinDays { get; set; }
    public int DormantAfterDays { get; set; }
    public int TotalCustomers { get; set; }
    public int ActiveCustomers { get; set; }
    public int NewCustomers { get; set; }
    public int DormantCustomers { get; set; }
    public List<CustomerSegmentRowResponse> Customers { get; set; } = new();
}

/// <summary>
/// One customer of a segmentation report: its purchases, days since the last one and its segment.
/// </summary>
public class CustomerSegmentRowResponse
{
    public int CustomerCode { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public string Mobile { get; set; } = string.Empty;
    public int OrderCount { get; set; }
    public decimal Revenue { get; set; }
    public DateTime? FirstPurchaseDate { get; set; }
    public DateTime? LastPurchaseDate { get; set; }
    public int DaysSinceLastPurchase { get; set; }
    public string Segment { get; set; } = string.Empty;
}
