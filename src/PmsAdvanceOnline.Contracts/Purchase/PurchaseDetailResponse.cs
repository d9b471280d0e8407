/*
 * Carries one purchase invoice with its header totals, VAT breakdown, rounding and item lines.
 * Each line holds its quantity, base quantity, free quantity, price, discount, net amount and VAT
 * amounts.
 */
namespace PmsAdvanceOnline.Contracts.Purchase;

public class PurchaseDetailResponse
{
    public string InvoiceNo { get; set; } = string.Empty;
    /// <summary>
    /// InvoiceDate is a string here, unlike the DateTime dates of the other contracts, so its
    /// format is whatever the producer writes.
    /// </summary>
    public string InvoiceDate { get; set; } = string.Empty;
    public string FirmName { get; set; } = string.Empty;
    public decimal TotalQty { get; set; }
    public decimal TotalAmount { get; set; }
    public decimal ItemLineTotal { get; set; }
    public decimal OverallDiscountAmount { get; set; }
    /// <summary>
    /// The VAT rate, VAT amount, subtotal before VAT, rounding and rounded grand total are all
    /// stored values; this class does not compute any of them from the others.
    /// </summary>
    public decimal VatRate { get; set; }
    public decimal VatAmount { get; set; }
    public decimal SubTotalBeforeVat { get; set; }
    public decimal RoundingAmount { get; set; }
    public decimal GrandTotalRounded { get; set; }
    /// <summary>
    /// Lines starts as an empty list, so an invoice without lines serializes as an empty array.
    /// </summary>
    public List<PurchaseLineResponse> Lines { get; set; } = new();
}

public class PurchaseLineResponse
{
    public string ItemCode { get; set; } = string.Empty;
    public string ItemName { get; set; } = string.Empty;
    public decimal Quantity { get; set; }
    public decimal BaseQty { get; set; }
    public decimal FreeQty { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal LineTotal { get; set; }
    public decimal DiscountRate { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal NetAmount { get; set; }
    public decimal VatAmount { get; set; }
    public decimal VatIncludedTotal { get; set; }
}
