/*
 * Publishes five sales reports to signed-in callers, each backed by its own injected report
 * service. Four of them take only an optional date range and return the service's report with 200.
 * The SKU report also needs a customer party code and answers 400 when its service returns null
 * instead of a report.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceOnline.Application.Abstractions;

namespace PmsAdvanceOnline.Api.Controllers.V1;

[ApiController]
[Authorize]
[Route("api/v1/sales-intelligence")]
public class SalesIntelligenceController : ControllerBase
{
    /// <summary>
    /// Each field holds the one service behind a single endpoint, and no action uses another
    /// action's service.
    /// </summary>
    private readonly ITopCustomersByProductVarietyReportService _topCustomersByProductVarietyReportService;
    private readonly ILimitedRangeCustomerListReportService _limitedRangeCustomerListReportService;
    private readonly ICustomerProductInteractionMatrixReportService _customerProductInteractionMatrixReportService;
    private readonly ICustomerWiseSalesReportService _customerWiseSalesReportService;
    private readonly ITopPurchasedSkusReportService _topPurchasedSkusReportService;

    public SalesIntelligenceController(
        ITopCustomersByProductVarietyReportService topCustomersByProductVarietyReportService,
        ILimitedRangeCustomerListReportService limitedRangeCustomerListReportService,
        ICustomerProductInteractionMatrixReportService customerProductInteractionMatrixReportService,
        ICustomerWiseSalesReportService customerWiseSalesReportService,
        ITopPurchasedSkusReportService topPurchasedSkusReportService)
    {
        _topCustomersByProductVarietyReportService = topCustomersByProductVarietyReportService;
        _limitedRangeCustomerListReportService = limitedRangeCustomerListReportService;
        _customerProductInteractionMatrixReportService = customerProductInteractionMatrixReportService;
        _customerWiseSalesReportService = customerWiseSalesReportService;
        _topPurchasedSkusReportService = topPurchasedSkusReportService;
    }

    [HttpGet("top-customers-by-product-variety")]
    public async Task<ActionResult<PmsAdvanceOnline.Contracts.Reports.TopCustomersByProductVarietyResponse>> TopCustomersByProductVariety(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        // A null fromDate or toDate passes through unchanged, and no date validation or ordering
        // check is done before the call.
        var result = await _topCustomersByProductVarietyReportService.GetReportAsync(fromDate, toDate, cancellationToken);
        return Ok(result);
    }

    [HttpGet("limited-range-customer-list")]
    public async Task<ActionResult<PmsAdvanceOnline.Contracts.Reports.LimitedRangeCustomerListResponse>> LimitedRangeCustomerList(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        // This follows the same pattern as the variety report: a date range goes in and the report
        // comes out, with no error mapping, so service exceptions propagate to the pipeline.
        var result = await _limitedRangeCustomerListReportService.GetReportAsync(fromDate, toDate, cancellationToken);
        return Ok(result);
    }

    [HttpGet("customer-product-interaction-matrix")]
    public async Task<ActionResult<PmsAdvanceOnline.Contracts.Reports.CustomerProductInteractionMatrixResponse>> CustomerProductInteractionMatrix(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        // No size limit is applied here, so whatever the service returns is serialized as it is.
        var result = await _customerProductInteractionMatrixReportService.GetReportAsync(fromDate, toDate, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// This is an expression-bodied form of the same date-range pattern and behaves like the
    /// neighbouring report actions.
    /// </summary>
    [HttpGet("customer-wise-sales")]
    public async Task<ActionResult<PmsAdvanceOnline.Contracts.Reports.CustomerWiseSalesResponse>> CustomerWiseSales(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
        => Ok(await _customerWiseSalesReportService.GetReportAsync(fromDate, toDate, cancellationToken));

    /// <summary>
    /// partyCode is a plain int, so a request that omits it binds to 0 and falls into the 400 path
    /// below.
    /// </summary>
    [HttpGet("top-purchased-skus")]
    public async Task<ActionResult<PmsAdvanceOnline.Contracts.Reports.TopPurchasedSkusResponse>> TopPurchasedSkus(
        [FromQuery] int partyCode,
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        // The service answers null for a party code of zero or less.
        var response = await _topPurchasedSkusReportService.GetReportAsync(partyCode, fromDate, toDate, cancellationToken);
        // Only a null response is mapped to 400, so an empty but non-null report still returns
        // 200.
        return response is null ? BadRequest(new { message = "Valid party code is required." }) : Ok(response);
    }
}
