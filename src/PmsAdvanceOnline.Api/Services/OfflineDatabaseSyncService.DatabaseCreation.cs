/*
 * Builds and repairs a SQL Server copy of an Access ACCDB database. Access column metadata is
 * mapped to SQL types to write CREATE TABLE and ALTER TABLE statements, add columns the SQL table
 * lacks, and copy Access primary keys onto SQL tables that have none. The schema itself can come
 * from a configured script file, run batch by batch with database-level statements skipped, or
 * from the EF model through EnsureCreated. The remaining helpers open the ACCDB with provider
 * fallback and lock retries, and find usable SQL Server data and log directories. They share
 * _logger, _offlineOptions and _environment.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Globalization;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using PmsAdvanceOnline.Api.Options;
using PmsAdvanceOnline.Persistence.Database;

namespace PmsAdvanceOnline.Api.Services;

/// <summary>
/// Creates a SQL database by connecting to the SQL instance and importing tables
/// from an Access ACCDB file.
/// </summary>
public partial class OfflineDatabaseSyncService : IOfflineDatabaseSyncService
{
    /// <summary>
    /// Adds each source column whose normalized name is not among the target columns. Names are
    /// compared case-insensitively after NormalizeName. The caller's targetColumns list is never
    /// changed, because additions are tracked only in the local set.
    /// </summary>
    private async Task EnsureColumnsExistAsync(
        SqlConnection sqlConnection,
        string targetTableName,
        List<AccessColumnDefinition> sourceColumns,
        List<string> targetColumns,
        int timeout,
        CancellationToken cancellationToken)
    {
        // With no source columns there is nothing to compare, so no SQL is sent.
        if (sourceColumns.Count == 0)
        {
            return;
        }

        var targetSet = targetColumns.Select(NormalizeName).ToHashSet(StringComparer.OrdinalIgnoreCase);

        foreach (var sourceColumn in sourceColumns)
        {
            if (targetSet.Contains(NormalizeName(sourceColumn.Name)))
            {
                continue;
            }

            // Access nullability is not used here: the column is always added as NULL, so the
            // ALTER does not need a default value for rows that are already in the table.
            var sqlType = MapAccessTypeToSql(sourceColumn);
            var addColumnSql =
                $"ALTER TABLE [dbo].{EscapeSqlIdentifier(targetTableName)}\n" +
                $"ADD {EscapeSqlIdentifier(sourceColumn.Name)} {sqlType} NULL;";

            await ExecuteSqlAsync(sqlConnection, null, addColumnSql, timeout, cancellationToken);
            // Recording the new name means a later source column that normalizes to the same name
            // is skipped instead of sending a second ADD for a column that now exists.
            targetSet.Add(NormalizeName(sourceColumn.Name));
            _logger.LogInformation(
                "Added missing SQL column '{ColumnName}' to table '{TableName}' using mapped type '{SqlType}'.",
                sourceColumn.Name,
                targetTableName,
                sqlType);
        }
    }

    /// <summary>
    /// For each configured table found on both sides, copies the Access primary key onto the SQL
    /// table only when SQL has no key yet. The steps run in a fixed order: resolve names, read the
    /// Access key, check for an existing SQL key, check nullability, empty the table, then add the
    /// constraint. Only a SqlException from the ALTER is caught and logged; every other exception,
    /// including cancellation, ends the whole loop.
    /// </summary>
    private async Task EnsurePrimaryKeysForSyncTablesAsync(
        SqlConnection sqlConnection,
        OleDbConnection accessConnection,
        Dictionary<string, string> sourceTables,
        List<string> tablesToSync,
        int timeout,
        CancellationToken cancellationToken)
    {
        // The SQL table list is read once, because the loop only alters existing tables and never
        // creates or drops any.
        var targetTables = await GetSqlTablesAsync(sqlConnection, cancellationToken);

        foreach (var configuredTable in tablesToSync)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A table missing from either the ACCDB or the SQL database is skipped without a log
            // entry.
            if (!TryResolveName(sourceTables, configuredTable, out var sourceTableName) ||
                !TryResolveName(targetTables, configuredTable, out var targetTableName))
            {
                continue;
            }

            var accessPrimaryKeys = GetAccessPrimaryKeyColumns(accessConnection, sourceTableName);
            // An Access table with no primary key leaves the SQL table unchanged.
            if (accessPrimaryKeys.Count == 0)
            {
                continue;
            }

            var existingTargetPrimaryKeys =
                await GetSqlPrimaryKeyColumnsAsync(
                    sqlConnection,
                    null,
                    targetTableName,
                    cancellationToken);

            // Any existing SQL key is kept as it is; its columns are not compared with the Access
            // key.
            if (existingTargetPrimaryKeys.Count > 0)
            {
                continue;
            }

            var sqlColumnMetadata =
                await GetSqlColumnMetadataAsync(
                    sqlConnection,
                    null,
                    targetTableName,
                    cancellationToken);
            // Pairs each Access key column with its SQL nullability. A key column absent from the
            // SQL metadata counts as nullable. For example, Access key (OrderId, LineNo) with
            // LineNo missing in SQL gives LineNo IsNullable = true, and the guard then decides.
            var primaryKeyColumns = accessPrimaryKeys
                .Select(column =>
                {
                    if (sqlColumnMetadata.TryGetValue(NormalizeName(column), out var sqlColumn))
                    {
                        return new OfflinePrimaryKeyColumn(column, sqlColumn.IsNullable);
                    }

                    return new OfflinePrimaryKeyColumn(column, true);
                })
                .ToList();

            // The warning lists only the columns flagged nullable, so the log shows which ones
            // blocked the key.
            if (!OfflinePrimaryKeyGuard.CanApplyPrimaryKey(primaryKeyColumns))
            {
                _logger.LogWarning(
                    "Skipped SQL primary key creation for table '{TableName}' because one or more ACCDB primary key columns are nullable in SQL: {Columns}.",
                    targetTableName,
                    string.Join(", ", primaryKeyColumns.Where(column => column.IsNullable).Select(column => column.Name)));
                continue;
            }

            var existingRowCount = await GetSqlRowCountAsync(
                sqlConnection,
                targetTableName,
                timeout,
                cancellationToken);
            // Existing rows are deleted before the key is added, so duplicate or conflicting rows
            // cannot make the ALTER fail. After this step the table is empty, even if the
            // constraint is later rejected.
            if (existingRowCount > 0)
            {
                await DeleteAllRowsAsync(
                    sqlConnection,
                    null,
                    targetTableName,
                    timeout,
                    cancellationToken);
                _logger.LogWarning(
                    "Cleared SQL table '{TableName}' before applying missing primary key definition from ACCDB schema.",
                    targetTableName);
            }

            // SQL can still reject the key after the table is emptied, for example when a key
            // column was created as nvarchar(max), which SQL Server does not allow in an index
            // key. That case is logged and the loop goes on to the next table.
            try
            {
                await AddPrimaryKeyConstraintAsync(
                    sqlConnection,
                    targetTableName,
                    accessPrimaryKeys,
                    timeout,
                    cancellationToken);

                _logger.LogInformation(
                    "Applied missing SQL primary key for table '{TableName}' using ACCDB primary key columns: {Columns}.",
                    targetTableName,
                    string.Join(", ", accessPrimaryKeys));
            }
            catch (SqlException ex)
            {
                _logger.LogWarning(
                    ex,
                    "Skipped SQL primary key creation for table '{TableName}' after SQL rejected the ACCDB primary key definition: {Columns}. Offline sync will continue without that SQL primary key.",
                    targetTableName,
                    string.Join(", ", accessPrimaryKeys));
            }
        }
    }

    /// <summary>
    /// Adds a named constraint PK_&lt;table&gt; over the given columns, in the order given. An
    /// empty list returns without sending SQL.
    /// </summary>
    private async Task AddPrimaryKeyConstraintAsync(
        SqlConnection sqlConnection,
        string tableName,
        List<string> primaryKeyColumns,
        int timeout,
        CancellationToken cancellationToken)
    {
        if (primaryKeyColumns.Count == 0)
        {
            return;
        }

        var constraintName = $"PK_{tableName}";
        // Capping at 120 characters keeps the name within SQL Server's 128-character identifier
        // limit. For example, a 130-character table name gives a 133-character name, which is cut
        // to its first 120.
        if (constraintName.Length > 120)
        {
            constraintName = constraintName[..120];
        }

        var alterSql =
            $"ALTER TABLE [dbo].{EscapeSqlIdentifier(tableName)}\n" +
            $"ADD CONSTRAINT {EscapeSqlIdentifier(constraintName)}\n" +
            $"PRIMARY KEY ({string.Join(", ", primaryKeyColumns.Select(EscapeSqlIdentifier))});";

        await ExecuteSqlAsync(sqlConnection, null, alterSql, timeout, cancellationToken);
    }

    private static async Task<int> GetSqlRowCountAsync(
        SqlConnection connection,
        string tableName,
        int timeout,
        CancellationToken cancellationToken)
    {
        var sql = "SELECT COUNT(1) FROM [dbo]." + EscapeSqlIdentifier(tableName) + ";";
        await using var command = new SqlCommand(sql, connection)
        {
            CommandTimeout = timeout
        };

        var scalar = await command.ExecuteScalarAsync(cancellationToken);
        // A null or DBNull result counts as zero rows; otherwise the scalar is converted with the
        // invariant culture.
        return scalar is null ||
               scalar is DBNull
            ? 0
            : Convert.ToInt32(scalar, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Builds one CREATE TABLE statement: the columns sorted by Ordinal, each as name, mapped type
    /// and nullability, followed by a table-level key constraint when any key column matches. For
    /// example, Id (ordinal 1, Integer, nullable) and Name (ordinal 2, VarWChar, length 50,
    /// nullable) with key [Id] give "Id int NOT NULL, Name nvarchar(50) NULL" plus a PRIMARY KEY on
    /// Id.
    /// </summary>
    private static string BuildCreateTableSql(
        string targetTableName,
        List<AccessColumnDefinition> columns,
        List<string> primaryKeyColumns)
    {
        var pkColumnSet = primaryKeyColumns
            .Select(NormalizeName)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var columnDefinitions = columns
            .OrderBy(column => column.Ordinal)
            .Select(column =>
            {
                var isPrimaryKeyColumn = pkColumnSet.Contains(NormalizeName(column.Name));
                // Key columns are forced to NOT NULL whatever Access reports, because SQL Server
                // refuses a primary key on nullable columns.
                var nullability = isPrimaryKeyColumn
                    ? "NOT NULL"
                    : column.IsNullable ? "NULL" : "NOT NULL";

                return $"{EscapeSqlIdentifier(column.Name)} {MapAccessTypeToSql(column)} {nullability}";
            })
            .ToList();

        // The key's column order follows column Ordinal, not the order of primaryKeyColumns. Key
        // names that match no column are dropped, so a key list naming only absent columns
        // produces no constraint.
        var orderedPkColumns = columns
            .Where(column => pkColumnSet.Contains(NormalizeName(column.Name)))
            .OrderBy(column => column.Ordinal)
            .Select(column => column.Name)
            .ToList();

        if (orderedPkColumns.Count > 0)
        {
            // Uses the same PK_ prefix and 120-character cap as AddPrimaryKeyConstraintAsync, so
            // both paths produce the same constraint name for a table.
            var constraintName = $"PK_{targetTableName}";
            if (constraintName.Length > 120)
            {
                constraintName = constraintName[..120];
            }

            columnDefinitions.Add(
                $"CONSTRAINT {EscapeSqlIdentifier(constraintName)} PRIMARY KEY ({string.Join(", ", orderedPkColumns.Select(EscapeSqlIdentifier))})");
        }
        return $"CREATE TABLE [dbo].{EscapeSqlIdentifier(targetTableName)} ({string.Join(", ", columnDefinitions)});";
    }

    /// <summary>
    /// Casts the stored DataType to OleDbType and picks a SQL Server type. Each unsigned type maps
    /// to a wider type so its full range fits. For example, UnsignedInt reaches 4294967295, which
    /// is beyond int, so it becomes bigint; UnsignedBigInt needs 20 digits, so it becomes
    /// decimal(20,0). Date, DBTimeStamp and Filetime all become datetime, and any unlisted type
    /// falls back to nvarchar(max).
    /// </summary>
    private static string MapAccessTypeToSql(AccessColumnDefinition column)
    {
        var type = (OleDbType)column.DataType;
        return type switch
        {
            OleDbType.Boolean => "bit",
            OleDbType.TinyInt => "tinyint",
            OleDbType.SmallInt => "smallint",
            OleDbType.Integer => "int",
            OleDbType.BigInt => "bigint",
            OleDbType.UnsignedTinyInt => "smallint",
            OleDbType.UnsignedSmallInt => "int",
            OleDbType.UnsignedInt => "bigint",
            OleDbType.UnsignedBigInt => "decimal(20,0)",
            OleDbType.Single => "real",
            OleDbType.Double => "float",
            OleDbType.Currency => "decimal(19,4)",
            OleDbType.Decimal => BuildDecimalSql(column),
            OleDbType.Numeric => BuildDecimalSql(column),
            OleDbType.VarNumeric => BuildDecimalSql(column),
            OleDbType.Date => "datetime",
            OleDbType.DBDate => "date",
            OleDbType.DBTime => "time",
            OleDbType.DBTimeStamp => "datetime",
            OleDbType.Filetime => "datetime",
            OleDbType.Guid => "uniqueidentifier",
            OleDbType.Binary => "varbinary(max)",
            OleDbType.VarBinary => "varbinary(max)",
            OleDbType.LongVarBinary => "varbinary(max)",
            OleDbType.Char => BuildStringSql(column),
            OleDbType.VarChar => BuildStringSql(column),
            OleDbType.LongVarChar => "nvarchar(max)",
            OleDbType.BSTR => BuildStringSql(column),
            OleDbType.WChar => BuildStringSql(column),
            OleDbType.VarWChar => BuildStringSql(column),
            OleDbType.LongVarWChar => "nvarchar(max)",
            _ => "nvarchar(max)"
        };
    }

    /// <summary>
    /// Text columns are always Unicode. A missing, zero, negative or over-4000 length gives
    /// nvarchar(max), because 4000 is the largest fixed nvarchar length. For example, 255 gives
    /// nvarchar(255) and 5000 gives nvarchar(max).
    /// </summary>
    private static string BuildStringSql(AccessColumnDefinition column)
    {
        var length = column.CharacterMaximumLength ?? 0;
        if (length <= 0 || length > 4000)
        {
            return "nvarchar(max)";
        }

        return $"nvarchar({length})";
    }

    private static string BuildDecimalSql(AccessColumnDefinition column)
    {
        // Precision defaults to 18 and is held in SQL Server's range of 1 to 38. Scale defaults to
        // 0 and cannot exceed precision. For example, precision 40 with scale 50 gives
        // decimal(38,38), and no metadata gives decimal(18,0).
        var precision = Math.Clamp(column.NumericPrecision ?? 18, 1, 38);
        var scale = Math.Clamp(column.NumericScale ?? 0, 0, precision);
        return $"decimal({precision},{scale})";
    }

    /// <summary>
    /// Ensures the offline SQL database/schema exists by executing the configured SQL schema script.
    /// </summary>
    private async Task<bool> TryApplySchemaScriptAsync(SqlConnection targetConnection, int timeout, CancellationToken cancellationToken)
    {
        // Neither a missing script nor a failed run throws; both return false. The catch takes
        // every exception, including cancellation, and the log text names EF schema creation as
        // the next route.
        if (!TryResolveSchemaScriptPath(
                out var schemaPath,
                out var reason))
        {
            _logger.LogWarning("Offline schema script is not available: {Reason}", reason);
            return false;
        }

        try
        {
            await ApplySchemaScriptAsync(targetConnection, schemaPath, timeout, cancellationToken);
            _logger.LogInformation("Offline schema script applied from '{SchemaPath}'.", schemaPath);

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "Offline schema script execution failed for '{SchemaPath}'. Falling back to EF schema creation.",
                schemaPath);
            return false;
        }
    }

    /// <summary>
    /// Returns the configured names whose normalized form is not a key of targetTables, with
    /// case-only duplicates removed and the first spelling kept. For example, ["Orders", "orders",
    /// "Items"] with only Items present gives ["Orders"].
    /// </summary>
    private static List<string> GetMissingConfiguredTables(List<string> configuredTables, Dictionary<string, string> targetTables)
    {
        return configuredTables
            .Where(table => !targetTables.ContainsKey(NormalizeName(table)))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Reads the whole file, splits it with SplitSqlScriptBatches, and runs the batches in file
    /// order on one connection with a null transaction argument. A failing batch throws and the
    /// later batches are not run.
    /// </summary>
    private async Task ApplySchemaScriptAsync(SqlConnection targetConnection, string schemaPath, int timeout, CancellationToken cancellationToken)
    {
        var schemaSql = await File.ReadAllTextAsync(schemaPath, cancellationToken);
        var batches = SplitSqlScriptBatches(schemaSql);

        foreach (var batch in batches)
        {
            if (string.IsNullOrWhiteSpace(batch))
            {
                continue;
            }

            // Batches that create, alter, drop or switch databases are skipped, so the script only
            // acts on the database the connection already points to.
            if (IsUnsupportedSchemaBatch(batch))
            {
                _logger.LogWarning("Skipped schema batch containing database-level statements.");
                continue;
            }

            await ExecuteSqlAsync(targetConnection, null, batch, timeout, cancellationToken);
        }
    }

    /// <summary>
    /// Builds its own PmsDbContext on the given connection string and compatibility level. In EF
    /// Core, EnsureCreatedAsync creates the database and model tables when they are absent, but
    /// does nothing to a database that already has tables. So tables missing from such a database
    /// are not added here.
    /// </summary>
    private static async Task EnsureSchemaFromEfModelAsync(string connectionString, int sqlCompatibilityLevel, CancellationToken cancellationToken)
    {
        var options = new DbContextOptionsBuilder<PmsDbContext>()
            .UseSqlServer(connectionString, sqlOptions => sqlOptions.UseCompatibilityLevel(sqlCompatibilityLevel))
            .Options;

        await using var context = new PmsDbContext(options, false);
        await context.Database.EnsureCreatedAsync(cancellationToken);
    }

    /// <summary>
    /// A rooted path is checked on its own. A relative path is tried under the content root, then
    /// the app base directory, then the current directory, and the first existing file wins. For
    /// example, "Scripts/schema.sql" is looked for as contentRoot/Scripts/schema.sql first. When
    /// nothing is found, the reason lists every distinct location checked.
    /// </summary>
    private bool TryResolveSchemaScriptPath(out string fullPath, out string reason)
    {
        fullPath = string.Empty;
        reason = string.Empty;

        // A null setting is treated as empty and surrounding spaces are trimmed before the path is
        // used.
        var configuredPath = (_offlineOptions.Value.SchemaScriptPath ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(configuredPath))
        {
            reason = "OfflineRuntime:SchemaScriptPath is empty.";
            return false;
        }

        var candidates = new List<string>();
        if (Path.IsPathRooted(configuredPath))
        {
            candidates.Add(Path.GetFullPath(configuredPath));
        }
        else
        {
            candidates.Add(Path.GetFullPath(Path.Combine(_environment.ContentRootPath, configuredPath)));
            candidates.Add(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, configuredPath)));
            candidates.Add(Path.GetFullPath(Path.Combine(Directory.GetCurrentDirectory(), configuredPath)));
        }

        // Case-insensitive de-duplication stops the same folder from being checked twice when the
        // content root, base directory and current directory coincide.
        foreach (var candidate in candidates.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if (File.Exists(candidate))
            {
                fullPath = candidate;
                return true;
            }
        }

        reason = $"Checked locations: {string.Join(", ", candidates.Distinct(StringComparer.OrdinalIgnoreCase))}.";
        return false;
    }

    /// <summary>
    /// First asks the instance for its default data and log paths. For whichever is still empty, it
    /// then falls back to the folder of master's data file (type 0) or log file (type 1). If only
    /// one folder is found it is used for both, and if neither is found it throws. Paths are kept
    /// only when the folder exists on the machine running this code.
    /// </summary>
    private static async Task<(string DataDirectory, string LogDirectory)> GetOfflineSqlFileDirectoriesAsync(
        SqlConnection masterConnection,
        int timeout,
        CancellationToken cancellationToken)
    {
        var dataDirectory = string.Empty;
        var logDirectory = string.Empty;

        await using (var defaultPathCommand = new SqlCommand(
            "SELECT\n" +
            "    CAST(SERVERPROPERTY('InstanceDefaultDataPath') AS nvarchar(4000)),\n" +
            "    CAST(SERVERPROPERTY('InstanceDefaultLogPath') AS nvarchar(4000));",
            masterConnection)
        {
            CommandTimeout = timeout
        })
        await using (var reader = await defaultPathCommand.ExecuteReaderAsync(cancellationToken))
        {
            if (await reader.ReadAsync(cancellationToken))
            {
                // SERVERPROPERTY can return NULL; that is passed on as null and becomes an empty
                // string.
                dataDirectory = ResolveSqlDirectoryPath(reader.IsDBNull(0) ? null : reader.GetString(0));
                logDirectory = ResolveSqlDirectoryPath(reader.IsDBNull(1) ? null : reader.GetString(1));
            }
        }

        await using (var masterFilesCommand = new SqlCommand(
            "SELECT type, physical_name\n" +
            "FROM sys.master_files\n" +
            "WHERE database_id = DB_ID(N'master')\n" +
            "  AND type IN (0, 1);",
            masterConnection)
        {
            CommandTimeout = timeout
        })
        await using (var reader = await masterFilesCommand.ExecuteReaderAsync(cancellationToken))
        {
            while (await reader.ReadAsync(cancellationToken))
            {
                var fileType = Convert.ToInt32(reader.GetValue(0), CultureInfo.InvariantCulture);
                var physicalPath = ResolveSqlDirectoryPath(reader.GetString(1));
                if (string.IsNullOrWhiteSpace(physicalPath))
                {
                    continue;
                }

                // Only the first usable file of each type fills a still-empty slot; later rows of
                // that type are ignored.
                if (fileType == 0 && string.IsNullOrWhiteSpace(dataDirectory))
                {
                    dataDirectory = physicalPath;
                }

                if (fileType == 1 && string.IsNullOrWhiteSpace(logDirectory))
                {
                    logDirectory = physicalPath;
                }
            }
        }

        if (string.IsNullOrWhiteSpace(dataDirectory) && string.IsNullOrWhiteSpace(logDirectory))
        {
            throw new InvalidOperationException(
                "Unable to resolve SQL Server data/log directories for offline database creation.");
        }

        // For example, a data folder of D:\Data with no log folder returns D:\Data for both.
        if (string.IsNullOrWhiteSpace(dataDirectory))
        {
            dataDirectory = logDirectory;
        }

        if (string.IsNullOrWhiteSpace(logDirectory))
        {
            logDirectory = dataDirectory;
        }

        return (dataDirectory, logDirectory);
    }

    /// <summary>
    /// Input ending in .mdf, .ndf or .ldf is treated as a file and reduced to its folder; anything
    /// else is treated as a folder. The full path is returned only if that folder exists locally;
    /// otherwise the result is empty. For example, C:\Sql\master.mdf gives C:\Sql when that folder
    /// exists.
    /// </summary>
    private static string ResolveSqlDirectoryPath(string? input)
    {
        var normalized = (input ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(normalized))
        {
            return string.Empty;
        }

        var isFilePath = normalized.EndsWith(".mdf", StringComparison.OrdinalIgnoreCase) ||
                         normalized.EndsWith(".ndf", StringComparison.OrdinalIgnoreCase) ||
                         normalized.EndsWith(".ldf", StringComparison.OrdinalIgnoreCase);

        if (isFilePath)
        {
            var directory = Path.GetDirectoryName(normalized);
            if (string.IsNullOrWhiteSpace(directory))
            {
                return string.Empty;
            }

            var fullDirectory = Path.GetFullPath(directory);
            return Directory.Exists(fullDirectory) ? fullDirectory : string.Empty;
        }

        var fullPath = Path.GetFullPath(normalized);
        return Directory.Exists(fullPath) ? fullPath : string.Empty;
    }

    private static string SanitizeSqlFileName(string value)
    {
        var invalidChars = Path.GetInvalidFileNameChars();
        // Each character invalid in a file name becomes '_' before trimming. For example, "a/b"
        // becomes "a_b", while an input that trims to nothing becomes "offline_db".
        var sanitized = new string(value.Select(ch => invalidChars.Contains(ch) ? '_' : ch).ToArray()).Trim();
        return string.IsNullOrWhiteSpace(sanitized) ? "offline_db" : sanitized;
    }

    private static string EscapeSqlLiteral(string value)
    {
        // Doubles each single quote for use inside a T-SQL string literal, so it's becomes it''s;
        // null gives an empty string.
        return (value ?? string.Empty).Replace("'", "''");
    }

    private static bool IsUnsupportedSchemaBatch(string batch)
    {
        var normalized = batch.Trim();
        if (string.IsNullOrWhiteSpace(normalized))
        {
            return false;
        }

        // Plain-text, case-insensitive matching: a DATABASE keyword pair anywhere in the batch
        // counts, while USE counts only at the start or right after Environment.NewLine.
        return normalized.Contains("CREATE DATABASE", StringComparison.OrdinalIgnoreCase)
               || normalized.Contains("ALTER DATABASE", StringComparison.OrdinalIgnoreCase)
               || normalized.Contains("DROP DATABASE", StringComparison.OrdinalIgnoreCase)
               || normalized.StartsWith("USE ", StringComparison.OrdinalIgnoreCase)
               || normalized.Contains(Environment.NewLine + "USE ", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Tries each provider in AccessProviders in order, with up to four attempts each, opening the
    /// file in Share Deny None mode and adding the password only when one is configured. The first
    /// open connection is returned and the caller owns it. If every attempt fails, all messages are
    /// joined into a single exception together with any provider guidance.
    /// </summary>
    private async Task<OleDbConnection> OpenAccessConnectionAsync(string accdbPath, CancellationToken cancellationToken)
    {
        var errors = new List<string>();

        foreach (var provider in AccessProviders)
        {
            const int maxAttempts = 4;
            for (var attempt = 1; attempt <= maxAttempts; attempt++)
            {
                // A fresh builder and connection are made on every attempt, because a failed
                // connection is disposed before the next try.
                var connectionString = new OleDbConnectionStringBuilder
                {
                    Provider = provider,
                    DataSource = accdbPath
                };

                connectionString["Mode"] = "Share Deny None";
                connectionString["Persist Security Info"] = false;

                if (!string.IsNullOrWhiteSpace(_offlineOptions.Value.AccdbPassword))
                {
                    connectionString["Jet OLEDB:Database Password"] = _offlineOptions.Value.AccdbPassword;
                }

                var connection = new OleDbConnection(connectionString.ConnectionString);
                try
                {
                    await connection.OpenAsync(cancellationToken);
                    return connection;
                }
                catch (Exception ex)
                {
                    errors.Add($"{provider} (attempt {attempt}): {ex.Message}");
                    await connection.DisposeAsync();

                    // Only lock and sharing errors, matched by message text, are retried; any
                    // other failure moves straight to the next provider. The last attempt never
                    // waits.
                    var shouldRetry = attempt < maxAttempts && IsRetryableAccessError(ex);
                    if (shouldRetry)
                    {
                        // The delay grows by 250 ms per attempt: 250, 500 and 750 ms after
                        // attempts 1 to 3. With four attempts the 2000 ms cap is never reached.
                        var delayMs = Math.Min(2000, attempt * 250);
                        _logger.LogWarning(
                            ex,
                            "ACCDB open attempt {Attempt}/{MaxAttempts} failed with provider {Provider}. Retrying in {DelayMs}ms.",
                            attempt,
                            maxAttempts,
                            provider,
                            delayMs);
                        await Task.Delay(delayMs, cancellationToken);
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        var guidance = GetAccessProviderGuidance(errors);
        throw new InvalidOperationException(
            $"Unable to open ACCDB file '{accdbPath}'. Ensure Access Database Engine is installed. Details: {string.Join(" | ", errors)}{guidance}");
    }

    /// <summary>
    /// Lowercases the message and matches substrings, including the Access lock-file extension
    /// laccdb. A null exception is not retryable.
    /// </summary>
    private static bool IsRetryableAccessError(Exception ex)
    {
        if (ex == null)
        {
            return false;
        }

        var normalized = ex.Message.ToLowerInvariant();
        return normalized.Contains("locked") ||
               normalized.Contains("in use") ||
               normalized.Contains("currently in use") ||
               normalized.Contains("laccdb") ||
               normalized.Contains("sharing violation") ||
               normalized.Contains("already in use") ||
               normalized.Contains("used by another process");
    }

    /// <summary>
    /// Adds guidance only when some error says the provider is not registered. A 64-bit process
    /// that finds only the 32-bit ACE provider gets the x86 hint; any other case gets a hint naming
    /// the current architecture. The text begins with a space because it is appended straight to
    /// the exception message.
    /// </summary>
    private static string GetAccessProviderGuidance(List<string> errors)
    {
        var providerMissing = errors.Any(error =>
            error.Contains("provider is not registered", StringComparison.OrdinalIgnoreCase));

        if (!providerMissing)
        {
            return string.Empty;
        }

        if (Environment.Is64BitProcess && HasOnly32BitAceProvider())
        {
            return " Detected 32-bit ACE provider only. Start API with x86 runtime using `run-offline-api.ps1`, or install 64-bit Access Database Engine.";
        }

        return " Install Access Database Engine that matches current process architecture (" +
               (Environment.Is64BitProcess ? "x64" : "x86") + ").";
    }
}
