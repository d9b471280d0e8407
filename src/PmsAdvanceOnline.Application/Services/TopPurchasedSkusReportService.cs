/*
 * Produces a per-party top purchased SKUs report over a date window, returning null for invalid
 * party codes.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class TopPurchasedSkusReportService : ITopPurchasedSkusReportService
{
    private readonly ISalesDataService _salesDataService;

    public TopPurchasedSkusReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<TopPurchasedSkusResponse?> GetReportAsync(
        int partyCode,
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken)
    {
        // A party code of zero or below returns a completed task holding null, with no data call
        // and no exception, so callers must treat null as "no report" rather than as an error.
        if (partyCode <= 0)
        {
            return Task.FromResult<TopPurchasedSkusResponse?>(null);
        }

        var end = (toDate ?? DateTime.Today).Date;
        // With no fromDate, the start is 29 days before the end, which gives 30 days counting both
        // ends.
        var start = (fromDate ?? end.AddDays(-29)).Date;
        return _salesDataService.GetTopPurchasedSkusAsync(partyCode, start, end, cancellationToken);
    }
}
