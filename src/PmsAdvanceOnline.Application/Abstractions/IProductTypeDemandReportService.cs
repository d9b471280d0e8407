/*
 * Returns the product-type demand report for a date range in which either bound may be null.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IProductTypeDemandReportService
{
    Task<ProductTypeDemandReportResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
