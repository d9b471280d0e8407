/*
 * Fills in a missing date range and forwards it to the sales data service, which builds the
 * customer activity report.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class CustomerActivityReportService : ICustomerActivityReportService
{
    private readonly ISalesDataService _salesDataService;

    public CustomerActivityReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<CustomerActivityReportResponse> GetReportAsync(DateTime? fromDate, DateTime? toDate, CancellationToken cancellationToken)
    {
        // Both ends are cut to midnight, so any time of day in a supplied value is dropped.
        var effectiveToDate = (toDate ?? DateTime.Today).Date;
        // With no fromDate the range covers 30 days counting both ends: the end day and the 29
        // days before it.
        var effectiveFromDate = (fromDate ?? effectiveToDate.AddDays(-29)).Date;

        return _salesDataService.GetCustomerActivityReportAsync(effectiveFromDate, effectiveToDate, cancellationToken);
    }
}
