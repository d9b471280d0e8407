/*
 * Serves two market spread reports to authorized callers. Each GET passes the optional fromDate
 * and toDate query values, plus the request's cancellation token, straight to its report service.
 * It returns the result as a 200, with no checks of its own.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Api.Controllers.V1;

[ApiController]
[Authorize]
[Route("api/v1/market-spread")]
public class MarketSpreadController : ControllerBase
{
    private readonly ICustomerCoverageByProductTypeReportService _customerCoverageByProductTypeReportService;
    private readonly IRegionWiseProductDemandReportService _regionWiseProductDemandReportService;

    public MarketSpreadController(
        ICustomerCoverageByProductTypeReportService customerCoverageByProductTypeReportService,
        IRegionWiseProductDemandReportService regionWiseProductDemandReportService)
    {
        _customerCoverageByProductTypeReportService = customerCoverageByProductTypeReportService;
        _regionWiseProductDemandReportService = regionWiseProductDemandReportService;
    }

    /// <summary>
    /// Missing or unparsable dates arrive as null, and the service decides the range; a from date
    /// later than the to date is passed on unchanged.
    /// </summary>
    [HttpGet("customer-coverage-by-product-type")]
    public async Task<ActionResult<CustomerCoverageByProductTypeResponse>> CustomerCoverageByProductType(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var response = await _customerCoverageByProductTypeReportService.GetReportAsync(fromDate, toDate, cancellationToken);
        return Ok(response);
    }

    [HttpGet("region-wise-product-demand")]
    public async Task<ActionResult<RegionWiseProductDemandResponse>> RegionWiseProductDemand(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        // Whatever the service returns, null included, becomes the 200 body.
        var response = await _regionWiseProductDemandReportService.GetReportAsync(fromDate, toDate, cancellationToken);
        return Ok(response);
    }
}
