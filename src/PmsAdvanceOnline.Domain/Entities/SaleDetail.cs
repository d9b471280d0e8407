/*
 * Line data for a sale with a long Id; only Id and RecPos are non-nullable.
 */
namespace PmsAdvanceOnline.Domain.Entities;

public class SaleDetail
{
    public long Id { get; set; }

    public string? InvNo { get; set; }

    public int? PNo1 { get; set; }

    public double? Quantity { get; set; }

    public double? Amount { get; set; }

    public double? Tax { get; set; }

    public double? Discount { get; set; }

    public double? DiscountPer { get; set; }

    /// <summary>
    /// A string, unlike the numeric DiscountPer, so it must be parsed before any arithmetic.
    /// </summary>
    public string? TaxPer { get; set; }

    public double? Rate { get; set; }

    public string? BatchNo { get; set; }

    public string? ProductName { get; set; }

    public int RecPos { get; set; }

    public double? NetAmount { get; set; }

    public double? FreeQty { get; set; }

    /// <summary>
    /// As a bool?, null is neither true nor false; test with == true.
    /// </summary>
    public bool? IsDeleted { get; set; }

    public bool? IsSynced { get; set; }
}
