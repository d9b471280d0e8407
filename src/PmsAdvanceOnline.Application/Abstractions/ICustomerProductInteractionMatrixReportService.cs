/*
 * Declares an asynchronous customer product interaction matrix report over an optional from and to
 * date.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface ICustomerProductInteractionMatrixReportService
{
    Task<CustomerProductInteractionMatrixResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
