/*
 * Sign-in input of three strings, each empty rather than null when omitted.
 */
namespace PmsAdvanceOnline.Contracts.Auth;

public class LoginRequest
{
    public string UserName { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string Node { get; set; } = string.Empty;
}
