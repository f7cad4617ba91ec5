namespace TELNELIN.Core.Telemetry;

/// <summary>Journal that passes each event to an inner journal and then to the session
/// marker.</summary>
public sealed class SessionMarkerJournal : ISessionJournal
{
    private readonly ISessionJournal _inner;
    private readonly SessionMarker _marker;

    public SessionMarkerJournal(ISessionJournal inner, SessionMarker marker)
    {
        _inner = inner;
        _marker = marker;
    }

    /// <summary>
    /// The inner journal records first, so a failure there throws before the marker is updated; the
    /// event name becomes the marker's last phase.
    /// </summary>
    public void Record(JournalEventKind kind, string name, IReadOnlyDictionary<string, string>? data = null)
    {
        _inner.Record(kind, name, data);
        _marker.Observe(name);
    }
}
