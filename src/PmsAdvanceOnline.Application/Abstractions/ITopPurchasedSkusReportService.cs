/*
 * Returns one party's top purchased SKUs over an optional date range; the declared result is
 * nullable, so callers must handle a missing report.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface ITopPurchasedSkusReportService
{
    Task<TopPurchasedSkusResponse?> GetReportAsync(
        int partyCode,
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
