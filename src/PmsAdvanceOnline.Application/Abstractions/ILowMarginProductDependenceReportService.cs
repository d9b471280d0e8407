/*
 * Returns the low-margin product dependence report; the from and to dates may both be omitted.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface ILowMarginProductDependenceReportService
{
    Task<LowMarginProductDependenceResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
