using System.ComponentModel.DataAnnotations.Schema;

namespace PmsAdvanceOnline.Persistence.Database;

// Rows of the raw bill queries (BillMaster, BillDetails and their master tables). Columns map by
// name as the SQL selects them; a column a query does not select keeps the member's default.

/// <summary>
/// One bill line of the base bill query.
/// </summary>
public class BillLineRow
{
    public DateTime Date { get; set; }
    public int CompanyId { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public string ProductName { get; set; } = string.Empty;
    public string BillNumber { get; set; } = string.Empty;
    public int BillId { get; set; }
    public decimal Quantity { get; set; }
    public decimal Price { get; set; }
    public int ProductId { get; set; }
    public int ProductCategory2Id { get; set; }
    public string Source { get; set; } = string.Empty;
}

/// <summary>
/// One bill, product and category pair per bill date, with Quantity and Price summed.
/// </summary>
public class DatedBillProductRow
{
    public DateTime Date { get; set; }
    public int CompanyId { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public string ProductName { get; set; } = string.Empty;
    public int BillId { get; set; }
    public decimal Quantity { get; set; }
    public decimal Price { get; set; }
    public string Source { get; set; } = string.Empty;
    public string Category1Name { get; set; } = string.Empty;
    public string Category2Name { get; set; } = string.Empty;
}

/// <summary>
/// One bill, product and category pair, with Quantity and Price summed.
/// </summary>
public class BillProductRow
{
    public int CompanyId { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public string ProductName { get; set; } = string.Empty;
    public int BillId { get; set; }
    public decimal Quantity { get; set; }
    public decimal Price { get; set; }
    public string Source { get; set; } = string.Empty;
    public string Category1Name { get; set; } = string.Empty;
    public string Category2Name { get; set; } = string.Empty;
}

/// <summary>
/// One bill per company, bill number, date and source, with Quantity and Price summed.
/// </summary>
public class BillTotalRow
{
    public int CompanyId { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public string BillNumber { get; set; } = string.Empty;
    public DateTime Date { get; set; }
    public decimal Quantity { get; set; }
    public decimal TotalBillAmount { get; set; }
    public string? Source { get; set; }
}

/// <summary>
/// A product and one of its category names. The queries select the name as ProductCategory1 or
/// ProductCategory2; either fills Name.
/// </summary>
public class ProductCategoryData
{
    [Column("ProductId")]
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string ProductCategory1
    {
        get => Name;
        set => Name = value;
    }

    public string ProductCategory2
    {
        get => Name;
        set => Name = value;
    }
}
