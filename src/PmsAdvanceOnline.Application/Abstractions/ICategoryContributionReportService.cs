/*
 * Declares an asynchronous category contribution report over an optional from and to date.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface ICategoryContributionReportService
{
    Task<CategoryContributionReportResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
