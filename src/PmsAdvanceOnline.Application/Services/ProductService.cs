/*
 * Normalizes paging and product code arguments, then hands each product query to the sales data
 * service and returns its task unawaited. The four list methods share the same rule: limit is
 * clamped to 1 through 200, a negative offset becomes 0, and search passes through unchanged, null
 * included. Product detail rejects a non-positive code with an exception instead of querying.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Product;

namespace PmsAdvanceOnline.Application.Services;

public class ProductService : IProductService
{
    private readonly ISalesDataService _salesDataService;

    public ProductService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<IReadOnlyList<ProductListItemResponse>> GetProductsAsync(
        int limit,
        int offset,
        string? search,
        CancellationToken cancellationToken)
    {
        // Bounds the page size: a limit of 0 or -5 becomes 1, and 500 becomes 200. The other list
        // methods below repeat this clamp and offset floor, so a change to the limits must be made
        // in all four places.
        var safeLimit = Math.Clamp(limit, 1, 200);
        var safeOffset = Math.Max(offset, 0);
        return _salesDataService.GetProductsAsync(safeLimit, safeOffset, search, cancellationToken);
    }

    public Task<IReadOnlyList<ProductListItemResponse>> GetLowStockProductsAsync(
        int limit,
        int offset,
        string? search,
        CancellationToken cancellationToken)
    {
        var safeLimit = Math.Clamp(limit, 1, 200);
        var safeOffset = Math.Max(offset, 0);
        return _salesDataService.GetLowStockProductsAsync(safeLimit, safeOffset, search, cancellationToken);
    }

    public Task<IReadOnlyList<ProductListItemResponse>> GetOutOfStockProductsAsync(
        int limit,
        int offset,
        string? search,
        CancellationToken cancellationToken)
    {
        var safeLimit = Math.Clamp(limit, 1, 200);
        var safeOffset = Math.Max(offset, 0);
        return _salesDataService.GetOutOfStockProductsAsync(safeLimit, safeOffset, search, cancellationToken);
    }

    public Task<IReadOnlyList<ProductListItemResponse>> GetStockAlertProductsAsync(
        int limit,
        int offset,
        string? search,
        CancellationToken cancellationToken)
    {
        var safeLimit = Math.Clamp(limit, 1, 200);
        var safeOffset = Math.Max(offset, 0);
        return _salesDataService.GetStockAlertProductsAsync(safeLimit, safeOffset, search, cancellationToken);
    }

    public Task<ProductDetailResponse> GetProductDetailAsync(int productCode, CancellationToken cancellationToken)
    {
        // Codes of zero or below never reach the data service; for example, productCode 0 throws
        // InvalidOperationException at once.
        if (productCode <= 0)
        {
            throw new InvalidOperationException("Valid product code is required.");
        }

        return _salesDataService.GetProductDetailAsync(productCode, cancellationToken);
    }
}
