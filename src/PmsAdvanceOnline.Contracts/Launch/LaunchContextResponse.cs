/*
 * Combines the tenant's launch details, the state of its offline sync job and its profile photo
 * into one response.
 */
namespace PmsAdvanceOnline.Contracts.Launch;

/// <summary>
/// The current tenant launch context, with its offline sync state and profile photo.
/// </summary>
public class LaunchContextResponse
{
    public string DatabaseName { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public DateTime IssuedAtUtc { get; set; }
    public DateTime ExpiresAtUtc { get; set; }
    public string DataMode { get; set; } = string.Empty;
    public string SourceIdentifier { get; set; } = string.Empty;
    public string? CompanyName { get; set; }
    /// <summary>
    /// These sync fields match the job id, status, message, repair flag, duration and row counts
    /// kept in OfflineSyncProgressSnapshot, flattened here under an OfflineSync prefix.
    /// </summary>
    public string OfflineSyncJobId { get; set; } = string.Empty;
    public string OfflineSyncStatus { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, unlike IssuedAtUtc and ExpiresAtUtc, so it can be left unset.
    /// </summary>
    public DateTime? OfflineSyncedAtUtc { get; set; }
    public int OfflineSyncedTableCount { get; set; }
    public string OfflineSyncMessage { get; set; } = string.Empty;
    public bool NeedsCompactRepair { get; set; }
    public long OfflineSyncDurationMs { get; set; }
    public int OfflineSyncRowsInserted { get; set; }
    public int OfflineSyncRowsUpdated { get; set; }
    public int OfflineSyncRowsDeleted { get; set; }
    public bool HasProfilePhoto { get; set; }
    public string ProfilePhotoUrl { get; set; } = string.Empty;
}
