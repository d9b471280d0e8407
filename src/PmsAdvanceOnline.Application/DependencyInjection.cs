/*
 * Registers the application layer's service implementations with the Microsoft
 * dependency-injection container, pairing each interface with the class built when that interface
 * is requested. Every registration uses the scoped lifetime, so within one scope (one web request
 * in ASP.NET Core) all consumers of an interface share a single instance, and the next scope gets
 * a fresh one. Startup code calls AddApplication once, before the service provider is built;
 * registrations added after the provider is built do not reach that provider.
 */
using Microsoft.Extensions.DependencyInjection;
using PmsAdvanceOnline.Application.Abstractions;
using PmsAdvanceOnline.Application.Services;

namespace PmsAdvanceOnline.Application;

public static class DependencyInjection
{
    /// <summary>
    /// Extension method on IServiceCollection that returns the same collection it was given, so
    /// startup code can chain further Add calls. If another registration for one of these
    /// interfaces is added later, resolving a single instance picks the last one added, while
    /// resolving IEnumerable of that interface yields both.
    /// </summary>
    public static IServiceCollection AddApplication(this IServiceCollection services)
    {
        // The constructor dependencies of these classes, such as the tenant context accessor,
        // password verifier, token service and refresh token store that AuthService takes, must
        // also be registered with this container, or resolving the service throws.
        services.AddScoped<ILaunchService, LaunchService>();
        services.AddScoped<IAuthService, AuthService>();
        services.AddScoped<ISalesService, SalesService>();
        services.AddScoped<IOrderReportService, OrderReportService>();
        // The report services are independent of one another, so the order of these lines does not
        // change which class is resolved for an interface.
        services.AddScoped<IActiveNewDormantCustomersReportService, ActiveNewDormantCustomersReportService>();
        services.AddScoped<IDormantCustomersListReportService, DormantCustomersListReportService>();
        services.AddScoped<IDormantChurnRiskCustomersReportService, DormantChurnRiskCustomersReportService>();
        services.AddScoped<ICustomerTypeClassificationReportService, CustomerTypeClassificationReportService>();
        services.AddScoped<IPurchaseBehaviourMatrixReportService, PurchaseBehaviourMatrixReportService>();
        services.AddScoped<IUnpurchasedProductOpportunitiesReportService, UnpurchasedProductOpportunitiesReportService>();
        services.AddScoped<IAverageOrderValueReportService, AverageOrderValueReportService>();
        services.AddScoped<IStockSummaryReportService, StockSummaryReportService>();
        services.AddScoped<ILowStockReportService, LowStockReportService>();
        services.AddScoped<IStockAlertReportService, StockAlertReportService>();
        services.AddScoped<IOutOfStockReportService, OutOfStockReportService>();
        services.AddScoped<ITopProductsSlowMoversReportService, TopProductsSlowMoversReportService>();
        services.AddScoped<IUniqueProductsPurchasedCountReportService, UniqueProductsPurchasedCountReportService>();
        services.AddScoped<IProductTypeWisePurchaseSummaryReportService, ProductTypeWisePurchaseSummaryReportService>();
        services.AddScoped<ICategoryWiseSalesReportService, CategoryWiseSalesReportService>();
        services.AddScoped<IBrandWiseSalesReportService, BrandWiseSalesReportService>();
        services.AddScoped<ICategoryWisePurchaseShareReportService, CategoryWisePurchaseShareReportService>();
        services.AddScoped<IBrandWisePurchaseMixReportService, BrandWisePurchaseMixReportService>();
        services.AddScoped<IRepeatVsNewProductPurchaseRatioReportService, RepeatVsNewProductPurchaseRatioReportService>();
        services.AddScoped<IAverageOrderSizeReportService, AverageOrderSizeReportService>();
        services.AddScoped<IPurchaseFrequencyReportService, PurchaseFrequencyReportService>();
        services.AddScoped<IMonthOnMonthPurchaseTrendReportService, MonthOnMonthPurchaseTrendReportService>();
        services.AddScoped<ITopCustomersByProductVarietyReportService, TopCustomersByProductVarietyReportService>();
        services.AddScoped<ILimitedRangeCustomerListReportService, LimitedRangeCustomerListReportService>();
        services.AddScoped<ICustomerProductInteractionMatrixReportService, CustomerProductInteractionMatrixReportService>();
        services.AddScoped<ILowMarginProductDependenceReportService, LowMarginProductDependenceReportService>();
        services.AddScoped<IHighMarginProductBuyerGroupReportService, HighMarginProductBuyerGroupReportService>();
        services.AddScoped<IHighValueVsHighVolumeCustomersReportService, HighValueVsHighVolumeCustomersReportService>();
        services.AddScoped<IHighLowMarginProductUsageReportService, HighLowMarginProductUsageReportService>();
        services.AddScoped<ISchemeDiscountDependencyReportService, SchemeDiscountDependencyReportService>();
        services.AddScoped<IFrequentlyBoughtTogetherItemsReportService, FrequentlyBoughtTogetherItemsReportService>();
        services.AddScoped<IProductTypeDemandReportService, ProductTypeDemandReportService>();
        services.AddScoped<ICategoryContributionReportService, CategoryContributionReportService>();
        services.AddScoped<IBrandPenetrationReportService, BrandPenetrationReportService>();
        services.AddScoped<ICustomerProductAdoptionCountReportService, CustomerProductAdoptionCountReportService>();
        services.AddScoped<ICustomerCoverageByProductTypeReportService, CustomerCoverageByProductTypeReportService>();
        services.AddScoped<IRegionWiseProductDemandReportService, RegionWiseProductDemandReportService>();
        services.AddScoped<ITopPurchasedSkusReportService, TopPurchasedSkusReportService>();
        services.AddScoped<ICustomerWiseSalesReportService, CustomerWiseSalesReportService>();
        services.AddScoped<ICustomerActivityReportService, CustomerActivityReportService>();
        services.AddScoped<IOutstandingOverLimitCustomersReportService, OutstandingOverLimitCustomersReportService>();
        // The purchase, party, product, analytics and dashboard services are also scoped. A scoped
        // service resolved from the root provider instead of from a scope lives as long as the
        // provider.
        services.AddScoped<IPurchaseService, PurchaseService>();
        services.AddScoped<IPartyService, PartyService>();
        services.AddScoped<IProductService, ProductService>();
        services.AddScoped<IAnalyticsService, AnalyticsService>();
        services.AddScoped<IDashboardService, DashboardService>();

        return services;
    }
}
