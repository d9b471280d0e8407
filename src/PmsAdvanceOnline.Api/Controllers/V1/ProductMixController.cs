/*
 * Exposes four read-only product mix reports as authenticated GET endpoints under one route
 * prefix, each a thin pass-through to its own report service. Every action takes the same optional
 * fromDate and toDate query values and hands them unchanged, with the request's cancellation
 * token, to that service's GetReportAsync. It then wraps the result in a 200 response. No action
 * checks the dates itself, so rules such as a missing bound or fromDate after toDate are left to
 * the services.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Api.Controllers.V1;

[ApiController]
[Authorize]
[Route("api/v1/product-mix")]
public class ProductMixController : ControllerBase
{
    private readonly IUniqueProductsPurchasedCountReportService _uniqueProductsPurchasedCountReportService;
    private readonly IProductTypeWisePurchaseSummaryReportService _productTypeWisePurchaseSummaryReportService;
    private readonly ICategoryWisePurchaseShareReportService _categoryWisePurchaseShareReportService;
    private readonly IBrandWisePurchaseMixReportService _brandWisePurchaseMixReportService;

    /// <summary>
    /// Each service comes from dependency injection, and the controller never creates or disposes
    /// them, so their lifetime is set by registration.
    /// </summary>
    public ProductMixController(
        IUniqueProductsPurchasedCountReportService uniqueProductsPurchasedCountReportService,
        IProductTypeWisePurchaseSummaryReportService productTypeWisePurchaseSummaryReportService,
        ICategoryWisePurchaseShareReportService categoryWisePurchaseShareReportService,
        IBrandWisePurchaseMixReportService brandWisePurchaseMixReportService)
    {
        _uniqueProductsPurchasedCountReportService = uniqueProductsPurchasedCountReportService;
        _productTypeWisePurchaseSummaryReportService = productTypeWisePurchaseSummaryReportService;
        _categoryWisePurchaseShareReportService = categoryWisePurchaseShareReportService;
        _brandWisePurchaseMixReportService = brandWisePurchaseMixReportService;
    }

    [HttpGet("unique-products-purchased-count")]
    public async Task<ActionResult<UniqueProductsPurchasedCountResponse>> UniqueProductsPurchasedCount(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        // Both dates may be null when omitted from the query. A value that cannot be parsed as a
        // date makes ApiController answer 400 before this line runs.
        var response = await _uniqueProductsPurchasedCountReportService.GetReportAsync(
            fromDate,
            toDate,
            cancellationToken);
        return Ok(response);
    }

    [HttpGet("product-type-wise-purchase-summary")]
    public async Task<ActionResult<ProductTypeWisePurchaseSummaryResponse>> ProductTypeWisePurchaseSummary(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var response = await _productTypeWisePurchaseSummaryReportService.GetReportAsync(
            fromDate,
            toDate,
            cancellationToken);
        return Ok(response);
    }

    /// <summary>
    /// The same pattern repeats here: the dates and token go to the category share service, and its
    /// result is not inspected.
    /// </summary>
    [HttpGet("category-wise-purchase-share")]
    public async Task<ActionResult<CategoryWisePurchaseShareResponse>> CategoryWisePurchaseShare(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var response = await _categoryWisePurchaseShareReportService.GetReportAsync(
            fromDate,
            toDate,
            cancellationToken);
        return Ok(response);
    }

    [HttpGet("brand-wise-purchase-mix")]
    public async Task<ActionResult<BrandWisePurchaseMixResponse>> BrandWisePurchaseMix(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var response = await _brandWisePurchaseMixReportService.GetReportAsync(
            fromDate,
            toDate,
            cancellationToken);
        // The service result is passed through without inspection, so any empty-period handling
        // belongs to the service or the client.
        return Ok(response);
    }
}
