/*
 * Checks a supplied password against the stored one, taking the nullable isEncrypted value that
 * accompanies the stored password.
 */
namespace PmsAdvanceOnline.Application.Abstractions;

public interface IPasswordVerifier
{
    bool Verify(string providedPassword, string storedPassword, int? isEncrypted);
}
