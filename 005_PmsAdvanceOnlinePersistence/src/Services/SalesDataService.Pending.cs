using PmsAdvanceOnline.Contracts.Party;
using PmsAdvanceOnline.Contracts.Product;
using PmsAdvanceOnline.Contracts.Purchase;
using PmsAdvanceOnline.Contracts.Reports;
using PmsAdvanceOnline.Contracts.Sales;

namespace PmsAdvanceOnline.Persistence.Services;

// Interface members that no piece implements yet; each line goes when its report is written.
public partial class SalesDataService
{
    public Task<SalesSummaryResponse> GetSummaryAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<IReadOnlyList<PurchaseListItemResponse>> GetPurchasesAsync(DateTime fromDate, DateTime toDate, int limit, int offset, string? search, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<IReadOnlyList<ProductListItemResponse>> GetProductsAsync(int limit, int offset, string? search, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<IReadOnlyList<ProductListItemResponse>> GetLowStockProductsAsync(int limit, int offset, string? search, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<IReadOnlyList<ProductListItemResponse>> GetOutOfStockProductsAsync(int limit, int offset, string? search, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<IReadOnlyList<ProductListItemResponse>> GetStockAlertProductsAsync(int limit, int offset, string? search, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<StockSummaryResponse> GetStockSummaryAsync(CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<LowStockReportResponse> GetLowStockReportAsync(CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<OutOfStockReportResponse> GetOutOfStockReportAsync(CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<StockAlertReportResponse> GetStockAlertReportAsync(CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<UniqueProductsPurchasedCountResponse> GetUniqueProductsPurchasedCountAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<CategoryWiseSalesResponse> GetCategoryWiseSalesAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<BrandWiseSalesResponse> GetBrandWiseSalesAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<CategoryWisePurchaseShareResponse> GetCategoryWisePurchaseShareAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<BrandWisePurchaseMixResponse> GetBrandWisePurchaseMixAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<RepeatVsNewProductPurchaseRatioResponse> GetRepeatVsNewProductPurchaseRatioAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<AverageOrderSizeResponse> GetAverageOrderSizeAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<TopCustomersByProductVarietyResponse> GetTopCustomersByProductVarietyAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<SchemeDiscountDependencyResponse> GetSchemeDiscountDependencyAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<CategoryContributionReportResponse> GetCategoryContributionReportAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<BrandPenetrationReportResponse> GetBrandPenetrationReportAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<RegionWiseProductDemandResponse> GetRegionWiseProductDemandAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<CustomerWiseSalesResponse> GetCustomerWiseSalesReportAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<DormantCustomersListResponse> GetDormantCustomersListAsync(DateTime toDate, int dormantAfterDays, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<OutstandingOverLimitCustomersResponse> GetOutstandingOverLimitCustomersAsync(CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<ActiveNewDormantCustomersResponse> GetActiveNewDormantCustomersAsync(DateTime fromDate, DateTime toDate, int newWithinDays, int dormantAfterDays, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<DormantChurnRiskCustomersResponse> GetDormantChurnRiskCustomersAsync(DateTime fromDate, DateTime toDate, int atRiskAfterDays, int churnRiskAfterDays, int dormantAfterDays, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<CustomerTypeClassificationResponse> GetCustomerTypeClassificationAsync(CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<PurchaseBehaviourMatrixResponse> GetPurchaseBehaviourMatrixAsync(CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<UnpurchasedProductOpportunitiesResponse> GetUnpurchasedProductOpportunitiesAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<TopPurchasedSkusResponse> GetTopPurchasedSkusAsync(int partyCode, DateTime fromDate, DateTime toDate, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<PmsAdvanceOnline.Contracts.Dashboard.DashboardOverviewResponse> GetDashboardOverviewAsync(CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<PmsAdvanceOnline.Contracts.Orders.WebOrderOverviewResponse> GetWebOrderOverviewAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<PmsAdvanceOnline.Contracts.Orders.PendingOrdersReportResponse> GetPendingOrdersReportAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken) => throw new NotImplementedException();
    public Task<PmsAdvanceOnline.Contracts.Orders.AverageOrderValueResponse> GetAverageOrderValueAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken) => throw new NotImplementedException();
}
