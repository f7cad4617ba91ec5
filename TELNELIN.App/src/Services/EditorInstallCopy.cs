/*
 * Builds the localized lines the setup window shows while the editor downloads and installs, plus
 * helpers that keep those lines consistent from one report to the next. Describe turns one
 * progress report into a detail line, a time line, a fixed expectation and optional stall lines.
 * Between reports, Aged advances the clock over a quiet spell and IsStale rejects reports that
 * arrive with a lower Sequence. Merge keeps a shown stall until a report replaces or clears it,
 * and BarValue keeps the progress bar from moving backwards.
 */
using System.Globalization;
using TELNELIN.Core.Setup;

namespace TELNELIN.App.Services;

/// <summary>
/// What the setup window's wait shows while the editor downloads and installs.
/// </summary>
public static class EditorInstallCopy
{
    public const string RetryInstallingReasonKey = "DisabledReason_SetupEditorRetryInstalling";

    public static Lines Describe(EditorInstallProgress progress, ILocalizedStrings strings)
    {
        ArgumentNullException.ThrowIfNull(progress);
        ArgumentNullException.ThrowIfNull(strings);
        // With under a minute left, the almost-done wording is used; with no estimate, only
        // elapsed time is shown.
        var time = progress.Remaining is { } left
            ? left < TimeSpan.FromMinutes(1)
                ? strings.Format("SetupEditor_TimeAlmostDoneFormat", Duration(progress.Elapsed, strings))
                : strings.Format("SetupEditor_TimeLeftFormat", Duration(progress.Elapsed, strings), Duration(left, strings))
            : strings.Format("SetupEditor_TimeElapsedFormat", Duration(progress.Elapsed, strings));
        return new Lines(Detail(progress, strings), time, strings["SetupEditor_Expectation"], progress.Stall is { } stall ? Stalled(stall, strings) : null);
    }

    /// <summary>
    /// Arms are tried in order, so exact byte counts win over a fraction, and any phase not listed
    /// falls through to the starting text.
    /// </summary>
    private static string Detail(EditorInstallProgress progress, ILocalizedStrings strings) => progress.Phase switch
    {
        EditorInstallPhase.Downloading when progress is { DoneBytes: { } done, TotalBytes: { } total }
            => strings.Format("SetupEditor_DownloadingOfFormat", Gigabytes(done), Gigabytes(total)),
        EditorInstallPhase.Downloading when progress.Fraction is { } fraction
            => strings.Format("SetupEditor_DownloadingPercentFormat", ((int)(fraction * 100)).ToString(CultureInfo.InvariantCulture)),
        EditorInstallPhase.Downloading => strings["SetupEditor_Downloading"],
        EditorInstallPhase.WaitingForInstaller => strings["SetupEditor_WaitingForInstaller"],
        EditorInstallPhase.Installing when progress is { DoneBytes: { } done, TotalBytes: { } total }
            => strings.Format("SetupEditor_InstallingOfFormat", Gigabytes(done), Gigabytes(total)),
        EditorInstallPhase.Installing when progress.DoneBytes is > 0 and { } done
            => strings.Format("SetupEditor_InstallingSoFarFormat", Gigabytes(done)),
        EditorInstallPhase.Installing => strings["SetupEditor_Installing"],
        _ => strings["SetupEditor_Starting"],
    };

    private static StallLines Stalled(EditorInstallStall stall, ILocalizedStrings strings)
    {
        // Quiet time is rounded to whole minutes, with a floor of one, so 20 seconds still reads
        // as 1.
        var minutes = Math.Max(1, (int)Math.Round(stall.Quiet.TotalMinutes)).ToString(CultureInfo.InvariantCulture);
        var (title, body) = stall.Phase switch
        {
            EditorInstallPhase.WaitingForInstaller => ("SetupEditor_StallTitle", "SetupEditor_StallPermissionMessageFormat"),
            EditorInstallPhase.Installing => ("SetupEditor_StallInstallTitle", "SetupEditor_StallInstallMessageFormat"),
            _ => ("SetupEditor_StallTitle", "SetupEditor_StallDownloadMessageFormat"),
        };
        // RetryReason is filled only when the stall cannot be retried; otherwise it stays null.
        return new StallLines(strings[title], strings.Format(body, minutes), stall.CanRetry ? null : strings[RetryInstallingReasonKey]);
    }

    /// <summary>
    /// Moves the clock on by a quiet spell.
    /// </summary>
    public static EditorInstallProgress Aged(EditorInstallProgress progress, TimeSpan since)
    {
        ArgumentNullException.ThrowIfNull(progress);
        if (since <= TimeSpan.Zero) return progress;
        // Remaining shrinks by the quiet spell and becomes null once it reaches zero. Describe
        // then shows elapsed time only: 3 minutes left, aged by 5 minutes, gives null.
        TimeSpan? remaining = progress.Remaining is { } left ? left - since : null;
        return progress with
        {
            Elapsed = progress.Elapsed + since,
            Remaining = remaining is { } shrunk && shrunk > TimeSpan.Zero ? shrunk : null,
        };
    }

    /// <summary>
    /// Only a strictly lower sequence counts as stale; equal sequences and null reports are kept.
    /// </summary>
    public static bool IsStale(EditorInstallProgress incoming, EditorInstallProgress shown)
        => incoming is not null && shown is not null && incoming.Sequence < shown.Sequence;

    /// <param name="shown">Its stall carries over unless the incoming report has one or clears it.</param>
    public static EditorInstallProgress Merge(EditorInstallProgress incoming, EditorInstallProgress? shown)
        => incoming is { Stall: null, ClearsStall: false } && shown?.Stall is { } stall
            ? incoming with { Stall = stall }
            : incoming;

    /// <summary>
    /// A known percent never shows below the highest value already shown. An unknown one keeps that
    /// value and sets Estimating.
    /// </summary>
    public static (bool Estimating, double Value) BarValue(double? percent, double highestShown)
        => percent is { } shown ? (false, Math.Max(shown, highestShown)) : (true, highestShown);

    /// <summary>
    /// Divides by 1024 cubed and keeps one decimal, so 1610612736 bytes gives "1.5".
    /// </summary>
    internal static string Gigabytes(long bytes) => (bytes / (1024d * 1024 * 1024)).ToString("0.0", CultureInfo.InvariantCulture);

    internal static string Duration(TimeSpan span, ILocalizedStrings strings)
    {
        // Minutes are truncated; 135 minutes reads as 2 hours and 15 minutes, and anything under
        // one minute uses the under-a-minute text.
        var minutes = (long)span.TotalMinutes;
        return minutes >= 1
            ? minutes < 60
                ? strings.Format("SetupEditor_MinutesFormat", minutes.ToString(CultureInfo.InvariantCulture))
                : strings.Format("SetupEditor_HoursMinutesFormat", (minutes / 60).ToString(CultureInfo.InvariantCulture), (minutes % 60).ToString(CultureInfo.InvariantCulture))
            : strings["SetupEditor_UnderAMinute"];
    }

    public sealed record Lines(string Detail, string Time, string Expectation, StallLines? Stall);

    public sealed record StallLines(string Title, string Body, string? RetryReason);
}
