/*
 * Checks the customer-trends, sales-intelligence and profitability reports against hand-counted
 * figures from the sample scripts. Three windows are measured from today: Month covers the last 30
 * days, Old runs from 400 to 398 days back, and Empty, from 300 to 200 days back, has no sales.
 * GetAsync signs in a new client for every call and joins the window onto the path with "?", or
 * with "&" when the path already has a query. Execute writes straight into the SQLite file that
 * the class fixture shares. The one test that uses it removes its rows in finally, so the other
 * tests see the original data.
 */
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace PmsAdvanceOnline.Tests;

/// <summary>
/// Customer trends, sales intelligence and profitability reports. Last 30 days of the sample:
/// S001 101 220, S002 102 210, S003 101 80, S004 103 400, S005 102 200, S008 103 105 (lines in
/// 20-sample.sql). About 400 days back (70-trends.sql): T701 171 200000, T702 172 1020, T703 171
/// 150000, all but one line of product 71, the only product of GroupId 1 (purchase rate 150).
/// </summary>
public class CustomerTrendsTests : IClassFixture<ApiFactory>
{
    /// <summary>
    /// These are static, so the dates are fixed once per test run; a run that crosses local
    /// midnight keeps the earlier day.
    /// </summary>
    private static readonly string Month = $"fromDate={ApiFactory.Day(-30)}&toDate={ApiFactory.Day(0)}";
    private static readonly string Old = $"fromDate={ApiFactory.Day(-400)}&toDate={ApiFactory.Day(-398)}";
    private static readonly string Empty = $"fromDate={ApiFactory.Day(-300)}&toDate={ApiFactory.Day(-200)}";

    private readonly ApiFactory _factory;

    public CustomerTrendsTests(ApiFactory factory)
    {
        _factory = factory;
    }

    private async Task<JsonElement> GetAsync(string path, string query)
    {
        var client = await _factory.SignInAsync();
        // For example, "top-purchased-skus?partyCode=103" already holds a "?", so the window is
        // appended after "&".
        return await ApiFactory.GetJsonAsync(client, $"/api/v1/{path}{(path.Contains('?') ? '&' : '?')}{query}");
    }

    private static decimal Number(JsonElement element, string name) => element.GetProperty(name).GetDecimal();

    /// <summary>
    /// Single throws when no row, or more than one row, has the key, so duplicate customers fail
    /// the test.
    /// </summary>
    private static JsonElement Row(JsonElement list, string key, int value)
        => list.EnumerateArray().Single(x => x.GetProperty(key).GetInt32() == value);

    [Fact]
    public async Task Repeat_vs_new_counts_a_product_bought_on_an_earlier_invoice_as_repeat()
    {
        var month = await GetAsync("customer-trends/repeat-vs-new-product-purchase-ratio", Month);
        // All 10 month lines are first purchases: 220 + 210 + 80 + 400 + 200 + 105 = 1215.
        Assert.Equal((10, 10, 0, 1215m), (month.GetProperty("totalPurchases").GetInt32(), month.GetProperty("newProductPurchases").GetInt32(), month.GetProperty("repeatProductPurchases").GetInt32(), Number(month, "newProductValue")));

        // From -399 days: T703 repeats T701, which lies before the range; T702's two lines are new.
        var old = await GetAsync("customer-trends/repeat-vs-new-product-purchase-ratio", $"fromDate={ApiFactory.Day(-399)}&toDate={ApiFactory.Day(-398)}");
        // There are 3 lines in the range and 1 is a repeat, so 1 / 3 gives 33.33 percent.
        Assert.Equal((2, 1, 33.33m), (old.GetProperty("newProductPurchases").GetInt32(), old.GetProperty("repeatProductPurchases").GetInt32(), Number(old, "repeatPurchasePercent")));
        var metro = Row(old.GetProperty("customers"), "customerCode", 171);
        // Customer 171's only purchase in the range is the repeat T703, so all 150000 of its value
        // counts as repeat.
        Assert.Equal((150000m, 100m), (Number(metro, "repeatProductValue"), Number(metro, "repeatPurchasePercent")));
    }

