/*
 * Normalizes the end date and the dormancy threshold, then asks the sales data service for the
 * dormant customers list.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class DormantCustomersListReportService : IDormantCustomersListReportService
{
    private readonly ISalesDataService _salesDataService;

    public DormantCustomersListReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<DormantCustomersListResponse> GetReportAsync(
        DateTime? toDate,
        int? dormantAfterDays,
        CancellationToken cancellationToken)
    {
        // Only an end date is used; no start date is resolved for this report, and any time of day
        // is dropped.
        var effectiveToDate = (toDate ?? DateTime.Today).Date;
        // The threshold defaults to 90 days, and 0 or a negative value is raised to 1.
        var effectiveDormantAfterDays = Math.Max(1, dormantAfterDays ?? 90);

        return _salesDataService.GetDormantCustomersListAsync(effectiveToDate, effectiveDormantAfterDays, cancellationToken);
    }
}
