/*
 * Data class describing an item; every field but Id is nullable, so readers must handle missing
 * values.
 */
namespace PmsAdvanceOnline.Domain.Entities;

public class Product
{
    public int Id { get; set; }

    public int? PNo1 { get; set; }

    public string? GroupName { get; set; }

    public string? PName { get; set; }

    public int? Company { get; set; }

    /// <summary>
    /// A short?, narrower than the long? UnitNo on Unit.
    /// </summary>
    public short? UnitNo { get; set; }

    public double? Minimum { get; set; }

    public string? PCategory { get; set; }

    public string? ProdType { get; set; }

    public int? GroupId { get; set; }
}
