/*
 * Returns the purchase frequency report over a date range whose from and to bounds may be null.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IPurchaseFrequencyReportService
{
    Task<PurchaseFrequencyReportResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
