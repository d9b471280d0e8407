/*
 * Serves the web order overview and the pending orders report, each filtered by a from/to date
 * range in which either bound may be null.
 */
using PmsAdvanceOnline.Contracts.Orders;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IOrderReportService
{
    Task<WebOrderOverviewResponse> GetOverviewAsync(DateTime? fromDate, DateTime? toDate, CancellationToken cancellationToken);

    Task<PendingOrdersReportResponse> GetPendingOrdersAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
