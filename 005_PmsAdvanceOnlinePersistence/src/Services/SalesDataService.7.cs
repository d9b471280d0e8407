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
    /// Returns null when no party matches both the party code and the company code.
    /// </summary>
    public async Task<PartyDetailResponse?> GetPartyDetailsAsync(int partyCode, string companyCode, CancellationToken cancellationToken)
    {
        await using var dbContext = _dbContextFactory.CreateDbContext();

        return await BuildPartyDetailQuery(dbContext)
            .AsNoTracking()
            .Where(x => x.PartyCode == partyCode && x.CompanyCode == companyCode)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Builds the product snapshot, then its batch-level stock. Each batch uses the new sale rate
    /// and new MRP when they are above zero, and otherwise the original values; a batch with a new
    /// MRP of 0 therefore shows the old MRP. Batches are listed with the largest quantity first,
    /// and ties are ordered by batch number.
    /// </summary>
    public async Task<ProductDetailResponse?> GetProductDetailsAsync(int productCode, CancellationToken cancellationToken)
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
    /// Sums purchase net values per ledger and product type combination. Both dates are compared by
    /// calendar day, so a purchase at any time on the last day is included; if fromDate is after
    /// toDate the result is empty, with a total of 0. The category is the most specific type name
    /// that is set, checked from level 4 down to level 1. For example, types 1 and 2 set with 3 and
    /// 4 blank give type 2's name.
    /// </summary>
    public async Task<ProductTypeWisePurchaseSummaryResponse> GetProductTypeWisePurchaseSummaryAsync(
    DateTime fromDate,
    DateTime toDate,
    CancellationToken cancellationToken)
    {
        await using var dbContext = _dbContextFactory.CreateDbContext();

        // Every join is a left join, so a purchase line with no ledger, product or type row is
        // still counted under "--" and its value is never dropped from the total.
        var rows = await (
            from pu in dbContext.Puchs.AsNoTracking()
            where pu.InvDate.HasValue
                  && pu.InvDate.Value.Date >= fromDate.Date
                  && pu.InvDate.Value.Date <= toDate.Date
            join len in dbContext.LEdgers.AsNoTracking()
                on pu.VrNo equals len.VrNo into lenJoin
            from len in lenJoin.DefaultIfEmpty()
            join p in dbContext.Products.AsNoTracking()
                on pu.PNo1 equals p.PNo into pJoin
            from p in pJoin.DefaultIfEmpty()
            join c1 in dbContext.ProductType1Masters.AsNoTracking()
                on p.PrTyNo1 equals c1.PRTyNo into c1Join
            from c1 in c1Join.DefaultIfEmpty()
            join c2 in dbContext.ProductType2Masters.AsNoTracking()
                on p.PrTyNo2 equals c2.PRTyNo into c2Join
            from c2 in c2Join.DefaultIfEmpty()
            join c3 in dbContext.ProductType3Masters.AsNoTracking()
                on p.PrTyNo3 equals c3.PRTyNo into c3Join
            from c3 in c3Join.DefaultIfEmpty()
            join c4 in dbContext.ProductType4Masters.AsNoTracking()
                on p.PrTyNo4 equals c4.PRTyNo into c4Join
            from c4 in c4Join.DefaultIfEmpty()
            let categoryName =
                !string.IsNullOrWhiteSpace(c4.PRTyN4) ? c4.PRTyN4 :
                !string.IsNullOrWhiteSpace(c3.PRTyN3) ? c3.PRTyN3 :
                !string.IsNullOrWhiteSpace(c2.PRTyN2) ? c2.PRTyN2 :
                !string.IsNullOrWhiteSpace(c1.PRTyN1) ? c1.PRTyN1 :
                "--"
            select new
            {
                // Empty or whitespace names become "--" so rows with no matching ledger or type
                // still group together under one key instead of being split by null versus blank.
                DebitLedgerName = len != null && !string.IsNullOrWhiteSpace(len.DL) ? len.DL : "--",
                CategoryName = string.IsNullOrWhiteSpace(categoryName) ? "--" : categoryName,
                TypeOne = c1 != null && !string.IsNullOrWhiteSpace(c1.PRTyN1) ? c1.PRTyN1 : "--",
                TypeTwo = c2 != null && !string.IsNullOrWhiteSpace(c2.PRTyN2) ? c2.PRTyN2 : "--",
                TypeThree = c3 != null && !string.IsNullOrWhiteSpace(c3.PRTyN3) ? c3.PRTyN3 : "--",
                TypeFour = c4 != null && !string.IsNullOrWhiteSpace(c4.PRTyN4) ? c4.PRTyN4 : "--",
                NetValue = pu.Net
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
    /// Sums sales order net amounts per ledger and product type combination over whole calendar
    /// days, using the same category fallback and "--" placeholders as the purchase summary.
    /// </summary>
    public async Task<ProductTypeDemandReportResponse> GetProductTypeDemandReportAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken)
    {
        await using var dbContext = _dbContextFactory.CreateDbContext();

        var rows = await (
            from so in dbContext.SalesOrders.AsNoTracking()
            where so.InvDate.HasValue
                  && so.InvDate.Value.Date >= fromDate.Date
                  && so.InvDate.Value.Date <= toDate.Date
            join len in dbContext.LEdgers.AsNoTracking()
                on so.LeNo equals len.LeNo into lenJoin
            from len in lenJoin.DefaultIfEmpty()
            join p in dbContext.Products.AsNoTracking()
                on so.ProductNo equals p.PNo into pJoin
            from p in pJoin.DefaultIfEmpty()
            join c1 in dbContext.ProductType1Masters.AsNoTracking()
                on p.PrTyNo1 equals c1.PRTyNo into c1Join
            from c1 in c1Join.DefaultIfEmpty()
            join c2 in dbContext.ProductType2Masters.AsNoTracking()
                on p.PrTyNo2 equals c2.PRTyNo into c2Join
            from c2 in c2Join.DefaultIfEmpty()
            join c3 in dbContext.ProductType3Masters.AsNoTracking()
                on p.PrTyNo3 equals c3.PRTyNo into c3Join
            from c3 in c3Join.DefaultIfEmpty()
            join c4 in dbContext.ProductType4Masters.AsNoTracking()
                on p.PrTyNo4 equals c4.PRTyNo into c4Join
            from c4 in c4Join.DefaultIfEmpty()
            let categoryName =
                !string.IsNullOrWhiteSpace(c4.PRTyN4) ? c4.PRTyN4 :
                !string.IsNullOrWhiteSpace(c3.PRTyN3) ? c3.PRTyN3 :
                !string.IsNullOrWhiteSpace(c2.PRTyN2) ? c2.PRTyN2 :
                !string.IsNullOrWhiteSpace(c1.PRTyN1) ? c1.PRTyN1 :
                "--"
            select new
            {
                // The ledger is matched on LeNo here, whereas the purchase summary matches on
                // VrNo; both fall back to "--" when no ledger row joins.
                LedgerName = len != null && !string.IsNullOrWhiteSpace(len.DL) ? len.DL : "--",
                CategoryName = string.IsNullOrWhiteSpace(categoryName) ? "--" : categoryName,
                TypeOne = c1 != null && !string.IsNullOrWhiteSpace(c1.PRTyN1) ? c1.PRTyN1 : "--",
                TypeTwo = c2 != null && !string.IsNullOrWhiteSpace(c2.PRTyN2) ? c2.PRTyN2 : "--",
                TypeThree = c3 != null && !string.IsNullOrWhiteSpace(c3.PRTyN3) ? c3.PRTyN3 : "--",
                TypeFour = c4 != null && !string.IsNullOrWhiteSpace(c4.PRTyN4) ? c4.PRTyN4 : "--",
                SaleAmount = so.Net
            }
        ).ToListAsync(cancellationToken);

        // Grouped in memory after loading all matching order lines; the largest totals come first,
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
