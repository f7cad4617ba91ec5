namespace TELNELIN.Core.Bridge;

/// <summary>
/// Positional records compare by value, so two rows with the same Path, Before and After are equal.
/// </summary>
public sealed record BridgeParticleClampRow(string Path, int Before, int After);

public sealed record BridgeParticleUnknownRow(string Path, string Reason, int MaxParticles);

public sealed record BridgeParticleRemoval(
    string Path,
    string Name,
    string Kind,
    int MaterialSlots,
    long Particles);

/// <summary>
/// Only the first five members are required; the nullable rest default to null, so callers set just
/// what they measured, and null stays distinct from zero.
/// </summary>
public sealed record BridgeDecimationEntryInfo(
    string Path,
    int Before,
    int Allocated,
    double Weight,
    string Flags,
    int? ShellsBefore = null,
    int? ShellsAfter = null,
    double? Thinness = null,
    double? LocalThinness = null,
    double? LocalThinnessP10 = null,
    int? TrialTriangles = null,
    int? TrialShells = null,
    double? Area = null,
    double? Volume = null,
    double? TrialArea = null,
    double? TrialVolume = null,
    int? CutTriangles = null,
    double? PieceArea = null,
    double? TrialPieceArea = null);
