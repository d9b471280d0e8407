/*
 * Builds the dormant-customers report from an optional end date and an optional day count for when
 * a customer counts as dormant.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IDormantCustomersListReportService
{
    Task<DormantCustomersListResponse> GetReportAsync(
        DateTime? toDate,
        int? dormantAfterDays,
        CancellationToken cancellationToken);
}
