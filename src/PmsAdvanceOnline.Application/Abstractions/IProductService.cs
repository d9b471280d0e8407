/*
 * Exposes product lookups: four paged lists that share one set of parameters (limit, offset and an
 * optional search string) and a single product detail fetched by integer code. The lists cover all
 * products, low stock, out of stock and stock alerts. A caller chooses the view by calling a
 * different method, not by passing an argument.
 */
using PmsAdvanceOnline.Contracts.Product;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IProductService
{
    Task<IReadOnlyList<ProductListItemResponse>> GetProductsAsync(
        int limit,
        int offset,
        string? search,
        CancellationToken cancellationToken);

    Task<IReadOnlyList<ProductListItemResponse>> GetLowStockProductsAsync(
        int limit,
        int offset,
        string? search,
        CancellationToken cancellationToken);

    Task<IReadOnlyList<ProductListItemResponse>> GetOutOfStockProductsAsync(
        int limit,
        int offset,
        string? search,
        CancellationToken cancellationToken);

    Task<IReadOnlyList<ProductListItemResponse>> GetStockAlertProductsAsync(
        int limit,
        int offset,
        string? search,
        CancellationToken cancellationToken);

    Task<ProductDetailResponse> GetProductDetailAsync(int productCode, CancellationToken cancellationToken);
}
