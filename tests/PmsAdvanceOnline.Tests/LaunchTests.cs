/*
 * Tests the launch endpoints over HTTP: a signed launch token is posted to initialize, and the
 * context endpoint then reports the tenant's database, data mode and company. The token service is
 * taken from the host's own container, so tests can mint tokens directly, including expired ones,
 * and read back what the debug endpoint issues. InitializeErrorAsync posts one token, requires a
 * 400, and returns the body's message so each refusal reason can be compared as text.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Application.Models;

namespace PmsAdvanceOnline.Tests;

public class LaunchTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _factory;

    public LaunchTests(ApiFactory factory)
    {
        _factory = factory;
    }

    [Fact]
    public async Task Initialize_sets_the_tenant_cookie_and_context_reads_the_company()
    {
        var client = await _factory.LaunchAsync();

        var context = await ApiFactory.GetJsonAsync(client, "/api/v1/launch/context");

        Assert.Equal("PmsSample", context.GetProperty("databaseName").GetString());
        Assert.Equal("online", context.GetProperty("dataMode").GetString());
        Assert.Equal("Sunrise Pharma Distributors", context.GetProperty("companyName").GetString());
    }

    [Fact]
    public async Task Context_without_a_launch_is_not_found()
    {
        // A fresh client that never went through initialize has no launch, so the context endpoint
        // answers 404.
        var response = await _factory.CreateClient().GetAsync("/api/v1/launch/context");

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }

    [Fact]
    public async Task Expired_and_tampered_tokens_are_refused_with_their_message()
    {
        var tokens = _factory.Services.GetRequiredService<ILaunchTokenService>();
        // Expired one minute ago, so the token is well formed and correctly signed and only its
        // expiry can refuse it.
        var expired = tokens.Create(new LaunchPayload
        {
            DatabaseName = ApiFactory.DatabaseName,
            DisplayName = ApiFactory.DatabaseName,
            ExpiresAtUtc = DateTime.UtcNow.AddMinutes(-1),
            Nonce = Guid.NewGuid().ToString("N")
        });
        var valid = tokens.Create(new LaunchPayload
        {
            DatabaseName = ApiFactory.DatabaseName,
            ExpiresAtUtc = DateTime.UtcNow.AddMinutes(5)
        });
        // The token has three dot-separated segments, and only the last segment changes, so the
        // format still parses and only the signature check can refuse it.
        var parts = valid.Split('.');
        // Drops the last two characters of the third segment and appends "AA", leaving the first
        // two segments intact.
        var tampered = $"{parts[0]}.{parts[1]}.{parts[2][..^2]}AA";

        Assert.Equal("Launch token is expired.", await InitializeErrorAsync(expired));
        Assert.Equal("Launch token signature is invalid.", await InitializeErrorAsync(tampered));
        // A string with no dots cannot be split into segments, which gives the format message
        // rather than the signature one.
        Assert.Equal("Launch token format is invalid.", await InitializeErrorAsync("not-a-token"));
    }

    [Fact]
    public async Task Debug_token_lives_an_hour_at_most_and_only_in_development()
    {
        // Asks for far more than an hour so the test can show the lifetime is capped.
        var request = new { databaseName = ApiFactory.DatabaseName, minutesToLive = 100000 };
        var response = await _factory.CreateClient().PostAsJsonAsync("/api/v1/launch/debug-token", request);
        var token = (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("launchToken").GetString()!;

        Assert.True(_factory.Services.GetRequiredService<ILaunchTokenService>().TryRead(token, out var payload, out _));
        // An expiry between 59 and 60 minutes from now shows the 100000 requested minutes were cut
        // to one hour.
        Assert.InRange(payload.ExpiresAtUtc, DateTime.UtcNow.AddMinutes(59), DateTime.UtcNow.AddMinutes(60));
        // WithWebHostBuilder makes a separate host in the Production environment; the using
        // disposes that host when the test ends.
        using var production = _factory.WithWebHostBuilder(b => b.UseEnvironment("Production"));
        var refused = await production.CreateClient().PostAsJsonAsync("/api/v1/launch/debug-token", request);
        Assert.Equal(HttpStatusCode.NotFound, refused.StatusCode);
    }

    private async Task<string?> InitializeErrorAsync(string token)
    {
        var response = await _factory.CreateClient().PostAsJsonAsync("/api/v1/launch/initialize", new { token });
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString();
    }
}
