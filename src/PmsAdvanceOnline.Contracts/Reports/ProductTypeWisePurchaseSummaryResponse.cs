/*
 * Carries net purchase values per debit ledger, category and four type names. TotalNetValue is
 * stored beside the rows rather than summed here.
 */
namespace PmsAdvanceOnline.Contracts.Reports;

public class ProductTypeWisePurchaseSummaryResponse
{
    public List<ProductTypeWisePurchaseSummaryRowResponse> Rows { get; set; } = new();
    public decimal TotalNetValue { get; set; }
}

public class ProductTypeWisePurchaseSummaryRowResponse
{
    public string DebitLedgerName { get; set; } = string.Empty;
    public string CategoryName { get; set; } = string.Empty;
    /// <summary>
    /// The four type columns are separate strings, each empty by default.
    /// </summary>
    public string TypeOne { get; set; } = string.Empty;
    public string TypeTwo { get; set; } = string.Empty;
    public string TypeThree { get; set; } = string.Empty;
    public string TypeFour { get; set; } = string.Empty;
    public decimal TotalNetValue { get; set; }
}