    [Fact]
    public async Task Average_order_size_divides_value_quantity_and_lines_by_the_invoices()
    {
        var report = await GetAsync("customer-trends/average-order-size", Month);

        // The month has 6 invoices, value 1215, quantity 62 and 10 lines.
        Assert.Equal((6, 1215m, 62m, 10), (report.GetProperty("totalOrders").GetInt32(), Number(report, "totalValue"), Number(report, "totalQuantity"), report.GetProperty("totalLines").GetInt32()));
        // 1215 / 6 = 202.5 is reported as 203, 62 / 6 = 10.33 and 10 / 6 = 1.67.
        Assert.Equal((203m, 10.33m, 1.67m), (Number(report, "averageOrderValue"), Number(report, "averageOrderQuantity"), Number(report, "averageLinesPerOrder")));
        var green = report.GetProperty("customers")[0];
        // The first row is 103, the largest customer at 505: 505 / 2 = 252.5 is reported as 253,
        // and 26 / 2 = 13.
        Assert.Equal((103, 2, 253m, 13m), (green.GetProperty("customerCode").GetInt32(), green.GetProperty("orderCount").GetInt32(), Number(green, "averageOrderValue"), Number(green, "averageOrderQuantity")));
    }

    [Fact]
    public async Task Purchase_frequency_measures_the_days_between_each_customers_orders()
    {
        var report = await GetAsync("customer-trends/purchase-frequency-report", Month);

        // Gaps: 101 5 days, 102 18 days, 103 9 days.
        Assert.Equal((3, 6, 3), (report.GetProperty("totalCustomers").GetInt32(), report.GetProperty("totalOrders").GetInt32(), report.GetProperty("repeatOrderingCustomers").GetInt32()));
        // The average is (5 + 18 + 9) / 3 = 10.67, and the median of 5, 9, 18 is 9.
        Assert.Equal((10.67m, 9m), (Number(report, "averageDaysBetweenOrders"), Number(report, "medianDaysBetweenOrders")));
        // Customer 102 has a single gap, so its own average is that 18.
        Assert.Equal(18m, Number(Row(report.GetProperty("customerHighlights"), "customerCode", 102), "averageDaysBetweenOrders"));

        // Two invoices of 104 on one day add a repeat customer with no gap, which leaves the
        // average and median as they were.
        Execute("INSERT INTO [Sales] ([InvNo], [InvDate], [PCode], [Total]) VALUES ('S901', datetime('now', 'localtime', 'start of day', '-7 days', '+9 hours'), 104, 50), ('S902', datetime('now', 'localtime', 'start of day', '-7 days', '+15 hours'), 104, 60)");
        // finally removes the two rows even when an assertion fails, keeping the shared database
        // as the other tests expect it.
        try
        {
            var sameDay = await GetAsync("customer-trends/purchase-frequency-report", Month);
            // Customer 104 now has two orders, which makes 4 customers who all order again.
            Assert.Equal((4, 4), (sameDay.GetProperty("totalCustomers").GetInt32(), sameDay.GetProperty("repeatOrderingCustomers").GetInt32()));
            Assert.Equal((10.67m, 9m), (Number(sameDay, "averageDaysBetweenOrders"), Number(sameDay, "medianDaysBetweenOrders")));
        }
        finally
        {
            Execute("DELETE FROM [Sales] WHERE [InvNo] IN ('S901', 'S902')");
        }
    }

    /// <summary>
    /// A separate plain connection to the fixture's file; its writes are seen by the app's next
    /// query.
    /// </summary>
    private void Execute(string sql)
    {
        using var connection = new SqliteConnection($"Data Source={Path.Combine(_factory.Folder, ApiFactory.DatabaseName + ".db")}");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }

    [Fact]
    public async Task Purchase_frequency_lists_each_item_with_the_parties_that_bought_it()
    {
        // PB-704 (202: 4, -420d), PB-003 (201: 2, -40d), PB-002 (202: 3 and 4, -15d), PB-001 (201: 1, -3d).
        var report = await GetAsync("customer-trends/purchase-frequency-report", $"fromDate={ApiFactory.Day(-420)}&toDate={ApiFactory.Day(0)}");

        // Keyed by item name; ToDictionary throws if two products share a name.
        var products = report.GetProperty("products").EnumerateArray().ToDictionary(x => x.GetProperty("itemName").GetString()!);
        Assert.Equal((4, 5), (report.GetProperty("totalProducts").GetInt32(), report.GetProperty("totalTransactions").GetInt32()));
        // Each product's transactions add up to the report total of 5.
        Assert.Equal(5, products.Values.Sum(x => x.GetProperty("totalTransactions").GetInt32()));
        var vitaminC = products["Vitamin C 500mg"].GetProperty("customers").EnumerateArray().Single();
        Assert.Equal((202, "Sun Wholesale", 2), (vitaminC.GetProperty("partyId").GetInt32(), vitaminC.GetProperty("customerName").GetString(), vitaminC.GetProperty("totalPurchases").GetInt32()));
        // The two purchases lie 405 days apart, which is 420 - 15.
        Assert.Equal([405], vitaminC.GetProperty("daysBetweenPurchases").EnumerateArray().Select(x => x.GetInt32()));
        var paracetamol = products["Paracetamol 500mg"].GetProperty("customers").EnumerateArray().Single();
        // A party with a single purchase gets null, not an empty array, for its gaps.
        Assert.Equal((201, JsonValueKind.Null), (paracetamol.GetProperty("partyId").GetInt32(), paracetamol.GetProperty("daysBetweenPurchases").ValueKind));
    }

