/*
 * Gathers the sales, purchase, party, product, stock, customer, order, analytics and dashboard
 * queries behind one interface. Each date parameter here is a non-nullable DateTime. The narrower
 * service interfaces in this namespace take nullable dates for the same response types, so a
 * missing bound has to be settled before a call reaches this interface. List methods page with
 * limit and offset and accept a null search for no text filter. Detail methods are keyed by an
 * invoice number string or by an integer party or product code.
 */
using PmsAdvanceOnline.Contracts.Party;
using PmsAdvanceOnline.Contracts.Product;
using PmsAdvanceOnline.Contracts.Purchase;
using PmsAdvanceOnline.Contracts.Reports;
using PmsAdvanceOnline.Contracts.Sales;

namespace PmsAdvanceOnline.Application.Abstractions;

public interface ISalesDataService
{
    /// <summary>
    /// Has the same response type as ISalesService.GetSummaryAsync, but both dates must be supplied
    /// here.
    /// </summary>
    Task<SalesSummaryResponse> GetSummaryAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    /// <summary>
    /// Pages invoices within the date window; limit and offset set the page, and a null search
    /// applies no text filter.
    /// </summary>
    Task<IReadOnlyList<InvoiceListItemResponse>> GetInvoicesAsync(
        DateTime fromDate,
        DateTime toDate,
        int limit,
        int offset,
        string? search,
        CancellationToken cancellationToken);

    /// <summary>
    /// Matches IPurchaseService.GetRegisterAsync in parameter order and result type; the only
    /// difference is that both dates are required here.
    /// </summary>
    Task<IReadOnlyList<PurchaseListItemResponse>> GetPurchasesAsync(
        DateTime fromDate,
        DateTime toDate,
        int limit,
        int offset,
        string? search,
        CancellationToken cancellationToken);

    /// <summary>
    /// Purchase detail is keyed by the invoice number string alone, with no date involved.
    /// </summary>
    Task<PurchaseDetailResponse> GetPurchaseDetailAsync(
        string invoiceNo,
        CancellationToken cancellationToken);

    /// <summary>
    /// Returns the print form of a sales invoice, looked up by its number.
    /// </summary>
    Task<InvoicePrintResponse> GetInvoicePrintAsync(
        string invoiceNo,
        CancellationToken cancellationToken);

    /// <summary>
    /// Party listing has no date window; only paging and the optional search narrow it.
    /// </summary>
    Task<IReadOnlyList<PartyListItemResponse>> GetPartiesAsync(
        int limit,
        int offset,
        string? search,
        CancellationToken cancellationToken);

    Task<PartyDetailResponse> GetPartyDetailAsync(int partyCode, CancellationToken cancellationToken);

    /// <summary>
    /// This list and the next three product lists share one signature. The stock view is chosen by
    /// which method is called, not by an argument, so a new view means a new method.
    /// </summary>
    Task<IReadOnlyList<ProductListItemResponse>> GetProductsAsync(
        int limit,
        int offset,
        string? search,
        CancellationToken cancellationToken);

    Task<IReadOnlyList<ProductListItemResponse>> GetLowStockProductsAsync(
        int limit,
        int offset,
        string? search,
        CancellationToken cancellationToken);

    Task<IReadOnlyList<ProductListItemResponse>> GetOutOfStockProductsAsync(
        int limit,
        int offset,
        string? search,
        CancellationToken cancellationToken);

    Task<IReadOnlyList<ProductListItemResponse>> GetStockAlertProductsAsync(
        int limit,
        int offset,
        string? search,
        CancellationToken cancellationToken);

    /// <summary>
    /// Looks up a single product by its integer code.
    /// </summary>
    Task<ProductDetailResponse> GetProductDetailAsync(int productCode, CancellationToken cancellationToken);

    /// <summary>
    /// The stock summary and the three stock reports below take no dates, and neither do their
    /// report interfaces.
    /// </summary>
    Task<StockSummaryResponse> GetStockSummaryAsync(CancellationToken cancellationToken);

    Task<LowStockReportResponse> GetLowStockReportAsync(CancellationToken cancellationToken);

    Task<OutOfStockReportResponse> GetOutOfStockReportAsync(CancellationToken cancellationToken);

    Task<StockAlertReportResponse> GetStockAlertReportAsync(CancellationToken cancellationToken);

