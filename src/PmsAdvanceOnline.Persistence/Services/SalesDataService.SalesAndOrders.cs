using Microsoft.EntityFrameworkCore;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Dashboard;
using PmsAdvanceOnline.Contracts.Orders;
using PmsAdvanceOnline.Contracts.Purchase;
using PmsAdvanceOnline.Contracts.Sales;
using PmsAdvanceOnline.Persistence.Database;

namespace PmsAdvanceOnline.Persistence.Services;

/// <summary>
/// The sales summary, the purchase register, the dashboard overview and the web order reports.
/// Ranges are half-open like the other reports: InvDate (or OrderDate) from fromDate up to the
/// midnight after toDate.
/// </summary>
public partial class SalesDataService : ISalesDataService
{
    public async Task<SalesSummaryResponse> GetSummaryAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        await using var database = _dbContextFactory.CreateDbContext();
        var toExclusive = toDate.AddDays(1);
        // An invoice's value is its Total when stored, otherwise Gross - CashDiscount + ProdWiseTax.
        var sales = await database.Sales.AsNoTracking()
            .Where(x => x.InvDate != null && x.InvDate >= fromDate && x.InvDate < toExclusive)
            .Select(x => new
            {
                InvDate = x.InvDate!.Value,
                x.PCode,
                Gross = x.Gross ?? 0d,
                Discount = x.CashDiscount ?? 0d,
                Tax = x.ProdWiseTax ?? 0d,
                Value = x.Total ?? (x.Gross ?? 0d) - (x.CashDiscount ?? 0d) + (x.ProdWiseTax ?? 0d)
            })
            .ToListAsync(cancellationToken);

