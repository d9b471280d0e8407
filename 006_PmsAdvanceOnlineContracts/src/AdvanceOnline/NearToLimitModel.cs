namespace PmsAdvanceOnline.Contracts.AdvanceOnline;

/// <summary>
/// One near-to-limit invoice as returned by the AdvanceOnline service.
/// </summary>
public class NearToLimitModel
{
    public string Buyer { get; set; } = string.Empty;
    public DateTime? InvoiceDate { get; set; }
    public string Address { get; set; } = string.Empty;
    public string Mobile { get; set; } = string.Empty;
    public string GstNo { get; set; } = string.Empty;
    public string DrugLicense { get; set; } = string.Empty;
    public string InviceNumber { get; set; } = string.Empty;
    public decimal InvoiceAmount { get; set; }
}
