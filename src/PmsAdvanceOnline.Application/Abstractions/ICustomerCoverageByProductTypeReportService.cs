/*
 * Declares an asynchronous customer coverage by product type report over an optional from and to
 * date.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface ICustomerCoverageByProductTypeReportService
{
    Task<CustomerCoverageByProductTypeResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
