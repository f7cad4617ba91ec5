using System.Globalization;

namespace TELNELIN.Core.Telemetry;

/// <summary>What is known about the previous session — how it ended and what it was doing. Fields that are
/// not known carry null and are written to the journal as <see cref="Unknown"/>.</summary>
public sealed record PreviousSession(string EndedBy, string? SessionId, string? AppVersion, string? LastPhase,
    long? UptimeSeconds, bool? WasOpeningProject)
{
    /// <summary>The value written for a fact that is not known.</summary>
    public const string Unknown = "unknown";

    /// <summary>The value of the phase when the previous process never entered a named operation.</summary>
    public const string NoPhase = "none";

    /// <summary>The version a development build carries.</summary>
    public const string DevVersion = "0.0.0-dev";

    /// <summary>True when <paramref name="previousVersion"/> is not a release: missing, the development
    /// build's stamp, or unknown.</summary>
    public static bool IsDevBuild(string? previousVersion)
        => previousVersion is null or DevVersion or Unknown;

    /// <summary>The event data <see cref="Record"/> attaches.</summary>
    public Dictionary<string, string> JournalData()
    {
        // Keys are compared ordinally, matching the case-sensitive names written to the journal.
        var data = new Dictionary<string, string>(StringComparer.Ordinal) { ["endedBy"] = EndedBy };
        // An unreadable ending gives no trustworthy phase, so it is written as unknown; a readable
        // one with no phase means no named operation was entered.
        data["lastPhase"] = EndedBy == SessionEndedBy.Unreadable ? Unknown : (LastPhase ?? NoPhase);
        // Invariant culture keeps the number free of locale grouping, e.g. 3725 stays "3725".
        data["uptime"] = UptimeSeconds?.ToString(CultureInfo.InvariantCulture) ?? Unknown;
        bool? opening = WasOpeningProject;
        // Lowercase true and false are spelled out here; a null flag becomes unknown.
        data["wasOpeningProject"] = opening is null ? Unknown : opening == true ? "true" : "false";
        data["previousSession"] = SessionId ?? Unknown;
        data["previousVersion"] = AppVersion ?? Unknown;
        return data;
    }

    /// <summary>Records the previous session's facts (<see cref="JournalData"/>) as a session event in the journal.</summary>
    public void Record(ISessionJournal journal)
    {
        ArgumentNullException.ThrowIfNull(journal);
        // Throws before anything is written when no journal is given.
        journal.Record(JournalEventKind.Session, "PreviousSessionEndedUnclean", JournalData());
    }
}
