/*
 * Calls the product report endpoints over HTTP against the sample data and checks their totals,
 * rankings, percentage shares and per-group rows. Each test signs in through the shared ApiFactory
 * fixture, asks for one or more reports over a range of day offsets, and reads the replies as
 * JsonElement values. Small helpers build the date query, index a report's list by a key property,
 * read decimals, and check that a share column sums to exactly 100. A closing theory sends every
 * endpoint a range with no rows and expects empty lists and zero totals.
 */
using System.Text.Json;

namespace PmsAdvanceOnline.Tests;

/// <summary>
/// Product analytics, product mix, product strategy, market spread and growth reports on the
/// sample. Sales in days -10..0: S001 (101, Pune), S002 (102, Mumbai), S003 (101), S004 (103,
/// Nashik), S008 (103), 1015 in all; purchases in days -40..0: PB-001..PB-003, 1900 in all.
/// </summary>
public class ProductReportsTests : IClassFixture<ApiFactory>
{
    /// <summary>
    /// One fixture instance is shared by every test in the class through IClassFixture, so all of
    /// these tests run against the same sample data.
    /// </summary>
    private readonly ApiFactory _factory;

    public ProductReportsTests(ApiFactory factory)
    {
        _factory = factory;
    }

    /// <summary>
    /// Both bounds go through ApiFactory.Day as day offsets. GetAsync appends the result, so each
    /// report here gets only fromDate and toDate in its query.
    /// </summary>
    private static string Range(int from, int to) => $"fromDate={ApiFactory.Day(from)}&toDate={ApiFactory.Day(to)}";

    /// <summary>
    /// Signs in again on each call and then fetches /api/v1/{path} with the range. When a test
    /// fetches several reports, each one gets its own signed-in client.
    /// </summary>
    private async Task<JsonElement> GetAsync(string path, int from, int to)
        => await ApiFactory.GetJsonAsync(await _factory.SignInAsync(), $"/api/v1/{path}?{Range(from, to)}");

    /// <summary>
    /// Indexes a report list by one string property. ToDictionary throws if two rows share a key,
    /// so a duplicate name fails the test. Tests that compare Keys with an ordered list check the
    /// report's row order through this dictionary.
    /// </summary>
    private static Dictionary<string, JsonElement> Rows(JsonElement report, string list, string key)
        => report.GetProperty(list).EnumerateArray().ToDictionary(x => x.GetProperty(key).GetString()!);

    private static decimal Dec(JsonElement row, string name) => row.GetProperty(name).GetDecimal();

    /// <summary>
    /// Asks for an exact sum of 100 with no tolerance, so the rounded shares must add up to 100.00,
    /// as 49.75 + 29.56 + 20.69 do for the regions.
    /// </summary>
    private static void AssertSharesAddUpTo100(JsonElement report, string list, string share)
        => Assert.Equal(100m, report.GetProperty(list).EnumerateArray().Sum(x => Dec(x, share)));

    [Fact]
    public async Task Top_products_slow_movers_ranks_the_sales_of_the_range()
    {
        var report = await GetAsync("product-analytics/top-products-slow-movers", -10, 0);

        // Six products sell in days -10..0. The 58 units and 1015 revenue checked below are the
        // totals over those five invoices.
        Assert.Equal(6, report.GetProperty("productsWithSales").GetInt32());
        // Turnover under 0.5 with stock: 1 (35/120), 2 (7/30), 4 (10/35); 6 sells 3 of 5, and 3
        // and 5 hold no stock.
        var slow = report.GetProperty("slowMovers").EnumerateArray().Select(x => x.GetProperty("productCode").GetInt32()).ToList();
        // Only products 1..6 are checked, so other products may also appear as slow movers without
        // failing the test. The list is sorted before the comparison, so the report's own order is
        // not tested here.
        Assert.Equal([1, 2, 4], slow.Where(x => x <= 6).Order());
        Assert.Equal(58m, Dec(report, "totalQuantitySold"));
        Assert.Equal(1015m, Dec(report, "totalRevenue"));
        // Element 0 is taken as the top seller: Paracetamol, with 35 of the 58 units over three
        // invoices.
        var top = report.GetProperty("topDemandProducts")[0];
        Assert.Equal("Paracetamol 500mg", top.GetProperty("productName").GetString());
        Assert.Equal(35m, Dec(top, "quantitySold"));
        Assert.Equal(420m, Dec(top, "revenue"));
        Assert.Equal(3, top.GetProperty("invoiceCount").GetInt32());
        // 420 / 1015 = 0.41379, which becomes 41.38 at two decimals.
        Assert.Equal(41.38m, Dec(top, "salesSharePercent"));
        AssertSharesAddUpTo100(report, "products", "salesSharePercent");
    }

