/*
 * Carries a single token string, which is empty when the body omits it.
 */
namespace PmsAdvanceOnline.Contracts.Launch;

public class LaunchInitializeRequest
{
    public string Token { get; set; } = string.Empty;
}
