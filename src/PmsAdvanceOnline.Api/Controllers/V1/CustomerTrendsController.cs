/*
 * Exposes five customer-trend reports as authenticated GET endpoints under api/v1/customer-trends,
 * each backed by its own injected report service. Every action reads optional fromDate and toDate
 * from the query string and passes them, with the request's cancellation token, to that service's
 * GetReportAsync. It then returns the result with status 200. The controller holds no state
 * besides the injected services, so the actions are independent and can be called in any order.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Api.Controllers.V1;

/// <summary>
/// Because of ApiController, a query value that cannot be parsed as a DateTime fails model binding
/// and gets an automatic 400 before the action runs. An omitted value simply binds to null.
/// </summary>
[ApiController]
[Authorize]
[Route("api/v1/customer-trends")]
public class CustomerTrendsController : ControllerBase
{
    /// <summary>
    /// Each report service is supplied by the dependency injection container and is used by exactly
    /// one action below.
    /// </summary>
    private readonly IRepeatVsNewProductPurchaseRatioReportService _repeatVsNewProductPurchaseRatioReportService;
    private readonly IAverageOrderSizeReportService _averageOrderSizeReportService;
    private readonly IPurchaseFrequencyReportService _purchaseFrequencyReportService;
    private readonly IMonthOnMonthPurchaseTrendReportService _monthOnMonthPurchaseTrendReportService;
    private readonly ICustomerActivityReportService _customerActivityReportService;

    public CustomerTrendsController(
        IRepeatVsNewProductPurchaseRatioReportService repeatVsNewProductPurchaseRatioReportService,
        IAverageOrderSizeReportService averageOrderSizeReportService,
        IPurchaseFrequencyReportService purchaseFrequencyReportService,
        IMonthOnMonthPurchaseTrendReportService monthOnMonthPurchaseTrendReportService,
        ICustomerActivityReportService customerActivityReportService)
    {
        _repeatVsNewProductPurchaseRatioReportService = repeatVsNewProductPurchaseRatioReportService;
        _averageOrderSizeReportService = averageOrderSizeReportService;
        _purchaseFrequencyReportService = purchaseFrequencyReportService;
        _monthOnMonthPurchaseTrendReportService = monthOnMonthPurchaseTrendReportService;
        _customerActivityReportService = customerActivityReportService;
    }

    [HttpGet("repeat-vs-new-product-purchase-ratio")]
    public async Task<ActionResult<RepeatVsNewProductPurchaseRatioResponse>> RepeatVsNewProductPurchaseRatio(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var response = await _repeatVsNewProductPurchaseRatioReportService.GetReportAsync(fromDate, toDate, cancellationToken);
        return Ok(response);
    }

    [HttpGet("average-order-size")]
    public async Task<ActionResult<AverageOrderSizeResponse>> AverageOrderSize(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var response = await _averageOrderSizeReportService.GetReportAsync(fromDate, toDate, cancellationToken);
        return Ok(response);
    }

    /// <summary>
    /// The full route is api/v1/customer-trends/purchase-frequency-report, and unlike the sibling
    /// routes this path ends in "-report".
    /// </summary>
    [HttpGet("purchase-frequency-report")]
    public async Task<ActionResult<PurchaseFrequencyReportResponse>> PurchaseFrequencyReport(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var response = await _purchaseFrequencyReportService.GetReportAsync(fromDate, toDate, cancellationToken);
        return Ok(response);
    }

    [HttpGet("month-on-month-purchase-trend")]
    public async Task<ActionResult<MonthOnMonthPurchaseTrendResponse>> MonthOnMonthPurchaseTrend(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var response = await _monthOnMonthPurchaseTrendReportService.GetReportAsync(fromDate, toDate, cancellationToken);
        return Ok(response);
    }

    [HttpGet("customer-activity")]
    public async Task<ActionResult<CustomerActivityReportResponse>> CustomerActivity(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
        => Ok(await _customerActivityReportService.GetReportAsync(fromDate, toDate, cancellationToken));
}
