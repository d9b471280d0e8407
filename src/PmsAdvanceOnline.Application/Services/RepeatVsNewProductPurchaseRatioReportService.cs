/*
 * Fills in a default window for the repeat versus new product purchase ratio report and passes it
 * to the sales data service.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class RepeatVsNewProductPurchaseRatioReportService : IRepeatVsNewProductPurchaseRatioReportService
{
    private readonly ISalesDataService _salesDataService;

    public RepeatVsNewProductPurchaseRatioReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<RepeatVsNewProductPurchaseRatioResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var end = (toDate ?? DateTime.Today).Date;
        // With no fromDate, the start is 89 days before the end, which gives a 90-day window
        // counting both ends; for example, an end on day 90 gives a start on day 1. Time of day is
        // dropped, and dates are not reordered.
        var start = (fromDate ?? end.AddDays(-89)).Date;
        return _salesDataService.GetRepeatVsNewProductPurchaseRatioAsync(start, end, cancellationToken);
    }
}
