namespace PmsAdvanceOnline.Contracts.Orders;

/// <summary>
/// Web orders of a date range still pending, oldest first, with their count and value.
/// </summary>
public class PendingOrdersReportResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int PendingCount { get; set; }
    public decimal PendingValue { get; set; }
    public List<PendingOrderResponse> Orders { get; set; } = new();
}

public class PendingOrderResponse
{
    public string OrderNo { get; set; } = string.Empty;
    public DateTime? OrderDate { get; set; }
    public int CustomerId { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public int AgeDays { get; set; }
}
