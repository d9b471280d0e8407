/*
 * Returns the out-of-stock report; no date range or filter is passed.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IOutOfStockReportService
{
    Task<OutOfStockReportResponse> GetReportAsync(CancellationToken cancellationToken);
}
