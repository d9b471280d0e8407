/*
 * Base64 launch-token keys; blank ones fall back to environment or random keys.
 */
namespace PmsAdvanceOnline.Infrastructure.Options;

public class LaunchTokenOptions
{
    public string EncryptionKeyBase64 { get; set; } = string.Empty;
    public string SigningKeyBase64 { get; set; } = string.Empty;
}
