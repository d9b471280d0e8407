/*
 * Serves product analytics reports to authorized callers: top products with slow movers,
 * brand-wise sales and category-wise sales. Each GET forwards the optional fromDate and toDate
 * query values and the request's cancellation token to its own report service. It returns the
 * response as a 200, with no validation or error mapping here.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Api.Controllers.V1;

[ApiController]
[Authorize]
[Route("api/v1/product-analytics")]
public class ProductAnalyticsController : ControllerBase
{
    /// <summary>
    /// One service per endpoint; the controller holds no other state.
    /// </summary>
    private readonly ITopProductsSlowMoversReportService _topProductsSlowMoversReportService;
    private readonly IBrandWiseSalesReportService _brandWiseSalesReportService;
    private readonly ICategoryWiseSalesReportService _categoryWiseSalesReportService;

    public ProductAnalyticsController(
        ITopProductsSlowMoversReportService topProductsSlowMoversReportService,
        IBrandWiseSalesReportService brandWiseSalesReportService,
        ICategoryWiseSalesReportService categoryWiseSalesReportService)
    {
        _topProductsSlowMoversReportService = topProductsSlowMoversReportService;
        _brandWiseSalesReportService = brandWiseSalesReportService;
        _categoryWiseSalesReportService = categoryWiseSalesReportService;
    }

    /// <summary>
    /// Both dates are optional and reach the service as null when absent.
    /// </summary>
    [HttpGet("top-products-slow-movers")]
    public async Task<ActionResult<TopProductsSlowMoversResponse>> TopProductsSlowMovers(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var response = await _topProductsSlowMoversReportService.GetReportAsync(fromDate, toDate, cancellationToken);
        return Ok(response);
    }

    /// <summary>
    /// Exceptions from the service pass through this controller uncaught.
    /// </summary>
    [HttpGet("brand-wise-sales")]
    public async Task<ActionResult<BrandWiseSalesResponse>> BrandWiseSales(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var response = await _brandWiseSalesReportService.GetReportAsync(fromDate, toDate, cancellationToken);
        return Ok(response);
    }

    /// <summary>
    /// Aborting the request cancels the report through the bound CancellationToken.
    /// </summary>
    [HttpGet("category-wise-sales")]
    public async Task<ActionResult<CategoryWiseSalesResponse>> CategoryWiseSales(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var response = await _categoryWiseSalesReportService.GetReportAsync(fromDate, toDate, cancellationToken);
        return Ok(response);
    }
}
