/*
 * Builds five sales reports from bills in a date range. Each method opens its own database context
 * from _dbContextFactory, runs raw SQL through QuerySqlRawAsync, and then shapes the rows with
 * LINQ in memory. Every base query keeps bills dated from fromDate up to but not including toDate,
 * with customer pass type Y or A and a bill type other than A, and leaves out three product
 * descriptions, so all reports count the same sales. Two reports add category names by joining
 * separately loaded lookups in memory, while the others get them from SQL joins.
 * GetLoyaltyLevelByCount turns a purchase count into a label for the coverage report.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;
using PmsAdvanceOnline.Persistence.Database;
using System.Data;
using System.Data.Common;

namespace PmsAdvanceOnline.Persistence.Services;

public partial class SalesDataService : ISalesDataService
{

    /// <summary>
    /// Pairs product categories that share a bill. Bill lines are loaded, given category names from
    /// two lookup queries by in-memory joins, and then joined with themselves on BillId.
    /// </summary>
    public async Task<FrequentlyBoughtTogetherItemsResponse> GetFrequentlyBoughtTogetherItems(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        // Base Bill Info with Product Names
        const string sqlBaseBillInfo = @"
        SELECT
            [B].[BillDate] AS [Date],
            [D].[CompanyId] AS [CompanyId],
            [F].[Name] AS [CompanyName],
            [E].[Description] AS [ProductName],
            [B].[BillNumber],
            [B].[BillId],
            [C].[Quantity],
            [C].[Price],
            [C].[ProductId],
            [E].[Category2] AS [ProductCategory2Id],
            [G].[Source]
        FROM [BillMaster] AS [B]
        INNER JOIN [BillDetails] AS [C] ON ([B].[BillId] = [C].[BillId])
        INNER JOIN [CustomerMaster] AS [D] ON [B].[PassNo] = [D].[PassNo]
        INNER JOIN [ProductMaster] AS [E] ON [C].[ProductId] = [E].[ProductId]
        INNER JOIN [CompanyMaster] AS [F] ON [D].[CompanyId] = [F].[CompanyId]
        INNER JOIN [EnquiryMaster] AS [G] ON [D].[EnquiryId] = [G].[EnquiryId]
        WHERE [B].[BillDate] >= @fromDate
        AND [B].[BillDate] < @toDate
        AND [B].[CustomerPassType] IN (N'Y', N'A')
        AND [B].[BillType] <> N'A'
        AND [E].[Description] NOT IN (N'09. PARTS / SPARES SALES', N'06. DIP COPY CHARGES', N'AMC')";

        // Both bounds go in as parameters, and the SQL treats toDate as exclusive, so covering a
        // whole last day needs toDate set to the following midnight.
        var parameters = new[]
        {
            new SqlParameter("@fromDate", fromDate),
            new SqlParameter("@toDate", toDate)
        };

        // The context is created per call and disposed when the method returns, after every query
        // here has run on it.
        await using PmsDbContext pmsDbContext = _dbContextFactory.CreateDbContext();

        var billLines = await pmsDbContext.QuerySqlRawAsync<BillLineRow>(
            sqlBaseBillInfo, cancellationToken, parameters);

        // Only products whose category 1 is id 1 come back, so the later join drops every bill
        // line for a product in any other category 1.
        string sqlProductCategory1Query = @"
        SELECT DISTINCT
            p.ProductId,
            c.CategoryName AS ProductCategory1
        FROM ProductMaster p
        INNER JOIN CategoryMaster c ON (p.Category1 = c.CategoryId)
        WHERE c.CategoryId = 1";

       var productCategory1 = await pmsDbContext.QuerySqlRawAsync<ProductCategoryData>(sqlProductCategory1Query, cancellationToken);

        // Only head-of-revenue rows with parent category 3 match, so lines whose product's
        // Category2 has no such row are dropped by the second join.
        string sqlProductCategory2Query = @"
        SELECT DISTINCT
            p.ProductId,
            h.HrdName AS ProductCategory2
        FROM ProductMaster p
        INNER JOIN HeadOfRevenueMaster
            h ON (p.Category2 = h.HrdId)
       WHERE h.ParentCategoryId = 3";

       var productCategory2 = await pmsDbContext.QuerySqlRawAsync<ProductCategoryData>(sqlProductCategory2Query, cancellationToken);


       // Inner join on ProductId: a line survives once per matching lookup row, so a product with
       // more than one row in productCategory1 would repeat its line.
       var billLinesWithCategory1 =
           (from r1 in billLines
            join c in productCategory1
            on r1.ProductId equals c.Id
            select new
            {
                r1.Date,
                r1.CompanyId,
                r1.CompanyName,
                r1.ProductName,
                r1.BillNumber,
                r1.BillId,
                r1.Quantity,
                r1.Price,
                r1.ProductId,
                r1.ProductCategory2Id,
                r1.Source,
                Category1Name = c.Name
            }).ToList();

       // The second inner join keeps only lines that also matched the category 2 lookup. ToList
       // fixes the result, because the self-join below enumerates it twice.
       var billLinesWithCategories =
          (from r1 in billLinesWithCategory1
           join c in productCategory2
           on r1.ProductId equals c.Id
           select new
           {
               r1.Date,
               r1.CompanyId,
               r1.CompanyName,
               r1.ProductName,
               r1.BillNumber,
               r1.BillId,
               r1.Quantity,
               r1.Price,
               r1.Source,
               r1.ProductCategory2Id,
               Category2Name = c.Name,
               r1.Category1Name
           }).ToList();


        // Find items purchased together frequently
        var frequentlyBoughtTogetherItems =
            from r1 in billLinesWithCategories
            join r2 in billLinesWithCategories on r1.BillId equals r2.BillId
            where r1.ProductCategory2Id != r2.ProductCategory2Id
            group new { r1.Category1Name, r1.Category2Name } by new { r1.Category1Name, r1.Category2Name } into g
            select new
            {
                // Every ordered pair of lines on one bill with different category 2 ids counts
                // once toward r1's category names. For lines with category 2 ids 10, 10 and 20,
                // the group for 10 gets 2 (each 10 line paired with the 20 line) and the group for
                // 20 also gets 2. Pairs with equal ids, including a line with itself, are
                // excluded, yet the group key is the names rather than the ids.
                g.Key.Category1Name,
                g.Key.Category2Name,
                Count = g.Count()
            };

        // Results materializes the grouping, and FrequencyFlag carries the pair count, so a bill
        // whose lines all share one category 2 id contributes nothing.
        return new()
        {
            Results = [.. from r in frequentlyBoughtTogetherItems
                        select new TempFrequentlyBoughtData
                        {
                            Category1 = r.Category1Name,
                            Category2 = r.Category2Name,
                            FrequencyFlag = r.Count,
                        }]
        };
    }

    /// <summary>
    /// Builds per-company, per-product totals, after SQL first sums each product's lines within a
    /// bill.
    /// </summary>
    public async Task<CustomerProductInteractionMatrixResponse> GetCustomerProductInteractionMatrix(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        // Base Bill Info with Product Names
        const string sqlBaseBillInfo = @"
            SELECT
            [D].[CompanyId] AS [CompanyId],
            [F].[Name] AS [CompanyName],
            [E].[Description] AS [ProductName],
            [B].[BillId],
            SUM([C].[Quantity]) As [Quantity],
            SUM([C].[Price]) As [Price],
            [G].[Source],
            [H].[CategoryName] As [Category1Name],
            [I].[HrdName] As [Category2Name]
        FROM [BillMaster] AS [B]
        INNER JOIN [BillDetails] AS [C] ON ([B].[BillId] = [C].[BillId])
        INNER JOIN [CustomerMaster] AS [D] ON [B].[PassNo] = [D].[PassNo]
        INNER JOIN [ProductMaster] AS [E] ON [C].[ProductId] = [E].[ProductId]
        INNER JOIN [CompanyMaster] AS [F] ON [D].[CompanyId] = [F].[CompanyId]
        INNER JOIN [EnquiryMaster] AS [G] ON [D].[EnquiryId] = [G].[EnquiryId]
        INNER JOIN [CategoryMaster] As [H] ON [E].[Category1] = [H].[CategoryId]
        INNER JOIN [HeadOfRevenueMaster] As [I] ON [E].[Category2] = [I].[HrdId]
        WHERE [B].[BillDate] >= @fromDate
        AND [B].[BillDate] < @toDate
        AND [B].[CustomerPassType] IN (N'Y', N'A')
        AND [B].[BillType] <> N'A'
        AND [E].[Description] NOT IN (N'09. PARTS / SPARES SALES', N'06. DIP COPY CHARGES', N'AMC')
        GROUP BY
            [D].[CompanyId],
            [F].[Name],
            [E].[Description],
            [B].[BillId],
            [G].[Source],
            [H].[CategoryName],
            [I].[HrdName]";

        var parameters = new[]
        {
            new SqlParameter("@fromDate", fromDate),
            new SqlParameter("@toDate", toDate)
        };

        await using PmsDbContext pmsDbContext = _dbContextFactory.CreateDbContext();

        // Each row is one bill and product description for a company, source and category pair,
        // with quantities and prices summed in SQL. Lines lacking either category row are dropped
        // by the inner joins.
        var result = await pmsDbContext.QuerySqlRawAsync<BillProductRow>(
            sqlBaseBillInfo, cancellationToken, parameters);

        return new()
        {
            Results = [.. from r in result
                        group r by new
                        {
                            // BillId and Source leave the key here, so rows for the same product
                            // and company across different bills fold into one result.
                            r.ProductName,
                            r.CompanyId,
                            r.CompanyName,
                            r.Category1Name,
                            r.Category2Name,
                        } into grp
                        select new TempCustomerProductInteractionMatrixData
                        {
                            // BuyingFrequenccy counts the grouped SQL rows. If bill 7 holds
                            // product X twice (quantity 2 and 1, price 50 each) and bill 8 holds X
                            // once (quantity 1, price 50), SQL yields rows of 3/100 and 1/50,
                            // giving frequency 2, quantity 4 and value 150. Price is summed as
                            // stored, without being multiplied by quantity.
                            ProductName = grp.Key.ProductName,
                            CustomerId = grp.Key.CompanyId,
                            CustomerName = grp.Key.CompanyName,
                            ProductType = grp.Key.Category1Name,
                            ProductCategory = grp.Key.Category2Name,
                            BuyingFrequenccy = grp.Count(),
                            TotalQuantity = grp.Sum(x=>x.Quantity),
                            TotalValue = grp.Sum(x=>x.Price),
                        }]
        };
    }

    /// <summary>
    /// Builds monthly adoption per product, counting the distinct companies that bought it in each
    /// calendar month.
    /// </summary>
    public async Task<CustomerProductAdoptionCountResponse> GetCustomerProductAdoptionCount(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        // Base Bill Info with Product Names
        const string sqlBaseBillInfo = @"
            SELECT
            [B].[BillDate] AS [Date],
            [D].[CompanyId] AS [CompanyId],
            [F].[Name] AS [CompanyName],
            [E].[Description] AS [ProductName],
            [B].[BillId],
            SUM([C].[Quantity]) As [Quantity],
            SUM([C].[Price]) As [Price],
            [G].[Source],
            [H].[CategoryName] As [Category1Name],
            [I].[HrdName] As [Category2Name]
        FROM [BillMaster] AS [B]
        INNER JOIN [BillDetails] AS [C] ON ([B].[BillId] = [C].[BillId])
        INNER JOIN [CustomerMaster] AS [D] ON [B].[PassNo] = [D].[PassNo]
        INNER JOIN [ProductMaster] AS [E] ON [C].[ProductId] = [E].[ProductId]
        INNER JOIN [CompanyMaster] AS [F] ON [D].[CompanyId] = [F].[CompanyId]
        INNER JOIN [EnquiryMaster] AS [G] ON [D].[EnquiryId] = [G].[EnquiryId]
        INNER JOIN [CategoryMaster] As [H] ON [E].[Category1] = [H].[CategoryId]
        INNER JOIN [HeadOfRevenueMaster] As [I] ON [E].[Category2] = [I].[HrdId]
        WHERE [B].[BillDate] >= @fromDate
        AND [B].[BillDate] < @toDate
        AND [B].[CustomerPassType] IN (N'Y', N'A')
        AND [B].[BillType] <> N'A'
        AND [E].[Description] NOT IN (N'09. PARTS / SPARES SALES', N'06. DIP COPY CHARGES', N'AMC')
        GROUP BY
			[B].[BillDate],
            [D].[CompanyId],
            [F].[Name],
            [E].[Description],
            [B].[BillId],
            [G].[Source],
            [H].[CategoryName],
            [I].[HrdName]";

        var parameters = new[]
        {
            new SqlParameter("@fromDate", fromDate),
            new SqlParameter("@toDate", toDate)
        };

        await using PmsDbContext pmsDbContext = _dbContextFactory.CreateDbContext();

        // BillDate stays in the SQL GROUP BY and select list, so the month can be taken from each
        // row in memory.
        var result = await pmsDbContext.QuerySqlRawAsync<DatedBillProductRow>(
            sqlBaseBillInfo, cancellationToken, parameters);

        return new()
        {
            Results = [.. from r in result
                        group r by new
                        {
                            // Month and Year come from the bill date, and the same product listed
                            // under different category names forms separate groups.
                            r.ProductName,
                            r.Date.Month,
                            r.Date.Year,
                            r.Category1Name,
                            r.Category2Name,
                        } into grp
                        orderby grp.Key.Year , grp.Key.Month
                        select new TempCustomerProductAdoptionCountData
                        {
                            // Groups are sorted by year and then month; within one month, products
                            // keep the order in which their groups first appear. Month is written
                            // as the year, " - ", and the month padded to two digits, so March
                            // shows as 03. NumberOfCustomers counts distinct CompanyId values, so
                            // a company buying twice in a month counts once.
                            ProductName = grp.Key.ProductName,
                            Month = $"{grp.Key.Year} - {grp.Key.Month:D2}",
                            NumberOfCustomers = grp.DistinctBy(x=>x.CompanyId).Count(),
                            ProductType = grp.Key.Category1Name,
                            ProductCategory = grp.Key.Category2Name,
                            TotalQuantity = grp.Sum(x=>x.Quantity),
                            TotalValue = grp.Sum(x=>x.Price),
                        }]
        };
    }

    /// <summary>
    /// Rates each company's buying within category 1 by its number of bill lines, reusing the base
    /// query and lookups of the frequently-bought report.
    /// </summary>
    public async Task<CustomerCoverageByProductTypeResponse> GetCustomerCoverageByProductType(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        // Base Bill Info with Product Names
        const string sqlBaseBillInfo = @"
        SELECT
            [B].[BillDate] AS [Date],
            [D].[CompanyId] AS [CompanyId],
            [F].[Name] AS [CompanyName],
            [C].[Quantity],
            [C].[Price],
            [C].[ProductId],
            [E].[Category2] AS [ProductCategory2Id],
            [G].[Source]
        FROM [BillMaster] AS [B]
        INNER JOIN [BillDetails] AS [C] ON ([B].[BillId] = [C].[BillId])
        INNER JOIN [CustomerMaster] AS [D] ON [B].[PassNo] = [D].[PassNo]
        INNER JOIN [ProductMaster] AS [E] ON [C].[ProductId] = [E].[ProductId]
        INNER JOIN [CompanyMaster] AS [F] ON [D].[CompanyId] = [F].[CompanyId]
        INNER JOIN [EnquiryMaster] AS [G] ON [D].[EnquiryId] = [G].[EnquiryId]
        WHERE [B].[BillDate] >= @fromDate
        AND [B].[BillDate] < @toDate
        AND [B].[CustomerPassType] IN (N'Y', N'A')
        AND [B].[BillType] <> N'A'
        AND [E].[Description] NOT IN (N'09. PARTS / SPARES SALES', N'06. DIP COPY CHARGES', N'AMC')";

        var parameters = new[]
        {
            new SqlParameter("@fromDate", fromDate),
            new SqlParameter("@toDate", toDate)
        };

        await using PmsDbContext pmsDbContext = _dbContextFactory.CreateDbContext();

        var billLines = await pmsDbContext.QuerySqlRawAsync<BillLineRow>(
            sqlBaseBillInfo, cancellationToken, parameters);

        string sqlProductCategory1Query = @"
        SELECT DISTINCT
            p.ProductId,
            c.CategoryName AS ProductCategory1
        FROM ProductMaster p
        INNER JOIN CategoryMaster c ON (p.Category1 = c.CategoryId)
        WHERE c.CategoryId = 1";

        // Because the category 1 lookup is limited to id 1, every surviving line shares one
        // category name, so the groups below are in effect one per company.
        var productCategory1 = await pmsDbContext.QuerySqlRawAsync<ProductCategoryData>(sqlProductCategory1Query, cancellationToken);

        string sqlProductCategory2Query = @"
        SELECT DISTINCT
            p.ProductId,
            h.HrdName AS ProductCategory2
        FROM ProductMaster p
        INNER JOIN HeadOfRevenueMaster h ON (p.Category2 = h.HrdId)
        WHERE h.ParentCategoryId = 3";

        // The category 2 name is not part of this report's output, but the join still removes
        // lines without a matching head-of-revenue row.
        var productCategory2 = await pmsDbContext.QuerySqlRawAsync<ProductCategoryData>(sqlProductCategory2Query, cancellationToken);

        var billLinesWithCategory1 =
           (from r1 in billLines
            join c in productCategory1
            on r1.ProductId equals c.Id
            select new
            {
                r1.Date,
                r1.CompanyId,
                r1.CompanyName,
                r1.Quantity,
                r1.Price,
                r1.ProductId,
                r1.ProductCategory2Id,
                r1.Source,
                ProductCategory1Name = c.Name
            }).ToList();

        var billLinesWithCategories =
           (from r1 in billLinesWithCategory1
            join c in productCategory2
            on r1.ProductId equals c.Id
            select new
            {
                r1.Date,
                r1.CompanyId,
                r1.CompanyName,
                r1.Quantity,
                r1.Price,
                r1.Source,
                r1.ProductCategory2Id,
                ProductCategory2Name = c.Name,
                r1.ProductCategory1Name
            }).ToList();

        // PurchaseCount counts bill lines, not bills, so a bill with three qualifying lines adds
        // 3.
        var customerProductCategoryDetails = from r in billLinesWithCategories
                                             group r by new
                                             {
                                                 r.CompanyId,
                                                 r.CompanyName,
                                                 r.ProductCategory1Name
                                             } into grp
                                             select new
                                             {
                                                 CompanyId = grp.Key.CompanyId,
                                                 CompanyName = grp.Key.CompanyName,
                                                 Category = grp.Key.ProductCategory1Name,
                                                 PurchaseCount = grp.Count(),
                                                 TotalQuantity = grp.Sum(x => x.Quantity),
                                                 TotalValue = grp.Sum(x => x.Price),
                                             };

        return new()
        {
            Results = [.. from r in customerProductCategoryDetails
                        select new TempCustomerCoverageByProductTypeData
                        {
                            // A count of 5 lines maps to "Medium Repeat". The totals sum Quantity
                            // and Price over the same lines.
                            CustomerId = r.CompanyId,
                            CustomerName = r.CompanyName,
                            ProductCategory = r.Category,
                            LoyaltyLevel = GetLoyaltyLevelByCount(r.PurchaseCount),
                            TotalQuantity = r.TotalQuantity,
                            TotalValue = r.TotalValue,
                        }]
        };
    }

    /// <summary>
    /// Summarises each company's billing: latest date, average gap between bills, total quantity,
    /// bill count and source.
    /// </summary>
    public async Task<CustomerActivityReportResponse> GetCustomerActivityReport(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        // Base Bill Info with Product Names
        const string sqlBaseBillInfo = @"
        SELECT
            [D].[CompanyId] AS [CompanyId],
            [F].[Name] AS [CompanyName],
            [B].[BillNumber],
            [B].[BillDate] AS [Date],
			SUM([C].[Quantity]) As Quantity,
            SUM([C].[Price]) As TotalBillAmount,
            -- [C].[Amount] AS [TotalBillAmount],
            [G].[Source] AS [Source]
        FROM [BillMaster] AS [B]
        INNER JOIN [BillDetails] AS [C] ON ([B].[BillId] = [C].[BillId])
        INNER JOIN [CustomerMaster] AS [D] ON [B].[PassNo] = [D].[PassNo]
        INNER JOIN [ProductMaster] AS [E] ON [C].[ProductId] = [E].[ProductId]
        INNER JOIN [CompanyMaster] AS [F] ON [D].[CompanyId] = [F].[CompanyId]
        INNER JOIN [EnquiryMaster] AS [G] ON [D].[EnquiryId] = [G].[EnquiryId]
        WHERE [B].[BillDate] >= @fromDate
        AND [B].[BillDate] < @toDate
        AND [B].[CustomerPassType] IN (N'Y', N'A')
        AND [B].[BillType] <> N'A'
        AND [E].[Description] NOT IN (N'09. PARTS / SPARES SALES', N'06. DIP COPY CHARGES', N'AMC')
		GROUP BY [D].[CompanyId],
				[F].[Name] ,
				[B].[BillNumber] ,
				[B].[BillDate],
				[G].[Source]";  

        var parameters = new[]
        {
            new SqlParameter("@fromDate", fromDate),
            new SqlParameter("@toDate", toDate)
        };

        await using PmsDbContext pmsDbContext = _dbContextFactory.CreateDbContext();

        // Rows carry per-bill totals of Quantity and Price, grouped by company, bill number, date
        // and source.
        var result = await pmsDbContext.QuerySqlRawAsync<BillTotalRow>(
            sqlBaseBillInfo, cancellationToken, parameters);

        // For each bill row, nextBillDate is the date of the same customer's next strictly later
        // bill, or null for the customer's last bill, which adds no gap to the average. Bills on
        // the same day skip ahead to the next later date. Each row rescans the whole result, so
        // the cost grows with the square of the row count.
        return new()
        {
            Results = [.. from r in result
                     let billDate = r.Date
                     let nextBillDate = result.Where(x => r.CompanyId == x.CompanyId && x.Date > r.Date).OrderBy(x => x.Date).FirstOrDefault()?.Date
                     group new { r, billDate, nextBillDate } by new
                     {
                         // The key holds both id and name, so a company id that appears with two
                         // names would give two results.
                         customerId = r.CompanyId,
                         customerName = r.CompanyName,

                     } into grp
                     select new TempCustomerActivityReportData
                     {
                         // LastActivityDate and LastPurchaseDate both take the latest bill date.
                         // Average over nullable doubles skips nulls and yields null when every
                         // gap is null, which ?? turns into 0. Bills on days 1, 4 and 10 give gaps
                         // of 3 and 6 and an average of 4.5, while a single-bill customer gets 0.
                         // TotalBillCount counts distinct bill numbers. CustomerSource takes the
                         // first row's source in whatever order the query returned the rows, which
                         // its SQL does not fix.
                         CustomerId = grp.Key.customerId,
                         CustomerName = grp.Key.customerName,
                         LastActivityDate = grp.Max(x => x.billDate),
                         LastPurchaseDate = grp.Max(x=>x.billDate),
                         DaysDifferenceBetweenActivity = grp.Average(x => x.nextBillDate.HasValue? (x.nextBillDate.Value-x.billDate).TotalDays:(double?)null) ?? 0,
                         TotalNumberOfQuantity = grp.Sum(x=>x.r.Quantity),
                         TotalBillCount = grp.GroupBy(g=>g.r.BillNumber).ToList().Count,
                         CustomerSource = grp.Select(x=>x.r.Source).FirstOrDefault()
                     }]
        };
    }

    /// <summary>
    /// Maps a count to a label: 1 is "1st Time", 2–3 is low repeat, 4–7 medium and 8–11 high.
    /// Counts of 12 and above fall to the default, as would 0 or a negative, though the caller's
    /// grp.Count() is never below 1.
    /// </summary>
    private static string GetLoyaltyLevelByCount(int totalPurchases)
    => totalPurchases switch
    {
        1 => "1st Time",
        >= 2 and <= 3 => "Low Repeat",
        >= 4 and <= 7 => "Medium Repeat",
        >= 8 and <= 11 => "High Repeat",
        _ => "Very High Repeat",
    };
}
