namespace PmsAdvanceOnline.Contracts.Orders;

/// <summary>
/// Web orders of a date range: counts, value (cancelled orders left out) and one row per status.
/// </summary>
public class WebOrderOverviewResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int TotalOrders { get; set; }
    public int CustomerCount { get; set; }
    public decimal TotalValue { get; set; }
    public List<WebOrderStatusResponse> Statuses { get; set; } = new();
}

public class WebOrderStatusResponse
{
    public string Status { get; set; } = string.Empty;
    public int OrderCount { get; set; }
    public decimal Value { get; set; }
}
