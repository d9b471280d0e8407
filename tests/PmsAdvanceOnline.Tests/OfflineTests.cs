/*
 * Tests offline synchronization through the API: the online-mode refusals, the pending and
 * direct-ACCDB results of a launch, a launch-start job that fails and is polled to its end, and
 * the progress tracker's job states. Offline tenants are created by copying the sample database
 * into the factory's folder under a chosen .accdb name and launching it with a debug token. Tests
 * that need other settings build derived hosts with WithWebHostBuilder, so the shared fixture
 * keeps its own configuration. The tracker is resolved from the host container and driven
 * directly, and its jobs are then read back through the status endpoint.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using PmsAdvanceOnline.Api.Services;

namespace PmsAdvanceOnline.Tests;

public class OfflineTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _factory;

    public OfflineTests(ApiFactory factory)
    {
        _factory = factory;
    }

    [Fact]
    public async Task Online_tenant_gets_not_applicable_and_a_400_from_start()
    {
        // A signed-in client of the fixture's default tenant, which runs in online mode.
        var client = await _factory.SignInAsync();

        // The plain sync call does not refuse an online tenant; it answers 200 with a
        // not-applicable status, while start further down answers 400.
        var sync = await client.PostAsync("/api/v1/sync/offline", null);
        var result = await sync.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal(HttpStatusCode.OK, sync.StatusCode);
        Assert.Equal("not-applicable", result.GetProperty("status").GetString());
        Assert.Equal("Tenant is using online mode. Offline sync was skipped.", result.GetProperty("message").GetString());

        var start = await client.PostAsync("/api/v1/sync/offline/start", null);
        Assert.Equal(HttpStatusCode.BadRequest, start.StatusCode);
        Assert.Equal("Tenant is using online mode. Offline sync is not required.",
            (await start.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString());
    }

    [Fact]
    public async Task Offline_tenant_launch_is_pending_when_sync_on_launch_is_off()
    {
        CopySample("Pending.accdb");

        // The database name reported by the context is the file name without its extension, for
        // example "Pending.accdb" gives "Pending".
        var (_, context) = await LaunchAsync(_factory, "Pending.accdb");

        Assert.Equal("Pending", context.GetProperty("databaseName").GetString());
        Assert.Equal("offline", context.GetProperty("dataMode").GetString());
        Assert.Equal("pending", context.GetProperty("offlineSyncStatus").GetString());
        Assert.Equal("Offline launch sync is disabled in configuration.", context.GetProperty("offlineSyncMessage").GetString());
    }

    [Fact]
    public async Task Launch_start_job_ends_failed_with_the_engine_message_and_an_unknown_id_is_404()
    {
        CopySample("Branch1.accdb");
        // The offline SQL Server is a local port that accepts and drops connections, so the sync
        // fails at once on the handshake (a closed port waits out SqlClient's 15 s connect timeout).
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        // Port 0 lets the system choose a free port, which is read back from LocalEndpoint once
        // the listener has started.
        listener.Start();
        _ = Task.Run(async () =>
        {
            // Each accepted connection is disposed at the end of the loop body, which closes the
            // socket at once and makes the client's handshake fail.
            while (true)
            {
                using var connection = await listener.AcceptTcpClientAsync();
            }
        });
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // Points the offline server setting at the listener's port in a derived host, so only this
        // test's launches use the dropping server.
        using var factory = _factory.WithWebHostBuilder(b => b.UseSetting("SqlServer:OfflineServer", $"127.0.0.1,{port}"));
        var (client, _) = await LaunchAsync(factory, "Branch1.accdb");

        var start = await client.PostAsync("/api/v1/sync/offline/launch-start", null);
        var job = await start.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal(HttpStatusCode.OK, start.StatusCode);
        Assert.Equal("Branch1", job.GetProperty("databaseName").GetString());
        // launch-start answers at once with an in-progress job, and the sync carries on after the
        // response.
        Assert.Equal("in-progress", job.GetProperty("status").GetString());

        var id = job.GetProperty("syncJobId").GetString();
        var status = job;
        // Polls every 200 ms for up to 150 rounds, about 30 seconds, and stops as soon as the
        // status leaves in-progress.
        for (var i = 0; i < 150 && status.GetProperty("status").GetString() == "in-progress"; i++)
        {
            await Task.Delay(200);
            status = await ApiFactory.GetJsonAsync(client, $"/api/v1/sync/offline/status/{id}");
        }

        Assert.Equal("failed", status.GetProperty("status").GetString());
        // The message is the failure prefix followed by the SqlClient error text, so only its
        // start is compared.
        Assert.StartsWith("Offline synchronization failed: A connection was successfully established with the server",
            status.GetProperty("message").GetString());
        // A failed job carries a completion time, just as a completed one does.
        Assert.NotEqual(JsonValueKind.Null, status.GetProperty("completedAtUtc").ValueKind);

        // An unknown id gives 404 with its own message rather than an empty status.
        var unknown = await client.GetAsync("/api/v1/sync/offline/status/no-such-job");
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        Assert.Equal("Offline sync job was not found.",
            (await unknown.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString());
    }

    [Fact]
    public async Task Direct_access_mode_completes_on_initialize_and_reports_read_the_accdb_file()
    {
        // Without today's S001 (220) the file differs from the online sample (6 invoices, 1215).
        using (var connection = new SqliteConnection($"Data Source={CopySample("Direct.accdb")};Pooling=False"))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            // Removes S001's detail rows and then its sale row, so the file no longer matches the
            // online sample.
            command.CommandText = "DELETE FROM SaleDetails WHERE InvNo = 'S001'; DELETE FROM Sales WHERE InvNo = 'S001';";
            command.ExecuteNonQuery();
        }

        // With the Access provider the offline data is read from the file itself, so initialize
        // reports completed and no sync job is started.
        using var factory = _factory.WithWebHostBuilder(b => b.UseSetting("SqlServer:OfflineProvider", "Access"));
        var (client, context) = await LaunchAsync(factory, "Direct.accdb");

        Assert.Equal("completed", context.GetProperty("offlineSyncStatus").GetString());
        Assert.Equal("Offline direct ACCDB mode is active. Entity Framework is using Microsoft Access directly.",
            context.GetProperty("offlineSyncMessage").GetString());
        Assert.Equal("Sunrise Pharma Distributors", context.GetProperty("companyName").GetString());
        Assert.Equal("completed", (await ApiFactory.GetJsonAsync(client, "/api/v1/launch/context")).GetProperty("offlineSyncStatus").GetString());

        // The reports require a bearer token, so the test logs in against the launched tenant and
        // sets it on this client.
        var login = await client.PostAsJsonAsync("/api/v1/auth/login", new { userName = "admin", password = "admin123", node = "tests" });
        login.EnsureSuccessStatusCode();
        client.DefaultRequestHeaders.Authorization = new("Bearer", (await login.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("accessToken").GetString());
        var summary = await ApiFactory.GetJsonAsync(client, $"/api/v1/sales/summary?fromDate={ApiFactory.Day(-30)}&toDate={ApiFactory.Day(0)}");

        // These totals come from the edited file: 6 invoices less S001 leaves 5, and 1215 less 220
        // leaves 995.
        Assert.Equal(5, summary.GetProperty("invoiceCount").GetInt32());
        Assert.Equal(995m, summary.GetProperty("netSales").GetDecimal());
    }

    [Fact]
    public async Task Tracker_moves_through_the_states_the_service_reports()
    {
        var tracker = _factory.Services.GetRequiredService<IOfflineSyncProgressTracker>();
        var client = _factory.CreateClient();
        // StartJob returns the new job, and its SyncJobId is the key that every later report and
        // status read uses.
        var id = tracker.StartJob("Branch1", "Branch1.accdb", 0).SyncJobId;

        tracker.ReportPreparing(id, 2, "Preparing to synchronize 2 table(s) from ACCDB to SQL Server...");
        var preparing = await StatusAsync(client, id);
        Assert.Equal(("in-progress", 2), (preparing.GetProperty("status").GetString(), preparing.GetProperty("totalTables").GetInt32()));

        tracker.ReportTableStarted(id, "Sales", 2, 2, "Synchronizing table 'Sales'...");
        // Row counts add up across reports: 3 + 2 inserted, 1 + 0 updated and 0 + 4 deleted give
        // 5, 1 and 4.
        tracker.ReportRows(id, 3, 1, 0);
        tracker.ReportRows(id, 2, 0, 4);
        var running = await StatusAsync(client, id);
        Assert.Equal("Sales", running.GetProperty("currentTable").GetString());
        // After the table started with 2 and 2, the completed count is 1, so the table in progress
        // is not yet counted.
        Assert.Equal(1, running.GetProperty("completedTables").GetInt32());
        Assert.Equal((5, 1, 4), (running.GetProperty("rowsInserted").GetInt32(), running.GetProperty("rowsUpdated").GetInt32(), running.GetProperty("rowsDeleted").GetInt32()));
        Assert.Equal(JsonValueKind.Null, running.GetProperty("completedAtUtc").ValueKind);

        tracker.CompleteJob(id, 2, 1234, "Offline synchronization completed (launch).");
        // A failure reported after completion changes nothing: status and message stay those of
        // CompleteJob.
        tracker.FailJob(id, "ignored after completion");
        var completed = await StatusAsync(client, id);
        Assert.Equal(("completed", "Offline synchronization completed (launch)."), (completed.GetProperty("status").GetString(), completed.GetProperty("message").GetString()));
        // On completion the current table is cleared to an empty string and the duration is kept
        // as the given 1234 ms.
        Assert.Equal((2, 1234L, ""), (completed.GetProperty("completedTables").GetInt32(), completed.GetProperty("durationMs").GetInt64(), completed.GetProperty("currentTable").GetString()));

        var failedId = tracker.StartJob("Branch1", "Branch1.accdb", 0).SyncJobId;
        // The compact-repair flag passed to FailJob is returned unchanged by the status endpoint.
        tracker.FailJob(failedId, "Offline synchronization failed: damaged file.", needsCompactRepair: true);
        var failed = await StatusAsync(client, failedId);
        Assert.Equal(("failed", "Offline synchronization failed: damaged file.", true),
            (failed.GetProperty("status").GetString(), failed.GetProperty("message").GetString(), failed.GetProperty("needsCompactRepair").GetBoolean()));
        Assert.NotEqual(JsonValueKind.Null, failed.GetProperty("completedAtUtc").ValueKind);
    }

    private static Task<JsonElement> StatusAsync(HttpClient client, string id) =>
        ApiFactory.GetJsonAsync(client, $"/api/v1/sync/offline/status/{id}");

    /// <summary>
    /// A copy of the sample database under the allowed ACCDB root, as the given .accdb file.
    /// </summary>
    private string CopySample(string fileName)
    {
        var file = Path.Combine(_factory.Folder, fileName);
        // Deleting any earlier copy first means each test starts from a fresh sample even when the
        // fixture folder is reused; File.Delete does not throw when the file is absent.
        File.Delete(file);
        ApiFactory.CreateSampleDatabase(file);
        return file;
    }

    private static async Task<(HttpClient Client, JsonElement Context)> LaunchAsync(WebApplicationFactory<Program> factory, string databaseName)
    {
        var client = factory.CreateClient();
        // Each launch asks for a 30-minute debug token, which is within the one-hour cap.
        var tokenResponse = await client.PostAsJsonAsync("/api/v1/launch/debug-token", new { databaseName, minutesToLive = 30 });
        var token = (await tokenResponse.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("launchToken").GetString();
        var initialize = await client.PostAsJsonAsync("/api/v1/launch/initialize", new { token });
        // The response body is the assertion message, so a failed initialize shows the server's
        // reason.
        Assert.True(initialize.IsSuccessStatusCode, await initialize.Content.ReadAsStringAsync());
        return (client, await initialize.Content.ReadFromJsonAsync<JsonElement>());
    }
}
