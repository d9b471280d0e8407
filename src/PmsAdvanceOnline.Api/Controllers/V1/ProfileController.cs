/*
 * Reads, replaces and removes one profile photo per database name, taking that name from the
 * signed-in user's db claim rather than from the request. Each action first resolves the name and
 * answers 400 when it is blank. Uploads are then size-checked and handed to the photo storage
 * service, and its image-decoding errors are mapped to 400 messages. After a save, the URL is read
 * back from storage rather than taken from the save call.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceOnline.Api.Services;
using PmsAdvanceOnline.Contracts.Profile;
using SixLabors.ImageSharp;
using System.Security.Claims;

namespace PmsAdvanceOnline.Api.Controllers.V1;

[ApiController]
[Authorize]
[Route("api/v1/profile")]
public class ProfileController : ControllerBase
{
    /// <summary>
    /// This equals 25 × 1024 × 1024. It is larger than MaxUploadBytes, so a file a little over 20
    /// MB, plus its multipart overhead, still reaches the action and gets the size message below.
    /// </summary>
    private const long MultipartBodyLimitBytes = 26_214_400; // 25 MB
    /// <summary>
    /// 20 × 1024 × 1024 = 20,971,520 bytes. A file of exactly that size is accepted because the
    /// check below uses greater-than.
    /// </summary>
    private const long MaxUploadBytes = 20 * 1024 * 1024;

    private readonly ProfilePhotoStorage _profilePhotoStorage;

    public ProfileController(ProfilePhotoStorage profilePhotoStorage)
    {
        _profilePhotoStorage = profilePhotoStorage;
    }

    [HttpGet("photo")]
    public ActionResult<ProfilePhotoResponse> GetPhoto()
    {
        var databaseName = ResolveDatabaseName();
        if (string.IsNullOrWhiteSpace(databaseName))
        {
            return BadRequest(new { message = "Database context is missing." });
        }

        // A null URL becomes an empty string, so HasPhoto false always comes with an empty
        // PhotoUrl.
        var photoUrl = _profilePhotoStorage.GetRelativePhotoUrl(databaseName) ?? string.Empty;
        return Ok(new ProfilePhotoResponse
        {
            HasPhoto = !string.IsNullOrWhiteSpace(photoUrl),
            PhotoUrl = photoUrl
        });
    }

    [RequestFormLimits(MultipartBodyLengthLimit = MultipartBodyLimitBytes)]
    [HttpPost("photo")]
    public async Task<ActionResult<ProfilePhotoResponse>> UploadPhoto(
        [FromForm] IFormFile photo,
        CancellationToken cancellationToken)
    {
        var databaseName = ResolveDatabaseName();
        if (string.IsNullOrWhiteSpace(databaseName))
        {
            return BadRequest(new { message = "Database context is missing." });
        }

        if (photo is null || photo.Length <= 0)
        {
            return BadRequest(new { message = "Please choose an image file." });
        }

        if (photo.Length > MaxUploadBytes)
        {
            return BadRequest(new { message = "Image must be 20 MB or smaller." });
        }

        try
        {
            // The stream is disposed when the try block ends, before the URL is read back.
            await using var readStream = photo.OpenReadStream();
            await _profilePhotoStorage.SaveAsync(databaseName, readStream, cancellationToken);
        }
        catch (UnknownImageFormatException)
        {
            return BadRequest(new { message = "Image format is not supported." });
        }
        catch (InvalidImageContentException)
        {
            return BadRequest(new { message = "Image file is corrupted or invalid." });
        }
        catch (Exception)
        {
            return BadRequest(new { message = "Unable to process this image. Please try another file." });
        }

        var relativeUrl = _profilePhotoStorage.GetRelativePhotoUrl(databaseName) ?? string.Empty;

        return Ok(new ProfilePhotoResponse
        {
            HasPhoto = !string.IsNullOrWhiteSpace(relativeUrl),
            PhotoUrl = relativeUrl
        });
    }

    [HttpDelete("photo")]
    public ActionResult<ProfilePhotoResponse> DeletePhoto()
    {
        var databaseName = ResolveDatabaseName();
        if (string.IsNullOrWhiteSpace(databaseName))
        {
            return BadRequest(new { message = "Database context is missing." });
        }

        _profilePhotoStorage.Delete(databaseName);

        // The response always reports no photo, without asking storage again after the delete.
        return Ok(new ProfilePhotoResponse
        {
            HasPhoto = false,
            PhotoUrl = string.Empty
        });
    }

    private string ResolveDatabaseName()
    {
        // Only the first db claim is used and its surrounding spaces are trimmed, so " abc "
        // resolves to "abc". A missing claim yields an empty string.
        return User.FindFirstValue("db")?.Trim() ?? string.Empty;
    }
}
