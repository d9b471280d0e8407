/*
 * Returns the top customers by product variety for a from/to date range where either bound may be
 * null.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface ITopCustomersByProductVarietyReportService
{
    Task<TopCustomersByProductVarietyResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
