/*
 * Returns the top products and slow movers report over a date range whose bounds may be omitted.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface ITopProductsSlowMoversReportService
{
    Task<TopProductsSlowMoversResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
