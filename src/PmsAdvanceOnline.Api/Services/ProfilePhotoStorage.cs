using System.Globalization;
using SixLabors.ImageSharp;

namespace PmsAdvanceOnline.Api.Services;

/// <summary>
/// Stores one profile photo per database name as a PNG under the web root
/// (wwwroot/profile-photos/&lt;safe database name&gt;.png), where the static file middleware
/// serves it.
/// </summary>
public class ProfilePhotoStorage
{
    private const string PhotoFolderName = "profile-photos";

    private readonly IWebHostEnvironment _environment;

    public ProfilePhotoStorage(IWebHostEnvironment environment)
    {
        _environment = environment;
    }

    /// <summary>
    /// Returns null when the database has no photo. The query string changes whenever the file is
    /// replaced, so a browser does not keep showing an older photo from its cache.
    /// </summary>
    public string? GetRelativePhotoUrl(string databaseName)
    {
        var photoPath = GetPhotoPath(databaseName);
        if (!File.Exists(photoPath))
        {
            return null;
        }

        var version = File.GetLastWriteTimeUtc(photoPath).Ticks.ToString(CultureInfo.InvariantCulture);
        return $"/{PhotoFolderName}/{Path.GetFileName(photoPath)}?v={version}";
    }

    /// <summary>
    /// Decodes the upload with ImageSharp and saves it as PNG, replacing any earlier photo. An
    /// unrecognised format raises UnknownImageFormatException, and a damaged file raises
    /// InvalidImageContentException; in both cases nothing is written.
    /// </summary>
    public async Task SaveAsync(string databaseName, Stream imageStream, CancellationToken cancellationToken)
    {
        // The upload is buffered so it can be read twice, once to identify and once to decode.
        await using var buffer = new MemoryStream();
        await imageStream.CopyToAsync(buffer, cancellationToken);

        buffer.Position = 0;
        var imageInfo = await Image.IdentifyAsync(buffer, cancellationToken);
        if (imageInfo is null)
        {
            throw new UnknownImageFormatException("Image format is not supported.");
        }

        buffer.Position = 0;
        using var image = await Image.LoadAsync(buffer, cancellationToken);

        var photoPath = GetPhotoPath(databaseName);
        Directory.CreateDirectory(Path.GetDirectoryName(photoPath)!);
        await image.SaveAsPngAsync(photoPath, cancellationToken);
    }

    /// <summary>
    /// Returns true when a photo existed and was removed.
    /// </summary>
    public bool Delete(string databaseName)
    {
        var photoPath = GetPhotoPath(databaseName);
        if (!File.Exists(photoPath))
        {
            return false;
        }

        File.Delete(photoPath);
        return true;
    }

    private string GetPhotoPath(string databaseName)
    {
        var webRootPath = string.IsNullOrWhiteSpace(_environment.WebRootPath)
            ? Path.Combine(_environment.ContentRootPath, "wwwroot")
            : _environment.WebRootPath;
        return Path.Combine(webRootPath, PhotoFolderName, GetSafeFileName(databaseName) + ".png");
    }

    /// <summary>
    /// Database names compare without regard to case, so the file name is lower-cased. Anything
    /// other than ASCII letters, digits, '-' and '_' becomes '_', which keeps the name safe both as
    /// a file name and in a URL.
    /// </summary>
    private static string GetSafeFileName(string databaseName)
    {
        var safeName = new string((databaseName ?? string.Empty)
            .Trim()
            .ToLowerInvariant()
            .Select(ch => char.IsAsciiLetterOrDigit(ch) || ch is '-' or '_' ? ch : '_')
            .ToArray());
        return string.IsNullOrWhiteSpace(safeName) ? "_" : safeName;
    }
}
