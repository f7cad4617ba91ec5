namespace TELNELIN.Core.Bridge;

/// <summary>
/// Human-readable export-time compaction diagnostics for the shrink notice, status window, and export log.
/// New collision counts default to the prior constructor behavior for focused tests and callers whose reductions
/// do not prune/cluster remaining colliders.
/// </summary>
public sealed record BridgePhysBoneTrimSummary(
    bool Engaged,
    bool NotNeeded,
    int ComponentsBefore,
    int ComponentsAfter,
    int ComponentLimit,
    int TransformsBefore,
    int TransformsAfter,
    int TransformLimit,
    int CollisionChecksBefore,
    int CollisionChecksAfter,
    int CollisionCheckLimit,
    int CrossParentGroups = 0,
    int CrossParentMerged = 0,
    int CoercedGroups = 0,
    int CoercedMerged = 0,
    int NormalizedMultiChild = 0,
    int CollidersPruned = 0,
    int LeafTransformsPruned = 0,
    int ComponentsRemoved = 0,
    string? Warning = null,
    int WeightedChains = 0,
    string? WeightWarning = null,
    int? FinalComponents = null,
    int? FinalTransforms = null,
    int? FinalCollisionChecks = null,
    int? PredictionErrorComponents = null,
    int? PredictionErrorTransforms = null,
    int? PredictionErrorCollisionChecks = null,
    string? PredictionWarning = null,
    IReadOnlyList<string>? AtPoorLimit = null,
    int? SdkMeasurements = null,
    int? SdkDrift = null,
    int? DormantChains = null,
    int? DormantRemoved = null,
    int? FloorComponents = null,
    int? FloorTransforms = null,
    int? FloorCollisionChecks = null,
    IReadOnlyList<string>? Unreachable = null);
