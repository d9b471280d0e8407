/*
 * Declares an asynchronous report call taking an optional date range, three optional day
 * thresholds and a cancellation token.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IDormantChurnRiskCustomersReportService
{
    Task<DormantChurnRiskCustomersResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int? atRiskAfterDays,
        int? churnRiskAfterDays,
        int? dormantAfterDays,
        CancellationToken cancellationToken);
}
