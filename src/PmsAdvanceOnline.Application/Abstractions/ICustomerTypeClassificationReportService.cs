/*
 * Declares an asynchronous customer type classification report that takes no date range.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface ICustomerTypeClassificationReportService
{
    Task<CustomerTypeClassificationResponse> GetReportAsync(CancellationToken cancellationToken);
}
