namespace TELNELIN.Core.Bridge;

/// <summary>A launched editor's current startup phase and an estimate of how far it has got,
/// in [0, 1], or null when there is no evidence yet.</summary>
public sealed record EditorStartupProgress(EditorStartupPhase Phase, double? Fraction);
