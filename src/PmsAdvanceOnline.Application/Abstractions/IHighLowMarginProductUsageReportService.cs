/*
 * Returns the high/low margin product usage report for a date range whose from and to bounds are
 * both optional.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IHighLowMarginProductUsageReportService
{
    Task<HighLowMarginProductUsageResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
