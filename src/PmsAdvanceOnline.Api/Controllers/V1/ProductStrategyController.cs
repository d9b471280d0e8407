/*
 * Serves five product strategy reports, from product type demand through frequently bought
 * together items, as authenticated GETs. The controller holds one injected report service per
 * action and no other state. Each action forwards the optional fromDate and toDate query values
 * and the request's cancellation token to its service, then returns the result with 200. No date
 * checking or shaping happens here, so filtering, defaults for missing bounds and empty-period
 * handling live in the services. Adding a report takes a service, a field, a constructor parameter
 * and an action.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Api.Controllers.V1;

[ApiController]
[Authorize]
[Route("api/v1/product-strategy")]
public class ProductStrategyController : ControllerBase
{
    private readonly IProductTypeDemandReportService _productTypeDemandReportService;
    private readonly ICategoryContributionReportService _categoryContributionReportService;
    private readonly IBrandPenetrationReportService _brandPenetrationReportService;
    private readonly ICustomerProductAdoptionCountReportService _customerProductAdoptionCountReportService;
    private readonly IFrequentlyBoughtTogetherItemsReportService _frequentlyBoughtTogetherItemsReportService;

    /// <summary>
    /// All five services are injected at once, so every one must be registered for the controller
    /// to be built, even for a request that uses only one of them.
    /// </summary>
    public ProductStrategyController(
        IProductTypeDemandReportService productTypeDemandReportService,
        ICategoryContributionReportService categoryContributionReportService,
        IBrandPenetrationReportService brandPenetrationReportService,
        ICustomerProductAdoptionCountReportService customerProductAdoptionCountReportService,
        IFrequentlyBoughtTogetherItemsReportService frequentlyBoughtTogetherItemsReportService)
    {
        _productTypeDemandReportService = productTypeDemandReportService;
        _categoryContributionReportService = categoryContributionReportService;
        _brandPenetrationReportService = brandPenetrationReportService;
        _customerProductAdoptionCountReportService = customerProductAdoptionCountReportService;
        _frequentlyBoughtTogetherItemsReportService = frequentlyBoughtTogetherItemsReportService;
    }

    [HttpGet("product-type-demand-report")]
    public async Task<ActionResult<ProductTypeDemandReportResponse>> ProductTypeDemandReport(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        // ASP.NET Core binds the cancellation token to the request being aborted, so a client
        // disconnect can stop the service's work.
        var response = await _productTypeDemandReportService.GetReportAsync(fromDate, toDate, cancellationToken);
        return Ok(response);
    }

    [HttpGet("category-contribution-report")]
    public async Task<ActionResult<CategoryContributionReportResponse>> CategoryContributionReport(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var response = await _categoryContributionReportService.GetReportAsync(fromDate, toDate, cancellationToken);
        return Ok(response);
    }

    [HttpGet("brand-penetration-report")]
    public async Task<ActionResult<BrandPenetrationReportResponse>> BrandPenetrationReport(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var response = await _brandPenetrationReportService.GetReportAsync(fromDate, toDate, cancellationToken);
        return Ok(response);
    }

    [HttpGet("customer-product-adoption-count")]
    public async Task<ActionResult<CustomerProductAdoptionCountResponse>> CustomerProductAdoptionCount(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var response = await _customerProductAdoptionCountReportService.GetReportAsync(fromDate, toDate, cancellationToken);
        return Ok(response);
    }

    [HttpGet("frequently-bought-together-items")]
    public async Task<ActionResult<FrequentlyBoughtTogetherItemsResponse>> FrequentlyBoughtTogetherItems(
        [FromQuery] DateTime? fromDate,
        [FromQuery] DateTime? toDate,
        CancellationToken cancellationToken)
    {
        // As with the other actions, exceptions from the service are not caught here and reach
        // whatever middleware the pipeline has.
        var response = await _frequentlyBoughtTogetherItemsReportService.GetReportAsync(fromDate, toDate, cancellationToken);
        return Ok(response);
    }
}
