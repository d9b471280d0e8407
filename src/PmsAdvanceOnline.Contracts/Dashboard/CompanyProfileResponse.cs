/*
 * Holds one company's profile. Every text field starts as an empty string, so an unset value is
 * sent as empty text, never null.
 */
namespace PmsAdvanceOnline.Contracts.Dashboard;

public class CompanyProfileResponse
{
    public int Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Address1 { get; set; } = string.Empty;
    public string Address2 { get; set; } = string.Empty;
    public string Mobile { get; set; } = string.Empty;
    public string GstNo { get; set; } = string.Empty;
    public string Signature { get; set; } = string.Empty;
}
