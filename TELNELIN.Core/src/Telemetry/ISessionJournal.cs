namespace TELNELIN.Core.Telemetry;

/// <summary>
/// The session journal: the one place the program's services record what happened, as a kind,
/// an event name and optional string data. Implementations may wrap another journal.
/// </summary>
public interface ISessionJournal
{
    /// <summary>Records one event.</summary>
    void Record(JournalEventKind kind, string name, IReadOnlyDictionary<string, string>? data = null);
}
