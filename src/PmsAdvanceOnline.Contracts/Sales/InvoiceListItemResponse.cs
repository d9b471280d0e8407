namespace PmsAdvanceOnline.Contracts.Sales;

public class InvoiceListItemResponse
{
    public string InvoiceNo { get; set; } = string.Empty;
    public DateTime? InvoiceDate { get; set; }
    public string PartyName { get; set; } = string.Empty;
    public string BuyerGroup { get; set; } = string.Empty;
    public string TransportType { get; set; } = string.Empty;
    public double? TotalQty { get; set; }
    public double? GrossTotal { get; set; }
    public double? Discount { get; set; }
    /// <summary>
    /// The only amount that is not nullable, so it always carries a number, zero when never set.
    /// </summary>
    public double NetTotal { get; set; }
    public double? Tax { get; set; }
}
