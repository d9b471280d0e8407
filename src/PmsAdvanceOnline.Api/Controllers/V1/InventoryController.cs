/*
 * Exposes four authenticated stock reports under api/v1/inventory: stock summary, low stock, stock
 * alerts and out of stock. Each GET action calls its own injected report service with only the
 * request's cancellation token and returns the result with status 200. None of the actions takes
 * query parameters, so these endpoints accept no date or filter input. The controller holds only
 * the injected services, so the actions share no state.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Api.Controllers.V1;

/// <summary>
/// Authorize challenges any unauthenticated request before a report service is called.
/// </summary>
[ApiController]
[Authorize]
[Route("api/v1/inventory")]
public class InventoryController : ControllerBase
{
    private readonly IStockSummaryReportService _stockSummaryReportService;
    private readonly ILowStockReportService _lowStockReportService;
    private readonly IStockAlertReportService _stockAlertReportService;
    private readonly IOutOfStockReportService _outOfStockReportService;

    public InventoryController(
        IStockSummaryReportService stockSummaryReportService,
        ILowStockReportService lowStockReportService,
        IStockAlertReportService stockAlertReportService,
        IOutOfStockReportService outOfStockReportService)
    {
        _stockSummaryReportService = stockSummaryReportService;
        _lowStockReportService = lowStockReportService;
        _stockAlertReportService = stockAlertReportService;
        _outOfStockReportService = outOfStockReportService;
    }

    [HttpGet("stock-summary")]
    public async Task<ActionResult<StockSummaryResponse>> StockSummary(CancellationToken cancellationToken)
    {
        var response = await _stockSummaryReportService.GetReportAsync(cancellationToken);
        return Ok(response);
    }

    /// <summary>
    /// Low stock and stock alerts use separate services, and each service decides which items it
    /// reports.
    /// </summary>
    [HttpGet("low-stock")]
    public async Task<ActionResult<LowStockReportResponse>> LowStock(CancellationToken cancellationToken)
    {
        var response = await _lowStockReportService.GetReportAsync(cancellationToken);
        return Ok(response);
    }

    [HttpGet("stock-alerts")]
    public async Task<ActionResult<StockAlertReportResponse>> StockAlerts(CancellationToken cancellationToken)
    {
        var response = await _stockAlertReportService.GetReportAsync(cancellationToken);
        return Ok(response);
    }

    [HttpGet("out-of-stock")]
    public async Task<ActionResult<OutOfStockReportResponse>> OutOfStock(CancellationToken cancellationToken)
    {
        var response = await _outOfStockReportService.GetReportAsync(cancellationToken);
        return Ok(response);
    }
}
