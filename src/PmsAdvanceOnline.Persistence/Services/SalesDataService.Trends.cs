/*
 * Produces six customer and product sales reports from sale headers and their detail lines over a
 * date window. Each public method resolves the window with NormalizeDateRange and opens its own
 * context from the factory. It then reads rows through ReadTrendSaleLinesAsync or
 * ReadTrendInvoicesAsync, fetches display names, and groups, sorts and ranks in memory. A report's
 * totals are computed from the same in-memory rows as its customer or product rows, so the two
 * always cover the same data.
 */
using Microsoft.EntityFrameworkCore;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;
using PmsAdvanceOnline.Persistence.Database;

namespace PmsAdvanceOnline.Persistence.Services;

/// <summary>
/// The customer trend, sales intelligence and scheme discount reports. Ranges are half-open like
/// the other reports: InvDate from fromDate up to the midnight after toDate. An invoice's value is
/// its Total when stored, otherwise Gross - CashDiscount + ProdWiseTax; a line's value is its
/// NetAmount, else its Amount, else quantity times rate. A missing party code becomes customer 0.
/// </summary>
public partial class SalesDataService : ISalesDataService
{
    /// <summary>
    /// A sale line of the range is a new product purchase when it is on the customer's first
    /// invoice of that product (looking back before fromDate too), and a repeat one when the
    /// customer bought the product on an earlier invoice.
    /// </summary>
    public async Task<RepeatVsNewProductPurchaseRatioResponse> GetRepeatVsNewProductPurchaseRatioAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        var (fromDateValue, toDateValue, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);
        // The context is disposed when the method returns, so every query below is materialised
        // with ToListAsync before then.
        await using var dbContext = _dbContextFactory.CreateDbContext();

        var lines = await ReadTrendSaleLinesAsync(dbContext, fromDateValue, toExclusiveDate, null, cancellationToken);
        // Code 0 stands for lines with no party; the first-purchase query maps a null PCode to 0
        // the same way, so those lines still find their history.
        var customerCodes = lines.Select(x => x.CustomerCode).Distinct().ToList();
        // There is no lower date bound: each customer and product pair's earliest purchase is
        // searched over all history up to the end of the window, so a product first bought before
        // fromDate counts as a repeat when bought again inside it. This query filters and joins
        // like the line read but reaches further back, so every line read above has an entry here.
        var firstPurchases = await dbContext.Sales
            .AsNoTracking()
            .Where(sale => sale.InvDate != null && sale.InvDate < toExclusiveDate && customerCodes.Contains(sale.PCode ?? 0))
            .Join(dbContext.SaleDetails.AsNoTracking(), sale => sale.InvNo, detail => detail.InvNo, (sale, detail) => new { sale, detail })
            .Where(joined => joined.detail.PNo1 != null)
            .GroupBy(joined => new { CustomerCode = joined.sale.PCode ?? 0, ProductCode = joined.detail.PNo1!.Value }, joined => joined.sale.InvDate)
            .Select(g => new { g.Key.CustomerCode, g.Key.ProductCode, FirstDate = g.Min() })
            .ToListAsync(cancellationToken);
        var firstDates = firstPurchases.ToDictionary(x => (x.CustomerCode, x.ProductCode), x => x.FirstDate);

        // A line is a repeat only when its invoice date is strictly later than the pair's first
        // date. For example, a product bought on days 3 and 10 of the window and never before
        // gives a new line on day 3 and a repeat on day 10. Two lines on the first day, even on
        // one invoice, are both new.
        var classified = lines
            .Select(x => new { x.CustomerCode, x.Value, IsRepeat = x.InvoiceDate > firstDates[(x.CustomerCode, x.ProductCode)] })
            .ToList();
        // Parties are looked up only for customers that have lines in the window.
        var names = await ReadPartyNamesAsync(dbContext, customerCodes, cancellationToken);
        // The highest repeat share comes first, then the larger total value, then the lower code,
        // so ties keep a fixed order.
        var customers = classified
            .GroupBy(x => x.CustomerCode)
            .Select(g => new RepeatVsNewProductPurchaseRatioRowResponse
            {
                CustomerCode = g.Key,
                CustomerName = TrendCustomerName(names, g.Key),
                NewProductPurchases = g.Count(x => !x.IsRepeat),
                RepeatProductPurchases = g.Count(x => x.IsRepeat),
                NewProductValue = ToMoney(g.Where(x => !x.IsRepeat).Sum(x => x.Value)),
                RepeatProductValue = ToMoney(g.Where(x => x.IsRepeat).Sum(x => x.Value)),
                RepeatPurchasePercent = TrendPercent(g.Count(x => x.IsRepeat), g.Count())
            })
            .OrderByDescending(x => x.RepeatPurchasePercent)
            .ThenByDescending(x => x.NewProductValue + x.RepeatProductValue)
            .ThenBy(x => x.CustomerCode)
            .ToList();

