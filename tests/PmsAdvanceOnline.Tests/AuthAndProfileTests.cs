/*
 * Drives the authentication, license-status and profile-photo endpoints end to end through the
 * shared ApiFactory host. LoginAsync only launches and logs in, then returns the session JSON
 * without setting a header. Each test can therefore send the access token, the refresh token or no
 * token at all, one request at a time through SendAsync. ReadOperator opens the fixture's SQLite
 * file with its own plain connection to see what logout wrote to operator 1. The trial test moves
 * the start-record file beside the program and always puts it back in finally.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using PmsAdvanceOnline.Api.Services;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace PmsAdvanceOnline.Tests;

public class AuthAndProfileTests : IClassFixture<ApiFactory>
{
    /// <summary>
    /// Used as a protected endpoint, to probe which bearer tokens the API accepts.
    /// </summary>
    private const string Status = "/api/v1/license/status";
    private readonly ApiFactory _factory;

    public AuthAndProfileTests(ApiFactory factory)
    {
        _factory = factory;
    }

    [Fact]
    public async Task Login_gives_an_access_token_that_opens_endpoints_and_a_refresh_token_that_does_not()
    {
        // The client holds tenant cookies but no Authorization header, which the first status
        // check below relies on.
        var (client, session) = await LoginAsync(_factory);
        Assert.Equal("admin", session.GetProperty("userName").GetString());
        Assert.Equal(1, session.GetProperty("operatorId").GetInt64());
        Assert.Equal("PmsSample", session.GetProperty("databaseName").GetString());
        Assert.Equal("Sunrise Pharma Distributors", session.GetProperty("companyName").GetString());

        // Tenant cookies alone do not authorize the request: 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync(Status)).StatusCode);
        // A refresh token presented as a bearer is refused, so only access tokens open endpoints.
        Assert.Equal(HttpStatusCode.Unauthorized, (await SendAsync(client, Status, Token(session, "refreshToken"))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await SendAsync(client, Status, Token(session, "accessToken"))).StatusCode);
    }

    [Fact]
    public async Task Refresh_gives_a_new_pair_and_a_replayed_refresh_token_revokes_the_family()
    {
        var (client, session) = await LoginAsync(_factory);
        // Kept so it can be replayed after it has been rotated away.
        var oldRefresh = Token(session, "refreshToken");

        var refreshed = await client.PostAsJsonAsync("/api/v1/auth/refresh", new { refreshToken = oldRefresh });
        Assert.Equal(HttpStatusCode.OK, refreshed.StatusCode);
        var pair = await refreshed.Content.ReadFromJsonAsync<JsonElement>();
        // Rotation issues a new value for both tokens, and the new access token works at once.
        Assert.NotEqual(oldRefresh, Token(pair, "refreshToken"));
        Assert.NotEqual(Token(session, "accessToken"), Token(pair, "accessToken"));
        Assert.Equal(HttpStatusCode.OK, (await SendAsync(client, Status, Token(pair, "accessToken"))).StatusCode);

        // Reusing the already-rotated refresh token is the replay.
        var replay = await client.PostAsJsonAsync("/api/v1/auth/refresh", new { refreshToken = oldRefresh });
        Assert.Equal(HttpStatusCode.Unauthorized, replay.StatusCode);
        Assert.Equal("Refresh token is not active.", await MessageAsync(replay));
        // The replay revokes the whole family, so the token that replaced it stops working too.
        var later = await client.PostAsJsonAsync("/api/v1/auth/refresh", new { refreshToken = Token(pair, "refreshToken") });
        Assert.Equal(HttpStatusCode.Unauthorized, later.StatusCode);
    }

    [Fact]
    public async Task Logout_ends_the_family_and_records_the_logout_on_the_operator_row()
    {
        var (client, session) = await LoginAsync(_factory);
        // Straight after login, operator 1 reads Logged 1 and LogoutDate NULL (returned as DBNull
        // by the plain reader).
        Assert.Equal((1L, (object)DBNull.Value), ReadOperator());
        // Logout is sent with the access token as bearer, and the refresh token goes in the body.
        client.DefaultRequestHeaders.Authorization = new("Bearer", Token(session, "accessToken"));

        var logout = await client.PostAsJsonAsync("/api/v1/auth/logout", new { refreshToken = Token(session, "refreshToken") });

        Assert.Equal(HttpStatusCode.NoContent, logout.StatusCode);
        // Logout clears Logged to 0 and stores the UTC date as yyyy-MM-dd text.
        Assert.Equal((0L, (object)DateTime.UtcNow.ToString("yyyy-MM-dd")), ReadOperator());
        // After logout, that family's refresh token can no longer be used.
        var refresh = await client.PostAsJsonAsync("/api/v1/auth/refresh", new { refreshToken = Token(session, "refreshToken") });
        Assert.Equal(HttpStatusCode.Unauthorized, refresh.StatusCode);
    }

    [Fact]
    public async Task Wrong_password_empty_user_name_and_login_before_launch_give_their_messages()
    {
        var client = await _factory.LaunchAsync();

        var wrong = await client.PostAsJsonAsync("/api/v1/auth/login", new { userName = "admin", password = "nope", node = "t" });
        Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
        Assert.Equal("Invalid username or password.", await MessageAsync(wrong));

        // A user name of only whitespace counts as empty and gives 400, not 401.
        var empty = await client.PostAsJsonAsync("/api/v1/auth/login", new { userName = " ", password = "admin123", node = "t" });
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
        Assert.Equal("Username and password are required.", await MessageAsync(empty));

        // A fresh client has no launch cookies, so the login fails on the missing tenant rather
        // than on the credentials.
        var early = await _factory.CreateClient().PostAsJsonAsync("/api/v1/auth/login", new { userName = "admin", password = "admin123", node = "t" });
        Assert.Equal(HttpStatusCode.BadRequest, early.StatusCode);
        Assert.Equal("Tenant context is missing. Launch the app first.", await MessageAsync(early));
    }

    [Fact]
    public async Task License_status_counts_the_trial_from_the_first_day_recorded_beside_the_program()
    {
        // The record file sits in the test binaries' base directory, which other tests and runs
        // share, so its contents are saved and restored.
        var record = Path.Combine(AppContext.BaseDirectory, TrialAccessService.StartRecordFileName);
        var saved = File.Exists(record) ? File.ReadAllText(record) : null;
        // File.Delete does not throw when the file is missing; without a record, the next status
        // call counts as day one.
        File.Delete(record);
        try
        {
            var (client, session) = await LoginAsync(_factory);
            var first = await (await SendAsync(client, Status, Token(session, "accessToken"))).Content.ReadFromJsonAsync<JsonElement>();
            // On the first day all 30 trial days remain.
            Assert.Equal((true, 30, 30, "Trial is active. 30 day(s) remaining."), (first.GetProperty("isActive").GetBoolean(), first.GetProperty("daysRemaining").GetInt32(), first.GetProperty("trialDays").GetInt32(), first.GetProperty("message").GetString()));
            // The status call writes today's UTC date to the record.
            Assert.Equal(DateTime.UtcNow.ToString("yyyy-MM-dd"), File.ReadAllText(record));

            // Backdating the start by 31 days puts it past the 30-day trial, and daysRemaining
            // shows 0 rather than a negative count.
            File.WriteAllText(record, DateTime.UtcNow.Date.AddDays(-31).ToString("yyyy-MM-dd"));
            var later = await (await SendAsync(client, Status, Token(session, "accessToken"))).Content.ReadFromJsonAsync<JsonElement>();
            Assert.Equal((false, 0, "Trial has expired."), (later.GetProperty("isActive").GetBoolean(), later.GetProperty("daysRemaining").GetInt32(), later.GetProperty("message").GetString()));
        }
        finally
        {
            // Restores the original state: deletes the record if none existed before, otherwise
            // writes the old contents back.
            if (saved == null)
            {
                File.Delete(record);
            }
            else
            {
                File.WriteAllText(record, saved);
            }
        }
    }

    [Fact]
    public async Task Profile_photo_is_uploaded_served_listed_and_deleted_and_a_text_file_is_refused()
    {
        var client = await _factory.SignInAsync();
        using var png = new MemoryStream();
        // Encodes a blank 2 by 2 PNG in memory as the upload.
        await new Image<Rgba32>(2, 2).SaveAsPngAsync(png);

        var upload = await client.PostAsync("/api/v1/profile/photo", Form(png.ToArray(), "me.png", "image/png"));
        var uploaded = await upload.Content.ReadFromJsonAsync<JsonElement>();
        Assert.True(uploaded.GetProperty("hasPhoto").GetBoolean());
        var url = uploaded.GetProperty("photoUrl").GetString()!;
        // The photo is stored under the lower-cased database name, followed by a v query value.
        Assert.StartsWith("/profile-photos/pmssample.png?v=", url);

        var served = await client.GetAsync(url);
        Assert.Equal("image/png", served.Content.Headers.ContentType?.MediaType);
        // Identify reads the served bytes back to confirm they are the uploaded 2-pixel-wide
        // image.
        Assert.Equal(2, Image.Identify(await served.Content.ReadAsByteArrayAsync()).Width);
        // The photo endpoint and the launch context both report the same URL that the upload
        // returned.
        Assert.Equal(url, (await ApiFactory.GetJsonAsync(client, "/api/v1/profile/photo")).GetProperty("photoUrl").GetString());
        var context = await ApiFactory.GetJsonAsync(client, "/api/v1/launch/context");
        Assert.True(context.GetProperty("hasProfilePhoto").GetBoolean());
        Assert.Equal(url, context.GetProperty("profilePhotoUrl").GetString());

        var deleted = await (await client.DeleteAsync("/api/v1/profile/photo")).Content.ReadFromJsonAsync<JsonElement>();
        Assert.False(deleted.GetProperty("hasPhoto").GetBoolean());
        // After deletion, the file under the web root is gone, so the old URL gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(url)).StatusCode);
        Assert.False((await ApiFactory.GetJsonAsync(client, "/api/v1/profile/photo")).GetProperty("hasPhoto").GetBoolean());

        // Plain text sent with a text/plain type is refused by its format, with 400.
        var text = await client.PostAsync("/api/v1/profile/photo", Form("not an image"u8.ToArray(), "note.txt", "text/plain"));
        Assert.Equal(HttpStatusCode.BadRequest, text.StatusCode);
        Assert.Equal("Image format is not supported.", await MessageAsync(text));
    }

    private static async Task<(HttpClient Client, JsonElement Session)> LoginAsync(WebApplicationFactory<Program> factory)
    {
        var client = factory.CreateClient();
        // Unlike ApiFactory.LaunchAsync, this sends no minutesToLive and does not check the token
        // response.
        var launch = await client.PostAsJsonAsync("/api/v1/launch/debug-token", new { databaseName = ApiFactory.DatabaseName });
        var token = (await launch.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("launchToken").GetString();
        (await client.PostAsJsonAsync("/api/v1/launch/initialize", new { token })).EnsureSuccessStatusCode();
        var login = await client.PostAsJsonAsync("/api/v1/auth/login", new { userName = "admin", password = "admin123", node = "tests" });
        // Asserting 200 rather than calling EnsureSuccessStatusCode shows the status in the
        // failure message.
        Assert.Equal(HttpStatusCode.OK, login.StatusCode);
        return (client, await login.Content.ReadFromJsonAsync<JsonElement>());
    }

    private static string Token(JsonElement session, string name) => session.GetProperty(name).GetString()!;

    private static Task<HttpResponseMessage> SendAsync(HttpClient client, string url, string bearer)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Authorization = new("Bearer", bearer);
        return client.SendAsync(request);
    }

    private static async Task<string?> MessageAsync(HttpResponseMessage response)
        => (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString();

    private static MultipartFormDataContent Form(byte[] bytes, string fileName, string mediaType)
    {
        var file = new ByteArrayContent(bytes);
        file.Headers.ContentType = new MediaTypeHeaderValue(mediaType);
        // The file is sent in the multipart field named "photo".
        return new MultipartFormDataContent { { file, "photo", fileName } };
    }

    /// <summary>
    /// Opens its own plain connection to the fixture file, separate from the app, to read what
    /// logout persisted.
    /// </summary>
    private (long Logged, object LogoutDate) ReadOperator()
    {
        using var connection = new SqliteConnection($"Data Source={Path.Combine(_factory.Folder, ApiFactory.DatabaseName + ".db")}");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT [Logged], [LogoutDate] FROM [Operators] WHERE [Id] = 1";
        using var reader = command.ExecuteReader();
        // The result of Read() is not checked; GetInt64 throws if operator 1 does not exist.
        reader.Read();
        // GetValue returns DBNull for a NULL LogoutDate, which is why the tuple types the date as
        // object.
        return (reader.GetInt64(0), reader.GetValue(1));
    }
}
