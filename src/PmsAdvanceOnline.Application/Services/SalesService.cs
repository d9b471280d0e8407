/*
 * Prepares sales queries for the sales data service: the summary gets a default window, the
 * invoice list gets clamped paging and its own default window, and invoice printing checks the
 * number and turns a missing result into an exception.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Sales;

namespace PmsAdvanceOnline.Application.Services;

public class SalesService : ISalesService
{
    private readonly ISalesDataService _salesDataService;

    public SalesService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<SalesSummaryResponse> GetSummaryAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var end = (toDate ?? DateTime.Today).Date;
        // The summary's default start is 29 days before the end, which gives 30 days counting both
        // ends.
        var start = (fromDate ?? end.AddDays(-29)).Date;
        return _salesDataService.GetSummaryAsync(start, end, cancellationToken);
    }

    public Task<IReadOnlyList<InvoiceListItemResponse>> GetInvoicesAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int limit,
        int offset,
        string? search,
        CancellationToken cancellationToken)
    {
        // Paging follows the same rule as the other lists: the limit is kept within 1 to 200 and a
        // negative offset becomes 0.
        var safeLimit = Math.Clamp(limit, 1, 200);
        var safeOffset = Math.Max(offset, 0);
        var to = (toDate ?? DateTime.Today).Date;
        // The invoice list's default start is 30 days before the end, which gives 31 days, one day
        // wider than the summary's default.
        var from = (fromDate ?? to.AddDays(-30)).Date;
        return _salesDataService.GetInvoicesAsync(from, to, safeLimit, safeOffset, search, cancellationToken);
    }

    public async Task<InvoicePrintResponse> GetInvoicePrintAsync(string invoiceNo, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(invoiceNo))
        {
            throw new InvalidOperationException("Invoice number is required.");
        }

        var result = await _salesDataService.GetInvoicePrintAsync(invoiceNo.Trim(), cancellationToken);
        // A null result from the data service becomes KeyNotFoundException, so this method never
        // returns null; blank numbers already threw InvalidOperationException, which lets callers
        // tell the two cases apart.
        if (result is null)
        {
            throw new KeyNotFoundException("Invoice was not found.");
        }

        return result;
    }
}
