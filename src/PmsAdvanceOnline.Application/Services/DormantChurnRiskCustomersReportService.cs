/*
 * Normalizes a date range and three day thresholds before handing them to the sales data service
 * for the dormant and churn-risk customer report.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class DormantChurnRiskCustomersReportService : IDormantChurnRiskCustomersReportService
{
    private readonly ISalesDataService _salesDataService;

    public DormantChurnRiskCustomersReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<DormantChurnRiskCustomersResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int? atRiskAfterDays,
        int? churnRiskAfterDays,
        int? dormantAfterDays,
        CancellationToken cancellationToken)
    {
        var effectiveToDate = (toDate ?? DateTime.Today).Date;
        // With no fromDate the window reaches back 180 days, so it spans 181 days counting both
        // ends.
        var effectiveFromDate = (fromDate ?? effectiveToDate.AddDays(-180)).Date;

        // The thresholds default to 30, 60 and 90 and are kept in ascending order, and the at-risk
        // threshold is at least 1.
        var effectiveAtRiskAfterDays = Math.Max(1, atRiskAfterDays ?? 30);
        // Each threshold is raised to the one before it. For example, 45, null and 50 become 45,
        // 60 and 60.
        var effectiveChurnRiskAfterDays = Math.Max(effectiveAtRiskAfterDays, churnRiskAfterDays ?? 60);
        // Ties are allowed, so the dormant threshold can equal the churn threshold but never falls
        // below it.
        var effectiveDormantAfterDays = Math.Max(effectiveChurnRiskAfterDays, dormantAfterDays ?? 90);

        return _salesDataService.GetDormantChurnRiskCustomersAsync(
            effectiveFromDate,
            effectiveToDate,
            effectiveAtRiskAfterDays,
            effectiveChurnRiskAfterDays,
            effectiveDormantAfterDays,
            cancellationToken);
    }
}
