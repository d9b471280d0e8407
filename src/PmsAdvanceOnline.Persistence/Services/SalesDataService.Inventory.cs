using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using PmsAdvanceOnline.Contracts.Product;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Persistence.Services;

/// <summary>
/// Product lists and stock reports, all read from the product snapshot. A product is low when its
/// minimum is above zero and its summed stock is below it; it is out of stock when its summed stock
/// is zero or less (a product with no stock rows sums to 0); a stock alert is low or out.
/// </summary>
public partial class SalesDataService
{
    private static readonly Expression<Func<ProductSnapshot, bool>> LowStockFilter =
        x => x.MinimumStock > 0 && x.CurrentStock < x.MinimumStock;

    private static readonly Expression<Func<ProductSnapshot, bool>> OutOfStockFilter =
        x => x.CurrentStock <= 0;

    private static readonly Expression<Func<ProductSnapshot, bool>> StockAlertFilter =
        x => (x.MinimumStock > 0 && x.CurrentStock < x.MinimumStock) || x.CurrentStock <= 0;

    public Task<IReadOnlyList<ProductListItemResponse>> GetProductsAsync(int limit, int offset, string? search, CancellationToken cancellationToken)
        => ReadProductPageAsync(null, limit, offset, search, cancellationToken);

    public Task<IReadOnlyList<ProductListItemResponse>> GetLowStockProductsAsync(int limit, int offset, string? search, CancellationToken cancellationToken)
        => ReadProductPageAsync(LowStockFilter, limit, offset, search, cancellationToken);

    public Task<IReadOnlyList<ProductListItemResponse>> GetOutOfStockProductsAsync(int limit, int offset, string? search, CancellationToken cancellationToken)
        => ReadProductPageAsync(OutOfStockFilter, limit, offset, search, cancellationToken);

    public Task<IReadOnlyList<ProductListItemResponse>> GetStockAlertProductsAsync(int limit, int offset, string? search, CancellationToken cancellationToken)
        => ReadProductPageAsync(StockAlertFilter, limit, offset, search, cancellationToken);

    /// <summary>
    /// Every product with counts by state, the total quantity and its value at purchase rate.
    /// </summary>
    public async Task<StockSummaryResponse> GetStockSummaryAsync(CancellationToken cancellationToken)
    {
        var products = await ReadStockRowsAsync(null, cancellationToken);
        return new StockSummaryResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            TotalProducts = products.Count,
            InStockProducts = products.Count(x => !x.IsOutOfStock),
            LowStockProducts = products.Count(x => x.IsLowStock),
            OutOfStockProducts = products.Count(x => x.IsOutOfStock),
            TotalQuantity = products.Sum(x => x.CurrentStock),
            TotalStockValue = ToMoney(products.Sum(x => x.StockValue)),
            Products = products
        };
    }

    public async Task<LowStockReportResponse> GetLowStockReportAsync(CancellationToken cancellationToken)
    {
        var products = await ReadStockRowsAsync(LowStockFilter, cancellationToken);
        return new LowStockReportResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            ProductCount = products.Count,
            TotalShortageQuantity = products.Sum(x => x.ShortageQuantity),
            Products = products
        };
    }

    public async Task<OutOfStockReportResponse> GetOutOfStockReportAsync(CancellationToken cancellationToken)
    {
        var products = await ReadStockRowsAsync(OutOfStockFilter, cancellationToken);
        return new OutOfStockReportResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            ProductCount = products.Count,
            Products = products
        };
    }

    public async Task<StockAlertReportResponse> GetStockAlertReportAsync(CancellationToken cancellationToken)
    {
        var products = await ReadStockRowsAsync(StockAlertFilter, cancellationToken);
        return new StockAlertReportResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            ProductCount = products.Count,
            LowStockCount = products.Count(x => x.IsLowStock),
            OutOfStockCount = products.Count(x => x.IsOutOfStock),
            Products = products
        };
    }

    /// <summary>
    /// One page of products ordered by name then code. A search matches name, company, category or
    /// group anywhere in the text; a numeric search also matches that exact product code.
    /// </summary>
    private async Task<IReadOnlyList<ProductListItemResponse>> ReadProductPageAsync(
        Expression<Func<ProductSnapshot, bool>>? filter,
        int limit,
        int offset,
        string? search,
        CancellationToken cancellationToken)
    {
        await using var dbContext = _dbContextFactory.CreateDbContext();

        var query = BuildProductSnapshotQuery(dbContext);
        if (filter != null)
        {
            query = query.Where(filter);
        }

        if (!string.IsNullOrWhiteSpace(search))
        {
            var term = search.Trim();
            var like = $"%{term}%";
            var code = int.TryParse(term, out var parsedCode) ? parsedCode : (int?)null;
            query = query.Where(x =>
                x.ProductCode == code ||
                EF.Functions.Like(x.ProductName, like) ||
                EF.Functions.Like(x.CompanyName, like) ||
                EF.Functions.Like(x.Category, like) ||
                EF.Functions.Like(x.InventoryGroup, like));
        }

        var products = await query
            .OrderBy(x => x.ProductName)
            .ThenBy(x => x.ProductCode)
            .Skip(offset)
            .Take(limit)
            .ToListAsync(cancellationToken);

        return products.Select(ToProductListItem).ToList();
    }

    /// <summary>
    /// Every product passing the filter (all products when it is null), ordered by name then code.
    /// </summary>
    private async Task<List<ProductListItemResponse>> ReadStockRowsAsync(
        Expression<Func<ProductSnapshot, bool>>? filter,
        CancellationToken cancellationToken)
    {
        await using var dbContext = _dbContextFactory.CreateDbContext();

        var query = BuildProductSnapshotQuery(dbContext);
        if (filter != null)
        {
            query = query.Where(filter);
        }

        var products = await query
            .OrderBy(x => x.ProductName)
            .ThenBy(x => x.ProductCode)
            .ToListAsync(cancellationToken);

        return products.Select(ToProductListItem).ToList();
    }

    /// <summary>
    /// The shortage is what a low product lacks to reach its minimum; it is 0 for any other product.
    /// </summary>
    private static ProductListItemResponse ToProductListItem(ProductSnapshot product)
    {
        var isLowStock = product.MinimumStock > 0 && product.CurrentStock < product.MinimumStock;
        return new ProductListItemResponse
        {
            ProductCode = product.ProductCode,
            ProductName = product.ProductName,
            CompanyName = product.CompanyName,
            Category = product.Category,
            InventoryGroup = product.InventoryGroup,
            UnitName = product.UnitName,
            PurchaseRate = ToMoney(product.PurchaseRate),
            SaleRate = ToMoney(product.SaleRate),
            Mrp = ToMoney(product.MRP),
            CurrentStock = product.CurrentStock,
            MinimumStock = product.MinimumStock,
            ShortageQuantity = isLowStock ? product.MinimumStock - product.CurrentStock : 0m,
            StockValue = ToMoney(product.StockValue),
            IsLowStock = isLowStock,
            IsOutOfStock = product.CurrentStock <= 0
        };
    }
}
