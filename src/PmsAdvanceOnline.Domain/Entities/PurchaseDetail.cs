/*
 * Line-level data for a purchase, with quantities, rates, batch and dates per item; every field
 * but Id is nullable and no logic ties them together.
 */
namespace PmsAdvanceOnline.Domain.Entities;

public class PurchaseDetail
{
    public int Id { get; set; }

    public string? Sno { get; set; }

    public int? PNo1 { get; set; }

    public double? QtyBilled { get; set; }

    public double? Quantity { get; set; }

    public double? DiscountAmount { get; set; }

    public double? Tax { get; set; }

    public double? PurchaseRate { get; set; }

    public double? SaleRate { get; set; }

    /// <summary>
    /// Stored beside SaleRate as a separate value; nothing here keeps the two in step.
    /// </summary>
    public double? NewSaleRate { get; set; }

    public double? Mrp { get; set; }

    public double? NewMrp { get; set; }

    public string? BatchNo { get; set; }

    public DateTime? MfgDate { get; set; }

    public DateTime? ExpDate { get; set; }

    public double? Total { get; set; }

    public double? NetAmount { get; set; }

    public string? ProductName { get; set; }
}
