using System.Collections.Concurrent;

namespace PmsAdvanceOnline.Api.Services;

/// <summary>
/// Keeps the progress of every sync job in memory, keyed by job id. Registered as a singleton so
/// the request that starts a job and the requests that poll it see the same snapshots.
/// </summary>
public class OfflineSyncProgressTracker : IOfflineSyncProgressTracker
{
    private const string InProgressStatus = "in-progress";
    private const string CompletedStatus = "completed";
    private const string FailedStatus = "failed";

    private readonly ConcurrentDictionary<string, OfflineSyncProgressSnapshot> _jobs = new(StringComparer.Ordinal);

    public OfflineSyncProgressSnapshot StartJob(string databaseName, string sourceIdentifier, int totalTables)
    {
        var snapshot = new OfflineSyncProgressSnapshot
        {
            SyncJobId = Guid.NewGuid().ToString("N"),
            DatabaseName = databaseName,
            SourceIdentifier = sourceIdentifier,
            Status = InProgressStatus,
            Message = "Offline synchronization started.",
            TotalTables = totalTables,
            StartedAtUtc = DateTime.UtcNow
        };

        _jobs[snapshot.SyncJobId] = snapshot;
        return snapshot;
    }

    public OfflineSyncProgressSnapshot ReportPreparing(string syncJobId, int totalTables, string message)
    {
        return Update(syncJobId, snapshot => snapshot with
        {
            Status = InProgressStatus,
            TotalTables = totalTables,
            Message = message
        });
    }

    public OfflineSyncProgressSnapshot ReportTableStarted(string syncJobId, string tableName, int tableNumber, int totalTables, string message)
    {
        // Table numbers start at 1, so the tables before the current one count as completed.
        return Update(syncJobId, snapshot => snapshot with
        {
            Status = InProgressStatus,
            CurrentTable = tableName,
            CompletedTables = Math.Max(0, tableNumber - 1),
            TotalTables = totalTables,
            Message = message
        });
    }

    public OfflineSyncProgressSnapshot ReportRows(string syncJobId, int tableInserted, int tableUpdated, int tableDeleted)
    {
        // Counts arrive per table and are added to the job totals.
        return Update(syncJobId, snapshot => snapshot with
        {
            RowsInserted = snapshot.RowsInserted + tableInserted,
            RowsUpdated = snapshot.RowsUpdated + tableUpdated,
            RowsDeleted = snapshot.RowsDeleted + tableDeleted
        });
    }

    public OfflineSyncProgressSnapshot CompleteJob(string syncJobId, int tablesSynchronized, long durationMs, string message)
    {
        return Update(syncJobId, snapshot => snapshot with
        {
            Status = CompletedStatus,
            CurrentTable = string.Empty,
            CompletedTables = tablesSynchronized,
            DurationMs = durationMs,
            Message = message,
            NeedsCompactRepair = false,
            CompletedAtUtc = DateTime.UtcNow
        });
    }

    public OfflineSyncProgressSnapshot FailJob(string syncJobId, string message, bool needsCompactRepair = false)
    {
        return Update(syncJobId, snapshot =>
        {
            var failedAtUtc = DateTime.UtcNow;
            return snapshot with
            {
                Status = FailedStatus,
                CurrentTable = string.Empty,
                Message = message,
                NeedsCompactRepair = needsCompactRepair,
                DurationMs = (long)(failedAtUtc - snapshot.StartedAtUtc).TotalMilliseconds,
                CompletedAtUtc = failedAtUtc
            };
        });
    }

    public OfflineSyncProgressSnapshot? GetSnapshot(string syncJobId)
    {
        return _jobs.TryGetValue(syncJobId, out var snapshot) ? snapshot : null;
    }

    private OfflineSyncProgressSnapshot Update(
        string syncJobId,
        Func<OfflineSyncProgressSnapshot, OfflineSyncProgressSnapshot> update)
    {
        // A job that has already completed or failed keeps its final snapshot. The sync service
        // reports the failure itself and the caller's catch block reports it again, so the first
        // report, with its repair hint, is the one kept.
        return _jobs.AddOrUpdate(
            syncJobId,
            id => update(new OfflineSyncProgressSnapshot
            {
                SyncJobId = id,
                Status = InProgressStatus,
                StartedAtUtc = DateTime.UtcNow
            }),
            (_, current) => current.Status is CompletedStatus or FailedStatus ? current : update(current));
    }
}
