/*
 * Returns the unpurchased product opportunities report over a date range in which either bound may
 * be null.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IUnpurchasedProductOpportunitiesReportService
{
    Task<UnpurchasedProductOpportunitiesResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
