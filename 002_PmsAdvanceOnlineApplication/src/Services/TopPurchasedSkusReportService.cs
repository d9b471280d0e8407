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

    /// <summary>
    /// A party code of zero or less is rejected here rather than sent to the data layer.
    /// </summary>
    public Task<TopPurchasedSkusResponse> GetReportAsync(
        int partyCode,
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken)
    {
        if (partyCode <= 0)
        {
            throw new InvalidOperationException("Valid party code is required.");
        }

        // Default window is 30 days inclusive: end minus 29 through end.
        var end = (toDate ?? DateTime.Today).Date;
        var start = (fromDate ?? end.AddDays(-29)).Date;
        return _salesDataService.GetTopPurchasedSkusAsync(partyCode, start, end, cancellationToken);
    }
}
