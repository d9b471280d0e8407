/*
 * Fills in a default window for the top customers by product variety report and passes it to the
 * sales data service.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class TopCustomersByProductVarietyReportService : ITopCustomersByProductVarietyReportService
{
    private readonly ISalesDataService _salesDataService;

    public TopCustomersByProductVarietyReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<TopCustomersByProductVarietyResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var end = (toDate ?? DateTime.Today).Date;
        // With no fromDate, the start is 89 days before the end, which gives 90 days counting both
        // ends. .Date removes any time of day, so a partial final day is counted whole, and dates
        // are not reordered.
        var start = (fromDate ?? end.AddDays(-89)).Date;
        return _salesDataService.GetTopCustomersByProductVarietyAsync(start, end, cancellationToken);
    }
}
