/*
 * Fills in a default window for the unique products purchased count report and passes it to the
 * sales data service.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class UniqueProductsPurchasedCountReportService : IUniqueProductsPurchasedCountReportService
{
    private readonly ISalesDataService _salesDataService;

    public UniqueProductsPurchasedCountReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<UniqueProductsPurchasedCountResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var end = (toDate ?? DateTime.Today).Date;
        // With no fromDate, the start is 89 days before the end, which gives 90 days counting both
        // ends; an end on day 90 gives a start on day 1. Both dates lose their time of day, and
        // reversed dates pass through.
        var start = (fromDate ?? end.AddDays(-89)).Date;
        return _salesDataService.GetUniqueProductsPurchasedCountAsync(start, end, cancellationToken);
    }
}
