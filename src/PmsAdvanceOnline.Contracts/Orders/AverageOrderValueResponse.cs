namespace PmsAdvanceOnline.Contracts.Orders;

/// <summary>
/// The average value of the web orders of a date range (cancelled orders left out), overall and
/// per day.
/// </summary>
public class AverageOrderValueResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int OrderCount { get; set; }
    public decimal TotalValue { get; set; }
    public decimal AverageOrderValue { get; set; }
    public List<AverageOrderValueDayResponse> Days { get; set; } = new();
}

public class AverageOrderValueDayResponse
{
    public DateTime Date { get; set; }
    public int OrderCount { get; set; }
    public decimal TotalValue { get; set; }
    public decimal AverageOrderValue { get; set; }
}
