namespace PmsAdvanceOnline.Api.Services;

/// <summary>
/// Outcome of one offline sync call. Status is "completed", "pending", "failed" or
/// "not-applicable".
/// </summary>
public class OfflineSyncResult
{
    public string DatabaseName { get; set; } = string.Empty;
    public string DataMode { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public DateTime StartedAtUtc { get; set; }
    public DateTime CompletedAtUtc { get; set; }
    public long DurationMs { get; set; }
    public int TablesSynchronized { get; set; }
    public int RowsInserted { get; set; }
    public int RowsUpdated { get; set; }
    public int RowsDeleted { get; set; }
}
