/*
 * Fills in a missing date range and passes it to the sales data service, which builds the customer
 * coverage by product type report.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class CustomerCoverageByProductTypeReportService : ICustomerCoverageByProductTypeReportService
{
    private readonly ISalesDataService _salesDataService;

    public CustomerCoverageByProductTypeReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<CustomerCoverageByProductTypeResponse> GetReportAsync(DateTime? fromDate, DateTime? toDate, CancellationToken cancellationToken)
    {
        // Both ends are cut to midnight, so any time of day in a supplied value is dropped.
        var effectiveToDate = (toDate ?? DateTime.Today).Date;
        // With no fromDate the range covers 90 days counting both ends: the end day and the 89
        // days before it.
        var effectiveFromDate = (fromDate ?? effectiveToDate.AddDays(-89)).Date;

        return _salesDataService.GetCustomerCoverageByProductTypeAsync(effectiveFromDate, effectiveToDate, cancellationToken);
    }
}
