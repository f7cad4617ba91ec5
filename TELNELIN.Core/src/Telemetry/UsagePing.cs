using System.Globalization;

namespace TELNELIN.Core.Telemetry;

/// <summary>
/// The request a count is, and the names it uses over the wire.
/// </summary>
public static class UsagePing
{
    /// <summary>The milestone's wire name.</summary>
    public static string WireName(UsageMilestone milestone) => milestone switch
    {
        UsageMilestone.SetupDone => "setupDone",
        UsageMilestone.FirstAvatarOpened => "firstAvatarOpened",
        UsageMilestone.FirstUploadSucceeded => "firstUploadSucceeded",
        _ => throw new ArgumentOutOfRangeException(nameof(milestone)),
    };

    /// <summary>The upload's wire name.</summary>
    public static string WireName(UsageUpload upload) => upload switch
    {
        UsageUpload.New => "new",
        UsageUpload.Update => "update",
        _ => throw new ArgumentOutOfRangeException(nameof(upload)),
    };

    /// <summary>
    /// Appends channel and version to every ping; the caller's query is not escaped, so it must
    /// hold only wire names and dates. Throws where the options carry no endpoint, which callers
    /// avoid by checking first.
    /// </summary>
    private static Uri Build(UsageOptions options, string query) =>
        new UriBuilder(options.Endpoint ?? throw new InvalidOperationException(
            "No usage endpoint on this build."))
        {
            Query = $"{query}&channel={Uri.EscapeDataString(options.Channel)}" +
                    $"&version={Uri.EscapeDataString(options.Version)}",
        }.Uri;

    /// <summary>The daily ping.</summary>
    public static Uri Daily(UsageOptions options, string installWeek, bool firstOfWeek, bool firstOfMonth) =>
        Build(options,
            $"kind=daily&week={installWeek}" +
            $"&w={(firstOfWeek ? 1 : 0)}&m={(firstOfMonth ? 1 : 0)}");

    /// <summary>A milestone that has been reached and not yet sent.</summary>
    public static Uri Milestone(UsageOptions options, string installWeek, UsageMilestone milestone) =>
        Build(options, $"kind=milestone&milestone={WireName(milestone)}&week={installWeek}");

    /// <summary>A successful upload, of the given kind.</summary>
    public static Uri Upload(UsageOptions options, string installWeek, UsageUpload upload) =>
        Build(options, $"kind=upload&type={WireName(upload)}&week={installWeek}");

    /// <summary>Monday of the ISO week, as the ping reports it.</summary>
    public static string WeekOf(DateOnly day) =>
        day.AddDays(-(((int)day.DayOfWeek + 6) % 7)).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
}
