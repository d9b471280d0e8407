namespace PmsAdvanceOnline.Contracts.Party;

public class PartyListItemResponse
{
    public int PartyId { get; set; }
    public int PartyCode { get; set; }
    public string PartyName { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Address1 { get; set; } = string.Empty;
    public string Address2 { get; set; } = string.Empty;
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string GstNo { get; set; } = string.Empty;
    public string DlNo { get; set; } = string.Empty;
    public string PartyType { get; set; } = string.Empty;
    public string AccountType { get; set; } = string.Empty;
    public string SupType { get; set; } = string.Empty;
    public double? DiscountLimit { get; set; }
}
