/*
 * Passes a customer type classification request straight to the sales data service, with no
 * arguments apart from cancellation.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class CustomerTypeClassificationReportService : ICustomerTypeClassificationReportService
{
    private readonly ISalesDataService _salesDataService;

    public CustomerTypeClassificationReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    /// <summary>
    /// No date range is resolved here; only the cancellation token is forwarded, and the data
    /// service's task is returned as is.
    /// </summary>
    public Task<CustomerTypeClassificationResponse> GetReportAsync(CancellationToken cancellationToken)
    {
        return _salesDataService.GetCustomerTypeClassificationAsync(cancellationToken);
    }
}
