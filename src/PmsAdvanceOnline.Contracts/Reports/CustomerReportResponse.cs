/*
 * Carries a ranked list of customers for a date range, plus a Total count. Each item holds a rank,
 * party, buyer group, invoice count and money figures.
 */
namespace PmsAdvanceOnline.Contracts.Reports;

public class CustomerReportResponse
{
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int Total { get; set; }
    public List<CustomerReportItemResponse> Items { get; set; } = new();
}

public class CustomerReportItemResponse
{
    public int Rank { get; set; }
    /// <summary>
    /// PartyCode and the three money fields are nullable, and the money fields are double, so an
    /// item can have no code or amounts.
    /// </summary>
    public int? PartyCode { get; set; }
    public string PartyName { get; set; } = string.Empty;
    public string BuyerGroup { get; set; } = string.Empty;
    public int InvoiceCount { get; set; }
    public double? GrossTotal { get; set; }
    public double? Discount { get; set; }
    public double? NetTotal { get; set; }
}
