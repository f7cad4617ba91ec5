using TELNELIN.Core.Telemetry;
using Sentry;

namespace TELNELIN.App.Services;

/// <summary>
/// <see cref="ISessionJournal"/> plus a Sentry breadcrumb for each event, so a crash report that
/// goes out carries the steps before it. Breadcrumbs are kept only while crash upload is on
/// (<see cref="CrashUploadService"/> has started Sentry); they are scrubbed as every Sentry event is.
/// </summary>
public sealed class SentryBreadcrumbJournal : ISessionJournal
{
    private readonly ISessionJournal _inner;

    /// <param name="inner">Where events otherwise go.</param>
    public SentryBreadcrumbJournal(ISessionJournal inner) => _inner = inner;

    /// <inheritdoc />
    public void Record(JournalEventKind kind, string name, IReadOnlyDictionary<string, string>? data = null)
    {
        // The inner journal records first, so Sentry never blocks or drops the event itself.
        _inner.Record(kind, name, data);
        if (!SentrySdk.IsEnabled)
        {
            return;
        }
        var crumb = new Breadcrumb(name, "default", data?.ToDictionary(p => p.Key, p => p.Value), kind.ToString(),
            BreadcrumbLevel.Info);
        SentrySdk.AddBreadcrumb(SentryEventScrub.Breadcrumb(crumb));
    }
}
