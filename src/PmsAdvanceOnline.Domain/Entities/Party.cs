namespace PmsAdvanceOnline.Domain.Entities;

public class Party
{
    public int Id { get; set; }

    public int? PCode { get; set; }

    public string? PName { get; set; }

    public string? Address1 { get; set; }

    public string? Address2 { get; set; }

    public string? City { get; set; }

    public string? State { get; set; }

    public short? PartyDistrict { get; set; }

    public string? Phone1 { get; set; }

    public string? GstNo { get; set; }

    public string? DlNo { get; set; }

    public string? PartyType { get; set; }

    public string? SlCode { get; set; }

    /// <summary>
    /// The most the party may owe on credit; null or zero means no limit is set.
    /// </summary>
    public double? CreditLimit { get; set; }

    /// <summary>
    /// What the party owed before its first invoice in this database.
    /// </summary>
    public double? OpeningBalance { get; set; }
}
