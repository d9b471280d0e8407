/*
 * Serves order reports to authorized callers. The overview and pending-orders endpoints share
 * IOrderReportService, and average order value uses its own service. Each forwards the optional
 * date range and the request's cancellation token, and returns the result as a 200.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Orders;

namespace PmsAdvanceOnline.Api.Controllers.V1;

[ApiController]
[Authorize]
[Route("api/v1/orders")]
public class OrdersController : ControllerBase
{
    private readonly IOrderReportService _orderReportService;
    private readonly IAverageOrderValueReportService _averageOrderValueReportService;

    public OrdersController(IOrderReportService orderReportService, IAverageOrderValueReportService averageOrderValueReportService)
    {
        _orderReportService = orderReportService;
        _averageOrderValueReportService = averageOrderValueReportService;
    }

    /// <summary>
    /// With both dates omitted, null values reach the service, which chooses the default range.
    /// </summary>
    [HttpGet("overview")]
    public async Task<ActionResult<WebOrderOverviewResponse>> Overview(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var response = await _orderReportService.GetOverviewAsync(fromDate, toDate, cancellationToken);
        return Ok(response);
    }

    [HttpGet("pending-orders")]
    public async Task<ActionResult<PendingOrdersReportResponse>> PendingOrders(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        // No validation here; an exception from the service is not caught by this controller.
        var response = await _orderReportService.GetPendingOrdersAsync(fromDate, toDate, cancellationToken);
        return Ok(response);
    }

    [HttpGet("average-order-value")]
    public async Task<ActionResult<AverageOrderValueResponse>> AverageOrderValue(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        // Any range checks, such as a from date after the to date, are the service's to make.
        var response = await _averageOrderValueReportService.GetReportAsync(fromDate, toDate, cancellationToken);
        return Ok(response);
    }
}
