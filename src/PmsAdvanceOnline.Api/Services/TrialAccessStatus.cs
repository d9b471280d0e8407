namespace PmsAdvanceOnline.Api.Services;

/// <summary>
/// State of the trial at the moment it was read. Dates are calendar days (UTC).
/// </summary>
public class TrialAccessStatus
{
    public bool IsActive { get; set; }
    public DateTime? StartDate { get; set; }
    /// <summary>
    /// First day on which the trial is no longer active.
    /// </summary>
    public DateTime? ExpiresOn { get; set; }
    public int TrialDays { get; set; }
    public int DaysRemaining { get; set; }
    public string Message { get; set; } = string.Empty;
}
