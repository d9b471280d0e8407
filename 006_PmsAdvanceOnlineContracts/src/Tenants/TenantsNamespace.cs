namespace PmsAdvanceOnline.Contracts.Tenants;

/// <summary>
/// Keeps this namespace in place for the files that import it; no tenant contract lives here yet.
/// </summary>
internal static class TenantsNamespace
{
}
