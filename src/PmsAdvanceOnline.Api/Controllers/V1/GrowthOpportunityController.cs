/*
 * Offers one authenticated report, unpurchased product opportunities, at GET
 * api/v1/growth-opportunity/unpurchased-product-opportunities. It forwards the optional fromDate
 * and toDate query values and the cancellation token to its report service and returns the result
 * with status 200.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Api.Controllers.V1;

[ApiController]
[Authorize]
[Route("api/v1/growth-opportunity")]
public class GrowthOpportunityController : ControllerBase
{
    private readonly IUnpurchasedProductOpportunitiesReportService _unpurchasedProductOpportunitiesReportService;

    public GrowthOpportunityController(IUnpurchasedProductOpportunitiesReportService unpurchasedProductOpportunitiesReportService)
    {
        _unpurchasedProductOpportunitiesReportService = unpurchasedProductOpportunitiesReportService;
    }

    [HttpGet("unpurchased-product-opportunities")]
    public async Task<ActionResult<UnpurchasedProductOpportunitiesResponse>> UnpurchasedProductOpportunities(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var response = await _unpurchasedProductOpportunitiesReportService.GetReportAsync(fromDate, toDate, cancellationToken);
        return Ok(response);
    }
}
