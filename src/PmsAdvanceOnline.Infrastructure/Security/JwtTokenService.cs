/*
 * Issues and reads HMAC-SHA256 signed JWTs for access and refresh. CreateTokenPair builds both
 * tokens from the same user claims and family id and tells them apart by a "typ" claim of "access"
 * or "refresh". TryReadRefreshToken validates a token against the same issuer, audience and key,
 * then rebuilds the user from its claims. The signing key is the UTF-8 encoding of the configured
 * string, read once at construction, so a token verifies only where that same string is
 * configured.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Application.Models;
using PmsAdvanceOnline.Infrastructure.Options;

namespace PmsAdvanceOnline.Infrastructure.Security;

public class JwtTokenService : ITokenService
{
    private readonly JwtOptions _options;
    private readonly byte[] _signingKey;

    public JwtTokenService(IOptions<JwtOptions> options)
    {
        _options = options.Value;
        // With the default random key, the 64-character Base64 string yields 64 UTF-8 bytes as the
        // HMAC key.
        _signingKey = Encoding.UTF8.GetBytes(_options.SigningKey);
    }

    public TokenPair CreateTokenPair(AuthenticatedUser user, string? familyId = null)
    {
        var accessTokenId = Guid.NewGuid().ToString("N");
        var refreshTokenId = Guid.NewGuid().ToString("N");
        // A family id passed in by the caller carries over to the new tokens; without one, a new
        // family starts.
        familyId ??= Guid.NewGuid().ToString("N");
        // With the defaults, access tokens expire 15 minutes from now and refresh tokens 8 hours
        // from now.
        var accessExpiresAt = DateTime.UtcNow.AddMinutes(_options.AccessTokenMinutes);
        var refreshExpiresAt = DateTime.UtcNow.AddHours(_options.RefreshTokenHours);

        var accessToken = CreateJwt(user, accessTokenId, familyId, "access", accessExpiresAt);
        var refreshToken = CreateJwt(user, refreshTokenId, familyId, "refresh", refreshExpiresAt);

        return new TokenPair
        {
            AccessToken = accessToken,
            RefreshToken = refreshToken,
            AccessTokenExpiresAtUtc = accessExpiresAt,
            RefreshTokenId = refreshTokenId,
            FamilyId = familyId
        };
    }

    /// <summary>
    /// Returns false with errorMessage for any validation failure, for a token that is not a
    /// refresh token, or for a non-numeric operator id; the outputs are then left as empty
    /// defaults.
    /// </summary>
    public bool TryReadRefreshToken(string refreshToken, out AuthenticatedUser user, out string refreshTokenId, out string familyId, out string errorMessage)
    {
        user = new AuthenticatedUser();
        refreshTokenId = string.Empty;
        familyId = string.Empty;
        errorMessage = string.Empty;

        var handler = new JwtSecurityTokenHandler();
        try
        {
            // ValidateToken throws on a bad signature, issuer, audience or lifetime, and the catch
            // below returns that exception's message.
            var principal = handler.ValidateToken(refreshToken, GetValidationParameters(), out _);
            // Access tokens carry the same signature, so this check keeps them from being accepted
            // as refresh tokens.
            if (!string.Equals(principal.FindFirstValue("typ"), "refresh", StringComparison.Ordinal))
            {
                errorMessage = "Token is not a refresh token.";
                return false;
            }

            var operatorIdText = principal.FindFirstValue(ClaimTypes.NameIdentifier);
            var userName = principal.FindFirstValue(ClaimTypes.Name) ?? string.Empty;
            var role = principal.FindFirstValue(ClaimTypes.Role) ?? "Admin";
            var dbName = principal.FindFirstValue("db") ?? string.Empty;
            if (!long.TryParse(operatorIdText, out var operatorId))
            {
                errorMessage = "Refresh token is invalid.";
                return false;
            }

            refreshTokenId = principal.FindFirstValue("jti") ?? string.Empty;
            familyId = principal.FindFirstValue("fam") ?? string.Empty;
            user = new AuthenticatedUser
            {
                OperatorId = operatorId,
                UserName = userName,
                Role = role,
                DatabaseName = dbName
            };
            return true;
        }
        catch (Exception ex)
        {
            errorMessage = ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Each token carries the operator id, name, role, database name, family id, type and token id
    /// as claims, and becomes valid from the moment it is created.
    /// </summary>
    private string CreateJwt(AuthenticatedUser user, string tokenId, string familyId, string tokenType, DateTime expiresAtUtc)
    {
        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, user.OperatorId.ToString()),
            new(ClaimTypes.Name, user.UserName),
            new(ClaimTypes.Role, user.Role),
            new("db", user.DatabaseName),
            new("fam", familyId),
            new("typ", tokenType),
            new("jti", tokenId)
        };

        var key = new SymmetricSecurityKey(_signingKey);
        var credentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);
        var jwt = new JwtSecurityToken(
            _options.Issuer,
            _options.Audience,
            claims,
            DateTime.UtcNow,
            expiresAtUtc,
            credentials);

        return new JwtSecurityTokenHandler().WriteToken(jwt);
    }

    /// <summary>
    /// Lifetime is checked with 30 seconds of skew, so a token still validates up to 30 seconds
    /// after its expiry.
    /// </summary>
    private TokenValidationParameters GetValidationParameters()
    {
        return new TokenValidationParameters
        {
            ValidateIssuer = true,
            ValidateAudience = true,
            ValidateLifetime = true,
            ValidateIssuerSigningKey = true,
            ValidIssuer = _options.Issuer,
            ValidAudience = _options.Audience,
            IssuerSigningKey = new SymmetricSecurityKey(_signingKey),
            ClockSkew = TimeSpan.FromSeconds(30)
        };
    }
}
