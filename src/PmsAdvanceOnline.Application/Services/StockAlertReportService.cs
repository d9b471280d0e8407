/*
 * Forwards the stock alert report request to the sales data service with no arguments besides
 * cancellation.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class StockAlertReportService : IStockAlertReportService
{
    private readonly ISalesDataService _salesDataService;

    public StockAlertReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<StockAlertReportResponse> GetReportAsync(CancellationToken cancellationToken)
    {
        // The data service's task is returned unawaited, so errors appear when the caller awaits
        // it.
        return _salesDataService.GetStockAlertReportAsync(cancellationToken);
    }
}
