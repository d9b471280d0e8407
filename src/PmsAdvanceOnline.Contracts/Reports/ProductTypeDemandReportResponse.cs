/*
 * Carries sale amounts per ledger, category and four type names, plus a GrandTotal that this class
 * does not compute from the rows.
 */
namespace PmsAdvanceOnline.Contracts.Reports;

public class ProductTypeDemandReportResponse
{
    public List<ProductTypeDemandReportRowResponse> Rows { get; set; } = new();
    public decimal GrandTotal { get; set; }
}

public class ProductTypeDemandReportRowResponse
{
    public string LedgerName { get; set; } = string.Empty;
    public string CategoryName { get; set; } = string.Empty;
    /// <summary>
    /// TypeOne to TypeFour are four separate string columns, each empty by default.
    /// </summary>
    public string TypeOne { get; set; } = string.Empty;
    public string TypeTwo { get; set; } = string.Empty;
    public string TypeThree { get; set; } = string.Empty;
    public string TypeFour { get; set; } = string.Empty;
    public decimal TotalSaleAmount { get; set; }
}