    [Fact]
    public async Task Month_on_month_trend_sums_the_purchases_of_each_month_of_the_range()
    {
        var report = await GetAsync("customer-trends/month-on-month-purchase-trend", $"fromDate={ApiFactory.Day(-45)}&toDate={ApiFactory.Day(0)}");

        // PB-001 1000 (-3d), PB-002 600 (-15d), PB-003 300 (-40d), by calendar month.
        var expected = new[] { (-3, 1000d), (-15, 600d), (-40, 300d) }
            .GroupBy(x => DateTime.Today.AddDays(x.Item1).ToString("yyyy-MM"))
            .OrderByDescending(x => x.Key)
            .Select(x => (x.Key, x.Sum(v => v.Item2)))
            .ToList();
        // Year and month are formatted as yyyy-MM so they compare with the expected keys.
        var actual = report.GetProperty("items").EnumerateArray()
            .Select(x => ($"{x.GetProperty("year").GetInt32():D4}-{x.GetProperty("month").GetInt32():D2}", x.GetProperty("amount").GetDouble()))
            .ToList();
        Assert.Equal(expected, actual);
    }

    [Fact]
    public async Task Customer_activity_merges_orders_with_platform_accounts()
    {
        var report = await GetAsync("customer-trends/customer-activity", Month);

        // 101 and 102 match accounts by phone; 103 has none; "New Online Buyer" has no orders.
        Assert.Equal((4, 3, 3, 2), (report.GetProperty("totalCustomers").GetInt32(), report.GetProperty("customersWithOrders").GetInt32(), report.GetProperty("customersWithPlatformAccount").GetInt32(), report.GetProperty("engagedCustomers").GetInt32()));
        var green = Row(report.GetProperty("customers"), "customerCode", 103);
        // Customer 103 has 2 orders totalling quantity 26 and revenue 505, and no matching
        // platform account.
        Assert.Equal((2, 26m, 505m, false), (green.GetProperty("orderCount").GetInt32(), Number(green, "quantity"), Number(green, "revenue"), green.GetProperty("hasPlatformAccount").GetBoolean()));
    }

    [Fact]
    public async Task Top_customers_by_product_variety_rank_distinct_products_then_value()
    {
        var report = await GetAsync("sales-intelligence/top-customers-by-product-variety", Month);

        // (4 + 3 + 3) / 3 products per customer = 3.33.
        Assert.Equal((3, 6, 3.33m), (report.GetProperty("totalCustomers").GetInt32(), report.GetProperty("totalProducts").GetInt32(), Number(report, "averageProductsPerCustomer")));
        var rows = report.GetProperty("customers").EnumerateArray()
            .Select(x => (x.GetProperty("rank").GetInt32(), x.GetProperty("customerCode").GetInt32(), x.GetProperty("productCount").GetInt32(), Number(x, "totalValue")))
            .ToList();
        // Customers 102 and 101 tie at 3 products, and 102 ranks higher on value, 410 against 300.
        Assert.Equal([(1, 103, 4, 505m), (2, 102, 3, 410m), (3, 101, 3, 300m)], rows);
    }

    [Fact]
    public async Task Limited_range_list_keeps_ledger_03_buyers_whose_sales_pass_300000()
    {
        var old = await GetAsync("sales-intelligence/limited-range-customer-list", Old);
        // Assert.Single fails unless exactly one customer is listed, and returns that customer.
        var customer = Assert.Single(old.GetProperty("customers").EnumerateArray());
        // 171's balance is 200000 + 150000 = 350000, above the 300000 threshold; 172's 1020 is
        // not.
        Assert.Equal(("Metro Hospital Supplies", 350000d, "DL-171"), (customer.GetProperty("party").GetString(), customer.GetProperty("balance").GetDouble(), customer.GetProperty("dlNo").GetString()));

        // From -399 days 171 has only T703 (150000) and 172 only T702 (1020): neither passes.
        var later = await GetAsync("sales-intelligence/limited-range-customer-list", $"fromDate={ApiFactory.Day(-399)}&toDate={ApiFactory.Day(-398)}");
        Assert.Empty(later.GetProperty("customers").EnumerateArray());
    }

