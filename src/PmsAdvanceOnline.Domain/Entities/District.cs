/*
 * Plain data class pairing an Id and district number with a name.
 */
namespace PmsAdvanceOnline.Domain.Entities;

public class District
{
    public int Id { get; set; }

    public int DistrictNo { get; set; }

    public string DistrictName { get; set; } = null!;
}
