/*
 * Builds a PmsDbContext for the current tenant and picks one of three back ends. Offline mode with
 * OfflineProvider "Access" gives a Jet context over the tenant's ACCDB file. Otherwise a Provider
 * of "Sqlite" gives a SQLite file named after the tenant database. Failing both, a SQL Server
 * connection string is built from either the online or the offline server settings. A missing
 * tenant context means online mode and DefaultDatabase.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Persistence.Configuration;
using PmsAdvanceOnline.Stubs;

namespace PmsAdvanceOnline.Persistence.Database;

public class PmsDbContextFactory : IDbContextFactory<PmsDbContext>
{
    private readonly ITenantContextAccessor _tenantContextAccessor;
    private readonly IOptions<SqlServerOptions> _sqlOptions;

    public PmsDbContextFactory(ITenantContextAccessor tenantContextAccessor, IOptions<SqlServerOptions> sqlOptions)
    {
        _tenantContextAccessor = tenantContextAccessor;
        _sqlOptions = sqlOptions;
    }

    /// <summary>
    /// The attribute makes platform analyzers warn about calls not guarded for Windows.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public PmsDbContext CreateDbContext()
    {
        var options = _sqlOptions.Value;
        var tenantContext = _tenantContextAccessor.GetCurrent();
        // A null tenant or null DataMode never equals "offline", so the online settings apply.
        var isOfflineMode = string.Equals(tenantContext?.DataMode, "offline", StringComparison.OrdinalIgnoreCase);
        // An OfflineProvider of "Access" has no effect in online mode.
        var useAccess = isOfflineMode && string.Equals(options.OfflineProvider, "Access", StringComparison.OrdinalIgnoreCase);
        // A blank name falls back to DefaultDatabase. For example, DatabaseName "Acme" with
        // SqliteFolder "stubs/db" opens stubs/db/Acme.db. The Access path does not use this name.
        var databaseName = string.IsNullOrWhiteSpace(tenantContext?.DatabaseName)
            ? options.DefaultDatabase
            : tenantContext.DatabaseName;

        if (useAccess)
        {
            // This fails before any connection string is built with an empty Data Source.
            if (string.IsNullOrWhiteSpace(tenantContext?.AccdbPath))
            {
                throw new InvalidOperationException("Offline Access mode requires a resolved ACCDB path.");
            }

            var accessOptionsBuilderForEf = new DbContextOptionsBuilder<PmsDbContext>()
                .UseJet(BuildOfflineAccessConnectionString(options, tenantContext.AccdbPath))
                .EnableDetailedErrors()
                .EnableSensitiveDataLogging(false);
            return new PmsDbContext(accessOptionsBuilderForEf.Options, isAccessProvider: true);
        }

        // This is checked after Access, so offline Access wins, while offline SQL Server mode
        // still lands here when Provider is Sqlite.
        if (string.Equals(options.Provider, "Sqlite", StringComparison.OrdinalIgnoreCase))
        {
            // The SQLite stand-in: one file per tenant database, opened only if it already exists.
            var sqliteFile = Path.Combine(options.SqliteFolder, databaseName + ".db");
            var sqliteOptionsBuilderForEf = new DbContextOptionsBuilder<PmsDbContext>()
                .UseSqlite(new SqlServerCompatibleSqliteConnection($"Data Source={sqliteFile};Mode=ReadWrite"), contextOwnsConnection: true)
                .EnableDetailedErrors()
                .EnableSensitiveDataLogging(false);
            return new PmsDbContext(sqliteOptionsBuilderForEf.Options, isAccessProvider: false);
        }

        var connectionString = new SqlConnectionStringBuilder
        {
            DataSource = isOfflineMode ? options.OfflineServer : options.Server,
            InitialCatalog = databaseName,
            MultipleActiveResultSets = true
        };

        if (isOfflineMode)
        {
            connectionString.TrustServerCertificate = options.OfflineTrustServerCertificate;
            connectionString.Encrypt = options.OfflineEncrypt;
            // With Windows authentication on, no user or password is set on the connection.
            connectionString.IntegratedSecurity = options.OfflineUseWindowsAuthentication;

            if (!options.OfflineUseWindowsAuthentication)
            {
                connectionString.UserID = options.OfflineUserId;
                connectionString.Password = options.OfflinePassword;
            }
        }
        else
        {
            // Online always uses a SQL login, and IntegratedSecurity keeps the builder default.
            connectionString.UserID = options.UserId;
            connectionString.Password = options.Password;
            connectionString.TrustServerCertificate = options.TrustServerCertificate;
            connectionString.Encrypt = options.Encrypt;
        }

        var sqlServerOptionsBuilderForEf = new DbContextOptionsBuilder<PmsDbContext>()
            .UseSqlServer(connectionString.ConnectionString, sqlOptions =>
            {
                sqlOptions.UseCompatibilityLevel(options.SqlCompatibilityLevel);
            })
            .EnableDetailedErrors()
            .EnableSensitiveDataLogging(false);
        return new PmsDbContext(sqlServerOptionsBuilderForEf.Options, isAccessProvider: false);
    }

    /// <summary>
    /// Semicolon-joined with a trailing semicolon. Without a password this gives "Provider=P;Data
    /// Source=D;Persist Security Info=False;".
    /// </summary>
    private static string BuildOfflineAccessConnectionString(SqlServerOptions options, string accdbPath)
    {
        var parts = new List<string>
        {
            $"Provider={options.OfflineAccessOleDbProvider}",
            $"Data Source={accdbPath}"
        };

        // The password part is added only when it is not blank, and it sits between Data Source
        // and Persist Security Info.
        if (!string.IsNullOrWhiteSpace(options.OfflineAccessPassword))
        {
            parts.Add($"Jet OLEDB:Database Password={options.OfflineAccessPassword}");
        }

        parts.Add("Persist Security Info=False");

        return string.Join(";", parts) + ";";
    }
}
