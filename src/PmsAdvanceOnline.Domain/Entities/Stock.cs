/*
 * Stock record with batch, dates, quantity and rates; every field but Id is nullable and nothing
 * is derived here.
 */
namespace PmsAdvanceOnline.Domain.Entities;

public class Stock
{
    public int Id { get; set; }

    public int? PNo1 { get; set; }

    public string? BatchNo { get; set; }

    /// <summary>
    /// DateTime? values: a missing date is null, not DateTime.MinValue.
    /// </summary>
    public DateTime? MfgDate { get; set; }

    public DateTime? ExpDate { get; set; }

    public DateTime? EntDate { get; set; }

    public double? Quantity { get; set; }

    public double? PurchaseRate { get; set; }

    public double? SaleRate { get; set; }

    public double? NewSaleRate { get; set; }

    public double? Mrp { get; set; }

    public double? NewMrp { get; set; }
}
