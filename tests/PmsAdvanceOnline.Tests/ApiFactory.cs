/*
 * Hosts the real Program against a throwaway folder that holds a SQLite database built by running
 * every stubs/sql script, plus a web root for profile photos. ConfigureWebHost points the SQLite
 * folder, the Access roots and the web root at that folder, so the app and the tests read the same
 * file. LaunchAsync first asks for a debug launch token and then initializes the tenant, which
 * leaves tenant cookies on the client. SignInAsync builds on that: it logs in as the sample admin
 * and attaches the access token to every later request.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;

namespace PmsAdvanceOnline.Tests;

/// <summary>
/// Starts the real Program on a temporary SQLite copy of the stubs' sample tenant database
/// (stubs/sql/*.sql), with its own web root for profile photos.
/// </summary>
public class ApiFactory : WebApplicationFactory<Program>
{
    public const string DatabaseName = "PmsSample";

    /// <summary>
    /// Created once per factory, and xunit shares one factory across a whole test class, so every
    /// test in a class works on the same database file.
    /// </summary>
    public string Folder { get; } = Directory.CreateTempSubdirectory("pms-tests-").FullName;

    public ApiFactory()
    {
        // Builds the database before the host starts; tests that open the file directly use this
        // same Folder/PmsSample.db path.
        CreateSampleDatabase(Path.Combine(Folder, DatabaseName + ".db"));
    }

    public static string RepositoryRoot
    {
        get
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test binaries until the solution file appears; if it never does,
            // directory becomes null and the dereference throws.
            while (!File.Exists(Path.Combine(directory!.FullName, "PmsAdvanceOnline.sln")))
            {
                directory = directory.Parent;
            }

            return directory.FullName;
        }
    }

    public static void CreateSampleDatabase(string file)
    {
        using var connection = new SqliteConnection($"Data Source={file}");
        connection.Open();
        // Order() sorts the script paths, so the numbered scripts (20-sample.sql before
        // 60-segmentation.sql before 70-trends.sql) run in prefix order and later scripts can rely
        // on earlier tables.
        foreach (var script in Directory.GetFiles(Path.Combine(RepositoryRoot, "stubs", "sql"), "*.sql").Order())
        {
            using var command = connection.CreateCommand();
            // The whole script is one command text; Microsoft.Data.Sqlite runs each statement in
            // it in turn.
            command.CommandText = File.ReadAllText(script);
            command.ExecuteNonQuery();
        }
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // These settings override the app's own configuration for this host only; the ":0" key
        // sets the first element of the AllowedAccdbRoots array.
        builder.UseSetting("SqlServer:Provider", "Sqlite");
        builder.UseSetting("SqlServer:SqliteFolder", Folder);
        builder.UseSetting("TenantSecurity:OfflineAccdbDefaultRoot", Folder);
        builder.UseSetting("TenantSecurity:AllowedAccdbRoots:0", Folder);
        builder.UseSetting("OfflineRuntime:SyncOnLaunch", "false");
        builder.UseWebRoot(Path.Combine(Folder, "wwwroot"));
        // The web root directory is created here because photo uploads write into it.
        Directory.CreateDirectory(Path.Combine(Folder, "wwwroot"));
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // Pooled SQLite connections keep the database file open, so pools are cleared before
        // deletion; a delete that still fails with IOException is ignored and leaves the folder
        // behind.
        SqliteConnection.ClearAllPools();
        try
        {
            Directory.Delete(Folder, recursive: true);
        }
        catch (IOException)
        {
        }
    }

    /// <summary>
    /// A client whose cookies hold an initialized tenant for the given database source.
    /// </summary>
    public async Task<HttpClient> LaunchAsync(string databaseName = DatabaseName)
    {
        var client = CreateClient();
        // The token lives for 30 minutes; initialize then consumes it and sets the tenant cookies
        // on this client.
        var tokenResponse = await client.PostAsJsonAsync("/api/v1/launch/debug-token", new { databaseName, minutesToLive = 30 });
        tokenResponse.EnsureSuccessStatusCode();
        var token = (await tokenResponse.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("launchToken").GetString();
        var initialize = await client.PostAsJsonAsync("/api/v1/launch/initialize", new { token });
        initialize.EnsureSuccessStatusCode();
        return client;
    }

    /// <summary>
    /// A launched client signed in as the sample admin, sending its access token.
    /// </summary>
    public async Task<HttpClient> SignInAsync()
    {
        var client = await LaunchAsync();
        var login = await client.PostAsJsonAsync("/api/v1/auth/login", new { userName = "admin", password = "admin123", node = "tests" });
        login.EnsureSuccessStatusCode();
        var session = await login.Content.ReadFromJsonAsync<JsonElement>();
        // Set as the default header, so every later request from this client carries the bearer
        // token.
        client.DefaultRequestHeaders.Authorization = new("Bearer", session.GetProperty("accessToken").GetString());
        return client;
    }

    public static async Task<JsonElement> GetJsonAsync(HttpClient client, string url)
    {
        var response = await client.GetAsync(url);
        // The failure message carries the URL, the status code and the response body, so the
        // server's error text appears in the test output.
        Assert.True(response.IsSuccessStatusCode, $"{url}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    /// <summary>
    /// A date relative to today, as the query string's yyyy-MM-dd.
    /// </summary>
    public static string Day(int offset) => DateTime.Today.AddDays(offset).ToString("yyyy-MM-dd");
}
