/*
 * Carries only the refresh token, which defaults to an empty string.
 */
namespace PmsAdvanceOnline.Contracts.Auth;

public class RefreshTokenRequest
{
    public string RefreshToken { get; set; } = string.Empty;
}
