/*
 * Declares an asynchronous average order size report over an optional from and to date.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IAverageOrderSizeReportService
{
    Task<AverageOrderSizeResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
