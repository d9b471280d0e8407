/*
 * Records offline sync jobs by id from start, through per-table progress and row counts, to
 * completion or failure, returning a snapshot for each update. GetSnapshot may return null, which
 * the status endpoint answers with 404.
 */
namespace PmsAdvanceOnline.Api.Services;

public interface IOfflineSyncProgressTracker
{
    OfflineSyncProgressSnapshot StartJob(string databaseName, string sourceIdentifier, int totalTables);
    OfflineSyncProgressSnapshot ReportPreparing(string syncJobId, int totalTables, string message);
    OfflineSyncProgressSnapshot ReportTableStarted(string syncJobId, string tableName, int tableNumber, int totalTables, string message);
    OfflineSyncProgressSnapshot ReportRows(string syncJobId, int tableInserted, int tableUpdated, int tableDeleted);
    OfflineSyncProgressSnapshot CompleteJob(string syncJobId, int tablesSynchronized, long durationMs, string message);
    /// <summary>
    /// needsCompactRepair defaults to false, and the controller's failure path relies on that
    /// default.
    /// </summary>
    OfflineSyncProgressSnapshot FailJob(string syncJobId, string message, bool needsCompactRepair = false);
    OfflineSyncProgressSnapshot? GetSnapshot(string syncJobId);
}
