/*
 * Declares an asynchronous report call taking an optional date range, two optional day thresholds
 * and a cancellation token.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IActiveNewDormantCustomersReportService
{
    Task<ActiveNewDormantCustomersResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int? newWithinDays,
        int? dormantAfterDays,
        CancellationToken cancellationToken);
}
