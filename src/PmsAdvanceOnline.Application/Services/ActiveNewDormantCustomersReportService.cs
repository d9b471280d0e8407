/*
 * Fills in defaults for the active, new and dormant customers report and passes the normalized
 * window and day thresholds to the sales data service.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class ActiveNewDormantCustomersReportService : IActiveNewDormantCustomersReportService
{
    private readonly ISalesDataService _salesDataService;

    public ActiveNewDormantCustomersReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<ActiveNewDormantCustomersResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int? newWithinDays,
        int? dormantAfterDays,
        CancellationToken cancellationToken)
    {
        var to = (toDate ?? DateTime.Today).Date;
        // Without fromDate the window is 180 days counting both ends, ending on to. .Date drops
        // any time of day from both bounds.
        var from = (fromDate ?? to.AddDays(-179)).Date;
        // A null threshold becomes 30 days here and 90 days for dormancy; zero or negative values
        // are raised to 1.
        var newDays = Math.Max(1, newWithinDays ?? 30);
        var dormantDays = Math.Max(1, dormantAfterDays ?? 90);

        return _salesDataService.GetActiveNewDormantCustomersAsync(
            from,
            to,
            newDays,
            dormantDays,
            cancellationToken);
    }
}
