/*
 * Lets authenticated callers read the trial access status: the GET status endpoint returns
 * whatever ITrialAccessService.GetStatus reports, as a 200.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceOnline.Api.Services;

namespace PmsAdvanceOnline.Api.Controllers.V1;

[ApiController]
[Authorize]
[Route("api/v1/license")]
public class LicenseController : ControllerBase
{
    private readonly ITrialAccessService _trialAccessService;

    public LicenseController(ITrialAccessService trialAccessService)
    {
        _trialAccessService = trialAccessService;
    }

    [HttpGet("status")]
    public ActionResult<TrialAccessStatus> Status()
    {
        return Ok(_trialAccessService.GetStatus());
    }
}
