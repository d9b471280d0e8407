namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// How far each brand (the product's company) reaches the customers who bought in a range:
/// the brand's buyers as a percentage of all those customers.
/// </summary>
public class BrandPenetrationReportResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int ActiveCustomerCount { get; set; }
    public int BrandCount { get; set; }
    public List<BrandPenetrationReportRowResponse> Rows { get; set; } = new();
}

public class BrandPenetrationReportRowResponse
{
    public int BrandCode { get; set; }
    public string BrandName { get; set; } = string.Empty;
    public int CustomerCount { get; set; }
    public decimal PenetrationPercent { get; set; }
    public int ProductCount { get; set; }
    public int InvoiceCount { get; set; }
    public decimal Quantity { get; set; }
    public decimal SalesAmount { get; set; }
}
