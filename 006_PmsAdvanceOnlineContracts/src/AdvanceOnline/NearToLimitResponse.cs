namespace PmsAdvanceOnline.Contracts.AdvanceOnline;

public class NearToLimitResponse
{
    public int Total { get; set; }
    public List<NearToLimitItemResponse> Items { get; set; } = new();
}

public class NearToLimitItemResponse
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
