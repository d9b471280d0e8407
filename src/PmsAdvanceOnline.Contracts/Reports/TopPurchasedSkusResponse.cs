namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// One party's most bought products in the range, ranked by quantity.
/// </summary>
public class TopPurchasedSkusResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int PartyCode { get; set; }
    public string PartyName { get; set; } = string.Empty;
    public int TotalProducts { get; set; }
    public decimal TotalQuantity { get; set; }
    public decimal TotalValue { get; set; }
    /// <summary>
    /// Starts empty, so a response with no items added has an empty list, not null.
    /// </summary>
    public List<TopPurchasedSkuRowResponse> Items { get; set; } = new();
}

/// <summary>
/// One entry of Items; only LastPurchaseDate is nullable, so every count and amount always has a
/// value, zero by default.
/// </summary>
public class TopPurchasedSkuRowResponse
{
    public int Rank { get; set; }
    public int ProductCode { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public int InvoiceCount { get; set; }
    public decimal Quantity { get; set; }
    public decimal Value { get; set; }
    public DateTime? LastPurchaseDate { get; set; }
}
