/*
 * Exposes the analytics overview by handing the call and its cancellation token straight to the
 * sales data service, with no defaults, checks or changes of its own.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Analytics;

namespace PmsAdvanceOnline.Application.Services;

public class AnalyticsService : IAnalyticsService
{
    private readonly ISalesDataService _salesDataService;

    public AnalyticsService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<AnalyticsOverviewResponse> GetOverviewAsync(CancellationToken cancellationToken)
    {
        return _salesDataService.GetAnalyticsOverviewAsync(cancellationToken);
    }
}
