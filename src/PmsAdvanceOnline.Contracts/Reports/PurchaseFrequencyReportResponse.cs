/*
 * Holds range-level counts and reorder statistics, the fastest and slowest months, segment rows
 * per band, a monthly trend and customer highlight rows. It also holds, per product, the customers
 * who bought it with their purchase dates and the gaps between them. Customer-level figures are
 * decimal, while the customer figures per product use double and int arrays.
 */
namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// Reorder cycles by customer, band and month, plus per-product purchase histories.
/// </summary>
public class PurchaseFrequencyReportResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int TotalCustomers { get; set; }
    public int TotalProducts { get; set; }
    public int TotalOrders { get; set; }
    public int TotalTransactions { get; set; }
    public int RepeatOrderingCustomers { get; set; }
    public decimal AverageDaysBetweenOrders { get; set; }
    /// <summary>
    /// The average and the median are stored side by side; neither is derived in this class.
    /// </summary>
    public decimal MedianDaysBetweenOrders { get; set; }
    public decimal ShortCycleCustomersPercent { get; set; }
    public decimal LongCycleCustomersPercent { get; set; }
    /// <summary>
    /// FastestMonth and SlowestMonth are nullable, so they can be left unset. They use the same
    /// shape as the MonthlyTrend points.
    /// </summary>
    public PurchaseFrequencyTrendPointResponse? FastestMonth { get; set; }
    public PurchaseFrequencyTrendPointResponse? SlowestMonth { get; set; }
    public List<PurchaseFrequencySegmentResponse> Segments { get; set; } = new();
    public List<PurchaseFrequencyTrendPointResponse> MonthlyTrend { get; set; } = new();
    public List<PurchaseFrequencyCustomerRowResponse> CustomerHighlights { get; set; } = new();
    public List<PurchaseFrequencyProductResponse> Products { get; set; } = new();
}

public class PurchaseFrequencyCustomerRowResponse
{
    public int CustomerCode { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public string Mobile { get; set; } = string.Empty;
    public int OrderCount { get; set; }
    /// <summary>
    /// These dates cannot be null, so a row left unset holds DateTime.MinValue.
    /// </summary>
    public DateTime FirstOrderDate { get; set; }
    public DateTime LastOrderDate { get; set; }
    public decimal AverageDaysBetweenOrders { get; set; }
    public decimal MinimumDaysBetweenOrders { get; set; }
    public decimal MaximumDaysBetweenOrders { get; set; }
    public decimal Revenue { get; set; }
    /// <summary>
    /// FrequencyBand is a plain string, empty by default.
    /// </summary>
    public string FrequencyBand { get; set; } = string.Empty;
}

public class PurchaseFrequencySegmentResponse
{
    public string Segment { get; set; } = string.Empty;
    public int CustomerCount { get; set; }
    public int OrderCount { get; set; }
    public decimal AverageDaysBetweenOrders { get; set; }
    public decimal Revenue { get; set; }
}

public class PurchaseFrequencyTrendPointResponse
{
    /// <summary>
    /// PeriodStart holds the period as a date, and Label holds its display text.
    /// </summary>
    public DateTime PeriodStart { get; set; }
    public string Label { get; set; } = string.Empty;
    public int CustomerCount { get; set; }
    public int OrderCount { get; set; }
    public decimal AverageDaysBetweenOrders { get; set; }
    public decimal Revenue { get; set; }
}

public class PurchaseFrequencyProductResponse
{
    public string ItemCode { get; set; } = string.Empty;
    public string ItemName { get; set; } = string.Empty;
    /// <summary>
    /// TotalCustomersPurchased and TotalTransactions are stored beside the Customers list rather
    /// than counted from it.
    /// </summary>
    public int TotalCustomersPurchased { get; set; }
    public int TotalTransactions { get; set; }
    public List<PurchaseFrequencyCustomerResponse> Customers { get; set; } = new();
}

public class PurchaseFrequencyCustomerResponse
{
    /// <summary>
    /// This row identifies the customer by PartyId, not by CustomerCode as the other rows do.
    /// </summary>
    public int PartyId { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public int TotalPurchases { get; set; }
    public DateTime FirstPurchaseDate { get; set; }
    public DateTime LastPurchaseDate { get; set; }
    /// <summary>
    /// The averages here are double, while the customer highlight rows hold the same kind of
    /// average as decimal.
    /// </summary>
    public double AverageDaysBetweenPurchases { get; set; }
    public double AveragePurchasesPerMonth { get; set; }
    /// <summary>
    /// PurchaseDates starts as an empty array. DaysBetweenPurchases is nullable with no default, so
    /// it stays null unless the producer sets it.
    /// </summary>
    public DateTime[] PurchaseDates { get; set; } = Array.Empty<DateTime>();
    public int[]? DaysBetweenPurchases { get; set; }
}
