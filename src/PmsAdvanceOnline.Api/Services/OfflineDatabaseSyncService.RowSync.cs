/*
 * Copies rows from an OLE DB (Access) source into SQL Server tables under a transaction the caller
 * supplies. Source rows are loaded into a DataTable through column maps. Required target columns
 * that are unmapped or empty are then filled, either with integer values generated per column (the
 * table's MAX plus one, then counted up in memory) or with a fixed default for the column's type.
 * Rows are written one at a time with parameterized INSERT, UPDATE or DELETE commands, and whole
 * tables can be emptied. Row identity is compared through "|"-joined key strings, built both from
 * existing SQL rows and from source rows.
 */
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Globalization;
using System.Text;
using Microsoft.Data.SqlClient;

namespace PmsAdvanceOnline.Api.Services;

public partial class OfflineDatabaseSyncService : IOfflineDatabaseSyncService
{
    /// <summary>
    /// Changes both the column list and the DataTable in place, so it must run before the insert or
    /// update that uses them, or the added columns are never written. It returns the target names
    /// that received generated values, plus every synthetic auto-fill column. When there are no
    /// rows it returns an empty set at once and adds no synthetic columns.
    /// </summary>
    private static async Task<HashSet<string>> EnsureRequiredColumnValuesAsync(
        SqlConnection connection,
        SqlTransaction transaction,
        string tableName,
        List<ColumnMap> columns,
        DataTable sourceRows,
        IReadOnlyDictionary<string, SqlColumnMetadata> columnMetadata,
        int timeout,
        CancellationToken cancellationToken)
    {
        var generatedColumnNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (sourceRows.Rows.Count == 0)
        {
            return generatedColumnNames;
        }

        // Maps whose source column is not in the DataTable are skipped further down, because
        // reading row[map.Source] for them would throw.
        var sourceColumnSet = sourceRows.Columns
            .OfType<DataColumn>()
            .Select(column => NormalizeName(column.ColumnName))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        foreach (var metadata in columnMetadata.Values)
        {
            // Only unmapped columns are considered. Identity columns are left for the server to
            // fill, and nullable columns may simply stay null.
            if (columns.Any(columnMap => string.Equals(columnMap.Target, metadata.Name, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }

            if (metadata.IsIdentity || metadata.IsNullable)
            {
                continue;
            }

            // A new DataColumn holds DBNull in every existing row, so the row loop below sees
            // these synthetic columns as empty and fills them.
            var syntheticSourceColumnName = GetSyntheticSourceColumnName(columns, metadata.Name);
            sourceRows.Columns.Add(syntheticSourceColumnName, typeof(object));
            sourceColumnSet.Add(NormalizeName(syntheticSourceColumnName));
            columns.Add(new ColumnMap(syntheticSourceColumnName, metadata.Name, metadata.DataType));

            if (IsAutoFillColumn(metadata))
            {
                generatedColumnNames.Add(metadata.Name);
            }
        }

        // Counters are kept per target column and shared across all rows in this call. The
        // database is queried once per column, and later rows count up from that result, so each
        // row gets a distinct value.
        var generatedSequence = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);

        foreach (DataRow row in sourceRows.Rows)
        {
            foreach (var map in columns)
            {
                if (!sourceColumnSet.Contains(NormalizeName(map.Source)))
                {
                    continue;
                }

                var normalizedTarget = NormalizeName(map.Target);
                // Metadata is keyed by normalized name, so a map whose target has no metadata is
                // left unchanged.
                if (!columnMetadata.TryGetValue(normalizedTarget, out var metadata))
                {
                    continue;
                }

                var sourceValue = row[map.Source];
                if (metadata.IsNullable)
                {
                    continue;
                }

                // Example: for a required int column CustomerId, a blank string, DBNull, or
                // non-numeric text such as "abc" is replaced by the next generated number. A valid
                // number such as "12" is kept.
                if (IsAutoFillColumn(metadata) && IsMissingRequiredAutoFillValue(metadata, sourceValue))
                {
                    var generatedValue = await GetNextGeneratedValueAsync(
                        connection,
                        transaction,
                        tableName,
                        map.Target,
                        map.TargetSqlType,
                        generatedSequence,
                        timeout,
                        cancellationToken);

                    row[map.Source] = generatedValue;
                    generatedColumnNames.Add(map.Target);
                    continue;
                }

                // Required columns that are not auto-fill get a type default when empty. An
                // nvarchar column gets an empty string, a datetime column gets the current UTC
                // time, and an int column named Qty gets 1.
                if (IsNullValue(sourceValue))
                {
                    row[map.Source] = GetDefaultValueForRequiredColumn(metadata);
                }
            }
        }

        return generatedColumnNames;
    }

    /// <summary>
    /// Example: if the column's current maximum is 41, the first call returns 42 and the next call
    /// with the same dictionary returns 43 without a query. On an empty table, COALESCE turns MAX
    /// into 0, so the first value is 1. The query runs in the caller's transaction, so rows already
    /// inserted earlier in that transaction count toward the maximum.
    /// </summary>
    private static async Task<object> GetNextGeneratedValueAsync(
        SqlConnection connection,
        SqlTransaction transaction,
        string tableName,
        string columnName,
        string targetSqlType,
        Dictionary<string, long> generatedSequence,
        int timeout,
        CancellationToken cancellationToken)
    {
        var key = NormalizeName(columnName);
        if (!generatedSequence.TryGetValue(key, out var nextValue))
        {
            var selectSql = $"SELECT COALESCE(MAX({EscapeSqlIdentifier(columnName)}), 0) + 1\nFROM [dbo].{EscapeSqlIdentifier(tableName)};";
            await using var selectCommand = new SqlCommand(selectSql, connection, transaction)
            {
                CommandTimeout = timeout
            };

            var scalar = await selectCommand.ExecuteScalarAsync(cancellationToken);
            // A null or DBNull scalar falls back to 1, the same result an empty table gives.
            nextValue = scalar is null or DBNull ? 1L : Convert.ToInt64(scalar, CultureInfo.InvariantCulture);
        }
        else
        {
            nextValue += 1L;
        }

        generatedSequence[key] = nextValue;
        // The counter is kept as a long, and only the returned value is cast to the CLR type that
        // matches the target column.
        return CoerceGeneratedValue(nextValue, targetSqlType);
    }

    /// <summary>
    /// A column qualifies only if it is not identity, not nullable, has an integer-like type
    /// (numeric and decimal included), and its normalized name ends with "id" in any case. OrderID
    /// and Uid both match.
    /// </summary>
    private static bool IsAutoFillColumn(SqlColumnMetadata metadata)
    {
        if (metadata.IsIdentity || metadata.IsNullable)
        {
            return false;
        }

        if (!IsIntegerSqlDataType(metadata.DataType))
        {
            return false;
        }

        var normalized = NormalizeName(metadata.Name);
        return normalized.Equals("id", StringComparison.OrdinalIgnoreCase)
               || normalized.EndsWith("id", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A null or blank value is always missing. For integer-like types, a value that does not
    /// convert to an integer of that type is also missing. For other types, any non-blank value
    /// counts as present.
    /// </summary>
    private static bool IsMissingRequiredAutoFillValue(SqlColumnMetadata metadata, object? value)
    {
        if (metadata is null)
        {
            return false;
        }

        if (IsNullValue(value))
        {
            return true;
        }

        if (value is string textValue && IsIntegerSqlDataType(metadata.DataType))
        {
            return !TryConvertIntegerText(textValue, metadata.DataType, out _);
        }

        return IsIntegerSqlDataType(metadata.DataType) && !TryConvertIntegerValue(value, metadata.DataType, out _);
    }

    /// <summary>
    /// Whitespace-only strings are treated as null, in the same way as null and DBNull.
    /// </summary>
    private static bool IsNullValue(object? value)
    {
        return value is null || value == DBNull.Value || (value is string textValue && string.IsNullOrWhiteSpace(textValue));
    }

    private static object CoerceGeneratedValue(long generatedValue, string targetSqlType)
    {
        // Unrecognized type names fall through to decimal, the same result as numeric and decimal.
        return NormalizeSqlType(targetSqlType, null) switch
        {
            "tinyint" => (byte)generatedValue,
            "smallint" => (short)generatedValue,
            "int" => (int)generatedValue,
            "bigint" => generatedValue,
            "numeric" => (decimal)generatedValue,
            "decimal" => (decimal)generatedValue,
            _ => (decimal)generatedValue
        };
    }

    private static object GetDefaultValueForRequiredColumn(SqlColumnMetadata metadata)
    {
        // Numeric types get 1, except float, real and the money types, which get 0. Binary-like
        // types get an empty byte array. Any type not listed, including character types, gets an
        // empty string.
        var normalizedType = NormalizeSqlType(metadata.DataType, metadata);

        return normalizedType switch
        {
            "bigint" => 1L,
            "int" or "integer" => 1,
            "smallint" => (short)1,
            "tinyint" => (byte)1,
            "numeric" or "decimal" => 1m,
            "float" or "real" => 0d,
            "money" or "smallmoney" => 0.0m,
            "bit" => false,
            "uniqueidentifier" => Guid.Empty,
            "binary" or "image" or "rowversion" or "varbinary" or "timestamp" => Array.Empty<byte>(),
            "datetime" or "date" or "datetime2" or "datetimeoffset" or "smalldatetime" => DateTime.UtcNow,
            _ => string.Empty
        };
    }

    /// <summary>
    /// numeric and decimal count as integer here. Their columns can therefore be auto-filled, and
    /// their text must parse as an integer to count as present.
    /// </summary>
    private static bool IsIntegerSqlDataType(string sqlType)
    {
        var normalized = NormalizeSqlType(sqlType, null);
        return normalized is "tinyint" or "smallint" or "int" or "bigint" or "numeric" or "decimal";
    }

    private static bool IsFloatSqlDataType(string? targetSqlType)
    {
        // Only float and real match; money, numeric and decimal do not.
        var normalized = NormalizeSqlType(targetSqlType, null);
        return normalized is "float" or "real";
    }

    /// <summary>
    /// Non-string values are first turned into invariant-culture text and then parsed by the same
    /// routine as strings, so a double 5.0 becomes the text "5" before parsing. Null and DBNull
    /// fail with normalizedValue left null.
    /// </summary>
    private static bool TryConvertIntegerValue(object? value, string targetSqlType, out object? normalizedValue)
    {
        normalizedValue = null;
        if (value is null || value == DBNull.Value)
        {
            return false;
        }

        var normalizedTargetType = NormalizeSqlType(targetSqlType, null);

        if (value is string textValue)
        {
            return TryConvertIntegerText(textValue, normalizedTargetType, out normalizedValue);
        }

        return TryConvertIntegerText(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty, normalizedTargetType, out normalizedValue);
    }

    private static List<ColumnMap> ResolvePrimaryKeyMaps(List<ColumnMap> columnMaps, List<string> pkColumns)
    {
        // Keeps the primary-key order and drops key columns that have no map, so the result can be
        // shorter than pkColumns or even empty.
        var resolved = new List<ColumnMap>();
        foreach (var pk in pkColumns)
        {
            var map = columnMaps.FirstOrDefault(columnMap => string.Equals(columnMap.Target, pk, StringComparison.OrdinalIgnoreCase));
            if (map is not null)
            {
                resolved.Add(map);
            }
        }

        return resolved;
    }

    private static List<ColumnMap> ExcludeIdentityColumnsForSync(
        List<ColumnMap> columnMaps,
        List<string> identityColumns)
    {
        // With no identity columns, the same list instance is returned; otherwise a new filtered
        // list is returned.
        if (identityColumns.Count == 0)
        {
            return columnMaps;
        }

        var identitySet = identityColumns
            .Select(NormalizeName)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        return columnMaps
            .Where(map => !identitySet.Contains(NormalizeName(map.Target)))
            .ToList();
    }

    private static DataTable LoadAccessRows(OleDbConnection connection, string sourceTableName, List<ColumnMap> maps)
    {
        // Only mapped source columns are selected, so the DataTable's column names match
        // map.Source for the later row[map.Source] lookups.
        var selectColumns = string.Join(", ", maps.Select(map => EscapeAccessIdentifier(map.Source)));
        var selectSql = $"SELECT {selectColumns} FROM {EscapeAccessIdentifier(sourceTableName)}";
        using var command = new OleDbCommand(selectSql, connection);
        using var reader = command.ExecuteReader();
        var result = new DataTable();
        result.Load(reader);
        return result;
    }

    /// <summary>
    /// Reads the key columns of every row in the table, with the default command timeout since none
    /// is set here. Keys holds every key string. RowValuesByKey is filled only when includeValues
    /// is set, and keeps the raw values of the first row seen for each key, in pkColumns order.
    /// </summary>
    private static async Task<ExistingKeySnapshot> LoadExistingKeysAsync(
        SqlConnection connection,
        SqlTransaction transaction,
        string tableName,
        List<string> pkColumns,
        bool includeValues,
        CancellationToken cancellationToken)
    {
        var keyColumns = string.Join(", ", pkColumns.Select(EscapeSqlIdentifier));
        var selectSql = $"SELECT {keyColumns} FROM [dbo].{EscapeSqlIdentifier(tableName)}";
        var snapshot = new ExistingKeySnapshot();

        await using var selectCommand = new SqlCommand(selectSql, connection, transaction);
        await using var reader = await selectCommand.ExecuteReaderAsync(cancellationToken);
        while (await reader.ReadAsync(cancellationToken))
        {
            var values = new object[pkColumns.Count];
            for (var i = 0; i < pkColumns.Count; i++)
            {
                // Database nulls are stored as null rather than DBNull, so the key-part normalizer
                // receives plain null.
                values[i] = reader.IsDBNull(i) ? null! : reader.GetValue(i);
            }

            var key = BuildKeyFromValues(values);
            snapshot.Keys.Add(key);

            if (includeValues && !snapshot.RowValuesByKey.ContainsKey(key))
            {
                snapshot.RowValuesByKey[key] = values;
            }
        }

        return snapshot;
    }

    private static async Task<int> DeleteAllRowsAsync(
        SqlConnection connection,
        SqlTransaction transaction,
        string tableName,
        int timeout,
        CancellationToken cancellationToken)
    {
        // The trailing SELECT @@ROWCOUNT reports how many rows the DELETE removed; a null or
        // DBNull result is reported as 0.
        var deleteSql = $"DELETE FROM [dbo].{EscapeSqlIdentifier(tableName)}; SELECT @@ROWCOUNT;";
        await using var deleteCommand = new SqlCommand(deleteSql, connection, transaction)
        {
            CommandTimeout = timeout
        };

        var result = await deleteCommand.ExecuteScalarAsync(cancellationToken);
        return result is null or DBNull ? 0 : Convert.ToInt32(result, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Inserts the rows in DataTable order and returns the count. If any row fails, the exception
    /// replaces the count, and nothing is rolled back here; that is left to the caller's
    /// transaction.
    /// </summary>
    private static async Task<int> InsertAllRowsAsync(
        SqlConnection connection,
        SqlTransaction transaction,
        string tableName,
        List<ColumnMap> columns,
        IReadOnlyDictionary<string, SqlColumnMetadata> columnMetadata,
        DataTable sourceRows,
        int timeout,
        CancellationToken cancellationToken)
    {
        var identityColumns = await GetSqlIdentityColumnsAsync(connection, transaction, tableName, cancellationToken);
        // IDENTITY_INSERT is turned on only when a mapped target column is an identity column,
        // because SQL Server rejects explicit identity values otherwise.
        var hasIdentityInsertColumns = columns.Any(map => identityColumns.Contains(map.Target, StringComparer.OrdinalIgnoreCase));

        if (hasIdentityInsertColumns)
        {
            var identityInsertOnSql = $"SET IDENTITY_INSERT [dbo].{EscapeSqlIdentifier(tableName)} ON;";
            await ExecuteSqlAsync(connection, transaction, identityInsertOnSql, timeout, cancellationToken);
        }

        var insertedRows = 0;
        var rowNumber = 0;
        try
        {
            foreach (DataRow row in sourceRows.Rows)
            {
                // rowNumber starts at 1 and counts every row read, so the number in an error
                // message is the 1-based position in the DataTable.
                rowNumber++;

                try
                {
                    await InsertRowAsync(connection, transaction, tableName, columns, columnMetadata, row, timeout, cancellationToken);
                }
                catch (Exception ex)
                {
                    // The original exception is kept as the inner exception, and the message adds
                    // the per-column diagnostic.
                    throw new InvalidOperationException(
                        $"Insert failed for table '{tableName}' at row {rowNumber}. {BuildInsertFailureDiagnostic(tableName, rowNumber, columns, row, columnMetadata, ex)}",
                        ex);
                }

                insertedRows++;
            }
        }
        finally
        {
            // Runs in finally so IDENTITY_INSERT is turned off on failure as well, since SQL
            // Server allows only one table per session to have it on at a time.
            if (hasIdentityInsertColumns)
            {
                var identityInsertOffSql = $"SET IDENTITY_INSERT [dbo].{EscapeSqlIdentifier(tableName)} OFF;";
                await ExecuteSqlAsync(connection, transaction, identityInsertOffSql, timeout, cancellationToken);
            }
        }

        return insertedRows;
    }

    /// <summary>
    /// Describes each mapped column's raw value and the value normalization would produce, to show
    /// which column the database rejected.
    /// </summary>
    private static string BuildInsertFailureDiagnostic(
        string tableName,
        int rowNumber,
        IReadOnlyList<ColumnMap> columns,
        DataRow row,
        IReadOnlyDictionary<string, SqlColumnMetadata> columnMetadata,
        Exception ex)
    {
        var rowTable = row.Table;
        if (rowTable is null || rowTable.Columns.Count == 0)
        {
            return $"No row payload available for table '{tableName}' row {rowNumber}. {ex.Message}";
        }

        var descriptions = new List<string>();
        for (var i = 0; i < columns.Count; i++)
        {
            var map = columns[i];
            var hasSourceColumn = rowTable.Columns.Contains(map.Source);
            if (!hasSourceColumn)
            {
                descriptions.Add($"{map.Target}={map.Source}:MISSING");
                continue;
            }

            var rawValue = row[map.Source];
            var rawValueType = rawValue is null || rawValue == DBNull.Value ? "NULL" : FormatDiagnosticValue(rawValue);
            var normalizedTargetName = NormalizeName(map.Target);
            var targetMetadata = columnMetadata.TryGetValue(normalizedTargetName, out var metadata)
                ? metadata
                : null;

            object? normalizedValue = null;
            var normalizedValueType = "NULL";
            // Normalization is run again inside its own try, so a failure here is written into the
            // text instead of hiding the original insert error.
            try
            {
                normalizedValue = NormalizeDbValue(rawValue, map.TargetSqlType, targetMetadata);
                normalizedValueType = FormatDiagnosticValue(normalizedValue);
            }
            catch (Exception normalizeEx)
            {
                normalizedValueType = $"NORMALIZE_FAILED:{normalizeEx.GetType().Name}:{normalizeEx.Message}";
            }

            descriptions.Add($"{map.Target} <- {map.Source}: raw={rawValueType}; normalized={normalizedValueType}; sqlType={map.TargetSqlType}");
        }

        return $"Row data: {string.Join(", ", descriptions)}. Error: {ex.GetType().Name} - {ex.Message}";
    }

    private static string FormatDiagnosticValue(object? value)
    {
        if (value is string s)
        {
            // Strings longer than 120 characters are cut to 120 and end with "...".
            return s.Length > 120 ? $"string:{s[..120]}..." : $"string:{s}";
        }

        if (value is DateTime dt)
        {
            // DateTime uses the round-trip "O" format, so the value's Kind and fractional seconds
            // are visible.
            return $"datetime:{dt:O}";
        }

        if (value is IFormattable f)
        {
            return $"{value.GetType().Name}:{f.ToString(null, CultureInfo.InvariantCulture)}";
        }

        return $"{value.GetType().Name}:{value}";
    }

    /// <summary>
    /// Updates one row by primary key, setting every mapped column that is not part of the key. It
    /// returns false without running a command when only key columns are mapped. Otherwise it
    /// returns true, even if no row matched, because the affected-row count is ignored.
    /// </summary>
    private static async Task<bool> UpdateRowAsync(
        SqlConnection connection,
        SqlTransaction transaction,
        string tableName,
        List<ColumnMap> columns,
        List<ColumnMap> pkColumns,
        IReadOnlyDictionary<string, SqlColumnMetadata> columnMetadata,
        DataRow sourceRow,
        int timeout,
        CancellationToken cancellationToken)
    {
        var setColumns = columns
            .Where(column => !pkColumns.Any(pk => string.Equals(pk.Target, column.Target, StringComparison.OrdinalIgnoreCase)))
            .ToList();

        if (setColumns.Count == 0)
        {
            return false;
        }

        // Parameter names use list positions, such as @set0, @set1 and @key0, so each loop below
        // must add them in the same order.
        var setClause = string.Join(", ", setColumns.Select((column, idx) => $"{EscapeSqlIdentifier(column.Target)} = @set{idx}"));
        var whereClause = string.Join(" AND ", pkColumns.Select((column, idx) => $"{EscapeSqlIdentifier(column.Target)} = @key{idx}"));
        var updateSql = $"UPDATE [dbo].{EscapeSqlIdentifier(tableName)} SET {setClause} WHERE {whereClause}";

        await using var command = new SqlCommand(updateSql, connection, transaction)
        {
            CommandTimeout = timeout
        };

        for (var i = 0; i < setColumns.Count; i++)
        {
            var field = setColumns[i];
            columnMetadata.TryGetValue(NormalizeName(field.Target), out var metadata);
            AddColumnParameter(command, $"@set{i}", field.TargetSqlType, sourceRow[field.Source], metadata);
        }

        for (var i = 0; i < pkColumns.Count; i++)
        {
            var key = pkColumns[i];
            columnMetadata.TryGetValue(NormalizeName(key.Target), out var metadata);
            AddColumnParameter(command, $"@key{i}", key.TargetSqlType, sourceRow[key.Source], metadata);
        }

        await command.ExecuteNonQueryAsync(cancellationToken);
        return true;
    }

    private static async Task InsertRowAsync(
        SqlConnection connection,
        SqlTransaction transaction,
        string tableName,
        List<ColumnMap> columns,
        IReadOnlyDictionary<string, SqlColumnMetadata> columnMetadata,
        DataRow sourceRow,
        int timeout,
        CancellationToken cancellationToken)
    {
        // Builds one INSERT per row, with columns in map order and parameters named @val0, @val1
        // and so on by position.
        var columnsString = string.Join(", ", columns.Select(map => EscapeSqlIdentifier(map.Target)));
        var valuesString = string.Join(", ", columns.Select((_, idx) => $"@val{idx}"));
        var insertSql = $"INSERT INTO [dbo].{EscapeSqlIdentifier(tableName)} ({columnsString}) VALUES ({valuesString})";

        await using var command = new SqlCommand(insertSql, connection, transaction)
        {
            CommandTimeout = timeout
        };

        for (var i = 0; i < columns.Count; i++)
        {
            var map = columns[i];
            columnMetadata.TryGetValue(NormalizeName(map.Target), out var metadata);
            AddColumnParameter(command, $"@val{i}", map.TargetSqlType, sourceRow[map.Source], metadata);
        }

        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// keyValues are matched to pkColumns by position, in the same order LoadExistingKeysAsync
    /// stores them. Each value is normalized without type information, and AddWithValue lets the
    /// provider infer the parameter type.
    /// </summary>
    private static async Task DeleteRowByKeyAsync(
        SqlConnection connection,
        SqlTransaction transaction,
        string tableName,
        List<string> pkColumns,
        object[] keyValues,
        int timeout,
        CancellationToken cancellationToken)
    {
        var whereClause = string.Join(" AND ", pkColumns.Select((column, idx) => $"{EscapeSqlIdentifier(column)} = @key{idx}"));
        var deleteSql = $"DELETE FROM [dbo].{EscapeSqlIdentifier(tableName)} WHERE {whereClause}";
        await using var deleteCommand = new SqlCommand(deleteSql, connection, transaction)
        {
            CommandTimeout = timeout
        };

        for (var i = 0; i < keyValues.Length; i++)
        {
            deleteCommand.Parameters.AddWithValue($"@key{i}", NormalizeDbValue(keyValues[i], null, null));
        }

        await deleteCommand.ExecuteNonQueryAsync(cancellationToken);
    }

    private static async Task ExecuteSqlAsync(
        SqlConnection connection,
        SqlTransaction transaction,
        string sql,
        int timeout,
        CancellationToken cancellationToken)
    {
        await using var command = new SqlCommand(sql, connection, transaction)
        {
            CommandTimeout = timeout
        };

        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    private static List<string> SplitSqlScriptBatches(string script)
    {
        // Splits a script on lines that are just GO, in any case and with surrounding whitespace.
        // Example: "A", "GO", "B" gives two batches, each ending in a newline. Repeated GO lines
        // add no empty batches, but a line such as "GO 5" is kept as ordinary SQL.
        var batches = new List<string>();
        var current = new StringBuilder();

        using var reader = new StringReader(script);
        for (;;)
        {
            var line = reader.ReadLine();
            if (line is null)
            {
                break;
            }

            if (string.Equals(line.Trim(), "GO", StringComparison.OrdinalIgnoreCase))
            {
                if (current.Length > 0)
                {
                    batches.Add(current.ToString());
                    current.Clear();
                }

                continue;
            }

            current.AppendLine(line);
        }

        if (current.Length > 0)
        {
            batches.Add(current.ToString());
        }

        return batches;
    }

    private static string BuildKeyFromRow(DataRow row, List<ColumnMap> pkColumns)
    {
        // Takes key values from the source columns in primary-key map order, so the resulting
        // string can match keys built from SQL rows whose parts normalize to the same text.
        var values = pkColumns.Select(column => row[column.Source]).ToArray();
        return BuildKeyFromValues(values);
    }

    private static string BuildKeyFromValues(IEnumerable<object?> values)
    {
        // Parts are joined with "|", so a two-column key becomes "part1|part2".
        return string.Join("|", values.Select(value => NormalizeKeyPart(value)));
    }
}
