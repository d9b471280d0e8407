/*
 * Holds the settings for one tenant: which database, data mode and source apply, when the context
 * was issued and when it expires, and the outcome of an offline sync, including table and row
 * counts, duration, status and message. Defaults describe online mode with sync status
 * "not-applicable", no sync time and zero counts.
 */
namespace PmsAdvanceOnline.Application.Models;

public class TenantContext
{
    public string DatabaseName { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string DataMode { get; set; } = "online";
    public string SourceIdentifier { get; set; } = string.Empty;
    public string AccdbPath { get; set; } = string.Empty;
    public DateTime IssuedAtUtc { get; set; }
    public DateTime ExpiresAtUtc { get; set; }
    public DateTime? OfflineSyncedAtUtc { get; set; }
    public int OfflineSyncedTableCount { get; set; }
    public bool NeedsCompactRepair { get; set; }
    public long OfflineSyncDurationMs { get; set; }
    public int OfflineSyncRowsInserted { get; set; }
    public int OfflineSyncRowsUpdated { get; set; }
    public int OfflineSyncRowsDeleted { get; set; }
    public string OfflineSyncStatus { get; set; } = "not-applicable";
    public string OfflineSyncMessage { get; set; } = string.Empty;
}
