namespace PmsAdvanceOnline.Contracts.Product;

/// <summary>
/// One product with its summed stock, its minimum and its low / out-of-stock state. Rates are the
/// highest over the product's stock rows; StockValue is the sum of quantity times purchase rate
/// over those rows.
/// </summary>
public class ProductListItemResponse
{
    public int ProductCode { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string CompanyName { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string InventoryGroup { get; set; } = string.Empty;
    public string UnitName { get; set; } = string.Empty;
    public decimal PurchaseRate { get; set; }
    public decimal SaleRate { get; set; }
    public decimal Mrp { get; set; }
    public decimal CurrentStock { get; set; }
    public decimal MinimumStock { get; set; }
    public decimal ShortageQuantity { get; set; }
    public decimal StockValue { get; set; }
    public bool IsLowStock { get; set; }
    public bool IsOutOfStock { get; set; }
}
