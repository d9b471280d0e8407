namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// Customers with no purchase for more than the threshold before the end date.
/// </summary>
public class DormantCustomersListResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime ToDate { get; set; }
    public int DormantAfterDays { get; set; }
    public int TotalCustomers { get; set; }
    public int DormantCustomers { get; set; }
    public decimal DormantRevenue { get; set; }
    public List<CustomerSegmentRowResponse> Customers { get; set; } = new();
}
