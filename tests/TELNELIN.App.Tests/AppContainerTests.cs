using System.Reflection;
using TELNELIN.App;
using TELNELIN.App.Services;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Import;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;
using TELNELIN.Core.Updates;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TELNELIN.App.Tests;

/// <summary>
/// The App's own container, built by <c>App.ConfigureServices</c> as the App's constructor builds it.
/// Each test points the per-user data folder at a temp folder first (AppPaths roots there), so the
/// tests run one after another in this class.
/// </summary>
[Collection(NewAvatarTests.PerUserFolders)]
public sealed class AppContainerTests : IDisposable
{
    private readonly string _home = Directory.CreateTempSubdirectory("telnelin-app-").FullName;
    private readonly ServiceProvider _services;

    public AppContainerTests()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _home);
        _services = (ServiceProvider)typeof(App)
            .GetMethod("ConfigureServices", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, null)!;
    }

    public void Dispose()
    {
        _services.Dispose();
        Directory.Delete(_home, recursive: true);
    }

    [Fact]
    public void The_services_the_App_registers_resolve_outside_WinUI()
    {
        Type[] registered =
        [
            typeof(ICrashUploadService), typeof(IProblemContact), typeof(IProblemReporter), typeof(ISessionJournal),
            typeof(IUsageCounter), typeof(TELNELIN.Licensing.LicensingOptions), typeof(TELNELIN.Licensing.ILicenseStore),
            typeof(TELNELIN.Licensing.IDisplayPricesStore), typeof(TELNELIN.Licensing.ILicensingWorkerClient),
            typeof(TELNELIN.Licensing.IPolarPortalClient), typeof(TELNELIN.Licensing.ILicenseService),
            typeof(TELNELIN.Licensing.ILicenseContext), typeof(TELNELIN.Licensing.IPurchaseWorkerClient),
            typeof(TELNELIN.Licensing.IPolarCustomerApiClient), typeof(TELNELIN.Licensing.IPurchaseFlowService),
            typeof(TELNELIN.Licensing.IPlanUpgradeService), typeof(TELNELIN.Licensing.ISubscriptionInfoService),
            typeof(ILocalizedStrings), typeof(IUpdateFeedSource), typeof(IUpdateService), typeof(IStoreNavigator),
            typeof(IBundleLaunchInbox), typeof(IUnityMissingRecovery), typeof(IEditorLowDiskPrompt),
            typeof(TELNELIN.App.ViewModels.SettingsViewModel),
        ];

        foreach (var type in registered)
            Assert.NotNull(_services.GetRequiredService(type));
        // The App's own data stays under the per-user folder the test chose.
        Assert.StartsWith(_home, _services.GetRequiredService<AppPaths>().Root, StringComparison.Ordinal);
    }

    [Fact]
    public void An_event_recorded_through_the_Apps_journal_chain_lands_in_the_session_journal()
    {
        var journal = _services.GetRequiredService<ISessionJournal>();

        journal.Record(JournalEventKind.Lifecycle, "AppLaunched");

        var file = Path.Combine(_services.GetRequiredService<AppPaths>().TelemetryDirectory, "session-journal.jsonl");
        var lines = File.ReadAllLines(file);
        Assert.Contains(lines, l => l.Contains("\"SessionStarted\"", StringComparison.Ordinal));
        Assert.Contains(lines, l => l.Contains("\"AppLaunched\"", StringComparison.Ordinal));
    }

    [Fact]
    public void Bundles_handed_to_the_running_App_are_taken_in_the_order_they_came()
    {
        var inbox = _services.GetRequiredService<IBundleLaunchInbox>();
        var raised = 0;
        inbox.Enqueued += (_, _) => raised++;

        inbox.Enqueue("/downloads/first.laspack");
        inbox.Enqueue("/downloads/second.laspack");

        Assert.Equal(2, raised);
        Assert.Equal("/downloads/first.laspack", inbox.TakePending());
        Assert.Equal("/downloads/second.laspack", inbox.TakePending());
        Assert.Null(inbox.TakePending());
        Assert.Throws<ArgumentException>(() => inbox.Enqueue(""));
    }
}
