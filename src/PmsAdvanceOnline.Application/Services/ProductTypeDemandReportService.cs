/*
 * Fills in a default report window and passes it to the sales data service as the product type
 * demand report.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class ProductTypeDemandReportService : IProductTypeDemandReportService
{
    private readonly ISalesDataService _salesDataService;

    public ProductTypeDemandReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<ProductTypeDemandReportResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var to = (toDate ?? DateTime.Today).Date;
        // With no fromDate, the start is 29 days before the end, which gives a 30-day window
        // counting both ends; for example, an end on the 30th gives a start on the 1st. Time of
        // day is dropped from both ends, and supplied dates are not reordered.
        var from = (fromDate ?? to.AddDays(-29)).Date;
        return _salesDataService.GetProductTypeDemandReportAsync(from, to, cancellationToken);
    }
}
