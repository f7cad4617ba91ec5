namespace TELNELIN.Core.Telemetry;

/// <summary>What sort of event a journal line records; written to the journal by name.</summary>
public enum JournalEventKind
{
    App,
    Session,
    Lifecycle,
    Navigation,
    Panel,
    Ui,
    Route,
    UserAction,
    Interaction,
    Action,
    Decision,
    ModeEntered,
    Setup,
    Editor,
    Milestone,
    Outcome,
    Note,
    Marker,
    Skip,
    Warning,
    Degraded,
    Failure,
    Error,
    BlindSpot,
    Diagnostic,
    Diagnostics,
}
