namespace PmsAdvanceOnline.Domain.Entities;

/// <summary>
/// An order placed on the online ordering platform by a customerlogin account (CustId = custid).
/// Status is text such as pending, delivered or cancelled.
/// </summary>
public class WebOrder
{
    public int Id { get; set; }

    public string? OrderNo { get; set; }

    public int? CustId { get; set; }

    public DateTime? OrderDate { get; set; }

    public string? Status { get; set; }

    public double? Amount { get; set; }
}
