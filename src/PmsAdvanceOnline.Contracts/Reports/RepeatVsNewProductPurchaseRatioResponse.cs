namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// Sale lines of the range split into new product purchases (the customer's first invoice of that
/// product) and repeat ones (the customer bought it on an earlier invoice), overall and by customer.
/// </summary>
public class RepeatVsNewProductPurchaseRatioResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int TotalCustomers { get; set; }
    public int TotalPurchases { get; set; }
    public int NewProductPurchases { get; set; }
    public int RepeatProductPurchases { get; set; }
    public decimal NewProductValue { get; set; }
    public decimal RepeatProductValue { get; set; }
    public decimal RepeatPurchasePercent { get; set; }
    public List<RepeatVsNewProductPurchaseRatioRowResponse> Customers { get; set; } = new();
}

public class RepeatVsNewProductPurchaseRatioRowResponse
{
    public int CustomerCode { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public int NewProductPurchases { get; set; }
    public int RepeatProductPurchases { get; set; }
    public decimal NewProductValue { get; set; }
    public decimal RepeatProductValue { get; set; }
    public decimal RepeatPurchasePercent { get; set; }
}
