/*
 * Lists products, with filtered lists for low stock, out of stock and stock alerts, and returns
 * the detail of a single product, all through one product service behind authentication. The four
 * list actions share the same paging and search query values and differ only in which service
 * method they call. The detail action is the only one that maps service outcomes to 400 and 404
 * responses.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Product;

namespace PmsAdvanceOnline.Api.Controllers.V1;

[ApiController]
[Authorize]
[Route("api/v1/products")]
public class ProductsController : ControllerBase
{
    private readonly IProductService _productService;

    public ProductsController(IProductService productService)
    {
        _productService = productService;
    }

    /// <summary>
    /// Defaults are 50 items from offset 0 with no search. Neither limit nor offset is checked
    /// here, so negative or very large values reach the service as sent.
    /// </summary>
    [HttpGet]
    public async Task<ActionResult<IReadOnlyList<ProductListItemResponse>>> List(
        [FromQuery] int limit = 50,
        [FromQuery] int offset = 0,
        [FromQuery] string? search = null,
        CancellationToken cancellationToken = default)
    {
        var response = await _productService.GetProductsAsync(limit, offset, search, cancellationToken);
        return Ok(response);
    }

    [HttpGet("low-stock")]
    public async Task<ActionResult<IReadOnlyList<ProductListItemResponse>>> LowStock(
        [FromQuery] int limit = 50,
        [FromQuery] int offset = 0,
        [FromQuery] string? search = null,
        CancellationToken cancellationToken = default)
    {
        var response = await _productService.GetLowStockProductsAsync(limit, offset, search, cancellationToken);
        return Ok(response);
    }

    [HttpGet("out-of-stock")]
    public async Task<ActionResult<IReadOnlyList<ProductListItemResponse>>> OutOfStock(
        [FromQuery] int limit = 50,
        [FromQuery] int offset = 0,
        [FromQuery] string? search = null,
        CancellationToken cancellationToken = default)
    {
        var response = await _productService.GetOutOfStockProductsAsync(limit, offset, search, cancellationToken);
        return Ok(response);
    }

    [HttpGet("stock-alerts")]
    public async Task<ActionResult<IReadOnlyList<ProductListItemResponse>>> StockAlerts(
        [FromQuery] int limit = 50,
        [FromQuery] int offset = 0,
        [FromQuery] string? search = null,
        CancellationToken cancellationToken = default)
    {
        var response = await _productService.GetStockAlertProductsAsync(limit, offset, search, cancellationToken);
        return Ok(response);
    }

    /// <summary>
    /// The int route constraint lets only numeric segments reach Detail, so a path such as
    /// products/abc does not bind to this action.
    /// </summary>
    [HttpGet("{productCode:int}")]
    public async Task<ActionResult<ProductDetailResponse>> Detail(int productCode, CancellationToken cancellationToken)
    {
        ProductDetailResponse? product;
        try
        {
            product = await _productService.GetProductDetailAsync(productCode, cancellationToken);
        }
        catch (InvalidOperationException ex)
        {
            // The service rejects codes of zero or less; that is the caller's mistake, a 400.
            return BadRequest(new { message = ex.Message });
        }

        // A null result means the code passed the service's checks but no product exists, and that
        // is reported as 404 rather than an empty 200.
        if (product is null)
        {
            return NotFound(new { message = "Product not found." });
        }

        return Ok(product);
    }
}