    [Fact]
    public async Task Interaction_matrix_reads_the_bills_of_the_range()
    {
        var report = await GetAsync("sales-intelligence/customer-product-interaction-matrix", Month);

        // B-001, B-002 and B-005; B-003 (type A), B-004 (pass N) and the AMC line are left out.
        var rows = report.GetProperty("results").EnumerateArray()
            .Select(x => (x.GetProperty("customerName").GetString(), x.GetProperty("productName").GetString(), Number(x, "totalQuantity"), Number(x, "totalValue")))
            .OrderBy(x => x.Item1).ThenBy(x => x.Item2)
            .ToList();
        Assert.Equal(
            [
                ("Apex Medical Stores", "Cough Syrup 100ml", 1m, 50m), ("Apex Medical Stores", "Paracetamol 500mg", 2m, 24m),
                ("City Care Chemist", "Cough Syrup 100ml", 2m, 100m), ("City Care Chemist", "Vitamin C 500mg", 3m, 24m),
                ("Green Cross Pharmacy", "Paracetamol 500mg", 5m, 60m)
            ],
            rows);
    }

    [Fact]
    public async Task Customer_wise_sales_sum_each_customers_invoices()
    {
        var report = await GetAsync("sales-intelligence/customer-wise-sales", Month);

        // The month holds 3 customers, 6 invoices and 1215 in sales.
        Assert.Equal((3, 6, 1215m), (report.GetProperty("totalCustomers").GetInt32(), report.GetProperty("totalInvoices").GetInt32(), Number(report, "totalSales")));
        var first = report.GetProperty("customers")[0];
        // Customer 103's figures reconcile as 520 - 20 + 5 = 505, and its share is 505 / 1215 =
        // 41.56 percent.
        Assert.Equal((103, 520m, 20m, 5m, 505m, 41.56m), (first.GetProperty("customerCode").GetInt32(), Number(first, "gross"), Number(first, "cashDiscount"), Number(first, "tax"), Number(first, "salesValue"), Number(first, "sharePercent")));
    }

    [Fact]
    public async Task Top_purchased_skus_rank_one_partys_products_by_quantity_and_need_a_party()
    {
        var report = await GetAsync("sales-intelligence/top-purchased-skus?partyCode=103", Month);

        Assert.Equal(("Green Cross Pharmacy", 4, 26m, 505m), (report.GetProperty("partyName").GetString(), report.GetProperty("totalProducts").GetInt32(), Number(report, "totalQuantity"), Number(report, "totalValue")));
        var items = report.GetProperty("items").EnumerateArray().Select(x => (x.GetProperty("productCode").GetInt32(), Number(x, "quantity"), Number(x, "value"))).ToList();
        // Items run from highest quantity down, 20, 3, 2, 1, which sum to 26; the values 240 + 105
        // + 60 + 100 = 505.
        Assert.Equal([(1, 20m, 240m), (6, 3m, 105m), (2, 2m, 60m), (5, 1m, 100m)], items);
        var client = await _factory.SignInAsync();
        // partyCode 0 is refused with 400.
        Assert.Equal(System.Net.HttpStatusCode.BadRequest, (await client.GetAsync("/api/v1/sales-intelligence/top-purchased-skus?partyCode=0")).StatusCode);
    }

    [Fact]
    public async Task High_low_margin_usage_lists_the_group_1_lines_with_their_profit()
    {
        var report = await GetAsync("profitability/high-low-margin-product-usage", Old);

        // Profit = line total - quantity x 150: 50000 + 150 + 37500. T702's product 1 line is left out.
        Assert.Equal((1755d, 350900d, 87650d), (report.GetProperty("totalSalesQty").GetDouble(), report.GetProperty("totalSalesAmount").GetDouble(), report.GetProperty("totalSalesProfit").GetDouble()));
        var amounts = report.GetProperty("items").EnumerateArray().Select(x => (x.GetProperty("totalInvoiceAmount").GetDouble(), x.GetProperty("profitAmount").GetDouble())).ToList();
        Assert.Equal([(200000d, 50000d), (150000d, 37500d), (900d, 150d)], amounts);
    }

