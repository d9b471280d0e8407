/*
 * Builds customer segmentation reports from invoice headers joined to their parties.
 * ReadCustomerSalesAsync loads one flat row per sale, optionally bounded by date.
 * BuildCustomerSegmentRows folds those rows into one row per customer code with invoice counts,
 * revenue and recency. The recency reports then label each row against day thresholds, while the
 * type, behaviour and credit-limit reports group the sales themselves. Each public method creates
 * and disposes its own context, and all aggregation past the initial query runs in memory.
 */
using Microsoft.EntityFrameworkCore;
using PmsAdvanceOnline.Contracts.Reports;
using PmsAdvanceOnline.Persistence.Database;

namespace PmsAdvanceOnline.Persistence.Services;

/// <summary>
/// Customer segmentation reports: segments by days since the last purchase (counted back from the
/// end date), by invoice type, by order count and revenue, and credit limits.
/// </summary>
public partial class SalesDataService
{
    /// <summary>
    /// Returns every customer who bought in the range, labelled Dormant, New or Active. Recency is
    /// measured from their last purchase in the range, and newness from their first purchase ever.
    /// </summary>
    public async Task<ActiveNewDormantCustomersResponse> GetActiveNewDormantCustomersAsync(
        DateTime fromDate,
        DateTime toDate,
        int newWithinDays,
        int dormantAfterDays,
        CancellationToken cancellationToken)
    {
        // The normalized from and to days bound the listed rows, and the exclusive bound caps the
        // history read.
        var (fromDateValue, toDateValue, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);
        await using var dbContext = _dbContextFactory.CreateDbContext();

        // Every sale up to the end day, so a customer's first purchase is its first ever, not its
        // first in the range; only customers who bought in the range are listed.
        var history = await ReadCustomerSalesAsync(dbContext, null, toExclusiveDate, cancellationToken);
        // Every history row has a date and an invoice number, so each customer code, including 0
        // for sales without a code, gets its earliest purchase here.
        var firstPurchases = history
            .GroupBy(x => x.CustomerCode)
            .ToDictionary(x => x.Key, x => x.Min(sale => sale.InvDate));
        // Only the in-range sales build the rows. Their recency therefore comes from the latest
        // purchase up to the end day, and the row's own first date is replaced below.
        var rows = BuildCustomerSegmentRows(history.Where(x => x.InvDate >= fromDateValue), toDateValue);

        // No purchase for more than dormantAfterDays before the end day makes a customer dormant
        // (end day the 31st, 30 days: last purchase before the 1st); otherwise a first purchase
        // at most newWithinDays before the end day makes it new; the rest are active.
        foreach (var row in rows)
        {
            // The lookup cannot miss, because each row's code comes from a subset of the history
            // that filled the dictionary.
            row.FirstPurchaseDate = firstPurchases[row.CustomerCode];
            row.Segment = row.DaysSinceLastPurchase > dormantAfterDays
                ? "Dormant"
                : (toDateValue - row.FirstPurchaseDate!.Value.Date).Days <= newWithinDays
                    ? "New"
                    : "Active";
        }

        return new ActiveNewDormantCustomersResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDateValue,
            ToDate = toDateValue,
            NewWithinDays = newWithinDays,
            DormantAfterDays = dormantAfterDays,
            TotalCustomers = rows.Count,
            ActiveCustomers = rows.Count(x => x.Segment == "Active"),
            NewCustomers = rows.Count(x => x.Segment == "New"),
            DormantCustomers = rows.Count(x => x.Segment == "Dormant"),
            Customers = rows
        };
    }

    /// <summary>
    /// Unlike the report above, only sales inside the range are read. A customer's recency is
    /// therefore taken from its last purchase within the range, and anyone without an in-range sale
    /// is absent.
    /// </summary>
    public async Task<DormantChurnRiskCustomersResponse> GetDormantChurnRiskCustomersAsync(
        DateTime fromDate,
        DateTime toDate,
        int atRiskAfterDays,
        int churnRiskAfterDays,
        int dormantAfterDays,
        CancellationToken cancellationToken)
    {
        var (fromDateValue, toDateValue, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);
        await using var dbContext = _dbContextFactory.CreateDbContext();

        // The range is bounded on both sides, so rows and counts cover only customers active
        // between the two days.
        var sales = await ReadCustomerSalesAsync(dbContext, fromDateValue, toExclusiveDate, cancellationToken);
        var rows = BuildCustomerSegmentRows(sales, toDateValue);

        // Each band starts past its threshold of days since the last purchase, checked from the
        // highest: with 30, 60 and 90, 45 days is At Risk and 91 days Dormant.
        foreach (var row in rows)
        {
            // The Dormant test comes first, so a customer past several thresholds lands in the
            // highest band it passes.
            row.Segment = row.DaysSinceLastPurchase > dormantAfterDays
                ? "Dormant"
                : row.DaysSinceLastPurchase > churnRiskAfterDays
                    ? "Churn Risk"
                    : row.DaysSinceLastPurchase > atRiskAfterDays
                        ? "At Risk"
                        : "Active";
        }

        return new DormantChurnRiskCustomersResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDateValue,
            ToDate = toDateValue,
            AtRiskAfterDays = atRiskAfterDays,
            ChurnRiskAfterDays = churnRiskAfterDays,
            DormantAfterDays = dormantAfterDays,
            TotalCustomers = rows.Count,
            ActiveCustomers = rows.Count(x => x.Segment == "Active"),
            AtRiskCustomers = rows.Count(x => x.Segment == "At Risk"),
            ChurnRiskCustomers = rows.Count(x => x.Segment == "Churn Risk"),
            DormantCustomers = rows.Count(x => x.Segment == "Dormant"),
            Customers = rows
        };
    }

    /// <summary>
    /// Lists customers silent for more than dormantAfterDays as of toDate, with no lower date
    /// bound.
    /// </summary>
    public async Task<DormantCustomersListResponse> GetDormantCustomersListAsync(
        DateTime toDate,
        int dormantAfterDays,
        CancellationToken cancellationToken)
    {
        // Only the day part is used, so the exclusive bound below is the midnight after the end
        // day.
        var toDateValue = toDate.Date;
        await using var dbContext = _dbContextFactory.CreateDbContext();

        // Every customer who bought up to the end day; those with no purchase for more than
        // dormantAfterDays before it are listed, longest silent first.
        var sales = await ReadCustomerSalesAsync(dbContext, null, toDateValue.AddDays(1), cancellationToken);
        // TotalCustomers counts every customer in these rows, dormant or not, so the response can
        // show the dormant share of all buyers to date.
        var rows = BuildCustomerSegmentRows(sales, toDateValue);
        var dormant = rows
            .Where(x => x.DaysSinceLastPurchase > dormantAfterDays)
            .OrderByDescending(x => x.DaysSinceLastPurchase)
            .ThenBy(x => x.CustomerName)
            .ToList();
        // Only the returned dormant rows get a segment; the other rows keep whatever
        // BuildCustomerSegmentRows left there.
        dormant.ForEach(x => x.Segment = "Dormant");

        return new DormantCustomersListResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            ToDate = toDateValue,
            DormantAfterDays = dormantAfterDays,
            TotalCustomers = rows.Count,
            DormantCustomers = dormant.Count,
            DormantRevenue = dormant.Sum(x => x.Revenue),
            Customers = dormant
        };
    }

    /// <summary>
    /// Classifies every customer over all sales ever recorded by whether its distinct invoices are
    /// cash, credit or both.
    /// </summary>
    public async Task<CustomerTypeClassificationResponse> GetCustomerTypeClassificationAsync(
        CancellationToken cancellationToken)
    {
        await using var dbContext = _dbContextFactory.CreateDbContext();

        // All sales: a customer whose invoices are all of type CREDIT is Credit, one with none is
        // Cash (any other or missing type counts as cash), one with both is Mixed.
        var sales = await ReadCustomerSalesAsync(dbContext, null, null, cancellationToken);
        var customers = sales
            .GroupBy(x => x.CustomerCode)
            .Select(x =>
            {
                // Invoice numbers are compared ignoring case, so several sale rows with the same
                // number count as one order of that kind.
                var creditOrders = x.Where(sale => sale.IsCredit).Select(sale => sale.InvoiceNo).Distinct(StringComparer.OrdinalIgnoreCase).Count();
                var cashOrders = x.Where(sale => !sale.IsCredit).Select(sale => sale.InvoiceNo).Distinct(StringComparer.OrdinalIgnoreCase).Count();
                // A group always holds at least one invoice, so the cashOrders == 0 branch means
                // every invoice was credit, never zero orders.
                return new CustomerTypeRowResponse
                {
                    CustomerCode = x.Key,
                    CustomerName = x.First().CustomerName,
                    Mobile = x.First().Mobile,
                    CustomerType = cashOrders == 0 ? "Credit" : creditOrders == 0 ? "Cash" : "Mixed",
                    CashOrders = cashOrders,
                    CreditOrders = creditOrders,
                    Revenue = ToMoney(x.Sum(sale => sale.Revenue)),
                    LastPurchaseDate = x.Max(sale => sale.InvDate)
                };
            })
            .OrderBy(x => x.CustomerType)
            .ThenByDescending(x => x.Revenue)
            .ToList();

        // The three types are always listed in this fixed order, even when a type has no
        // customers, in which case its counts and revenue are zero.
        return new CustomerTypeClassificationResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            TotalCustomers = customers.Count,
            Types = new[] { "Cash", "Credit", "Mixed" }
                .Select(type => new CustomerTypeSummaryResponse
                {
                    CustomerType = type,
                    CustomerCount = customers.Count(x => x.CustomerType == type),
                    OrderCount = customers.Where(x => x.CustomerType == type).Sum(x => x.CashOrders + x.CreditOrders),
                    Revenue = customers.Where(x => x.CustomerType == type).Sum(x => x.Revenue)
                })
                .ToList(),
            Customers = customers
        };
    }

    /// <summary>
    /// Places each customer in one of four cells by comparing its order count and revenue with the
    /// averages of all customers.
    /// </summary>
    public async Task<PurchaseBehaviourMatrixResponse> GetPurchaseBehaviourMatrixAsync(
        CancellationToken cancellationToken)
    {
        await using var dbContext = _dbContextFactory.CreateDbContext();

        // All sales. A customer's order count and revenue are each High when at or above the
        // average over all customers, else Low; the two together pick its cell.
        var sales = await ReadCustomerSalesAsync(dbContext, null, null, cancellationToken);
        // One entry per customer code, with distinct invoices as orders and unrounded revenue, so
        // the averages below use raw values.
        var totals = sales
            .GroupBy(x => x.CustomerCode)
            .Select(x => new
            {
                CustomerCode = x.Key,
                x.First().CustomerName,
                OrderCount = x.Select(sale => sale.InvoiceNo).Distinct(StringComparer.OrdinalIgnoreCase).Count(),
                Revenue = x.Sum(sale => sale.Revenue)
            })
            .ToList();
        // With no sales both averages stay 0 and no customers are returned. Otherwise a customer
        // exactly on the average is High: with order counts 1, 2 and 6 the average is 3, so only
        // the third is High.
        var averageOrderCount = totals.Count == 0 ? 0d : totals.Average(x => x.OrderCount);
        var averageRevenue = totals.Count == 0 ? 0d : totals.Average(x => x.Revenue);

        var customers = totals
            .Select(x =>
            {
                var frequency = x.OrderCount >= averageOrderCount ? "High" : "Low";
                var value = x.Revenue >= averageRevenue ? "High" : "Low";
                return new PurchaseBehaviourCustomerResponse
                {
                    CustomerCode = x.CustomerCode,
                    CustomerName = x.CustomerName,
                    OrderCount = x.OrderCount,
                    Revenue = ToMoney(x.Revenue),
                    AverageOrderValue = ToMoney(x.OrderCount == 0 ? 0d : x.Revenue / x.OrderCount),
                    Frequency = frequency,
                    Value = value,
                    Segment = GetBehaviourSegment(frequency, value)
                };
            })
            .OrderByDescending(x => x.Revenue)
            .ToList();

        // The four cells come in a fixed order and are listed even when empty. Their labels come
        // from the same mapping as the customers, so their counts add up to TotalCustomers.
        var cells = new (string Frequency, string Value)[] { ("High", "High"), ("High", "Low"), ("Low", "High"), ("Low", "Low") }
            .Select(cell => new PurchaseBehaviourCellResponse
            {
                Frequency = cell.Frequency,
                Value = cell.Value,
                Segment = GetBehaviourSegment(cell.Frequency, cell.Value),
                CustomerCount = customers.Count(x => x.Frequency == cell.Frequency && x.Value == cell.Value),
                OrderCount = customers.Where(x => x.Frequency == cell.Frequency && x.Value == cell.Value).Sum(x => x.OrderCount),
                Revenue = customers.Where(x => x.Frequency == cell.Frequency && x.Value == cell.Value).Sum(x => x.Revenue)
            })
            .ToList();

        return new PurchaseBehaviourMatrixResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            TotalCustomers = customers.Count,
            AverageOrderCount = Math.Round((decimal)averageOrderCount, 2, MidpointRounding.AwayFromZero),
            AverageRevenue = ToMoney(averageRevenue),
            Cells = cells,
            Customers = customers
        };
    }

    /// <summary>
    /// Lists parties whose credit limit is exceeded by their opening balance plus all their credit
    /// invoices, whatever their dates.
    /// </summary>
    public async Task<OutstandingOverLimitCustomersResponse> GetOutstandingOverLimitCustomersAsync(
        CancellationToken cancellationToken)
    {
        await using var dbContext = _dbContextFactory.CreateDbContext();

        // Parties with a credit limit above zero. Their outstanding is the opening balance plus
        // every CREDIT invoice (no receipts are recorded); those owing more than the limit are
        // listed, largest excess first.
        var parties = await dbContext.Parties
            .AsNoTracking()
            .Where(x => x.PCode != null && x.CreditLimit > 0)
            .Select(x => new { Code = x.PCode!.Value, x.PName, x.Phone1, x.CreditLimit, x.OpeningBalance })
            .ToListAsync(cancellationToken);
        // The codes are sent to the database as a list for Contains, so only sales of these
        // parties are loaded.
        var codes = parties.Select(x => x.Code).ToList();
        var creditSales = await dbContext.Sales
            .AsNoTracking()
            .Where(x => x.PCode != null && codes.Contains(x.PCode.Value) && x.Type != null && x.Type.ToUpper() == "CREDIT")
            .Select(x => new
            {
                Code = x.PCode!.Value,
                x.InvDate,
                Value = x.Total ?? (x.Gross ?? 0d) - (x.CashDiscount ?? 0d) + (x.ProdWiseTax ?? 0d)
            })
            .ToListAsync(cancellationToken);
        var salesByParty = creditSales.ToLookup(x => x.Code);

        // Parties that share a code are reduced to the first one read, so each code appears once.
        var customers = parties
            .GroupBy(x => x.Code)
            .Select(x => x.First())
            .Select(x =>
            {
                var partySales = salesByParty[x.Code].ToList();
                // For example, an opening balance of 1000 and credit invoices of 4000 and 2500
                // give 7500; with a limit of 5000 the excess is 2500.
                var outstanding = (x.OpeningBalance ?? 0d) + partySales.Sum(sale => sale.Value);
                return new OutstandingOverLimitCustomerResponse
                {
                    CustomerCode = x.Code,
                    CustomerName = string.IsNullOrWhiteSpace(x.PName) ? $"Customer {x.Code}" : x.PName,
                    Mobile = x.Phone1 ?? string.Empty,
                    CreditLimit = ToMoney(x.CreditLimit),
                    OpeningBalance = ToMoney(x.OpeningBalance),
                    CreditInvoiceCount = partySales.Count,
                    CreditSales = ToMoney(partySales.Sum(sale => sale.Value)),
                    Outstanding = ToMoney(outstanding),
                    OverLimitAmount = ToMoney(outstanding - (x.CreditLimit ?? 0d)),
                    LastCreditInvoiceDate = partySales.Max(sale => sale.InvDate)
                };
            })
            .ToList();
        // Only a strictly positive excess lists a customer. A party exactly at its limit counts
        // toward CustomersWithLimit but not here.
        var overLimit = customers
            .Where(x => x.OverLimitAmount > 0)
            .OrderByDescending(x => x.OverLimitAmount)
            .ToList();

        return new OutstandingOverLimitCustomersResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            CustomersWithLimit = customers.Count,
            OverLimitCustomers = overLimit.Count,
            TotalOutstanding = overLimit.Sum(x => x.Outstanding),
            TotalOverLimitAmount = overLimit.Sum(x => x.OverLimitAmount),
            Customers = overLimit
        };
    }

    /// <summary>
    /// Sales with a date and an invoice number, in [from, toExclusive) where a bound is given,
    /// left-joined to their party as the other reports do: a missing party names the customer "Customer
    /// {code}", or "Unknown Customer" (code 0) when the sale has no code.
    /// </summary>
    private static async Task<List<CustomerSaleRow>> ReadCustomerSalesAsync(
        PmsDbContext dbContext,
        DateTime? from,
        DateTime? toExclusive,
        CancellationToken cancellationToken)
    {
        // Rows without a date or an invoice number are dropped first, which is why the projection
        // below can assert both with the null-forgiving operator.
        var sales = dbContext.Sales.AsNoTracking().Where(sale => sale.InvDate != null && sale.InvNo != null);
        if (from.HasValue)
        {
            sales = sales.Where(sale => sale.InvDate >= from.Value);
        }

        if (toExclusive.HasValue)
        {
            sales = sales.Where(sale => sale.InvDate < toExclusive.Value);
        }

        // GroupJoin followed by SelectMany over DefaultIfEmpty forms a left join. A sale with no
        // matching party still yields a row, with party null.
        return await sales
            .GroupJoin(
                dbContext.Parties.AsNoTracking(),
                sale => sale.PCode,
                party => party.PCode,
                (sale, partyJoin) => new { sale, partyJoin })
            .SelectMany(
                x => x.partyJoin.DefaultIfEmpty(),
                (x, party) => new CustomerSaleRow
                {
                    InvoiceNo = x.sale.InvNo!,
                    InvDate = x.sale.InvDate!.Value,
                    CustomerCode = x.sale.PCode ?? 0,
                    CustomerName = party != null && !string.IsNullOrWhiteSpace(party.PName)
                        ? party.PName!
                        : x.sale.PCode != null
                            ? "Customer " + x.sale.PCode.GetValueOrDefault()
                            : "Unknown Customer",
                    Mobile = party != null ? (party.Phone1 ?? string.Empty) : string.Empty,
                    IsCredit = x.sale.Type != null && x.sale.Type.ToUpper() == "CREDIT",
                    Revenue = x.sale.Total ?? (x.sale.Gross ?? 0.0) - (x.sale.CashDiscount ?? 0.0) + (x.sale.ProdWiseTax ?? 0.0)
                })
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// One row per customer code of the given sales: distinct invoices, revenue, first and last
    /// purchase, and whole days from the last purchase's day to toDate; most recent buyers first.
    /// </summary>
    private static List<CustomerSegmentRowResponse> BuildCustomerSegmentRows(IEnumerable<CustomerSaleRow> sales, DateTime toDate)
    {
        // Grouping is by code alone, so the name and mobile shown are those of the group's first
        // row.
        return sales
            .GroupBy(x => x.CustomerCode)
            .Select(x => new CustomerSegmentRowResponse
            {
                CustomerCode = x.Key,
                CustomerName = x.First().CustomerName,
                Mobile = x.First().Mobile,
                OrderCount = x.Select(sale => sale.InvoiceNo).Distinct(StringComparer.OrdinalIgnoreCase).Count(),
                Revenue = ToMoney(x.Sum(sale => sale.Revenue)),
                FirstPurchaseDate = x.Min(sale => sale.InvDate),
                LastPurchaseDate = x.Max(sale => sale.InvDate),
                DaysSinceLastPurchase = (toDate - x.Max(sale => sale.InvDate).Date).Days
            })
            .OrderBy(x => x.DaysSinceLastPurchase)
            .ThenBy(x => x.CustomerName)
            .ToList();
    }

    /// <summary>
    /// The arms are checked in order, so a ("High", "Low") pair matches the second arm before the
    /// wildcard one.
    /// </summary>
    private static string GetBehaviourSegment(string frequency, string value) => (frequency, value) switch
    {
        ("High", "High") => "Frequent high spenders",
        ("High", _) => "Frequent low spenders",
        (_, "High") => "Occasional high spenders",
        _ => "Occasional low spenders"
    };

    /// <summary>
    /// One sale with its party's name and contact already resolved, used as the common input for
    /// every report in this class.
    /// </summary>
    private sealed class CustomerSaleRow
    {
        public string InvoiceNo { get; set; } = string.Empty;
        public DateTime InvDate { get; set; }
        /// <summary>
        /// A value of 0 marks a sale with no party code.
        /// </summary>
        public int CustomerCode { get; set; }
        public string CustomerName { get; set; } = string.Empty;
        public string Mobile { get; set; } = string.Empty;
        /// <summary>
        /// True only when the sale's type is CREDIT, in any letter case; a missing or any other
        /// type counts as cash.
        /// </summary>
        public bool IsCredit { get; set; }
        public double Revenue { get; set; }
    }
}
