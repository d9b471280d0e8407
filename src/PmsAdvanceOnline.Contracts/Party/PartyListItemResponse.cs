/*
 * Carries one party row for a list, with code, name, city, state, first address line, phone and
 * GST number; each string defaults to empty rather than null.
 */
namespace PmsAdvanceOnline.Contracts.Party;

public class PartyListItemResponse
{
    public int PartyCode { get; set; }
    public string PartyName { get; set; } = string.Empty;
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string Address1 { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
    public string GstNo { get; set; } = string.Empty;
}
