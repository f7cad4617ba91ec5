using System.Threading;
using TELNELIN.Core;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Telemetry;
using Sentry;

namespace TELNELIN.App.Services;

/// <summary>
/// The running application's handling of problem reports, following the setting the person
/// has given. When the setting asks for it, one offer is raised; a second problem while it
/// stands is not offered again. An answer that is remembered changes the setting; a single
/// answer leaves it where it is. Failing to send stops here, with no retry. Nothing is sent
/// when no destination is built in.
/// </summary>
public sealed class ProblemReporter : IProblemReporter, IProblemSink
{
    private static readonly TimeSpan FlushTimeout = TimeSpan.FromSeconds(10);

    private readonly IAppSettingsService _settings;
    private readonly Func<ISessionJournal> _journal;
    private readonly IProblemContact _contact;
    private readonly Lock _gate = new();
    private ProblemReport? _pending;

    public ProblemReporter(
        IAppSettingsService settings,
        Func<ISessionJournal> journal,
        IProblemContact contact)
    {
        _settings = settings;
        _journal = journal;
        _contact = contact;
    }

    /// <summary>The report being asked about, or null; the window shows the offer while one stands.</summary>
    public ProblemReport? PendingOffer
    {
        get { lock (_gate) { return _pending; } }
    }

    /// <summary>Raised when the offer appears or is answered, so whoever shows it can react.</summary>
    public event EventHandler? OfferChanged;

    public void OnProblem(ProblemReport report)
    {
        var current = _settings.Current;
        switch (ProblemPolicy.Decide(current.ProblemReportMode, current.CrashUploadEnabled))
        {
            case ProblemDecision.Send:
                Send(report, how: "automatic");
                break;
            case ProblemDecision.Ask:
                lock (_gate)
                {
                    if (_pending != null)
                    {
                        // An offer already stands; this report is dropped rather than queued, so
                        // only one offer is ever raised at a time.
                        return;
                    }
                    _pending = report;
                }
                // Raised outside the lock, so a handler that reads PendingOffer or calls Answer
                // does not contend with the lock held here.
                OfferChanged?.Invoke(this, EventArgs.Empty);
                break;
        }
    }

    public void Answer(ProblemReport report, bool send, bool remember)
    {
        lock (_gate)
        {
            // Only the standing offer is cleared; answering a report that is no longer pending
            // still records and may send, but leaves any newer offer in place.
            if (ReferenceEquals(_pending, report))
            {
                _pending = null;
            }
        }
        OfferChanged?.Invoke(this, EventArgs.Empty);
        if (remember)
        {
            // A remembered answer becomes the setting, so later problems go through Decide as Send
            // or NeverSend without asking again.
            _settings.Update(s => s with
            {
                ProblemReportMode = send ? ProblemReportMode.Always : ProblemReportMode.Never
            });
        }
        _journal().Record(JournalEventKind.Degraded, "ProblemOfferAnswered",
            new Dictionary<string, string>
            {
                ["kind"] = report.Kind.ToString(),
                ["answer"] = send ? "send" : "dontSend",
                ["remembered"] = remember ? "true" : "false"
            });
        if (send)
        {
            Send(report, how: "asked");
        }
    }

    private void Send(ProblemReport report, string how)
    {
        // An empty DSN means no destination is built in, so nothing is sent and nothing is
        // journalled as sent.
        if (CrashUploadService.Dsn.Length == 0)
        {
            return;
        }
        // The upload runs detached; failures surface only through the journal entry, never to the
        // caller.
        SendAndJournalAsync(report, how).FireAndForget("problem report send");
    }

    private async Task SendAndJournalAsync(ProblemReport report, string how)
    {
        // Off the caller's call stack: the caller does not wait for the upload.
        await Task.CompletedTask.ConfigureAwait(ConfigureAwaitOptions.ForceYielding);
        // Stays Empty when the send throws, which the journal then records as not accepted.
        var id = SentryId.Empty;
        try
        {
            id = await ProblemUpload.SendAsync(report, CrashUploadService.Dsn, CrashUploadService.Release,
                CrashUploadService.EnvironmentName, FlushTimeout).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // Failing to send stops here, by design.
        }
        // Sentry returns an empty id when it did not take the event, so only a real id leads to a
        // contact offer.
        var accepted = id != SentryId.Empty;
        _journal().Record(JournalEventKind.Degraded, "ProblemReportSent",
            new Dictionary<string, string>
            {
                ["kind"] = report.Kind.ToString(),
                ["how"] = how,
                ["accepted"] = accepted ? "true" : "false"
            });
        if (accepted)
        {
            // The contact offer carries the accepted event id, which a later note is attached to.
            _contact.Offer(report.Kind, id);
        }
    }

    /// <summary>
    /// The person's own note goes to the server named by the build, attached to the
    /// report they were just offered.
    /// </summary>
    public static Task<bool> SendContactAsync(ProblemContactOffer offer, string? email, string note)
    {
        // Without a DSN the note is reported as not sent rather than throwing.
        if (CrashUploadService.Dsn.Length == 0)
        {
            return Task.FromResult(false);
        }
        return ProblemUpload.SendFeedbackAsync(offer, email, note, CrashUploadService.Dsn,
            CrashUploadService.Release, CrashUploadService.EnvironmentName, FlushTimeout);
    }
}