    [Fact]
    public async Task Brand_and_category_wise_sales_split_the_range_by_company_and_category()
    {
        var brands = await GetAsync("product-analytics/brand-wise-sales", -10, 0);
        var categories = await GetAsync("product-analytics/category-wise-sales", -10, 0);

        Assert.Equal(5, brands.GetProperty("invoiceCount").GetInt32());
        Assert.Equal(1015m, Dec(brands, "totalSales"));
        var brand = Rows(brands, "rows", "brandName");
        // The expected brand order matches descending sales amount, 630, 200 and 185, which add up
        // to the 1015 total.
        Assert.Equal(["Cipla Ltd", "Sun Pharma", "Himalaya"], brand.Keys);
        Assert.Equal(630m, Dec(brand["Cipla Ltd"], "salesAmount"));
        Assert.Equal(42m, Dec(brand["Cipla Ltd"], "quantity"));
        Assert.Equal(3, brand["Cipla Ltd"].GetProperty("customerCount").GetInt32());
        // 630 / 1015 = 0.62069, so 62.07. All three active customers buy this brand.
        Assert.Equal(62.07m, Dec(brand["Cipla Ltd"], "sharePercent"));
        Assert.Equal(200m, Dec(brand["Sun Pharma"], "salesAmount"));
        Assert.Equal(185m, Dec(brand["Himalaya"], "salesAmount"));
        AssertSharesAddUpTo100(brands, "rows", "sharePercent");

        Assert.Equal(1015m, Dec(categories, "totalSales"));
        var category = Rows(categories, "rows", "categoryName");
        // The expected category order is alphabetical, not by amount as with the brands.
        Assert.Equal(["Analgesic", "Antibiotic", "Digestive", "Respiratory", "Supplement"], category.Keys);
        Assert.Equal(310m, Dec(category["Antibiotic"], "salesAmount"));
        Assert.Equal(2, category["Antibiotic"].GetProperty("productCount").GetInt32());
        // 310 / 1015 = 0.30542, so 30.54. Two products make up this category.
        Assert.Equal(30.54m, Dec(category["Antibiotic"], "sharePercent"));
        Assert.Equal(80m, Dec(category["Supplement"], "salesAmount"));
        AssertSharesAddUpTo100(categories, "rows", "sharePercent");
    }

    [Fact]
    public async Task Product_strategy_reports_split_the_sales_by_type_category_and_brand()
    {
        var demand = await GetAsync("product-strategy/product-type-demand-report", -10, 0);
        var contribution = await GetAsync("product-strategy/category-contribution-report", -10, 0);
        var penetration = await GetAsync("product-strategy/brand-penetration-report", -10, 0);

        Assert.Equal(1015m, Dec(demand, "grandTotal"));
        // There are nine rows over the range. The tuple compares the first row's ledger, category,
        // type and amount at once, so its position is checked too.
        Assert.Equal(9, demand.GetProperty("rows").GetArrayLength());
        var first = demand.GetProperty("rows")[0];
        Assert.Equal(("Green Cross Pharmacy", "Analgesic", "Tablet", 240m),
            (first.GetProperty("ledgerName").GetString(), first.GetProperty("categoryName").GetString(), first.GetProperty("typeOne").GetString(), Dec(first, "totalSaleAmount")));

        Assert.Equal(58m, Dec(contribution, "totalQuantity"));
        var category = Rows(contribution, "rows", "categoryName");
        Assert.Equal(420m, Dec(category["Analgesic"], "salesAmount"));
        Assert.Equal(41.38m, Dec(category["Analgesic"], "salesContributionPercent"));
        Assert.Equal(60.35m, Dec(category["Analgesic"], "quantityContributionPercent"));
        // Each of the two contribution columns must sum to exactly 100 on its own.
        AssertSharesAddUpTo100(contribution, "rows", "salesContributionPercent");
        AssertSharesAddUpTo100(contribution, "rows", "quantityContributionPercent");

        // Customers 101, 102 and 103 buy in the range. Three is the base for each brand's
        // penetration percentage.
        Assert.Equal(3, penetration.GetProperty("activeCustomerCount").GetInt32());
        var brand = Rows(penetration, "rows", "brandName");
        Assert.Equal(100m, Dec(brand["Cipla Ltd"], "penetrationPercent"));
        Assert.Equal(2, brand["Sun Pharma"].GetProperty("customerCount").GetInt32());
        // 2 of 3 customers gives 66.67 after rounding. Cipla Ltd reaches all three, so it shows
        // 100.
        Assert.Equal(66.67m, Dec(brand["Sun Pharma"], "penetrationPercent"));
        Assert.Equal(66.67m, Dec(brand["Himalaya"], "penetrationPercent"));
    }

