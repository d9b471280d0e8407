/*
 * Declares an asynchronous category-wise sales report over an optional from and to date.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface ICategoryWiseSalesReportService
{
    Task<CategoryWiseSalesResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
