/*
 * Returns the outstanding-over-limit customers report; the call takes no date range or other
 * filter.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IOutstandingOverLimitCustomersReportService
{
    Task<OutstandingOverLimitCustomersResponse> GetReportAsync(CancellationToken cancellationToken);
}