    [Fact]
    public async Task Region_wise_product_demand_groups_the_sales_by_the_customers_district()
    {
        var report = await GetAsync("market-spread/region-wise-product-demand", -10, 0);

        Assert.Equal(1015m, Dec(report, "totalSales"));
        var region = Rows(report, "regions", "regionName");
        // Regions follow the customers' districts from the class summary: Pune for 101, Mumbai for
        // 102, Nashik for 103. The expected order follows descending sales: Nashik 400 + 105, Pune
        // 220 + 80, Mumbai 210.
        Assert.Equal(["Nashik", "Pune", "Mumbai"], region.Keys);
        // 505 / 1015 = 49.75, 300 / 1015 = 29.56 and 210 / 1015 = 20.69.
        Assert.Equal((505m, 49.75m), (Dec(region["Nashik"], "salesAmount"), Dec(region["Nashik"], "sharePercent")));
        Assert.Equal((300m, 29.56m), (Dec(region["Pune"], "salesAmount"), Dec(region["Pune"], "sharePercent")));
        Assert.Equal((210m, 20.69m), (Dec(region["Mumbai"], "salesAmount"), Dec(region["Mumbai"], "sharePercent")));
        Assert.Equal(4, region["Nashik"].GetProperty("productCount").GetInt32());
        AssertSharesAddUpTo100(report, "regions", "sharePercent");
        // Product 1's rows give its quantity in each district, 20 + 10 + 5 = 35, matching its
        // total in the top-products test. ToDictionary throws if a region appears twice for it.
        var paracetamol = report.GetProperty("rows").EnumerateArray()
            .Where(x => x.GetProperty("productCode").GetInt32() == 1)
            .ToDictionary(x => x.GetProperty("regionName").GetString()!, x => Dec(x, "quantity"));
        Assert.Equal(new Dictionary<string, decimal> { ["Nashik"] = 20m, ["Pune"] = 10m, ["Mumbai"] = 5m }, paracetamol);
    }

    [Fact]
    public async Task Product_mix_reports_read_the_purchases_from_suppliers()
    {
        // The purchase reports use the wider range -40..0 so that PB-003 at day -40 is included
        // along with the other two bills.
        var unique = await GetAsync("product-mix/unique-products-purchased-count", -40, 0);
        var summary = await GetAsync("product-mix/product-type-wise-purchase-summary", -40, 0);
        var categories = await GetAsync("product-mix/category-wise-purchase-share", -40, 0);
        var brands = await GetAsync("product-mix/brand-wise-purchase-mix", -40, 0);

        Assert.Equal(4, unique.GetProperty("uniqueProductCount").GetInt32());
        Assert.Equal(3, unique.GetProperty("purchaseInvoiceCount").GetInt32());
        Assert.Equal(2, unique.GetProperty("supplierCount").GetInt32());
        // This is 145 units and 1900 in value across three bills from two suppliers. Paracetamol
        // alone accounts for 1000 of the value.
        Assert.Equal((145m, 1900m), (Dec(unique, "totalQuantity"), Dec(unique, "totalPurchaseValue")));
        Assert.Equal(1000m, Dec(Rows(unique, "products", "productName")["Paracetamol 500mg"], "purchaseValue"));

        Assert.Equal(1900m, Dec(summary, "totalNetValue"));
        // Each row is flattened to supplier/category/type/value, so one comparison checks the
        // whole list and its order. The four values add up to 1900.
        Assert.Equal(
            ["Cipla Distributors/Analgesic/Tablet/1000", "Cipla Distributors/Antibiotic/Capsule/300", "Sun Wholesale/Respiratory/Syrup/400", "Sun Wholesale/Supplement/Tablet/200"],
            summary.GetProperty("rows").EnumerateArray().Select(x =>
                $"{x.GetProperty("debitLedgerName").GetString()}/{x.GetProperty("categoryName").GetString()}/{x.GetProperty("typeOne").GetString()}/{Dec(x, "totalNetValue")}"));

        var category = Rows(categories, "rows", "categoryName");
        Assert.Equal(1900m, Dec(categories, "totalPurchaseValue"));
        // 1000 / 1900 = 0.52632 gives 52.63, and 300 / 1900 = 0.15789 gives 15.79.
        Assert.Equal((1000m, 52.63m), (Dec(category["Analgesic"], "purchaseValue"), Dec(category["Analgesic"], "sharePercent")));
        Assert.Equal((300m, 15.79m), (Dec(category["Antibiotic"], "purchaseValue"), Dec(category["Antibiotic"], "sharePercent")));
        AssertSharesAddUpTo100(categories, "rows", "sharePercent");

        var brand = Rows(brands, "rows", "brandName");
        // 1300 / 1900 = 68.42 and 200 / 1900 = 10.53. Cipla Ltd's value comes from two purchase
        // bills.
        Assert.Equal((1300m, 68.42m), (Dec(brand["Cipla Ltd"], "purchaseValue"), Dec(brand["Cipla Ltd"], "sharePercent")));
        Assert.Equal(2, brand["Cipla Ltd"].GetProperty("purchaseInvoiceCount").GetInt32());
        Assert.Equal((200m, 10.53m), (Dec(brand["Himalaya"], "purchaseValue"), Dec(brand["Himalaya"], "sharePercent")));
        AssertSharesAddUpTo100(brands, "rows", "sharePercent");
    }

