/*
 * Sale is a plain property bag for an invoice header. Every field except Id is nullable, so any
 * amount, date or code may be missing, and readers must handle null before doing arithmetic.
 */
namespace PmsAdvanceOnline.Domain.Entities;

public class Sale
{
    public int Id { get; set; }

    /// <summary>
    /// InvNo is text, the same type that SaleDetail.InvNo carries.
    /// </summary>
    public string? InvNo { get; set; }

    public DateTime? InvDate { get; set; }

    public int? PCode { get; set; }

    public double? Gross { get; set; }

    public double? CashDiscount { get; set; }

    /// <summary>
    /// CashDiscountPer is a float beside the double CashDiscount amount.
    /// </summary>
    public float? CashDiscountPer { get; set; }

    public double? ProdWiseTax { get; set; }

    public double? TotalTax { get; set; }

    public double? Total { get; set; }

    /// <summary>
    /// NoItem is short?, so an item count above 32767 does not fit.
    /// </summary>
    public short? NoItem { get; set; }

    public string? Type { get; set; }

    public short? SalesPersonNo { get; set; }

    public double? SaleReturn { get; set; }

    public string? BuyerGroup { get; set; }

    public string? PartyAdd1 { get; set; }

    public string? TCode { get; set; }

    public string? VehicleType { get; set; }

    public string? VehicleNo { get; set; }

    public string? DriverName { get; set; }

    public string? DriverMobile { get; set; }

    public int? CrDays { get; set; }

    /// <summary>
    /// DueDate is stored on its own beside CrDays, and nothing here derives one from the other.
    /// </summary>
    public DateTime? DueDate { get; set; }

    public string? Naration { get; set; }

    public double? ProdWiseSistax { get; set; }

    public double? ProdWiseCistax { get; set; }
}
