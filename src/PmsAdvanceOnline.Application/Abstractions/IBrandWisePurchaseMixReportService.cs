/*
 * Declares an asynchronous brand-wise purchase mix report over an optional from and to date.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IBrandWisePurchaseMixReportService
{
    Task<BrandWisePurchaseMixResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
