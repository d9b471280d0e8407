/*
 * Runs and tracks offline database synchronization for the tenant held in the current tenant
 * context. One action syncs inside the request and returns the final result. Three others start
 * the same background job through StartOfflineSyncJob and return the job's first progress snapshot
 * at once. Callers then poll the status action with the job id, and once the job reaches a
 * terminal state that poll copies its outcome back into the stored tenant context.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PmsAdvanceOnline.Api.Services;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Application.Models;
using PmsAdvanceOnline.Contracts.Launch;

namespace PmsAdvanceOnline.Api.Controllers.V1;

/// <summary>
/// Authorization is set per action rather than on the class, so the anonymous routes below stay
/// reachable.
/// </summary>
[ApiController]
[Route("api/v1/sync")]
public class SyncController : ControllerBase
{
    private readonly IOfflineDatabaseSyncService _offlineDatabaseSyncService;
    private readonly IOfflineSyncProgressTracker _syncProgressTracker;
    private readonly ITenantContextAccessor _tenantContextAccessor;
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly ILogger<SyncController> _logger;

    public SyncController(
        IOfflineDatabaseSyncService offlineDatabaseSyncService,
        IOfflineSyncProgressTracker syncProgressTracker,
        ITenantContextAccessor tenantContextAccessor,
        IServiceScopeFactory serviceScopeFactory,
        ILogger<SyncController> logger)
    {
        _offlineDatabaseSyncService = offlineDatabaseSyncService;
        _syncProgressTracker = syncProgressTracker;
        _tenantContextAccessor = tenantContextAccessor;
        _serviceScopeFactory = serviceScopeFactory;
        _logger = logger;
    }

    [Authorize]
    [HttpPost("offline")]
    public async Task<ActionResult<OfflineSyncResponse>> SyncOffline(CancellationToken cancellationToken)
    {
        try
        {
            // The sync runs to completion within this request and honours its cancellation token;
            // every failure, cancellation included, becomes a 400 carrying the exception message.
            var result = await _offlineDatabaseSyncService.SyncCurrentOfflineTenantAsync(cancellationToken);
            return Ok(new OfflineSyncResponse
            {
                DatabaseName = result.DatabaseName,
                DataMode = result.DataMode,
                Status = result.Status,
                Message = result.Message,
                StartedAtUtc = result.StartedAtUtc,
                CompletedAtUtc = result.CompletedAtUtc,
                DurationMs = result.DurationMs,
                TablesSynchronized = result.TablesSynchronized,
                RowsInserted = result.RowsInserted,
                RowsUpdated = result.RowsUpdated,
                RowsDeleted = result.RowsDeleted
            });
        }
        catch (Exception exception)
        {
            return BadRequest(new { message = exception.Message });
        }
    }

    [Authorize]
    [HttpPost("offline/start")]
    public ActionResult<OfflineSyncProgressSnapshot> StartOfflineSync()
    {
        try
        {
            // This manual start requires authorization, while the two routes below start the
            // identical job anonymously and differ only in the log label.
            return Ok(StartOfflineSyncJob("Manual background offline sync"));
        }
        catch (Exception exception)
        {
            return BadRequest(new { message = exception.Message });
        }
    }

    [AllowAnonymous]
    [HttpPost("offline/launch-start")]
    public ActionResult<OfflineSyncProgressSnapshot> StartOfflineSyncFromLaunch()
    {
        try
        {
            return Ok(StartOfflineSyncJob("Login page offline sync"));
        }
        catch (Exception exception)
        {
            return BadRequest(new { message = exception.Message });
        }
    }

    [AllowAnonymous]
    [HttpPost("offline/full")]
    public ActionResult<OfflineSyncProgressSnapshot> StartFullOfflineSync()
    {
        try
        {
            return Ok(StartOfflineSyncJob("Manual full offline sync"));
        }
        catch (Exception exception)
        {
            return BadRequest(new { message = exception.Message });
        }
    }

    [AllowAnonymous]
    [HttpGet("offline/status/{syncJobId}")]
    public ActionResult<OfflineSyncProgressSnapshot> GetOfflineSyncStatus(string syncJobId)
    {
        // An id the tracker does not know gives 404.
        var snapshot = _syncProgressTracker.GetSnapshot(syncJobId);
        if (snapshot is null)
        {
            return NotFound(new { message = "Offline sync job was not found." });
        }

        // Only terminal states are written back; while the job is running, the snapshot is
        // returned without touching the tenant context.
        if (snapshot.Status is "completed" or "failed")
        {
            var currentTenant = _tenantContextAccessor.GetCurrent();
            // The write-back happens only when the caller's tenant is the database the job synced,
            // compared case-insensitively, so a poll from another tenant context leaves that
            // context alone.
            if (currentTenant is not null &&
                string.Equals(currentTenant.DatabaseName, snapshot.DatabaseName, StringComparison.OrdinalIgnoreCase))
            {
                currentTenant.OfflineSyncStatus = snapshot.Status;
                // A failed job keeps the previous successful sync time, so the last good sync
                // stays recorded.
                currentTenant.OfflineSyncedAtUtc = snapshot.Status == "completed" ? snapshot.CompletedAtUtc : currentTenant.OfflineSyncedAtUtc;
                currentTenant.OfflineSyncedTableCount = snapshot.CompletedTables;
                currentTenant.OfflineSyncMessage = snapshot.Message;
                currentTenant.NeedsCompactRepair = snapshot.NeedsCompactRepair;
                currentTenant.OfflineSyncDurationMs = snapshot.DurationMs;
                currentTenant.OfflineSyncRowsInserted = snapshot.RowsInserted;
                currentTenant.OfflineSyncRowsUpdated = snapshot.RowsUpdated;
                currentTenant.OfflineSyncRowsDeleted = snapshot.RowsDeleted;
                // SetCurrent stores the updated context, as StartOfflineSyncJob also does after
                // its own edits.
                _tenantContextAccessor.SetCurrent(currentTenant);
            }
        }

        return Ok(snapshot);
    }

    private OfflineSyncProgressSnapshot StartOfflineSyncJob(string logScope)
    {
        // These throw instead of returning so that each calling action turns the message into its
        // 400 response.
        var tenant = _tenantContextAccessor.GetCurrent()
            ?? throw new InvalidOperationException("Tenant context is missing or expired. Open the launch page and initialize the app again.");

        if (!string.Equals(tenant.DataMode, "offline", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Tenant is using online mode. Offline sync is not required.");
        }

        // The job is registered with a total of 0 tables, and the snapshot it returns is what the
        // starting action sends back.
        var job = _syncProgressTracker.StartJob(tenant.DatabaseName, tenant.SourceIdentifier, 0);
        tenant.OfflineSyncStatus = "in-progress";
        tenant.OfflineSyncMessage = "Offline synchronization started.";
        // The tenant is marked in-progress and stored before the task starts.
        _tenantContextAccessor.SetCurrent(tenant);

        // The background task gets its own copy of the tenant, detached from the instance used by
        // this request.
        var backgroundTenant = CloneTenant(tenant);

        // The task is not awaited, so the action returns the job snapshot immediately and the
        // outcome is learned only by polling the status route.
        _ = Task.Run(async () =>
        {
            try
            {
                // A new scope is needed because the request's scoped services are disposed once
                // the response is sent, and CancellationToken.None keeps the job running after the
                // request ends.
                using var scope = _serviceScopeFactory.CreateScope();
                var syncService = scope.ServiceProvider.GetRequiredService<IOfflineDatabaseSyncService>();
                await syncService.SyncOfflineTenantAsync(backgroundTenant, job.SyncJobId, CancellationToken.None);
            }
            catch (Exception exception)
            {
                // Nothing observes this task, so exceptions are caught here, logged, and the job
                // is marked failed so that pollers see a terminal state.
                _logger.LogError(exception, "{LogScope} failed for database {DatabaseName}.", logScope, backgroundTenant.DatabaseName);
                _syncProgressTracker.FailJob(job.SyncJobId, $"Offline synchronization failed: {exception.Message}");
            }
        });

        return job;
    }

    /// <summary>
    /// Builds a new TenantContext by copying each listed property one by one, capturing the tenant
    /// as it stood when the job started.
    /// </summary>
    private static TenantContext CloneTenant(TenantContext tenant)
    {
        return new TenantContext
        {
            DatabaseName = tenant.DatabaseName,
            DisplayName = tenant.DisplayName,
            IssuedAtUtc = tenant.IssuedAtUtc,
            ExpiresAtUtc = tenant.ExpiresAtUtc,
            DataMode = tenant.DataMode,
            SourceIdentifier = tenant.SourceIdentifier,
            AccdbPath = tenant.AccdbPath,
            OfflineSyncStatus = tenant.OfflineSyncStatus,
            OfflineSyncedAtUtc = tenant.OfflineSyncedAtUtc,
            OfflineSyncedTableCount = tenant.OfflineSyncedTableCount,
            OfflineSyncMessage = tenant.OfflineSyncMessage,
            NeedsCompactRepair = tenant.NeedsCompactRepair,
            OfflineSyncDurationMs = tenant.OfflineSyncDurationMs,
            OfflineSyncRowsInserted = tenant.OfflineSyncRowsInserted,
            OfflineSyncRowsUpdated = tenant.OfflineSyncRowsUpdated,
            OfflineSyncRowsDeleted = tenant.OfflineSyncRowsDeleted
        };
    }
}
