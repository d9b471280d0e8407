namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// The distinct products bought from suppliers in a range, with one row per product.
/// </summary>
public class UniqueProductsPurchasedCountResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int UniqueProductCount { get; set; }
    public int PurchaseInvoiceCount { get; set; }
    public int SupplierCount { get; set; }
    public decimal TotalQuantity { get; set; }
    public decimal TotalPurchaseValue { get; set; }
    /// <summary>
    /// Starts empty, so a range with no purchase lines returns an empty list rather than null.
    /// </summary>
    public List<UniqueProductsPurchasedRowResponse> Products { get; set; } = new();
}

/// <summary>
/// Built by GetUniqueProductsPurchasedCountAsync, one row per product code; CategoryName and
/// BrandName come from the first line read for that product.
/// </summary>
public class UniqueProductsPurchasedRowResponse
{
    public int ProductCode { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string CategoryName { get; set; } = string.Empty;
    public string BrandName { get; set; } = string.Empty;
    public int PurchaseInvoiceCount { get; set; }
    public int SupplierCount { get; set; }
    public decimal Quantity { get; set; }
    public decimal PurchaseValue { get; set; }
}
