/*
 * Carries a database name, display name, UTC expiry time and nonce as a plain object with settable
 * properties.
 */
namespace PmsAdvanceOnline.Application.Models;

public class LaunchPayload
{
    public string DatabaseName { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public DateTime ExpiresAtUtc { get; set; }
    public string Nonce { get; set; } = string.Empty;
}
