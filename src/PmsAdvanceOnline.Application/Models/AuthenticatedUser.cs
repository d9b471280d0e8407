/*
 * Holds the identity of a signed-in operator; Role defaults to "Admin" and the string fields
 * default to empty.
 */
namespace PmsAdvanceOnline.Application.Models;

public class AuthenticatedUser
{
    public long OperatorId { get; set; }
    public string UserName { get; set; } = string.Empty;
    public string Role { get; set; } = "Admin";
    public string DatabaseName { get; set; } = string.Empty;
}
