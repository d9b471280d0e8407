namespace PmsAdvanceOnline.Contracts.Purchase;

/// <summary>
/// One purchase invoice of the register, with its supplier, quantity and money totals.
/// </summary>
public class PurchaseListItemResponse
{
    public string InvoiceNo { get; set; } = string.Empty;
    public DateTime? InvoiceDate { get; set; }
    public string SupplierName { get; set; } = string.Empty;
    public decimal TotalQty { get; set; }
    public decimal GrossTotal { get; set; }
    public decimal Discount { get; set; }
    public decimal Tax { get; set; }
    public decimal NetTotal { get; set; }
}
