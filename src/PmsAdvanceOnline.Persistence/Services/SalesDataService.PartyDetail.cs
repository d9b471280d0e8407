/*
 * Builds a detail view of one party from the database: its contact fields and district name, sales
 * and purchase totals for the last 30 days, and its most recent sales and purchase invoices. All
 * queries share one context created for the call and read without change tracking. An unknown
 * party code yields null before any totals are queried.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Party;
using PmsAdvanceOnline.Domain.Entities;
using PmsAdvanceOnline.Persistence;

namespace PmsAdvanceOnline.Persistence.Services;

public partial class SalesDataService : ISalesDataService
{
    public async Task<PartyDetailResponse?> GetPartyDetailAsync(int partyCode, CancellationToken cancellationToken)
    {
        // The context is disposed when the method returns, so every query must be awaited before
        // then.
        await using var dbContext = _dbContextFactory.CreateDbContext();

        // A left join, so a party with no matching district is still found and gets an empty
        // district name.
        var partyRow = await (
            from party in dbContext.Parties.AsNoTracking()
            where party.PCode == partyCode
            join district in dbContext.Districts.AsNoTracking()
                on (int?)party.PartyDistrict equals (int?)district.DistrictNo into districtJoin
            from district in districtJoin.DefaultIfEmpty()
            select new
            {
                // Nulls are turned into 0 or empty strings so the response never carries null text
                // fields.
                PartyCode = party.PCode ?? 0,
                PartyName = party.PName ?? string.Empty,
                DistrictName = district != null ? district.DistrictName ?? string.Empty : string.Empty,
                Address1 = party.Address1 ?? string.Empty,
                Address2 = party.Address2 ?? string.Empty,
                Phone = party.Phone1 ?? string.Empty,
                GstNo = party.GstNo ?? string.Empty
            })
            .FirstOrDefaultAsync(cancellationToken);

        // No matching party means no detail at all, and the sales and purchase queries are
        // skipped.
        if (partyRow == null)
        {
            return null;
        }

        // Together with the exclusive upper bound this spans 30 calendar days including today: if
        // today is day 30, the range covers day 1 through day 30.
        var fromDate = DateTime.Today.AddDays(-29);
        var toExclusiveDate = DateTime.Today.AddDays(1);

        // When Total is null the net amount is rebuilt from its parts: Gross 100, CashDiscount 5
        // and ProdWiseTax 18 give 113.
        var sales30Days = await dbContext.Sales.AsNoTracking()
            .Where(x => x.PCode == partyCode
                && x.InvDate != null
                && x.InvDate >= fromDate
                && x.InvDate < toExclusiveDate)
            .SumAsync(x => x.Total ?? ((x.Gross ?? 0d) - (x.CashDiscount ?? 0d) + (x.ProdWiseTax ?? 0d)), cancellationToken);

        // Purchases use the same fallback but add SaleTax rather than ProdWiseTax.
        var purchase30Days = await dbContext.Purchases.AsNoTracking()
            .Where(x => x.PCode == partyCode
                && x.InvDate != null
                && x.InvDate >= fromDate
                && x.InvDate < toExclusiveDate)
            .SumAsync(x => x.Total ?? ((x.Gross ?? 0d) - (x.CashDiscount ?? 0d) + (x.SaleTax ?? 0f)), cancellationToken);

        // This list has no date filter, so it takes the 12 newest invoices of any age, with ties
        // on date broken by invoice number.
        var recentSalesInvoices = await dbContext.Sales.AsNoTracking()
            .Where(x => x.PCode == partyCode)
            .OrderByDescending(x => x.InvDate)
            .ThenByDescending(x => x.InvNo)
            .Take(12)
            .Select(x => new PartyInvoiceSnapshotResponse
            {
                InvoiceNo = x.InvNo ?? string.Empty,
                InvoiceDate = x.InvDate,
                NetAmount = ToMoney(x.Total ?? ((x.Gross ?? 0d) - (x.CashDiscount ?? 0d) + (x.ProdWiseTax ?? 0d)))
            })
            .ToListAsync(cancellationToken);

        var recentPurchaseInvoices = await dbContext.Purchases.AsNoTracking()
            .Where(x => x.PCode == partyCode)
            .OrderByDescending(x => x.InvDate)
            .ThenByDescending(x => x.InvNo)
            .Take(12)
            .Select(x => new PartyInvoiceSnapshotResponse
            {
                InvoiceNo = x.InvNo ?? string.Empty,
                InvoiceDate = x.InvDate,
                NetAmount = ToMoney(x.Total ?? ((x.Gross ?? 0d) - (x.CashDiscount ?? 0d) + (x.SaleTax ?? 0f)))
            })
            .ToListAsync(cancellationToken);

        // The 30-day totals go through ToMoney here, as each invoice amount did inside its query.
        return new PartyDetailResponse
        {
            PartyCode = partyRow.PartyCode,
            PartyName = partyRow.PartyName,
            DistrictName = partyRow.DistrictName,
            Address1 = partyRow.Address1,
            Address2 = partyRow.Address2,
            Phone = partyRow.Phone,
            GstNo = partyRow.GstNo,
            Sales30Days = ToMoney(sales30Days),
            Purchase30Days = ToMoney(purchase30Days),
            RecentSalesInvoices = recentSalesInvoices,
            RecentPurchaseInvoices = recentPurchaseInvoices
        };
    }
}
