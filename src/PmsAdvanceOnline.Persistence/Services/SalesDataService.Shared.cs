/*
 * Builds the shared query and lookup pieces for the sales reports. One piece is a per-product
 * snapshot query that callers compose and run themselves. Two name lookups map product or party
 * codes to a stored name, and a resolver turns optional dates into a whole-day window with an
 * exclusive end. Each helper works on the caller's PmsDbContext and keeps no state, so the
 * context's lifetime stays with the caller.
 */
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using PmsAdvanceOnline.Persistence.Database;

namespace PmsAdvanceOnline.Persistence.Services;

/// <summary>
/// Helpers shared by the partial files of SalesDataService.
/// </summary>
public partial class SalesDataService
{
    /// <summary>
    /// One row per product: its code (PNo1), names, rates and stock. Current stock is the sum of
    /// the product's stock rows; minimum stock is the product's Minimum; stock value is the sum of
    /// quantity times purchase rate over the stock rows.
    /// </summary>
    private static IQueryable<ProductSnapshot> BuildProductSnapshotQuery(PmsDbContext dbContext)
    {
        // Nothing runs here; the returned IQueryable is translated to SQL only when a caller
        // enumerates it. Company and unit are left joins through DefaultIfEmpty, so a product with
        // no matching company or unit still yields a row with empty names; the nullable casts make
        // the key types match.
        return from product in dbContext.Products.AsNoTracking()
               where product.PNo1 != null
               join company in dbContext.Companies.AsNoTracking() on product.Company equals (int?)company.Id into companyJoin
               from company in companyJoin.DefaultIfEmpty()
               join unit in dbContext.Units.AsNoTracking() on (long?)product.UnitNo equals unit.UnitNo into unitJoin
               from unit in unitJoin.DefaultIfEmpty()
               select new ProductSnapshot
               {
                   // Rates and stock figures are correlated subqueries over the product's stock
                   // rows. For each row, sale rate and MRP use the new value when it is above zero
                   // and the old one otherwise, then take the maximum: rows (new 0, old 50) and
                   // (new 55, old 52) give 55. With no stock rows the rates are null and the stock
                   // figures zero.
                   ProductCode = product.PNo1!.Value,
                   ProductName = product.PName ?? string.Empty,
                   CompanyName = company != null ? company.Name ?? string.Empty : string.Empty,
                   Category = product.PCategory ?? string.Empty,
                   Description = product.ProdType ?? string.Empty,
                   InventoryGroup = product.GroupName ?? string.Empty,
                   Unit = unit != null ? unit.UnitName ?? string.Empty : string.Empty,
                   UnitName = unit != null ? unit.UnitName ?? string.Empty : string.Empty,
                   PackingLabel = unit != null ? unit.UnitName ?? string.Empty : string.Empty,
                   PurchaseRate = dbContext.Stocks.Where(x => x.PNo1 == product.PNo1).Max(x => x.PurchaseRate),
                   SaleRate = dbContext.Stocks.Where(x => x.PNo1 == product.PNo1).Max(x => x.NewSaleRate > 0 ? x.NewSaleRate : x.SaleRate),
                   MRP = dbContext.Stocks.Where(x => x.PNo1 == product.PNo1).Max(x => x.NewMrp > 0 ? x.NewMrp : x.Mrp),
                   OpeningStock = 0m,
                   CurrentStock = (decimal)(dbContext.Stocks.Where(x => x.PNo1 == product.PNo1).Sum(x => x.Quantity) ?? 0d),
                   StockValue = (decimal)(dbContext.Stocks.Where(x => x.PNo1 == product.PNo1).Sum(x => x.Quantity * x.PurchaseRate) ?? 0d),
                   MinimumStock = (decimal)(product.Minimum ?? 0d)
               };
    }

    /// <summary>
    /// Returns a name only for codes whose product has one; codes with no product or a null name
    /// are absent, so callers need a fallback.
    /// </summary>
    private static async Task<Dictionary<int, string>> ReadProductNamesAsync(
        PmsDbContext dbContext,
        IEnumerable<int> productCodes,
        CancellationToken cancellationToken)
    {
        // Duplicates are dropped before the list becomes the SQL IN clause built from Contains.
        var codes = productCodes.Distinct().ToList();
        var rows = await dbContext.Products.AsNoTracking()
            .Where(x => x.PNo1 != null && codes.Contains(x.PNo1.Value) && x.PName != null)
            .Select(x => new { Code = x.PNo1!.Value, Name = x.PName! })
            .ToListAsync(cancellationToken);
        // Several product rows may share a code; the first returned row's name is kept, where a
        // plain ToDictionary would throw on the duplicate key.
        return rows.GroupBy(x => x.Code).ToDictionary(x => x.Key, x => x.First().Name);
    }

    /// <summary>
    /// Same lookup as ReadProductNamesAsync, over parties keyed by PCode.
    /// </summary>
    private static async Task<Dictionary<int, string>> ReadPartyNamesAsync(
        PmsDbContext dbContext,
        IEnumerable<int> partyCodes,
        CancellationToken cancellationToken)
    {
        var codes = partyCodes.Distinct().ToList();
        var rows = await dbContext.Parties.AsNoTracking()
            .Where(x => x.PCode != null && codes.Contains(x.PCode.Value) && x.PName != null)
            .Select(x => new { Code = x.PCode!.Value, Name = x.PName! })
            .ToListAsync(cancellationToken);
        return rows.GroupBy(x => x.Code).ToDictionary(x => x.Key, x => x.First().Name);
    }

    /// <summary>
    /// Resolves the report window: the end defaults to today and the start to 29 days before it;
    /// the third value is the midnight after the end day, the exclusive upper bound.
    /// </summary>
    private static (DateTime FromDate, DateTime ToDate, DateTime ToExclusiveDate) NormalizeDateRange(
        DateTime? fromDate,
        DateTime? toDate)
    {
        // The time of day is dropped, so a toDate at 15:30 still covers that whole day.
        var to = (toDate ?? DateTime.Today).Date;
        // The default start is 29 days back, which gives a 30-day window counting both end days.
        var from = (fromDate ?? to.AddDays(-29)).Date;
        return (from, to, to.AddDays(1));
    }

    /// <summary>
    /// Forwards to RawSqlExtensions so the partial files can call it unqualified with an open
    /// connection.
    /// </summary>
    private static Task<bool> TableExistsAsync(DbConnection connection, string tableName, CancellationToken cancellationToken)
        => RawSqlExtensions.TableExistsAsync(connection, tableName, cancellationToken);

    /// <summary>
    /// Row shape of BuildProductSnapshotQuery; Unit, UnitName and PackingLabel all receive the
    /// unit's name there, and OpeningStock is fixed at zero.
    /// </summary>
    private sealed class ProductSnapshot
    {
        public int ProductCode { get; set; }
        public string ProductName { get; set; } = string.Empty;
        public string CompanyName { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string InventoryGroup { get; set; } = string.Empty;
        public string Unit { get; set; } = string.Empty;
        public string UnitName { get; set; } = string.Empty;
        public string PackingLabel { get; set; } = string.Empty;
        public double? PurchaseRate { get; set; }
        public double? SaleRate { get; set; }
        public double? MRP { get; set; }
        public decimal OpeningStock { get; set; }
        public decimal CurrentStock { get; set; }
        public decimal MinimumStock { get; set; }
        public decimal StockValue { get; set; }
    }
}
