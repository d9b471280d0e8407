/*
 * Settings from "TenantSecurity". Empty allow-lists impose no limit, and relative roots resolve
 * against the application base directory.
 */
namespace PmsAdvanceOnline.Infrastructure.Options;

public class TenantSecurityOptions
{
    public bool AllowAbsoluteAccdbPath { get; set; }
    public List<string> AllowedDatabases { get; set; } = new();
    public string TenantCookieName { get; set; } = "pms_online_tenant";
    public string OfflineAccdbDefaultRoot { get; set; } = string.Empty;
    public List<string> AllowedAccdbRoots { get; set; } = new();
}
