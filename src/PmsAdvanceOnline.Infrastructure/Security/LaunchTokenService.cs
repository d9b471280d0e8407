/*
 * Creates and reads launch tokens that carry a LaunchPayload as AES-CBC encrypted JSON,
 * authenticated with HMAC-SHA256. A token has three Base64url parts: the IV, the ciphertext and
 * the signature. The signature covers the IV followed by the ciphertext. TryRead checks the
 * signature before any decryption, then requires a database name and a future expiry. Each key
 * comes from configuration, then an environment variable, then fresh random bytes. With random
 * keys, only the process that created a token can read it.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Options;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Application.Models;
using PmsAdvanceOnline.Infrastructure.Options;

namespace PmsAdvanceOnline.Infrastructure.Security;

public class LaunchTokenService : ILaunchTokenService
{
    private readonly byte[] _encKey;
    private readonly byte[] _signKey;

    public LaunchTokenService(IOptions<LaunchTokenOptions> options)
    {
        var value = options.Value;
        _encKey = ResolveOrCreateKey(value.EncryptionKeyBase64, 32, "PMSADV_ONLINE_ENC_KEY");
        _signKey = ResolveOrCreateKey(value.SigningKeyBase64, 32, "PMSADV_ONLINE_SIGN_KEY");
    }

    public bool TryRead(string token, out LaunchPayload payload, out string errorMessage)
    {
        payload = new LaunchPayload();
        errorMessage = string.Empty;
        if (string.IsNullOrWhiteSpace(token))
        {
            errorMessage = "Launch token is empty.";
            return false;
        }

        // Empty entries are dropped, so a token like "a..b" has two parts and is rejected.
        var split = token.Split('.', StringSplitOptions.RemoveEmptyEntries);
        if (split.Length != 3)
        {
            errorMessage = "Launch token format is invalid.";
            return false;
        }

        try
        {
            var iv = Base64UrlDecode(split[0]);
            var body = Base64UrlDecode(split[1]);
            var signature = Base64UrlDecode(split[2]);

            // The MAC is checked before decrypting, so a changed IV or ciphertext is rejected
            // without running AES on it.
            var signInput = Combine(iv, body);
            var expectedSign = HMACSHA256.HashData(_signKey, signInput);
            // FixedTimeEquals returns false when the lengths differ, and otherwise takes the same
            // time wherever the bytes differ.
            if (!CryptographicOperations.FixedTimeEquals(signature, expectedSign))
            {
                errorMessage = "Launch token signature is invalid.";
                return false;
            }

            using var aes = Aes.Create();
            aes.Key = _encKey;
            aes.IV = iv;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            using var decryptor = aes.CreateDecryptor();
            var bytes = decryptor.TransformFinalBlock(body, 0, body.Length);
            var json = Encoding.UTF8.GetString(bytes);
            // A JSON "null" body gives an empty payload, which then fails the database-name check.
            payload = JsonSerializer.Deserialize<LaunchPayload>(json) ?? new LaunchPayload();

            if (string.IsNullOrWhiteSpace(payload.DatabaseName))
            {
                errorMessage = "Database name is missing in launch token.";
                return false;
            }

            // A payload expiring exactly now is already expired.
            if (payload.ExpiresAtUtc <= DateTime.UtcNow)
            {
                errorMessage = "Launch token is expired.";
                return false;
            }

            return true;
        }
        catch
        {
            // Any decoding, padding, AES or JSON error ends here with one generic message.
            errorMessage = "Launch token decryption failed.";
            return false;
        }
    }

    public string Create(LaunchPayload payload)
    {
        var json = JsonSerializer.Serialize(payload);
        var bytes = Encoding.UTF8.GetBytes(json);

        using var aes = Aes.Create();
        aes.Key = _encKey;
        // Each call gets a new random IV, so the same payload encrypts differently every time.
        aes.GenerateIV();
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;

        using var encryptor = aes.CreateEncryptor();
        var encrypted = encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
        var signInput = Combine(aes.IV, encrypted);
        var signature = HMACSHA256.HashData(_signKey, signInput);

        return $"{Base64UrlEncode(aes.IV)}.{Base64UrlEncode(encrypted)}.{Base64UrlEncode(signature)}";
    }

    /// <summary>
    /// A configured key takes precedence over the environment variable. Only the random fallback
    /// uses bytesLength, which is 32 here.
    /// </summary>
    private static byte[] ResolveOrCreateKey(string configuredKeyBase64, int bytesLength, string envName)
    {
        if (!string.IsNullOrWhiteSpace(configuredKeyBase64))
        {
            return Convert.FromBase64String(configuredKeyBase64);
        }

        var envKey = Environment.GetEnvironmentVariable(envName);
        if (!string.IsNullOrWhiteSpace(envKey))
        {
            return Convert.FromBase64String(envKey);
        }

        return RandomNumberGenerator.GetBytes(bytesLength);
    }

    private static byte[] Combine(byte[] first, byte[] second)
    {
        var buffer = new byte[first.Length + second.Length];
        Buffer.BlockCopy(first, 0, buffer, 0, first.Length);
        Buffer.BlockCopy(second, 0, buffer, first.Length, second.Length);
        return buffer;
    }

    private static string Base64UrlEncode(byte[] bytes)
    {
        return Convert.ToBase64String(bytes)
            .TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');
    }

    /// <summary>
    /// Restores the padding that Base64UrlEncode trimmed. A 16-byte IV encodes to 24 characters
    /// ending in "==" and is sent as 22, and 22 mod 4 = 2 adds "==" back. A 32-byte HMAC is sent as
    /// 43 characters, and 43 mod 4 = 3 adds "=". A remainder of 1 is left unchanged, and
    /// FromBase64String throws.
    /// </summary>
    private static byte[] Base64UrlDecode(string text)
    {
        var normalized = text.Replace('-', '+').Replace('_', '/');
        switch (normalized.Length % 4)
        {
            case 2: normalized += "=="; break;
            case 3: normalized += "="; break;
        }

        return Convert.FromBase64String(normalized);
    }
}
