namespace PmsAdvanceOnline.Contracts.Dashboard;

/// <summary>
/// One labelled value of a trend series, such as a month's sales.
/// </summary>
public class TrendPoint
{
    public string Label { get; set; } = string.Empty;
    public decimal Value { get; set; }
}
