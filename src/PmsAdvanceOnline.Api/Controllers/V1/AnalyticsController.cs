using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Analytics;

namespace PmsAdvanceOnline.Api.Controllers.V1;

[ApiController]
[Authorize]
[Route("api/v1/analytics")]
public class AnalyticsController : ControllerBase
{
    private readonly IAnalyticsService _analyticsService;

    public AnalyticsController(IAnalyticsService analyticsService)
    {
        _analyticsService = analyticsService;
    }

    [HttpGet("overview")]
    public async Task<ActionResult<AnalyticsOverviewResponse>> Overview(CancellationToken cancellationToken)
    {
        return Ok(await _analyticsService.GetOverviewAsync(cancellationToken));
    }
}
