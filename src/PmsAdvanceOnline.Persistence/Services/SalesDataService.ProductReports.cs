/*
 * Builds sales and purchase reports in memory: each public method normalises the date range, opens
 * its own database context, loads a flat list of sale or purchase lines, and groups them with
 * GroupProductLines into rows with counts, quantity, value and percentage shares.
 * AttachProductInfo labels every loaded line from a code-keyed product catalogue, read from
 * Products left-joined to Companies, so all lines of one product code carry the same names used as
 * grouping keys. The region report writes a district name onto each line before grouping. The
 * opportunities report compares the catalogue with the set of buyers of each product.
 * ToSharePercents runs after the groups are sorted, so each share lines up with its final row.
 */
using Microsoft.EntityFrameworkCore;
using PmsAdvanceOnline.Contracts.Reports;
using PmsAdvanceOnline.Persistence.Database;

namespace PmsAdvanceOnline.Persistence.Services;

/// <summary>
/// The product analytics, product mix, product strategy, market spread and growth reports. Brand
/// is the product's company (Product.Company to Companies.Name), category its PCategory, region
/// the customer's district; a missing name is "--", as in the product type summaries. The sales
/// reports read sale lines, whose value is NetAmount, else Amount, else quantity times rate; the
/// product mix reports read purchase lines from suppliers, like the product type wise purchase
/// summary, whose value is NetAmount, else Total, else quantity times purchase rate. Ranges are
/// half-open: InvDate from fromDate up to the midnight after toDate.
/// </summary>
public partial class SalesDataService
{
    public async Task<CategoryWiseSalesResponse> GetCategoryWiseSalesAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        // The first two values are echoed back in the response; the third is the exclusive upper
        // bound the loader filters InvDate with.
        var (fromDateValue, toDateValue, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);
        // One context per call, disposed when the method ends; the line loader and its catalogue
        // read both run on it, one after the other.
        await using var dbContext = _dbContextFactory.CreateDbContext();
        // Product names, categories and brands are already attached to these lines, so the
        // grouping keys below can use them.
        var lines = await LoadSaleProductLinesAsync(dbContext, fromDateValue, toExclusiveDate, cancellationToken);
        // The constant 0 makes the category name the only real key. Tuple keys compare strings
        // with the default ordinal, case-sensitive equality, so categories spelled with different
        // case become separate rows.
        var groups = GroupProductLines(lines, x => (0, x.CategoryName));

