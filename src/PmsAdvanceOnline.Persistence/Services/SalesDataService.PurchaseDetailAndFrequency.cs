/*
 * Reads one purchase invoice with its party and lines into a detail response, and builds a
 * per-product purchase frequency report for a date range. Each method opens its own short-lived
 * context from _dbContextFactory and reads with tracking off. Rows are loaded first, and the
 * totals, rates and groupings are then worked out in memory. The frequency report groups loaded
 * lines by product code and name, then by party code, and derives day gaps and monthly rates from
 * each party's sorted dates.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Analytics;
using PmsAdvanceOnline.Contracts.Purchase;
using PmsAdvanceOnline.Contracts.Reports;
using PmsAdvanceOnline.Persistence.Database;
using Microsoft.EntityFrameworkCore;


namespace PmsAdvanceOnline.Persistence.Services;

public partial class SalesDataService : ISalesDataService
{
    /// <summary>
    /// Returns null for a blank invoice number or when no purchase matches; otherwise returns the
    /// header, the party name and every line of that purchase.
    /// </summary>
    public async Task<PurchaseDetailResponse?> GetPurchaseDetailAsync(
        string invoiceNo,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(invoiceNo))
            return null;

        // The query also trims and upper-cases the stored number, so an argument of " ab12 "
        // matches a stored "AB12".
        var normalizedInvoiceNo = invoiceNo.Trim();

        // The context lives until the method returns, so the line query below reuses it after the
        // header query.
        await using var context = _dbContextFactory.CreateDbContext();
        // The left join keeps the purchase when no party has its PCode, leaving Party null; PCode
        // is cast to int? to compare with the party key. The first matching row is taken, and no
        // ordering is given.
        var result = await (from p in context.Purchases.AsNoTracking() // Performance için tracking kapalı
                            join pt in context.Parties.AsNoTracking() on (int?)p.PCode equals pt.PCode into partyGroup
                            from pt in partyGroup.DefaultIfEmpty()
                            where p.InvNo != null &&
                                  p.InvNo.Trim().ToUpper() == normalizedInvoiceNo.ToUpper()
                            select new
                            {
                                Purchase = p,
                                Party = pt
                            })
            .FirstOrDefaultAsync(cancellationToken);

        // No invoice matched, so no lines are read.
        if (result == null)
            return null;

        var purchase = result.Purchase;
        var party = result.Party;

        // Lines are read in a second query on the same context, after the header is found.
        // The free quantity is what was received beyond the billed quantity; the VAT-included
        // total is the line total less discount plus tax, and the discount rate is the discount as
        // a percentage of the line total.
        var lines = await context.PurchaseDetails
            .AsNoTracking()
            .Where(x => x.Sno == purchase.Sno)
         
            .Select(x => new
            {
                ItemCode = x.PNo1.ToString() ?? "",
                ItemName = x.ProductName ?? "",
                Qty = x.Quantity,
                UnitPrice = x.PurchaseRate,
                LineTotal = x.Total,
                x.DiscountAmount,
                x.NetAmount,
                VatAmount = x.Tax,
                VatIncludedTotal = x.Total - (x.DiscountAmount ?? 0) + (x.Tax ?? 0),
                BaseQty = x.QtyBilled,
                FreeQty = (x.Quantity ?? 0) - (x.QtyBilled ?? 0),
                DiscountRate = x.Total > 0 ? (x.DiscountAmount ?? 0) * 100 / x.Total : 0
            })
            .ToListAsync(cancellationToken);

        // Missing values fall back: invoice number to "N/A", date to today's date as dd.MM.yyyy,
        // firm name to a fixed placeholder, numbers to 0. A line with item code "SYSTEM" reports
        // its unit price as line total when its VAT-included total is positive; other lines keep
        // the stored total. Example: gross 100, cash discount 10, tax 18 and total 108.5 give
        // subtotal 90, rounding 0.5 and VAT rate 20. A null total makes the rounding difference
        // null, which then becomes 0.
        return new PurchaseDetailResponse
        {
            InvoiceNo = purchase.InvNo ?? "N/A",
            InvoiceDate = purchase.InvDate?.ToString("dd.MM.yyyy") ?? DateTime.Today.ToString("dd.MM.yyyy"),
            TotalAmount = (decimal)(purchase.Total ?? 0),
            TotalQty = (decimal)lines.Sum(x => x.Qty ?? 0),
            FirmName = party?.PName ?? "MÜŞTERİ",
            Lines = lines.Select(x => new PurchaseLineResponse
            {
                ItemCode = x.ItemCode,
                ItemName = x.ItemName,
                Quantity = (decimal)(x.Qty ?? 0),
                UnitPrice = (decimal)(x.UnitPrice ?? 0),
                LineTotal = (decimal)(x.ItemCode == "SYSTEM" ? (x.VatIncludedTotal >  0 ? (x.UnitPrice ?? 0) : x.LineTotal ?? 0)  : x.LineTotal ?? 0),
                DiscountAmount = (decimal)(x.DiscountAmount ?? 0),
                DiscountRate = (decimal)(x.DiscountRate ?? 0), 
                NetAmount = (decimal)(x.NetAmount ?? 0),
                VatAmount = (decimal)(x.VatAmount ?? 0),
                VatIncludedTotal = (decimal)(x.VatIncludedTotal ?? 0),                 
                BaseQty = (decimal)(x.BaseQty ?? 0),
                FreeQty = (decimal)x.FreeQty                
            }).ToList(),
            // The header holds gross, cash discount, tax and total; the subtotal before tax, the
            // rounding and the tax rate (as a percentage of that subtotal) follow from them.
            ItemLineTotal = (decimal)(purchase.Gross ?? 0),
            OverallDiscountAmount = (decimal)(purchase.CashDiscount ?? 0),
            VatAmount = (decimal)(purchase.SaleTax ?? 0),
            SubTotalBeforeVat = (decimal)((purchase.Gross ?? 0) - (purchase.CashDiscount ?? 0)),
            GrandTotalRounded = (decimal)(purchase.Total ?? 0),
            RoundingAmount = (decimal)(purchase.Total - ((purchase.Gross ?? 0) - (purchase.CashDiscount ?? 0) + (purchase.SaleTax ?? 0)) ?? 0),
            VatRate = (purchase.Gross ?? 0) - (purchase.CashDiscount ?? 0) > 0 ? (decimal)((purchase.SaleTax ?? 0) * 100 / ((purchase.Gross ?? 0) - (purchase.CashDiscount ?? 0))) : 0,
        };
    }

  
    #region Purchase Frequency Report Methods

    /// <summary>
    /// Returns null when fromDate is after toDate. Equal dates select nothing under the half-open
    /// range and yield a report with zero totals and no products.
    /// </summary>
    private async Task<PurchaseFrequencyReportResponse?> GetPurchaseFrequencyByProductAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken = default)
    {
        if (fromDate > toDate)
            return null;

        // The range is half-open, as in the other reports: pass the following midnight as toDate
        // to include all of a final day.
        await using var context = _dbContextFactory.CreateDbContext();

        // Alış satırlarını müşteri ve ürün bilgileriyle tek sorguda çek
        var data = await (from line in context.PurchaseDetails.AsNoTracking()
                          join purchase in context.Purchases.AsNoTracking() on line.Sno equals purchase.Sno
                          join pt in context.Parties.AsNoTracking() on (int?)purchase.PCode equals pt.PCode into partyGroup
                          from pt in partyGroup.DefaultIfEmpty()
                          where purchase.InvDate != null &&
                                purchase.InvDate >= fromDate &&
                                purchase.InvDate < toDate
                          select new
                          {
                              // Rows whose purchase has no party code are counted under party 0
                              // and share one customer entry per product.
                              ItemCode = line.PNo1.ToString() ?? "",
                              PurchaseDate = purchase.InvDate.Value,
                              PartyId = purchase.PCode ?? 0,
                              CustomerName = pt.PName ?? "",
                              ItemName = line.ProductName ?? "",
                              Quantity = line.Quantity
                          })
            .ToListAsync(cancellationToken);

        // Ürün bazlı grupla
        var productGroups = data
            .GroupBy(d => new { d.ItemCode, d.ItemName })
            .ToList();


        // Each line row counts as one purchase, so two lines of the same product on one invoice
        // give two equal dates and a 0-day gap. Customers are sorted by purchases per month and
        // products by distinct customers, both descending.
        var products = productGroups.Select(productGroup =>
        {
            // Materialized once because it is both counted and regrouped by party.
            var productData = productGroup.ToList();

            // Müşteri bazlı alışveriş dizilerini hazırla
            var customerPurchases = productData
                .GroupBy(d => d.PartyId)
                .Select(customerGroup =>
                {
                    // Sorting ascending keeps every gap non-negative and makes the first and last
                    // elements the earliest and latest purchases.
                    var purchaseDates = customerGroup
                        .OrderBy(d => d.PurchaseDate)
                        .Select(d => d.PurchaseDate)
                        .ToArray();

                    // Gün aralıklarını hesapla
                    var daysBetweenPurchases = new List<int>();
                    // With a single purchase there are no gaps, so the average is 0 and
                    // DaysBetweenPurchases is null.
                    for (int i = 1; i < purchaseDates.Length; i++)
                    {
                        // The int cast truncates, so 36 hours apart counts as 1 day.
                        var daysDiff = (int)(purchaseDates[i] - purchaseDates[i - 1]).TotalDays;
                        daysBetweenPurchases.Add(daysDiff);
                    }

                    // Ortalama satın alma sıklığı
                    var averageDaysBetween = daysBetweenPurchases.Count > 0
                        ? daysBetweenPurchases.Average()
                        : 0;

                    // İstatistikler
                    var firstPurchase = purchaseDates.First();
                    var lastPurchase = purchaseDates.Last();
                    // Counts calendar months spanned, both ends included: a first purchase in
                    // month 11 and a last in month 2 of the next year give 12 + 2 - 11 + 1 = 4.
                    var monthDiff = ((lastPurchase.Year - firstPurchase.Year) * 12) + lastPurchase.Month - firstPurchase.Month + 1;
                    // Because the dates are sorted, monthDiff is at least 1. Four purchases over 4
                    // months give 1.0.
                    var averagePurchasesPerMonth = monthDiff > 0 ? (double)purchaseDates.Length / monthDiff : 0;

                    // The customer name comes from the first row of the party's group; both
                    // averages are rounded to two decimals.
                    return new PurchaseFrequencyCustomerResponse
                    {
                        PartyId = customerGroup.Key,
                        CustomerName = customerGroup.First().CustomerName ?? "",
                        TotalPurchases = purchaseDates.Length,
                        FirstPurchaseDate = firstPurchase,
                        LastPurchaseDate = lastPurchase,
                        AverageDaysBetweenPurchases = Math.Round(averageDaysBetween, 2),
                        AveragePurchasesPerMonth = Math.Round(averagePurchasesPerMonth, 2),
                        PurchaseDates = purchaseDates,
                        DaysBetweenPurchases = daysBetweenPurchases.Count > 0 ? daysBetweenPurchases.ToArray() : null
                    };
                })
                .OrderByDescending(c => c.AveragePurchasesPerMonth)
                .ToList();

            // TotalTransactions counts line rows for the product, not distinct invoices.
            return new PurchaseFrequencyProductResponse
            {
                ItemCode = productGroup.Key.ItemCode ?? "",
                ItemName = productGroup.Key.ItemName ?? "",
                TotalCustomersPurchased = customerPurchases.Count,
                TotalTransactions = productData.Count,
                Customers = customerPurchases
            };
        })
        .OrderByDescending(p => p.TotalCustomersPurchased)
        .ToList();

        // Genel istatistikler
        var uniqueCustomers = data.Select(d => d.PartyId).Distinct().Count();
        // Uses the same code-and-name key as the product grouping, so it equals the number of
        // product entries; uniqueCustomers counts party codes across all products.
        var uniqueProducts = data.Select(d => new { d.ItemCode, d.ItemName }).Distinct().Count();

        // ToDate is returned as passed, that is, as the exclusive upper bound.
        return new PurchaseFrequencyReportResponse
        {
            FromDate = fromDate,
            ToDate = toDate,
            TotalCustomers = uniqueCustomers,
            TotalProducts = uniqueProducts,
            TotalTransactions = data.Count,
            Products = products
        };
    }

    #endregion
}
