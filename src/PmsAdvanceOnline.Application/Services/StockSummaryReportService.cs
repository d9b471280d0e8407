/*
 * Forwards the stock summary report request to the sales data service with no arguments besides
 * cancellation.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class StockSummaryReportService : IStockSummaryReportService
{
    private readonly ISalesDataService _salesDataService;

    public StockSummaryReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<StockSummaryResponse> GetReportAsync(CancellationToken cancellationToken)
    {
        // The data service's task is returned unawaited, so errors appear when the caller awaits
        // it.
        return _salesDataService.GetStockSummaryAsync(cancellationToken);
    }
}
