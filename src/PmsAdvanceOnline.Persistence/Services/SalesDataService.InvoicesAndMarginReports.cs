/*
 * Reads sales, purchases, parties, products and company rows to build an invoice list, a printable
 * invoice, customer rankings, margin and customer reports, and monthly trends. Each public method
 * opens its own context from _dbContextFactory, disposes it when it returns, and only reads. Every
 * date-range filter includes the whole of toDate by comparing against the midnight after it.
 * Filtering and joins run in the database, while the ranking, margin, customer and trend reports
 * load rows first and then group, sum, rank and cut them in memory. Two private helpers join
 * address parts and round money values to whole units.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Dashboard;
using PmsAdvanceOnline.Contracts.Party;
using PmsAdvanceOnline.Contracts.Reports;
using PmsAdvanceOnline.Contracts.Sales;
using PmsAdvanceOnline.Domain.Entities;
using PmsAdvanceOnline.Persistence.Database;

namespace PmsAdvanceOnline.Persistence.Services;

public partial class SalesDataService : ISalesDataService
{
    /// <summary>
    /// Returns one page of invoices dated from fromDate through toDate, newest first. Paging
    /// applies only for positive values, so zero or a negative offset starts at the first row and
    /// zero or a negative limit returns every match. Example: offset 20 and limit 10 give rows 21
    /// to 30 of the ordered list.
    /// </summary>
    public async Task<IReadOnlyList<InvoiceListItemResponse>> GetInvoicesAsync(DateTime fromDate, DateTime toDate, int limit, int offset, string? search, CancellationToken cancellationToken)
    {
        await using var database = _dbContextFactory.CreateDbContext();
        // Comparing with the midnight after toDate keeps any time on toDate itself, so an invoice
        // at 18:30 on toDate is included. Rows with a null InvDate are dropped here.
        IQueryable<Sale> query = database.Sales.AsNoTracking().Where(x => x.InvDate != null && x.InvDate >= fromDate && x.InvDate < toDate.AddDays(1));
        if (!string.IsNullOrWhiteSpace(search))
        {
            // The term is trimmed and both sides are lowered, so matching ignores case. Because &&
            // binds tighter than ||, the null check guards only the invoice number; a sale also
            // matches when any party with its PCode has a name containing the term.
            string term = search.Trim().ToLower();
            query = query.Where(x => x.InvNo != null && x.InvNo.ToLower().Contains(term) || database.Parties.Any(p => p.PCode == x.PCode && p.PName != null && p.PName.ToLower().Contains(term)));
        }
        // Null dates were already filtered out, so the DateTime.MinValue fallback never decides
        // the order of a returned row.
        IQueryable<Sale> sales = query.OrderByDescending(x => x.InvDate ?? DateTime.MinValue);
        // Skip runs before Take and both run on the sorted query, so each page is a slice of the
        // newest-first order.
        if (offset > 0)
        {
            sales = sales.Skip(offset);
        }
        if (limit > 0)
        {
            sales = sales.Take(limit);
        }
        // PartyName is the first party with the same PCode, or null when none exists. TotalQty
        // sums every SaleDetails row with this InvNo, with no deleted or synced filter. NetTotal
        // counts a missing Total or CashDiscount as 0: Total 1000 with a null discount gives 1000.
        return await sales.Select(x => new InvoiceListItemResponse{InvoiceNo = x.InvNo,InvoiceDate = x.InvDate,PartyName = database.Parties.Where(p => p.PCode == x.PCode).Select(p => p.PName).FirstOrDefault(),BuyerGroup = x.BuyerGroup,TransportType = x.TCode,TotalQty = database.SaleDetails.Where(d => d.InvNo == x.InvNo).Sum(d => d.Quantity),GrossTotal = x.Total,Discount = x.CashDiscount,NetTotal = (x.Total ?? 0) - (x.CashDiscount ?? 0),Tax = x.ProdWiseTax}).ToListAsync(cancellationToken);
    }
    /// <summary>
    /// Builds the print model for one invoice from its sale header, its party, the company row and
    /// its lines. Returns null when no sale has exactly this InvNo.
    /// </summary>
    public async Task<InvoicePrintResponse?> GetInvoicePrintAsync(string invoiceNo, CancellationToken cancellationToken)
    {
        await using var database = _dbContextFactory.CreateDbContext();
        // The lookup has no ordering, so if several sales share a number, the one the database
        // returns first is used.
        Sale? sale = await database.Sales.AsNoTracking().FirstOrDefaultAsync(x => x.InvNo != null && x.InvNo == invoiceNo, cancellationToken);
        if (sale == null)
        {
            return null;
        }
        // A missing party leaves the party fields null, and the buyer address then falls back to
        // the sale's own PartyAdd1.
        Party? party = await database.Parties.AsNoTracking().FirstOrDefaultAsync(x => x.PCode == sale.PCode, cancellationToken);
        // The company with the lowest Id supplies the letterhead and signature. Every company
        // field is null when the table is empty.
        Company? company = await database.Companies.AsNoTracking().OrderBy(x => x.Id).FirstOrDefaultAsync(cancellationToken);
        // Only lines that are neither deleted nor synced are printed, in RecPos order. The packing
        // is the product's unit name and the expiry date comes from the batch's stock rows.
        List<InvoiceLine> lines = await (from x in database.SaleDetails
                                         where x.InvNo == invoiceNo && x.IsDeleted != true && x.IsSynced != true
                                         orderby x.RecPos
                                         select new InvoiceLine {ProductName = x.ProductName,PackingName = (from p in database.Products join u in database.Units on (long?)p.UnitNo equals u.UnitNo where p.PNo1 == x.PNo1 select u.UnitName).FirstOrDefault(),Qty = x.Quantity,FreeQty = x.FreeQty,BatchNo = x.BatchNo,ExpiryDate = database.Stocks.Where(s => s.PNo1 == x.PNo1 && s.BatchNo == x.BatchNo).Max(s => s.ExpDate),Gst = x.Tax,Rate = x.Rate,Amount = x.Amount,LineSubTotal = x.NetAmount}).ToListAsync(cancellationToken);
        // Address parts go through FilterNulls and are joined with ", ": " Main Rd " and a null
        // second line give "Main Rd", and two blank parts give an empty string, not null. TotalQty
        // sums all of the invoice's detail rows without the deleted and synced filter that Lines
        // uses.
        return new InvoicePrintResponse
        {
            InvoiceNo = sale.InvNo,
            InvoiceDate = sale.InvDate,
            SaleReturn = sale.SaleReturn,
            CompanyName = company?.Name,
            CompanyAddress = company != null ? string.Join(", ", FilterNulls(company.Address1, company.Address2)) : null,
            CompanyContact = company?.Mobile,
            CompanyGstNo = company?.GstNo,
            PartyName = party?.PName,
            BuyerGroupName = sale.BuyerGroup,
            BuyerDlNo = party?.DlNo,
            BuyerAddress = party != null ? string.Join(", ", FilterNulls(party.Address1, party.Address2)) : sale.PartyAdd1,
            BuyerGstNo = party?.GstNo,
            TransportType = sale.TCode,
            VehicleType = sale.VehicleType,
            VehicleNo = sale.VehicleNo,
            DriverName = sale.DriverName,
            DriverMobile = sale.DriverMobile,
            DueDays = sale.CrDays,
            DueDate = sale.DueDate,
            Narration = sale.Naration,
            TotalQty = await database.SaleDetails.Where(x => x.InvNo == invoiceNo).SumAsync(x => x.Quantity, cancellationToken),
            GrossTotal = sale.Total,
            Discount = sale.CashDiscount,
            NetTotal = (sale.Total ?? 0) - (sale.CashDiscount ?? 0),
            TotalTax = sale.ProdWiseTax,
            SgstTotal = sale.ProdWiseSistax,
            CgstTotal = sale.ProdWiseCistax,
            CompanySignature = company?.Signature,
            Lines = lines
        };
    }
    /// <summary>
    /// Ranks buyers by net sales within the range and returns one page of them, with Total set to
    /// the number of groups that pass the search.
    /// </summary>
    public async Task<CustomerReportResponse> GetCustomerReportAsync(DateTime fromDate, DateTime toDate, string? search, int offset, int limit, CancellationToken cancellationToken)
    {
        await using var database = _dbContextFactory.CreateDbContext();
        // The into and DefaultIfEmpty pair is a left join, so a sale whose PCode has no party
        // stays in the report with a null PartyName.
        var sales = from x in database.Sales.AsNoTracking().Where(x => x.InvDate != null && x.InvDate >= fromDate && x.InvDate < toDate.AddDays(1))
                    join p in database.Parties.AsNoTracking() on x.PCode equals p.PCode into partyJoin
                    from p in partyJoin.DefaultIfEmpty()
                    select new { Sale = x, PartyName = p != null ? p.PName : null };
        // Rows are grouped on the party code, its name and the sale's buyer group together. One
        // party whose buyer group differs between invoices produces separate ranking rows.
        IQueryable<CustomerReportItemResponse> grouped = sales.GroupBy(x => new
        {
            x.PartyName,
            x.Sale.BuyerGroup,
            PartyCode = x.Sale.PCode
        }, x => x.Sale).Select(x => new CustomerReportItemResponse
        {
            PartyName = x.Key.PartyName,
            BuyerGroup = x.Key.BuyerGroup,
            PartyCode = x.Key.PartyCode,
            InvoiceCount = x.Count(),
            GrossTotal = x.Sum(item => item.Total),
            Discount = x.Sum(item => item.CashDiscount),
            NetTotal = x.Sum(item => (double?)((item.Total ?? 0.0) - (item.CashDiscount ?? 0.0)))
        }).OrderByDescending(x => x.NetTotal);
        // The search runs before ranks are numbered, so ranks count only matching rows. If "med"
        // leaves three groups, they are ranked 1 to 3 whatever their place in the unfiltered list.
        if (!string.IsNullOrWhiteSpace(search))
        {
            string term = search.Trim().ToLower();
            grouped = grouped.Where(x => x.PartyName != null && x.PartyName.ToLower().Contains(term) || x.BuyerGroup != null && x.BuyerGroup.ToLower().Contains(term));
        }
        // Total is counted in its own query after the search, before the "Walk In Customers" row
        // is removed and before paging, so it can be one higher than the number of rows that can
        // be paged.
        int total = await grouped.CountAsync(cancellationToken);
        // Ranks come from each row's position in the descending NetTotal order and are set before
        // the "Walk In Customers" row is removed. The remaining ranks can skip a number: if that
        // row sat second, the output ranks run 1, 3, 4. The database cannot number rows in a
        // Select, so the ordered rows are loaded first and ranked in memory.
        IQueryable<CustomerReportItemResponse> ranked = (await grouped.ToListAsync(cancellationToken)).AsQueryable().Select((item, index) => new
        {
            Item = item,
            Rank = index + 1
        }).Where(x => x.Item.PartyName != "Walk In Customers").Select(x => new CustomerReportItemResponse
        {
            Rank = x.Rank,
            BuyerGroup = x.Item.BuyerGroup,
            PartyName = x.Item.PartyName,
            PartyCode = x.Item.PartyCode,
            InvoiceCount = x.Item.InvoiceCount,
            GrossTotal = x.Item.GrossTotal,
            Discount = x.Item.Discount,
            NetTotal = x.Item.NetTotal
        });
        // Paging runs after ranking and after the walk-in row is removed, so later pages keep
        // their overall ranks. Offset 10 with limit 10 returns the 11th to 20th remaining rows.
        if (offset > 0)
        {
            ranked = ranked.Skip(offset);
        }
        if (limit > 0)
        {
            ranked = ranked.Take(limit);
        }
        // ranked is an in-memory sequence at this point, so this ToList makes no further database
        // call.
        List<CustomerReportItemResponse> items = ranked.ToList();
        return new CustomerReportResponse
        {
            FromDate = fromDate,
            ToDate = toDate,
            Total = total,
            Items = items
        };
    }
    /// <summary>
    /// Returns the ten largest GroupId 1 sale rows by Total, together with quantity, profit and
    /// amount totals taken over every matching row.
    /// </summary>
    public async Task<HighLowMarginProductUsageResponse> GetHighLowMarginProductUsageAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        await using var database = _dbContextFactory.CreateDbContext();
        // The range ends before the midnight after toDate, as in the other reports, so every invoice
        // time on toDate itself counts. Only products with GroupId 1 are joined in.
        var data = await (from s in BuildSaleLineQuery(database)
                          join product in database.Products on s.ProductCode equals product.PNo1
                          where s.InvDate >= fromDate && s.InvDate < toDate.AddDays(1) && product.GroupId == 1
                          select new { s.PartyId, ProductId = product.PNo1 ?? 0, ProductName = product.PName, s.SaleReturn, s.Qty, s.Total, s.Profit }).ToListAsync();
        // These totals cover every loaded row, not only the ten listed, so they exceed the items'
        // sums whenever there are more than ten rows. An empty range gives 0 for each.
        double totalQty = data.Sum(x => x.Qty);
        double totalProfit = data.Sum(x => x.Profit);
        double totalAmount = data.Sum(x => x.Total);

        // Each row is a single sale line joined to its product, not a per-product sum. The top ten
        // are therefore the ten largest individual rows by Total.
        var filteredData = (from x in data
                            orderby x.Total descending
                            select new HighLowMarginProductUsageItemResponse
                            {
                                ProductId = x.ProductId,
                                ProductName = x.ProductName,
                                TotalQuantity = x.Qty,
                                TotalInvoiceAmount = x.Total,
                                ProfitAmount = x.Profit
                            }).Take(10);
        // ProductCount is the number of rows returned, from 0 to 10, not the number of distinct
        // products.
        List<HighLowMarginProductUsageItemResponse> items = filteredData.ToList();
        return new HighLowMarginProductUsageResponse
        {
            FromDate = fromDate,
            ToDate = toDate,
            TotalSalesQty = totalQty,
            TotalSalesProfit = totalProfit,
            TotalSalesAmount = totalAmount,
            ProductCount = items.Count,
            Items = items
        };
    }
    /// <summary>
    /// Sums GroupId 1 sale rows per buyer group and returns the groups ordered by their sales
    /// total, largest first.
    /// </summary>
    public async Task<HighMarginProductBuyerGroupResponse> GetHighMarginProductBuyerGroupAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        await using var database = _dbContextFactory.CreateDbContext();
        var data = await (from s in BuildSaleLineQuery(database)
                          join p in database.Products on s.ProductCode equals p.PNo1
                          where s.InvDate >= fromDate && s.InvDate < toDate.AddDays(1) && p.GroupId == 1
                          select new { s.BuyerGroup, p.GroupId, ProductName = p.PName, ProductId = p.PNo1, s.SaleReturn, s.Qty, s.Total, s.Profit }).ToListAsync();
        // The first in-memory grouping sums quantity, total, profit and SaleReturn for each pair
        // of buyer group and product.
        var source = data.GroupBy(x => new { x.BuyerGroup, x.GroupId, x.ProductName, x.ProductId }).Select(g => new
        {
            BuyerGroup = g.Key.BuyerGroup,
            GroupId = g.Key.GroupId,
            ProductName = g.Key.ProductName,
            ProductId = g.Key.ProductId,
            SaleReturn = g.Sum(v => v.SaleReturn),
            Qty = g.Sum(v => v.Qty),
            Total = g.Sum(v => v.Total),
            Profit = g.Sum(v => v.Profit)
        }).ToList();
        // The second grouping collects those product sums under each buyer group. A null
        // BuyerGroup forms a group of its own, because in-memory GroupBy accepts null keys.
        var groups = source.GroupBy(x => x.BuyerGroup).ToList();
        return new HighMarginProductBuyerGroupResponse
        {
            FromDate = fromDate,
            ToDate = toDate,
            Items = groups.Select(x =>
            {
                string buyerGroup = x.Key;
                // The group's sales amount is the sum of Total over all of its product rows.
                var totalProductSalesAmount = x.Sum(v => v.Total);
                // Products are regrouped by GroupId, and only GroupId 1 rows were loaded, so each
                // buyer group gets a single entry whose quantity, price and profit cover all of
                // its products. Product names and ids are not carried into it.
                var products = (from p in x
                                group p by p.GroupId into y
                                orderby y.Key
                                select new ProductItemResponse
                                {
                                    // Margin, SalesAmount, AverageRate and MarginRate are always
                                    // set to 0.0, and only the three sums carry values.
                                    TotalQuantity = y.Sum(q => q.Qty),
                                    TotalPrice = y.Sum(p1 => p1.Total),
                                    ProfitAmount = y.Sum(p => p.Profit),
                                    Margin = 0.0,
                                    SalesAmount = 0.0,
                                    AverageRate = 0.0,
                                    MarginRate = 0.0
                                }).ToList();
                return new HighMarginProductBuyerGroupItemResponse
                {
                    BuyerGroup = buyerGroup,
                    TotalProductSalesAmount = totalProductSalesAmount,
                    Products = products
                };
            }).OrderByDescending(x => x.TotalProductSalesAmount)
                .ToList()
        };
    }
    /// <summary>
    /// Lists per-day sales for each party from GroupId 1 sale rows, newest date first.
    /// </summary>
    public async Task<HighValueVsHighVolumeCustomersResponse> GetHighValueVsHighVolumeCustomersAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        await using var database = _dbContextFactory.CreateDbContext();
        // One row per sale line of a GroupId 1 product; the range ends before the midnight after
        // toDate, as in the other reports, so every invoice time on toDate itself counts.
        var raw = await (from s in BuildSaleLineQuery(database)
                         join p in database.Products on s.ProductCode equals p.PNo1
                         where
                             (s.InvDate >= fromDate && s.InvDate < toDate.AddDays(1))
                             && p.GroupId == 1
                         select new { s.PartyId, ProductId = p.PNo1, s.InvNo, s.InvDate, s.PartyName, s.PartyAdd1, s.SaleReturn, s.Qty, s.Total, s.Profit }).ToListAsync();
        // One row per invoice date and party. Name and address come from the first joined row, and
        // every row in a group shares the PartyId. A sale's return is its header's value, repeated
        // on each of its lines, so it is added once per invoice.
        var source = raw.GroupBy(x => new { x.InvDate, x.PartyId }).Select(g => new
        {
            g.Key.InvDate,
            NumberOfCustomer = g.Key.PartyId,
            PartyName = g.FirstOrDefault().PartyName,
            PartyAdd1 = g.FirstOrDefault().PartyAdd1,
            Retrun = g.GroupBy(v => v.InvNo).Sum(i => i.First().SaleReturn),
            Qty = g.Sum(v => v.Qty),
            Total = g.Sum(v => v.Total),
            Profit = g.Sum(v => v.Profit)
        }).ToList();
        // Within a date, rows run from the smallest Total to the largest.
        var orderedData = from g in source
                          orderby g.InvDate descending, g.Total ascending
                          select new HighValueVsHighVolumeCustomersItemResponse
                          {
                              // NumberOfCustomer carries the group's PartyId, not a count.
                              InvoiceDate = g.InvDate,
                              NumberOfCustomer = g.NumberOfCustomer,
                              PartyName = g.PartyName,
                              PartyAdd = g.PartyAdd1,
                              Retrun = g.Retrun,
                              Qty = g.Qty,
                              Total = g.Total,
                              Profit = g.Profit
                          };
        var items = orderedData.ToList();
        // Casting to DateTimeOffset and reading DateTime back keeps the same clock time but
        // returns it with Kind Unspecified. CustomerCount counts date and party rows, so a party
        // that bought on three days counts three times.
        return new HighValueVsHighVolumeCustomersResponse
        {
            FromDate = ((DateTimeOffset)fromDate).DateTime,
            ToDate = ((DateTimeOffset)toDate).DateTime,
            CustomerCount = items.Count,
            Items = items
        };
    }
    /// <summary>
    /// Returns the ten largest GroupId 1 sale rows by Total, with totals over all matching rows and
    /// the number of distinct buyers.
    /// </summary>
    public async Task<LowMarginProductDependenceResponse> GetLowMarginProductDependenceAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        await using var database = _dbContextFactory.CreateDbContext();
        var data = await (from s in BuildSaleLineQuery(database)
                          join p in database.Products on s.ProductCode equals p.PNo1
                          where s.InvDate >= fromDate && s.InvDate < toDate.AddDays(1) && p.GroupId == 1
                          select new
                          {
                              s.PartyId,
                              ProductId = p.PNo1,
                              ProductName = p.PName,
                              p.GroupId,
                              s.SaleReturn,
                              s.Qty,
                              s.Total,
                              s.Profit
                          }).ToListAsync();

        // As in the high and low margin usage report, these totals cover every loaded row and are
        // 0 when nothing matches.
        double totalQty = data.Sum(x => x.Qty);
        double totalProfit = data.Sum(x => x.Profit);
        double totalAmount = data.Sum(x => x.Total);

        var source = from x in data
                     orderby x.Total descending
                     select new LowMarginProductDependenceItemResponse
                     {
                         // A null PNo1 becomes product code 0.
                         ProductCode = x.ProductId ?? 0,
                         ProductName = x.ProductName,
                         TotalQuantity = x.Qty,
                         TotalInvoiceAmount = x.Total,
                         ProfitAmount = x.Profit
                     };

        // The sort runs in memory and is stable, so rows with equal Totals keep their load order
        // when the first ten are cut.
        var items = source.Take(10).ToList();
        return new LowMarginProductDependenceResponse
        {
            FromDate = fromDate,
            ToDate = toDate,
            TotalQuantity = totalQty,
            TotalProfit = totalProfit,
            TotalInvoiceAmount = totalAmount,
            BuyerCount = data.Select(x => x.PartyId).Distinct().Count(),
            Items = items
        };
    }
    /// <summary>
    /// Sums purchases per calendar month within the range, newest month first.
    /// </summary>
    public async Task<MonthOnMonthPurchaseTrendResponse> GetMonthOnMonthPurchaseTrendAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        await using var database = _dbContextFactory.CreateDbContext();
        var raw = await (from s in database.Purchases
                         where s.InvDate >= fromDate && s.InvDate < toDate.AddDays(1)
                         select new
                         {
                             // Rows with a null InvDate fail the range test, so the year and month
                             // are read only from dated rows. Amount is Total when present, else
                             // Gross minus CashDiscount plus SaleTax with missing parts as 0:
                             // Gross 500, discount 20 and tax 45 give 525.
                             s.InvDate.Value.Year,
                             s.InvDate.Value.Month,
                             Amount = s.Total ?? ((s.Gross ?? 0) - (s.CashDiscount ?? 0) + (s.SaleTax ?? 0))
                         }).ToListAsync();
        // Every month of the range with purchases gets one item, so the 180-day default window
        // gives about six monthly buckets.
        var source = from x in raw
                     group x by new
                     {
                         x.Year,
                         x.Month
                     } into y
                     select new MonthOnMonthPurchaseTrendItemResponse
                     {
                         // MonthName is the current culture's abbreviated month name, a space and
                         // the year. Months without purchases get no item, so the list can have
                         // gaps.
                         Year = y.Key.Year,
                         Month = y.Key.Month,
                         MonthName = new DateTime(y.Key.Year, y.Key.Month, 1).ToString("MMM") + " " + y.Key.Year,
                         Amount = y.Sum(v => v.Amount)
                     };
        // Sorting by year and then month, both descending, puts the latest month first across a
        // year boundary.
        var items = source.OrderByDescending(x => x.Year).ThenByDescending(x => x.Month).ToList();
        return new MonthOnMonthPurchaseTrendResponse
        {
            FromDate = fromDate,
            ToDate = toDate,
            Items = items
        };
    }
    /// <summary>
    /// Returns exactly months points, oldest first and ending with the current month, with months
    /// that have no sales set to zero.
    /// </summary>
    public async Task<List<TrendPoint>> GetMonthlySalesTrendAsync(int months, CancellationToken cancellationToken)
    {
        await using PmsDbContext database = _dbContextFactory.CreateDbContext();

        // The window is anchored on the first day of the current month in local time.
        DateTime localStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        // With months = 6 in July, start falls on the first of February and the points run from
        // February to July. Zero or a negative count moves start to a later month and the loop
        // adds no points.
        DateTime start = localStart.AddMonths(-(months - 1));

        // There is no upper date bound, but only the months the loop visits are read back from the
        // sums.
        var raw = await database.Sales
             .AsNoTracking()
             .Where(x => x.InvDate != null && x.InvDate >= start)
             .Select(x => new
             {
                 Year = x.InvDate!.Value.Year,
                 Month = x.InvDate!.Value.Month,
                 Value = x.Total ?? ((x.Gross ?? 0) - (x.CashDiscount ?? 0) + (x.ProdWiseTax ?? 0))
             })
             .ToListAsync(cancellationToken);

        // Keys use D4 and D2 padding, so they match the "yyyy-MM" text that the loop builds for
        // each month.
        Dictionary<string, double> monthSums = raw
            .GroupBy(x => new { x.Year, x.Month })
            .ToDictionary(
                g => $"{g.Key.Year:D4}-{g.Key.Month:D2}",
                g => g.Sum(v => v.Value)
            );

        List<TrendPoint> result = new();

        for (int i = 0; i < months; i++)
        {
            DateTime d = start.AddMonths(i);
            string monthKey = d.ToString("yyyy-MM");

            // A month with no sales is absent from the dictionary and contributes 0.
            if (!monthSums.TryGetValue(monthKey, out double sum))
                sum = 0;

            // The label reads like "Feb 24", and the value is rounded to whole units by ToMoney.
            result.Add(new TrendPoint
            {
                Label = d.ToString("MMM yy"),
                Value = ToMoney(sum)
            });
        }

        return result;
    }

    /// <summary>
    /// A null value counts as 0. Converting a NaN, an infinite or an out-of-range double to decimal
    /// throws OverflowException.
    /// </summary>
    private static decimal ToMoney(double? value)
    {
        return ToMoney((decimal)(value ?? 0d));
    }

    private static decimal ToMoney(decimal? value)
    {
        // Rounds to zero decimal places with halves away from zero: 2.5 gives 3, -2.5 gives -3 and
        // 2.49 gives 2.
        return Math.Round(value ?? 0m, 0, MidpointRounding.AwayFromZero);
    }
    /// <summary>
    /// Returns every company row with its contact fields and signature, unfiltered and unordered,
    /// or an empty list when there are none.
    /// </summary>
    public async Task<IReadOnlyList<CompanyProfileResponse>> GetCompanyProfileAsync(CancellationToken cancellationToken)
    {
        await using var database = _dbContextFactory.CreateDbContext();
        return await database.Companies.AsNoTracking().Select(x => new CompanyProfileResponse
        {
            Id = x.Id,
            Code = x.Code,
            Name = x.Name,
            Address1 = x.Address1,
            Address2 = x.Address2,
            Mobile = x.Mobile,
            GstNo = x.GstNo,
            Signature = x.Signature
        }).ToListAsync(cancellationToken);
    }
    /// <summary>
    /// Lazily yields the non-blank parts among the two, trimmed and in their given order. The
    /// callers join the result with ", ".
    /// </summary>
    private IEnumerable<string> FilterNulls(string? address1, string? address2)
    {
        foreach (string trimmed in from x in new[] { address1, address2 }
                                   where !string.IsNullOrWhiteSpace(x)
                                   select x.Trim())
        {
            yield return trimmed;
        }
    }
    /// <summary>
    /// Lists buyers whose summed sales in the range exceed 300000, ranked by that sum.
    /// </summary>
    public async Task<LimitedRangeCustomerListResponse> GetLimitedRangeCustomerListAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        await using var database = _dbContextFactory.CreateDbContext();
        // Parties whose SlCode text starts with "03" are paired with the Buyer-type party that has
        // the same PCode, which can be the same row. Each pair is then inner-joined to its sales
        // in the range, so one row comes out per sale and parties with no sales drop out.
        var source = await (from p in (from p in database.Parties
                                       where p.SlCode.ToString().StartsWith("03")
                                       join s in database.Parties on p.PCode equals s.PCode
                                       where s.PartyType == AccountingUnitConstants.Buyer
                                       select new
                                       {
                                           SlName = p.PName,
                                           SlCode = p.SlCode,
                                           Name = s.PName,
                                           PartyId = s.PCode,
                                           Address1 = s.Address1,
                                           Address2 = s.Address2,
                                           Phone = s.Phone1,
                                           GstNo = s.GstNo,
                                           DlNo = s.DlNo
                                       })
                            join s in (from s in database.Sales
                                       where s.InvDate >= fromDate && s.InvDate < toDate.AddDays(1)
                                       select new
                                       {
                                           // Each sale's value is Total, or Gross minus
                                           // CashDiscount plus ProdWiseTax with missing parts as
                                           // 0.
                                           s.InvDate,
                                           PartyId = s.PCode,
                                           Total = s.Total ?? (s.Gross ?? 0d) - (s.CashDiscount ?? 0d) + (s.ProdWiseTax ?? 0d)
                                       }) on p.PartyId equals s.PartyId
                            select new
                            {
                                Party = p.Name,
                                Adress2 = p.Address2,
                                Mobile = p.Phone,
                                GSTIN = p.GstNo,
                                DLNo = p.DlNo,
                                Balance = s.Total
                            }).ToListAsync(cancellationToken);
        // Rows are merged by party name. Contact details come from the first row, and Balance is
        // the sum of the sales values (Total, else Gross - CashDiscount + ProdWiseTax).
        var data = source.GroupBy(x => x.Party).Select(x =>
        {
            // Once the groups are merged, the filter keeps only sums strictly above 300000, so
            // exactly 300000.0 is left out, and the rest are ordered by Balance, highest first.
            var aggregationData = x.First();
            return new
            {
                Party = x.Key,
                Adress2 = aggregationData.Adress2,
                Mobile = aggregationData.Mobile,
                GSTIN = aggregationData.GSTIN,
                DLNo = aggregationData.DLNo,
                Balance = x.Sum(v => v.Balance)
            };
        }).Where(x => x.Balance > 300000.0).OrderByDescending(s => s.Balance).ToList();
        // Because ranks are numbered before the walk-in row is removed, a walk-in row in first
        // place makes the list start at rank 2.
        var ranked = from item in data.Select((x, i) => new
        {
            Item = x,
            Rank = i + 1
        })
                      where item.Item.Party != "Walk In Customers"
                      select new LimitedRangeCustomerListItemResponse
                      {
                          Rank = item.Rank,
                          Party = item.Item.Party,
                          Adress2 = item.Item.Adress2,
                          Mobile = item.Item.Mobile,
                          GSTIN = item.Item.GSTIN,
                          DLNo = item.Item.DLNo,
                          Balance = item.Item.Balance
                      };
        List<LimitedRangeCustomerListItemResponse> items = ranked.ToList();
        // Customers is empty when no party passes the threshold.
        return new LimitedRangeCustomerListResponse
        {
            FromDate = fromDate,
            ToDate = toDate,
            Customers = items
        };
    }
}
