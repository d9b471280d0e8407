using System.Globalization;

namespace PmsAdvanceOnline.Api.Services;

/// <summary>
/// The trial begins on the first day the program runs on this machine. That day is recorded once,
/// in a file beside the program's own binaries, and read back each time the state is asked, so the
/// answer is always as of now and no setting moves the start.
/// </summary>
public class TrialAccessService : ITrialAccessService
{
    /// <summary>
    /// The file, in AppContext.BaseDirectory, that holds the first day as yyyy-MM-dd.
    /// </summary>
    public const string StartRecordFileName = "trial-start.txt";

    private const int TrialDays = 30;

    public TrialAccessStatus GetStatus()
    {
        var today = DateTime.UtcNow.Date;
        var recordPath = Path.Combine(AppContext.BaseDirectory, StartRecordFileName);
        if (!File.Exists(recordPath))
        {
            File.WriteAllText(recordPath, today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        }

        // A record that cannot be read does not start the trial again.
        if (!DateTime.TryParseExact(File.ReadAllText(recordPath).Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var startDate))
        {
            return new TrialAccessStatus
            {
                IsActive = false,
                TrialDays = TrialDays,
                Message = "Trial start date is not configured."
            };
        }

        var expiresOn = startDate.AddDays(TrialDays);

        // A recorded day in the future (the clock was set back) does not open the trial early or
        // lengthen it.
        if (startDate > today)
        {
            return new TrialAccessStatus
            {
                IsActive = false,
                StartDate = startDate,
                ExpiresOn = expiresOn,
                TrialDays = TrialDays,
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
            TrialDays = TrialDays,
            DaysRemaining = daysRemaining,
            Message = isActive
                ? $"Trial is active. {daysRemaining} day(s) remaining."
                : "Trial has expired."
        };
    }
}
