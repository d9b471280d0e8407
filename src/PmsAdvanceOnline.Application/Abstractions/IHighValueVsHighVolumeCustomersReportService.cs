/*
 * Returns the high-value versus high-volume customers report over a from/to window where either
 * date may be null.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IHighValueVsHighVolumeCustomersReportService
{
    Task<HighValueVsHighVolumeCustomersResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
