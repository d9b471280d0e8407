/*
 * Keeps refresh-token state in a dictionary keyed by token id with ordinal comparison, held in
 * memory for the life of the process. Tokens are added as active, checked for revocation and
 * expiry, and revoked one at a time or by family id. Revocation only sets a flag on the stored
 * state and never removes the entry.
 */
using System.Collections.Concurrent;
using PmsAdvanceOnline.Application.Abstractions;

namespace PmsAdvanceOnline.Infrastructure.Security;

public class InMemoryRefreshTokenStore : IRefreshTokenStore
{
    private readonly ConcurrentDictionary<string, RefreshTokenState> _tokens =
        new(StringComparer.Ordinal);

    public void Add(string refreshTokenId, string familyId, long operatorId, DateTime expiresAtUtc)
    {
        var state = new RefreshTokenState
        {
            RefreshTokenId = refreshTokenId,
            FamilyId = familyId,
            OperatorId = operatorId,
            ExpiresAtUtc = expiresAtUtc,
            Revoked = false
        };

        // Adding an id that already exists replaces its state and makes it active again.
        _tokens[refreshTokenId] = state;
    }

    public bool IsActive(string refreshTokenId)
    {
        if (!_tokens.TryGetValue(refreshTokenId, out var state))
        {
            return false;
        }

        // A token expiring exactly now already counts as inactive.
        if (state.Revoked || state.ExpiresAtUtc <= DateTime.UtcNow)
        {
            return false;
        }

        return true;
    }

    public void Revoke(string refreshTokenId)
    {
        // Unknown ids are ignored.
        if (_tokens.TryGetValue(refreshTokenId, out var state))
        {
            state.Revoked = true;
        }
    }

    public void RevokeFamily(string familyId)
    {
        // Marks every stored token of the family as revoked, including expired ones.
        foreach (var item in _tokens.Where(x => string.Equals(x.Value.FamilyId, familyId, StringComparison.Ordinal)))
        {
            item.Value.Revoked = true;
        }
    }

    private sealed class RefreshTokenState
    {
        public string RefreshTokenId { get; set; } = string.Empty;
        public string FamilyId { get; set; } = string.Empty;
        public long OperatorId { get; set; }
        public DateTime ExpiresAtUtc { get; set; }
        public bool Revoked { get; set; }
    }
}
