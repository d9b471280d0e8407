/*
 * Stores the current request's tenant context in an encrypted cookie and keeps a per-request copy
 * in HttpContext.Items. SetCurrent turns the context into JSON, protects it and writes an HttpOnly
 * cookie that expires with the context. GetCurrent reverses this on later requests and caches the
 * result so later calls in the same request skip decryption. An expired or unreadable cookie is
 * deleted and treated as no tenant.
 */
using System.Text.Json;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Application.Models;
using PmsAdvanceOnline.Infrastructure.Options;

namespace PmsAdvanceOnline.Infrastructure.Context;

public class CookieTenantContextAccessor : ITenantContextAccessor
{
    private const string TenantContextItemKey = "__pms_online_tenant_context";
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IDataProtector _dataProtector;
    private readonly TenantSecurityOptions _options;

    public CookieTenantContextAccessor(
        IHttpContextAccessor httpContextAccessor,
        IDataProtectionProvider dataProtectionProvider,
        IOptions<TenantSecurityOptions> options)
    {
        _httpContextAccessor = httpContextAccessor;
        // The purpose string isolates this protector, so changing it makes every existing tenant
        // cookie fail to unprotect, and GetCurrent then clears it.
        _dataProtector = dataProtectionProvider.CreateProtector("PmsAdvanceOnline.TenantCookie.v1");
        _options = options.Value;
    }

    public TenantContext? GetCurrent()
    {
        var httpContext = _httpContextAccessor.HttpContext;
        if (httpContext is null)
        {
            return null;
        }

        if (httpContext.Items.TryGetValue(TenantContextItemKey, out var cached) && cached is TenantContext cachedContext)
        {
            // The cached copy is still checked, since a long request can outlive ExpiresAtUtc.
            if (cachedContext.ExpiresAtUtc < DateTime.UtcNow)
            {
                Clear();
                return null;
            }

            return cachedContext;
        }

        var hasCookie = httpContext.Request.Cookies.TryGetValue(_options.TenantCookieName, out var encryptedCookie);
        if (!hasCookie || string.IsNullOrWhiteSpace(encryptedCookie))
        {
            return null;
        }

        try
        {
            var json = _dataProtector.Unprotect(encryptedCookie);
            var context = JsonSerializer.Deserialize<TenantContext>(json);
            if (context is null)
            {
                return null;
            }

            // The payload's own expiry is enforced here, because a browser may still send a cookie
            // that is past its time.
            if (context.ExpiresAtUtc < DateTime.UtcNow)
            {
                Clear();
                return null;
            }

            httpContext.Items[TenantContextItemKey] = context;
            return context;
        }
        catch
        {
            // An invalid payload or JSON lands here; deleting the cookie stops the same failure on
            // every request.
            Clear();
            return null;
        }
    }

    public void SetCurrent(TenantContext context)
    {
        var httpContext = _httpContextAccessor.HttpContext;
        if (httpContext is null)
        {
            throw new InvalidOperationException("HTTP context is unavailable.");
        }

        // The new cookie only arrives in Request.Cookies on the next request, so this cache is
        // what lets GetCurrent see the context now.
        httpContext.Items[TenantContextItemKey] = context;

        var json = JsonSerializer.Serialize(context);
        var protected64 = _dataProtector.Protect(json);

        httpContext.Response.Cookies.Append(_options.TenantCookieName, protected64, new CookieOptions
        {
            HttpOnly = true,
            IsEssential = true,
            SameSite = SameSiteMode.Lax,
            Expires = context.ExpiresAtUtc
        });
    }

    public void Clear()
    {
        var httpContext = _httpContextAccessor.HttpContext;
        if (httpContext is null)
        {
            return;
        }

        httpContext.Items.Remove(TenantContextItemKey);
        httpContext.Response.Cookies.Delete(_options.TenantCookieName);
    }
}
