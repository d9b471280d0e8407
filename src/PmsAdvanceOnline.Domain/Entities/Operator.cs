/*
 * Mutable record of a user's account and login fields; it has no methods of its own.
 */
namespace PmsAdvanceOnline.Domain.Entities;

public class Operator
{
    public long Id { get; set; }

    public short Sno { get; set; }

    public string UserName { get; set; } = null!;

    public string? Password { get; set; }

    public short? GroupNo { get; set; }

    public bool Active { get; set; }

    public int? IsEnc { get; set; }

    public int? AllowAppLogin { get; set; }

    public DateTime? LastLoginDate { get; set; }

    /// <summary>
    /// DateOnly keeps no time of day, unlike LastLoginDate above.
    /// </summary>
    public DateOnly? LoginDate { get; set; }

    public DateOnly? LogoutDate { get; set; }

    public bool? Logged { get; set; }

    public string? Node { get; set; }
}
