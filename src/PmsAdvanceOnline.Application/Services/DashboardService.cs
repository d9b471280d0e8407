/*
 * Returns the dashboard overview by passing the request straight to the sales data service.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Dashboard;

namespace PmsAdvanceOnline.Application.Services;

public class DashboardService : IDashboardService
{
    private readonly ISalesDataService _salesDataService;

    public DashboardService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<DashboardOverviewResponse> GetOverviewAsync(CancellationToken cancellationToken)
    {
        // The data service's task is returned without awaiting, so its results and exceptions
        // reach the caller unchanged.
        return _salesDataService.GetDashboardOverviewAsync(cancellationToken);
    }
}
