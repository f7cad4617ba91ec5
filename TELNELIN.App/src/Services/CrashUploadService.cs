using TELNELIN.Core.Settings;
using TELNELIN.Core.Storage;
using Sentry;

namespace TELNELIN.App.Services;

/// <summary>
/// Sends crash reports to Sentry while both crash reporting and crash upload are on. Sentry
/// catches the unhandled crash itself; a report it cannot send is kept in the telemetry folder and
/// sent by a later run. Every event and breadcrumb is scrubbed before it leaves
/// (<see cref="SentryEventScrub"/>). Nothing is sent when no destination is built in.
/// </summary>
public sealed class CrashUploadService : ICrashUploadService, IDisposable
{
    /// <summary>
    /// Where reports go. This build has none built in; the TELNELIN_SENTRY_DSN environment
    /// variable names one (diagnostics aid, not a settings feature). Empty means nothing is sent.
    /// </summary>
    public static string Dsn { get; } = Environment.GetEnvironmentVariable("TELNELIN_SENTRY_DSN") ?? string.Empty;

    /// <summary>The release every report names.</summary>
    public static string Release { get; } = "telnelin@" + AppVersion.Current;

    /// <summary>The environment every report names.</summary>
    public static string EnvironmentName => "production";

    private readonly AppPaths _paths;
    private readonly IAppSettingsService _settings;
    private readonly Lock _gate = new();
    private IDisposable? _sdk;

    public CrashUploadService(AppPaths paths, IAppSettingsService settings)
    {
        _paths = paths;
        _settings = settings;
    }

    public void Refresh()
    {
        var current = _settings.Current;
        var on = Dsn.Length > 0 && current.CrashReportingEnabled && current.CrashUploadEnabled;
        lock (_gate)
        {
            if (!on)
            {
                // Turning upload off stops it at once; reports already queued stay on disk.
                _sdk?.Dispose();
                _sdk = null;
                return;
            }
            // Starting the SDK sends what its cache folder holds from an earlier, offline run.
            _sdk ??= SentrySdk.Init(options =>
            {
                options.Dsn = Dsn;
                options.Release = Release;
                options.Environment = EnvironmentName;
                options.SendDefaultPii = false;
                options.AutoSessionTracking = false;
                options.CacheDirectoryPath = Path.Combine(_paths.TelemetryDirectory, "crash-upload");
                options.SetBeforeSend(e => SentryEventScrub.Apply(e));
                options.SetBeforeBreadcrumb(b => SentryEventScrub.Breadcrumb(b));
            });
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            _sdk?.Dispose();
            _sdk = null;
        }
    }
}
