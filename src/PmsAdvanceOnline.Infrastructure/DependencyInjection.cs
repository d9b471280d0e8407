/*
 * Binds the "Jwt", "LaunchToken" and "TenantSecurity" configuration sections to options and
 * registers the infrastructure security services. The token services, password verifier and
 * refresh-token store are singletons. Their keys and stored refresh-token state therefore last as
 * long as the process. The tenant context accessor and the database access policy are scoped, so
 * each scope gets its own instance.
 */
using System.Security.Cryptography;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Infrastructure.Context;
using PmsAdvanceOnline.Infrastructure.Options;
using PmsAdvanceOnline.Infrastructure.Security;

namespace PmsAdvanceOnline.Infrastructure;

public static class DependencyInjection
{
    public static IServiceCollection AddInfrastructure(this IServiceCollection services, IConfiguration configuration)
    {
        // PostConfigure runs after every Configure call, so the random key below is used only when
        // configuration leaves SigningKey blank.
        services.Configure<JwtOptions>(configuration.GetSection("Jwt"));
        // Without a configured signing key, tokens are signed with a random key made for this
        // process, as launch tokens are.
        services.PostConfigure<JwtOptions>(options =>
        {
            if (string.IsNullOrWhiteSpace(options.SigningKey))
            {
                // 48 random bytes give a 64-character Base64 string. Tokens signed with it fail to
                // validate once the process restarts.
                options.SigningKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(48));
            }
        });
        services.Configure<LaunchTokenOptions>(configuration.GetSection("LaunchToken"));
        services.Configure<TenantSecurityOptions>(configuration.GetSection("TenantSecurity"));
        services.AddHttpContextAccessor();
        services.AddDataProtection();
        // These singletons keep their keys and stored tokens for the life of the process.
        services.AddSingleton<ILaunchTokenService, LaunchTokenService>();
        services.AddSingleton<IPasswordVerifier, PasswordVerifier>();
        services.AddSingleton<IRefreshTokenStore, InMemoryRefreshTokenStore>();
        services.AddSingleton<ITokenService, JwtTokenService>();
        // Scoped registrations give each scope its own instance.
        services.AddScoped<ITenantContextAccessor, CookieTenantContextAccessor>();
        services.AddScoped<IDatabaseAccessPolicy, DatabaseAccessPolicy>();
        return services;
    }
}
