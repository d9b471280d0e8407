namespace PmsAdvanceOnline.Api.Services;

/// <summary>
/// One ACCDB primary key column together with whether the matching SQL column allows NULL.
/// </summary>
public sealed record OfflinePrimaryKeyColumn(string Name, bool IsNullable);

public static class OfflinePrimaryKeyGuard
{
    /// <summary>
    /// SQL Server only accepts a primary key over NOT NULL columns, so a key can be applied only
    /// when it has at least one column and none of its columns is nullable.
    /// </summary>
    public static bool CanApplyPrimaryKey(IReadOnlyCollection<OfflinePrimaryKeyColumn> columns)
    {
        return columns.Count > 0 && columns.All(column => !column.IsNullable);
    }
}
