/*
 * Returns the month-on-month purchase trend report across a date range whose bounds are optional.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IMonthOnMonthPurchaseTrendReportService
{
    Task<MonthOnMonthPurchaseTrendResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
