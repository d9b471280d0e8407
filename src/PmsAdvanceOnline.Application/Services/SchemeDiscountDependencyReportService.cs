/*
 * Fills in a default window for the scheme discount dependency report and passes it to the sales
 * data service.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class SchemeDiscountDependencyReportService : ISchemeDiscountDependencyReportService
{
    private readonly ISalesDataService _salesDataService;

    public SchemeDiscountDependencyReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    public Task<SchemeDiscountDependencyResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken)
    {
        var to = (toDate ?? DateTime.Today).Date;
        // With no fromDate, the start is 29 days before the end, which gives 30 days counting both
        // ends; an end on the 30th gives a start on the 1st. Both dates are cut to midnight, and
        // reversed dates pass through.
        var from = (fromDate ?? to.AddDays(-29)).Date;
        return _salesDataService.GetSchemeDiscountDependencyAsync(from, to, cancellationToken);
    }
}
