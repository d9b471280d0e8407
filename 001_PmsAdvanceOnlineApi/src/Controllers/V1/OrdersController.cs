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

    public OrdersController(IOrderReportService orderReportService)
    {
        _orderReportService = orderReportService;
    }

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
        var response = await _orderReportService.GetPendingOrdersAsync(fromDate, toDate, cancellationToken);
        return Ok(response);
    }
}
