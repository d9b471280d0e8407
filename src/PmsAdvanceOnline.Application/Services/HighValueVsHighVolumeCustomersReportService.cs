/*
 * Fills in a missing date range and passes it to the sales data service, which builds the high
 * value versus high volume customers report.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class HighValueVsHighVolumeCustomersReportService : IHighValueVsHighVolumeCustomersReportService
{
    private readonly ISalesDataService _salesDataService;

    public HighValueVsHighVolumeCustomersReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<HighValueVsHighVolumeCustomersResponse> GetReportAsync(DateTime? fromDate, DateTime? toDate, CancellationToken cancellationToken)
    {
        // Both ends are cut to midnight, so any time of day in a supplied value is dropped.
        var effectiveToDate = (toDate ?? DateTime.Today).Date;
        // With no fromDate the range covers 30 days counting both ends: the end day and the 29
        // days before it.
        var effectiveFromDate = (fromDate ?? effectiveToDate.AddDays(-29)).Date;

        return _salesDataService.GetHighValueVsHighVolumeCustomersAsync(effectiveFromDate, effectiveToDate, cancellationToken);
    }
}
