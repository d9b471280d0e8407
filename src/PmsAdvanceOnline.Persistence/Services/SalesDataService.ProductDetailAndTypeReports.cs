using Microsoft.EntityFrameworkCore;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Party;
using PmsAdvanceOnline.Contracts.Product;
using PmsAdvanceOnline.Contracts.Reports;
using PmsAdvanceOnline.Domain.Entities;
using PmsAdvanceOnline.Persistence.Database;

namespace PmsAdvanceOnline.Persistence.Services;

public partial class SalesDataService : ISalesDataService
{
    /// <summary>
    /// Builds the product snapshot, then its batch-level stock. Each batch uses the new sale rate
    /// and new MRP when they are above zero, and otherwise the original values; a batch with a new
    /// MRP of 0 therefore shows the old MRP. Batches are listed with the largest quantity first,
    /// and ties are ordered by batch number.
    /// </summary>
    public async Task<ProductDetailResponse?> GetProductDetailAsync(int productCode, CancellationToken cancellationToken)
    {
        await using var dbContext = _dbContextFactory.CreateDbContext();

        var product = await BuildProductSnapshotQuery(dbContext)
            .Where(x => x.ProductCode == productCode)
            .FirstOrDefaultAsync(cancellationToken);

        if (product is null)
        {
            return null;
        }

        // Several stock rows can share a batch number; quantities are summed, while rates and
        // dates take the highest value in the batch. A null batch number is grouped under an empty
        // string, so all unnumbered rows merge into one batch.
        var batchStocks = await dbContext.Stocks
            .AsNoTracking()
            .Where(x => x.PNo1 == productCode)
            .GroupBy(x => x.BatchNo ?? string.Empty)
            .Select(g => new
            {
                BatchNo = g.Key,
                Quantity = g.Sum(x => x.Quantity ?? 0d),
                PurchaseRate = g.Max(x => x.PurchaseRate ?? 0d),
                SaleRate = g.Max(x => x.SaleRate ?? 0d),
                NewSaleRate = g.Max(x => x.NewSaleRate ?? 0d),
                Mrp = g.Max(x => x.Mrp ?? 0d),
                NewMrp = g.Max(x => x.NewMrp ?? 0d),
                MfgDate = g.Max(x => x.MfgDate),
                ExpDate = g.Max(x => x.ExpDate),
                EntDate = g.Max(x => x.EntDate)
            })
            .ToListAsync(cancellationToken);

        // Returns null only when the product itself is missing; a product with no stock rows still
        // returns, with an empty batch list.
        return new ProductDetailResponse
        {
            ProductCode = product.ProductCode,
            ProductName = product.ProductName,
            CompanyName = product.CompanyName,
            UnitName = product.UnitName,
            CurrentStock = ToMoney(product.CurrentStock),
            MinimumStock = ToMoney(product.MinimumStock),
            IsLowStock = product.MinimumStock > 0 && product.CurrentStock < product.MinimumStock,
            Batches = batchStocks
                .Select(x => new ProductBatchStockResponse
                {
                    BatchNo = x.BatchNo,
                    Quantity = ToMoney(x.Quantity),
                    PurchaseRate = ToMoney(x.PurchaseRate),
                    SaleRate = ToMoney(x.NewSaleRate > 0 ? x.NewSaleRate : x.SaleRate),
                    Mrp = ToMoney(x.NewMrp > 0 ? x.NewMrp : x.Mrp),
                    MfgDate = x.MfgDate,
                    ExpDate = x.ExpDate,
                    EntryDate = x.EntDate
                })
                .OrderByDescending(x => x.Quantity)
                .ThenBy(x => x.BatchNo)
                .ToList()
        };
    }

