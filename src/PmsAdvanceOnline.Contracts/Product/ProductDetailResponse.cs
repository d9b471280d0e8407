/*
 * Carries one product with its current and minimum stock, a low-stock flag and its stock rows per
 * batch. Each batch has a quantity, three rates and optional manufacture, expiry and entry dates.
 */
namespace PmsAdvanceOnline.Contracts.Product;

public class ProductDetailResponse
{
    public int ProductCode { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string CompanyName { get; set; } = string.Empty;
    public string UnitName { get; set; } = string.Empty;
    public decimal CurrentStock { get; set; }
    public decimal MinimumStock { get; set; }
    /// <summary>
    /// IsLowStock is a stored flag that whoever fills the object sets; nothing here derives it from
    /// CurrentStock and MinimumStock.
    /// </summary>
    public bool IsLowStock { get; set; }
    public List<ProductBatchStockResponse> Batches { get; set; } = new();
}

public class ProductBatchStockResponse
{
    public string BatchNo { get; set; } = string.Empty;
    public decimal Quantity { get; set; }
    public decimal PurchaseRate { get; set; }
    public decimal SaleRate { get; set; }
    public decimal Mrp { get; set; }
    /// <summary>
    /// Each batch date is nullable, so a batch can lack any of them.
    /// </summary>
    public DateTime? MfgDate { get; set; }
    public DateTime? ExpDate { get; set; }
    public DateTime? EntryDate { get; set; }
}
