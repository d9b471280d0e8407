namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// Purchases from suppliers in a range per brand (the product's company), with each brand's
/// share of the purchase value.
/// </summary>
public class BrandWisePurchaseMixResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int BrandCount { get; set; }
    public int PurchaseInvoiceCount { get; set; }
    public decimal TotalQuantity { get; set; }
    public decimal TotalPurchaseValue { get; set; }
    public List<BrandWisePurchaseMixRowResponse> Rows { get; set; } = new();
}

public class BrandWisePurchaseMixRowResponse
{
    public int BrandCode { get; set; }
    public string BrandName { get; set; } = string.Empty;
    public int ProductCount { get; set; }
    public int PurchaseInvoiceCount { get; set; }
    public int SupplierCount { get; set; }
    public decimal Quantity { get; set; }
    public decimal PurchaseValue { get; set; }
    public decimal SharePercent { get; set; }
}
