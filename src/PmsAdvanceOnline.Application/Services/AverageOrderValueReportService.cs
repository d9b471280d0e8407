/*
 * Serves the average order value report: it fills in a default date window and delegates to the
 * sales data service.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Orders;

namespace PmsAdvanceOnline.Application.Services;

public class AverageOrderValueReportService : IAverageOrderValueReportService
{
    private readonly ISalesDataService _salesDataService;

    public AverageOrderValueReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<AverageOrderValueResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var to = (toDate ?? DateTime.Today).Date;
        // Without fromDate, from is 29 days before to, a 30-day window counting both ends. A
        // fromDate later than toDate is passed on unchanged.
        var from = (fromDate ?? to.AddDays(-29)).Date;
        return _salesDataService.GetAverageOrderValueAsync(from, to, cancellationToken);
    }
}
