/*
 * Holds range totals of customers, invoices, quantity and sales. It then holds one row per
 * customer with its money breakdown, share percent and last invoice date.
 */
namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// Sales of the range by customer: invoices, quantity, gross, cash discount, tax and value.
/// </summary>
public class CustomerWiseSalesResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int TotalCustomers { get; set; }
    public int TotalInvoices { get; set; }
    public decimal TotalQuantity { get; set; }
    public decimal TotalSales { get; set; }
    public List<CustomerWiseSalesRowResponse> Customers { get; set; } = new();
}

public class CustomerWiseSalesRowResponse
{
    public int CustomerCode { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public int InvoiceCount { get; set; }
    public decimal Quantity { get; set; }
    public decimal Gross { get; set; }
    public decimal CashDiscount { get; set; }
    public decimal Tax { get; set; }
    public decimal SalesValue { get; set; }
    /// <summary>
    /// SharePercent is a stored value; this class does not compute it from SalesValue and
    /// TotalSales.
    /// </summary>
    public decimal SharePercent { get; set; }
    /// <summary>
    /// This date is nullable, so a row can have no invoice date.
    /// </summary>
    public DateTime? LastInvoiceDate { get; set; }
}
