/*
 * Pages through the purchase register within an optional date range and an optional search string,
 * and loads one purchase's detail by its invoice number string.
 */
using PmsAdvanceOnline.Contracts.Purchase;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface IPurchaseService
{
    Task<IReadOnlyList<PurchaseListItemResponse>> GetRegisterAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int limit,
        int offset,
        string? search,
        CancellationToken cancellationToken);

    Task<PurchaseDetailResponse> GetPurchaseDetailAsync(
        string invoiceNo,
        CancellationToken cancellationToken);
}
