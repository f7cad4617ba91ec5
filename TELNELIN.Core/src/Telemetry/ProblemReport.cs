namespace TELNELIN.Core.Telemetry;

/// <summary>A classified problem with its event's data and the trail of steps that led to it.</summary>
public sealed record ProblemReport(
    ProblemKind Kind,
    string EventName,
    IReadOnlyDictionary<string, string> Data,
    IReadOnlyList<ProblemTrailStep> Trail,
    DateTimeOffset At);

/// <summary><c>At</c> is the step's own timestamp; <c>Kind</c> its journal event kind.</summary>
public sealed record ProblemTrailStep(DateTimeOffset At, JournalEventKind Kind, string Name, IReadOnlyDictionary<string, string> Data);
