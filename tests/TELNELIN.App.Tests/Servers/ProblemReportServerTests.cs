/*
 * Sends problem reports and crash reports through a partial container that repeats the App's
 * problem wiring, to a local HTTP server on the port that the DSN variable names. One test reports
 * a problem, waits for the contact offer that follows it, gives a contact, and checks that both
 * envelopes carry the same event id. The other test captures a crash while nothing is listening on
 * the port, checks that it was queued on disk, and then confirms that a later container with the
 * server running sends it.
 */
using Microsoft.Extensions.DependencyInjection;
using TELNELIN.App.Services;
using TELNELIN.Core;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;
using TELNELIN.Stubs.LocalHttpStandIn;
using Xunit;

namespace TELNELIN.App.Tests.Servers;

/// <summary>
/// Problem reports and crash reports, joined as App.ConfigureServices joins ProblemContact,
/// ProblemReporter and CrashUploadService, sent to the local stand-in that TELNELIN_SENTRY_DSN names.
/// </summary>
[Collection(nameof(SentryStandIn))]
public sealed class ProblemReportServerTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("telnelin-problems-").FullName;

    public void Dispose() => Directory.Delete(_root, recursive: true);

    /// <summary>
    /// The session journal is passed as a factory, so ProblemContact and ProblemReporter resolve it
    /// only when they need it instead of when they are constructed.
    /// </summary>
    private ServiceProvider Start()
    {
        var services = new ServiceCollection();
        services.AddSingleton(new AppPaths(Path.Combine(_root, "data")));
        services.AddTelnelinCore();
        services.AddSingleton<ICrashUploadService, CrashUploadService>();
        services.AddSingleton<IProblemContact>(sp => new ProblemContact(
            sp.GetRequiredService<IAppSettingsService>(),
            () => sp.GetRequiredService<ISessionJournal>(),
            ProblemReporter.SendContactAsync));
        services.AddSingleton<IProblemReporter>(sp => new ProblemReporter(
            sp.GetRequiredService<IAppSettingsService>(),
            () => sp.GetRequiredService<ISessionJournal>(),
            sp.GetRequiredService<IProblemContact>()));
        return services.BuildServiceProvider();
    }

    [Fact]
    public async Task A_problem_report_is_sent_and_the_contact_given_for_it_follows()
    {
        // This takes the port that the DSN set at module start names, so the Sentry client posts
        // here.
        using var standIn = LocalHttpStandIn.Start(Path.Combine(_root, "server"), SentryStandIn.Port);
        using var sp = Start();
        var contact = sp.GetRequiredService<IProblemContact>();
        var offered = new TaskCompletionSource();
        // TrySetResult ignores repeats, so further Changed events after the offer appears do no
        // harm.
        contact.Changed += (_, _) => { if (contact.Pending is not null) offered.TrySetResult(); };

        sp.GetRequiredService<IProblemReporter>().OnProblem(new ProblemReport(
            ProblemKind.UploadFailed, "UploadFailed",
            new Dictionary<string, string> { ["stage"] = "build" }, [], DateTimeOffset.UtcNow));
        // The offer arrives after the report has been sent, so the test waits up to twenty seconds
        // for it.
        await offered.Task.WaitAsync(TimeSpan.FromSeconds(20));
        var offer = contact.Pending!;

        Assert.True(await contact.GiveAsync(offer, " someone@example.com ", "It stopped at the build step."));

        // Only posts to the Sentry envelope endpoint are checked.
        var bodies = standIn.Received().Where(r => r.Path == "/api/1/envelope/").Select(r => r.Body).ToList();
        // The "N" format writes the id as 32 hex digits with no hyphens, and both envelopes must
        // contain that form to be linked.
        Assert.Contains(bodies, b => b.Contains("telnelin-problem") && b.Contains("UploadFailed")
            && b.Contains(offer.EventId.ToString("N")));
        Assert.Contains(bodies, b => b.Contains("someone@example.com") && b.Contains("It stopped at the build step.")
            && b.Contains(offer.EventId.ToString("N")));
    }

    [Fact]
    public async Task A_crash_caught_while_offline_is_queued_and_sent_by_the_next_run()
    {
        // The first run has no server to reach: nothing listens on the DSN's port.
        using (var offline = Start())
        {
            // Refresh comes before the capture so that crash upload is set up when the exception
            // is recorded. Disposing the container at the end of the block ends this first run.
            offline.GetRequiredService<ICrashUploadService>().Refresh();
            Sentry.SentrySdk.CaptureException(new InvalidOperationException("editor bridge fell over"));
        }
        var queue = Path.Combine(new AppPaths(Path.Combine(_root, "data")).TelemetryDirectory, "crash-upload");
        // The undelivered crash must still be on disk under crash-upload before the second run
        // starts.
        Assert.NotEmpty(Directory.GetFiles(queue, "*", SearchOption.AllDirectories));

        // The server now listens on the same DSN port, so Refresh in the next container can
        // deliver the queued crash.
        using var standIn = LocalHttpStandIn.Start(Path.Combine(_root, "server"), SentryStandIn.Port);
        using (var online = Start())
        {
            online.GetRequiredService<ICrashUploadService>().Refresh();
        }

        Assert.Contains(standIn.Received(), r => r.Path == "/api/1/envelope/" && r.Body.Contains("editor bridge fell over"));
    }
}

/// <summary>
/// DisableParallelization keeps these tests from running alongside any other collection, because
/// the DSN port and the Sentry SDK are shared by the whole process.
/// </summary>
[CollectionDefinition(nameof(SentryStandIn), DisableParallelization = true)]
public sealed class SentryStandInCollection;