        var netSales = sales.Sum(x => x.Value);
        return new SalesSummaryResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDate,
            ToDate = toDate,
            InvoiceCount = sales.Count,
            CustomerCount = sales.Where(x => x.PCode != null).Select(x => x.PCode).Distinct().Count(),
            GrossTotal = ToMoney(sales.Sum(x => x.Gross)),
            Discount = ToMoney(sales.Sum(x => x.Discount)),
            Tax = ToMoney(sales.Sum(x => x.Tax)),
            NetSales = ToMoney(netSales),
            AverageInvoiceValue = sales.Count == 0 ? 0m : ToMoney(netSales / sales.Count),
            // Only days holding invoices get a row, in date order.
            Days = sales
                .GroupBy(x => x.InvDate.Date)
                .OrderBy(x => x.Key)
                .Select(x => new SalesSummaryDayResponse { Date = x.Key, InvoiceCount = x.Count(), NetSales = ToMoney(x.Sum(v => v.Value)) })
                .ToList()
        };
    }

    public async Task<IReadOnlyList<PurchaseListItemResponse>> GetPurchasesAsync(DateTime fromDate, DateTime toDate, int limit, int offset, string? search, CancellationToken cancellationToken)
    {
        await using var database = _dbContextFactory.CreateDbContext();
        var query = database.Purchases.AsNoTracking().Where(x => x.InvDate != null && x.InvDate >= fromDate && x.InvDate < toDate.AddDays(1));
        if (!string.IsNullOrWhiteSpace(search))
        {
            // As in the invoice list: the invoice number or the supplier's name, ignoring case.
            string term = search.Trim().ToLower();
            query = query.Where(x => x.InvNo != null && x.InvNo.ToLower().Contains(term) || database.Parties.Any(p => p.PCode == x.PCode && p.PName != null && p.PName.ToLower().Contains(term)));
        }
        var purchases = query.OrderByDescending(x => x.InvDate);
        var paged = offset > 0 ? purchases.Skip(offset) : purchases;
        if (limit > 0)
        {
            paged = paged.Take(limit);
        }
        // The lines join their header by Sno; the net total is Total, or Gross - CashDiscount +
        // SaleTax when no Total is stored.
        var rows = await paged.Select(x => new
        {
            x.InvNo,
            x.InvDate,
            SupplierName = database.Parties.Where(p => p.PCode == x.PCode).Select(p => p.PName).FirstOrDefault(),
            TotalQty = database.PurchaseDetails.Where(d => d.Sno == x.Sno).Sum(d => d.Quantity),
            x.Gross,
            x.CashDiscount,
            x.SaleTax,
            NetTotal = x.Total ?? (x.Gross ?? 0d) - (x.CashDiscount ?? 0d) + (x.SaleTax ?? 0f)
        }).ToListAsync(cancellationToken);
        return rows.Select(x => new PurchaseListItemResponse
        {
            InvoiceNo = x.InvNo ?? string.Empty,
            InvoiceDate = x.InvDate,
            SupplierName = x.SupplierName ?? string.Empty,
            TotalQty = (decimal)(x.TotalQty ?? 0d),
            GrossTotal = ToMoney(x.Gross),
            Discount = ToMoney(x.CashDiscount),
            Tax = ToMoney(x.SaleTax),
            NetTotal = ToMoney(x.NetTotal)
        }).ToList();
    }

    /// <summary>
    /// The current state: the own company (lowest Id, as on the invoice print), the last 30 days
    /// including today, the stock counts of the product snapshot and six months of sales.
    /// </summary>
    public async Task<DashboardOverviewResponse> GetDashboardOverviewAsync(CancellationToken cancellationToken)
    {
        var company = (await GetCompanyProfileAsync(cancellationToken)).OrderBy(x => x.Id).FirstOrDefault();
        var monthlySales = await GetMonthlySalesTrendAsync(6, cancellationToken);

        await using var database = _dbContextFactory.CreateDbContext();
        var (fromDay, _, toExclusive) = NormalizeDateRange(null, null);
        var sales = await database.Sales.AsNoTracking()
            .Where(x => x.InvDate != null && x.InvDate >= fromDay && x.InvDate < toExclusive)
            .Select(x => x.Total ?? (x.Gross ?? 0d) - (x.CashDiscount ?? 0d) + (x.ProdWiseTax ?? 0d))
            .ToListAsync(cancellationToken);
        var purchase = await database.Purchases.AsNoTracking()
            .Where(x => x.InvDate != null && x.InvDate >= fromDay && x.InvDate < toExclusive)
            .SumAsync(x => x.Total ?? (x.Gross ?? 0d) - (x.CashDiscount ?? 0d) + (x.SaleTax ?? 0f), cancellationToken);
        // Low stock as in the analytics overview (a positive minimum not reached); out of stock is
        // no stock left.
        var stock = await BuildProductSnapshotQuery(database)
            .Select(x => new { x.CurrentStock, x.MinimumStock })
            .ToListAsync(cancellationToken);

        return new DashboardOverviewResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            Company = company,
            Sales30Days = ToMoney(sales.Sum()),
            InvoiceCount30Days = sales.Count,
            Purchase30Days = ToMoney(purchase),
            ProductCount = stock.Count,
            LowStockCount = stock.Count(x => x.MinimumStock > 0 && x.CurrentStock < x.MinimumStock),
            OutOfStockCount = stock.Count(x => x.CurrentStock <= 0),
            MonthlySales = monthlySales
        };
    }

    /// <summary>
    /// Counts every order of the range per status; the value leaves cancelled orders out.
    /// </summary>
    public async Task<WebOrderOverviewResponse> GetWebOrderOverviewAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        var orders = await ReadWebOrdersAsync(fromDate, toDate, cancellationToken);
        return new WebOrderOverviewResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDate,
            ToDate = toDate,
            TotalOrders = orders.Count,
            CustomerCount = orders.Where(x => x.CustId != null).Select(x => x.CustId).Distinct().Count(),
            TotalValue = ToMoney(orders.Where(x => x.Status != CancelledStatus).Sum(x => x.Amount ?? 0d)),
            Statuses = orders
                .GroupBy(x => x.Status)
                .OrderBy(x => x.Key)
                .Select(x => new WebOrderStatusResponse { Status = x.Key, OrderCount = x.Count(), Value = ToMoney(x.Sum(v => v.Amount ?? 0d)) })
                .ToList()
        };
    }

    /// <summary>
    /// The pending orders of the range, oldest first; a customer's name comes from its
    /// customerlogin account, and the age is counted in days up to today.
    /// </summary>
    public async Task<PendingOrdersReportResponse> GetPendingOrdersReportAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        var pending = (await ReadWebOrdersAsync(fromDate, toDate, cancellationToken))
            .Where(x => x.Status == PendingStatus)
            .OrderBy(x => x.OrderDate)
            .ToList();

        var names = new Dictionary<int, string>();
        await using (var database = _dbContextFactory.CreateDbContext())
        {
            if (pending.Count > 0 && await TableExistsAsync(database.Database.GetDbConnection(), "customerlogin", cancellationToken))
            {
                foreach (var account in await database.QuerySqlRawAsync<PlatformAccountRow>("SELECT custid, custname FROM dbo.customerlogin", cancellationToken))
                {
                    names.TryAdd(account.CustId, account.CustName ?? string.Empty);
                }
            }
        }

        return new PendingOrdersReportResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDate,
            ToDate = toDate,
            PendingCount = pending.Count,
            PendingValue = ToMoney(pending.Sum(x => x.Amount ?? 0d)),
            Orders = pending.Select(x => new PendingOrderResponse
            {
                OrderNo = x.OrderNo ?? string.Empty,
                OrderDate = x.OrderDate,
                CustomerId = x.CustId ?? 0,
                CustomerName = names.TryGetValue(x.CustId ?? 0, out var name) ? name : string.Empty,
                Amount = ToMoney(x.Amount),
                AgeDays = (DateTime.Today - x.OrderDate!.Value.Date).Days
            }).ToList()
        };
    }

    /// <summary>
    /// The average value of the orders of the range that were not cancelled, overall and for each
    /// day holding such orders.
    /// </summary>
    public async Task<AverageOrderValueResponse> GetAverageOrderValueAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        var orders = (await ReadWebOrdersAsync(fromDate, toDate, cancellationToken))
            .Where(x => x.Status != CancelledStatus)
            .ToList();
        var total = orders.Sum(x => x.Amount ?? 0d);
        return new AverageOrderValueResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDate,
            ToDate = toDate,
            OrderCount = orders.Count,
            TotalValue = ToMoney(total),
            AverageOrderValue = orders.Count == 0 ? 0m : ToMoney(total / orders.Count),
            Days = orders
                .GroupBy(x => x.OrderDate!.Value.Date)
                .OrderBy(x => x.Key)
                .Select(x => new AverageOrderValueDayResponse
                {
                    Date = x.Key,
                    OrderCount = x.Count(),
                    TotalValue = ToMoney(x.Sum(v => v.Amount ?? 0d)),
                    AverageOrderValue = ToMoney(x.Sum(v => v.Amount ?? 0d) / x.Count())
                })
                .ToList()
        };
    }

    private const string PendingStatus = "pending";
    private const string CancelledStatus = "cancelled";

    /// <summary>
    /// The web orders dated in the range, with the status trimmed and lower-cased.
    /// </summary>
    private async Task<List<(string? OrderNo, int? CustId, DateTime? OrderDate, string Status, double? Amount)>> ReadWebOrdersAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        await using var database = _dbContextFactory.CreateDbContext();
        var rows = await database.WebOrders.AsNoTracking()
            .Where(x => x.OrderDate != null && x.OrderDate >= fromDate && x.OrderDate < toDate.AddDays(1))
            .ToListAsync(cancellationToken);
        return rows.Select(x => (x.OrderNo, x.CustId, x.OrderDate, (x.Status ?? string.Empty).Trim().ToLowerInvariant(), x.Amount)).ToList();
    }

    private sealed class PlatformAccountRow
    {
        public int CustId { get; set; }
        public string? CustName { get; set; }
    }
}
