using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// <c>build/run</c>'s <c>decimation</c> field.
/// Targets the avatar's SkinnedMeshRenderer triangle total at <paramref name="TargetTriangleCount"/>;
/// <paramref name="Entries"/> optionally overrides per-work-item quality bias.
/// </summary>
public sealed record BridgeDecimationSpec(
    int TargetTriangleCount,
    IReadOnlyList<BridgeDecimationEntryBias>? Entries = null,
    bool ProportionalAllocation = false,
    bool TrialDecimation = false);

/// <summary>
/// One <c>decimation.entries[]</c> item, keyed by a work item's <c>WorkItem.Path</c>:
/// <paramref name="QualityBias"/> is 0..1, <paramref name="Hold"/> keeps that mesh at its authored
/// triangle count.
/// </summary>
public sealed record BridgeDecimationEntryBias(
    string Path,
    double QualityBias,
    bool Hold = false);
