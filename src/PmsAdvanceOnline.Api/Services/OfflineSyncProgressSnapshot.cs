namespace PmsAdvanceOnline.Api.Services;

/// <summary>
/// Progress of one background offline sync job, as returned by the sync status endpoint. Status
/// is "in-progress" until the job ends as "completed" or "failed". Snapshots are immutable; the
/// tracker replaces them with updated copies.
/// </summary>
public sealed record OfflineSyncProgressSnapshot
{
    public string SyncJobId { get; init; } = string.Empty;
    public string DatabaseName { get; init; } = string.Empty;
    public string SourceIdentifier { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public string Message { get; init; } = string.Empty;
    public string CurrentTable { get; init; } = string.Empty;
    public int TotalTables { get; init; }
    public int CompletedTables { get; init; }
    public int RowsInserted { get; init; }
    public int RowsUpdated { get; init; }
    public int RowsDeleted { get; init; }
    public long DurationMs { get; init; }
    public bool NeedsCompactRepair { get; init; }
    public DateTime StartedAtUtc { get; init; }
    /// <summary>
    /// Null while the job is running; set when it completes or fails.
    /// </summary>
    public DateTime? CompletedAtUtc { get; init; }
}
