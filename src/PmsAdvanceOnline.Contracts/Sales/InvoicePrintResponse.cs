namespace PmsAdvanceOnline.Contracts.Sales;

/// <summary>
/// A sales invoice laid out for printing, with company, buyer, totals and lines.
/// </summary>
public class InvoicePrintResponse
{
    public string InvoiceNo { get; set; } = string.Empty;
    public DateTime? InvoiceDate { get; set; }
    public double? SaleReturn { get; set; }
    /// <summary>
    /// The company fields are nullable with no default, unlike the party and transport strings
    /// below, which start as empty strings.
    /// </summary>
    public string? CompanyName { get; set; }
    public string? CompanyAddress { get; set; }
    public string? CompanyContact { get; set; }
    public string? CompanyGstNo { get; set; }
    public string? CompanySignature { get; set; }
    public string PartyName { get; set; } = string.Empty;
    public string BuyerGroupName { get; set; } = string.Empty;
    public string? BuyerDlNo { get; set; }
    public string? BuyerAddress { get; set; }
    public string? BuyerGstNo { get; set; }
    public string TransportType { get; set; } = string.Empty;
    public string VehicleType { get; set; } = string.Empty;
    public string VehicleNo { get; set; } = string.Empty;
    public string DriverName { get; set; } = string.Empty;
    public string DriverMobile { get; set; } = string.Empty;
    public int? DueDays { get; set; }
    public DateTime? DueDate { get; set; }
    public string Narration { get; set; } = string.Empty;
    public double? TotalQty { get; set; }
    public double? GrossTotal { get; set; }
    public double? Discount { get; set; }
    /// <summary>
    /// The only total that is not nullable, so it always carries a number.
    /// </summary>
    public double NetTotal { get; set; }
    public double? TotalTax { get; set; }
    public double? SgstTotal { get; set; }
    public double? CgstTotal { get; set; }
    /// <summary>
    /// Starts empty, so an invoice without lines has an empty list, not null.
    /// </summary>
    public List<InvoiceLine> Lines { get; set; } = new();
}

/// <summary>
/// One printed line. Every number and the expiry date are nullable, so a blank cell stays distinct
/// from a zero.
/// </summary>
public class InvoiceLine
{
    public string ProductName { get; set; } = string.Empty;
    public string PackingName { get; set; } = string.Empty;
    public double? Qty { get; set; }
    public double? FreeQty { get; set; }
    public string BatchNo { get; set; } = string.Empty;
    public DateTime? ExpiryDate { get; set; }
    public double? Gst { get; set; }
    public double? Rate { get; set; }
    public double? Amount { get; set; }
    public double? LineSubTotal { get; set; }
}