    /// <summary>
    /// From here through GetCustomerActivityReportAsync, each report takes only a from/to window.
    /// </summary>
    Task<TopProductsSlowMoversResponse> GetTopProductsSlowMoversReportAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<UniqueProductsPurchasedCountResponse> GetUniqueProductsPurchasedCountAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<ProductTypeWisePurchaseSummaryResponse> GetProductTypeWisePurchaseSummaryAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<CategoryWiseSalesResponse> GetCategoryWiseSalesAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<BrandWiseSalesResponse> GetBrandWiseSalesAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<CategoryWisePurchaseShareResponse> GetCategoryWisePurchaseShareAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<BrandWisePurchaseMixResponse> GetBrandWisePurchaseMixAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<RepeatVsNewProductPurchaseRatioResponse> GetRepeatVsNewProductPurchaseRatioAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<AverageOrderSizeResponse> GetAverageOrderSizeAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<PurchaseFrequencyReportResponse> GetPurchaseFrequencyReportAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<MonthOnMonthPurchaseTrendResponse> GetMonthOnMonthPurchaseTrendAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<TopCustomersByProductVarietyResponse> GetTopCustomersByProductVarietyAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<LimitedRangeCustomerListResponse> GetLimitedRangeCustomerListAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<CustomerProductInteractionMatrixResponse> GetCustomerProductInteractionMatrixAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<LowMarginProductDependenceResponse> GetLowMarginProductDependenceAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<HighMarginProductBuyerGroupResponse> GetHighMarginProductBuyerGroupAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<HighValueVsHighVolumeCustomersResponse> GetHighValueVsHighVolumeCustomersAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<HighLowMarginProductUsageResponse> GetHighLowMarginProductUsageAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<SchemeDiscountDependencyResponse> GetSchemeDiscountDependencyAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<FrequentlyBoughtTogetherItemsResponse> GetFrequentlyBoughtTogetherItemsAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<ProductTypeDemandReportResponse> GetProductTypeDemandReportAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<CategoryContributionReportResponse> GetCategoryContributionReportAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<BrandPenetrationReportResponse> GetBrandPenetrationReportAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<CustomerProductAdoptionCountResponse> GetCustomerProductAdoptionCountAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<CustomerCoverageByProductTypeResponse> GetCustomerCoverageByProductTypeAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<RegionWiseProductDemandResponse> GetRegionWiseProductDemandAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<CustomerWiseSalesResponse> GetCustomerWiseSalesReportAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<CustomerActivityReportResponse> GetCustomerActivityReportAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    /// <summary>
    /// Takes an end date and a day threshold, with no start date, unlike the reports above.
    /// IDormantCustomersListReportService accepts both values as nullable, so a caller coming from
    /// there must supply concrete values.
    /// </summary>
    Task<DormantCustomersListResponse> GetDormantCustomersListAsync(
        DateTime toDate,
        int dormantAfterDays,
        CancellationToken cancellationToken);

    /// <summary>
    /// Takes no dates or thresholds, only the cancellation token.
    /// </summary>
    Task<OutstandingOverLimitCustomersResponse> GetOutstandingOverLimitCustomersAsync(
        CancellationToken cancellationToken);

    /// <summary>
    /// newWithinDays and dormantAfterDays are adjacent int parameters, so swapped arguments still
    /// compile without any warning. Passing them by name keeps each value in its correct place.
    /// </summary>
    Task<ActiveNewDormantCustomersResponse> GetActiveNewDormantCustomersAsync(
        DateTime fromDate,
        DateTime toDate,
        int newWithinDays,
        int dormantAfterDays,
        CancellationToken cancellationToken);

    /// <summary>
    /// Takes three int day thresholds in a row: atRisk, churnRisk, dormant. The compiler cannot
    /// catch a reordering, so named arguments keep each threshold in its own slot.
    /// </summary>
    Task<DormantChurnRiskCustomersResponse> GetDormantChurnRiskCustomersAsync(
        DateTime fromDate,
        DateTime toDate,
        int atRiskAfterDays,
        int churnRiskAfterDays,
        int dormantAfterDays,
        CancellationToken cancellationToken);

    /// <summary>
    /// Customer classification and the behaviour matrix below take no date range.
    /// </summary>
    Task<CustomerTypeClassificationResponse> GetCustomerTypeClassificationAsync(
        CancellationToken cancellationToken);

    Task<PurchaseBehaviourMatrixResponse> GetPurchaseBehaviourMatrixAsync(
        CancellationToken cancellationToken);

    Task<UnpurchasedProductOpportunitiesResponse> GetUnpurchasedProductOpportunitiesAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    /// <summary>
    /// Scoped to one party by partyCode. The result type is non-nullable here, while
    /// ITopPurchasedSkusReportService declares a nullable result for the same report.
    /// </summary>
    Task<TopPurchasedSkusResponse> GetTopPurchasedSkusAsync(
        int partyCode,
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    /// <summary>
    /// This file has no using directive for Contracts.Analytics. The partial name resolves through
    /// the enclosing PmsAdvanceOnline namespace to PmsAdvanceOnline.Contracts.Analytics, and the
    /// dashboard and order types below resolve the same way.
    /// </summary>
    Task<Contracts.Analytics.AnalyticsOverviewResponse> GetAnalyticsOverviewAsync(
        CancellationToken cancellationToken);

    Task<Contracts.Dashboard.DashboardOverviewResponse> GetDashboardOverviewAsync(
        CancellationToken cancellationToken);

    /// <summary>
    /// The overview and pending orders methods share response types with IOrderReportService, which
    /// takes nullable dates instead.
    /// </summary>
    Task<Contracts.Orders.WebOrderOverviewResponse> GetWebOrderOverviewAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<Contracts.Orders.PendingOrdersReportResponse> GetPendingOrdersReportAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);

    Task<Contracts.Orders.AverageOrderValueResponse> GetAverageOrderValueAsync(
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken);
}
