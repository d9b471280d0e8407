/*
 * Returns the purchase behaviour matrix; unlike most reports here it takes no date range.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IPurchaseBehaviourMatrixReportService
{
    Task<PurchaseBehaviourMatrixResponse> GetReportAsync(CancellationToken cancellationToken);
}
