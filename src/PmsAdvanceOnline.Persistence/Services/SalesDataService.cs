/*
 * Builds a dashboard snapshot from the sales and purchase tables: today and month-to-date KPI
 * totals, a seven-day daily sales trend, and the top eight products and parties by sales value
 * over 30 days. Each figure comes from its own query on one context, awaited in turn. The trend
 * rows are grouped in memory, while the rankings are grouped and ordered in the database. Names
 * for the ranked codes are fetched afterwards through ReadProductNamesAsync and
 * ReadPartyNamesAsync, and every money value goes through ToMoney.
 */
using System.Data;
using System.Linq.Expressions;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Analytics;
using PmsAdvanceOnline.Domain.Entities;
using PmsAdvanceOnline.Persistence.Database;

namespace PmsAdvanceOnline.Persistence.Services;

public partial class SalesDataService : ISalesDataService
{
    public async Task<AnalyticsOverviewResponse> GetAnalyticsOverviewAsync(CancellationToken cancellationToken = default)
    {
        // The context lives only for this call, and the queries are awaited one after another
        // because an EF Core DbContext does not allow concurrent operations.
        await using var dbContext = _dbContextFactory.CreateDbContext();
        var today = DateTime.Today;
        var monthStart = new DateTime(today.Year, today.Month, 1);
        // Every window is half-open, from its start up to midnight tomorrow, so a sale at 23:59
        // today counts and one at midnight tomorrow does not. The dates use local time, while
        // GeneratedAtUtc is UTC.
        var todayExclusive = today.AddDays(1);

        // A stored Total wins; otherwise the value is Gross minus CashDiscount plus ProdWiseTax,
        // with nulls as zero. For example, Total null, Gross 100, CashDiscount 5 and ProdWiseTax
        // 18 gives 113.
        var todaySales = await dbContext.Sales
            .AsNoTracking()
            .Where(x => x.InvDate != null && x.InvDate >= today && x.InvDate < todayExclusive)
            .SumAsync(x => x.Total ?? (x.Gross ?? 0d) - (x.CashDiscount ?? 0d) + (x.ProdWiseTax ?? 0d), cancellationToken);

        var monthSales = await dbContext.Sales
            .AsNoTracking()
            .Where(x => x.InvDate != null && x.InvDate >= monthStart && x.InvDate < todayExclusive)
            .SumAsync(x => x.Total ?? (x.Gross ?? 0d) - (x.CashDiscount ?? 0d) + (x.ProdWiseTax ?? 0d), cancellationToken);

        // Purchases use the same formula, but with SaleTax where sales use ProdWiseTax.
        var todayPurchase = await dbContext.Purchases
            .AsNoTracking()
            .Where(x => x.InvDate != null && x.InvDate >= today && x.InvDate < todayExclusive)
            .SumAsync(x => x.Total ?? (x.Gross ?? 0d) - (x.CashDiscount ?? 0d) + (x.SaleTax ?? 0f), cancellationToken);

        var monthPurchase = await dbContext.Purchases
            .AsNoTracking()
            .Where(x => x.InvDate != null && x.InvDate >= monthStart && x.InvDate < todayExclusive)
            .SumAsync(x => x.Total ?? (x.Gross ?? 0d) - (x.CashDiscount ?? 0d) + (x.SaleTax ?? 0f), cancellationToken);

        var todayInvoiceCount = await dbContext.Sales
            .AsNoTracking()
            .CountAsync(x => x.InvDate != null && x.InvDate >= today && x.InvDate < todayExclusive, cancellationToken);

        // Products with a MinimumStock of zero or less never count as low, however little stock
        // they hold.
        var lowStockCount = await BuildProductSnapshotQuery(dbContext)
            .Where(x => x.MinimumStock > 0 && x.CurrentStock < x.MinimumStock)
            .CountAsync(cancellationToken);

        // Six days back plus today gives seven days of rows.
        var trendFrom = today.AddDays(-6);
        var trendRaw = await dbContext.Sales
            .AsNoTracking()
            .Where(x => x.InvDate != null && x.InvDate >= trendFrom && x.InvDate < todayExclusive)
            .Select(x => new
            {
                InvDate = x.InvDate,
                Value = x.Total ?? (x.Gross ?? 0d) - (x.CashDiscount ?? 0d) + (x.ProdWiseTax ?? 0d)
            })
            .ToListAsync(cancellationToken);

        // Rows are loaded first and then grouped by calendar date in memory, so times within a day
        // fall into the same bucket.
        var trendAgg = trendRaw
            .GroupBy(x => x.InvDate!.Value.Date)
            .ToDictionary(x => x.Key, x => x.Sum(v => v.Value));

        var trend = new List<AnalyticsTrendPointResponse>();
        // All seven days are emitted in order; a day with no sales is missing from trendAgg, so
        // TryGetValue leaves value at 0 and the series has no gaps.
        for (var i = 0; i < 7; i++)
        {
            var day = trendFrom.AddDays(i);
            trendAgg.TryGetValue(day, out var value);
            trend.Add(new AnalyticsTrendPointResponse
            {
                Label = day.ToString("dd MMM"),
                Value = ToMoney(value)
            });
        }

        // Going back 29 days and including today gives 30 days.
        var last30From = today.AddDays(-29);
        // Each detail line is worth Quantity times Rate, minus Discount, plus Tax, e.g. 3 × 10 − 2
        // + 1 = 29. Lines with a null PNo1 are summed together under code 0.
        var topProducts = await dbContext.Sales
            .AsNoTracking()
            .Join(
                dbContext.SaleDetails.AsNoTracking(),
                sale => sale.InvNo,
                detail => detail.InvNo,
                (sale, detail) => new { sale, detail })
            .Where(x =>
                x.sale.InvDate != null &&
                x.sale.InvDate >= last30From &&
                x.sale.InvDate < todayExclusive)
            .GroupBy(x => x.detail.PNo1, x => x.detail)
            .Select(g => new
            {
                ProductCode = g.Key ?? 0,
                Value = g.Sum(x => (x.Quantity ?? 0d) * (x.Rate ?? 0d) - (x.Discount ?? 0d) + (x.Tax ?? 0d))
            })
            .OrderByDescending(x => x.Value)
            .Take(8)
            .ToListAsync(cancellationToken);

        // Code 0 is not looked up, so it is shown as "Product 0".
        var productNames = await ReadProductNamesAsync(dbContext, topProducts
            .Select(x => x.ProductCode)
            .Where(x => x > 0), cancellationToken);

        var topProductsResponse = topProducts.Select(x => new AnalyticsTopItemResponse
        {
            Name = productNames.TryGetValue(x.ProductCode, out var productName) ? productName : $"Product {x.ProductCode}",
            Value = ToMoney(x.Value)
        }).ToList();

        // Sales with no party code are left out of the party ranking.
        var topParties = await dbContext.Sales
            .AsNoTracking()
            .Where(x => x.InvDate != null && x.InvDate >= last30From && x.InvDate < todayExclusive && x.PCode != null)
            .GroupBy(x => x.PCode!.Value)
            .Select(g => new
            {
                PartyCode = g.Key,
                Value = g.Sum(x => x.Total ?? (x.Gross ?? 0d) - (x.CashDiscount ?? 0d) + (x.ProdWiseTax ?? 0d))
            })
            .OrderByDescending(x => x.Value)
            .Take(8)
            .ToListAsync(cancellationToken);

        var partyNames = await ReadPartyNamesAsync(dbContext, topParties.Select(x => x.PartyCode), cancellationToken);
        var topPartiesResponse = topParties.Select(x => new AnalyticsTopItemResponse
        {
            Name = partyNames.TryGetValue(x.PartyCode, out var partyName) ? partyName : $"Party {x.PartyCode}",
            Value = ToMoney(x.Value)
        }).ToList();

        return new AnalyticsOverviewResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            Kpis = new AnalyticsKpiSetResponse
            {
                TodaySales = ToMoney(todaySales),
                MonthSales = ToMoney(monthSales),
                TodayPurchase = ToMoney(todayPurchase),
                MonthPurchase = ToMoney(monthPurchase),
                TodayInvoiceCount = todayInvoiceCount,
                LowStockCount = lowStockCount
            },
            SalesLast7Days = trend,
            TopProducts30Days = topProductsResponse,
            TopParties30Days = topPartiesResponse
        };
    }
}
