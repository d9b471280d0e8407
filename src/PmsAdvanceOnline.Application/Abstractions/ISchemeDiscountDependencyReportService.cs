/*
 * Returns the scheme discount dependency report for a date range whose bounds are optional.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface ISchemeDiscountDependencyReportService
{
    Task<SchemeDiscountDependencyResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
