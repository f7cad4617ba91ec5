namespace TELNELIN.Core.Bridge;

/// <summary>
/// Rollup of a bridge-bone merge session — how many components were considered,
/// how many groups fused, and how many structures each safety gate skipped.
/// </summary>
public sealed record BridgePhysBoneMergeSummary(
    int ComponentsConsidered,
    int GroupCount,
    int ComponentsMerged,
    int NormalizedMultiChild,
    int SkippedAnimated = 0,
    int SkippedToggled = 0,
    int SkippedConstrained = 0,
    int SkippedOversized = 0,
    int SkippedBranching = 0,
    int SkippedParameter = 0,
    int SkippedInactive = 0,
    int SkippedIneligible = 0);
