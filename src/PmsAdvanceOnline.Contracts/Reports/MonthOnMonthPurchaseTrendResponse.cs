/*
 * Carries a date range and a list of monthly purchase amounts, each keyed by year and month number
 * and labelled with a month name.
 */
namespace PmsAdvanceOnline.Contracts.Reports;

public class MonthOnMonthPurchaseTrendResponse
{
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public List<MonthOnMonthPurchaseTrendItemResponse> Items { get; set; } = new();
}

public class MonthOnMonthPurchaseTrendItemResponse
{
    public int Year { get; set; }
    public int Month { get; set; }
    public string MonthName { get; set; } = string.Empty;
    /// <summary>
    /// Amount is a double, unlike the decimal money of most other contracts.
    /// </summary>
    public double Amount { get; set; }
}
