/*
 * Declares an asynchronous brand penetration report over an optional from and to date.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IBrandPenetrationReportService
{
    Task<BrandPenetrationReportResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
