/*
 * Serves the average order size report: it fills in a default date window and delegates to the
 * sales data service.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class AverageOrderSizeReportService : IAverageOrderSizeReportService
{
    private readonly ISalesDataService _salesDataService;

    public AverageOrderSizeReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<AverageOrderSizeResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var to = (toDate ?? DateTime.Today).Date;
        // Without fromDate, from is 89 days before to, giving a 90-day window that counts both
        // ends. Any time of day is dropped from both bounds.
        var from = (fromDate ?? to.AddDays(-89)).Date;
        return _salesDataService.GetAverageOrderSizeAsync(from, to, cancellationToken);
    }
}
