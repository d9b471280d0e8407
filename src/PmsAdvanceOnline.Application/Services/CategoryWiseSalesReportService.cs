/*
 * Serves the category-wise sales report: it normalizes the date window and delegates to the sales
 * data service.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class CategoryWiseSalesReportService : ICategoryWiseSalesReportService
{
    private readonly ISalesDataService _salesDataService;

    public CategoryWiseSalesReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<CategoryWiseSalesResponse> GetReportAsync(DateTime? fromDate, DateTime? toDate, CancellationToken cancellationToken)
    {
        var to = (toDate ?? DateTime.Today).Date;
        // Without fromDate, from is 89 days before to, so the default span is 90 days counting
        // both ends. Times of day are dropped.
        var from = (fromDate ?? to.AddDays(-89)).Date;
        return _salesDataService.GetCategoryWiseSalesAsync(from, to, cancellationToken);
    }
}
