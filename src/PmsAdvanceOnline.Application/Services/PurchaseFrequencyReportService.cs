/*
 * Fills in a default window for the purchase frequency report and passes it to the sales data
 * service.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class PurchaseFrequencyReportService : IPurchaseFrequencyReportService
{
    private readonly ISalesDataService _salesDataService;

    public PurchaseFrequencyReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<PurchaseFrequencyReportResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var to = (toDate ?? DateTime.Today).Date;
        // With no fromDate, the start is 179 days before the end, which gives 180 days counting
        // both ends, the widest default among these report services. Both ends are cut to midnight
        // by .Date, and dates are not reordered.
        var from = (fromDate ?? to.AddDays(-179)).Date;
        return _salesDataService.GetPurchaseFrequencyReportAsync(from, to, cancellationToken);
    }
}
