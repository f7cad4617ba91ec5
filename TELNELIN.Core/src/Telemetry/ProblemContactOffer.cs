namespace TELNELIN.Core.Telemetry;

/// <summary>
/// An offer to follow up on ONE specifically named problem. The journal
/// event's id ties the offer to the event it came from.
/// </summary>
public sealed record ProblemContactOffer(ProblemKind Kind, Guid EventId);
