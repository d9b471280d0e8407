/*
 * Serves the brand penetration report: it normalizes the date window and hands it to the sales
 * data service.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class BrandPenetrationReportService : IBrandPenetrationReportService
{
    private readonly ISalesDataService _salesDataService;

    public BrandPenetrationReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<BrandPenetrationReportResponse> GetReportAsync(
        DateTime? fromDate, DateTime? toDate, CancellationToken cancellationToken)
    {
        var to = (toDate ?? DateTime.Today).Date;
        // With no dates given, the window ends today and starts 89 days earlier, 90 days
        // inclusive. Times of day are truncated to midnight.
        var from = (fromDate ?? to.AddDays(-89)).Date;
        return _salesDataService.GetBrandPenetrationReportAsync(from, to, cancellationToken);
    }
}
