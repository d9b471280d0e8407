/*
 * Turns a launch token into the current tenant context and reports that context back to callers.
 * Initialize reads the token through the token service and decides whether the source is an online
 * database name or an offline .accdb file. It checks the resulting name against the access policy,
 * then stores a new context through the tenant context accessor, which is the state it shares with
 * GetCurrent. When the same offline binding is already active, its synchronization figures are
 * carried into the new context instead of being reset. CreateDebugToken builds a payload and turns
 * it into a token through the same token service that Initialize reads from.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Application.Models;
using PmsAdvanceOnline.Contracts.Launch;

namespace PmsAdvanceOnline.Application.Services;

public class LaunchService : ILaunchService
{
    /// <summary>
    /// Reads incoming tokens in Initialize and creates new ones in CreateDebugToken.
    /// </summary>
    private readonly ILaunchTokenService _launchTokenService;
    /// <summary>
    /// Holds the current tenant context. Initialize reads it to compare bindings and then replaces
    /// it; GetCurrent only reads it.
    /// </summary>
    private readonly ITenantContextAccessor _tenantContextAccessor;
    /// <summary>
    /// Resolves .accdb sources to a file path and decides which effective database names are
    /// allowed.
    /// </summary>
    private readonly IDatabaseAccessPolicy _databaseAccessPolicy;

    public LaunchService(
        ILaunchTokenService launchTokenService,
        ITenantContextAccessor tenantContextAccessor,
        IDatabaseAccessPolicy databaseAccessPolicy)
    {
        _launchTokenService = launchTokenService;
        _tenantContextAccessor = tenantContextAccessor;
        _databaseAccessPolicy = databaseAccessPolicy;
    }

    public LaunchContextResponse Initialize(LaunchInitializeRequest request)
    {
        // A null, empty or whitespace-only token fails before the token service is called.
        if (string.IsNullOrWhiteSpace(request.Token))
        {
            throw new InvalidOperationException("Launch token is required.");
        }

        // When reading fails, the token service's own error text becomes the exception message.
        if (!_launchTokenService.TryRead(request.Token, out var payload, out var readError))
        {
            throw new InvalidOperationException(readError);
        }

        // A null name is treated as empty and surrounding whitespace is removed, so
        // SourceIdentifier is stored trimmed.
        var databaseSource = (payload.DatabaseName ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(databaseSource))
        {
            throw new InvalidOperationException("Database name is missing in launch token.");
        }

        // The extension alone chooses the mode, ignoring case: "Shop.ACCDB" is offline, and any
        // other non-empty name is used directly as an online database name.
        var isOfflineSource = databaseSource.EndsWith(".accdb", StringComparison.OrdinalIgnoreCase);
        string effectiveDatabaseName;
        var accessPath = string.Empty;

        if (isOfflineSource)
        {
            // accessPath is filled in only here. In online mode it stays empty, which is the value
            // the binding comparison and the stored AccdbPath see.
            if (!_databaseAccessPolicy.TryResolveOfflineAccdbPath(databaseSource, out accessPath, out var accessError))
            {
                throw new InvalidOperationException(accessError);
            }

            // The offline database name comes from the resolved file rather than the token, so a
            // path ending in Shop.accdb gives Shop.
            effectiveDatabaseName = Path.GetFileNameWithoutExtension(accessPath).Trim();
            if (string.IsNullOrWhiteSpace(effectiveDatabaseName))
            {
                throw new InvalidOperationException("Unable to derive offline SQL database name from ACCDB file.");
            }
        }
        else
        {
            effectiveDatabaseName = databaseSource;
        }

        // Both modes pass through this check; in offline mode it sees the derived name, not the
        // file name.
        if (!_databaseAccessPolicy.IsAllowed(effectiveDatabaseName))
        {
            throw new InvalidOperationException("Requested database is not allowed for this environment.");
        }

        // This read happens before SetCurrent below, so it holds the previously launched context,
        // or null on the first launch.
        var existingContext = _tenantContextAccessor.GetCurrent();
        // Matches only when the previous context was offline with the same database name and
        // .accdb path, ignoring case. Relaunching the same file therefore keeps its sync progress.
        var hasSameOfflineBinding = existingContext is not null &&
                                 string.Equals(existingContext.DataMode, "offline", StringComparison.OrdinalIgnoreCase) &&
                                 string.Equals(existingContext.DatabaseName, effectiveDatabaseName, StringComparison.OrdinalIgnoreCase) &&
                                 string.Equals(existingContext.AccdbPath, accessPath, StringComparison.OrdinalIgnoreCase);

        // Defaults for a fresh binding: offline starts as pending with zero counts and durations,
        // and online is marked not applicable.
        var offlineSyncStatus = isOfflineSource ? "pending" : "not-applicable";
        DateTime? offlineSyncedAtUtc = null;
        var offlineSyncedTableCount = 0;
        var offlineSyncMessage = isOfflineSource
            ? "Offline synchronization pending."
            : "Online mode active. Offline synchronization is not required.";
        var needsCompactRepair = false;
        var offlineSyncDurationMs = 0L;
        var offlineSyncRowsInserted = 0;
        var offlineSyncRowsUpdated = 0;
        var offlineSyncRowsDeleted = 0;

        // Both conditions are needed so that an online launch always gets the defaults. A blank
        // previous message is replaced with a restored-state text rather than copied.
        if (isOfflineSource && hasSameOfflineBinding)
        {
            offlineSyncStatus = existingContext!.OfflineSyncStatus;
            offlineSyncedAtUtc = existingContext.OfflineSyncedAtUtc;
            offlineSyncedTableCount = existingContext.OfflineSyncedTableCount;
            offlineSyncMessage = string.IsNullOrWhiteSpace(existingContext.OfflineSyncMessage)
                ? "Offline synchronization state restored from active context."
                : existingContext.OfflineSyncMessage;
            needsCompactRepair = existingContext.NeedsCompactRepair;
            offlineSyncDurationMs = existingContext.OfflineSyncDurationMs;
            offlineSyncRowsInserted = existingContext.OfflineSyncRowsInserted;
            offlineSyncRowsUpdated = existingContext.OfflineSyncRowsUpdated;
            offlineSyncRowsDeleted = existingContext.OfflineSyncRowsDeleted;
        }

        // IssuedAtUtc is always the time of this call, while ExpiresAtUtc is copied from the token
        // payload. A blank display name falls back to the effective database name.
        var normalized = new TenantContext
        {
            DatabaseName = effectiveDatabaseName,
            DisplayName = string.IsNullOrWhiteSpace(payload.DisplayName)
                ? effectiveDatabaseName
                : payload.DisplayName.Trim(),
            IssuedAtUtc = DateTime.UtcNow,
            ExpiresAtUtc = payload.ExpiresAtUtc,
            DataMode = isOfflineSource ? "offline" : "online",
            SourceIdentifier = databaseSource,
            AccdbPath = accessPath,
            OfflineSyncStatus = offlineSyncStatus,
            OfflineSyncedAtUtc = offlineSyncedAtUtc,
            OfflineSyncedTableCount = offlineSyncedTableCount,
            OfflineSyncMessage = offlineSyncMessage,
            NeedsCompactRepair = needsCompactRepair,
            OfflineSyncDurationMs = offlineSyncDurationMs,
            OfflineSyncRowsInserted = offlineSyncRowsInserted,
            OfflineSyncRowsUpdated = offlineSyncRowsUpdated,
            OfflineSyncRowsDeleted = offlineSyncRowsDeleted
        };

        // Replaces the current context for later calls, including GetCurrent and the next
        // Initialize's binding comparison.
        _tenantContextAccessor.SetCurrent(normalized);

        // The response copies the stored context field by field but leaves out AccdbPath.
        return new LaunchContextResponse
        {
            DatabaseName = normalized.DatabaseName,
            DisplayName = normalized.DisplayName,
            IssuedAtUtc = normalized.IssuedAtUtc,
            ExpiresAtUtc = normalized.ExpiresAtUtc,
            DataMode = normalized.DataMode,
            SourceIdentifier = normalized.SourceIdentifier,
            OfflineSyncStatus = normalized.OfflineSyncStatus,
            OfflineSyncedAtUtc = normalized.OfflineSyncedAtUtc,
            OfflineSyncedTableCount = normalized.OfflineSyncedTableCount,
            OfflineSyncMessage = normalized.OfflineSyncMessage,
            NeedsCompactRepair = normalized.NeedsCompactRepair,
            OfflineSyncDurationMs = normalized.OfflineSyncDurationMs,
            OfflineSyncRowsInserted = normalized.OfflineSyncRowsInserted,
            OfflineSyncRowsUpdated = normalized.OfflineSyncRowsUpdated,
            OfflineSyncRowsDeleted = normalized.OfflineSyncRowsDeleted
        };
    }

    /// <summary>
    /// Returns null when no context has been set. Otherwise it returns the same projection
    /// Initialize produces, again without AccdbPath.
    /// </summary>
    public LaunchContextResponse? GetCurrent()
    {
        var context = _tenantContextAccessor.GetCurrent();
        if (context is null)
        {
            return null;
        }

        return new LaunchContextResponse
        {
            DatabaseName = context.DatabaseName,
            DisplayName = context.DisplayName,
            IssuedAtUtc = context.IssuedAtUtc,
            ExpiresAtUtc = context.ExpiresAtUtc,
            DataMode = context.DataMode,
            SourceIdentifier = context.SourceIdentifier,
            OfflineSyncStatus = context.OfflineSyncStatus,
            OfflineSyncedAtUtc = context.OfflineSyncedAtUtc,
            OfflineSyncedTableCount = context.OfflineSyncedTableCount,
            OfflineSyncMessage = context.OfflineSyncMessage,
            NeedsCompactRepair = context.NeedsCompactRepair,
            OfflineSyncDurationMs = context.OfflineSyncDurationMs,
            OfflineSyncRowsInserted = context.OfflineSyncRowsInserted,
            OfflineSyncRowsUpdated = context.OfflineSyncRowsUpdated,
            OfflineSyncRowsDeleted = context.OfflineSyncRowsDeleted
        };
    }

    /// <summary>
    /// Builds a payload with a fresh 32-hex-digit nonce and hands it to the token service. A
    /// lifetime of 0 or less becomes 5 minutes, so -1 expires five minutes from now.
    /// </summary>
    public string CreateDebugToken(string databaseName, string displayName, int minutesToLive)
    {
        var payload = new LaunchPayload
        {
            DatabaseName = databaseName,
            DisplayName = displayName,
            ExpiresAtUtc = DateTime.UtcNow.AddMinutes(minutesToLive <= 0 ? 5 : minutesToLive),
            Nonce = Guid.NewGuid().ToString("N")
        };

        return _launchTokenService.Create(payload);
    }
}
