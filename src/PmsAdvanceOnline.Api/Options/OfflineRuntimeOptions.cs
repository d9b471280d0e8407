namespace PmsAdvanceOnline.Api.Options;

/// <summary>
/// Bound from the "OfflineRuntime" configuration section. Controls how the ACCDB file is copied
/// into the offline SQL Server database.
/// </summary>
public class OfflineRuntimeOptions
{
    /// <summary>
    /// When false, launch leaves the offline database as it is and reports the sync as pending.
    /// </summary>
    public bool SyncOnLaunch { get; set; } = true;
    /// <summary>
    /// Values below 30 are raised to 30 by the sync service.
    /// </summary>
    public int CommandTimeoutSeconds { get; set; } = 120;
    /// <summary>
    /// When true, keyed sync deletes SQL rows whose key no longer appears in the ACCDB table.
    /// </summary>
    public bool DeleteMissingRows { get; set; }
    /// <summary>
    /// Optional SQL script that creates the offline schema. A relative path is resolved against the
    /// content root, the application base directory and the current directory.
    /// </summary>
    public string SchemaScriptPath { get; set; } = string.Empty;
    public string AccdbPassword { get; set; } = string.Empty;
    /// <summary>
    /// Tables to copy. When empty, every user table found in the ACCDB file is copied.
    /// </summary>
    public List<string> SyncTables { get; set; } = new();
}
