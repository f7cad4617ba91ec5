using TELNELIN.App.Services;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;
using Microsoft.UI.Xaml;
using Velopack;
using Velopack.Locators;
using WinRT;

namespace TELNELIN.App;

/// <summary>
/// Hand-rolled entry point, deliberately not the auto-generated XAML <c>Main</c>.
///
/// Two reasons, both load-bearing:
/// <list type="bullet">
/// <item>Velopack must initialise before any UI, and its uninstall hook runs here. It
/// removes the <c>.telnelin</c> registration and the session marker and opens the goodbye
/// survey.</item>
/// <item>Single-instance needs the redirect to happen <em>before</em> any window exists.
/// A second launch must not pay an app start just to discover it lost.</item>
/// </list>
/// The marker cleanup in the hook is best-effort: a hook that throws can hang the uninstaller,
/// which is a far worse outcome than leaving one file behind.
/// </summary>
public static class Program
{
    /// <summary>The registered main instance, or <c>null</c> when another instance already is.</summary>
    internal static LaunchHandoff? Handoff { get; private set; }

    /// <summary>This launch's clean-exit marker, ended once the UI loop has returned.</summary>
    internal static SessionMarker? Marker { get; private set; }

    /// <summary>
    /// How the previous session ended, read by <see cref="SessionMarker.Begin"/> <em>before</em>
    /// this launch wrote its own marker.
    /// </summary>
    internal static PreviousSession PreviousSession { get; private set; }

    /// <summary>
    /// WinUI requires the UI thread to be single-threaded apartment.
    /// </summary>
    [STAThread]
    private static void Main(string[] args)
    {
        // Run processes install and uninstall hooks and may exit the process before the code below
        // runs.
        VelopackApp.Build()
            // Updates are not applied quietly at startup; the app owns applying them.
            .SetAutoApplyOnStartup(false)
            .OnBeforeUninstallFastCallback(version =>
            {
                // Best effort, like the marker cleanup below: an exception here must not escape the
                // hook.
                try { TelnelinFileAssociation.Unregister(); }
                catch (Exception) { /* best effort */ }
                // Without this the tombstone from a real crash survives the uninstall, and
                // reinstalling into the same per-user data folder replays an experience the
                // user has already walked away from.
                try { SessionMarker.DeleteFor(AppPaths.DefaultRoot); }
                catch (Exception) { /* best effort */ }
                // Runs after the cleanup steps, so the survey opens whether or not the marker
                // deletion succeeded.
                GoodbyeSurvey.OpenOnUninstall(
                    version.ToString(),
                    VelopackLocator.CreateDefaultForPlatform().Channel);
            })
            .Run();

        var paths = AppPaths.ForThisRun();
        // Returns null when another instance already holds the main role for these paths.
        Handoff = LaunchHandoff.TryBecomeMain(paths);

        if (Handoff is null)
        {
            // Another instance is already running: forward a `.telnelin` bundle argument, if any,
            // to it and exit.
            var bundle = TelnelinFileAssociation.FindBundleArgument(args);
            // Called even when there is no bundle, so a bare second launch still reaches the
            // running instance through the handoff.
            LaunchHandoff.HandOff(paths, bundle is null ? [] : [bundle]);
            return;
        }

        Marker = new SessionMarker(paths);
        // Begin is called before anything else touches the marker, so PreviousSession reflects the
        // last run rather than this one.
        PreviousSession = Marker.Begin(AppVersion.Current);

        Microsoft.UI.Xaml.Application.Start(p =>
        {
            var context = new Microsoft.UI.Dispatching.DispatcherQueueSynchronizationContext(
                Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread());
            // Async continuations started on the UI thread post back through the dispatcher queue;
            // without this context set before App is constructed, an await inside App startup
            // could resume on a thread pool thread.
            SynchronizationContext.SetSynchronizationContext(context);
            _ = new App();
        });

        // Reached only once the UI loop has returned. A crash or a hard kill in between
        // leaves the marker open, which is the entire point of the marker.
        Marker.EndClean();
    }
}
