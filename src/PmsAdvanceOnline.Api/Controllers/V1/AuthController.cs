using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Auth;

namespace PmsAdvanceOnline.Api.Controllers.V1;

[ApiController]
[Authorize]
[Route("api/v1/auth")]
public class AuthController : ControllerBase
{
    private readonly IAuthService _authService;

    public AuthController(IAuthService authService)
    {
        _authService = authService;
    }

    [AllowAnonymous]
    [HttpPost("login")]
    public Task<ActionResult<AuthSessionResponse>> Login([FromBody] LoginRequest request, CancellationToken cancellationToken)
        => RunAsync(() => _authService.LoginAsync(request, cancellationToken));

    [AllowAnonymous]
    [HttpPost("refresh")]
    public Task<ActionResult<AuthSessionResponse>> Refresh([FromBody] RefreshTokenRequest request, CancellationToken cancellationToken)
        => RunAsync(() => _authService.RefreshAsync(request, cancellationToken));

    [HttpPost("logout")]
    public async Task<IActionResult> Logout([FromBody] RefreshTokenRequest request, CancellationToken cancellationToken)
    {
        await _authService.LogoutAsync(request.RefreshToken, cancellationToken);
        return NoContent();
    }

    [HttpGet("me")]
    public ActionResult<UserContextResponse> Me()
    {
        return Ok(_authService.GetCurrentUser());
    }

    private async Task<ActionResult<AuthSessionResponse>> RunAsync(Func<Task<AuthSessionResponse>> action)
    {
        try
        {
            return Ok(await action());
        }
        catch (InvalidOperationException ex)
        {
            return BadRequest(new { message = ex.Message });
        }
        catch (UnauthorizedAccessException ex)
        {
            return Unauthorized(new { message = ex.Message });
        }
    }
}
