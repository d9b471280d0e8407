/*
 * Plain data class mapping a nullable unit number to a name.
 */
namespace PmsAdvanceOnline.Domain.Entities;

public class Unit
{
    public int Id { get; set; }

    public long? UnitNo { get; set; }

    public string? UnitName { get; set; }
}