        // Overall figures are taken over all classified lines, so the overall percentage weights
        // each customer by its line count rather than averaging the customers' percentages.
        return new RepeatVsNewProductPurchaseRatioResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDateValue,
            ToDate = toDateValue,
            TotalCustomers = customers.Count,
            TotalPurchases = classified.Count,
            NewProductPurchases = classified.Count(x => !x.IsRepeat),
            RepeatProductPurchases = classified.Count(x => x.IsRepeat),
            NewProductValue = ToMoney(classified.Where(x => !x.IsRepeat).Sum(x => x.Value)),
            RepeatProductValue = ToMoney(classified.Where(x => x.IsRepeat).Sum(x => x.Value)),
            RepeatPurchasePercent = TrendPercent(classified.Count(x => x.IsRepeat), classified.Count),
            Customers = customers
        };
    }

    /// <summary>
    /// Each sale of the range is an order; its size is its value, the quantity on its lines and the
    /// number of its lines. Averages are per order, overall and by customer.
    /// </summary>
    public async Task<AverageOrderSizeResponse> GetAverageOrderSizeAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        var (fromDateValue, toDateValue, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);
        await using var dbContext = _dbContextFactory.CreateDbContext();

        // Each invoice is one order, including an invoice with no detail lines; such an order adds
        // to the counts with zero quantity and zero lines.
        var invoices = await ReadTrendInvoicesAsync(dbContext, fromDateValue, toExclusiveDate, cancellationToken);
        var names = await ReadPartyNamesAsync(dbContext, invoices.Select(x => x.CustomerCode), cancellationToken);
        // Every customer group holds at least one invoice, so Average needs no empty check here,
        // unlike the totals below.
        var customers = invoices
            .GroupBy(x => x.CustomerCode)
            .Select(g => new AverageOrderSizeRowResponse
            {
                CustomerCode = g.Key,
                CustomerName = TrendCustomerName(names, g.Key),
                OrderCount = g.Count(),
                TotalValue = ToMoney(g.Sum(x => x.Value)),
                TotalQuantity = TrendRound(g.Sum(x => x.Quantity)),
                AverageOrderValue = ToMoney(g.Average(x => x.Value)),
                AverageOrderQuantity = TrendRound(g.Average(x => x.Quantity))
            })
            .OrderByDescending(x => x.AverageOrderValue)
            .ThenBy(x => x.CustomerCode)
            .ToList();

        // With no invoices the averages are set to zero, because Average on an empty list would
        // throw. Two orders worth 100 and 300 with 3 and 5 lines give an average value of 200 and
        // 4 lines per order.
        return new AverageOrderSizeResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDateValue,
            ToDate = toDateValue,
            TotalCustomers = customers.Count,
            TotalOrders = invoices.Count,
            TotalValue = ToMoney(invoices.Sum(x => x.Value)),
            TotalQuantity = TrendRound(invoices.Sum(x => x.Quantity)),
            TotalLines = invoices.Sum(x => x.Lines),
            AverageOrderValue = invoices.Count == 0 ? 0m : ToMoney(invoices.Average(x => x.Value)),
            AverageOrderQuantity = invoices.Count == 0 ? 0m : TrendRound(invoices.Average(x => x.Quantity)),
            AverageLinesPerOrder = invoices.Count == 0 ? 0m : TrendRound(invoices.Average(x => x.Lines)),
            Customers = customers
        };
    }

    /// <summary>
    /// Customers ranked by the number of different products on their sale lines of the range, then
    /// by the value of those lines.
    /// </summary>
    public async Task<TopCustomersByProductVarietyResponse> GetTopCustomersByProductVarietyAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        var (fromDateValue, toDateValue, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);
        await using var dbContext = _dbContextFactory.CreateDbContext();

        var lines = await ReadTrendSaleLinesAsync(dbContext, fromDateValue, toExclusiveDate, null, cancellationToken);
        var names = await ReadPartyNamesAsync(dbContext, lines.Select(x => x.CustomerCode), cancellationToken);
        // ProductCount counts distinct product codes, so one product bought on many invoices
        // counts once; invoice numbers are compared ignoring case.
        var customers = lines
            .GroupBy(x => x.CustomerCode)
            .Select(g => new TopCustomersByProductVarietyRowResponse
            {
                CustomerCode = g.Key,
                CustomerName = TrendCustomerName(names, g.Key),
                ProductCount = g.Select(x => x.ProductCode).Distinct().Count(),
                OrderCount = g.Select(x => x.InvoiceNo).Distinct(StringComparer.OrdinalIgnoreCase).Count(),
                TotalQuantity = TrendRound(g.Sum(x => x.Quantity)),
                TotalValue = ToMoney(g.Sum(x => x.Value))
            })
            .OrderByDescending(x => x.ProductCount)
            .ThenByDescending(x => x.TotalValue)
            .ThenBy(x => x.CustomerCode)
            .ToList();
        // Ranks follow the sorted order and are unique: ties on product count and value are split
        // by customer code, so equal customers still get consecutive ranks.
        for (var i = 0; i < customers.Count; i++)
        {
            customers[i].Rank = i + 1;
        }

        // TotalProducts counts distinct products across all customers, so it can be smaller than
        // the sum of the customers' counts. The average is taken over the customers' counts;
        // counts of 3, 4 and 8 give 5.
        return new TopCustomersByProductVarietyResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDateValue,
            ToDate = toDateValue,
            TotalCustomers = customers.Count,
            TotalProducts = lines.Select(x => x.ProductCode).Distinct().Count(),
            AverageProductsPerCustomer = customers.Count == 0 ? 0m : TrendRound(customers.Average(x => x.ProductCount)),
            Customers = customers
        };
    }

    /// <summary>
    /// A sale line carries a scheme discount when its Discount or DiscountPer is above zero, and an
    /// invoice carries a discount when its CashDiscount is above zero or one of its lines does.
    /// The dependency is the share of the invoice value that carried a discount. Line discounts
    /// and cash discounts are reported apart, as an invoice's CashDiscount may already hold its
    /// lines' discounts.
    /// </summary>
    public async Task<SchemeDiscountDependencyResponse> GetSchemeDiscountDependencyAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        var (fromDateValue, toDateValue, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);
        await using var dbContext = _dbContextFactory.CreateDbContext();

        // The discount flags and line counts come from the per-invoice line totals that
        // ReadTrendInvoicesAsync fills in.
        var invoices = await ReadTrendInvoicesAsync(dbContext, fromDateValue, toExclusiveDate, cancellationToken);
        var names = await ReadPartyNamesAsync(dbContext, invoices.Select(x => x.CustomerCode), cancellationToken);
        // DependencyPercent is weighted by value, not by invoice count. An invoice of 100 with a
        // discount and one of 300 without give 25 percent, though half the invoices were
        // discounted.
        var customers = invoices
            .GroupBy(x => x.CustomerCode)
            .Select(g => new SchemeDiscountDependencyRowResponse
            {
                CustomerCode = g.Key,
                CustomerName = TrendCustomerName(names, g.Key),
                InvoiceCount = g.Count(),
                DiscountedInvoices = g.Count(x => x.IsDiscounted),
                DiscountedLines = g.Sum(x => x.DiscountedLines),
                SalesValue = ToMoney(g.Sum(x => x.Value)),
                DiscountedSalesValue = ToMoney(g.Where(x => x.IsDiscounted).Sum(x => x.Value)),
                SchemeDiscount = ToMoney(g.Sum(x => x.LineDiscount)),
                CashDiscount = ToMoney(g.Sum(x => x.CashDiscount)),
                DependencyPercent = TrendPercent(g.Where(x => x.IsDiscounted).Sum(x => x.Value), g.Sum(x => x.Value))
            })
            .OrderByDescending(x => x.DependencyPercent)
            .ThenByDescending(x => x.SalesValue)
            .ThenBy(x => x.CustomerCode)
            .ToList();

        // A customer counts as dependent when at least one of its invoices carries a cash or line
        // discount, whatever its percentage.
        return new SchemeDiscountDependencyResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDateValue,
            ToDate = toDateValue,
            TotalCustomers = customers.Count,
            DependentCustomers = customers.Count(x => x.DiscountedInvoices > 0),
            TotalInvoices = invoices.Count,
            DiscountedInvoices = invoices.Count(x => x.IsDiscounted),
            DiscountedLines = invoices.Sum(x => x.DiscountedLines),
            TotalSalesValue = ToMoney(invoices.Sum(x => x.Value)),
            DiscountedSalesValue = ToMoney(invoices.Where(x => x.IsDiscounted).Sum(x => x.Value)),
            SchemeDiscount = ToMoney(invoices.Sum(x => x.LineDiscount)),
            CashDiscount = ToMoney(invoices.Sum(x => x.CashDiscount)),
            DependencyPercent = TrendPercent(invoices.Where(x => x.IsDiscounted).Sum(x => x.Value), invoices.Sum(x => x.Value)),
            Customers = customers
        };
    }

    /// <summary>
    /// One row per customer with its invoices of the range, largest sales value first; the share
    /// is the customer's part of the range's sales value.
    /// </summary>
    public async Task<CustomerWiseSalesResponse> GetCustomerWiseSalesReportAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        var (fromDateValue, toDateValue, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);
        await using var dbContext = _dbContextFactory.CreateDbContext();

        var invoices = await ReadTrendInvoicesAsync(dbContext, fromDateValue, toExclusiveDate, cancellationToken);
        var names = await ReadPartyNamesAsync(dbContext, invoices.Select(x => x.CustomerCode), cancellationToken);
        // The grand total is computed once before grouping, so every customer's share uses the
        // same denominator; 250 of a 1000 total gives 25. A zero total gives every customer a zero
        // share.
        var totalSales = invoices.Sum(x => x.Value);
        // Gross, cash discount and tax are the header figures, while SalesValue is the invoice
        // value, which can differ from Gross - CashDiscount + Tax when Total is stored.
        var customers = invoices
            .GroupBy(x => x.CustomerCode)
            .Select(g => new CustomerWiseSalesRowResponse
            {
                CustomerCode = g.Key,
                CustomerName = TrendCustomerName(names, g.Key),
                InvoiceCount = g.Count(),
                Quantity = TrendRound(g.Sum(x => x.Quantity)),
                Gross = ToMoney(g.Sum(x => x.Gross)),
                CashDiscount = ToMoney(g.Sum(x => x.CashDiscount)),
                Tax = ToMoney(g.Sum(x => x.Tax)),
                SalesValue = ToMoney(g.Sum(x => x.Value)),
                SharePercent = TrendPercent(g.Sum(x => x.Value), totalSales),
                LastInvoiceDate = g.Max(x => x.InvoiceDate)
            })
            .OrderByDescending(x => x.SalesValue)
            .ThenBy(x => x.CustomerCode)
            .ToList();

        return new CustomerWiseSalesResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDateValue,
            ToDate = toDateValue,
            TotalCustomers = customers.Count,
            TotalInvoices = invoices.Count,
            TotalQuantity = TrendRound(invoices.Sum(x => x.Quantity)),
            TotalSales = ToMoney(totalSales),
            Customers = customers
        };
    }

    /// <summary>
    /// The party's sale lines of the range by product, most bought quantity first, then value.
    /// </summary>
    public async Task<TopPurchasedSkusResponse> GetTopPurchasedSkusAsync(int partyCode, DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        var (fromDateValue, toDateValue, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);
        await using var dbContext = _dbContextFactory.CreateDbContext();

        // The party filter runs in the database; the lines are then grouped by product here.
        var lines = await ReadTrendSaleLinesAsync(dbContext, fromDateValue, toExclusiveDate, partyCode, cancellationToken);
        var productNames = await ReadProductNamesAsync(dbContext, lines.Select(x => x.ProductCode), cancellationToken);
        // A one-element list with the party code; the party name stays empty when the party has no
        // stored name.
        var partyNames = await ReadPartyNamesAsync(dbContext, [partyCode], cancellationToken);
        // A name from the product table comes first. A product with none there falls back to the
        // first non-blank name stored on its lines, and then to "Product" followed by its code.
        var items = lines
            .GroupBy(x => x.ProductCode)
            .Select(g => new TopPurchasedSkuRowResponse
            {
                ProductCode = g.Key,
                ProductName = productNames.TryGetValue(g.Key, out var productName)
                    ? productName
                    : g.Select(x => x.ProductName).FirstOrDefault(x => !string.IsNullOrWhiteSpace(x)) ?? $"Product {g.Key}",
                InvoiceCount = g.Select(x => x.InvoiceNo).Distinct(StringComparer.OrdinalIgnoreCase).Count(),
                Quantity = TrendRound(g.Sum(x => x.Quantity)),
                Value = ToMoney(g.Sum(x => x.Value)),
                LastPurchaseDate = g.Max(x => x.InvoiceDate)
            })
            .OrderByDescending(x => x.Quantity)
            .ThenByDescending(x => x.Value)
            .ThenBy(x => x.ProductCode)
            .ToList();
        // Ranks are one-based and unique; ties on quantity and value are broken by the lower
        // product code.
        for (var i = 0; i < items.Count; i++)
        {
            items[i].Rank = i + 1;
        }

        // items holds one row per product, so its count is the number of distinct products.
        return new TopPurchasedSkusResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDateValue,
            ToDate = toDateValue,
            PartyCode = partyCode,
            PartyName = partyNames.TryGetValue(partyCode, out var partyName) ? partyName : string.Empty,
            TotalProducts = items.Count,
            TotalQuantity = TrendRound(lines.Sum(x => x.Quantity)),
            TotalValue = ToMoney(lines.Sum(x => x.Value)),
            Items = items
        };
    }

    /// <summary>
    /// The sale lines with a product code of the sales in the half-open range, of one party when
    /// partyCode is given.
    /// </summary>
    private static Task<List<TrendSaleLine>> ReadTrendSaleLinesAsync(
        PmsDbContext dbContext,
        DateTime fromDate,
        DateTime toExclusiveDate,
        int? partyCode,
        CancellationToken cancellationToken)
    {
        // The partyCode == null test is part of the translated filter, so one query serves both
        // all parties and a single party. The inner join drops sales with no detail lines, and
        // lines without a product code are dropped after it. Value falls back only on null: a
        // NetAmount of 0 is kept, while null NetAmount and Amount with quantity 4 at rate 2.5 give
        // 10.
        return dbContext.Sales
            .AsNoTracking()
            .Where(sale => sale.InvDate != null
                           && sale.InvDate >= fromDate
                           && sale.InvDate < toExclusiveDate
                           && sale.InvNo != null
                           && (partyCode == null || sale.PCode == partyCode))
            .Join(dbContext.SaleDetails.AsNoTracking(), sale => sale.InvNo, detail => detail.InvNo, (sale, detail) => new { sale, detail })
            .Where(joined => joined.detail.PNo1 != null)
            .Select(joined => new TrendSaleLine
            {
                InvoiceNo = joined.sale.InvNo!,
                InvoiceDate = joined.sale.InvDate!.Value,
                CustomerCode = joined.sale.PCode ?? 0,
                ProductCode = joined.detail.PNo1!.Value,
                ProductName = joined.detail.ProductName,
                Quantity = joined.detail.Quantity ?? 0d,
                Value = joined.detail.NetAmount ?? joined.detail.Amount ?? ((joined.detail.Quantity ?? 0d) * (joined.detail.Rate ?? 0d))
            })
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// The sales of the half-open range with their header values and, summed from their lines, the
    /// quantity, the line count, the line discounts and the count of lines carrying a discount.
    /// </summary>
    private static async Task<List<TrendInvoice>> ReadTrendInvoicesAsync(
        PmsDbContext dbContext,
        DateTime fromDate,
        DateTime toExclusiveDate,
        CancellationToken cancellationToken)
    {
        // The filter stays an unexecuted query and runs twice, once for the headers and once for
        // the line totals, so both reads apply the same conditions.
        var sales = dbContext.Sales
            .AsNoTracking()
            .Where(sale => sale.InvDate != null && sale.InvDate >= fromDate && sale.InvDate < toExclusiveDate && sale.InvNo != null);
        // Value example: with Total null, Gross 1000, CashDiscount 50 and ProdWiseTax 90 give
        // 1040; a stored Total, even zero, is used as it is.
        var invoices = await sales
            .Select(sale => new TrendInvoice
            {
                InvoiceNo = sale.InvNo!,
                InvoiceDate = sale.InvDate!.Value,
                CustomerCode = sale.PCode ?? 0,
                Gross = sale.Gross ?? 0d,
                CashDiscount = sale.CashDiscount ?? 0d,
                Tax = sale.ProdWiseTax ?? 0d,
                Value = sale.Total ?? (sale.Gross ?? 0d) - (sale.CashDiscount ?? 0d) + (sale.ProdWiseTax ?? 0d)
            })
            .ToListAsync(cancellationToken);
        // Line figures are aggregated per invoice number in the database. Discount sums only the
        // Discount amounts, but a line counts as discounted when either Discount or DiscountPer is
        // above zero, so a percentage-only discount raises DiscountedLines but not LineDiscount.
        var lineTotals = await sales
            .Join(dbContext.SaleDetails.AsNoTracking(), sale => sale.InvNo, detail => detail.InvNo, (sale, detail) => detail)
            .GroupBy(detail => detail.InvNo!)
            .Select(g => new
            {
                InvoiceNo = g.Key,
                Quantity = g.Sum(detail => detail.Quantity ?? 0d),
                Lines = g.Count(),
                Discount = g.Sum(detail => detail.Discount ?? 0d),
                DiscountedLines = g.Sum(detail => (detail.Discount ?? 0d) > 0 || (detail.DiscountPer ?? 0d) > 0 ? 1 : 0)
            })
            .ToListAsync(cancellationToken);
        // Lookups ignore case, so header and line invoice numbers that differ only in case still
        // match.
        var totalsByInvoice = lineTotals.ToDictionary(x => x.InvoiceNo, StringComparer.OrdinalIgnoreCase);

        // Invoices with no lines keep zero quantity, lines and line discounts.
        foreach (var invoice in invoices)
        {
            // TrendInvoice is mutable, so the line totals are copied in after both queries have
            // finished.
            if (totalsByInvoice.TryGetValue(invoice.InvoiceNo, out var totals))
            {
                invoice.Quantity = totals.Quantity;
                invoice.Lines = totals.Lines;
                invoice.LineDiscount = totals.Discount;
                invoice.DiscountedLines = totals.DiscountedLines;
            }
        }

        return invoices;
    }

    /// <summary>
    /// A code with no stored name is shown with its number; code 0 or below, which includes sales
    /// with no party, shows as an unknown customer.
    /// </summary>
    private static string TrendCustomerName(Dictionary<int, string> names, int customerCode)
        => names.TryGetValue(customerCode, out var name)
            ? name
            : customerCode > 0 ? $"Customer {customerCode}" : "Unknown Customer";

    /// <summary>
    /// part as a percentage of whole, to two decimals; zero when whole is zero.
    /// </summary>
    private static decimal TrendPercent(double part, double whole)
        => whole == 0 ? 0m : Math.Round((decimal)(part / whole * 100.0), 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Quantities and averages keep two decimals.
    /// </summary>
    private static decimal TrendRound(double value)
        => Math.Round((decimal)value, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// One sale line with its header's number, date and customer; Value is the already resolved
    /// line value.
    /// </summary>
    private sealed class TrendSaleLine
    {
        public string InvoiceNo { get; set; } = string.Empty;
        public DateTime InvoiceDate { get; set; }
        public int CustomerCode { get; set; }
        public int ProductCode { get; set; }
        public string? ProductName { get; set; }
        public double Quantity { get; set; }
        public double Value { get; set; }
    }

    /// <summary>
    /// One sale header; Quantity, Lines, LineDiscount and DiscountedLines stay zero until
    /// ReadTrendInvoicesAsync copies in the line totals.
    /// </summary>
    private sealed class TrendInvoice
    {
        public string InvoiceNo { get; set; } = string.Empty;
        public DateTime InvoiceDate { get; set; }
        public int CustomerCode { get; set; }
        public double Gross { get; set; }
        public double CashDiscount { get; set; }
        public double Tax { get; set; }
        public double Value { get; set; }
        public double Quantity { get; set; }
        public int Lines { get; set; }
        public double LineDiscount { get; set; }
        public int DiscountedLines { get; set; }
        /// <summary>
        /// Computed rather than stored, so it reflects line discounts only after the line totals
        /// have been copied in.
        /// </summary>
        public bool IsDiscounted => CashDiscount > 0 || DiscountedLines > 0;
    }
}
