/*
 * Declares an asynchronous customer product adoption count report over an optional from and to
 * date.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface ICustomerProductAdoptionCountReportService
{
    Task<CustomerProductAdoptionCountResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
