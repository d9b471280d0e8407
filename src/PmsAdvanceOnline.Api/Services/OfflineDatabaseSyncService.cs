/*
 * Copies tables from a tenant's Access ACCDB file into a SQL Server database for tenants whose
 * data mode is offline, and reports progress on the tenant object, an optional progress tracker
 * and the returned result. The public entry points resolve the tenant, return a not-applicable
 * result for online tenants, and hand off to one internal routine. That routine serializes work
 * per database-and-file pair with a process-wide semaphore and prepares the SQL database and
 * schema. It then syncs each selected table inside one SQL transaction, either by primary-key
 * upsert with optional deletion or by deleting and reinserting every row. Success commits, records
 * status and caches a snapshot; any failure marks the tenant failed, may recommend Compact and
 * Repair, and rethrows as InvalidOperationException.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using PmsAdvanceOnline.Api.Options;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Application.Models;
using PmsAdvanceOnline.Persistence.Configuration;

namespace PmsAdvanceOnline.Api.Services;

public partial class OfflineDatabaseSyncService : IOfflineDatabaseSyncService
{
    private const string OfflineSyncStateTableName = "__PmsAdvanceOfflineSyncState";
    private static readonly string[] AccessProviders =
    [
        "Microsoft.ACE.OLEDB.16.0",
        "Microsoft.ACE.OLEDB.12.0",
        "Microsoft.Jet.OLEDB.4.0"
    ];
    /// <summary>
    /// Lower-case fragments matched as substrings against every lower-cased message in an exception
    /// chain; any hit adds the Compact and Repair advice to the failure message and sets
    /// NeedsCompactRepair on the tenant.
    /// </summary>
    private static readonly string[] CompactRepairIndicators =
    [
        "compact and repair",
        "corrupted",
        "file is damaged",
        "database is in read-only mode",
        "microsoft jet database engine cannot open the file",
        "not a valid database",
        "current index is read-only",
        "the microsoft access database engine could not find the object"
    ];
    /// <summary>
    /// These bounds match the range of SQL Server's datetime type, to the second. Both use
    /// Unspecified kind, so they compare as plain calendar values.
    /// </summary>
    private static readonly DateTime SqlDateTimeMinValue = new(1753, 1, 1, 0, 0, 0, DateTimeKind.Unspecified);
    private static readonly DateTime SqlDateTimeMaxValue = new(9999, 12, 31, 23, 59, 59, DateTimeKind.Unspecified);
    /// <summary>
    /// Static, so every instance of the service in the process shares one gate per key. The
    /// comparer is case-insensitive, so keys that differ only in letter case share a semaphore.
    /// </summary>
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> SyncLocks = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Process-wide store of completed sync results, filled after each successful commit; keys are
    /// compared case-insensitively like the lock keys.
    /// </summary>
    private static readonly ConcurrentDictionary<string, CompletedSyncSnapshot> CompletedSyncSnapshots = new(StringComparer.OrdinalIgnoreCase);

    private readonly ITenantContextAccessor _tenantContextAccessor;
    /// <summary>
    /// Read through .Value at each use, so SyncOnLaunch, CommandTimeoutSeconds and
    /// DeleteMissingRows are taken as they stand when each sync step runs.
    /// </summary>
    private readonly IOptions<OfflineRuntimeOptions> _offlineOptions;
    private readonly IOptions<SqlServerOptions> _sqlOptions;
    private readonly IWebHostEnvironment _environment;
    private readonly ILogger<OfflineDatabaseSyncService> _logger;
    private readonly IOfflineSyncProgressTracker _progressTracker;

    public OfflineDatabaseSyncService(
        ITenantContextAccessor tenantContextAccessor,
        IOptions<OfflineRuntimeOptions> offlineOptions,
        IOptions<SqlServerOptions> sqlOptions,
        IWebHostEnvironment environment,
        ILogger<OfflineDatabaseSyncService> logger,
        IOfflineSyncProgressTracker progressTracker)
    {
        _tenantContextAccessor = tenantContextAccessor;
        _offlineOptions = offlineOptions;
        _sqlOptions = sqlOptions;
        _environment = environment;
        _logger = logger;
        _progressTracker = progressTracker;
    }

    /// <summary>
    /// Launch path: online tenants are skipped, and a disabled launch sync only records "pending".
    /// A reusable earlier result is returned as is. Only when none of these applies does a full
    /// sync run with reason "launch" and no progress job.
    /// </summary>
    public async Task<OfflineSyncResult> EnsureOfflineTenantReadyAsync(CancellationToken cancellationToken)
    {
        var tenant = GetRequiredTenant();
        if (!IsOffline(tenant))
        {
            return CreateNotApplicableResult(tenant, "Tenant is using online mode. Offline sync was skipped.");
        }

        if (!_offlineOptions.Value.SyncOnLaunch)
        {
            // Keeps every earlier statistic on the tenant but replaces status and message.
            // needsCompactRepair is left at its default, so any earlier repair flag is cleared.
            SetTenantSyncStatus(
                tenant,
                status: "pending",
                syncedAtUtc: tenant.OfflineSyncedAtUtc,
                tableCount: tenant.OfflineSyncedTableCount,
                message: "Offline launch sync is disabled in configuration.",
                durationMs: tenant.OfflineSyncDurationMs,
                rowsInserted: tenant.OfflineSyncRowsInserted,
                rowsUpdated: tenant.OfflineSyncRowsUpdated,
                rowsDeleted: tenant.OfflineSyncRowsDeleted);
            var skipAt = DateTime.UtcNow;
            // Start and end share one timestamp, so the duration is zero. The table count is the
            // previous sync's count, and the row counters stay at their defaults.
            return new OfflineSyncResult
            {
                DatabaseName = tenant.DatabaseName,
                DataMode = tenant.DataMode,
                Status = "pending",
                Message = "Offline launch sync is disabled in configuration.",
                StartedAtUtc = skipAt,
                CompletedAtUtc = skipAt,
                DurationMs = 0,
                TablesSynchronized = tenant.OfflineSyncedTableCount
            };
        }

        // A non-null result means an earlier launch sync can stand in for this one, so no database
        // work is done.
        var reusableResult = await TryReuseLaunchSyncAsync(tenant, cancellationToken);
        if (reusableResult is not null)
        {
            return reusableResult;
        }

        return await ExecuteSyncInternalAsync(tenant, reason: "launch", syncJobId: string.Empty, cancellationToken);
    }

    /// <summary>
    /// Gives callers the reuse check alone, without starting a sync; online tenants always get
    /// null.
    /// </summary>
    public async Task<OfflineSyncResult?> TryGetReusableOfflineSyncResultAsync(CancellationToken cancellationToken)
    {
        var tenant = GetRequiredTenant();
        if (!IsOffline(tenant))
        {
            return null;
        }

        return await TryReuseLaunchSyncAsync(tenant, cancellationToken);
    }

    /// <summary>
    /// Manual resync of the tenant from the accessor. The empty job id keeps every progress-tracker
    /// call in the sync routine from running.
    /// </summary>
    public async Task<OfflineSyncResult> SyncCurrentOfflineTenantAsync(CancellationToken cancellationToken)
    {
        var tenant = GetRequiredTenant();
        return IsOffline(tenant)
            ? await ExecuteSyncInternalAsync(tenant, reason: "manual", syncJobId: string.Empty, cancellationToken)
            : CreateNotApplicableResult(tenant, "Tenant is using online mode. Offline sync was skipped.");
    }

    /// <summary>
    /// Takes the tenant directly instead of from the accessor and passes a job id, so this is the
    /// only entry point that reports progress. It is labelled "launch".
    /// </summary>
    public async Task<OfflineSyncResult> SyncOfflineTenantAsync(
        TenantContext tenant,
        string syncJobId,
        CancellationToken cancellationToken)
    {
        return IsOffline(tenant)
            ? await ExecuteSyncInternalAsync(tenant, reason: "launch", syncJobId, cancellationToken)
            : CreateNotApplicableResult(tenant, "Tenant is using online mode. Offline sync was skipped.");
    }

    private async Task<OfflineSyncResult> ExecuteSyncInternalAsync(
        TenantContext tenant,
        string reason,
        string syncJobId,
        CancellationToken cancellationToken)
    {
        // Captured before waiting on the gate, so the reported duration includes any time spent
        // waiting behind another sync of the same pair.
        var startUtc = DateTime.UtcNow;
        // Key example: database "Pms1" with file "C:\data\a.accdb" gives "Pms1|C:\data\a.accdb".
        // Two tenants differing in either part can sync at the same time.
        var syncGateKey = $"{tenant.DatabaseName}|{tenant.AccdbPath}";
        var gate = SyncLocks.GetOrAdd(syncGateKey, _ => new SemaphoreSlim(1, 1));
        // The wait sits before the try, so a cancellation while waiting throws without reaching
        // the finally and never releases a gate it did not take.
        await gate.WaitAsync(cancellationToken);
        try
        {
            // Marks the tenant in-progress while keeping the last completed statistics, so readers
            // still see the previous results during the run.
            SetTenantSyncStatus(
                tenant,
                status: "in-progress",
                syncedAtUtc: tenant.OfflineSyncedAtUtc,
                tableCount: tenant.OfflineSyncedTableCount,
                message: "Preparing offline database synchronization...",
                durationMs: tenant.OfflineSyncDurationMs,
                rowsInserted: tenant.OfflineSyncRowsInserted,
                rowsUpdated: tenant.OfflineSyncRowsUpdated,
                rowsDeleted: tenant.OfflineSyncRowsDeleted);

            // Floor of 30 seconds: a configured 10 becomes 30, while 120 stays 120. The same value
            // is used for every SQL command in the run.
            var timeout = Math.Max(30, _offlineOptions.Value.CommandTimeoutSeconds);
            await using var masterConnection = await OpenOfflineSqlConnectionAsync("master", timeout, cancellationToken);
            // Works through a connection to master because the tenant database may not exist yet.
            // The returned flag later picks the "created and synchronized" wording of the success
            // message.
            var createdDatabase = await EnsureDatabaseExistsAsync(masterConnection, tenant.DatabaseName, timeout, cancellationToken);

            await using var sqlConnection = await OpenOfflineSqlConnectionAsync(tenant.DatabaseName, timeout, cancellationToken);

            await using var accessConnection = await OpenAccessConnectionAsync(tenant.AccdbPath, cancellationToken);
            // An ACCDB with no user tables throws here. The catch below turns it into a failed
            // status, like any other error.
            var sourceTables = GetAccessTables(accessConnection);
            if (sourceTables.Count == 0)
            {
                throw new InvalidOperationException("No user tables were found in ACCDB file.");
            }

            // Narrows the ACCDB tables to those chosen for sync; an empty selection is also
            // treated as a failure.
            var tablesToSync = GetTablesToSync(sourceTables);
            if (tablesToSync.Count == 0)
            {
                throw new InvalidOperationException("No tables selected for offline synchronization.");
            }

            if (!string.IsNullOrWhiteSpace(syncJobId))
            {
                _progressTracker.ReportPreparing(
                    syncJobId,
                    tablesToSync.Count,
                    $"Preparing to synchronize {tablesToSync.Count} table(s) from ACCDB to SQL Server...");
            }

            // This schema and primary-key preparation runs before the transaction below begins, so
            // the transaction's rollback does not undo it.
            var targetTables = await EnsureSqlSchemaReadyAsync(sqlConnection, tenant.DatabaseName, tablesToSync, timeout, cancellationToken);

            await EnsureSchemaForSyncTablesAsync(
                sqlConnection,
                accessConnection,
                sourceTables,
                tablesToSync,
                timeout,
                cancellationToken);

            await EnsurePrimaryKeysForSyncTablesAsync(
                sqlConnection,
                accessConnection,
                sourceTables,
                tablesToSync,
                timeout,
                cancellationToken);

            // Re-reads the SQL table list after the schema and key steps, so the lookups in the
            // loop see any table those steps produced.
            targetTables = await GetSqlTablesAsync(sqlConnection, cancellationToken);

            // One transaction covers the row changes for all tables. Either every table's changes
            // commit together or none do.
            var transaction = (SqlTransaction)await sqlConnection.BeginTransactionAsync(cancellationToken);

            try
            {
                // Per-run totals; the per-table counters further down feed only the progress
                // tracker.
                var syncedTables = 0;
                var rowsInserted = 0;
                var rowsUpdated = 0;
                var rowsDeleted = 0;
                var missingSourceTables = new List<string>();
                var missingTargetTables = new List<string>();
                var missingPrimaryKeyTables = new List<string>();
                var missingSourcePrimaryKeyTables = new List<string>();
                var noColumnMatchTables = new List<string>();
                var missingTargetColumnsByTable = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

                foreach (var tableToSync in tablesToSync)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Position shown to the progress tracker. Example: after two synced tables and
                    // one missing from the ACCDB, the next table is reported as number 4.
                    var currentTableNumber = syncedTables + missingSourceTables.Count + missingTargetTables.Count + noColumnMatchTables.Count + 1;
                    if (!string.IsNullOrWhiteSpace(syncJobId))
                    {
                        _progressTracker.ReportTableStarted(
                            syncJobId,
                            tableToSync,
                            currentTableNumber,
                            tablesToSync.Count,
                            $"Synchronizing table '{tableToSync}'...");
                    }
                    // Looks up the configured name in the ACCDB table list and yields the name as
                    // stored there, which the Access queries below then use.
                    if (!TryResolveName(sourceTables, tableToSync, out var sourceTableName))
                    {
                        _logger.LogWarning(
                            "Offline sync skipped source table '{TableName}' because it was not found in ACCDB.",
                            tableToSync);
                        missingSourceTables.Add(tableToSync);
                        continue;
                    }

                    if (!TryResolveName(targetTables, tableToSync, out var targetTableName))
                    {
                        _logger.LogWarning(
                            "Offline sync skipped target table '{TableName}' because it was not found in SQL.",
                            tableToSync);
                        missingTargetTables.Add(tableToSync);
                        continue;
                    }

                    var sourceColumnDefinitions = GetAccessColumnDefinitions(accessConnection, sourceTableName);
                    if (sourceColumnDefinitions.Count == 0)
                    {
                        _logger.LogWarning(
                            "Offline sync skipped table '{TableName}' because no source columns were found.",
                            tableToSync);
                        noColumnMatchTables.Add(tableToSync);
                        continue;
                    }

                    // Column lookups pass the open transaction, because SqlClient requires every
                    // command on a connection with a pending transaction to be enlisted in it.
                    var sourceColumns = sourceColumnDefinitions.Select(column => column.Name).ToList();
                    var targetColumns = await GetSqlColumnsAsync(sqlConnection, transaction, targetTableName, cancellationToken);
                    var targetColumnTypes = await GetSqlColumnTypeMapAsync(sqlConnection, transaction, targetTableName, cancellationToken);
                    var targetColumnMetadata = await GetSqlColumnMetadataAsync(sqlConnection, transaction, targetTableName, cancellationToken);
                    var missingTargetColumns = GetMissingTargetColumnsInSource(sourceColumns, targetColumns);
                    // Built from the source and target column names plus target types. An empty
                    // result means no column can be copied, so the table is skipped.
                    var columnMaps = BuildColumnMaps(sourceColumns, targetColumns, targetColumnTypes);
                    if (columnMaps.Count == 0)
                    {
                        _logger.LogWarning(
                            "Offline sync skipped table '{TableName}' because no matching columns were found.",
                            tableToSync);
                        noColumnMatchTables.Add(tableToSync);
                        continue;
                    }

                    var identityColumns = await GetSqlIdentityColumnsAsync(sqlConnection, transaction, targetTableName, cancellationToken);
                    // Identity columns are removed from the mappings, so the rows read below never
                    // carry values for them. A table whose mapped columns are all identity is
                    // skipped without being added to any skip list.
                    var nonIdentityColumnMaps = ExcludeIdentityColumnsForSync(columnMaps, identityColumns);
                    if (nonIdentityColumnMaps.Count == 0)
                    {
                        _logger.LogWarning(
                            "Offline sync skipped table '{TableName}' because mapped columns were identity-only and cannot be inserted from source.",
                            tableToSync);
                        continue;
                    }

                    // Reads the source rows once, limited to the mapped non-identity columns; both
                    // sync strategies below use this same table.
                    var sourceRows = LoadAccessRows(accessConnection, sourceTableName, nonIdentityColumnMaps);
                    // A separate list is handed to EnsureRequiredColumnValuesAsync, and the
                    // required-column check below reads this list, so any target present in it by
                    // then counts as supplied.
                    var syncColumnMaps = nonIdentityColumnMaps.ToList();

                    // The returned set names target columns whose values were produced rather than
                    // read from the ACCDB. It decides below whether primary-key matching can be
                    // used.
                    var autoGeneratedColumns = await EnsureRequiredColumnValuesAsync(
                        sqlConnection,
                        transaction,
                        targetTableName,
                        syncColumnMaps,
                        sourceRows,
                        targetColumnMetadata,
                        timeout,
                        cancellationToken);

                    // Target columns absent from the ACCDB block the table only when nothing
                    // supplies them, the column is NOT NULL, and it is not an identity column.
                    // Nullable or identity gaps are left to SQL Server.
                    var missingRequiredTargetColumns = missingTargetColumns
                        .Where(column =>
                            !syncColumnMaps.Any(map => string.Equals(map.Target, column, StringComparison.OrdinalIgnoreCase)) &&
                            targetColumnMetadata.TryGetValue(NormalizeName(column), out var metadata) &&
                            !metadata.IsNullable &&
                            !metadata.IsIdentity)
                        .ToList();

                    if (missingRequiredTargetColumns.Count > 0)
                    {
                        missingTargetColumnsByTable[targetTableName] = missingRequiredTargetColumns;
                        _logger.LogWarning(
                            "Offline sync skipped table '{TableName}' because required target columns are missing from ACCDB: {Columns}.",
                            tableToSync,
                            string.Join(", ", missingRequiredTargetColumns));
                        continue;
                    }

                    var pkColumns = await GetSqlPrimaryKeyColumnsAsync(sqlConnection, transaction, targetTableName, cancellationToken);
                    // Matches each SQL primary-key column to a mapping. Upsert needs one mapping
                    // per key column: a key (A, B) with only A mapped gives 1 of 2, so the table
                    // falls back to full refresh.
                    var pkMaps = ResolvePrimaryKeyMaps(syncColumnMaps, pkColumns);

                    // Key values produced during the run do not identify the same rows from run to
                    // run, so such a table also takes the full-refresh path.
                    var hasAutoGeneratedPrimaryKey = autoGeneratedColumns.Count > 0 && pkColumns.Any(pk => autoGeneratedColumns.Contains(pk));
                    var usePrimaryKeySync = pkColumns.Count > 0 &&
                                            pkMaps.Count == pkColumns.Count &&
                                            !hasAutoGeneratedPrimaryKey;

                    if (!usePrimaryKeySync)
                    {
                        if (pkColumns.Count == 0)
                        {
                            _logger.LogWarning(
                                "Offline sync is using full refresh for table '{TableName}' because SQL primary key was not found.",
                                tableToSync);
                        }
                        else
                        {
                            _logger.LogWarning(
                                "Offline sync is using full refresh for table '{TableName}' because source primary key columns were missing.",
                                tableToSync);
                        }

                        if (hasAutoGeneratedPrimaryKey)
                        {
                            _logger.LogWarning(
                                "Offline sync is using full refresh for table '{TableName}' because one or more required primary key values were auto-generated.",
                                tableToSync);
                        }

                        // Full refresh: every target row is deleted and every source row inserted.
                        // A table with 50 old and 48 source rows therefore reports 50 deleted and
                        // 48 inserted, and never any updates.
                        var bootstrapDeleted = await DeleteAllRowsAsync(sqlConnection, transaction, targetTableName, timeout, cancellationToken);
                        rowsDeleted += bootstrapDeleted;

                        await EnsureRequiredColumnValuesAsync(
                            sqlConnection,
                            transaction,
                            targetTableName,
                            syncColumnMaps,
                            sourceRows,
                            targetColumnMetadata,
                            timeout,
                            cancellationToken);

                        var inserted = await InsertAllRowsAsync(
                            sqlConnection,
                            transaction,
                            targetTableName,
                            syncColumnMaps,
                            targetColumnMetadata,
                            sourceRows,
                            timeout,
                            cancellationToken);
                        rowsInserted += inserted;

                        if (!string.IsNullOrWhiteSpace(syncJobId))
                        {
                            _progressTracker.ReportRows(
                                syncJobId,
                                tableInserted: inserted,
                                tableUpdated: 0,
                                tableDeleted: bootstrapDeleted);
                        }

                        syncedTables++;
                        continue;
                    }

                    // The DeleteMissingRows option is passed here as well as used below. The
                    // result carries the known keys, a set for keys seen in the source, and key
                    // values per existing row.
                    var existingKeys = await LoadExistingKeysAsync(
                        sqlConnection,
                        transaction,
                        targetTableName,
                        pkColumns,
                        _offlineOptions.Value.DeleteMissingRows,
                        cancellationToken);

                    var tableRowsInserted = 0;
                    var tableRowsUpdated = 0;
                    var tableRowsDeleted = 0;

                    foreach (DataRow row in sourceRows.Rows)
                    {
                        // The key is built only from the primary-key mappings, so two source rows
                        // with equal key values are treated as the same row.
                        var key = BuildKeyFromRow(row, pkMaps);
                        existingKeys.SourceSeen.Add(key);

                        // Updates count only when UpdateRowAsync returns true, so the update total
                        // can be lower than the number of matched rows.
                        if (existingKeys.Keys.Contains(key))
                        {
                            var updated = await UpdateRowAsync(
                                sqlConnection,
                                transaction,
                                targetTableName,
                                syncColumnMaps,
                                pkMaps,
                                targetColumnMetadata,
                                row,
                                timeout,
                                cancellationToken);
                            if (updated)
                            {
                                rowsUpdated++;
                                tableRowsUpdated++;
                            }
                        }
                        else
                        {
                            await InsertRowAsync(
                                sqlConnection,
                                transaction,
                                targetTableName,
                                syncColumnMaps,
                                targetColumnMetadata,
                                row,
                                timeout,
                                cancellationToken);
                            rowsInserted++;
                            tableRowsInserted++;
                            // Adding the new key means a later source row with the same key is
                            // sent to UpdateRowAsync instead of being inserted a second time.
                            existingKeys.Keys.Add(key);
                        }
                    }

                    // Removes target rows whose keys were never seen in the source. Inserted keys
                    // are recorded as seen, so rows added in this run are not deleted.
                    if (_offlineOptions.Value.DeleteMissingRows)
                    {
                        foreach (var (key, pkValues) in existingKeys.RowValuesByKey)
                        {
                            if (existingKeys.SourceSeen.Contains(key))
                            {
                                continue;
                            }

                            await DeleteRowByKeyAsync(
                                sqlConnection,
                                transaction,
                                targetTableName,
                                pkColumns,
                                pkValues,
                                timeout,
                                cancellationToken);
                            rowsDeleted++;
                            tableRowsDeleted++;
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(syncJobId))
                    {
                        _progressTracker.ReportRows(
                            syncJobId,
                            tableInserted: tableRowsInserted,
                            tableUpdated: tableRowsUpdated,
                            tableDeleted: tableRowsDeleted);
                    }

                    syncedTables++;
                }

                // When no table synced, the exception leaves without a commit. Disposing the
                // transaction in the finally then rolls back any deletes or inserts already made.
                if (syncedTables == 0)
                {
                    throw new InvalidOperationException(
                        BuildNoSyncDiagnostic(
                            tablesToSync,
                            missingSourceTables,
                            missingTargetTables,
                            missingPrimaryKeyTables,
                            missingSourcePrimaryKeyTables,
                            noColumnMatchTables,
                            missingTargetColumnsByTable));
                }

                // Committed before the status is saved and cached, so a cancellation or failure at
                // this point reports a failed sync with nothing written.
                await transaction.CommitAsync(cancellationToken);

                var completedUtc = DateTime.UtcNow;
                var syncMessage = createdDatabase
                    ? $"Offline database created and synchronized ({reason})."
                    : $"Offline synchronization completed ({reason}).";
                // Cast to long drops fractional milliseconds: 1234.9 ms is stored as 1234.
                var durationMs = (long)(completedUtc - startUtc).TotalMilliseconds;

                SetTenantSyncStatus(
                    tenant,
                    status: "completed",
                    syncedAtUtc: completedUtc,
                    tableCount: syncedTables,
                    message: syncMessage,
                    durationMs: durationMs,
                    rowsInserted: rowsInserted,
                    rowsUpdated: rowsUpdated,
                    rowsDeleted: rowsDeleted);
                // Runs after the commit, so the transaction does not cover it. If it throws, the
                // row data stays committed while the catch reports the run as failed.
                await SaveOfflineSyncStateAsync(
                    sqlConnection,
                    tenant,
                    completedUtc,
                    syncedTables,
                    durationMs,
                    rowsInserted,
                    rowsUpdated,
                    rowsDeleted,
                    syncMessage,
                    timeout,
                    cancellationToken);

                // Stores the snapshot in the static cache only after commit and status save have
                // succeeded.
                CacheCompletedSync(
                    tenant,
                    completedUtc,
                    syncedTables,
                    durationMs,
                    rowsInserted,
                    rowsUpdated,
                    rowsDeleted,
                    syncMessage);

                if (!string.IsNullOrWhiteSpace(syncJobId))
                {
                    _progressTracker.CompleteJob(syncJobId, syncedTables, durationMs, syncMessage);
                }

                return new OfflineSyncResult
                {
                    DatabaseName = tenant.DatabaseName,
                    DataMode = tenant.DataMode,
                    Status = "completed",
                    Message = syncMessage,
                    StartedAtUtc = startUtc,
                    CompletedAtUtc = completedUtc,
                    DurationMs = durationMs,
                    TablesSynchronized = syncedTables,
                    RowsInserted = rowsInserted,
                    RowsUpdated = rowsUpdated,
                    RowsDeleted = rowsDeleted
                };
            }
            finally
            {
                // Disposing a SqlTransaction that was never committed rolls it back, which undoes
                // every row change when any table's work throws.
                await transaction.DisposeAsync();
            }
        }
        catch (Exception ex)
        {
            // Every exception, including cancellation, ends here. The tenant keeps its last
            // successful statistics, and the caller always gets an InvalidOperationException with
            // the original as inner exception.
            var needsRepair = ShouldRecommendCompactRepair(ex);
            var errorMessage = $"Offline synchronization failed: {ex.Message}";
            if (needsRepair)
            {
                // Advice is appended only when a message anywhere in the exception chain matches
                // one of the repair indicators.
                errorMessage += " Recommendation: open this ACCDB in Microsoft Access and run 'Compact and Repair', then retry launch.";
            }

            SetTenantSyncStatus(
                tenant,
                status: "failed",
                syncedAtUtc: tenant.OfflineSyncedAtUtc,
                tableCount: tenant.OfflineSyncedTableCount,
                message: errorMessage,
                durationMs: tenant.OfflineSyncDurationMs,
                rowsInserted: tenant.OfflineSyncRowsInserted,
                rowsUpdated: tenant.OfflineSyncRowsUpdated,
                rowsDeleted: tenant.OfflineSyncRowsDeleted,
                needsCompactRepair: needsRepair);
            _logger.LogError(ex, "Offline sync failed for database {DatabaseName}.", tenant.DatabaseName);

            if (!string.IsNullOrWhiteSpace(syncJobId))
            {
                _progressTracker.FailJob(syncJobId, errorMessage, needsRepair);
            }

            throw new InvalidOperationException(errorMessage, ex);
        }
        finally
        {
            // Runs on success and on failure alike, so the next sync waiting for the same database
            // and file can proceed.
            gate.Release();
        }
    }

    private TenantContext GetRequiredTenant()
    {
        // Every public entry point except SyncOfflineTenantAsync depends on this; with no current
        // tenant they throw before any database work.
        return _tenantContextAccessor.GetCurrent() ?? throw new InvalidOperationException("Tenant context is not initialized.");
    }

    private static bool IsOffline(TenantContext tenant)
    {
        // Case-insensitive, so "Offline" and "OFFLINE" both match. A null data mode counts as
        // online.
        return string.Equals(tenant.DataMode, "offline", StringComparison.OrdinalIgnoreCase);
    }

    private OfflineSyncResult CreateNotApplicableResult(TenantContext tenant, string message)
    {
        var now = DateTime.UtcNow;
        return new OfflineSyncResult
        {
            DatabaseName = tenant.DatabaseName,
            DataMode = tenant.DataMode,
            Status = "not-applicable",
            Message = message,
            StartedAtUtc = now,
            CompletedAtUtc = now,
            DurationMs = 0,
            TablesSynchronized = 0
        };
    }

    /// <summary>
    /// Overwrites every status field on the tenant object. Callers that want to keep the earlier
    /// statistics pass the tenant's own values back in.
    /// </summary>
    private void SetTenantSyncStatus(
        TenantContext tenant,
        string status,
        DateTime? syncedAtUtc,
        int tableCount,
        string message,
        long durationMs,
        int rowsInserted,
        int rowsUpdated,
        int rowsDeleted,
        bool needsCompactRepair = false)
    {
        tenant.OfflineSyncStatus = status;
        tenant.OfflineSyncedAtUtc = syncedAtUtc;
        tenant.OfflineSyncedTableCount = tableCount;
        tenant.OfflineSyncMessage = message;
        // Defaults to false, so every status change except a failure with matching repair
        // indicators clears the flag.
        tenant.NeedsCompactRepair = needsCompactRepair;
        tenant.OfflineSyncDurationMs = durationMs;
        tenant.OfflineSyncRowsInserted = rowsInserted;
        tenant.OfflineSyncRowsUpdated = rowsUpdated;
        tenant.OfflineSyncRowsDeleted = rowsDeleted;

        try
        {
            // The fields above are set directly on the tenant object; an InvalidOperationException
            // from SetCurrent is ignored, so the object keeps the new values even when the
            // accessor rejects it.
            _tenantContextAccessor.SetCurrent(tenant);
        }
        catch (InvalidOperationException)
        {
        }
    }

    private static bool ShouldRecommendCompactRepair(Exception ex)
    {
        foreach (var message in GetExceptionMessages(ex))
        {
            // The indicators are stored in lower case, so lowering each message makes the match
            // case-insensitive; "Run Compact and Repair" matches "compact and repair".
            var normalized = message.ToLowerInvariant();
            if (CompactRepairIndicators.Any(indicator => normalized.Contains(indicator)))
            {
                return true;
            }
        }

        return false;
    }

    private static IEnumerable<string> GetExceptionMessages(Exception ex)
    {
        // Walks outward-to-inner through InnerException only and skips blank messages. Exceptions
        // held inside an AggregateException's inner list are not visited.
        var current = ex;
        while (current is not null)
        {
            if (!string.IsNullOrWhiteSpace(current.Message))
            {
                yield return current.Message;
            }

            current = current.InnerException;
        }
    }

    private async Task<bool> IsOfflineSqlDatabaseAvailableAsync(string databaseName, int timeout, CancellationToken cancellationToken)
    {
        try
        {
            // Asks master rather than the tenant database, because connecting to a database that
            // does not exist would fail before the query runs.
            await using var sqlServerConnection = await OpenOfflineSqlConnectionAsync("master", timeout, cancellationToken);
            await using var command = new SqlCommand("SELECT DB_ID(@dbName);", sqlServerConnection)
            {
                CommandTimeout = timeout
            };
            command.Parameters.Add(new SqlParameter("@dbName", SqlDbType.NVarChar, 128) { Value = databaseName });
            var scalar = await command.ExecuteScalarAsync(cancellationToken);
            // DB_ID returns NULL for an unknown name, which arrives as DBNull, so only an existing
            // database gives true.
            return scalar is not null and not DBNull;
        }
        catch (Exception ex)
        {
            // Any error, including a connection failure, is logged and reported as "not available"
            // rather than thrown.
            _logger.LogWarning(ex, "Unable to verify offline SQL database availability for {DatabaseName}.", databaseName);
            return false;
        }
    }
}
