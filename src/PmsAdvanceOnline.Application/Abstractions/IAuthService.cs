/*
 * Declares session operations: login and refresh both return a session response, logout takes a
 * refresh token, and the current user is read synchronously.
 */
using PmsAdvanceOnline.Contracts.Auth;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IAuthService
{
    Task<AuthSessionResponse> LoginAsync(LoginRequest request, CancellationToken cancellationToken);
    Task<AuthSessionResponse> RefreshAsync(RefreshTokenRequest request, CancellationToken cancellationToken);
    Task LogoutAsync(string refreshToken, CancellationToken cancellationToken);
    UserContextResponse GetCurrentUser();
}
