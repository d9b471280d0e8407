namespace PmsAdvanceOnline.Contracts.Common;

/// <summary>
/// Keeps this namespace in place for the files that import it; no shared contract lives here yet.
/// </summary>
internal static class CommonNamespace
{
}
