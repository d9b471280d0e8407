/*
 * Returns the low-stock report; it takes no date range or filters.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface ILowStockReportService
{
    Task<LowStockReportResponse> GetReportAsync(CancellationToken cancellationToken);
}
