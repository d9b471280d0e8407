namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// Purchases from suppliers in a range per product category (PCategory), with each category's
/// share of the purchase value.
/// </summary>
public class CategoryWisePurchaseShareResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int CategoryCount { get; set; }
    public int PurchaseInvoiceCount { get; set; }
    public decimal TotalQuantity { get; set; }
    public decimal TotalPurchaseValue { get; set; }
    public List<CategoryWisePurchaseShareRowResponse> Rows { get; set; } = new();
}

public class CategoryWisePurchaseShareRowResponse
{
    public string CategoryName { get; set; } = string.Empty;
    public int ProductCount { get; set; }
    public int PurchaseInvoiceCount { get; set; }
    public decimal Quantity { get; set; }
    public decimal PurchaseValue { get; set; }
    public decimal SharePercent { get; set; }
}
