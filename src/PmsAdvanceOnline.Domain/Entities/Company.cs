namespace PmsAdvanceOnline.Domain.Entities;

/// <summary>
/// Serves as a product's brand in the product reports: Product.Company is matched to Id and Name is
/// shown.
/// </summary>
public class Company
{
    public int Id { get; set; }

    public string? Code { get; set; }

    public string? Name { get; set; }

    public string? Address1 { get; set; }

    public string? Address2 { get; set; }

    public string? Mobile { get; set; }

    public string? GstNo { get; set; }

    public string? Signature { get; set; }
}
