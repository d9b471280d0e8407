/*
 * Returns the product-type-wise purchase summary for a from/to date range whose bounds are both
 * optional.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IProductTypeWisePurchaseSummaryReportService
{
    Task<ProductTypeWisePurchaseSummaryResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
