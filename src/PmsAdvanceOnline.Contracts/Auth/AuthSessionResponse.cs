/*
 * Carries a session: the access and refresh tokens, when the access token expires, and the user,
 * operator, role and database it belongs to.
 */
namespace PmsAdvanceOnline.Contracts.Auth;

public class AuthSessionResponse
{
    public string AccessToken { get; set; } = string.Empty;
    public string RefreshToken { get; set; } = string.Empty;
    public DateTime AccessTokenExpiresAtUtc { get; set; }
    public string UserName { get; set; } = string.Empty;
    public long OperatorId { get; set; }
    public string Role { get; set; } = string.Empty;
    public string DatabaseName { get; set; } = string.Empty;
    /// <summary>
    /// This is the only nullable field; the others start empty or zero.
    /// </summary>
    public string? CompanyName { get; set; }
}
