namespace PmsAdvanceOnline.Api.Options;

/// <summary>
/// Bound from the "Trial" configuration section.
/// </summary>
public class TrialOptions
{
    /// <summary>
    /// First day of the trial. Without a start date the trial is not active.
    /// </summary>
    public DateTime? StartDate { get; set; }
    /// <summary>
    /// Length of the trial in days. The service never allows more than its own maximum.
    /// </summary>
    public int Days { get; set; } = 30;
}
