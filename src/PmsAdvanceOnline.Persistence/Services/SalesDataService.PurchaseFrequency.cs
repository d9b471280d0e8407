/*
 * Builds the purchase-frequency report for a date range by running one sales-to-party query and
 * deriving everything else from that in-memory list. The list yields per-customer gap statistics,
 * the overall average and median, frequency-band segments and a month-by-month trend.
 * NormalizeDateRange, ToMoney, GetFrequencyBand and the context factory are shared members of the
 * partial class. Product figures come from GetPurchaseFrequencyByProductAsync over the same
 * normalized range and are merged into the single response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Application.Models;
using PmsAdvanceOnline.Domain.Entities;
using PmsAdvanceOnline.Persistence.Database;

namespace PmsAdvanceOnline.Persistence.Services;

public partial class SalesDataService : ISalesDataService
{
    public async Task<Contracts.Reports.PurchaseFrequencyReportResponse> GetPurchaseFrequencyReportAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken = default)
    {
        // The query's upper bound is toExclusiveDate, compared with <, while the returned ToDate
        // and the last trend month come from toDateValue.
        var (fromDateValue, toDateValue, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);

        // A fresh context per call is disposed when the method returns, so the query is fully
        // materialized with ToListAsync before any in-memory work.
        await using var context = _dbContextFactory.CreateDbContext();

        // GroupJoin plus DefaultIfEmpty is a left join, so a sale with no matching party keeps its
        // row with a null party. Rows without InvNo or InvDate are dropped. One invoice can span
        // several rows, which is why invoice counts use Distinct later. Revenue is Total when set,
        // otherwise Gross - CashDiscount + ProdWiseTax with nulls as 0, e.g. 100 - 5 + 18 = 113.
        var orders = await context.Sales
            .AsNoTracking()
            .Where(sale => sale.InvDate != null && sale.InvDate >= fromDateValue && sale.InvDate < toExclusiveDate && sale.InvNo != null)
            .GroupJoin(
                context.Parties.AsNoTracking(),
                sale => sale.PCode,
                party => party.PCode,
                (sale, partyJoin) => new { sale, partyJoin })
            .SelectMany(
                x => x.partyJoin.DefaultIfEmpty(),
                (x, party) => new
                {
                    InvoiceNo = x.sale.InvNo!,
                    OrderDate = x.sale.InvDate!.Value.Date,
                    CustomerCode = x.sale.PCode ?? 0,
                    CustomerName = party != null && !string.IsNullOrWhiteSpace(party.PName)
                        ? party.PName!
                        : x.sale.PCode != null
                            ? "Customer " + x.sale.PCode.GetValueOrDefault()
                            : "Unknown Customer",
                    Mobile = party != null ? (party.Phone1 ?? string.Empty) : string.Empty,
                    Revenue = x.sale.Total ?? (x.sale.Gross ?? 0.0) - (x.sale.CashDiscount ?? 0.0) + (x.sale.ProdWiseTax ?? 0.0)
                })
            .ToListAsync(cancellationToken);

        // Customers are keyed on code, name and mobile together, and sales without a code all fall
        // under code 0. Those with no gap average sort last through decimal.MaxValue, then by more
        // orders, then by higher revenue. CustomerHighlights takes the first 20 of this order.
        var customerSummaries = orders
            .GroupBy(x => new { x.CustomerCode, x.CustomerName, x.Mobile })
            .Select(x =>
            {
                // Gaps come from distinct calendar dates, e.g. days 1, 4 and 11 give gaps 3 and 7,
                // so the average is 5, the minimum 3 and the maximum 7. A single date gives no
                // gaps and all three stay zero.
                var orderDates = x.Select(order => order.OrderDate).Distinct().OrderBy(value => value).ToList();
                var gapDays = new List<double>();
                for (var i = 1; i < orderDates.Count; i++)
                {
                    gapDays.Add((orderDates[i] - orderDates[i - 1]).TotalDays);
                }

                // The average is computed once so the same rounded value drives both the row and
                // its frequency band.
                var averageDays = gapDays.Count == 0 ? decimal.Zero : ToMoney(gapDays.Average());
                return new Contracts.Reports.PurchaseFrequencyCustomerRowResponse
                {
                    CustomerCode = x.Key.CustomerCode,
                    CustomerName = x.Key.CustomerName,
                    Mobile = x.Key.Mobile,
                    OrderCount = x.Select(order => order.InvoiceNo).Distinct(StringComparer.OrdinalIgnoreCase).Count(),
                    FirstOrderDate = orderDates.FirstOrDefault(),
                    LastOrderDate = orderDates.LastOrDefault(),
                    AverageDaysBetweenOrders = averageDays,
                    MinimumDaysBetweenOrders = gapDays.Count == 0 ? decimal.Zero : ToMoney(gapDays.Min()),
                    MaximumDaysBetweenOrders = gapDays.Count == 0 ? decimal.Zero : ToMoney(gapDays.Max()),
                    Revenue = ToMoney(x.Sum(order => order.Revenue)),
                    FrequencyBand = GetFrequencyBand(averageDays)
                };
            })
            .OrderBy(x => x.AverageDaysBetweenOrders == decimal.Zero ? decimal.MaxValue : x.AverageDaysBetweenOrders)
            .ThenByDescending(x => x.OrderCount)
            .ThenByDescending(x => x.Revenue)
            .ToList();

        // OrderCount counts distinct invoice numbers, but the day gaps use distinct dates, so two
        // invoices on one day make a customer "repeat" while their average stays zero. The overall
        // average and median skip such zero averages, as the segment averages do.
        var repeatCustomers = customerSummaries.Where(x => x.OrderCount > 1).ToList();
        var repeatCustomerCount = repeatCustomers.Count;
        var sortedDays = repeatCustomers.Select(x => x.AverageDaysBetweenOrders).Where(x => x > 0).OrderBy(x => x).ToList();
        var averageDaysBetweenOrders = sortedDays.Count > 0 ? sortedDays.Average() : decimal.Zero;
        var medianDaysBetweenOrders = decimal.Zero;
        if (sortedDays.Count > 0)
        {
            // For an even count the two middle values are averaged and rounded, e.g. [4, 6, 10,
            // 12] gives middle 2 and (6 + 10) / 2 = 8. An odd count such as [4, 6, 10] takes index
            // 1, giving 6.
            var middle = sortedDays.Count / 2;
            medianDaysBetweenOrders = sortedDays.Count % 2 == 0
                ? Math.Round((sortedDays[middle - 1] + sortedDays[middle]) / 2, 2, MidpointRounding.AwayFromZero)
                : sortedDays[middle];
        }

        // Only repeat customers are segmented. Averaging as decimal? makes a band whose averages
        // are all zero yield null, and so zero, instead of throwing on an empty sequence. Bands
        // sort like customer rows.
        var segments = repeatCustomers
            .GroupBy(x => x.FrequencyBand)
            .Select(x => new Contracts.Reports.PurchaseFrequencySegmentResponse
            {
                Segment = x.Key,
                CustomerCount = x.Count(),
                OrderCount = x.Sum(y => y.OrderCount),
                AverageDaysBetweenOrders = x.Select(y => y.AverageDaysBetweenOrders).Where(y => y > 0).Average(y => (decimal?)y) ?? decimal.Zero,
                Revenue = ToMoney(x.Sum(y => y.Revenue))
            })
            .OrderBy(x => x.AverageDaysBetweenOrders == decimal.Zero ? decimal.MaxValue : x.AverageDaysBetweenOrders)
            .ThenByDescending(x => x.CustomerCount)
            .ToList();

        // Both ends are snapped to the first of their month so whole calendar months are counted
        // inclusively, e.g. a mid-January start and early-March end give 3 - 1 + 1 = 3 months.
        var monthStart = new DateTime(fromDateValue.Year, fromDateValue.Month, 1);
        var monthEnd = new DateTime(toDateValue.Year, toDateValue.Month, 1);
        var monthCount = ((monthEnd.Year - monthStart.Year) * 12) + monthEnd.Month - monthStart.Month + 1;
        var monthlyTrend = new List<Contracts.Reports.PurchaseFrequencyTrendPointResponse>();

        for (var index = 0; index < monthCount; index++)
        {
            var periodStart = monthStart.AddMonths(index);
            var periodEnd = periodStart.AddMonths(1);
            // Orders are already limited to the range, so the first and last months may cover only
            // part of the month.
            var monthOrders = orders
                .Where(x => x.OrderDate >= periodStart && x.OrderDate < periodEnd)
                .ToList();

            // Gaps here are measured only within the month and grouped by code alone, so a gap
            // spanning two months never counts. A customer needs at least two distinct dates in
            // the month to contribute.
            var monthGaps = monthOrders
                .GroupBy(x => x.CustomerCode)
                .Select(g =>
                {
                    var dates = g.Select(x => x.OrderDate).Distinct().OrderBy(x => x).ToList();
                    if (dates.Count < 2)
                    {
                        return (decimal?)null;
                    }

                    var gaps = new List<double>();
                    for (var i = 1; i < dates.Count; i++)
                    {
                        gaps.Add((dates[i] - dates[i - 1]).TotalDays);
                    }

                    return ToMoney(gaps.Average());
                })
                .Where(x => x.HasValue)
                .Select(x => x!.Value)
                .ToList();

            // CustomerCount leaves out code 0, and the label uses the current culture's month
            // abbreviation.
            monthlyTrend.Add(new Contracts.Reports.PurchaseFrequencyTrendPointResponse
            {
                PeriodStart = periodStart,
                Label = periodStart.ToString("MMM yy"),
                CustomerCount = monthOrders.Where(x => x.CustomerCode > 0).Select(x => x.CustomerCode).Distinct().Count(),
                OrderCount = monthOrders.Select(x => x.InvoiceNo).Distinct(StringComparer.OrdinalIgnoreCase).Count(),
                AverageDaysBetweenOrders = monthGaps.Count > 0 ? Math.Round(monthGaps.Average(), 2, MidpointRounding.AwayFromZero) : decimal.Zero,
                Revenue = ToMoney(monthOrders.Sum(x => x.Revenue))
            });
        }

        // The product side: each item with the parties that bought it, over the same range.
        var productPart = await GetPurchaseFrequencyByProductAsync(fromDateValue, toExclusiveDate, cancellationToken);

        // A null product result leaves product totals at zero with an empty list. The short- and
        // long-cycle percentages divide by every repeat customer, including those with a zero
        // average, e.g. 3 of 10 at 21 days or less gives 30. Fastest and slowest months skip zero
        // averages and break ties by more orders.
        return new Contracts.Reports.PurchaseFrequencyReportResponse
        {
            GeneratedAtUtc = DateTime.UtcNow,
            FromDate = fromDateValue,
            ToDate = toDateValue,
            TotalCustomers = customerSummaries.Count,
            TotalProducts = productPart?.TotalProducts ?? 0,
            TotalTransactions = productPart?.TotalTransactions ?? 0,
            Products = productPart?.Products ?? [],
            TotalOrders = orders.Select(x => x.InvoiceNo).Distinct(StringComparer.OrdinalIgnoreCase).Count(),
            RepeatOrderingCustomers = repeatCustomerCount,
            AverageDaysBetweenOrders = Math.Round(averageDaysBetweenOrders, 2, MidpointRounding.AwayFromZero),
            MedianDaysBetweenOrders = medianDaysBetweenOrders,
            ShortCycleCustomersPercent = ToMoney(repeatCustomerCount > 0
                ? (double)repeatCustomers.Count(x => x.AverageDaysBetweenOrders > 0 && x.AverageDaysBetweenOrders <= 21) / repeatCustomerCount * 100.0
                : 0.0),
            LongCycleCustomersPercent = ToMoney(repeatCustomerCount > 0
                ? (double)repeatCustomers.Count(x => x.AverageDaysBetweenOrders > 45) / repeatCustomerCount * 100.0
                : 0.0),
            FastestMonth = monthlyTrend
                .Where(x => x.AverageDaysBetweenOrders > 0)
                .OrderBy(x => x.AverageDaysBetweenOrders)
                .ThenByDescending(x => x.OrderCount)
                .FirstOrDefault(),
            SlowestMonth = monthlyTrend
                .Where(x => x.AverageDaysBetweenOrders > 0)
                .OrderByDescending(x => x.AverageDaysBetweenOrders)
                .ThenByDescending(x => x.OrderCount)
                .FirstOrDefault(),
            Segments = segments,
            MonthlyTrend = monthlyTrend,
            CustomerHighlights = customerSummaries.Take(20).ToList()
        };
    }
}
