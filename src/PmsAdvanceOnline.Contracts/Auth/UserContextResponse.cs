/*
 * Reports whether the caller is authenticated, along with their user name, role and database name.
 */
namespace PmsAdvanceOnline.Contracts.Auth;

public class UserContextResponse
{
    public bool IsAuthenticated { get; set; }
    public string UserName { get; set; } = string.Empty;
    public string Role { get; set; } = string.Empty;
    public string DatabaseName { get; set; } = string.Empty;
}
