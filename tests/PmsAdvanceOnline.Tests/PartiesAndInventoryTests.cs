/*
 * Tests the party, product and inventory endpoints against the known sample rows of a signed-in
 * tenant. Each test fetches a list or detail as JSON and compares product or party codes in the
 * order the API returns them, and Sample drops codes added by other test classes so that only the
 * base rows are compared. Paging is checked against the full list rather than fixed codes, and
 * summary totals are rebuilt as the base figures plus whatever the extra rows report about
 * themselves. CodesAsync and Codes turn a JSON array into the integer codes of one property.
 */
using System.Net;
using System.Text.Json;

namespace PmsAdvanceOnline.Tests;

/// <summary>
/// Parties, products and inventory against the sample: stock 1 = 120 (min 50), 2 = 30 (min 40,
/// low), 3 = 0 (min 20, low and out), 4 = 35 (min 30), 5 = no rows (min 10, low and out),
/// 6 = 5 (min 0). By name: 2 Amoxicillin, 6 Antacid, 5 Azithromycin, 3 Cough, 1 Paracetamol, 4 Vitamin.
/// Other areas add parties and products to the sample, so lists are narrowed to the ones counted
/// here and totals add what the extra rows report for themselves.
/// </summary>
public class PartiesAndInventoryTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _factory;

    public PartiesAndInventoryTests(ApiFactory factory)
    {
        _factory = factory;
    }

    [Fact]
    public async Task Parties_search_by_name_city_phone_gst_or_code_and_page_by_name()
    {
        var client = await _factory.SignInAsync();

        // "pune" matches several parties by city, while the searches below match one party each by
        // name, phone, GST number or code.
        Assert.Equal([101, 104, 202], Sample(await CodesAsync(client, "/api/v1/parties?search=pune", "partyCode")));
        Assert.Equal([103], await CodesAsync(client, "/api/v1/parties?search=green", "partyCode"));
        Assert.Equal([201], await CodesAsync(client, "/api/v1/parties?search=9822000201", "partyCode"));
        Assert.Equal([202], await CodesAsync(client, "/api/v1/parties?search=AAACS4444", "partyCode"));
        Assert.Equal([103], await CodesAsync(client, "/api/v1/parties?search=103", "partyCode"));
        // By name: Apex, Cipla Distributors, City Care, Green Cross, Lifeline, Sun Wholesale.
        var all = await CodesAsync(client, "/api/v1/parties", "partyCode");
        // Ordered by name: Apex 101, Cipla Distributors 201, City Care 102, Green Cross 103,
        // Lifeline 104, Sun Wholesale 202.
        Assert.Equal([101, 201, 102, 103, 104, 202], Sample(all));
        // The page is checked against the full list, extra rows included, so offset 1 and limit 2
        // must give its second and third codes.
        Assert.Equal(all.Skip(1).Take(2), await CodesAsync(client, "/api/v1/parties?limit=2&offset=1", "partyCode"));
        // A search with no match gives an empty array rather than an error.
        Assert.Empty(await CodesAsync(client, "/api/v1/parties?search=nobody", "partyCode"));
    }

    [Fact]
    public async Task Party_detail_gives_district_30_day_totals_and_recent_invoices()
    {
        var client = await _factory.SignInAsync();

        // 101: S001 today 220 + S003 -5d 80.
        var apex = await ApiFactory.GetJsonAsync(client, "/api/v1/parties/101");
        Assert.Equal("Pune", apex.GetProperty("districtName").GetString());
        Assert.Equal(300m, apex.GetProperty("sales30Days").GetDecimal());
        Assert.Equal(0m, apex.GetProperty("purchase30Days").GetDecimal());
        // Recent invoices are listed newest first: S001 from today comes before S003 from five
        // days ago.
        Assert.Equal(["S001", "S003"], apex.GetProperty("recentSalesInvoices").EnumerateArray().Select(x => x.GetProperty("invoiceNo").GetString()));

        // 103: S004 400 + S008 with no Total, 120 - 20 + 5 = 105.
        var green = await ApiFactory.GetJsonAsync(client, "/api/v1/parties/103");
        Assert.Equal("Nashik", green.GetProperty("districtName").GetString());
        Assert.Equal(505m, green.GetProperty("sales30Days").GetDecimal());

        // 201: PB-001 -3d 1000 counts, PB-003 -40d only among the recent invoices.
        var supplier = await ApiFactory.GetJsonAsync(client, "/api/v1/parties/201");
        Assert.Equal(1000m, supplier.GetProperty("purchase30Days").GetDecimal());
        Assert.Equal(["PB-001", "PB-003"], supplier.GetProperty("recentPurchaseInvoices").EnumerateArray().Select(x => x.GetProperty("invoiceNo").GetString()));

        // 104: S006 -45d and S007 -100d are outside the 30 days.
        var lifeline = await ApiFactory.GetJsonAsync(client, "/api/v1/parties/104");
        Assert.Equal(0m, lifeline.GetProperty("sales30Days").GetDecimal());
        Assert.Equal(2, lifeline.GetProperty("recentSalesInvoices").GetArrayLength());

        // A positive code that does not exist gives 404, while code 0 is refused as a bad request.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/v1/parties/999")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/api/v1/parties/0")).StatusCode);
    }

    [Fact]
    public async Task Products_list_sums_stock_and_flags_low_and_out_state()
    {
        var client = await _factory.SignInAsync();

        // Codes above 6 belong to other test classes, so only the base products are kept, in the
        // API's name order.
        var products = (await ApiFactory.GetJsonAsync(client, "/api/v1/products")).EnumerateArray()
            .Where(x => x.GetProperty("productCode").GetInt32() <= 6).ToList();
        Assert.Equal(
            ["2:30:True:False", "6:5:False:False", "5:0:True:True", "3:0:True:True", "1:120:False:False", "4:35:False:False"],
            products.Select(x => $"{x.GetProperty("productCode").GetInt32()}:{x.GetProperty("currentStock").GetDecimal():0}:{x.GetProperty("isLowStock").GetBoolean()}:{x.GetProperty("isOutOfStock").GetBoolean()}"));
        // Product 1: 100 x 10 + 20 x 10.5 at purchase rate; sale rate is the higher new rate 13.
        var paracetamol = products.Single(x => x.GetProperty("productCode").GetInt32() == 1);
        Assert.Equal(1210m, paracetamol.GetProperty("stockValue").GetDecimal());
        // Of the batch rates 12 and 13, the higher one, 13, is the product's sale rate.
        Assert.Equal(13m, paracetamol.GetProperty("saleRate").GetDecimal());
        Assert.Equal("Cipla Ltd", paracetamol.GetProperty("companyName").GetString());

        Assert.Equal([2, 1], Sample(await CodesAsync(client, "/api/v1/products?search=cipla", "productCode")));
        // Searching "3" matches product 3 by its code.
        Assert.Equal([3], Sample(await CodesAsync(client, "/api/v1/products?search=3", "productCode")));
        var all = await CodesAsync(client, "/api/v1/products", "productCode");
        // Offset 2 and limit 2 must return the third and fourth codes of the full list.
        Assert.Equal(all.Skip(2).Take(2), await CodesAsync(client, "/api/v1/products?limit=2&offset=2", "productCode"));
        Assert.Empty(await CodesAsync(client, "/api/v1/products?search=nothing", "productCode"));
    }

    [Fact]
    public async Task Low_out_and_alert_product_lists_follow_the_stock_rules()
    {
        var client = await _factory.SignInAsync();

        // Low stock is stock below the minimum: 2 (30 < 40), 3 (0 < 20) and 5 (0 < 10); out of
        // stock is zero stock, so 3 and 5.
        Assert.Equal([2, 5, 3], Sample(await CodesAsync(client, "/api/v1/products/low-stock", "productCode")));
        Assert.Equal([5, 3], Sample(await CodesAsync(client, "/api/v1/products/out-of-stock", "productCode")));
        Assert.Equal([2, 5, 3], Sample(await CodesAsync(client, "/api/v1/products/stock-alerts", "productCode")));
        Assert.Equal([2], await CodesAsync(client, "/api/v1/products/low-stock?search=amox", "productCode"));
        Assert.Empty(await CodesAsync(client, "/api/v1/products/out-of-stock?search=paracetamol", "productCode"));
        // An offset beyond the end of the list gives an empty page.
        Assert.Empty(await CodesAsync(client, "/api/v1/products/stock-alerts?offset=200", "productCode"));
    }

    [Fact]
    public async Task Product_detail_lists_its_batches_and_rejects_bad_codes()
    {
        var client = await _factory.SignInAsync();

        var paracetamol = await ApiFactory.GetJsonAsync(client, "/api/v1/products/1");
        Assert.Equal(120m, paracetamol.GetProperty("currentStock").GetDecimal());
        Assert.False(paracetamol.GetProperty("isLowStock").GetBoolean());
        // Each entry is batchNo:quantity:saleRate:mrp, and the batch quantities 100 + 20 add up to
        // the 120 of current stock.
        Assert.Equal(
            ["PCM-A1:100:12:15", "PCM-A2:20:13:16"],
            paracetamol.GetProperty("batches").EnumerateArray().Select(x =>
                $"{x.GetProperty("batchNo").GetString()}:{x.GetProperty("quantity").GetDecimal()}:{x.GetProperty("saleRate").GetDecimal()}:{x.GetProperty("mrp").GetDecimal()}"));

        var azithromycin = await ApiFactory.GetJsonAsync(client, "/api/v1/products/5");
        Assert.True(azithromycin.GetProperty("isLowStock").GetBoolean());
        // A product with no stock rows has no batches, yet with a minimum of 10 it is still
        // flagged low.
        Assert.Equal(0, azithromycin.GetProperty("batches").GetArrayLength());

        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/api/v1/products/0")).StatusCode);
        // Code 0 is a bad request, while a code with no product gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/v1/products/99")).StatusCode);
    }

    [Fact]
    public async Task Stock_summary_counts_products_and_values_stock_at_purchase_rate()
    {
        var client = await _factory.SignInAsync();

        var summary = await ApiFactory.GetJsonAsync(client, "/api/v1/inventory/stock-summary");
        // Products outside the base sample are collected, so their own flags and amounts can be
        // added to the base figures.
        var extra = summary.GetProperty("products").EnumerateArray().Where(x => x.GetProperty("productCode").GetInt32() > 6).ToList();
        int Extra(string flag) => extra.Count(x => x.GetProperty(flag).GetBoolean());
        decimal ExtraSum(string amount) => extra.Sum(x => x.GetProperty(amount).GetDecimal());

        Assert.Equal(6 + extra.Count, summary.GetProperty("totalProducts").GetInt32());
        // The base has 4 products in stock (1, 2, 4 and 6); every extra product counts unless it
        // reports itself out of stock.
        Assert.Equal(4 + extra.Count - Extra("isOutOfStock"), summary.GetProperty("inStockProducts").GetInt32());
        Assert.Equal(3 + Extra("isLowStock"), summary.GetProperty("lowStockProducts").GetInt32());
        Assert.Equal(2 + Extra("isOutOfStock"), summary.GetProperty("outOfStockProducts").GetInt32());
        // 120 + 30 + 0 + 35 + 0 + 5 = 190 for the base products.
        Assert.Equal(190m + ExtraSum("currentStock"), summary.GetProperty("totalQuantity").GetDecimal());
        // 1210 + 30 x 25 + 35 x 8 + 5 x 30.
        Assert.Equal(2390m + ExtraSum("stockValue"), summary.GetProperty("totalStockValue").GetDecimal());
    }

    [Fact]
    public async Task Low_out_and_alert_reports_count_their_products()
    {
        var client = await _factory.SignInAsync();

        // Shortages: 2 lacks 10, 3 lacks 20, 5 lacks 10.
        var low = await ApiFactory.GetJsonAsync(client, "/api/v1/inventory/low-stock");
        var lowRows = low.GetProperty("products").EnumerateArray().ToList();
        Assert.Equal([2, 5, 3], Sample(Codes(low.GetProperty("products"), "productCode")));
        // The count must match the rows returned, and the total shortage must equal the sum over
        // every row, extra rows included.
        Assert.Equal(lowRows.Count, low.GetProperty("productCount").GetInt32());
        // Only the base products are summed here, so rows from other classes cannot change the 40.
        Assert.Equal(40m, lowRows.Where(x => x.GetProperty("productCode").GetInt32() <= 6).Sum(x => x.GetProperty("shortageQuantity").GetDecimal()));
        Assert.Equal(lowRows.Sum(x => x.GetProperty("shortageQuantity").GetDecimal()), low.GetProperty("totalShortageQuantity").GetDecimal());

        var outOfStock = await ApiFactory.GetJsonAsync(client, "/api/v1/inventory/out-of-stock");
        Assert.Equal([5, 3], Sample(Codes(outOfStock.GetProperty("products"), "productCode")));
        // The out-of-stock report has the same rule of a product count that matches its rows.
        Assert.Equal(outOfStock.GetProperty("products").GetArrayLength(), outOfStock.GetProperty("productCount").GetInt32());

        // Every low or out product, counted once; here the out ones are also low.
        var alerts = await ApiFactory.GetJsonAsync(client, "/api/v1/inventory/stock-alerts");
        Assert.Equal([2, 5, 3], Sample(Codes(alerts.GetProperty("products"), "productCode")));
        Assert.Equal(alerts.GetProperty("products").GetArrayLength(), alerts.GetProperty("productCount").GetInt32());
        // Each alert count must equal the count of the matching separate report.
        Assert.Equal(low.GetProperty("productCount").GetInt32(), alerts.GetProperty("lowStockCount").GetInt32());
        Assert.Equal(outOfStock.GetProperty("productCount").GetInt32(), alerts.GetProperty("outOfStockCount").GetInt32());
    }

    /// <summary>
    /// Only the codes of the base sample: products 1-6, parties 101-104 and 201-202.
    /// </summary>
    private static List<int> Sample(List<int> codes)
        => codes.Where(x => x <= 6 || x is >= 101 and <= 104 || x is 201 or 202).ToList();

    private static async Task<List<int>> CodesAsync(HttpClient client, string url, string property)
        => Codes(await ApiFactory.GetJsonAsync(client, url), property);

    /// <summary>
    /// Reads the named integer property from every element of a JSON array, keeping the array's
    /// order.
    /// </summary>
    private static List<int> Codes(JsonElement rows, string property)
        => rows.EnumerateArray().Select(x => x.GetProperty(property).GetInt32()).ToList();
}
