/*
 * Carries one party's contact details, its 30-day sales and purchase totals, and two invoice
 * lists, one for sales and one for purchases. Both lists use the PartyInvoiceSnapshotResponse
 * shape.
 */
namespace PmsAdvanceOnline.Contracts.Party;

public class PartyDetailResponse
{
    public int PartyCode { get; set; }
    public string PartyName { get; set; } = string.Empty;
    public string DistrictName { get; set; } = string.Empty;
    public string Address1 { get; set; } = string.Empty;
    public string Address2 { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
    public string GstNo { get; set; } = string.Empty;
    public decimal Sales30Days { get; set; }
    public decimal Purchase30Days { get; set; }
    /// <summary>
    /// Both invoice lists start empty rather than null, so a party with no invoices serializes as
    /// empty arrays.
    /// </summary>
    public List<PartyInvoiceSnapshotResponse> RecentSalesInvoices { get; set; } = new();
    public List<PartyInvoiceSnapshotResponse> RecentPurchaseInvoices { get; set; } = new();
}

public class PartyInvoiceSnapshotResponse
{
    public string InvoiceNo { get; set; } = string.Empty;
    /// <summary>
    /// This date is nullable, so a snapshot can have no date.
    /// </summary>
    public DateTime? InvoiceDate { get; set; }
    public decimal NetAmount { get; set; }
}
