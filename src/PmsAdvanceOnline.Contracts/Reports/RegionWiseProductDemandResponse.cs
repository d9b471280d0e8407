/*
 * Shapes the regional demand report in two levels: Regions holds one summary per region, and Rows
 * holds one entry per region and product, linked back to its summary only through the RegionName
 * string.
 */
namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// Sales in a range per region (the customer's district): one total per region with its share,
/// and one row per region and product.
/// </summary>
public class RegionWiseProductDemandResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int RegionCount { get; set; }
    public decimal TotalQuantity { get; set; }
    public decimal TotalSales { get; set; }
    /// <summary>
    /// Both lists start empty rather than null, so a range with no sales still yields usable
    /// collections.
    /// </summary>
    public List<RegionWiseDemandRegionResponse> Regions { get; set; } = new();
    /// <summary>
    /// Rows has no share percentage; only the summaries in Regions carry SharePercent.
    /// </summary>
    public List<RegionWiseProductDemandRowResponse> Rows { get; set; } = new();
}

public class RegionWiseDemandRegionResponse
{
    public string RegionName { get; set; } = string.Empty;
    public int CustomerCount { get; set; }
    public int InvoiceCount { get; set; }
    public int ProductCount { get; set; }
    public decimal Quantity { get; set; }
    public decimal SalesAmount { get; set; }
    public decimal SharePercent { get; set; }
}

public class RegionWiseProductDemandRowResponse
{
    public string RegionName { get; set; } = string.Empty;
    public int ProductCode { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public int CustomerCount { get; set; }
    public decimal Quantity { get; set; }
    public decimal SalesAmount { get; set; }
}
