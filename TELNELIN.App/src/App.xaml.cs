using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using TELNELIN.App.Services;
using TELNELIN.App.Views;
using TELNELIN.Core;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Import;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;
using TELNELIN.Core.Updates;
using TELNELIN.Core.Wardrobe;
using TELNELIN.Detection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;
using Sentry;

namespace TELNELIN.App;
/// <summary>
/// Provides application-specific behavior to supplement the default Application class.
/// </summary>
[global::WinRT.WinRTExposedType(typeof(global::WinRT.TELNELIN_AppVtableClasses.TELNELIN_App_AppWinRTTypeDetails))]
[global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.IApplicationOverrides")]
public partial class App : Application, IXamlMetadataProvider
{
    /// <summary>
    /// The app's service container. Set in the constructor.
    /// </summary>
    public static IServiceProvider Services { get; private set; } = null!;

    /// <summary>
    /// The current main window, or null before launch.
    /// </summary>
    public static Window? MainWindow { get; private set; }

    /// <summary>
    /// True once the main window's UI lifetime has ended.
    /// </summary>
    public static bool IsClosing => UiLifetime.App.HasEnded;

    private static readonly CancellationTokenSource BackgroundPassesShutdown = new();

    /// <summary>
    /// Initializes the singleton application object. This is the first line of authored code
    /// executed, and as such is the logical equivalent of main() or WinMain().
    /// </summary>
    public App()
    {
        InitializeComponent();

        // Last-resort safety net: if something we didn't wrap (an async void, a callback from
        // the media stack) still gets through to Application.UnhandledException, record it to
        // the local crash log instead of taking the window down with no explanation.
        UnhandledException += static (_, e) => Crash.Record(e.Message, e.Exception);
        AppDomain.CurrentDomain.UnhandledException +=
            static (_, e) =>
            {
                // A non-terminating report is already seen by other handlers or is survivable.
                // Recording it here would also use up the single Crash.Record slot before the
                // fatal one arrives.
                if (e.IsTerminating)
                    Crash.Record((e.ExceptionObject as Exception)?.Message ?? "unhandled exception",
                        e.ExceptionObject as Exception);
            };

        // This must come before the observer and the calls below, since they all resolve from
        // Services. Crash.Record checks for null in case a fault arrives earlier than this.
        Services = ConfigureServices();

        // The shared library reports fire-and-forget faults through a hook rather than
        // referencing the app's logger. Route them to the setup log, so a fault in background
        // work (thumbnail rendering, stripped-copy cleanup, update feed) leaves a trace instead
        // of vanishing. Set before any background work is started.
        FireAndForgetExtensions.Observer = static (operation, exception) =>
            SetupLog.Write(Services.GetRequiredService<AppPaths>(),
                $"background task '{operation}' faulted{Environment.NewLine}{exception}");

        // Re-publish a crash report that a previous run queued while offline.
        Services.GetRequiredService<ICrashUploadService>().Refresh();
        // This runs before OnLaunched builds the window, so ReswStrings, a singleton, loads in the
        // override language.
        ApplyLanguageFromSettings();
    }

    /// <summary>
    /// Invoked when the application is launched.
    /// </summary>
    /// <param name="args">Details about the launch request and process.</param>
    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        // The animation gate needs the dispatcher to yank a running storyboard over to its
        // else-value; without it, turning the setting off mid-run does nothing until the next
        // state change.
        DesignSystem.MotionSettings.Initialize(Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread());

        // Same reason as MotionSettings: palette transitions animate against the element's own
        // resources, which costs a dispatcher.
        DesignSystem.ThemeSettings.Initialize(Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread());

        // The saved theme and accent are applied before the shell window is built, so its first
        // frame uses them instead of switching after it appears.
        var ui = new Views.InterfaceSettingsStore(Services.GetRequiredService<AppPaths>()).Load();
        DesignSystem.ThemeSettings.Theme = ui.Theme;
        DesignSystem.ThemeSettings.Accent = ui.Accent;

        // These are async void and return at their first await. The passes after this line start
        // without waiting for the scan, and their order only sets the order they begin in. Faults
        // are handled inside StartupPass.RunAsync.
        RunStartupReconciliation();
        SweepThumbnails();
        RefreshSampleThumbnails();
        SweepSetupResidue();
        SweepStrippedCopies();
        RefreshLicense();
        SendUsageCounts();
        RegisterFileAssociation();

        // A .laspack double-click carries its path on the command line when this process is
        // created; queueing it here lets the Inbox view open the bundle once it has mounted.
        var launchBundle = TelnelinFileAssociation.FindBundleArgument(Environment.GetCommandLineArgs().Skip(1));
        // A null result means the command line named no bundle. The app then opens normally with
        // nothing queued.
        if (launchBundle != null)
            Services.GetRequiredService<IBundleLaunchInbox>().Enqueue(launchBundle);

        var journal = Services.GetRequiredService<ISessionJournal>();
        // Work turned away after the UI lifetime has ended is journaled as a skip, naming the site
        // that asked. The hook is set before the first window exists, so nothing that runs during
        // window creation escapes it.
        UiLifetime.App.TurnedAway = site => journal.Record(JournalEventKind.Skip, "UiClosedSkip",
            new Dictionary<string, string> { ["site"] = site });

        var window = MainWindow = CreateShellWindow();
        window.Activate();

        // The report of the previous run's ending waits until a window exists, so the window
        // shows up first.
        Program.PreviousSession?.Record(journal);

        // A bundle launched while this process is already running arrives through the handoff;
        // it is handled on the window's own thread.
        var dispatcher = Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread();
        // Handoff callbacks may arrive on another thread. Marshalling them through the UI
        // dispatcher keeps access to window and inbox state on the UI thread. If the enqueue
        // fails, the batch is dropped.
        Program.Handoff?.Start(bundles => dispatcher.TryEnqueue(() => OnLaunchHandoff(bundles)));

        // A deliberate crash for testing crash capture: with TELNELIN_CRASH_TEST=1, an unhandled
        // exception on a background thread brings the app down after five seconds.
        var crashRequest = Environment.GetEnvironmentVariable("TELNELIN_CRASH_TEST");
        // Only the exact value "1" enables this. Any other value, or an unset variable, does
        // nothing.
        if (crashRequest == "1")
            new Thread(() =>
            {
                Thread.Sleep(TimeSpan.FromSeconds(5));
                throw new InvalidOperationException(
                    "TELNELIN_CRASH_TEST crash at " + Path.Combine(Path.GetTempPath(), "verify-scrub"));
            }).Start();
    }

    /// <summary>
    /// Registers the .laspack / .lasprefab file association when this process knows which
    /// executable it was launched from (unpackaged runs; a failed registration is logged, not
    /// fatal — the app still imports bundles launched normally).
    /// </summary>
    internal static void RegisterFileAssociation()
    {
        try
        {
            var exe = Environment.ProcessPath;
            // ProcessPath can be null or empty, for example when the host cannot determine the
            // executable. Registration is then skipped without logging.
            if (!string.IsNullOrEmpty(exe))
                TelnelinFileAssociation.EnsureRegistered(
                    exe, Services.GetRequiredService<ILocalizedStrings>()["FileAssociation_FriendlyTypeName"]);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Security.SecurityException)
        {
            SetupLog.Write(Services.GetRequiredService<AppPaths>(),
                $"file association registration failed{Environment.NewLine}{ex}");
        }
    }

    /// <summary>
    /// Another double-click (or re-run) launched a bundle while this process was already up:
    /// bring the window forward and queue the bundle for the Inbox.
    /// </summary>
    private static void OnLaunchHandoff(IReadOnlyList<string> bundlePaths)
    {
        var window = MainWindow;
        if (window != null)
        {
            // Restore first: Activate alone raises a maximized window above others but leaves a
            // manually minimized one behind the window it was asked to surface.
            if (window.AppWindow.Presenter is OverlappedPresenter { State: OverlappedPresenterState.Minimized } presenter)
                presenter.Restore();
            window.Activate();
        }

        var inbox = Services.GetRequiredService<IBundleLaunchInbox>();
        foreach (var path in bundlePaths)
            if (!string.IsNullOrWhiteSpace(path)) inbox.Enqueue(path);
    }

    private static Window CreateShellWindow()
    {
        var shell = new AppShell();
        var window = new Window
        {
            Title = Services.GetRequiredService<ILocalizedStrings>()["AppTitle"],
            Content = shell,
        };
        window.Closed += (_, _) =>
        {
            // Only the current main window's close ends the app's UI lifetime; a window replaced
            // by RecreateMainWindow does not.
            if (ReferenceEquals(MainWindow, window))
            {
                UiLifetime.App.End();

                Services.GetRequiredService<ISessionJournal>()
                    .Record(JournalEventKind.BlindSpot, "AppClosing", null);

                // This cancels the token given to the prefab structure backfill, so that pass
                // stops with the window instead of running on against a closing app. The source is
                // never reset, so it is cancelled once per process and cannot be reused after the
                // main window closes.
                BackgroundPassesShutdown.Cancel();

                Services.GetRequiredService<PrefabStructureBackfill>().Shutdown();
            }
        };

        window.AppWindow.TitleBar.ExtendsContentIntoTitleBar = true;
        shell.Attach(window);
        SessionEndWatch.Attach(window, Program.Marker);
        ApplyMinimumWindowSize(window);
        Services.GetRequiredService<TaskbarProgressService>().Attach(window);
        window.AppWindow.SetIcon(Path.Combine(AppContext.BaseDirectory, "Assets", "telnelin.ico"));

        // The rasterization scale the minimum size was last set for. The window can be
        // created before its DPI is known (secondary display, small physical screen) and
        // then jump to 150% without changing the logical size, so only a DPI change can
        // trigger the re-apply.
        bool watchingDpi = false;
        ((FrameworkElement)shell).Loaded += (_, _) =>
        {
            // Loaded can fire more than once, for example when content is re-parented. The flag
            // makes sure only one Changed handler is attached per window.
            if (watchingDpi || ((UIElement)shell).XamlRoot is not { } xamlRoot) return;
            watchingDpi = true;
            double appliedScale = xamlRoot.RasterizationScale;
            xamlRoot.Changed += (root, _) =>
            {
                // Changed also fires for size and visibility changes. Comparing the scale limits
                // the re-apply to real DPI changes, such as moving from 100% (scale 1.0) to 150%
                // (1.5).
                if (root.RasterizationScale != appliedScale)
                {
                    appliedScale = root.RasterizationScale;
                    ApplyMinimumWindowSize(window);
                }
            };
        };
        return window;
    }

    /// <summary>
    /// OverlappedPresenter.PreferredMinimumWidth/Height are in physical pixels, so the 800x600
    /// minimum is scaled by the window's DPI. GetDpiForWindow is used rather than
    /// XamlRoot.RasterizationScale, which is not available until the visual tree is attached.
    /// </summary>
    private static void ApplyMinimumWindowSize(Window window)
    {
        // Only an overlapped presenter carries minimum sizes. Under any other presenter the window
        // is left unconstrained.
        if (window.AppWindow.Presenter is not OverlappedPresenter presenter) return;
        // GetDpiForWindow returns 96 at 100% scaling. At 144 DPI the scale is 1.5, which gives a
        // minimum of 1200x900 physical pixels. The casts truncate toward zero.
        double uiScale = GetDpiForWindow(
            WinRT.Interop.WindowNative.GetWindowHandle(window)) / 96.0;
        presenter.PreferredMinimumWidth = (int)(800 * uiScale);
        presenter.PreferredMinimumHeight = (int)(600 * uiScale);
    }

    [DllImport("user32.dll")]
    private static extern uint GetDpiForWindow(nint hwnd);

    /// <summary>
    /// Runs the startup data scan, then starts the download watcher and resumes pending
    /// extractions.
    /// </summary>
    private static async void RunStartupReconciliation()
    {
        await RunStartupPassAsync("data doctor scan", static async () =>
        {
            var report = await Services.GetRequiredService<IDataDoctor>()
                .RunAsync(DataDoctorDepth.RowsOnly);
            if (report.RecordsRepaired > 0 || report.NeedsAttention)
                Services.GetRequiredService<ISessionJournal>().Record(JournalEventKind.Skip, "DataDoctorScan",
                    new Dictionary<string, string>(StringComparer.Ordinal)
                    {
                        ["scanned"] = report.RecordsScanned.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        ["repaired"] = report.RecordsRepaired.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        ["quarantined"] = report.RecordsQuarantined.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    });
        });

        // Started after the data scan has finished.
        StartDownloadWatcher();

        // Pending extractions are resumed after the scan as well.
        ResumePendingExtractions();
    }

    private static async void ResumePendingExtractions()
    {
        await RunStartupPassAsync("extraction resume", static async () =>
        {
            // The storage migration runs first; the structure backfill is started before the
            // resumed extractions rather than waited on.
            await Services.GetRequiredService<ManagedStorageMigrator>().MigrateAsync();
            // This is fire-and-forget. Its token is cancelled when the main window closes, and
            // PrefabStructureBackfill.Shutdown is called there as well.
            BackfillPrefabStructures();
            await Services.GetRequiredService<IImportIntakeService>().ExtractPendingAsync();
        });
    }

    private static async void BackfillPrefabStructures()
    {
        await RunStartupPassAsync("prefab structure backfill", () =>
            Services.GetRequiredService<PrefabStructureBackfill>()
                .RefreshLibraryAsync(BackgroundPassesShutdown.Token));
    }

    private static async void SweepThumbnails()
    {
        await RunStartupPassAsync("thumbnail sweep", () =>
            Services.GetRequiredService<IThumbnailJanitor>().SweepAsync());
    }

    private static async void RefreshSampleThumbnails()
    {
        await RunStartupPassAsync("sample thumbnails", () =>
            Services.GetRequiredService<TELNELIN.Core.Samples.ISampleAvatarService>().RefreshThumbnailsAsync());
    }

    private static async void SweepSetupResidue()
    {
        await RunStartupPassAsync("setup residue sweep", () =>
            Services.GetRequiredService<ISetupResidueJanitor>().SweepAsync());
    }

    private static async void SweepStrippedCopies()
    {
        await RunStartupPassAsync("stripped copy sweep", () => Task.Run(() =>
            UnityPackageStripper.SweepEntryCopies(UnityPackageStripper.DefaultCacheDirectory,
                TimeSpan.FromDays(1), DateTime.UtcNow)));
    }

    private static async void RefreshLicense()
    {
        await RunStartupPassAsync("license refresh", () =>
            Services.GetRequiredService<TELNELIN.Licensing.ILicenseService>().RefreshAsync());
    }

    private static async void SendUsageCounts()
    {
        await RunStartupPassAsync("usage counts", () =>
            Services.GetRequiredService<IUsageCounter>().FlushAsync());
    }

    private static Task RunStartupPassAsync(string passName, Func<Task> work)
        => StartupPass.RunAsync(Services.GetRequiredService<AppPaths>(), passName, work);

    /// <summary>
    /// Watching the Downloads folder is convenience, not a feature the import depends on: a
    /// failure here (the folder missing or unwatchable) logs and leaves the manual Import
    /// button as the path, rather than presenting an application exception for something the
    /// operator never asked for.
    /// </summary>
    private static void StartDownloadWatcher()
    {
        try
        {
            Services.GetRequiredService<IImportIntakeService>().StartWatching();
        }
        catch (Exception ex) when (ex is IOException or ArgumentException)
        {
            SetupLog.Write(Services.GetRequiredService<AppPaths>(),
                $"download watcher did not start; browser downloads import manually until the folder is fixed{Environment.NewLine}{ex}");
        }
    }

    /// <summary>Replaces the main window with a new one and closes the old one.</summary>
    public static void RecreateMainWindow()
    {
        var old = MainWindow;
        // The new window is created and activated before the old one closes. This keeps at least
        // one window open throughout, and lets the old window's Closed handler see that it is no
        // longer the main window.
        MainWindow = CreateShellWindow();
        MainWindow.Activate();
        old?.Close();
    }

    /// <summary>
    /// Applies the saved UI language override if one is set. Called once at launch, before
    /// the main window is created, so its strings — loaded once in Services — are already in
    /// the right language. The override is process-wide; changing it takes effect on the next
    /// launch.
    /// </summary>
    private static void ApplyLanguageFromSettings()
    {
        var language = Services.GetRequiredService<IAppSettingsService>().Current.Language;
        // An empty or null language leaves the system default in place, and any earlier override
        // is not cleared.
        if (!string.IsNullOrEmpty(language))
            Microsoft.Windows.Globalization.ApplicationLanguages.PrimaryLanguageOverride = language;
    }

    /// <summary>
    /// Production uses the release default; the TELNELIN_LICENSING_WORKER and TELNELIN_LICENSING_POLAR_API
    /// environment variables override the endpoints (diagnostics aid, not a settings feature). A malformed
    /// value silently falls back to the default rather than failing startup.
    /// </summary>
    private static TELNELIN.Licensing.LicensingOptions CreateLicensingOptions()
    {
        var defaults = new TELNELIN.Licensing.LicensingOptions();
        // A null, relative or malformed value fails TryCreate, so that endpoint keeps its default.
        return new TELNELIN.Licensing.LicensingOptions
        {
            WorkerBase = Uri.TryCreate(Environment.GetEnvironmentVariable("TELNELIN_LICENSING_WORKER"), UriKind.Absolute, out var worker)
                ? worker : defaults.WorkerBase,
            PolarApiBase = Uri.TryCreate(Environment.GetEnvironmentVariable("TELNELIN_LICENSING_POLAR_API"), UriKind.Absolute, out var polar)
                ? polar : defaults.PolarApiBase,
        };
    }

    /// <summary>
    /// Wraps the journal with the session marker when one exists, so native fatals route to
    /// the same local report as managed crashes.
    /// </summary>
    private static ISessionJournal WithSessionMarker(ISessionJournal journal)
        => Program.Marker is { } marker ? new SessionMarkerJournal(journal, marker) : journal;

    /// <summary>
    /// Builds the app's service container.
    /// </summary>
    private static ServiceProvider ConfigureServices()
    {
        var services = new ServiceCollection();
        services.AddTelnelinCore();
        services.AddTelnelinDetection();
        services.AddSingleton<ICrashUploadService, CrashUploadService>();
        services.AddSingleton<IProblemContact>(sp => new ProblemContact(
            sp.GetRequiredService<IAppSettingsService>(),
            () => sp.GetRequiredService<ISessionJournal>(),
            ProblemReporter.SendContactAsync));
        services.AddSingleton<IProblemReporter>(sp => new ProblemReporter(
            sp.GetRequiredService<IAppSettingsService>(),
            () => sp.GetRequiredService<ISessionJournal>(),
            sp.GetRequiredService<IProblemContact>()));
        // The journal decorators wrap from the inside out. The session journal writes the record,
        // then Sentry breadcrumbs and usage counting see it, then goodbye context and problem
        // reporting. The session marker, when present, is the outermost layer.
        services.AddSingleton<ISessionJournal>(sp => WithSessionMarker(new ProblemJournal(
            new GoodbyeContextJournal(
                new UsageJournal(
                    new SentryBreadcrumbJournal(
                        new SessionJournalService(
                            sp.GetRequiredService<AppPaths>(),
                            sp.GetRequiredService<IAppSettingsService>(),
                            sessionId: Program.Marker?.SessionId)),
                    sp.GetRequiredService<IUsageCounter>()),
                sp.GetRequiredService<IAppSettingsService>(),
                sp.GetRequiredService<AppPaths>()),
            sp.GetRequiredService<IProblemReporter>(),
            openDialog: () => sp.GetRequiredService<IUnityEditorHost>().OpenDialog())));
        // Usage options read the installed update channel, so IUpdateService is resolved the first
        // time the counter is built.
        services.AddSingleton<IUsageCounter>(sp => new UsageCounter(
            sp.GetRequiredService<AppPaths>(),
            sp.GetRequiredService<IAppSettingsService>(),
            UsageOptions.For(
                sp.GetRequiredService<IUpdateService>().InstalledChannel,
                AppVersion.Current),
            new HttpUsageTransport(sp.GetRequiredService<System.Net.Http.HttpClient>())));
        // The options are built once when the container is configured. Changing the environment
        // variable later has no effect in this process.
        services.AddSingleton<TELNELIN.Licensing.LicensingOptions>(CreateLicensingOptions());
        services.AddSingleton<TELNELIN.Licensing.ILicenseStore>(
            sp => new TELNELIN.Licensing.LicenseStore(sp.GetRequiredService<AppPaths>().LicensingDirectory));
        services.AddSingleton<TELNELIN.Licensing.IDisplayPricesStore>(
            sp => new TELNELIN.Licensing.DisplayPricesStore(sp.GetRequiredService<AppPaths>().CacheDirectory));
        services.AddSingleton<TELNELIN.Licensing.ILicensingWorkerClient, TELNELIN.Licensing.LicensingWorkerClient>();
        services.AddSingleton<TELNELIN.Licensing.IPolarPortalClient, TELNELIN.Licensing.PolarPortalClient>();
        services.AddSingleton<TELNELIN.Licensing.ILicenseService, TELNELIN.Licensing.LicenseService>();
        services.AddSingleton<TELNELIN.Licensing.ILicenseContext, TELNELIN.Licensing.LiveLicenseContext>();
        services.AddSingleton<TELNELIN.Licensing.IPurchaseWorkerClient, TELNELIN.Licensing.PurchaseWorkerClient>();
        services.AddSingleton<TELNELIN.Licensing.IPolarCustomerApiClient, TELNELIN.Licensing.PolarCustomerApiClient>();
        services.AddSingleton<TELNELIN.Licensing.IPurchaseFlowService, TELNELIN.Licensing.PurchaseFlowService>();
        services.AddSingleton<TELNELIN.Licensing.IPlanUpgradeService, TELNELIN.Licensing.PlanUpgradeService>();
        services.AddSingleton<TELNELIN.Licensing.ISubscriptionInfoService, TELNELIN.Licensing.SubscriptionInfoService>();
        services.AddSingleton<ILocalizedStrings, ReswStrings>();
        services.AddSingleton<IUpdateFeedSource, VelopackUpdateFeedSource>();
        services.AddSingleton<TELNELIN.Core.Updates.IUpdateService, TELNELIN.Core.Updates.UpdateService>();
        services.AddSingleton<TELNELIN.Core.Import.IStoreNavigator, TELNELIN.Core.Import.StoreNavigator>();
        services.AddSingleton<IBundleLaunchInbox, BundleLaunchInbox>();
        services.AddSingleton<TaskbarProgressService>();
        services.AddSingleton<IUnityMissingRecovery, UnityMissingRecovery>();
        services.AddSingleton<IEditorLowDiskPrompt, EditorLowDiskPrompt>();
        services.AddTransient<TELNELIN.App.ViewModels.ProjectsViewModel>();
        services.AddTransient<TELNELIN.App.ViewModels.SettingsViewModel>();
        services.AddTransient<TELNELIN.App.ViewModels.WardrobeViewModel>();
        services.AddTransient<TELNELIN.App.ViewModels.WardrobeLibraryViewModel>();
        services.AddTransient<TELNELIN.App.ViewModels.LibraryTexturesViewModel>();
        services.AddTransient<TELNELIN.App.ViewModels.AbilitiesViewModel>();
        services.AddTransient<TELNELIN.App.ViewModels.TransformViewModel>();
        services.AddTransient<TELNELIN.App.ViewModels.CustomizePanelViewModel>();
        services.AddTransient<TELNELIN.App.ViewModels.PreviewViewModel>();
        services.AddTransient<TELNELIN.App.ViewModels.HistoryViewModel>();
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// Records a crash to a log that survives the window going away, so "the app closed
    /// itself" leaves a trace a user can report instead of an Application Error event that
    /// carries the exception type and nothing else.
    /// </summary>
    /// <remarks>
    /// TELNELIN.App is unpackaged, so the file goes to the per-user temp directory rather than a
    /// packaged app's local data folder. Written with plain file I/O on purpose: this path
    /// runs precisely when services may be unavailable.
    /// </remarks>
    private static class Crash
    {
        private static int _recorded;

        /// <summary>
        /// Only the first call in the process writes anything: the exchange sets the flag to 1 and
        /// every later call, from any thread, returns at once. The flag is never reset.
        /// </summary>
        public static void Record(string message, Exception? exception)
        {
            // Eight rapid keystrokes through a half-broken handler is eight entries that all
            // say the same thing; the first one is the useful one.
            if (Interlocked.Exchange(ref _recorded, 1) != 0) return;
            try
            {
                // This uses local time with its offset (round-trip format), so the log shows both
                // the user's clock and its offset from UTC.
                var line = $"[{DateTimeOffset.Now:O}] {message}{Environment.NewLine}{exception}{Environment.NewLine}{Environment.NewLine}";
                // The traces name account and machine folders, so they are scrubbed first.
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "telnelin-crash.log"), PrivacyScrub.Scrub(line));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
            }

            // Services can be the reason we are here, so every step below is allowed to fail.
            try { Services?.GetService<ICrashReportWriter>()?.Record(message, exception); }
            catch { }

            // Native-fault trail for the crash collector.
            try { Program.Marker?.MarkCrash(SentrySdk.IsEnabled); }
            catch { }
        }
    }
}
