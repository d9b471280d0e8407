/*
 * Fills in a default window for the product type purchase summary and passes it to the sales data
 * service.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class ProductTypeWisePurchaseSummaryReportService : IProductTypeWisePurchaseSummaryReportService
{
    private readonly ISalesDataService _salesDataService;

    public ProductTypeWisePurchaseSummaryReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<ProductTypeWisePurchaseSummaryResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var end = (toDate ?? DateTime.Today).Date;
        // With no fromDate, the start is 89 days before the end, which gives 90 days counting both
        // ends. .Date strips any time of day, so a toDate at 18:45 still covers that whole day. A
        // fromDate later than toDate is passed through as given.
        var start = (fromDate ?? end.AddDays(-89)).Date;
        return _salesDataService.GetProductTypeWisePurchaseSummaryAsync(start, end, cancellationToken);
    }
}