    [Fact]
    public async Task Unpurchased_product_opportunities_list_the_customers_yet_to_buy_each_product()
    {
        // Days -5..0: S001 (101: 1, 3), S002 (102: 2, 1), S003 (101: 4), S008 (103: 6).
        var report = await GetAsync("growth-opportunity/unpurchased-product-opportunities", -5, 0);

        // The active customers are 101, 102 and 103, and the bought products are the distinct
        // codes 1, 2, 3, 4 and 6.
        Assert.Equal(3, report.GetProperty("activeCustomerCount").GetInt32());
        Assert.Equal(5, report.GetProperty("purchasedProductCount").GetInt32());
        var all = report.GetProperty("rows").EnumerateArray().ToList();
        // These two checks hold for any data and cover products beyond 1..6. The headline counts
        // must equal the sums and counts taken over the rows.
        Assert.Equal(all.Sum(x => x.GetProperty("opportunityCustomerCount").GetInt32()), report.GetProperty("opportunityCount").GetInt32());
        Assert.Equal(all.Count(x => x.GetProperty("buyerCount").GetInt32() == 0), report.GetProperty("unpurchasedProductCount").GetInt32());
        // Products 1..6: 1 + 2 + 2 + 2 + 3 + 2 customers to reach.
        Assert.Equal(12, all.Where(x => x.GetProperty("productCode").GetInt32() <= 6).Sum(x => x.GetProperty("opportunityCustomerCount").GetInt32()));
        var rows = Rows(report, "rows", "productName");
        // Azithromycin is absent from days -5..0, since S004 at day -10 falls outside, so all
        // three active customers are open to it.
        Assert.Equal((0, 3), (rows["Azithromycin 500mg"].GetProperty("buyerCount").GetInt32(), rows["Azithromycin 500mg"].GetProperty("opportunityCustomerCount").GetInt32()));
        // Customers 101 and 102 bought Paracetamol, which leaves only Green Cross Pharmacy, the
        // S004 and S008 customer.
        Assert.Equal(["Green Cross Pharmacy"], rows["Paracetamol 500mg"].GetProperty("opportunityCustomers").EnumerateArray().Select(x => x.GetString()));
        Assert.Equal(2, rows["Paracetamol 500mg"].GetProperty("buyerCount").GetInt32());
        // Only Green Cross Pharmacy bought Antacid Gel in the range, so the other two active
        // customers are listed, in alphabetical order.
        Assert.Equal(["Apex Medical Stores", "City Care Chemist"], rows["Antacid Gel 200ml"].GetProperty("opportunityCustomers").EnumerateArray().Select(x => x.GetString()));
    }

