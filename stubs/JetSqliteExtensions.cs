// Stand-in for EntityFrameworkCore.Jet (the Access engine), which no package registry here serves:
// UseJet opens the file named by the connection string's Data Source as a SQLite database through
// the same SQL Server compatible connection as the SQL Server stand-in.
using System.Data.Common;
using PmsAdvanceOnline.Stubs;

namespace Microsoft.EntityFrameworkCore;

public static class JetSqliteExtensions
{
    public static DbContextOptionsBuilder<TContext> UseJet<TContext>(
        this DbContextOptionsBuilder<TContext> optionsBuilder,
        string connectionString)
        where TContext : DbContext
    {
        var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
        var dataSource = builder.TryGetValue("Data Source", out var value) ? Convert.ToString(value) : null;
        if (string.IsNullOrWhiteSpace(dataSource))
        {
            throw new ArgumentException("The Access connection string has no Data Source.", nameof(connectionString));
        }

        var connection = new SqlServerCompatibleSqliteConnection($"Data Source={dataSource};Mode=ReadWrite");
        return optionsBuilder.UseSqlite(connection, contextOwnsConnection: true);
    }
}
