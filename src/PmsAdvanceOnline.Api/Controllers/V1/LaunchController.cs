/*
 * Builds the tenant launch context for the client and fills in offline sync state, company name
 * and profile photo before returning it. Every launch path starts from ILaunchService, then reads
 * and writes the tenant held by ITenantContextAccessor, which is the state the endpoints share.
 * Initialize awaits offline readiness within the request. InitializeAsync either reuses a stored
 * sync result or starts a tracked job that runs in the background in its own DI scope. Context
 * re-reads the stored tenant and clears it when an offline database no longer answers.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceOnline.Api.Services;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Application.Models;
using PmsAdvanceOnline.Contracts.Launch;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PmsAdvanceOnline.Persistence.Configuration;

namespace PmsAdvanceOnline.Api.Controllers.V1;

/// <summary>
/// Anonymous launch endpoints: apart from debug-token, every failure either becomes a 400 carrying
/// the exception message or a 404 with a message.
/// </summary>
[ApiController]
[Route("api/v1/launch")]
public class LaunchController : ControllerBase
{
    private readonly ILaunchService _launchService;
    private readonly IAuthDataService _authDataService;
    private readonly ITenantContextAccessor _tenantContextAccessor;
    private readonly ProfilePhotoStorage _profilePhotoStorage;
    private readonly IOfflineDatabaseSyncService _offlineDatabaseSyncService;
    private readonly IOptions<SqlServerOptions> _sqlServerOptions;
    /// <summary>
    /// Used both inside the request and from the background task, which calls it directly rather
    /// than through the new scope.
    /// </summary>
    private readonly IOfflineSyncProgressTracker _syncProgressTracker;
    /// <summary>
    /// Lets the background sync resolve its own services, since request-scoped ones end with the
    /// request while the task runs on.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly ILogger<LaunchController> _logger;
    /// <summary>
    /// Upper bound on debug token lifetime; a request for 120 minutes gets 60.
    /// </summary>
    private const int MaxDebugTokenMinutes = 60;

    public LaunchController(
        ILaunchService launchService,
        IAuthDataService authDataService,
        ITenantContextAccessor tenantContextAccessor,
        ProfilePhotoStorage profilePhotoStorage,
        IOfflineDatabaseSyncService offlineDatabaseSyncService,
        IOptions<SqlServerOptions> sqlServerOptions,
        IOfflineSyncProgressTracker syncProgressTracker,
        IServiceScopeFactory serviceScopeFactory,
        ILogger<LaunchController> logger)
    {
        _launchService = launchService;
        _authDataService = authDataService;
        _tenantContextAccessor = tenantContextAccessor;
        _profilePhotoStorage = profilePhotoStorage;
        _offlineDatabaseSyncService = offlineDatabaseSyncService;
        _sqlServerOptions = sqlServerOptions;
        _syncProgressTracker = syncProgressTracker;
        _serviceScopeFactory = serviceScopeFactory;
        _logger = logger;
    }

    [AllowAnonymous]
    [HttpPost("initialize")]
    public async Task<ActionResult<LaunchContextResponse>> Initialize([FromBody] LaunchInitializeRequest request)
    {
        try
        {
            // Any exception thrown here, or later in the try block, is caught below and returned
            // as a 400.
            var context = _launchService.Initialize(request);

            // Direct Access mode needs both the offline data mode and an OfflineProvider of
            // "Access", each compared without case; in that mode no sync step runs.
            var useDirectOfflineAccess =
                string.Equals(context.DataMode, "offline", StringComparison.OrdinalIgnoreCase) &&
                string.Equals(_sqlServerOptions.Value.OfflineProvider, "Access", StringComparison.OrdinalIgnoreCase);
            var tenant = _tenantContextAccessor.GetCurrent();

            if (useDirectOfflineAccess)
            {
                // With no tenant stored, only the response is updated, and OfflineSyncedAtUtc
                // below becomes null.
                if (tenant is not null)
                {
                    tenant.OfflineSyncStatus = "completed";
                    tenant.OfflineSyncedAtUtc = DateTime.UtcNow;
                    tenant.OfflineSyncedTableCount = 0;
                    tenant.OfflineSyncMessage = "Offline direct ACCDB mode is active. Entity Framework is using Microsoft Access directly.";
                    tenant.OfflineSyncDurationMs = 0;
                    tenant.OfflineSyncRowsInserted = 0;
                    tenant.OfflineSyncRowsUpdated = 0;
                    tenant.OfflineSyncRowsDeleted = 0;
                    tenant.NeedsCompactRepair = false;
                    // Written back so that later GetCurrent calls see the completed status and
                    // zeroed counters.
                    _tenantContextAccessor.SetCurrent(tenant);
                }

                context.OfflineSyncStatus = "completed";
                context.OfflineSyncedAtUtc = tenant?.OfflineSyncedAtUtc;
                context.OfflineSyncedTableCount = 0;
                context.OfflineSyncMessage = "Offline direct ACCDB mode is active. Entity Framework is using Microsoft Access directly.";
                context.OfflineSyncDurationMs = 0;
                context.OfflineSyncRowsInserted = 0;
                context.OfflineSyncRowsUpdated = 0;
                context.OfflineSyncRowsDeleted = 0;
                context.NeedsCompactRepair = false;
            }
            else if (string.Equals(context.DataMode, "offline", StringComparison.OrdinalIgnoreCase))
            {
                // Runs within the request, so a client that aborts cancels the call through
                // RequestAborted.
                var syncResult = await _offlineDatabaseSyncService.EnsureOfflineTenantReadyAsync(HttpContext.RequestAborted);
                context.OfflineSyncStatus = syncResult.Status;
                // The previous sync time is kept unless the status is exactly "completed",
                // compared with case.
                context.OfflineSyncedAtUtc = syncResult.Status == "completed"
                    ? syncResult.CompletedAtUtc
                    : context.OfflineSyncedAtUtc;
                context.OfflineSyncedTableCount = syncResult.TablesSynchronized;
                context.OfflineSyncMessage = syncResult.Message;
                context.OfflineSyncDurationMs = syncResult.DurationMs;
                context.OfflineSyncRowsInserted = syncResult.RowsInserted;
                context.OfflineSyncRowsUpdated = syncResult.RowsUpdated;
                context.OfflineSyncRowsDeleted = syncResult.RowsDeleted;
                // Read from the stored tenant after the sync call; false when no tenant is stored.
                context.NeedsCompactRepair = _tenantContextAccessor.GetCurrent()?.NeedsCompactRepair ?? false;
            }

            // Falls back to DisplayName when the lookup fails or returns blank.
            context.CompanyName = await GetCompanyNameSafeAsync(context);
            AttachProfilePhotoContext(context);
            return Ok(context);
        }
        catch (Exception ex)
        {
            return BadRequest(new { message = ex.Message });
        }
    }

    [AllowAnonymous]
    [HttpPost("initialize-async")]
    public async Task<ActionResult<LaunchContextResponse>> InitializeAsync([FromBody] LaunchInitializeRequest request)
    {
        try
        {
            var context = _launchService.Initialize(request);

            var useDirectOfflineAccess =
                string.Equals(context.DataMode, "offline", StringComparison.OrdinalIgnoreCase) &&
                string.Equals(_sqlServerOptions.Value.OfflineProvider, "Access", StringComparison.OrdinalIgnoreCase);

            // Online mode returns here without touching sync fields; direct Access mode sets only
            // status, time, message and repair flag, and, unlike Initialize, does not update the
            // stored tenant.
            if (!string.Equals(context.DataMode, "offline", StringComparison.OrdinalIgnoreCase) || useDirectOfflineAccess)
            {
                if (useDirectOfflineAccess)
                {
                    context.OfflineSyncStatus = "completed";
                    context.OfflineSyncedAtUtc = DateTime.UtcNow;
                    context.OfflineSyncMessage = "Offline direct ACCDB mode is active. Entity Framework is using Microsoft Access directly.";
                    context.NeedsCompactRepair = false;
                }

                context.CompanyName = await GetCompanyNameSafeAsync(context);
                AttachProfilePhotoContext(context);
                return Ok(context);
            }

            // A non-null reusable result is answered like Initialize, and no background job is
            // started.
            var reusable = await _offlineDatabaseSyncService.TryGetReusableOfflineSyncResultAsync(HttpContext.RequestAborted);
            if (reusable is not null)
            {
                context.OfflineSyncStatus = reusable.Status;
                context.OfflineSyncedAtUtc = reusable.Status == "completed" ? reusable.CompletedAtUtc : context.OfflineSyncedAtUtc;
                context.OfflineSyncedTableCount = reusable.TablesSynchronized;
                context.OfflineSyncMessage = reusable.Message;
                context.OfflineSyncDurationMs = reusable.DurationMs;
                context.OfflineSyncRowsInserted = reusable.RowsInserted;
                context.OfflineSyncRowsUpdated = reusable.RowsUpdated;
                context.OfflineSyncRowsDeleted = reusable.RowsDeleted;
                context.NeedsCompactRepair = _tenantContextAccessor.GetCurrent()?.NeedsCompactRepair ?? false;
                context.CompanyName = await GetCompanyNameSafeAsync(context);
                AttachProfilePhotoContext(context);
                return Ok(context);
            }

            // A missing tenant throws here and ends as a 400.
            var tenant = _tenantContextAccessor.GetCurrent() ?? throw new InvalidOperationException("Tenant context is not initialized.");
            // The job is created before responding so the returned context can carry
            // OfflineSyncJobId.
            var job = _syncProgressTracker.StartJob(tenant.DatabaseName, tenant.SourceIdentifier, 0);
            tenant.OfflineSyncStatus = "in-progress";
            tenant.OfflineSyncMessage = "Offline synchronization started.";
            // The in-progress state is stored before the background work starts.
            _tenantContextAccessor.SetCurrent(tenant);
            context.OfflineSyncJobId = job.SyncJobId;
            context.OfflineSyncStatus = job.Status;
            context.OfflineSyncMessage = job.Message;
            context.NeedsCompactRepair = job.NeedsCompactRepair;
            // Uses DisplayName directly, with no company lookup on this path.
            context.CompanyName = context.DisplayName;
            AttachProfilePhotoContext(context);

            // The background task gets its own copy, not the object the accessor holds.
            var backgroundTenant = CloneTenant(tenant);
            // Fire-and-forget: the task is not awaited, so its exceptions are handled inside it.
            // CancellationToken.None lets it outlive the request.
            _ = Task.Run(async () =>
            {
                try
                {
                    // A fresh scope, disposed when the task ends, supplies the sync service, so no
                    // service from the request's scope is used after the response.
                    using var scope = _serviceScopeFactory.CreateScope();
                    var syncService = scope.ServiceProvider.GetRequiredService<IOfflineDatabaseSyncService>();
                    await syncService.SyncOfflineTenantAsync(backgroundTenant, job.SyncJobId, CancellationToken.None);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Background offline sync failed for database {DatabaseName}.", backgroundTenant.DatabaseName);
                    // Marks the job failed with the exception message so the tracker does not stay
                    // in progress.
                    _syncProgressTracker.FailJob(job.SyncJobId, "Offline synchronization failed: " + ex.Message, false);
                }
            });

            // Returns before synchronization finishes; the job id in the context identifies it.
            return Ok(context);
        }
        catch (Exception ex)
        {
            return BadRequest(new { message = ex.Message });
        }
    }

    [AllowAnonymous]
    [HttpGet("context")]
    public async Task<ActionResult<LaunchContextResponse>> Context()
    {
        var current = _launchService.GetCurrent();
        if (current is null)
        {
            return NotFound(new { message = "Tenant context is not initialized." });
        }

        // A null name means the stored tenant is stale, and the context is cleared so the next
        // call must reinitialize.
        var currentCompanyName = await GetCompanyNameForContextAsync(current);
        if (currentCompanyName is null)
        {
            _tenantContextAccessor.Clear();
            return NotFound(new { message = "Tenant context is stale or offline database is unavailable. Reinitialize launch token." });
        }

        current.CompanyName = currentCompanyName;
        AttachProfilePhotoContext(current);
        return Ok(current);
    }

    // Debug tokens are issued only in the Development environment, and live an hour at most.
    [AllowAnonymous]
    [HttpPost("debug-token")]
    public ActionResult<object> CreateDebugToken([FromBody] DebugLaunchTokenRequest request, [FromServices] IWebHostEnvironment environment)
    {
        // Outside Development the route answers 404, as if it did not exist.
        if (!environment.IsDevelopment())
        {
            return NotFound();
        }

        // DatabaseName is trimmed, and a blank DisplayName falls back to it. Lifetime: 0 or less
        // gives 5, 30 stays 30, 90 is capped to 60.
        var token = _launchService.CreateDebugToken(
            request.DatabaseName.Trim(),
            string.IsNullOrWhiteSpace(request.DisplayName) ? request.DatabaseName.Trim() : request.DisplayName.Trim(),
            request.MinutesToLive <= 0 ? 5 : Math.Min(request.MinutesToLive, MaxDebugTokenMinutes));

        return Ok(new
        {
            launchToken = token
        });
    }

    private void AttachProfilePhotoContext(LaunchContextResponse context)
    {
        // A null path becomes empty, so HasProfilePhoto is true only for a non-blank URL.
        var relativePath = _profilePhotoStorage.GetRelativePhotoUrl(context.DatabaseName) ?? string.Empty;
        context.HasProfilePhoto = !string.IsNullOrWhiteSpace(relativePath);
        context.ProfilePhotoUrl = relativePath;
    }

    /// <summary>
    /// Every exception from the lookup is swallowed, cancellation included; a failed or blank
    /// lookup yields DisplayName.
    /// </summary>
    private async Task<string?> GetCompanyNameSafeAsync(LaunchContextResponse context)
    {
        try
        {
            var companyName = await _authDataService.GetCompanyNameAsync(HttpContext.RequestAborted);
            if (!string.IsNullOrWhiteSpace(companyName))
            {
                return companyName;
            }
        }
        catch
        {
        }

        return context.DisplayName;
    }

    /// <summary>
    /// Unlike GetCompanyNameSafeAsync, offline mode gives null on failure or a blank name, which
    /// Context treats as stale; only non-offline modes fall back to DisplayName.
    /// </summary>
    private async Task<string?> GetCompanyNameForContextAsync(LaunchContextResponse context)
    {
        try
        {
            var companyName = await _authDataService.GetCompanyNameAsync(HttpContext.RequestAborted);
            if (!string.IsNullOrWhiteSpace(companyName))
            {
                return companyName;
            }
        }
        catch
        {
            if (string.Equals(context.DataMode, "offline", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
        }

        if (string.Equals(context.DataMode, "offline", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        return context.DisplayName;
    }

    /// <summary>
    /// Copies each field by hand; a field added to TenantContext but not listed here does not reach
    /// the background sync.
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

/// <summary>
/// Body of the debug-token request; blank or missing values are normalized by CreateDebugToken.
/// </summary>
public class DebugLaunchTokenRequest
{
    public string DatabaseName { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    /// <summary>
    /// Used when the body omits MinutesToLive; zero or negative values still become 5 in the
    /// controller.
    /// </summary>
    public int MinutesToLive { get; set; } = 5;
}
