using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Analytics;
using PmsAdvanceOnline.Contracts.Purchase;
using PmsAdvanceOnline.Contracts.Reports;
using PmsAdvanceOnline.Persistence.Database;
using Microsoft.EntityFrameworkCore;


namespace PmsAdvanceOnline.Persistence.Services;

public partial class SalesDataService : ISalesDataService
{
    public async Task<PurchaseDetailResponse?> GetPurchaseDetailAsync(
        string invoiceNo,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(invoiceNo))
            return null;

        var normalizedInvoiceNo = invoiceNo.Trim();

        await using var context = _dbContextFactory.CreateDbContext();
        // A left join, so an invoice whose party is missing is still found, with Party null. The
        // match trims and upper-cases the stored number, so lookup ignores case and outer spaces.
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

        // A blank number or no match both return null; callers cannot tell them apart.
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

        // Null header values become fallbacks: a missing date shows today's date and a missing
        // party shows "MÜŞTERİ", so the response never holds null for these.
        var response = new PurchaseDetailResponse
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

        return response;
    }

}
