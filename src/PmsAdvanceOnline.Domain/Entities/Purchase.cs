/*
 * Header fields of one purchase entry, all nullable except Id; Total is stored, not computed.
 */
namespace PmsAdvanceOnline.Domain.Entities;

public class Purchase
{
    public int Id { get; set; }

    public string? Sno { get; set; }

    public string? InvNo { get; set; }

    public DateTime? InvDate { get; set; }

    public short? PCode { get; set; }

    public double? Gross { get; set; }

    public double? CashDiscount { get; set; }

    /// <summary>
    /// A float?, unlike the double? amounts beside it, so it holds fewer digits.
    /// </summary>
    public float? SaleTax { get; set; }

    public double? Total { get; set; }

    public short? NoItem { get; set; }

    public short? SalesPersonNo { get; set; }
}
