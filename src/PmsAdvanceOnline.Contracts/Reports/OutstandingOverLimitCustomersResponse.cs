/*
 * Holds the count of customers with a limit, the count over it, and the summed outstanding and
 * over-limit amounts. It then holds one row per customer.
 */
namespace PmsAdvanceOnline.Contracts.Reports;

/// <summary>
/// Customers whose outstanding (opening balance plus credit invoices) exceeds their credit limit.
/// </summary>
public class OutstandingOverLimitCustomersResponse
{
    public DateTime GeneratedAtUtc { get; set; }
    public int CustomersWithLimit { get; set; }
    public int OverLimitCustomers { get; set; }
    public decimal TotalOutstanding { get; set; }
    public decimal TotalOverLimitAmount { get; set; }
    public List<OutstandingOverLimitCustomerResponse> Customers { get; set; } = new();
}

public class OutstandingOverLimitCustomerResponse
{
    public int CustomerCode { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public string Mobile { get; set; } = string.Empty;
    public decimal CreditLimit { get; set; }
    public decimal OpeningBalance { get; set; }
    public int CreditInvoiceCount { get; set; }
    public decimal CreditSales { get; set; }
    /// <summary>
    /// Outstanding and OverLimitAmount are stored values; this class does not derive them from
    /// OpeningBalance, CreditSales or CreditLimit.
    /// </summary>
    public decimal Outstanding { get; set; }
    public decimal OverLimitAmount { get; set; }
    /// <summary>
    /// This date is nullable, so a customer can have no credit invoice date.
    /// </summary>
    public DateTime? LastCreditInvoiceDate { get; set; }
}
