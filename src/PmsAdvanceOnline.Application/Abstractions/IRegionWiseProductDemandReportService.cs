/*
 * Returns the region-wise product demand report over a date range in which either bound may be
 * null.
 */
using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IRegionWiseProductDemandReportService
{
    Task<RegionWiseProductDemandResponse> GetReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken);
}
