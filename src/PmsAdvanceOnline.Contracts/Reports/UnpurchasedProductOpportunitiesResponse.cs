namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// Products that customers who bought in a range did not buy in it: one row per product with the
/// customers still to reach.
/// </summary>
public class UnpurchasedProductOpportunitiesResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int ActiveCustomerCount { get; set; }
    public int PurchasedProductCount { get; set; }
    public int UnpurchasedProductCount { get; set; }
    public int OpportunityCount { get; set; }
    public List<UnpurchasedProductOpportunityRowResponse> Rows { get; set; } = new();
}

public class UnpurchasedProductOpportunityRowResponse
{
    public int ProductCode { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string CategoryName { get; set; } = string.Empty;
    public string BrandName { get; set; } = string.Empty;
    public int BuyerCount { get; set; }
    public int OpportunityCustomerCount { get; set; }
    public List<string> OpportunityCustomers { get; set; } = new();
}
