/*
 * Returns the stock alert report; it takes no dates or filters.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IStockAlertReportService
{
    Task<StockAlertReportResponse> GetReportAsync(CancellationToken cancellationToken);
}
