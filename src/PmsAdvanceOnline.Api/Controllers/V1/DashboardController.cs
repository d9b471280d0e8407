/*
 * Serves the dashboard overview at GET api/v1/dashboard/overview to authenticated callers. It
 * passes only the request's cancellation token to the dashboard service and returns the result
 * with status 200.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Dashboard;

namespace PmsAdvanceOnline.Api.Controllers.V1;

[ApiController]
[Authorize]
[Route("api/v1/dashboard")]
public class DashboardController : ControllerBase
{
    private readonly IDashboardService _dashboardService;

    public DashboardController(IDashboardService dashboardService)
    {
        _dashboardService = dashboardService;
    }

    [HttpGet("overview")]
    public async Task<ActionResult<DashboardOverviewResponse>> Overview(CancellationToken cancellationToken)
    {
        // The action takes no filters, so the service alone decides what the overview covers.
        var response = await _dashboardService.GetOverviewAsync(cancellationToken);
        return Ok(response);
    }
}
