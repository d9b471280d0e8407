namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// Products ranked by revenue in a range, with the top sellers and slow movers picked out.
/// </summary>
public class TopProductsSlowMoversResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int TotalTrackedProducts { get; set; }
    public int ProductsWithSales { get; set; }
    public int SlowMoverProducts { get; set; }
    public int NoMovementProducts { get; set; }
    public decimal TotalQuantitySold { get; set; }
    public decimal TotalRevenue { get; set; }
    /// <summary>
    /// These three lists start empty, so a response with no rows added still has empty lists, never
    /// null.
    /// </summary>
    public List<TopProductsSlowMoverRowResponse> TopDemandProducts { get; set; } = new();
    public List<TopProductsSlowMoverRowResponse> SlowMovers { get; set; } = new();
    public List<TopProductsSlowMoverRowResponse> Products { get; set; } = new();
}

/// <summary>
/// One product's figures; the same row type fills TopDemandProducts, SlowMovers and Products.
/// </summary>
public class TopProductsSlowMoverRowResponse
{
    public int ProductCode { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string Unit { get; set; } = string.Empty;
    public string PackingLabel { get; set; } = string.Empty;
    public string InventoryGroup { get; set; } = string.Empty;
    public decimal PurchaseRate { get; set; }
    public decimal SaleRate { get; set; }
    public decimal MRP { get; set; }
    public decimal OpeningStock { get; set; }
    public decimal CurrentStock { get; set; }
    public int InvoiceCount { get; set; }
    public int CustomerCount { get; set; }
    public decimal QuantitySold { get; set; }
    public decimal Revenue { get; set; }
    public decimal SalesSharePercent { get; set; }
    /// <summary>
    /// Nullable, whereas DaysSinceLastSale is a plain int and so must hold a number even when this
    /// has no value.
    /// </summary>
    public DateTime? LastSaleDate { get; set; }
    public int DaysSinceLastSale { get; set; }
    public decimal AverageStock { get; set; }
    public decimal StockTurnoverRatio { get; set; }
}
