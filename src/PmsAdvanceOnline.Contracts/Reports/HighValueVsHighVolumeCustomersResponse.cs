/*
 * Carries a customer count for a range and a list of items. Each item has an optional invoice
 * date, a NumberOfCustomer count, the party name and address, and the Retrun, Qty, Total and
 * Profit figures as doubles.
 */
namespace PmsAdvanceOnline.Contracts.Reports;

public class HighValueVsHighVolumeCustomersResponse
{
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int CustomerCount { get; set; }
    public List<HighValueVsHighVolumeCustomersItemResponse> Items { get; set; } = new();
}

public class HighValueVsHighVolumeCustomersItemResponse
{
    /// <summary>
    /// This date is nullable, so an item can have no date.
    /// </summary>
    public DateTime? InvoiceDate { get; set; }
    public int NumberOfCustomer { get; set; }
    public string PartyName { get; set; } = string.Empty;
    public string PartyAdd { get; set; } = string.Empty;
    public double Retrun { get; set; }
    public double Qty { get; set; }
    public double Total { get; set; }
    public double Profit { get; set; }
}
