/*
 * Returns the report of customers whose outstanding balance is over their limit, by passing the
 * request straight to the sales data service.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class OutstandingOverLimitCustomersReportService : IOutstandingOverLimitCustomersReportService
{
    private readonly ISalesDataService _salesDataService;

    public OutstandingOverLimitCustomersReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<OutstandingOverLimitCustomersResponse> GetReportAsync(CancellationToken cancellationToken)
    {
        // No arguments apart from cancellation are resolved here; the data service's task is
        // returned as is.
        return _salesDataService.GetOutstandingOverLimitCustomersAsync(cancellationToken);
    }
}
