/*
 * Returns the stock summary; it takes no dates or filters.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IStockSummaryReportService
{
    Task<StockSummaryResponse> GetReportAsync(CancellationToken cancellationToken);
}
