namespace PmsAdvanceOnline.Domain.Entities;

public class Sale
{
    public int Id { get; set; }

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

    public short? NoItem { get; set; }

    public string? Type { get; set; }

    public short? SalesPersonNo { get; set; }
}
