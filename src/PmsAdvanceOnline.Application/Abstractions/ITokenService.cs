using PmsAdvanceOnline.Application.Models;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface ITokenService
{
    /// <summary>
    /// The pair holds both tokens; the refresh token's id and family are meant to be recorded
    /// through IRefreshTokenStore.Add. A refresh passes the family of the token it replaces, so the
    /// chain stays one family.
    /// </summary>
    TokenPair CreateTokenPair(AuthenticatedUser user, string? familyId = null);
    /// <summary>
    /// On success this returns the token id and family id, which the caller checks with
    /// IRefreshTokenStore.IsActive before trusting the result.
    /// </summary>
    bool TryReadRefreshToken(string refreshToken, out AuthenticatedUser user, out string refreshTokenId, out string familyId, out string errorMessage);
}
