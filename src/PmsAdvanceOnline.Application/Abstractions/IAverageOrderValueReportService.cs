/*
 * Declares an asynchronous average order value report over an optional from and to date.
 */
using PmsAdvanceOnline.Contracts.Orders;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IAverageOrderValueReportService
{
    Task<AverageOrderValueResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
