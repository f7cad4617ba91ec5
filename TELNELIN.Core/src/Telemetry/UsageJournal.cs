namespace TELNELIN.Core.Telemetry;
using System.Collections.Generic;

/// <summary>
/// <see cref="ISessionJournal"/> plus the milestone signals, so no publisher
/// in the tools has to know what a milestone is: the milestone decision is
/// one mapping in <see cref="UsageCatalog"/> over the events the inner
/// journal gets, and everything else is <see cref="IUsageCounter"/>'s
/// concern.
/// </summary>
public sealed class UsageJournal : ISessionJournal
{
    /// <summary>
    /// Set only in the constructor.
    /// </summary>
    private ISessionJournal _inner;
    private IUsageCounter _counter;

    /// <param name="inner">Where events otherwise go.</param>
    /// <param name="counter">Where milestones and uploads go.</param>
    public UsageJournal(ISessionJournal inner, IUsageCounter counter) =>
        (_inner, _counter) = (inner, counter);

    /// <inheritdoc />
    public void Record(
        JournalEventKind kind,
        string name,
        IReadOnlyDictionary<string, string>? data =
        null)
    {
        // The inner journal records first, so counting never blocks or drops the event itself.
        _inner.Record(kind, name, data);
        // One event can both mark a milestone and count as an upload; a successful UploadFinished
        // reports both.
        if (UsageCatalog.Classify(name, data) is { } milestone)
        {
            _counter.MilestoneReached(milestone);
        }
        if (UsageCatalog.Upload(name, data) is { } upload)
        {
            _counter.UploadSucceeded(upload);
        }
    }
}
