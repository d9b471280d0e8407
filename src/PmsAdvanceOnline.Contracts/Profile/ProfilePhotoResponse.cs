/*
 * Tells whether a profile photo exists and gives its URL, which is empty by default.
 */
namespace PmsAdvanceOnline.Contracts.Profile;

public class ProfilePhotoResponse
{
    public bool HasPhoto { get; set; }
    public string PhotoUrl { get; set; } = string.Empty;
}
