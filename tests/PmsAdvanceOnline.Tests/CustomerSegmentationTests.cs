using System.Text.Json;

namespace PmsAdvanceOnline.Tests;

/// <summary>
/// Customer segmentation reports, checked against a hand count of stubs/sql: customers 101 (S001
/// today 220 CASH, S003 -5d 80 CASH), 102 (S002 -2d 210 CREDIT, S005 -20d 200 CREDIT), 103 (S008
/// -1d 105 CASH, S004 -10d 400 CREDIT), 104 (S006 -45d 120, S007 -100d 40, both CASH), and from
/// 70-trends.sql 171 (T701 -400d 200000, T703 -398d 150000, CREDIT) and 172 (T702 -399d 1020 CASH);
/// credit limits from 60-segmentation.sql.
/// </summary>
public class CustomerSegmentationTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _factory;

    public CustomerSegmentationTests(ApiFactory factory)
    {
        _factory = factory;
    }

    private static string Range(int from, int to) => $"fromDate={ApiFactory.Day(from)}&toDate={ApiFactory.Day(to)}";

    private static Task<JsonElement> Get(HttpClient client, string path)
        => ApiFactory.GetJsonAsync(client, "/api/v1/customer-segmentation/" + path);

    private static int Int(JsonElement element, string property) => element.GetProperty(property).GetInt32();

    private static decimal Number(JsonElement element, string property) => element.GetProperty(property).GetDecimal();

    /// <summary>
    /// The customers array as "code:field:field…" strings, in the order returned.
    /// </summary>
    private static string[] Rows(JsonElement report, params string[] fields)
        => report.GetProperty("customers").EnumerateArray()
            .Select(x => string.Join(":", new[] { "customerCode" }.Concat(fields).Select(f => x.GetProperty(f).ToString())))
            .ToArray();

    private static void AssertEmpty(JsonElement report, params string[] counts)
    {
        Assert.All(counts, x => Assert.Equal(0, Int(report, x)));
        Assert.Empty(report.GetProperty("customers").EnumerateArray());
    }

    [Fact]
    public async Task Active_new_dormant_marks_first_purchases_and_silence_back_from_the_end_day()
    {
        var client = await _factory.SignInAsync();

        // New within 15 days: 101 (first -5d), 103 (first -10d); 102 first bought 20 days back, so
        // active; 104 last bought 45 days back, more than 30: dormant.
        var report = await Get(client, $"active-new-dormant-customers?newWithinDays=15&dormantAfterDays=30&{Range(-120, 0)}");
        Assert.Equal(new[] { 4, 1, 2, 1 }, new[] { "totalCustomers", "activeCustomers", "newCustomers", "dormantCustomers" }.Select(x => Int(report, x)));
        Assert.Equal(
            new[] { "101:New:0:2:300", "103:New:1:2:505", "102:Active:2:2:410", "104:Dormant:45:2:160" },
            Rows(report, "segment", "daysSinceLastPurchase", "orderCount", "revenue"));

        // In the last 30 days 102's first purchase is still the one 20 days back.
        var recent = await Get(client, $"active-new-dormant-customers?newWithinDays=15&dormantAfterDays=30&{Range(-30, 0)}");
        Assert.Equal(new[] { "101:New", "103:New", "102:Active" }, Rows(recent, "segment"));

        AssertEmpty(await Get(client, "active-new-dormant-customers?" + Range(-300, -200)), "totalCustomers", "newCustomers");
    }

    [Fact]
    public async Task Dormant_churn_risk_bands_customers_by_days_since_their_last_purchase()
    {
        var client = await _factory.SignInAsync();

        // As of 3 days ago: 101 last -5d (2 days), 103 -10d (7 > 5), 102 -20d (17 > 10), 104 -45d (42 > 30).
        var report = await Get(client, $"dormant-churn-risk-customers?atRiskAfterDays=5&churnRiskAfterDays=10&dormantAfterDays=30&{Range(-120, -3)}");
        Assert.Equal(new[] { 4, 1, 1, 1, 1 }, new[] { "totalCustomers", "activeCustomers", "atRiskCustomers", "churnRiskCustomers", "dormantCustomers" }.Select(x => Int(report, x)));
        Assert.Equal(new[] { "101:Active:2", "103:At Risk:7", "102:Churn Risk:17", "104:Dormant:42" }, Rows(report, "segment", "daysSinceLastPurchase"));

        // Thresholds 45, 20, 10 are raised to 45, 45, 45: 104 at 45 days is not past any of them.
        var clamped = await Get(client, $"dormant-churn-risk-customers?atRiskAfterDays=45&churnRiskAfterDays=20&dormantAfterDays=10&{Range(-120, 0)}");
        Assert.Equal(new[] { 45, 45, 45, 4 }, new[] { "atRiskAfterDays", "churnRiskAfterDays", "dormantAfterDays", "activeCustomers" }.Select(x => Int(clamped, x)));

        AssertEmpty(await Get(client, "dormant-churn-risk-customers?" + Range(-300, -200)), "totalCustomers", "dormantCustomers");
    }

    [Fact]
    public async Task Dormant_customers_list_counts_all_purchases_up_to_the_end_day()
    {
        var client = await _factory.SignInAsync();

        // As of 3 days ago, silent for more than 10 days: 172 (396), 171 (395), 104 (42), 102 (17,
        // only S005 200 before the end day); 101 and 103 bought 2 and 7 days before it.
        var report = await Get(client, $"dormant-customers-list?toDate={ApiFactory.Day(-3)}&dormantAfterDays=10");
        Assert.Equal(new[] { "172:396:1020", "171:395:350000", "104:42:160", "102:17:200" }, Rows(report, "daysSinceLastPurchase", "revenue"));
        Assert.Equal(4, Int(report, "dormantCustomers"));
        Assert.Equal(351380m, Number(report, "dormantRevenue"));

        // Defaults: today and 90 days, so 104 (45 days) is not dormant.
        var defaults = await Get(client, "dormant-customers-list");
        Assert.Equal(new[] { "172", "171" }, Rows(defaults));

        AssertEmpty(await Get(client, $"dormant-customers-list?toDate={ApiFactory.Day(-500)}"), "totalCustomers", "dormantCustomers");
    }

    [Fact]
    public async Task Customer_type_classification_reads_cash_and_credit_invoices()
    {
        var client = await _factory.SignInAsync();

        var report = await Get(client, "customer-type-classification");
        var rows = report.GetProperty("customers").EnumerateArray()
            .ToDictionary(x => Int(x, "customerCode"), x => $"{x.GetProperty("customerType")}:{x.GetProperty("cashOrders")}:{x.GetProperty("creditOrders")}:{x.GetProperty("revenue")}");
        Assert.Equal("Cash:2:0:300", rows[101]);
        Assert.Equal("Credit:0:2:410", rows[102]);
        Assert.Equal("Mixed:1:1:505", rows[103]);
        Assert.Equal("Cash:2:0:160", rows[104]);
        var types = report.GetProperty("types").EnumerateArray().ToList();
        Assert.Equal(new[] { "Cash", "Credit", "Mixed" }, types.Select(x => x.GetProperty("customerType").GetString()));
        Assert.Equal(Int(report, "totalCustomers"), types.Sum(x => Int(x, "customerCount")));
    }

    [Fact]
    public async Task Purchase_behaviour_matrix_splits_customers_at_the_averages()
    {
        var client = await _factory.SignInAsync();

        // Orders 2, 2, 2, 2, 2 (171), 1 (172): average 1.83. Revenue 300 + 410 + 505 + 160 + 350000
        // + 1020 = 352395 over 6 = 58732.5: only 171 is at or above it.
        var report = await Get(client, "purchase-behaviour-matrix");
        Assert.Equal(1.83m, Number(report, "averageOrderCount"));
        Assert.Equal(58733m, Number(report, "averageRevenue"));
        Assert.Equal(
            new[] { "171:High:High:175000", "172:Low:Low:1020", "103:High:Low:253", "102:High:Low:205", "101:High:Low:150", "104:High:Low:80" },
            Rows(report, "frequency", "value", "averageOrderValue"));
        Assert.Equal(
            new[] { "1:2:350000", "4:8:1375", "0:0:0", "1:1:1020" },
            report.GetProperty("cells").EnumerateArray().Select(x => $"{x.GetProperty("customerCount")}:{x.GetProperty("orderCount")}:{x.GetProperty("revenue")}"));
    }

    [Fact]
    public async Task High_value_vs_high_volume_lists_each_party_day_of_group_1_products()
    {
        var client = await _factory.SignInAsync();

        // Product 71 (the only GroupId 1 product, purchase rate 150): T703 750 x 200, T702 5 x 200
        // less 10% = 900, T701 1000 x 200; newest day first.
        var report = await ApiFactory.GetJsonAsync(client, "/api/v1/customer-segmentation/high-value-vs-high-volume-customers?" + Range(-401, -397));
        Assert.Equal(3, Int(report, "customerCount"));
        Assert.Equal(
            new[] { "171:750:150000:37500", "172:5:900:150", "171:1000:200000:50000" },
            report.GetProperty("items").EnumerateArray().Select(x => $"{x.GetProperty("numberOfCustomer")}:{x.GetProperty("qty")}:{x.GetProperty("total")}:{x.GetProperty("profit")}"));

        var empty = await ApiFactory.GetJsonAsync(client, "/api/v1/customer-segmentation/high-value-vs-high-volume-customers?" + Range(-300, -200));
        Assert.Equal(0, Int(empty, "customerCount"));
        Assert.Empty(empty.GetProperty("items").EnumerateArray());
    }

    [Fact]
    public async Task Outstanding_over_limit_adds_credit_invoices_to_the_opening_balance()
    {
        var client = await _factory.SignInAsync();

        // 102: 50 + 210 + 200 = 460 over 300; 101: 150 over 100; 103: 400 within 500; 104 has no limit.
        var report = await Get(client, "outstanding-over-limit-customers");
        Assert.Equal(new[] { "102:2:460:160", "101:0:150:50" }, Rows(report, "creditInvoiceCount", "outstanding", "overLimitAmount"));
        Assert.Equal(new[] { 3m, 2m, 610m, 210m }, new[] { "customersWithLimit", "overLimitCustomers", "totalOutstanding", "totalOverLimitAmount" }.Select(x => Number(report, x)));
    }
}