    /// <summary>
    /// Sums purchase line net values per ledger and product type combination. Both dates are
    /// compared by calendar day, so a purchase at any time on the last day is included; if fromDate
    /// is after toDate the result is empty, with a total of 0. The ledger is the purchase's party,
    /// the category is the product's PCategory and type one its ProdType; the schema holds no
    /// further type levels, so types two to four are always "--".
    /// </summary>
    public async Task<ProductTypeWisePurchaseSummaryResponse> GetProductTypeWisePurchaseSummaryAsync(
    DateTime fromDate,
    DateTime toDate,
    CancellationToken cancellationToken)
    {
        await using var dbContext = _dbContextFactory.CreateDbContext();

        // The ledger and product joins are left joins, so a purchase line with no ledger or
        // product row is still counted under "--" and its value is never dropped from the total.
        var rows = await (
            from pu in dbContext.Purchases.AsNoTracking()
            where pu.InvDate.HasValue
                  && pu.InvDate.Value.Date >= fromDate.Date
                  && pu.InvDate.Value.Date <= toDate.Date
            join pd in dbContext.PurchaseDetails.AsNoTracking()
                on pu.Sno equals pd.Sno
            join ledger in dbContext.Parties.AsNoTracking()
                on (int?)pu.PCode equals ledger.PCode into ledgerJoin
            from ledger in ledgerJoin.DefaultIfEmpty()
            join p in dbContext.Products.AsNoTracking()
                on pd.PNo1 equals p.PNo1 into pJoin
            from p in pJoin.DefaultIfEmpty()
            let categoryName = p.PCategory
            select new
            {
                // Empty or whitespace names become "--" so rows with no matching ledger or type
                // still group together under one key instead of being split by null versus blank.
                DebitLedgerName = ledger != null && !string.IsNullOrWhiteSpace(ledger.PName) ? ledger.PName : "--",
                CategoryName = string.IsNullOrWhiteSpace(categoryName) ? "--" : categoryName,
                TypeOne = p != null && !string.IsNullOrWhiteSpace(p.ProdType) ? p.ProdType : "--",
                TypeTwo = "--",
                TypeThree = "--",
                TypeFour = "--",
                NetValue = pd.NetAmount
            }
        ).ToListAsync(cancellationToken);

        // Grouping runs in memory after the query, so every matching purchase line in the date
        // range is loaded first. Rows are ordered by ledger, then category, then ascending total.
        var grouped = rows
            .GroupBy(x => new
            {
                x.DebitLedgerName,
                x.CategoryName,
                x.TypeOne,
                x.TypeTwo,
                x.TypeThree,
                x.TypeFour
            })
            .Select(g => new ProductTypeWisePurchaseSummaryRowResponse
            {
                DebitLedgerName = g.Key.DebitLedgerName,
                CategoryName = g.Key.CategoryName,
                TypeOne = g.Key.TypeOne,
                TypeTwo = g.Key.TypeTwo,
                TypeThree = g.Key.TypeThree,
                TypeFour = g.Key.TypeFour,
                TotalNetValue = ToMoney(g.Sum(x => x.NetValue))
            })
            .OrderBy(x => x.DebitLedgerName)
            .ThenBy(x => x.CategoryName)
            .ThenBy(x => x.TotalNetValue)
            .ToList();

        // The grand total adds the already rounded row totals, so it matches the sum of the rows
        // as displayed.
        return new ProductTypeWisePurchaseSummaryResponse
        {
            Rows = grouped,
            TotalNetValue = ToMoney(grouped.Sum(x => x.TotalNetValue))
        };
    }

    /// <summary>
    /// Sums sale line net amounts per ledger and product type combination over whole calendar
    /// days, using the same category, type and "--" placeholders as the purchase summary.
    /// </summary>
    public async Task<ProductTypeDemandReportResponse> GetProductTypeDemandReportAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken)
    {
        await using var dbContext = _dbContextFactory.CreateDbContext();

        var rows = await (
            from so in dbContext.Sales.AsNoTracking()
            where so.InvDate.HasValue
                  && so.InvDate.Value.Date >= fromDate.Date
                  && so.InvDate.Value.Date <= toDate.Date
            join sd in dbContext.SaleDetails.AsNoTracking()
                on so.InvNo equals sd.InvNo
            join ledger in dbContext.Parties.AsNoTracking()
                on so.PCode equals ledger.PCode into ledgerJoin
            from ledger in ledgerJoin.DefaultIfEmpty()
            join p in dbContext.Products.AsNoTracking()
                on sd.PNo1 equals p.PNo1 into pJoin
            from p in pJoin.DefaultIfEmpty()
            let categoryName = p.PCategory
            select new
            {
                // The ledger is the sale's party here, whereas the purchase summary uses the
                // purchase's party; both fall back to "--" when no ledger row joins.
                LedgerName = ledger != null && !string.IsNullOrWhiteSpace(ledger.PName) ? ledger.PName : "--",
                CategoryName = string.IsNullOrWhiteSpace(categoryName) ? "--" : categoryName,
                TypeOne = p != null && !string.IsNullOrWhiteSpace(p.ProdType) ? p.ProdType : "--",
                TypeTwo = "--",
                TypeThree = "--",
                TypeFour = "--",
                SaleAmount = sd.NetAmount
            }
        ).ToListAsync(cancellationToken);

        // Grouped in memory after loading all matching sale lines; the largest totals come first,
        // with ledger and category breaking ties.
        var grouped = rows
            .GroupBy(x => new
            {
                x.LedgerName,
                x.CategoryName,
                x.TypeOne,
                x.TypeTwo,
                x.TypeThree,
                x.TypeFour
            })
            .Select(g => new ProductTypeDemandReportRowResponse
            {
                LedgerName = g.Key.LedgerName,
                CategoryName = g.Key.CategoryName,
                TypeOne = g.Key.TypeOne,
                TypeTwo = g.Key.TypeTwo,
                TypeThree = g.Key.TypeThree,
                TypeFour = g.Key.TypeFour,
                TotalSaleAmount = ToMoney(g.Sum(x => x.SaleAmount))
            })
            .OrderByDescending(x => x.TotalSaleAmount)
            .ThenBy(x => x.LedgerName)
            .ThenBy(x => x.CategoryName)
            .ToList();

        // The grand total is built from the rounded row totals, so it agrees with the rows as
        // shown.
        return new ProductTypeDemandReportResponse
        {
            Rows = grouped,
            GrandTotal = ToMoney(grouped.Sum(x => x.TotalSaleAmount))
        };
    }
}