    [Fact]
    public async Task High_margin_buyer_groups_sum_group_1_sales_by_buyer_group()
    {
        var report = await GetAsync("profitability/high-margin-product-buyer-group", Old);

        var groups = report.GetProperty("items").EnumerateArray()
            .Select(x => (x.GetProperty("buyerGroup").GetString(), x.GetProperty("totalProductSalesAmount").GetDouble(), x.GetProperty("products")[0].GetProperty("profitAmount").GetDouble()))
            .ToList();
        // For Hospital, customer 171's first product profit is 50000 + 37500 = 87500; for Clinic
        // it is 172's 150.
        Assert.Equal([("Hospital", 350000d, 87500d), ("Clinic", 900d, 150d)], groups);
    }

    [Fact]
    public async Task Low_margin_dependence_counts_the_buyers_of_group_1_products()
    {
        var report = await GetAsync("profitability/low-margin-product-dependence", Old);

        // The 2 buyers are 171 and 172, with the same totals as the margin-usage report.
        Assert.Equal((2, 350900d, 87650d), (report.GetProperty("buyerCount").GetInt32(), report.GetProperty("totalInvoiceAmount").GetDouble(), report.GetProperty("totalProfit").GetDouble()));
        // Every line concerns product 71, the only product in group 1.
        Assert.All(report.GetProperty("items").EnumerateArray(), x => Assert.Equal(71, x.GetProperty("productCode").GetInt32()));
    }

    [Fact]
    public async Task Scheme_discount_dependency_is_the_share_of_value_carrying_a_discount()
    {
        // Only S008 (103, 105) carries a discount: line Discount 20 and CashDiscount 20.
        var month = await GetAsync("profitability/scheme-discount-dependency", Month);
        // Only S008's 105 carries a discount: 105 / 1215 = 8.64 percent.
        Assert.Equal((1, 1, 105m, 1215m, 8.64m), (month.GetProperty("dependentCustomers").GetInt32(), month.GetProperty("discountedInvoices").GetInt32(), Number(month, "discountedSalesValue"), Number(month, "totalSalesValue"), Number(month, "dependencyPercent")));
        // For customer 103 alone, 105 / 505 = 20.79 percent.
        Assert.Equal((20m, 20m, 20.79m), (Number(month, "schemeDiscount"), Number(month, "cashDiscount"), Number(Row(month.GetProperty("customers"), "customerCode", 103), "dependencyPercent")));

        var old = await GetAsync("profitability/scheme-discount-dependency", Old);
        var clinic = old.GetProperty("customers")[0];
        // T702's line, 5 x 200 with 10 percent off, carries a discount of 100, and all of 172's
        // value in the window depends on it.
        Assert.Equal((172, 1, 100m, 100m), (clinic.GetProperty("customerCode").GetInt32(), clinic.GetProperty("discountedLines").GetInt32(), Number(clinic, "schemeDiscount"), Number(clinic, "dependencyPercent")));
    }

    /// <summary>
    /// Each report is run over the Empty window; a null list or total skips that check for reports
    /// that lack the property.
    /// </summary>
    [Theory]
    [InlineData("customer-trends/repeat-vs-new-product-purchase-ratio", "customers", "totalPurchases")]
    [InlineData("customer-trends/average-order-size", "customers", "totalOrders")]
    [InlineData("customer-trends/purchase-frequency-report", "customerHighlights", "totalOrders")]
    [InlineData("customer-trends/month-on-month-purchase-trend", "items", null)]
    [InlineData("customer-trends/customer-activity", null, "customersWithOrders")]
    [InlineData("sales-intelligence/top-customers-by-product-variety", "customers", "totalCustomers")]
    [InlineData("sales-intelligence/limited-range-customer-list", "customers", null)]
    [InlineData("sales-intelligence/customer-product-interaction-matrix", "results", null)]
    [InlineData("sales-intelligence/customer-wise-sales", "customers", "totalSales")]
    [InlineData("sales-intelligence/top-purchased-skus?partyCode=103", "items", "totalQuantity")]
    [InlineData("profitability/high-low-margin-product-usage", "items", "totalSalesAmount")]
    [InlineData("profitability/high-margin-product-buyer-group", "items", null)]
    [InlineData("profitability/low-margin-product-dependence", "items", "totalInvoiceAmount")]
    [InlineData("profitability/scheme-discount-dependency", "customers", "totalSalesValue")]
    public async Task A_range_without_sales_gives_zeros_and_empty_lists(string path, string? list, string? total)
    {
        var report = await GetAsync(path, Empty);

        if (list != null)
        {
            // The list property must exist; GetProperty throws if the report has no such property.
            Assert.Empty(report.GetProperty(list).EnumerateArray());
        }

        if (total != null)
        {
            // Counts and amounts alike are read as decimal and must equal zero.
            Assert.Equal(0m, Number(report, total));
        }
    }
}
