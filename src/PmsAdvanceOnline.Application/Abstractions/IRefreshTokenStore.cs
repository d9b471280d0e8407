/*
 * Records refresh tokens by id, together with a family id, an operator id and a UTC expiry, and
 * revokes them one at a time or a whole family at once.
 */
namespace PmsAdvanceOnline.Application.Abstractions;

public interface IRefreshTokenStore
{
    void Add(string refreshTokenId, string familyId, long operatorId, DateTime expiresAtUtc);
    bool IsActive(string refreshTokenId);
    void Revoke(string refreshTokenId);
    void RevokeFamily(string familyId);
}