        // The header invoice count comes from all lines, counting each invoice once. A row counts
        // every invoice with a line in its category, so an invoice holding products of two
        // categories counts once here and once in each of two rows, and the row counts can add up
        // to more than the header.
        return new CategoryWiseSalesResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDateValue,
            ToDate = toDateValue,
            CategoryCount = groups.Count,
            InvoiceCount = CountInvoices(lines),
            TotalQuantity = groups.Sum(x => x.Quantity),
            TotalSales = groups.Sum(x => x.Amount),
            Rows = groups.Select(x => new CategoryWiseSalesRowResponse
            {
                CategoryName = x.Name,
                ProductCount = x.ProductCount,
                InvoiceCount = x.InvoiceCount,
                CustomerCount = x.PartyCount,
                Quantity = x.Quantity,
                SalesAmount = x.Amount,
                SharePercent = x.AmountSharePercent
            }).ToList()
        };
    }

    public async Task<BrandWiseSalesResponse> GetBrandWiseSalesAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        var (fromDateValue, toDateValue, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);
        await using var dbContext = _dbContextFactory.CreateDbContext();
        var lines = await LoadSaleProductLinesAsync(dbContext, fromDateValue, toExclusiveDate, cancellationToken);
        // Brands are keyed by company code and name together, so two company rows with the same
        // name stay apart. Products with no company and lines whose product is not in the
        // catalogue both carry code 0 and "--", so they share one row. A product pointing at a
        // company id missing from Companies keeps that id with the name "--".
        var groups = GroupProductLines(lines, x => (x.BrandCode, x.BrandName));

        return new BrandWiseSalesResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDateValue,
            ToDate = toDateValue,
            BrandCount = groups.Count,
            InvoiceCount = CountInvoices(lines),
            TotalQuantity = groups.Sum(x => x.Quantity),
            TotalSales = groups.Sum(x => x.Amount),
            Rows = groups.Select(x => new BrandWiseSalesRowResponse
            {
                BrandCode = x.Code,
                BrandName = x.Name,
                ProductCount = x.ProductCount,
                InvoiceCount = x.InvoiceCount,
                CustomerCount = x.PartyCount,
                Quantity = x.Quantity,
                SalesAmount = x.Amount,
                SharePercent = x.AmountSharePercent
            }).ToList()
        };
    }

    /// <summary>
    /// The distinct products on purchase lines from suppliers in the range.
    /// </summary>
    public async Task<UniqueProductsPurchasedCountResponse> GetUniqueProductsPurchasedCountAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        var (fromDateValue, toDateValue, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);
        await using var dbContext = _dbContextFactory.CreateDbContext();
        var lines = await LoadPurchaseProductLinesAsync(dbContext, fromDateValue, toExclusiveDate, cancellationToken);
        // Lines with product code 0 or below are left out of the product rows but still count
        // towards the invoice and supplier totals below, which read all lines. Every line of one
        // code carries the same catalogue name, so there is one group per code.
        var groups = GroupProductLines(lines.Where(x => x.ProductCode > 0), x => (x.ProductCode, x.ProductName));
        // Category and brand come from any one line of the product, since AttachProductInfo gives
        // all lines of a code the same values. The filter matches the one used for the groups, so
        // every group's code has an entry here.
        var lineByProduct = lines.Where(x => x.ProductCode > 0).GroupBy(x => x.ProductCode).ToDictionary(x => x.Key, x => x.First());

        // Products keep the order GroupProductLines returns, largest purchase value first.
        // SupplierCount here counts distinct nonzero party codes over all lines, as each row does
        // within its own product.
        return new UniqueProductsPurchasedCountResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDateValue,
            ToDate = toDateValue,
            UniqueProductCount = groups.Count,
            PurchaseInvoiceCount = CountInvoices(lines),
            SupplierCount = lines.Where(x => x.PartyCode > 0).Select(x => x.PartyCode).Distinct().Count(),
            TotalQuantity = groups.Sum(x => x.Quantity),
            TotalPurchaseValue = groups.Sum(x => x.Amount),
            Products = groups.Select(x => new UniqueProductsPurchasedRowResponse
            {
                ProductCode = x.Code,
                ProductName = x.Name,
                CategoryName = lineByProduct[x.Code].CategoryName,
                BrandName = lineByProduct[x.Code].BrandName,
                PurchaseInvoiceCount = x.InvoiceCount,
                SupplierCount = x.PartyCount,
                Quantity = x.Quantity,
                PurchaseValue = x.Amount
            }).ToList()
        };
    }

    public async Task<CategoryWisePurchaseShareResponse> GetCategoryWisePurchaseShareAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        var (fromDateValue, toDateValue, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);
        await using var dbContext = _dbContextFactory.CreateDbContext();
        var lines = await LoadPurchaseProductLinesAsync(dbContext, fromDateValue, toExclusiveDate, cancellationToken);
        // Same category key as the sales report, but over purchase lines, so each share is of the
        // purchase value in the range.
        var groups = GroupProductLines(lines, x => (0, x.CategoryName));

        // Rows carry no supplier count. The invoice total follows the same once-per-invoice rule
        // as the sales reports, so row invoice counts can sum above it.
        return new CategoryWisePurchaseShareResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDateValue,
            ToDate = toDateValue,
            CategoryCount = groups.Count,
            PurchaseInvoiceCount = CountInvoices(lines),
            TotalQuantity = groups.Sum(x => x.Quantity),
            TotalPurchaseValue = groups.Sum(x => x.Amount),
            Rows = groups.Select(x => new CategoryWisePurchaseShareRowResponse
            {
                CategoryName = x.Name,
                ProductCount = x.ProductCount,
                PurchaseInvoiceCount = x.InvoiceCount,
                Quantity = x.Quantity,
                PurchaseValue = x.Amount,
                SharePercent = x.AmountSharePercent
            }).ToList()
        };
    }

    public async Task<BrandWisePurchaseMixResponse> GetBrandWisePurchaseMixAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        var (fromDateValue, toDateValue, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);
        await using var dbContext = _dbContextFactory.CreateDbContext();
        var lines = await LoadPurchaseProductLinesAsync(dbContext, fromDateValue, toExclusiveDate, cancellationToken);
        // Purchase lines keyed by company code and name, as in the brand sales report; each
        // group's party count becomes the row's supplier count.
        var groups = GroupProductLines(lines, x => (x.BrandCode, x.BrandName));

        return new BrandWisePurchaseMixResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDateValue,
            ToDate = toDateValue,
            BrandCount = groups.Count,
            PurchaseInvoiceCount = CountInvoices(lines),
            TotalQuantity = groups.Sum(x => x.Quantity),
            TotalPurchaseValue = groups.Sum(x => x.Amount),
            Rows = groups.Select(x => new BrandWisePurchaseMixRowResponse
            {
                BrandCode = x.Code,
                BrandName = x.Name,
                ProductCount = x.ProductCount,
                PurchaseInvoiceCount = x.InvoiceCount,
                SupplierCount = x.PartyCount,
                Quantity = x.Quantity,
                PurchaseValue = x.Amount,
                SharePercent = x.AmountSharePercent
            }).ToList()
        };
    }

    /// <summary>
    /// Each category's share of the sales value and of the quantity sold; each set of shares adds
    /// up to 100.
    /// </summary>
    public async Task<CategoryContributionReportResponse> GetCategoryContributionReportAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        var (fromDateValue, toDateValue, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);
        await using var dbContext = _dbContextFactory.CreateDbContext();
        var lines = await LoadSaleProductLinesAsync(dbContext, fromDateValue, toExclusiveDate, cancellationToken);
        // The quantity shares are computed independently of the value shares over these same
        // groups. Rows stay in value order, so the quantity column need not be descending.
        var groups = GroupProductLines(lines, x => (0, x.CategoryName));

        return new CategoryContributionReportResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDateValue,
            ToDate = toDateValue,
            CategoryCount = groups.Count,
            TotalQuantity = groups.Sum(x => x.Quantity),
            TotalSales = groups.Sum(x => x.Amount),
            Rows = groups.Select(x => new CategoryContributionReportRowResponse
            {
                CategoryName = x.Name,
                ProductCount = x.ProductCount,
                CustomerCount = x.PartyCount,
                Quantity = x.Quantity,
                QuantityContributionPercent = x.QuantitySharePercent,
                SalesAmount = x.Amount,
                SalesContributionPercent = x.AmountSharePercent
            }).ToList()
        };
    }

    /// <summary>
    /// A brand's penetration is the number of customers who bought it as a percentage of all
    /// customers who bought in the range, so the percentages do not add up to 100. Sales without a
    /// party code count for no customer.
    /// </summary>
    public async Task<BrandPenetrationReportResponse> GetBrandPenetrationReportAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        var (fromDateValue, toDateValue, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);
        await using var dbContext = _dbContextFactory.CreateDbContext();
        var lines = await LoadSaleProductLinesAsync(dbContext, fromDateValue, toExclusiveDate, cancellationToken);
        // Customers are counted once across all brands, excluding party code 0. For example, 40
        // such customers and a brand bought by 10 of them give 10 * 100 / 40 = 25.00, and 1 of 3
        // gives 33.33. Math.Round applies its default to-even rounding at a midpoint.
        var activeCustomerCount = lines.Where(x => x.PartyCode > 0).Select(x => x.PartyCode).Distinct().Count();
        var groups = GroupProductLines(lines, x => (x.BrandCode, x.BrandName));

        // When no sale has a party code, every brand gets 0 rather than a division by zero. Rows
        // are reordered by customer count, then sales, then name, replacing the value order from
        // GroupProductLines.
        return new BrandPenetrationReportResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDateValue,
            ToDate = toDateValue,
            ActiveCustomerCount = activeCustomerCount,
            BrandCount = groups.Count,
            Rows = groups
                .Select(x => new BrandPenetrationReportRowResponse
                {
                    BrandCode = x.Code,
                    BrandName = x.Name,
                    CustomerCount = x.PartyCount,
                    PenetrationPercent = activeCustomerCount > 0 ? Math.Round(x.PartyCount * 100m / activeCustomerCount, 2) : 0m,
                    ProductCount = x.ProductCount,
                    InvoiceCount = x.InvoiceCount,
                    Quantity = x.Quantity,
                    SalesAmount = x.Amount
                })
                .OrderByDescending(x => x.CustomerCount)
                .ThenByDescending(x => x.SalesAmount)
                .ThenBy(x => x.BrandName)
                .ToList()
        };
    }

    /// <summary>
    /// The region is the district of the sale's party; a sale with no party or district falls
    /// under "--". Regions carry their share of the sales; rows split each region by product.
    /// </summary>
    public async Task<RegionWiseProductDemandResponse> GetRegionWiseProductDemandAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        var (fromDateValue, toDateValue, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);
        await using var dbContext = _dbContextFactory.CreateDbContext();
        var lines = await LoadSaleProductLinesAsync(dbContext, fromDateValue, toExclusiveDate, cancellationToken);
        // Collects the distinct party codes of the loaded sales, including 0 for sales without a
        // party, so the district lookup reads only those parties.
        var partyCodes = lines.Select(x => x.PartyCode).Distinct().ToList();
        // Parties with a null PCode are skipped. The inner join drops parties whose district
        // number is null or matches no district; both keys are cast to int? so their types agree.
        // Such parties get no entry below and fall under "--".
        var districts = await (
            from party in dbContext.Parties.AsNoTracking()
            where party.PCode != null && partyCodes.Contains(party.PCode.Value)
            join district in dbContext.Districts.AsNoTracking()
                on (int?)party.PartyDistrict equals (int?)district.DistrictNo
            select new { PartyCode = party.PCode!.Value, district.DistrictName })
            .ToListAsync(cancellationToken);
        // If several party rows share a code, only the first district returned for it is kept.
        var regionByParty = districts
            .GroupBy(x => x.PartyCode)
            .ToDictionary(x => x.Key, x => x.First().DistrictName);
        // Writes RegionName onto the shared lines, so it must run before any grouping by region.
        foreach (var line in lines)
        {
            // A party missing from the lookup, or with a blank district name, gets "--", the same
            // as the ProductReportLine default.
            line.RegionName = regionByParty.TryGetValue(line.PartyCode, out var region) && !string.IsNullOrWhiteSpace(region) ? region : "--";
        }

        // Regions are keyed by name alone, so districts with the same name but different numbers
        // merge into one region.
        var regions = GroupProductLines(lines, x => (0, x.RegionName));
        // Regions are visited in their order, largest sales first, and each region's own lines are
        // regrouped by product, again largest sales first. Each region filters the whole line list
        // to find its lines.
        var rows = regions
            .SelectMany(region => GroupProductLines(lines.Where(x => x.RegionName == region.Name), x => (x.ProductCode, x.ProductName))
                .Select(x => new RegionWiseProductDemandRowResponse
                {
                    RegionName = region.Name,
                    ProductCode = x.Code,
                    ProductName = x.Name,
                    CustomerCount = x.PartyCount,
                    Quantity = x.Quantity,
                    SalesAmount = x.Amount
                }))
            .ToList();

        return new RegionWiseProductDemandResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDateValue,
            ToDate = toDateValue,
            RegionCount = regions.Count,
            TotalQuantity = regions.Sum(x => x.Quantity),
            TotalSales = regions.Sum(x => x.Amount),
            Regions = regions.Select(x => new RegionWiseDemandRegionResponse
            {
                RegionName = x.Name,
                CustomerCount = x.PartyCount,
                InvoiceCount = x.InvoiceCount,
                ProductCount = x.ProductCount,
                Quantity = x.Quantity,
                SalesAmount = x.Amount,
                SharePercent = x.AmountSharePercent
            }).ToList(),
            Rows = rows
        };
    }

    /// <summary>
    /// The customers are the parties with a sale in the range. For every product of the catalogue,
    /// the opportunities are those customers who did not buy it in the range; products every
    /// customer bought have no row. Rows with the most customers to reach come first.
    /// </summary>
    public async Task<UnpurchasedProductOpportunitiesResponse> GetUnpurchasedProductOpportunitiesAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        var (fromDateValue, toDateValue, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);
        await using var dbContext = _dbContextFactory.CreateDbContext();
        var lines = await LoadSaleProductLinesAsync(dbContext, fromDateValue, toExclusiveDate, cancellationToken);
        // The whole catalogue keyed by product code; every catalogue product is a candidate row,
        // whether or not it sold in the range.
        var products = await ReadProductReportInfoAsync(dbContext, cancellationToken);
        // Only lines with a party code count as customer purchases; sales without a party neither
        // add a customer nor make a product bought.
        var customerLines = lines.Where(x => x.PartyCode > 0).ToList();
        // With no such customers, no product has anyone missing, so the report has no rows.
        var customers = customerLines.Select(x => x.PartyCode).Distinct().ToList();
        var customerNames = await ReadPartyNamesAsync(dbContext, customers, cancellationToken);
        // For each product code, the set of customers who bought it at least once in the range;
        // repeat purchases add nothing.
        var buyersByProduct = customerLines
            .GroupBy(x => x.ProductCode)
            .ToDictionary(x => x.Key, x => x.Select(line => line.PartyCode).ToHashSet());

        var rows = products.Values
            .Select(product =>
            {
                // A product nobody bought gets an empty set, so every customer becomes an
                // opportunity for it.
                var buyers = buyersByProduct.TryGetValue(product.ProductCode, out var found) ? found : new HashSet<int>();
                // Example: customers A, B and C and a product bought only by A give missing B and
                // C, BuyerCount 1 and an opportunity count of 2. Customers with no entry in the
                // name map appear as "Party n", and names are sorted with the default
                // culture-aware string comparer.
                var missing = customers
                    .Where(x => !buyers.Contains(x))
                    .Select(x => customerNames.TryGetValue(x, out var name) ? name : $"Party {x}")
                    .OrderBy(x => x)
                    .ToList();
                return new UnpurchasedProductOpportunityRowResponse
                {
                    ProductCode = product.ProductCode,
                    ProductName = product.ProductName,
                    CategoryName = product.CategoryName,
                    BrandName = product.BrandName,
                    BuyerCount = buyers.Count,
                    OpportunityCustomerCount = missing.Count,
                    OpportunityCustomers = missing
                };
            })
            .Where(x => x.OpportunityCustomerCount > 0)
            .OrderByDescending(x => x.OpportunityCustomerCount)
            .ThenByDescending(x => x.BuyerCount)
            .ThenBy(x => x.ProductName)
            .ToList();

        // PurchasedProductCount counts catalogue products with at least one customer purchase.
        // UnpurchasedProductCount counts rows with no buyer, and OpportunityCount adds up the
        // missing customers over all rows.
        return new UnpurchasedProductOpportunitiesResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDateValue,
            ToDate = toDateValue,
            ActiveCustomerCount = customers.Count,
            PurchasedProductCount = products.Keys.Count(buyersByProduct.ContainsKey),
            UnpurchasedProductCount = rows.Count(x => x.BuyerCount == 0),
            OpportunityCount = rows.Sum(x => x.OpportunityCustomerCount),
            Rows = rows
        };
    }

    /// <summary>
    /// Sale lines of the sales dated in the half-open range, with their product's names.
    /// </summary>
    private static async Task<List<ProductReportLine>> LoadSaleProductLinesAsync(
        PmsDbContext dbContext,
        DateTime fromDate,
        DateTime toExclusiveDate,
        CancellationToken cancellationToken)
    {
        // The inner join on InvNo means a sale with no detail lines adds nothing. Null party,
        // product and quantity become 0. The amount fallback works per line, so a NetAmount of 0
        // is still used. With NetAmount and Amount both null, a quantity of 3 at rate 12.5 gives
        // 37.5.
        var lines = await dbContext.Sales
            .AsNoTracking()
            .Where(sale => sale.InvDate != null
                           && sale.InvDate >= fromDate
                           && sale.InvDate < toExclusiveDate
                           && sale.InvNo != null)
            .Join(dbContext.SaleDetails.AsNoTracking(),
                sale => sale.InvNo,
                detail => detail.InvNo,
                (sale, detail) => new ProductReportLine
                {
                    InvoiceKey = sale.InvNo!,
                    PartyCode = sale.PCode ?? 0,
                    ProductCode = detail.PNo1 ?? 0,
                    Quantity = detail.Quantity ?? 0d,
                    Amount = detail.NetAmount ?? detail.Amount ?? (detail.Quantity ?? 0d) * (detail.Rate ?? 0d)
                })
            .ToListAsync(cancellationToken);
        // Names are attached after the query from a catalogue read on the same context, so the
        // grouping keys are filled before any caller groups the lines.
        AttachProductInfo(lines, await ReadProductReportInfoAsync(dbContext, cancellationToken));
        return lines;
    }

    /// <summary>
    /// Purchase lines (joined to their purchase by Sno) of the purchases dated in the half-open
    /// range, with their product's names; the invoice key is the purchase's Sno.
    /// </summary>
    private static async Task<List<ProductReportLine>> LoadPurchaseProductLinesAsync(
        PmsDbContext dbContext,
        DateTime fromDate,
        DateTime toExclusiveDate,
        CancellationToken cancellationToken)
    {
        // Same shape as the sale loader but joined on Sno. With NetAmount and Total both null, 10
        // units at a purchase rate of 4 give 40.
        var lines = await dbContext.Purchases
            .AsNoTracking()
            .Where(purchase => purchase.InvDate != null
                               && purchase.InvDate >= fromDate
                               && purchase.InvDate < toExclusiveDate
                               && purchase.Sno != null)
            .Join(dbContext.PurchaseDetails.AsNoTracking(),
                purchase => purchase.Sno,
                detail => detail.Sno,
                (purchase, detail) => new ProductReportLine
                {
                    InvoiceKey = purchase.Sno!,
                    PartyCode = purchase.PCode ?? 0,
                    ProductCode = detail.PNo1 ?? 0,
                    Quantity = detail.Quantity ?? 0d,
                    Amount = detail.NetAmount ?? detail.Total ?? (detail.Quantity ?? 0d) * (detail.PurchaseRate ?? 0d)
                })
            .ToListAsync(cancellationToken);
        AttachProductInfo(lines, await ReadProductReportInfoAsync(dbContext, cancellationToken));
        return lines;
    }

    /// <summary>
    /// One entry per product code, read from Products left-joined to Companies; products with a
    /// null PNo1 have no code and are left out.
    /// </summary>
    private static async Task<Dictionary<int, ProductReportInfo>> ReadProductReportInfoAsync(PmsDbContext dbContext, CancellationToken cancellationToken)
    {
        // The group join with DefaultIfEmpty keeps products with no matching company. company.Id
        // is cast to int? to match the nullable Company column, and a null Company matches
        // nothing.
        var rows = await (
            from product in dbContext.Products.AsNoTracking()
            where product.PNo1 != null
            join company in dbContext.Companies.AsNoTracking() on product.Company equals (int?)company.Id into companyJoin
            from company in companyJoin.DefaultIfEmpty()
            select new
            {
                // BrandCode keeps the product's Company value even when no company row matched;
                // only the name falls back then.
                ProductCode = product.PNo1!.Value,
                product.PName,
                product.PCategory,
                BrandCode = product.Company ?? 0,
                BrandName = company != null ? company.Name : null
            })
            .ToListAsync(cancellationToken);

        // Several product rows can share a PNo1, and only the first row of each code in the query
        // result is used. Codes are inserted in ascending order.
        return rows
            .GroupBy(x => x.ProductCode)
            .OrderBy(x => x.Key)
            .ToDictionary(x => x.Key, x =>
            {
                var row = x.First();
                // Blank or whitespace values fall back: "Product 7" for code 7 with no name, and
                // "--" for category and brand.
                return new ProductReportInfo
                {
                    ProductCode = row.ProductCode,
                    ProductName = string.IsNullOrWhiteSpace(row.PName) ? $"Product {row.ProductCode}" : row.PName,
                    CategoryName = string.IsNullOrWhiteSpace(row.PCategory) ? "--" : row.PCategory,
                    BrandCode = row.BrandCode,
                    BrandName = string.IsNullOrWhiteSpace(row.BrandName) ? "--" : row.BrandName
                };
            });
    }

    /// <summary>
    /// A line whose product is missing keeps "Product n", category "--" and brand "--" (code 0).
    /// </summary>
    private static void AttachProductInfo(List<ProductReportLine> lines, Dictionary<int, ProductReportInfo> products)
    {
        // Changes each line in place; both loaders call this before returning their lines.
        foreach (var line in lines)
        {
            if (products.TryGetValue(line.ProductCode, out var product))
            {
                line.ProductName = product.ProductName;
                line.CategoryName = product.CategoryName;
                line.BrandCode = product.BrandCode;
                line.BrandName = product.BrandName;
            }
            else
            {
                // A line with no product code becomes "Product 0", so all such lines share that
                // name and code.
                line.ProductName = $"Product {line.ProductCode}";
            }
        }
    }

    /// <summary>
    /// Invoice keys are compared ordinally and case-insensitively, so "INV1" and "inv1" count as
    /// one invoice; an empty sequence gives 0.
    /// </summary>
    private static int CountInvoices(IEnumerable<ProductReportLine> lines)
        => lines.Select(x => x.InvoiceKey).Distinct(StringComparer.OrdinalIgnoreCase).Count();

    /// <summary>
    /// Groups the lines by the key, largest value first. A group's value is its rounded sum, and
    /// its shares of the value and of the quantity are taken over all groups.
    /// </summary>
    private static List<ProductReportGroup> GroupProductLines(
        IEnumerable<ProductReportLine> lines,
        Func<ProductReportLine, (int Code, string Name)> key)
    {
        // Product and party counts skip codes of 0 and below, so lines with no product or no party
        // add value and quantity but no count. The quantity sum is a double cast to decimal, an
        // explicit conversion that throws OverflowException when outside the decimal range. Equal
        // values are ordered by name with the default string comparer.
        var groups = lines
            .GroupBy(key)
            .Select(g => new ProductReportGroup
            {
                Code = g.Key.Code,
                Name = g.Key.Name,
                ProductCount = g.Where(x => x.ProductCode > 0).Select(x => x.ProductCode).Distinct().Count(),
                InvoiceCount = CountInvoices(g),
                PartyCount = g.Where(x => x.PartyCode > 0).Select(x => x.PartyCode).Distinct().Count(),
                Quantity = (decimal)g.Sum(x => x.Quantity),
                Amount = ToMoney(g.Sum(x => x.Amount))
            })
            .OrderByDescending(x => x.Amount)
            .ThenBy(x => x.Name)
            .ToList();

        // Shares are computed after sorting, over the whole list, so index i of each array belongs
        // to groups[i]. A caller passing a filtered subset gets shares within that subset only.
        var amountShares = ToSharePercents(groups.Select(x => x.Amount).ToList());
        var quantityShares = ToSharePercents(groups.Select(x => x.Quantity).ToList());
        for (var i = 0; i < groups.Count; i++)
        {
            groups[i].AmountSharePercent = amountShares[i];
            groups[i].QuantitySharePercent = quantityShares[i];
        }

        return groups;
    }

    /// <summary>
    /// Percentages of the total to two decimals that add up to exactly 100 (largest remainder:
    /// the hundredths lost by rounding down go to the values that lost most). All zero when the
    /// total is not positive.
    /// </summary>
    private static decimal[] ToSharePercents(IReadOnlyList<decimal> values)
    {
        // Works in hundredths of a percent, so the whole is 10000 units.
        var total = values.Sum();
        var shares = new decimal[values.Count];
        // Empty input returns an empty array, and a zero or negative total returns all zeros
        // without dividing.
        if (total <= 0)
        {
            return shares;
        }

        // Each value's exact share in units; for 1, 1, 1 the total is 3 and each share is
        // 3333.33...
        var exact = values.Select(x => x * 10000m / total).ToList();
        for (var i = 0; i < shares.Length; i++)
        {
            // Rounding down loses less than one unit per value, here giving 3333 each.
            shares[i] = Math.Floor(exact[i]);
        }

        // The units still missing from 10000, here 10000 - 9999 = 1.
        var left = (int)(10000m - shares.Sum());
        // The missing units go one each to the values with the largest lost fraction.
        // OrderByDescending is stable, so ties go to the earlier index, and the first 3333 becomes
        // 3334.
        foreach (var i in Enumerable.Range(0, shares.Length).OrderByDescending(i => exact[i] - shares[i]).Take(left))
        {
            shares[i] += 1m;
        }

        // Converts units to percent: 3334, 3333 and 3333 become 33.34, 33.33 and 33.33, which add
        // to 100.
        return shares.Select(x => x / 100m).ToArray();
    }

    /// <summary>
    /// A flat sale or purchase line; it is mutable because product and region names are filled in
    /// after the query.
    /// </summary>
    private sealed class ProductReportLine
    {
        public string InvoiceKey { get; set; } = string.Empty;
        public int PartyCode { get; set; }
        public int ProductCode { get; set; }
        /// <summary>
        /// Quantity and Amount stay doubles, as read from the detail columns, until grouping turns
        /// them into decimals.
        /// </summary>
        public double Quantity { get; set; }
        public double Amount { get; set; }
        public string ProductName { get; set; } = string.Empty;
        /// <summary>
        /// These "--" defaults remain on lines whose product or region is not found.
        /// </summary>
        public string CategoryName { get; set; } = "--";
        public int BrandCode { get; set; }
        public string BrandName { get; set; } = "--";
        public string RegionName { get; set; } = "--";
    }

    /// <summary>
    /// One catalogue entry per product code, with blank names already replaced.
    /// </summary>
    private sealed class ProductReportInfo
    {
        public int ProductCode { get; set; }
        public string ProductName { get; set; } = string.Empty;
        public string CategoryName { get; set; } = "--";
        public int BrandCode { get; set; }
        public string BrandName { get; set; } = "--";
    }

    /// <summary>
    /// One report group before mapping to a response row. The two share properties are set after
    /// all groups exist, because a share needs the total over them.
    /// </summary>
    private sealed class ProductReportGroup
    {
        /// <summary>
        /// Code is 0 for groups keyed by name alone, as in the category and region reports.
        /// </summary>
        public int Code { get; set; }
        public string Name { get; set; } = string.Empty;
        public int ProductCount { get; set; }
        public int InvoiceCount { get; set; }
        public int PartyCount { get; set; }
        public decimal Quantity { get; set; }
        public decimal Amount { get; set; }
        public decimal AmountSharePercent { get; set; }
        public decimal QuantitySharePercent { get; set; }
    }
}
