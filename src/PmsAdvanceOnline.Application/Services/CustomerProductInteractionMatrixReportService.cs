/*
 * Fills in a missing date range and passes it to the sales data service, which builds the customer
 * product interaction matrix report.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class CustomerProductInteractionMatrixReportService : ICustomerProductInteractionMatrixReportService
{
    private readonly ISalesDataService _salesDataService;

    public CustomerProductInteractionMatrixReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<CustomerProductInteractionMatrixResponse> GetReportAsync(DateTime? fromDate, DateTime? toDate, CancellationToken cancellationToken)
    {
        // Both ends are cut to midnight, so any time of day in a supplied value is dropped.
        var effectiveToDate = (toDate ?? DateTime.Today).Date;
        // With no fromDate the range covers 90 days counting both ends: the end day and the 89
        // days before it.
        var effectiveFromDate = (fromDate ?? effectiveToDate.AddDays(-89)).Date;

        return _salesDataService.GetCustomerProductInteractionMatrixAsync(effectiveFromDate, effectiveToDate, cancellationToken);
    }
}
