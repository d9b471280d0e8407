/*
 * Returns the out-of-stock report by passing the request straight to the sales data service.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class OutOfStockReportService : IOutOfStockReportService
{
    private readonly ISalesDataService _salesDataService;

    public OutOfStockReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<OutOfStockReportResponse> GetReportAsync(CancellationToken cancellationToken)
    {
        // No date range or threshold is resolved here; only the cancellation token is forwarded.
        return _salesDataService.GetOutOfStockReportAsync(cancellationToken);
    }
}
