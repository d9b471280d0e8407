/*
 * Returns the count of unique products purchased within a from/to date range whose bounds are both
 * optional.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IUniqueProductsPurchasedCountReportService
{
    Task<UniqueProductsPurchasedCountResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
