/*
 * Declares one asynchronous call that returns a dashboard overview.
 */
using PmsAdvanceOnline.Contracts.Dashboard;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IDashboardService
{
    Task<DashboardOverviewResponse> GetOverviewAsync(CancellationToken cancellationToken);
}
