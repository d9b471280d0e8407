/*
 * Returns the low stock report by passing the request straight to the sales data service.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class LowStockReportService : ILowStockReportService
{
    private readonly ISalesDataService _salesDataService;

    public LowStockReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<LowStockReportResponse> GetReportAsync(CancellationToken cancellationToken)
    {
        // No date range or threshold is resolved here; only the cancellation token is forwarded.
        return _salesDataService.GetLowStockReportAsync(cancellationToken);
    }
}
