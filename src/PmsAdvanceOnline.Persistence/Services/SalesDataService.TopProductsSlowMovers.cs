/*
 * Builds a report that ranks every product in a stock snapshot by its sales within a date range
 * and flags fast and slow movers. The method loads the product snapshot, the sale lines in the
 * range, and each product's all-time last sale date. It groups the sale lines in memory into
 * per-product metrics, then combines these with the snapshot into one row per product. From those
 * rows it derives the summary counts and two short lists of at most 12 products each.
 */
using Microsoft.EntityFrameworkCore;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;
using PmsAdvanceOnline.Domain.Entities;
using PmsAdvanceOnline.Persistence.Database;

namespace PmsAdvanceOnline.Persistence.Services;

public partial class SalesDataService : ISalesDataService
{
    public async Task<TopProductsSlowMoversResponse> GetTopProductsSlowMoversReportAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken = default)
    {
        var (fromDateValue, toDateValue, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);
        // One context from the factory serves all three queries and is disposed when the method
        // returns.
        await using var dbContext = _dbContextFactory.CreateDbContext();

        // The snapshot fixes which products get rows, so products with no sales in the range still
        // appear with zero metrics.
        var products = await BuildProductSnapshotQuery(dbContext).ToListAsync(cancellationToken);
        // Sale headers and details are matched on invoice number and brought into memory as flat
        // lines, and the upper bound is exclusive. Revenue takes NetAmount first, then Amount,
        // then Quantity × Rate with nulls as 0; for example, with both amounts null, Quantity 4
        // and Rate 2.5 give 10.
        var saleLines = await dbContext.Sales
            .AsNoTracking()
            .Where(sale => sale.InvDate != null
                           && sale.InvDate >= fromDateValue
                           && sale.InvDate < toExclusiveDate
                           && sale.InvNo != null)
            .Join(dbContext.SaleDetails.AsNoTracking(),
                sale => sale.InvNo,
                detail => detail.InvNo,
                (sale, detail) => new { sale, detail })
            .Where(joined => joined.detail.PNo1 != null)
            .Select(joined => new
            {
                ProductCode = joined.detail.PNo1!.Value,
                InvoiceNo = joined.sale.InvNo!,
                CustomerCode = joined.sale.PCode ?? 0,
                InvoiceDate = joined.sale.InvDate,
                Quantity = joined.detail.Quantity ?? 0,
                Revenue = joined.detail.NetAmount ?? joined.detail.Amount ?? ((joined.detail.Quantity ?? 0) * (joined.detail.Rate ?? 0))
            })
            .ToListAsync(cancellationToken);

        // This query ignores the date range, so it gives each product's last sale ever; it is used
        // only when a product has no sale inside the range.
        var lastSalesOverall = await dbContext.Sales
            .AsNoTracking()
            .Where(sale => sale.InvDate != null && sale.InvNo != null)
            .Join(dbContext.SaleDetails.AsNoTracking(),
                sale => sale.InvNo,
                detail => detail.InvNo,
                (sale, detail) => new { sale, detail })
            .Where(joined => joined.detail.PNo1 != null)
            .GroupBy(joined => joined.detail.PNo1!.Value, joined => joined.sale)
            .Select(g => new
            {
                ProductCode = g.Key,
                LastSoldOn = g.Max(x => x.InvDate)
            })
            .ToDictionaryAsync(x => x.ProductCode, x => x.LastSoldOn, cancellationToken);

        // Invoice numbers are counted once each, ignoring case. Customer codes that are null
        // (mapped to 0) or not positive are left out of the customer count.
        var metricsByProduct = saleLines
            .GroupBy(x => x.ProductCode)
            .ToDictionary(
                g => g.Key,
                g => new
                {
                    InvoiceCount = g.Select(x => x.InvoiceNo).Distinct(StringComparer.OrdinalIgnoreCase).Count(),
                    CustomerCount = g.Where(x => x.CustomerCode > 0).Select(x => x.CustomerCode).Distinct().Count(),
                    Quantity = g.Sum(x => x.Quantity),
                    Revenue = g.Sum(x => x.Revenue),
                    LastSoldOn = g.Max(x => x.InvoiceDate)
                });

        // Keys and Values of the same unmodified Dictionary enumerate in matching order, which is
        // what lets Zip pair each product code with its own share.
        var totalRevenue = metricsByProduct.Values.Sum(x => x.Revenue);
        // Shares are taken so that they add up to 100 (see ToSharePercents).
        var sharesByProduct = metricsByProduct.Keys
            .Zip(ToSharePercents(metricsByProduct.Values.Select(x => (decimal)x.Revenue).ToList()))
            .ToDictionary(x => x.First, x => x.Second);
        var today = DateTime.Today;

        var rows = products
            .Select(product =>
            {
                metricsByProduct.TryGetValue(product.ProductCode, out var metrics);
                // In-range metrics win; otherwise the all-time last sale is used, and the result
                // stays null for a product never sold.
                var lastSoldOn = metrics?.LastSoldOn ?? (lastSalesOverall.TryGetValue(product.ProductCode, out var overallLastSale) ? overallLastSale : null);
                // Both a sale today and no sale ever give 0 days, and the clamp stops future-dated
                // sales from giving negative values.
                var daysSinceLastSale = lastSoldOn.HasValue
                    ? Math.Max(0, (today - lastSoldOn.Value.Date).Days)
                    : 0;
                var quantitySold = (decimal)(metrics?.Quantity ?? 0d);
                // The current stock stands in as the average stock.
                var averageStock = product.CurrentStock;
                // Example: 30 units sold against 120 in stock gives 0.25, below the 0.5 slow-mover
                // threshold; zero or negative stock gives a ratio of 0.
                var turnoverRatio = averageStock > 0 ? Math.Round(quantitySold / averageStock, 2) : 0m;

                // Rows are ordered by revenue descending, then quantity descending, then name.
                return new TopProductsSlowMoverRowResponse
                {
                    ProductCode = product.ProductCode,
                    ProductName = product.ProductName,
                    Description = product.Description,
                    Category = product.Category,
                    Unit = product.Unit,
                    PackingLabel = product.PackingLabel,
                    InventoryGroup = product.InventoryGroup,
                    PurchaseRate = ToMoney(product.PurchaseRate),
                    SaleRate = ToMoney(product.SaleRate),
                    MRP = ToMoney(product.MRP),
                    OpeningStock = product.OpeningStock,
                    CurrentStock = product.CurrentStock,
                    InvoiceCount = metrics?.InvoiceCount ?? 0,
                    CustomerCount = metrics?.CustomerCount ?? 0,
                    QuantitySold = quantitySold,
                    Revenue = ToMoney(metrics?.Revenue),
                    SalesSharePercent = sharesByProduct.TryGetValue(product.ProductCode, out var share) ? share : 0m,
                    LastSaleDate = lastSoldOn,
                    DaysSinceLastSale = daysSinceLastSale,
                    AverageStock = averageStock,
                    StockTurnoverRatio = turnoverRatio
                };
            })
            .OrderByDescending(x => x.Revenue)
            .ThenByDescending(x => x.QuantitySold)
            .ThenBy(x => x.ProductName)
            .ToList();

        // A stocked product with no sales has a ratio of 0, so NoMovementProducts is a subset of
        // SlowMoverProducts. TotalQuantitySold is summed from the raw sale lines rather than from
        // the rows.
        return new TopProductsSlowMoversResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDateValue,
            ToDate = toDateValue,
            TotalTrackedProducts = rows.Count,
            ProductsWithSales = rows.Count(x => x.QuantitySold > 0),
            SlowMoverProducts = rows.Count(x => x.CurrentStock > 0 && x.StockTurnoverRatio < 0.5m),
            NoMovementProducts = rows.Count(x => x.CurrentStock > 0 && x.QuantitySold <= 0),
            TotalQuantitySold = ToMoney(saleLines.Sum(x => x.Quantity)),
            TotalRevenue = ToMoney(totalRevenue),
            TopDemandProducts = rows
                .Where(x => x.QuantitySold > 0)
                .OrderByDescending(x => x.QuantitySold)
                .ThenByDescending(x => x.Revenue)
                .ThenByDescending(x => x.InvoiceCount)
                .ThenBy(x => x.ProductName)
                .Take(12)
                .ToList(),
            SlowMovers = rows
                .Where(x => x.CurrentStock > 0 && (x.QuantitySold <= 0 || x.StockTurnoverRatio < 0.5m))
                .OrderBy(x => x.QuantitySold)
                .ThenByDescending(x => x.CurrentStock)
                .ThenByDescending(x => x.DaysSinceLastSale)
                .ThenBy(x => x.ProductName)
                .Take(12)
                .ToList(),
            Products = rows
        };
    }
}
