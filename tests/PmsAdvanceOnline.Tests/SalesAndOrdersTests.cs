/*
 * Checks the sales, purchase register, dashboard, analytics and web order endpoints against
 * hand-counted figures from the sample data. Most tests sign in through the shared ApiFactory,
 * request an endpoint for a range of day offsets and compare single fields or whole columns of the
 * JSON reply, often repeating the request with the fixed Empty range to see zeros and empty lists.
 * Detail endpoints are also checked for 404 on an unknown number and 400 on a blank one. One test
 * builds a separate SQLite database holding only the schema and an operator, launches the API on
 * it and signs in by hand.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace PmsAdvanceOnline.Tests;

/// <summary>
/// Sales, purchase register, dashboard, analytics and web order reports, checked against a hand
/// count of stubs/sql (sales S001 … S008, purchases PB-001 … PB-003, web orders W001 … W008).
/// </summary>
public class SalesAndOrdersTests : IClassFixture<ApiFactory>
{
    /// <summary>
    /// This is a fixed range in early 2000. Every test that uses it expects zero counts, zero
    /// values and empty lists.
    /// </summary>
    private const string Empty = "fromDate=2000-01-01&toDate=2000-02-01";
    private readonly ApiFactory _factory;

    public SalesAndOrdersTests(ApiFactory factory)
    {
        _factory = factory;
    }

    /// <summary>
    /// Builds the query from day offsets through ApiFactory.Day. Empty is the one range not built
    /// this way.
    /// </summary>
    private static string Range(int from, int to) => $"fromDate={ApiFactory.Day(from)}&toDate={ApiFactory.Day(to)}";

    /// <summary>
    /// Adds the /api/v1/ prefix to a path that already carries its query string.
    /// </summary>
    private static Task<JsonElement> Get(HttpClient client, string path) => ApiFactory.GetJsonAsync(client, "/api/v1/" + path);

    private static decimal Number(JsonElement element, string property) => element.GetProperty(property).GetDecimal();

    /// <summary>
    /// Reads one property from each array element in the array's order, so the comparisons check
    /// row order as well as values.
    /// </summary>
    private static string[] Texts(JsonElement array, string property)
        => array.EnumerateArray().Select(x => x.GetProperty(property).GetString()!).ToArray();

    private static decimal[] Numbers(JsonElement array, string property)
        => array.EnumerateArray().Select(x => x.GetProperty(property).GetDecimal()).ToArray();

    [Fact]
    public async Task Sales_summary_totals_the_invoices_of_the_range()
    {
        var client = await _factory.SignInAsync();

        // S004 400, S003 80, S002 210, S008 120 - 20 + 5 = 105, S001 220.
        var summary = await Get(client, "sales/summary?" + Range(-10, 0));
        // The fields are matched by position. 1030 gross, less 20 discount, plus 5 tax, gives 1015
        // net, and 1015 / 5 invoices gives an average of 203.
        var fields = new[] { "invoiceCount", "customerCount", "grossTotal", "discount", "tax", "netSales", "averageInvoiceValue" };
        Assert.Equal(new[] { 5m, 3m, 1030m, 20m, 5m, 1015m, 203m }, fields.Select(x => Number(summary, x)));
        // Days run oldest first: S004 at -10, S003 at -5, S002 at -2, S008 at -1 and S001 today.
        Assert.Equal(new[] { 400m, 80m, 210m, 105m, 220m }, Numbers(summary.GetProperty("days"), "netSales"));

        var empty = await Get(client, "sales/summary?" + Empty);
        Assert.Equal(0m, Number(empty, "invoiceCount"));
        Assert.Equal(0m, Number(empty, "netSales"));
        Assert.Empty(empty.GetProperty("days").EnumerateArray());
    }

    [Fact]
    public async Task Sales_invoices_are_newest_first_paged_and_searched()
    {
        var client = await _factory.SignInAsync();

        var all = await Get(client, "sales/invoices?" + Range(-10, 0));
        // Invoices come newest first, the reverse of the summary's day order.
        Assert.Equal(new[] { "S001", "S008", "S002", "S003", "S004" }, Texts(all, "invoiceNo"));

        // offset=2 skips S001 and S008, and limit=2 keeps the next two.
        var page = await Get(client, "sales/invoices?limit=2&offset=2&" + Range(-10, 0));
        Assert.Equal(new[] { "S002", "S003" }, Texts(page, "invoiceNo"));

        // S002 and S005 are City Care's, but only S002 falls in the range.
        var city = (await Get(client, "sales/invoices?search=CITY&" + Range(-10, 0))).EnumerateArray().Single();
        Assert.Equal("S002", city.GetProperty("invoiceNo").GetString());
        Assert.Equal("City Care Chemist", city.GetProperty("partyName").GetString());
        Assert.Equal(10d, city.GetProperty("totalQty").GetDouble());
        Assert.Equal(210d, city.GetProperty("netTotal").GetDouble());

        Assert.Empty((await Get(client, "sales/invoices?" + Empty)).EnumerateArray());
    }

    [Fact]
    public async Task Invoice_and_its_print_show_company_party_and_lines_and_refuse_unknown_or_blank_numbers()
    {
        var client = await _factory.SignInAsync();

        // The detail URL and the print URL must both give the same company, party, totals, lines
        // and driver.
        foreach (var url in new[] { "/api/v1/sales/invoices/S004", "/api/v1/sales/invoices/S004/print" })
        {
            var invoice = await ApiFactory.GetJsonAsync(client, url);
            Assert.Equal("Sunrise Pharma Distributors", invoice.GetProperty("companyName").GetString());
            Assert.Equal("Green Cross Pharmacy", invoice.GetProperty("partyName").GetString());
            Assert.Equal(23d, invoice.GetProperty("totalQty").GetDouble());
            Assert.Equal(400d, invoice.GetProperty("netTotal").GetDouble());
            var lines = invoice.GetProperty("lines");
            // The three lines are compared in order. Their packing names and the first line's
            // expiry are checked too.
            Assert.Equal(new[] { "Paracetamol 500mg", "Amoxicillin 250mg", "Azithromycin 500mg" }, Texts(lines, "productName"));
            Assert.Equal(new[] { "STRIP", "STRIP", "BOX" }, Texts(lines, "packingName"));
            Assert.Equal(new DateTime(2028, 1, 1), lines[0].GetProperty("expiryDate").GetDateTime());
            Assert.Equal(("Ravi Patil", "9822000111"), (invoice.GetProperty("driverName").GetString(), invoice.GetProperty("driverMobile").GetString()));
        }

        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/v1/sales/invoices/S999")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/v1/sales/invoices/S999/print")).StatusCode);
        // %20 decodes to a single space. A blank number gets 400, while a well-formed unknown one
        // such as S999 gets 404.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/api/v1/sales/invoices/%20")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/api/v1/sales/invoices/%20/print")).StatusCode);
    }

    [Fact]
    public async Task Purchase_register_lists_pages_and_searches_the_purchases_of_the_range()
    {
        var client = await _factory.SignInAsync();

        // -20..0 covers PB-001 at -3 and PB-002 at -15, listed newest first. PB-003 at -40 falls
        // outside.
        var register = await Get(client, "purchase/register?" + Range(-20, 0));
        Assert.Equal(new[] { "PB-001", "PB-002" }, Texts(register, "invoiceNo"));
        Assert.Equal(new[] { "Cipla Distributors", "Sun Wholesale" }, Texts(register, "supplierName"));
        Assert.Equal(new[] { 100m, 35m }, Numbers(register, "totalQty"));
        // PB-001's gross of 1050, less its 50 cash discount, gives its net of 1000. PB-002's gross
        // and net are both 600.
        Assert.Equal(new[] { 1050m, 600m }, Numbers(register, "grossTotal"));
        Assert.Equal(new[] { 1000m, 600m }, Numbers(register, "netTotal"));

        // Cipla's PB-001 and PB-003 within 60 days; the second page of one holds PB-003.
        var cipla = await Get(client, "purchase/register?search=cipla&limit=1&offset=1&" + Range(-60, 0));
        Assert.Equal(new[] { "PB-003" }, Texts(cipla, "invoiceNo"));

        Assert.Empty((await Get(client, "purchase/register?" + Empty)).EnumerateArray());
    }

    [Fact]
    public async Task Purchase_register_detail_reads_one_purchase_and_refuses_unknown_or_blank_numbers()
    {
        var client = await _factory.SignInAsync();

        var detail = await Get(client, "purchase/register/PB-002");
        Assert.Equal("Sun Wholesale", detail.GetProperty("firmName").GetString());
        Assert.Equal(35m, Number(detail, "totalQty"));
        Assert.Equal(600m, Number(detail, "totalAmount"));
        // The lines are compared in order, and 400 + 200 = 600 matches the header's totalAmount.
        Assert.Equal(new[] { "Cough Syrup 100ml", "Vitamin C 500mg" }, Texts(detail.GetProperty("lines"), "itemName"));
        Assert.Equal(new[] { 400m, 200m }, Numbers(detail.GetProperty("lines"), "lineTotal"));

        // The number matches ignoring case; PB-001's header holds the cash discount.
        var first = await Get(client, "purchase/register/pb-001");
        Assert.Equal("PB-001", first.GetProperty("invoiceNo").GetString());
        Assert.Equal(50m, Number(first, "overallDiscountAmount"));

        // An unknown number gives 404 and a blank one gives 400, as with sales invoices.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/v1/purchase/register/PB-999")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/api/v1/purchase/register/%20")).StatusCode);
    }

    [Fact]
    public async Task Dashboard_and_analytics_overviews_count_the_current_state()
    {
        var client = await _factory.SignInAsync();

        // Last 30 days: sales S001, S002, S003, S004, S005, S008; purchases PB-001, PB-002.
        // Stock: products 1 … 6 and 71 (70-trends.sql); 2, 3 and 5 below their minimum, 3 and 5 empty.
        var dashboard = await Get(client, "dashboard/overview");
        Assert.Equal("Sunrise Pharma Distributors", dashboard.GetProperty("company").GetProperty("name").GetString());
        // 220 + 105 + 210 + 80 + 400 + 200 = 1215 over six invoices. Purchases are 1000 + 600 =
        // 1600.
        Assert.Equal(1215m, Number(dashboard, "sales30Days"));
        Assert.Equal(6m, Number(dashboard, "invoiceCount30Days"));
        Assert.Equal(1600m, Number(dashboard, "purchase30Days"));
        Assert.Equal(7m, Number(dashboard, "productCount"));
        Assert.Equal(3m, Number(dashboard, "lowStockCount"));
        Assert.Equal(2m, Number(dashboard, "outOfStockCount"));
        // Six months reach back past S007 (-100 days), so they hold every sale.
        var months = Numbers(dashboard.GetProperty("monthlySales"), "value");
        // There are exactly six monthly values. They sum to the 1215 above plus the 120 at day -45
        // and the 40 at day -100, 1375 in all.
        Assert.Equal((6, 1375m), (months.Length, months.Sum()));

        var analytics = await Get(client, "analytics/overview");
        var kpis = analytics.GetProperty("kpis");
        // InMonth keeps only offsets that fall on or after the first of the current month. The
        // expected month totals therefore follow whatever day the test runs on.
        var monthStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        decimal InMonth((int Offset, decimal Value)[] rows) => rows.Where(x => DateTime.Today.AddDays(x.Offset) >= monthStart).Sum(x => x.Value);
        // Only S001's 220 is dated today, and no purchase falls on day 0.
        Assert.Equal(220m, Number(kpis, "todaySales"));
        Assert.Equal(1m, Number(kpis, "todayInvoiceCount"));
        Assert.Equal(0m, Number(kpis, "todayPurchase"));
        Assert.Equal(3m, Number(kpis, "lowStockCount"));
        Assert.Equal(InMonth(new[] { (0, 220m), (-1, 105m), (-2, 210m), (-5, 80m), (-10, 400m), (-20, 200m), (-45, 120m), (-100, 40m) }), Number(kpis, "monthSales"));
        Assert.Equal(InMonth(new[] { (-3, 1000m), (-15, 600m), (-40, 300m) }), Number(kpis, "monthPurchase"));
        // Seven days: S001 220, S008 105, S002 210, S003 80.
        Assert.Equal(new[] { 0m, 80m, 0m, 0m, 210m, 105m, 220m }, Numbers(analytics.GetProperty("salesLast7Days"), "value"));
        // Products and parties are ranked by value, largest first, and each list sums to the 1215
        // of the last 30 days. Green Cross is 400 + 105, City Care 210 + 200 and Apex 220 + 80.
        Assert.Equal(new[] { "Paracetamol 500mg", "Cough Syrup 100ml", "Amoxicillin 250mg", "Antacid Gel 200ml", "Azithromycin 500mg", "Vitamin C 500mg" }, Texts(analytics.GetProperty("topProducts30Days"), "name"));
        Assert.Equal(new[] { 420m, 300m, 210m, 105m, 100m, 80m }, Numbers(analytics.GetProperty("topProducts30Days"), "value"));
        Assert.Equal(new[] { "Green Cross Pharmacy", "City Care Chemist", "Apex Medical Stores" }, Texts(analytics.GetProperty("topParties30Days"), "name"));
        Assert.Equal(new[] { 505m, 410m, 300m }, Numbers(analytics.GetProperty("topParties30Days"), "value"));
    }

    [Fact]
    public async Task Dashboard_and_analytics_overviews_of_a_database_without_rows_are_zeros()
    {
        // A tenant holding only the schema and its admin operator.
        var file = Path.Combine(_factory.Folder, "PmsEmpty.db");
        using (var connection = new SqliteConnection($"Data Source={file}"))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            // The schema script and one operator insert run as a single command, so the
            // admin/admin123 login below has a row to match.
            command.CommandText = File.ReadAllText(Path.Combine(ApiFactory.RepositoryRoot, "stubs", "sql", "10-schema.sql"))
                + "INSERT INTO [Operators] ([Sno], [UserName], [Password], [GroupNo], [Active], [IsEnc], [AllowAppLogin]) VALUES (1, 'admin', 'admin123', 1, 1, 0, 1);";
            command.ExecuteNonQuery();
        }
        // Drops pooled SQLite connections so that none still holds the new file once the API opens
        // it.
        SqliteConnection.ClearAllPools();
        var client = await _factory.LaunchAsync("PmsEmpty");
        var login = await client.PostAsJsonAsync("/api/v1/auth/login", new { userName = "admin", password = "admin123", node = "tests" });
        login.EnsureSuccessStatusCode();
        // The bearer token from the login reply is set by hand because this client does not come
        // from SignInAsync.
        client.DefaultRequestHeaders.Authorization = new("Bearer", (await login.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("accessToken").GetString());

        var dashboard = await Get(client, "dashboard/overview");
        // With no company row, company comes back as JSON null rather than an object.
        Assert.Equal(JsonValueKind.Null, dashboard.GetProperty("company").ValueKind);
        Assert.Equal(0m, Number(dashboard, "sales30Days"));
        Assert.Equal(0m, Number(dashboard, "productCount"));
        // The monthly and seven-day buckets are still returned, each holding zero, while the top
        // lists are empty.
        Assert.All(Numbers(dashboard.GetProperty("monthlySales"), "value"), x => Assert.Equal(0m, x));

        var analytics = await Get(client, "analytics/overview");
        Assert.Equal(0, analytics.GetProperty("kpis").GetProperty("lowStockCount").GetInt32());
        Assert.All(Numbers(analytics.GetProperty("salesLast7Days"), "value"), x => Assert.Equal(0m, x));
        Assert.Empty(analytics.GetProperty("topProducts30Days").EnumerateArray());
        Assert.Empty(analytics.GetProperty("topParties30Days").EnumerateArray());
    }

    [Fact]
    public async Task Orders_overview_counts_the_web_orders_of_the_range_per_status()
    {
        var client = await _factory.SignInAsync();

        // W001 … W005: pending 450 + 120, delivered 300 + 250, cancelled 180 (left out of the value).
        var overview = await Get(client, "orders/overview?" + Range(-7, 0));
        Assert.Equal(5m, Number(overview, "totalOrders"));
        Assert.Equal(3m, Number(overview, "customerCount"));
        // 450 + 120 + 300 + 250 = 1120. The cancelled 180 still counts toward its own status row.
        Assert.Equal(1120m, Number(overview, "totalValue"));
        // Statuses come in alphabetical order, and their counts and values line up by position.
        Assert.Equal(new[] { "cancelled", "delivered", "pending" }, Texts(overview.GetProperty("statuses"), "status"));
        Assert.Equal(new[] { 1m, 2m, 2m }, Numbers(overview.GetProperty("statuses"), "orderCount"));
        // 180 is the cancelled order, 300 + 250 the delivered ones and 450 + 120 the pending ones.
        Assert.Equal(new[] { 180m, 550m, 570m }, Numbers(overview.GetProperty("statuses"), "value"));

        var empty = await Get(client, "orders/overview?" + Empty);
        Assert.Equal(0m, Number(empty, "totalOrders"));
        Assert.Equal(0m, Number(empty, "totalValue"));
        Assert.Empty(empty.GetProperty("statuses").EnumerateArray());
    }

    [Fact]
    public async Task Pending_orders_lists_the_pending_web_orders_oldest_first()
    {
        var client = await _factory.SignInAsync();

        var pending = await Get(client, "orders/pending-orders?" + Range(-7, 0));
        Assert.Equal(2m, Number(pending, "pendingCount"));
        Assert.Equal(570m, Number(pending, "pendingValue"));
        var orders = pending.GetProperty("orders");
        // These are oldest first: W005 is six days old and W001 is dated today. Together they make
        // the pending value 450 + 120 = 570.
        Assert.Equal(new[] { "W005", "W001" }, Texts(orders, "orderNo"));
        Assert.Equal(new[] { "City Care", "Apex Medical Stores" }, Texts(orders, "customerName"));
        Assert.Equal(new[] { 120m, 450m }, Numbers(orders, "amount"));
        Assert.Equal(new[] { 6m, 0m }, Numbers(orders, "ageDays"));

        // W007 (-20 days) joins them over 30 days.
        var month = await Get(client, "orders/pending-orders?" + Range(-29, 0));
        // W007 at day -20 comes first because it is the oldest of the three.
        Assert.Equal(new[] { "W007", "W005", "W001" }, Texts(month.GetProperty("orders"), "orderNo"));

        var empty = await Get(client, "orders/pending-orders?" + Empty);
        Assert.Equal(0m, Number(empty, "pendingCount"));
        Assert.Equal(0m, Number(empty, "pendingValue"));
        Assert.Empty(empty.GetProperty("orders").EnumerateArray());
    }

    [Fact]
    public async Task Average_order_value_averages_the_orders_not_cancelled()
    {
        var client = await _factory.SignInAsync();

        // (450 + 300 + 250 + 120) / 4 = 280; W004 is cancelled.
        var report = await Get(client, "orders/average-order-value?" + Range(-7, 0));
        // W004 is left out of both the count and the value, so 1120 / 4 = 280.
        Assert.Equal(4m, Number(report, "orderCount"));
        Assert.Equal(1120m, Number(report, "totalValue"));
        Assert.Equal(280m, Number(report, "averageOrderValue"));
        // The per-day list is compared position by position, so its order is checked too.
        Assert.Equal(new[] { 120m, 250m, 300m, 450m }, Numbers(report.GetProperty("days"), "averageOrderValue"));

        var empty = await Get(client, "orders/average-order-value?" + Empty);
        Assert.Equal(0m, Number(empty, "orderCount"));
        // With no orders the average comes back as 0 and the day list is empty.
        Assert.Equal(0m, Number(empty, "averageOrderValue"));
        Assert.Empty(empty.GetProperty("days").EnumerateArray());
    }
}
