/*
 * Declares an asynchronous brand-wise sales report over an optional from and to date.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IBrandWiseSalesReportService
{
    Task<BrandWiseSalesResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
