/*
 * Returns the limited-range customer list for a date range whose bounds may be null.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface ILimitedRangeCustomerListReportService
{
    Task<LimitedRangeCustomerListResponse> GetReportAsync(DateTime? fromDate, DateTime? toDate, CancellationToken cancellationToken);
}