    [Fact]
    public async Task Bill_reports_answer_from_the_bill_tables()
    {
        // Bills in days -12..0 kept by the SQL: B-001 (company 1), B-002 (2), B-005 (3, its AMC
        // line left out).
        var adoption = await GetAsync("product-strategy/customer-product-adoption-count", -12, 0);
        var coverage = await GetAsync("market-spread/customer-coverage-by-product-type", -12, 0);
        var together = await GetAsync("product-strategy/frequently-bought-together-items", -12, 0);

        // Rows can repeat a product name, so they are grouped by name and their quantities and
        // values summed. A repeated name would otherwise break ToDictionary.
        var products = adoption.GetProperty("results").EnumerateArray()
            .GroupBy(x => x.GetProperty("productName").GetString()!)
            .ToDictionary(x => x.Key, x => (x.Sum(r => Dec(r, "totalQuantity")), x.Sum(r => Dec(r, "totalValue"))));
        Assert.Equal((7m, 84m), products["Paracetamol 500mg"]);
        Assert.Equal((3m, 150m), products["Cough Syrup 100ml"]);
        Assert.Equal((3m, 24m), products["Vitamin C 500mg"]);
        Assert.Equal(3, products.Count);
        // Every adoption row must carry the product type Medicines.
        Assert.All(adoption.GetProperty("results").EnumerateArray(), x => Assert.Equal("Medicines", x.GetProperty("productType").GetString()));

        // B-001 and B-002 each pair a Tablets line with a Syrups line; B-005's Paracetamol stands alone.
        var pairs = together.GetProperty("results").EnumerateArray()
            .Select(x => (x.GetProperty("category1").GetString(), x.GetProperty("category2").GetString(), x.GetProperty("frequencyFlag").GetInt32()));
        // Order() sorts the tuples, so the report's row order does not matter. Each side of the
        // pairing is counted twice, once for each bill.
        Assert.Equal([("Medicines", "Syrups", 2), ("Medicines", "Tablets", 2)], pairs.Order());
        // City Care Chemist: B-002's two lines, 3 + 2 for 24 + 100.
        var cityCare = Rows(coverage, "results", "customerName")["City Care Chemist"];
        Assert.Equal(("Medicines", "Low Repeat", 5m, 124m), (cityCare.GetProperty("productCategory").GetString(), cityCare.GetProperty("loyaltyLevel").GetString(), Dec(cityCare, "totalQuantity"), Dec(cityCare, "totalValue")));
        // Three result rows are expected in all, with City Care Chemist's among them.
        Assert.Equal(3, coverage.GetProperty("results").GetArrayLength());
    }

    [Theory]
    [InlineData("product-analytics/top-products-slow-movers", "topDemandProducts", "totalRevenue")]
    [InlineData("product-analytics/brand-wise-sales", "rows", "totalSales")]
    [InlineData("product-analytics/category-wise-sales", "rows", "totalSales")]
    [InlineData("product-mix/unique-products-purchased-count", "products", "totalPurchaseValue")]
    [InlineData("product-mix/product-type-wise-purchase-summary", "rows", "totalNetValue")]
    [InlineData("product-mix/category-wise-purchase-share", "rows", "totalPurchaseValue")]
    [InlineData("product-mix/brand-wise-purchase-mix", "rows", "totalPurchaseValue")]
    [InlineData("product-strategy/product-type-demand-report", "rows", "grandTotal")]
    [InlineData("product-strategy/category-contribution-report", "rows", "totalSales")]
    [InlineData("product-strategy/brand-penetration-report", "rows", "activeCustomerCount")]
    [InlineData("product-strategy/customer-product-adoption-count", "results", null)]
    [InlineData("product-strategy/frequently-bought-together-items", "results", null)]
    [InlineData("market-spread/customer-coverage-by-product-type", "results", null)]
    [InlineData("market-spread/region-wise-product-demand", "regions", "totalSales")]
    [InlineData("growth-opportunity/unpurchased-product-opportunities", "rows", "opportunityCount")]
    public async Task A_range_without_rows_gives_zeros_and_empty_lists(string path, string list, string? total)
    {
        // Offsets 100..200 lie beyond every sample row. Each report must therefore reply with an
        // empty list rather than fail.
        var report = await GetAsync(path, 100, 200);

        Assert.Empty(report.GetProperty(list).EnumerateArray());
        // The three bill reports pass null, so their replies are checked only for an empty list.
        if (total != null)
        {
            Assert.Equal(0m, Dec(report, total));
        }
    }
}
