namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// How much of the customers' buying in the range carries a discount: line (scheme) discounts,
/// invoice cash discounts, and the share of the invoice value that carried either.
/// </summary>
public class SchemeDiscountDependencyResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int TotalCustomers { get; set; }
    public int DependentCustomers { get; set; }
    public int TotalInvoices { get; set; }
    public int DiscountedInvoices { get; set; }
    public int DiscountedLines { get; set; }
    public decimal TotalSalesValue { get; set; }
    public decimal DiscountedSalesValue { get; set; }
    public decimal SchemeDiscount { get; set; }
    public decimal CashDiscount { get; set; }
    public decimal DependencyPercent { get; set; }
    public List<SchemeDiscountDependencyRowResponse> Customers { get; set; } = new();
}

public class SchemeDiscountDependencyRowResponse
{
    public int CustomerCode { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public int InvoiceCount { get; set; }
    public int DiscountedInvoices { get; set; }
    public int DiscountedLines { get; set; }
    public decimal SalesValue { get; set; }
    public decimal DiscountedSalesValue { get; set; }
    public decimal SchemeDiscount { get; set; }
    public decimal CashDiscount { get; set; }
    public decimal DependencyPercent { get; set; }
}
