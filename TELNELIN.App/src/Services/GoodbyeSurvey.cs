using System.Globalization;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;

namespace TELNELIN.App.Services;

/// <summary>
/// The goodbye survey, opened in the browser when the app is uninstalled and the person left the
/// survey on. The page is told the version and update channel, and what the goodbye context kept
/// (<see cref="TELNELIN.Core.Telemetry.GoodbyeContextJournal"/>): the last editor start's outcome,
/// the Unity it targeted, and the problems hit with their counts.
/// </summary>
/// <remarks>
/// Runs inside the uninstall hook, before any UI or container exists, so every step is best
/// effort: a failure leaves the survey unopened and never reaches the uninstaller.
/// </remarks>
internal static class GoodbyeSurvey
{
    private const string SurveyUrl = "https://survey.example/goodbye";

    public static void OpenOnUninstall(string version, string? channel)
    {
        try
        {
            var paths = AppPaths.ForThisRun();
            if (!new AppSettingsService(paths).Current.GoodbyeSurveyEnabled)
            {
                return;
            }
            var context = GoodbyeContext.Read(Path.Combine(paths.TelemetryDirectory, "goodbye-context.json"));
            ShellLauncher.TryOpenUrl(Url(version, channel, context));
        }
        catch (Exception)
        {
            // Best effort: a hook that throws can hang the uninstaller.
        }
    }

    /// <summary>The survey address with its query: only what is known is sent.</summary>
    internal static string Url(string version, string? channel, GoodbyeContext.Snapshot context)
    {
        var query = new List<string> { "version=" + Uri.EscapeDataString(version) };
        if (channel is { Length: > 0 }) query.Add("channel=" + Uri.EscapeDataString(channel));
        if (context.Editor is { Length: > 0 } editor) query.Add("editor=" + Uri.EscapeDataString(editor));
        if (context.Unity is { Length: > 0 } unity) query.Add("unity=" + Uri.EscapeDataString(unity));
        if (context.Problems.Count > 0)
        {
            query.Add("problems=" + Uri.EscapeDataString(string.Join(",",
                context.Problems.Select(p => p.Token + ":" + p.Count.ToString(CultureInfo.InvariantCulture)))));
        }
        return SurveyUrl + "?" + string.Join("&", query);
    }
}
