/*
 * Groups an access token and its UTC expiry with a refresh token, that token's id and a family id.
 */
namespace PmsAdvanceOnline.Application.Models;

public class TokenPair
{
    public string AccessToken { get; set; } = string.Empty;
    public DateTime AccessTokenExpiresAtUtc { get; set; }
    public string RefreshToken { get; set; } = string.Empty;
    public string RefreshTokenId { get; set; } = string.Empty;
    public string FamilyId { get; set; } = string.Empty;
}
