// Stand-in for SQL Server on machines where it does not run: a SQLite connection whose commands
// accept the T-SQL forms that the program's given SQL uses (N'…' literals and the dbo. schema
// prefix). Bracketed names are SQLite's own. Every command, Entity Framework's and the raw ones,
// is created here.
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace PmsAdvanceOnline.Stubs;

public class SqlServerCompatibleSqliteConnection : SqliteConnection
{
    public SqlServerCompatibleSqliteConnection(string connectionString)
        : base(connectionString)
    {
    }

    public override SqliteCommand CreateCommand()
    {
        // The base command carries the pending transaction, which the connection keeps internal.
        var transaction = base.CreateCommand().Transaction;
        return new SqlServerCompatibleSqliteCommand
        {
            Connection = this,
            CommandTimeout = DefaultTimeout,
            Transaction = transaction
        };
    }
}

public class SqlServerCompatibleSqliteCommand : SqliteCommand
{
    private static readonly Regex UnicodeLiteral = new(@"(?<![\w'])N'", RegexOptions.Compiled);
    private static readonly Regex DboPrefix = new(@"(?<![\w\]])(?:\[dbo\]|dbo)\.", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    [System.Diagnostics.CodeAnalysis.AllowNull]
    public override string CommandText
    {
        get => base.CommandText;
        set => base.CommandText = value is null ? null : DboPrefix.Replace(UnicodeLiteral.Replace(value, "'"), string.Empty);
    }
}
