/*
 * Handles sign-in, token refresh and sign-out for admin operators of the current tenant. Login
 * checks the credentials against the tenant's data, issues an access and refresh token pair, and
 * records the refresh token in a store with an eight-hour expiry. Refresh rotates tokens: the
 * presented refresh token must still be active in the store, it is revoked, and a new pair is
 * issued in the same family. Presenting an inactive token revokes the whole family. Logout revokes
 * both the token and its family.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Auth;
using PmsAdvanceOnline.Application.Models;

namespace PmsAdvanceOnline.Application.Services;

public class AuthService : IAuthService
{
    private readonly IAuthDataService _authDataService;
    private readonly ITenantContextAccessor _tenantContextAccessor;
    private readonly IPasswordVerifier _passwordVerifier;
    private readonly ITokenService _tokenService;
    private readonly IRefreshTokenStore _refreshTokenStore;

    public AuthService(
        IAuthDataService authDataService,
        ITenantContextAccessor tenantContextAccessor,
        IPasswordVerifier passwordVerifier,
        ITokenService tokenService,
        IRefreshTokenStore refreshTokenStore)
    {
        _authDataService = authDataService;
        _tenantContextAccessor = tenantContextAccessor;
        _passwordVerifier = passwordVerifier;
        _tokenService = tokenService;
        _refreshTokenStore = refreshTokenStore;
    }

    public async Task<AuthSessionResponse> LoginAsync(LoginRequest request, CancellationToken cancellationToken)
    {
        // A tenant must already be resolved for this scope, and its database name is copied into
        // the issued identity.
        var tenant = _tenantContextAccessor.GetCurrent() ?? throw new InvalidOperationException("Tenant context is missing. Launch the app first.");

        if (string.IsNullOrWhiteSpace(request.UserName) || string.IsNullOrWhiteSpace(request.Password))
        {
            throw new InvalidOperationException("Username and password are required.");
        }

        // The user name is trimmed before the lookup, but the password is passed on as typed.
        var user = await _authDataService.FindAdminOperatorAsync(request.UserName.Trim(), cancellationToken);
        if (user is null)
        {
            throw new UnauthorizedAccessException("Invalid username or password.");
        }

        // An unknown user and a wrong password throw the same exception and message, so callers
        // cannot tell which check failed.
        if (!_passwordVerifier.Verify(request.Password, user.Password, user.IsEnc))
        {
            throw new UnauthorizedAccessException("Invalid username or password.");
        }

        // Every successful login gets the Admin role, because only admin operators are looked up.
        var identity = new AuthenticatedUser
        {
            OperatorId = user.Id,
            UserName = user.UserName?.Trim() ?? string.Empty,
            Role = "Admin",
            DatabaseName = tenant.DatabaseName
        };

        var tokenPair = _tokenService.CreateTokenPair(identity);
        // The store entry expires eight hours from now in UTC, regardless of the access token
        // expiry that the token service sets.
        _refreshTokenStore.Add(tokenPair.RefreshTokenId, tokenPair.FamilyId, user.Id, DateTime.UtcNow.AddHours(8));

        var companyName = await _authDataService.GetCompanyNameAsync(cancellationToken);
        await _authDataService.UpdateLoginAsync(user.Id, DateTime.UtcNow, request.Node, cancellationToken);

        return new AuthSessionResponse
        {
            AccessToken = tokenPair.AccessToken,
            RefreshToken = tokenPair.RefreshToken,
            AccessTokenExpiresAtUtc = tokenPair.AccessTokenExpiresAtUtc,
            UserName = identity.UserName,
            OperatorId = identity.OperatorId,
            Role = identity.Role,
            DatabaseName = identity.DatabaseName,
            CompanyName = companyName
        };
    }

    public async Task<AuthSessionResponse> RefreshAsync(RefreshTokenRequest request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.RefreshToken))
        {
            throw new InvalidOperationException("Refresh token is required.");
        }

        // The user, token id and family id are all recovered from the token itself, and the
        // reader's error text becomes the exception message.
        if (!_tokenService.TryReadRefreshToken(request.RefreshToken, out var user, out var tokenId, out var familyId, out var error))
        {
            throw new UnauthorizedAccessException(error);
        }

        if (!_refreshTokenStore.IsActive(tokenId))
        {
            // A token that parses but is no longer active, such as one already rotated, revokes
            // every token in its family before the call fails.
            _refreshTokenStore.RevokeFamily(familyId);
            throw new UnauthorizedAccessException("Refresh token is not active.");
        }

        // The old token is revoked before the new pair is stored, so each refresh token works only
        // once. Passing familyId keeps the new token in the same family.
        _refreshTokenStore.Revoke(tokenId);

        var tokenPair = _tokenService.CreateTokenPair(user, familyId);
        _refreshTokenStore.Add(tokenPair.RefreshTokenId, tokenPair.FamilyId, user.OperatorId, DateTime.UtcNow.AddHours(8));
        var companyName = await _authDataService.GetCompanyNameAsync(cancellationToken);

        return new AuthSessionResponse
        {
            AccessToken = tokenPair.AccessToken,
            RefreshToken = tokenPair.RefreshToken,
            AccessTokenExpiresAtUtc = tokenPair.AccessTokenExpiresAtUtc,
            UserName = user.UserName,
            OperatorId = user.OperatorId,
            Role = user.Role,
            DatabaseName = user.DatabaseName,
            CompanyName = companyName
        };
    }

    public async Task LogoutAsync(string refreshToken, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(refreshToken))
        {
            return;
        }

        // An empty or unreadable token is ignored without error, so logout does not fail on bad
        // input, and no logout time is recorded in that case.
        if (_tokenService.TryReadRefreshToken(refreshToken, out var user, out var tokenId, out var familyId, out _))
        {
            _refreshTokenStore.Revoke(tokenId);
            _refreshTokenStore.RevokeFamily(familyId);
            await _authDataService.UpdateLogoutAsync(user.OperatorId, DateTime.UtcNow, null, cancellationToken);
        }
    }

    /// <summary>
    /// Always reports an unauthenticated user with an empty name and role. Only the database name
    /// is filled in, from the tenant, and it is empty when no tenant is set.
    /// </summary>
    public UserContextResponse GetCurrentUser()
    {
        var tenant = _tenantContextAccessor.GetCurrent();
        return new UserContextResponse
        {
            IsAuthenticated = false,
            UserName = string.Empty,
            Role = string.Empty,
            DatabaseName = tenant?.DatabaseName ?? string.Empty
        };
    }
}
