/*
 * Private data shapes for the sync service: SQL column metadata, source-to-target column maps, a
 * set of existing keys with their row values, and two summaries of a finished sync. Every type
 * except ExistingKeySnapshot is a record, so it compares by value.
 */
namespace PmsAdvanceOnline.Api.Services;

public partial class OfflineDatabaseSyncService : IOfflineDatabaseSyncService
{
    private sealed partial record AccessColumnDefinition;

    private sealed record SqlColumnMetadata(
        string Name,
        string DataType,
        bool IsNullable,
        bool IsIdentity,
        bool IsPrimaryKey,
        int? MaxLength,
        byte? Precision,
        int? Scale);

    private sealed record ColumnMap(string Source, string Target, string TargetSqlType);

    private sealed class ExistingKeySnapshot
    {
        /// <summary>
        /// All three collections use ordinal comparison, so keys match by exact characters and "a1"
        /// and "A1" are separate entries.
        /// </summary>
        public HashSet<string> Keys { get; } = new(StringComparer.Ordinal);

        public HashSet<string> SourceSeen { get; } = new(StringComparer.Ordinal);

        public Dictionary<string, object[]> RowValuesByKey { get; } = new(StringComparer.Ordinal);
    }

    private sealed record CompletedSyncSnapshot(
        DateTime CompletedAtUtc,
        int TablesSynchronized,
        long DurationMs,
        int RowsInserted,
        int RowsUpdated,
        int RowsDeleted,
        string Message);

    /// <summary>
    /// Carries the same counts as CompletedSyncSnapshot, with a source-changed flag in place of the
    /// message.
    /// </summary>
    private sealed record OfflineSyncStateSnapshot(
        DateTime CompletedAtUtc,
        int TablesSynchronized,
        long DurationMs,
        int RowsInserted,
        int RowsUpdated,
        int RowsDeleted,
        bool SourceChangedSinceLastSync);
}
