namespace PmsAdvanceOnline.Contracts.Sales;

/// <summary>
/// Sales invoices of a date range: counts, money totals and one row per day with invoices.
/// </summary>
public class SalesSummaryResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int InvoiceCount { get; set; }
    public int CustomerCount { get; set; }
    public decimal GrossTotal { get; set; }
    public decimal Discount { get; set; }
    public decimal Tax { get; set; }
    public decimal NetSales { get; set; }
    public decimal AverageInvoiceValue { get; set; }
    public List<SalesSummaryDayResponse> Days { get; set; } = new();
}

public class SalesSummaryDayResponse
{
    public DateTime Date { get; set; }
    public int InvoiceCount { get; set; }
    public decimal NetSales { get; set; }
}
