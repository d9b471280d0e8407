/*
 * Declares one asynchronous call that returns an analytics overview and takes only a cancellation
 * token.
 */
using PmsAdvanceOnline.Contracts.Analytics;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IAnalyticsService
{
    Task<AnalyticsOverviewResponse> GetOverviewAsync(CancellationToken cancellationToken);
}
