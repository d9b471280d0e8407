/*
 * Settings bound from "Jwt". Access-token lifetime is in minutes, and refresh-token lifetime is in
 * hours.
 */
namespace PmsAdvanceOnline.Infrastructure.Options;

public class JwtOptions
{
    public string Issuer { get; set; } = "PmsAdvanceOnline";
    public string Audience { get; set; } = "PmsAdvanceOnline.Client";
    public string SigningKey { get; set; } = string.Empty;
    public int AccessTokenMinutes { get; set; } = 15;
    public int RefreshTokenHours { get; set; } = 8;
}
