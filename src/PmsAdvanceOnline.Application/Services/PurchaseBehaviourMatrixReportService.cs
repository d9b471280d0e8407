/*
 * Forwards the purchase behaviour matrix request to the sales data service with no date range or
 * argument checks.
 */
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Services;

public class PurchaseBehaviourMatrixReportService : IPurchaseBehaviourMatrixReportService
{
    private readonly ISalesDataService _salesDataService;

    public PurchaseBehaviourMatrixReportService(ISalesDataService salesDataService)
    {
        _salesDataService = salesDataService;
    }

    /// <summary>
    /// The data service's task is returned unawaited, so any failure surfaces only when the caller
    /// awaits it.
    /// </summary>
    public Task<PurchaseBehaviourMatrixResponse> GetReportAsync(CancellationToken cancellationToken)
    {
        return _salesDataService.GetPurchaseBehaviourMatrixAsync(cancellationToken);
    }
}
