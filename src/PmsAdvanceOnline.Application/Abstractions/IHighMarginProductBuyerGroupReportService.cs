/*
 * Returns the high-margin product buyer group report; both date bounds are nullable, so callers
 * may leave either one out.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IHighMarginProductBuyerGroupReportService
{
    Task<HighMarginProductBuyerGroupResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
