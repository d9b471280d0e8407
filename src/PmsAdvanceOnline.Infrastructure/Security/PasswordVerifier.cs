using System.Security.Cryptography;
using System.Text;
using PmsAdvanceOnline.Application.Abstractions;

namespace PmsAdvanceOnline.Infrastructure.Security;

public class PasswordVerifier : IPasswordVerifier
{
    /// <summary>
    /// Any flag other than 1, including null, compares plain text only.
    /// </summary>
    public bool Verify(string providedPassword, string storedPassword, int? isEncrypted)
    {
        if (string.IsNullOrWhiteSpace(storedPassword))
        {
            return false;
        }

        // A stored value flagged as encrypted is never compared as plain text, so the stored value
        // itself does not sign in.
        var provided = providedPassword ?? string.Empty;
        if (isEncrypted != 1 && string.Equals(provided, storedPassword, StringComparison.Ordinal))
        {
            return true;
        }

        if (isEncrypted == 1)
        {
            try
            {
                // The stored value is Base64 text of the password, decoded here for comparison.
                var decryptedBase64 = Encoding.UTF8.GetString(Convert.FromBase64String(storedPassword));
                if (string.Equals(provided, decryptedBase64, StringComparison.Ordinal))
                {
                    return true;
                }
            }
            catch
            {
                // Ignore and continue with alternate checks.
            }

            var sha256Hex = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(provided)));
            // Ignoring case lets both upper- and lowercase stored hex hashes match.
            if (string.Equals(sha256Hex, storedPassword, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }
}
