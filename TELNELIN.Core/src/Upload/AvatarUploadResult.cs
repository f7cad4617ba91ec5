/*
 * Describes a finished upload by its outcome and blueprint id. It can also carry optional bridge
 * summaries, such as the performance readout, decimation, PhysBone and skinned-mesh merges, and
 * budget results.
 */
using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Upload;

/// <summary>
/// Only Outcome and BlueprintId are required; every other field defaults to null or false.
/// </summary>
public sealed record AvatarUploadResult(
    AvatarUploadOutcome Outcome,
    string BlueprintId,
    BridgePerfReadout? Perf = null,
    string? Optimizations = null,
    BridgeDecimationSummary? Decimation = null,
    BridgePhysBoneMergeSummary? PhysBoneMerge = null,
    BridgePhysBoneTrimSummary? PhysBoneTrim = null,
    BridgeSkinnedMeshMergeSummary? SkinnedMeshMerge = null,
    BridgeLegacyDpsLightsSummary? LegacyDpsLights = null,
    BridgeAudioVariantTrimSummary? AudioVariantTrim = null,
    BridgeSocketBudgetSummary? SocketBudget = null,
    BridgeOffAtRestSummary? OffAtRest = null,
    string? TargetRank = null,
    bool NewAvatar = false,
    bool DetailsOnly = false,
    BridgeParticleBudgetSummary? ParticleBudget = null
);
