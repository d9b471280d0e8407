namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// Customers who bought in the range, banded Active, At Risk, Churn Risk or Dormant by days since
/// their last purchase.
/// </summary>
public class DormantChurnRiskCustomersResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int AtRiskAfterDays { get; set; }
    public int ChurnRiskAfterDays { get; set; }
    public int DormantAfterDays { get; set; }
    public int TotalCustomers { get; set; }
    public int ActiveCustomers { get; set; }
    public int AtRiskCustomers { get; set; }
    public int ChurnRiskCustomers { get; set; }
    public int DormantCustomers { get; set; }
    public List<CustomerSegmentRowResponse> Customers { get; set; } = new();
}
