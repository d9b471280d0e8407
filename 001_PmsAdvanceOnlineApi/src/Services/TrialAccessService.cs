using Microsoft.Extensions.Options;
using PmsAdvanceOnline.Api.Options;

namespace PmsAdvanceOnline.Api.Services;

/// <summary>
/// Works out the trial state from the "Trial" settings each time it is asked, so the answer is
/// always as of now.
/// </summary>
public class TrialAccessService : ITrialAccessService
{
    /// <summary>
    /// Upper bound on the trial length, so the Days setting can shorten the trial but never extend
    /// it beyond this.
    /// </summary>
    private const int MaxTrialDays = 30;

    private readonly IOptions<TrialOptions> _options;

    public TrialAccessService(IOptions<TrialOptions> options)
    {
        _options = options;
    }

    public TrialAccessStatus GetStatus()
    {
        var options = _options.Value;
        var trialDays = Math.Clamp(options.Days, 0, MaxTrialDays);
        var today = DateTime.UtcNow.Date;

        // Without a start date there is no trial period to be inside of.
        if (options.StartDate is null)
        {
            return new TrialAccessStatus
            {
                IsActive = false,
                TrialDays = trialDays,
                Message = "Trial start date is not configured."
            };
        }

        var startDate = options.StartDate.Value.Date;
        var expiresOn = startDate.AddDays(trialDays);

        // A start date in the future does not open the trial early or lengthen it.
        if (startDate > today)
        {
            return new TrialAccessStatus
            {
                IsActive = false,
                StartDate = startDate,
                ExpiresOn = expiresOn,
                TrialDays = trialDays,
                Message = "Trial has not started yet."
            };
        }

        var daysRemaining = Math.Max(0, (expiresOn - today).Days);
        var isActive = daysRemaining > 0;
        return new TrialAccessStatus
        {
            IsActive = isActive,
            StartDate = startDate,
            ExpiresOn = expiresOn,
            TrialDays = trialDays,
            DaysRemaining = daysRemaining,
            Message = isActive
                ? $"Trial is active. {daysRemaining} day(s) remaining."
                : "Trial has expired."
        };
    }
}
