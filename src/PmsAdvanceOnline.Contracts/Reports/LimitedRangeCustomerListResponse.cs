/*
 * Carries a ranked list of customers for a date range, each with party name, Adress2, mobile,
 * GSTIN, DLNo and an optional Balance.
 */
namespace PmsAdvanceOnline.Contracts.Reports;

public class LimitedRangeCustomerListResponse
{
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public List<LimitedRangeCustomerListItemResponse> Customers { get; set; } = new();
}

public class LimitedRangeCustomerListItemResponse
{
    public int Rank { get; set; }
    public string Party { get; set; } = string.Empty;
    public string Adress2 { get; set; } = string.Empty;
    public string Mobile { get; set; } = string.Empty;
    public string GSTIN { get; set; } = string.Empty;
    public string DLNo { get; set; } = string.Empty;
    /// <summary>
    /// Balance is a nullable double, so a customer can be listed without one.
    /// </summary>
    public double? Balance { get; set; }
}
