using PmsAdvanceOnline.Contracts.Reports;

namespace PmsAdvanceOnline.Persistence.Services;

/// <summary>
/// The interface members served by the bill reports. Those take a half-open range ending before
/// toDate; here toDate is the last day of the range, as in every other report, so the following
/// midnight is passed on.
/// </summary>
public partial class SalesDataService
{
    public Task<FrequentlyBoughtTogetherItemsResponse> GetFrequentlyBoughtTogetherItemsAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        var (fromDateValue, _, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);
        return GetFrequentlyBoughtTogetherItems(fromDateValue, toExclusiveDate, cancellationToken);
    }

    public Task<CustomerProductInteractionMatrixResponse> GetCustomerProductInteractionMatrixAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        var (fromDateValue, _, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);
        return GetCustomerProductInteractionMatrix(fromDateValue, toExclusiveDate, cancellationToken);
    }

    public Task<CustomerProductAdoptionCountResponse> GetCustomerProductAdoptionCountAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        var (fromDateValue, _, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);
        return GetCustomerProductAdoptionCount(fromDateValue, toExclusiveDate, cancellationToken);
    }

    public Task<CustomerCoverageByProductTypeResponse> GetCustomerCoverageByProductTypeAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken)
    {
        var (fromDateValue, _, toExclusiveDate) = NormalizeDateRange(fromDate, toDate);
        return GetCustomerCoverageByProductType(fromDateValue, toExclusiveDate, cancellationToken);
    }
}
