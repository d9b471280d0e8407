/*
 * Decides which database names may be used and turns an offline .accdb identifier into the path of
 * an existing file. Both checks read TenantSecurityOptions, taken once at construction. An empty
 * allow-list, for names or for roots, imposes no limit. Absolute paths follow a short route that
 * needs the AllowAbsoluteAccdbPath flag. Relative paths are tried against a set of search roots,
 * and the files found are then filtered by the configured allowed roots. ResolvePolicyRoot
 * resolves roots and IsPathUnderRoot judges containment, both without regard to case.
 */
using Microsoft.Extensions.Options;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Infrastructure.Options;

namespace PmsAdvanceOnline.Infrastructure.Security;

public class DatabaseAccessPolicy : IDatabaseAccessPolicy
{
    private readonly TenantSecurityOptions _options;

    public DatabaseAccessPolicy(IOptions<TenantSecurityOptions> options)
    {
        _options = options.Value;
    }

    /// <summary>
    /// Blank names are refused even when the allow-list is empty. Otherwise an empty list allows
    /// every name, and a non-empty one needs a case-insensitive match, so "Shop" matches "SHOP".
    /// </summary>
    public bool IsAllowed(string databaseName)
    {
        if (string.IsNullOrWhiteSpace(databaseName))
        {
            return false;
        }

        if (_options.AllowedDatabases.Count == 0)
        {
            return true;
        }

        return _options.AllowedDatabases.Any(x => string.Equals(x, databaseName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Returns true with the full path of an existing .accdb file, or false with errorMessage set;
    /// fullAccdbPath stays empty on failure.
    /// </summary>
    public bool TryResolveOfflineAccdbPath(string accdbIdentifier, out string fullAccdbPath, out string errorMessage)
    {
        fullAccdbPath = string.Empty;
        errorMessage = string.Empty;
        var normalized = (accdbIdentifier ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(normalized))
        {
            errorMessage = "ACCDB path is empty.";
            return false;
        }

        if (!normalized.EndsWith(".accdb", StringComparison.OrdinalIgnoreCase))
        {
            errorMessage = "Offline database must have .accdb extension.";
            return false;
        }

        // A rooted path must be allowed by the flag, must lie under an allowed root when any roots
        // are set, and must exist.
        if (Path.IsPathRooted(normalized))
        {
            if (!_options.AllowAbsoluteAccdbPath)
            {
                errorMessage = "Absolute ACCDB paths are not allowed in this environment.";
                return false;
            }

            var fullAbsolutePath = Path.GetFullPath(normalized);
            if (_options.AllowedAccdbRoots.Count > 0 && !IsAllowedByRoots(fullAbsolutePath))
            {
                errorMessage = "Requested ACCDB path is not under allowed roots.";
                return false;
            }

            if (!File.Exists(fullAbsolutePath))
            {
                errorMessage = "ACCDB file was not found.";
                return false;
            }

            fullAccdbPath = fullAbsolutePath;
            return true;
        }

        // Relative entries are resolved against AppContext.BaseDirectory, not the current
        // directory. With base /app/bin, the roots ".", "..", "./.." and "../.." give /app/bin,
        // /app, /app and /, and the set keeps each of them once, ignoring case.
        var candidateRoots = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        if (!string.IsNullOrWhiteSpace(_options.OfflineAccdbDefaultRoot))
        {
            AddNormalizedRoot(candidateRoots, _options.OfflineAccdbDefaultRoot, AppContext.BaseDirectory);
        }

        AddNormalizedRoot(candidateRoots, ".", AppContext.BaseDirectory);
        AddNormalizedRoot(candidateRoots, "..");
        AddNormalizedRoot(candidateRoots, Path.Combine(".", ".."));
        AddNormalizedRoot(candidateRoots, Path.Combine("..", ".."));
        AddNormalizedRoot(candidateRoots, Directory.GetCurrentDirectory(), AppContext.BaseDirectory);
        AddNormalizedRoot(candidateRoots, Environment.CurrentDirectory, AppContext.BaseDirectory);
        AddNormalizedRoot(candidateRoots, AppContext.BaseDirectory);

        // For "data/shop.accdb" the file name is "shop.accdb", so each root is tried both with the
        // folder and with the bare name.
        var hasFolderSegment = !string.IsNullOrEmpty(Path.GetDirectoryName(normalized));
        var fileNameOnly = hasFolderSegment ? Path.GetFileName(normalized) : normalized;
        var checkedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // A relative path is kept inside the root it is joined to.
        foreach (var root in candidateRoots)
        {
            // With root /app, "../x.accdb" resolves to /x.accdb, which is outside the root, so
            // only /app/x.accdb from the bare name is kept.
            var combinedPath = Path.GetFullPath(Path.Combine(root, normalized));
            if (IsPathUnderRoot(combinedPath, root))
            {
                checkedPaths.Add(combinedPath);
            }

            checkedPaths.Add(Path.GetFullPath(Path.Combine(root, fileNameOnly)));
        }

        // Allowed roots are resolved in the same way as search roots. When any remain, a found
        // file must lie under one of them.
        var policyRoots = _options.AllowedAccdbRoots
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => ResolvePolicyRoot(x.Trim(), AppContext.BaseDirectory))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // The first existing candidate, in enumeration order, that passes the root filter is
        // returned.
        foreach (var candidatePath in checkedPaths.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if (!File.Exists(candidatePath))
            {
                continue;
            }

            if (policyRoots.Count > 0 && !policyRoots.Any(root => IsPathUnderRoot(candidatePath, root)))
            {
                continue;
            }

            fullAccdbPath = candidatePath;
            return true;
        }

        // The list can be empty only if no search root was added, because each root adds at least
        // its bare-name path.
        if (checkedPaths.Count == 0)
        {
            errorMessage = "Offline ACCDB default root is not configured and no implicit search roots were found.";
            return false;
        }

        errorMessage = "ACCDB file was not found in supported locations.";
        return false;
    }

    /// <summary>
    /// Blank roots are skipped, and roots that Path.GetFullPath rejects throw and are left out of
    /// the set.
    /// </summary>
    private static void AddNormalizedRoot(HashSet<string> roots, string candidateRoot, string baseDirectory)
    {
        if (string.IsNullOrWhiteSpace(candidateRoot))
        {
            return;
        }

        try
        {
            roots.Add(ResolvePolicyRoot(candidateRoot, baseDirectory));
        }
        catch
        {
            // Ignore invalid root entries and continue searching implicit roots.
        }
    }

    private static void AddNormalizedRoot(HashSet<string> roots, string candidateRoot)
    {
        AddNormalizedRoot(roots, candidateRoot, AppContext.BaseDirectory);
    }

    /// <summary>
    /// Relative roots are anchored to baseDirectory, so "data" with base /app/bin becomes
    /// /app/bin/data; rooted ones are only normalized.
    /// </summary>
    private static string ResolvePolicyRoot(string candidateRoot, string baseDirectory)
    {
        if (!Path.IsPathRooted(candidateRoot))
        {
            return Path.GetFullPath(candidateRoot, baseDirectory);
        }

        return Path.GetFullPath(candidateRoot);
    }

    /// <summary>
    /// Used only on the absolute-path route. It resolves the configured roots afresh on each call.
    /// </summary>
    private bool IsAllowedByRoots(string resolvedPath)
    {
        if (_options.AllowedAccdbRoots.Count == 0)
        {
            return true;
        }

        var normalizedRoots = _options.AllowedAccdbRoots
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => ResolvePolicyRoot(x.Trim(), AppContext.BaseDirectory))
            .ToList();

        return normalizedRoots.Any(root => IsPathUnderRoot(resolvedPath, root));
    }

    /// <summary>
    /// Trailing separators are removed from the root and one separator is appended before the
    /// prefix test. So /data/a.accdb is under /data but /data2/a.accdb is not, and a path equal to
    /// the root also counts.
    /// </summary>
    private static bool IsPathUnderRoot(string fullPath, string fullRoot)
    {
        var normalizedRoot = fullRoot.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        if (string.Equals(fullPath, normalizedRoot, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        var prefix = $"{normalizedRoot}{Path.DirectorySeparatorChar}";
        return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
    }
}
