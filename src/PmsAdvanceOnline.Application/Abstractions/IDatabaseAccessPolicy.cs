/*
 * Declares a yes-or-no check on a database name and a try-pattern resolver that yields an accdb
 * path or an error message.
 */
namespace PmsAdvanceOnline.Application.Abstractions;

public interface IDatabaseAccessPolicy
{
    bool IsAllowed(string databaseName);
    bool TryResolveOfflineAccdbPath(string accdbIdentifier, out string fullAccdbPath, out string errorMessage);
}
