/*
 * Produces the frequently-bought-together items report for a date range; either bound may be null
 * and left for the implementation to settle.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IFrequentlyBoughtTogetherItemsReportService
{
    Task<FrequentlyBoughtTogetherItemsResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
