/*
 * Normalizes the purchase register's paging and date window and checks invoice numbers before
 * delegating to the sales data service.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Purchase;

namespace PmsAdvanceOnline.Application.Services;

public class PurchaseService : IPurchaseService
{
    private readonly ISalesDataService _salesDataService;

    public PurchaseService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<IReadOnlyList<PurchaseListItemResponse>> GetRegisterAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int limit,
        int offset,
        string? search,
        CancellationToken cancellationToken)
    {
        // A limit of 0 becomes 1 and 1000 becomes 200; an offset of -3 becomes 0.
        var safeLimit = Math.Clamp(limit, 1, 200);
        var safeOffset = Math.Max(offset, 0);
        var to = (toDate ?? DateTime.Today).Date;
        // The default start is 30 days before the end, so the register spans 31 days counting both
        // ends, one more than the 29-day offset used by several reports.
        var from = (fromDate ?? to.AddDays(-30)).Date;
        return _salesDataService.GetPurchasesAsync(from, to, safeLimit, safeOffset, search, cancellationToken);
    }

    public Task<PurchaseDetailResponse> GetPurchaseDetailAsync(string invoiceNo, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(invoiceNo))
        {
            throw new InvalidOperationException("Invoice number is required.");
        }

        // Blank or whitespace-only numbers were rejected above; trimming lets " P-17 " be looked
        // up as "P-17".
        return _salesDataService.GetPurchaseDetailAsync(invoiceNo.Trim(), cancellationToken);
    }
}
