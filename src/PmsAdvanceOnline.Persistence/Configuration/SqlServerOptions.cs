/*
 * Connection settings read by PmsDbContextFactory. The plain fields serve online SQL Server. The
 * Offline fields apply when a tenant's data mode is offline, including the OLE DB settings for the
 * Access path. Provider and SqliteFolder can send SQL Server-bound contexts to a per-database
 * SQLite file.
 */
namespace PmsAdvanceOnline.Persistence.Configuration;

public class SqlServerOptions
{
    public string Server { get; set; } = "db-server.example\\mssql14";
    public string UserId { get; set; } = "sa";
    public string Password { get; set; } = string.Empty;
    public bool Encrypt { get; set; } = false;
    public bool TrustServerCertificate { get; set; } = true;
    public string DefaultDatabase { get; set; } = "master";

    public string OfflineServer { get; set; } = "offline-host.example\\SQLEXPRESS17";
    /// <summary>
    /// When true, OfflineUserId and OfflinePassword are ignored, because no SQL login is set on the
    /// offline connection.
    /// </summary>
    public bool OfflineUseWindowsAuthentication { get; set; } = true;
    public string OfflineUserId { get; set; } = string.Empty;
    public string OfflinePassword { get; set; } = string.Empty;
    public bool OfflineEncrypt { get; set; } = false;
    public bool OfflineTrustServerCertificate { get; set; } = true;
    /// <summary>
    /// Only "Access", in any case, changes behaviour. Any other value leads to the offline SQL
    /// Server settings, or to SQLite when Provider says so.
    /// </summary>
    public string OfflineProvider { get; set; } = "SqlServer";
    public string OfflineAccessOleDbProvider { get; set; } = "Microsoft.ACE.OLEDB.12.0";
    public string OfflineAccessPassword { get; set; } = string.Empty;
    /// <summary>
    /// Passed to EF Core's UseCompatibilityLevel, on the SQL Server path only.
    /// </summary>
    public int SqlCompatibilityLevel { get; set; } = 100;

    /// <summary>
    /// "SqlServer" (the default) or "Sqlite", the stand-in that opens
    /// &lt;SqliteFolder&gt;/&lt;DatabaseName&gt;.db for the tenant's database.
    /// </summary>
    public string Provider { get; set; } = "SqlServer";
    public string SqliteFolder { get; set; } = "stubs/db";
}
