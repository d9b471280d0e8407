/*
 * Builds a per-customer activity report for a date range by merging invoiced sales with rows from
 * the customerlogin table. Sales in the range are left-joined to parties, and their quantities are
 * summed per invoice from sale details. Each invoice is then folded into a shared customer
 * aggregate, and login rows are matched back to parties by phone and then by name and flagged as
 * platform accounts. A single context and its explicitly opened connection serve both the EF
 * queries and the raw SQL command, and the aggregates end up as sorted rows with summary counts.
 */
using System.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;
using PmsAdvanceOnline.Persistence.Database;

namespace PmsAdvanceOnline.Persistence.Services;

public partial class SalesDataService : ISalesDataService
{
    public async Task<CustomerActivityReportResponse> GetCustomerActivityReportAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken = default)
    {
        // toExclusiveDate serves as the upper bound with a strict less-than, while fromDateValue
        // and toDateValue are echoed back in the response.
        var (fromDateValue, toDateValue, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);

        // Each call gets its own context from the factory, which is disposed when the method
        // returns, along with the connection it owns.
        await using var dbContext = _dbContextFactory.CreateDbContext();
        var dbConnection = dbContext.Database.GetDbConnection();
        // The connection is opened here because the raw customerlogin command and TableExistsAsync
        // run on it directly; a connection opened by the caller also stays open across the EF
        // queries in between.
        if (dbConnection.State != ConnectionState.Open)
        {
            await dbConnection.OpenAsync(cancellationToken);
        }

        // GroupJoin plus DefaultIfEmpty is a left join, so a sale with no matching party is still
        // kept and its name falls back to "Customer {code}" or "Unknown Customer". When Total is
        // null, revenue is derived; for example, Gross 100, CashDiscount 5 and ProdWiseTax 12 give
        // 107.
        var invoices = await dbContext.Sales
            .AsNoTracking()
            .Where(sale =>
                sale.InvDate != null &&
                sale.InvDate >= fromDateValue &&
                sale.InvDate < toExclusiveDate &&
                sale.InvNo != null)
            .GroupJoin(
                dbContext.Parties.AsNoTracking(),
                sale => sale.PCode,
                party => party.PCode,
                (sale, partyJoin) => new { sale, partyJoin })
            .SelectMany(
                h => h.partyJoin.DefaultIfEmpty(),
                (h, party) => new
                {
                    InvoiceNo = h.sale.InvNo,
                    CustomerCode = h.sale.PCode ?? 0,
                    CustomerName = party != null && !string.IsNullOrWhiteSpace(party.PName)
                        ? party.PName
                        : h.sale.PCode != null
                            ? $"Customer {h.sale.PCode.GetValueOrDefault()}"
                            : "Unknown Customer",
                    Mobile = party != null ? party.Phone1 ?? string.Empty : string.Empty,
                    LastOrderDate = h.sale.InvDate,
                    Revenue = h.sale.Total ?? ((h.sale.Gross ?? 0) - (h.sale.CashDiscount ?? 0) + (h.sale.ProdWiseTax ?? 0))
                })
            .ToListAsync(cancellationToken);

        // Invoice numbers are deduplicated case-insensitively so the detail query below gets a
        // compact list.
        var invoiceNos = invoices
            .Select(x => x.InvoiceNo)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // The detail query is skipped when there are no invoices, and a null sum becomes 0. The
        // dictionary uses the same case-insensitive comparer as the lookup in the invoice loop.
        var invoiceQuantities = invoiceNos.Count == 0
            ? new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
            : await dbContext.SaleDetails
                .AsNoTracking()
                .Where(detail => detail.InvNo != null && invoiceNos.Contains(detail.InvNo))
                .GroupBy(detail => detail.InvNo!)
                .Select(group => new { InvoiceNo = group.Key, Quantity = group.Sum(detail => detail.Quantity) ?? 0 })
                .ToDictionaryAsync(
                    x => x.InvoiceNo,
                    x => x.Quantity,
                    StringComparer.OrdinalIgnoreCase,
                    cancellationToken);

        // Every party is loaded, not only those with sales in range, because platform accounts may
        // belong to customers who placed no orders.
        var platformCustomers = await dbContext.Parties
            .AsNoTracking()
            .Where(x => x.PCode != null || x.PName != null || x.Phone1 != null)
            .Select(x => new
            {
                CustomerCode = x.PCode ?? 0,
                CustomerName = x.PName ?? string.Empty,
                Mobile = x.Phone1 ?? string.Empty
            })
            .ToListAsync(cancellationToken);

        const string platformAccountsSql = "SELECT custid, mobile, custname, creationdate FROM dbo.customerlogin";

        // customers holds the aggregates, and the phone and name maps are secondary indexes that
        // GetOrCreateCustomer receives alongside it.
        var customers = new Dictionary<string, CustomerActivityAggregate>(StringComparer.OrdinalIgnoreCase);
        var customerKeysByPhone = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var customerKeysByName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // When several parties share a normalized phone, the first in its group is used for
        // matching.
        var platformMatchesByPhone = platformCustomers
            .Where(x => !string.IsNullOrWhiteSpace(NormalizePhone(x.Mobile)))
            .GroupBy(x => NormalizePhone(x.Mobile), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(x => x.Key, x => x.First(), StringComparer.OrdinalIgnoreCase);

        var platformMatchesByName = platformCustomers
            .Where(x => !string.IsNullOrWhiteSpace(NormalizeLookup(x.CustomerName)))
            .GroupBy(x => NormalizeLookup(x.CustomerName), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(x => x.Key, x => x.First(), StringComparer.OrdinalIgnoreCase);

        // Each sale row counts as one order, adds its invoice's summed quantity (0 if none was
        // found) and revenue, and moves LastOrderDate forward only to a later date.
        foreach (var invoice in invoices)
        {
            var customer = GetOrCreateCustomer(
                customers,
                customerKeysByPhone,
                customerKeysByName,
                invoice.CustomerCode,
                invoice.CustomerName,
                invoice.Mobile);
            customer.OrderCount += 1;
            customer.Quantity += invoiceQuantities.TryGetValue(invoice.InvoiceNo, out var quantity)
                ? quantity
                : 0;
            customer.Revenue += invoice.Revenue;
            if (invoice.LastOrderDate.HasValue
                && (!customer.LastOrderDate.HasValue || invoice.LastOrderDate.Value > customer.LastOrderDate.Value))
            {
                customer.LastOrderDate = invoice.LastOrderDate;
            }
        }

        // If the customerlogin table is absent, this block is skipped and no customer is flagged
        // with a platform account.
        if (await TableExistsAsync(dbConnection, "customerlogin", cancellationToken))
        {
            await using var command = dbConnection.CreateCommand();
            command.CommandText = platformAccountsSql;
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            while (await reader.ReadAsync(cancellationToken))
            {
                var mobile = GetString(reader, "mobile");
                var customerName = GetString(reader, "custname");

                var customerCode = 0;
                var nameForMatch = customerName;
                var mobileFromAccount = mobile;
                var normalizedPhone = NormalizePhone(mobile);
                var normalizedName = NormalizeLookup(customerName);
                // A phone match is tried before a name match, and the account's own name and
                // mobile are kept unless blank. With no match, customerCode stays 0.
                if (!string.IsNullOrWhiteSpace(normalizedPhone)
                    && platformMatchesByPhone.TryGetValue(normalizedPhone, out var phoneMatch))
                {
                    customerCode = phoneMatch.CustomerCode;
                    nameForMatch = string.IsNullOrWhiteSpace(nameForMatch) ? phoneMatch.CustomerName : nameForMatch;
                    mobileFromAccount = string.IsNullOrWhiteSpace(mobileFromAccount) ? phoneMatch.Mobile : mobileFromAccount;
                }
                else if (!string.IsNullOrWhiteSpace(normalizedName)
                         && platformMatchesByName.TryGetValue(normalizedName, out var nameMatch))
                {
                    customerCode = nameMatch.CustomerCode;
                    nameForMatch = string.IsNullOrWhiteSpace(nameForMatch) ? nameMatch.CustomerName : nameForMatch;
                    mobileFromAccount = string.IsNullOrWhiteSpace(mobileFromAccount) ? nameMatch.Mobile : mobileFromAccount;
                }

                // A login row with no usable name falls back to "Platform Customer".
                var customer = GetOrCreateCustomer(
                    customers,
                    customerKeysByPhone,
                    customerKeysByName,
                    customerCode,
                    string.IsNullOrWhiteSpace(nameForMatch) ? "Platform Customer" : nameForMatch,
                    mobileFromAccount);
                // The flag is set even on aggregates created here with no orders, which is why
                // OrderCount can be 0 in the output.
                customer.HasPlatformAccount = true;

                // Only a later creation date replaces PlatformDate, and a null result from parsing
                // leaves it unchanged.
                var accountDate = ParseTextDate(GetString(reader, "creationdate"));
                if (accountDate.HasValue
                    && (!customer.PlatformDate.HasValue || accountDate.Value > customer.PlatformDate.Value))
                {
                    customer.PlatformDate = accountDate;
                }
            }
        }

        // Distinct means an aggregate stored under more than one key yields one row. Engaged
        // customers (orders and an account) sort first, then by latest order date descending with
        // null dates last, then by revenue descending, then by name.
        var rows = customers
            .Values
            .Distinct()
            .Select(customer => new CustomerActivityRowResponse
            {
                CustomerCode = customer.CustomerCode,
                CustomerName = string.IsNullOrWhiteSpace(customer.CustomerName)
                    ? "Unknown Customer"
                    : customer.CustomerName,
                Mobile = customer.Mobile,
                OrderCount = customer.OrderCount,
                Quantity = ToMoney(customer.Quantity),
                Revenue = ToMoney(customer.Revenue),
                LastOrderDate = customer.LastOrderDate,
                HasPlatformAccount = customer.HasPlatformAccount,
                PlatformDate = customer.PlatformDate
            })
            .OrderByDescending(row => row.OrderCount > 0 && row.HasPlatformAccount)
            .ThenByDescending(row => row.LastOrderDate)
            .ThenByDescending(row => row.Revenue)
            .ThenBy(row => row.CustomerName)
            .ToList();

        // Totals are computed from the final rows, so each count reflects distinct aggregates
        // rather than dictionary keys.
        return new CustomerActivityReportResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDateValue,
            ToDate = toDateValue,
            TotalCustomers = rows.Count,
            CustomersWithOrders = rows.Count(x => x.OrderCount > 0),
            CustomersWithPlatformAccount = rows.Count(x => x.HasPlatformAccount),
            EngagedCustomers = rows.Count(x => x.OrderCount > 0 && x.HasPlatformAccount),
            Customers = rows
        };
    }

    /// <summary>
    /// Contexts are created per call from this factory rather than held as a field, so the service
    /// does not keep one context across calls.
    /// </summary>
    private readonly Microsoft.EntityFrameworkCore.IDbContextFactory<PmsDbContext> _dbContextFactory;

    public SalesDataService(Microsoft.EntityFrameworkCore.IDbContextFactory<PmsDbContext> dbContextFactory)
        => _dbContextFactory = dbContextFactory;
}
