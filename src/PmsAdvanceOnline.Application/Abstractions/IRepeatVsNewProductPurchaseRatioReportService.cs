/*
 * Returns the repeat-versus-new product purchase ratio report over a from/to date range whose
 * bounds are optional.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IRepeatVsNewProductPurchaseRatioReportService
{
    Task<RepeatVsNewProductPurchaseRatioResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
