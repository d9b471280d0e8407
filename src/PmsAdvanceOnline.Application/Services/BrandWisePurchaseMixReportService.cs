/*
 * Serves the brand-wise purchase mix report: it normalizes the date window and hands it to the
 * sales data service.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class BrandWisePurchaseMixReportService : IBrandWisePurchaseMixReportService
{
    private readonly ISalesDataService _salesDataService;

    public BrandWisePurchaseMixReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<BrandWisePurchaseMixResponse> GetReportAsync(DateTime? fromDate, DateTime? toDate, CancellationToken cancellationToken)
    {
        var to = (toDate ?? DateTime.Today).Date;
        // A missing fromDate becomes 89 days before to, so the default window spans 90 calendar
        // days. .Date drops the time part of each bound.
        var from = (fromDate ?? to.AddDays(-89)).Date;
        return _salesDataService.GetBrandWisePurchaseMixAsync(from, to, cancellationToken);
    }
}
