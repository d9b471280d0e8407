/*
 * Fills in a missing date range and passes it to the sales data service, which builds the
 * month-on-month purchase trend report.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class MonthOnMonthPurchaseTrendReportService : IMonthOnMonthPurchaseTrendReportService
{
    private readonly ISalesDataService _salesDataService;

    public MonthOnMonthPurchaseTrendReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<MonthOnMonthPurchaseTrendResponse> GetReportAsync(DateTime? fromDate, DateTime? toDate, CancellationToken cancellationToken)
    {
        // Both ends are cut to midnight, so any time of day in a supplied value is dropped.
        var effectiveToDate = (toDate ?? DateTime.Today).Date;
        // With no fromDate the range covers 180 days counting both ends: the end day and the 179
        // days before it.
        var effectiveFromDate = (fromDate ?? effectiveToDate.AddDays(-179)).Date;

        return _salesDataService.GetMonthOnMonthPurchaseTrendAsync(effectiveFromDate, effectiveToDate, cancellationToken);
    }
}
