/*
 * Resolves optional date ranges for the two web order queries and forwards them to the sales data
 * service. Both methods apply the same defaults, so identical arguments give both reports the same
 * period.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Orders;

namespace PmsAdvanceOnline.Application.Services;

public class OrderReportService : IOrderReportService
{
    private readonly ISalesDataService _salesDataService;

    public OrderReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<WebOrderOverviewResponse> GetOverviewAsync(DateTime? fromDate, DateTime? toDate, CancellationToken cancellationToken)
    {
        // Both ends are cut to midnight, so any time of day in a supplied value is dropped.
        var effectiveToDate = (toDate ?? DateTime.Today).Date;
        // With no fromDate the range covers 30 days counting both ends: the end day and the 29
        // days before it.
        var effectiveFromDate = (fromDate ?? effectiveToDate.AddDays(-29)).Date;

        return _salesDataService.GetWebOrderOverviewAsync(effectiveFromDate, effectiveToDate, cancellationToken);
    }

    public Task<PendingOrdersReportResponse> GetPendingOrdersAsync(DateTime? fromDate, DateTime? toDate, CancellationToken cancellationToken)
    {
        var effectiveToDate = (toDate ?? DateTime.Today).Date;
        // Uses the same 30-day default as GetOverviewAsync.
        var effectiveFromDate = (fromDate ?? effectiveToDate.AddDays(-29)).Date;

        return _salesDataService.GetPendingOrdersReportAsync(effectiveFromDate, effectiveToDate, cancellationToken);
    }
}
