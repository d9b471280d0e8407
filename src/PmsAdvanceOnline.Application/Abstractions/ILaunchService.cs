/*
 * Sets up and reads the current launch context, and creates debug tokens for a named database that
 * live for a given number of minutes.
 */
using PmsAdvanceOnline.Contracts.Launch;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface ILaunchService
{
    LaunchContextResponse Initialize(LaunchInitializeRequest request);

    /// <summary>
    /// The result is nullable, so callers must handle there being no current context.
    /// </summary>
    LaunchContextResponse? GetCurrent();

    string CreateDebugToken(string databaseName, string displayName, int minutesToLive);
}
