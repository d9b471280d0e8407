/*
 * Serves the category-wise purchase share report: it fills in a default date window and passes it
 * to the sales data service.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class CategoryWisePurchaseShareReportService : ICategoryWisePurchaseShareReportService
{
    private readonly ISalesDataService _salesDataService;

    public CategoryWisePurchaseShareReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<CategoryWisePurchaseShareResponse> GetReportAsync(DateTime? fromDate, DateTime? toDate, CancellationToken cancellationToken)
    {
        var to = (toDate ?? DateTime.Today).Date;
        // A missing fromDate becomes 89 days before to, a 90-day inclusive window, and a missing
        // toDate becomes today. The time of day is removed from both.
        var from = (fromDate ?? to.AddDays(-89)).Date;
        return _salesDataService.GetCategoryWisePurchaseShareAsync(from, to, cancellationToken);
    }
}
