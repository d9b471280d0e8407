namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// Sales in a range per brand (the product's company), with each brand's share of the sales.
/// </summary>
public class BrandWiseSalesResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int BrandCount { get; set; }
    public int InvoiceCount { get; set; }
    public decimal TotalQuantity { get; set; }
    public decimal TotalSales { get; set; }
    public List<BrandWiseSalesRowResponse> Rows { get; set; } = new();
}

public class BrandWiseSalesRowResponse
{
    public int BrandCode { get; set; }
    public string BrandName { get; set; } = string.Empty;
    public int ProductCount { get; set; }
    public int InvoiceCount { get; set; }
    public int CustomerCount { get; set; }
    public decimal Quantity { get; set; }
    public decimal SalesAmount { get; set; }
    public decimal SharePercent { get; set; }
}
