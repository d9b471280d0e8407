/*
 * Provides a sales summary and paged invoice lists over a date range where either bound may be
 * null, plus a printable invoice fetched by its number.
 */
using PmsAdvanceOnline.Contracts.Sales;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface ISalesService
{
    /// <summary>
    /// Null dates are accepted here, while ISalesDataService.GetSummaryAsync requires both dates.
    /// </summary>
    Task<SalesSummaryResponse> GetSummaryAsync(DateTime? fromDate, DateTime? toDate, CancellationToken cancellationToken);

    Task<IReadOnlyList<InvoiceListItemResponse>> GetInvoicesAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int limit,
        int offset,
        string? search,
        CancellationToken cancellationToken);

    Task<InvoicePrintResponse> GetInvoicePrintAsync(
        string invoiceNo,
        CancellationToken cancellationToken);
}
