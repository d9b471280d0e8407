/*
 * Publishes four margin and discount reports as authenticated GET endpoints. They cover high and
 * low margin product usage, buyers of high-margin products, dependence on low-margin products and
 * scheme discount dependency. Each action reads optional fromDate and toDate from the query,
 * passes them with the request's cancellation token to its own report service, and returns the
 * result with 200. The controller keeps no state beyond the four injected services and does no
 * validation, so the services own the date-range rules.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Api.Controllers.V1;

/// <summary>
/// Authorize covers every action, so unauthenticated calls are rejected by the authentication
/// pipeline before any report service runs.
/// </summary>
[ApiController]
[Authorize]
[Route("api/v1/profitability")]
public class ProfitabilityController : ControllerBase
{
    private readonly ILowMarginProductDependenceReportService _lowMarginProductDependenceReportService;
    private readonly IHighMarginProductBuyerGroupReportService _highMarginProductBuyerGroupReportService;
    private readonly IHighLowMarginProductUsageReportService _highLowMarginProductUsageReportService;
    private readonly ISchemeDiscountDependencyReportService _schemeDiscountDependencyReportService;

    /// <summary>
    /// All four services are resolved for each controller instance, so each must be registered even
    /// when only one report is requested.
    /// </summary>
    public ProfitabilityController(
        ILowMarginProductDependenceReportService lowMarginProductDependenceReportService,
        IHighMarginProductBuyerGroupReportService highMarginProductBuyerGroupReportService,
        IHighLowMarginProductUsageReportService highLowMarginProductUsageReportService,
        ISchemeDiscountDependencyReportService schemeDiscountDependencyReportService)
    {
        _lowMarginProductDependenceReportService = lowMarginProductDependenceReportService;
        _highMarginProductBuyerGroupReportService = highMarginProductBuyerGroupReportService;
        _highLowMarginProductUsageReportService = highLowMarginProductUsageReportService;
        _schemeDiscountDependencyReportService = schemeDiscountDependencyReportService;
    }

    [HttpGet("high-low-margin-product-usage")]
    public async Task<ActionResult<HighLowMarginProductUsageResponse>> HighLowMarginProductUsage(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        // An unparseable date yields an automatic 400 from ApiController model validation, so a
        // null here means the parameter was absent or empty.
        var response = await _highLowMarginProductUsageReportService.GetReportAsync(
            fromDate,
            toDate,
            cancellationToken);
        return Ok(response);
    }

    [HttpGet("high-margin-product-buyer-group")]
    public async Task<ActionResult<HighMarginProductBuyerGroupResponse>> HighMarginProductBuyerGroup(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var response = await _highMarginProductBuyerGroupReportService.GetReportAsync(
            fromDate,
            toDate,
            cancellationToken);
        return Ok(response);
    }

    [HttpGet("low-margin-product-dependence")]
    public async Task<ActionResult<LowMarginProductDependenceResponse>> LowMarginProductDependence(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var response = await _lowMarginProductDependenceReportService.GetReportAsync(
            fromDate,
            toDate,
            cancellationToken);
        return Ok(response);
    }

    [HttpGet("scheme-discount-dependency")]
    public async Task<ActionResult<SchemeDiscountDependencyResponse>> SchemeDiscountDependency(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var response = await _schemeDiscountDependencyReportService.GetReportAsync(
            fromDate,
            toDate,
            cancellationToken);
        // Like the other actions, this one does not catch exceptions from the service, so they
        // propagate to the pipeline.
        return Ok(response);
    }
}
