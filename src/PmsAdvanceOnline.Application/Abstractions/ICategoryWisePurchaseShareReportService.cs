/*
 * Declares an asynchronous category-wise purchase share report over an optional from and to date.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface ICategoryWisePurchaseShareReportService
{
    Task<CategoryWisePurchaseShareResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
