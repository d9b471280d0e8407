/*
 * Groups product sales figures by buyer group for a date range. Each group has a total sales
 * amount and a list of ProductItemResponse rows.
 */
namespace PmsAdvanceOnline.Contracts.Reports;

public class HighMarginProductBuyerGroupResponse
{
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public List<HighMarginProductBuyerGroupItemResponse> Items { get; set; } = new();
}

public class HighMarginProductBuyerGroupItemResponse
{
    public string BuyerGroup { get; set; } = string.Empty;
    public double TotalProductSalesAmount { get; set; }
    public List<ProductItemResponse> Products { get; set; } = new();
}

/// <summary>
/// Product rows carry no product name or code, only quantities, prices, rates, profit and margins,
/// all as double.
/// </summary>
public class ProductItemResponse
{
    public double TotalQuantity { get; set; }
    public double TotalPrice { get; set; }
    public double SalesAmount { get; set; }
    public double AverageRate { get; set; }
    public double ProfitAmount { get; set; }
    public double Margin { get; set; }
    public double MarginRate { get; set; }
}
