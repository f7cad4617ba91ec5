/*
 * Holds one snapshot of a bridge build as an immutable value: a required state and detail text,
 * plus optional summaries, progress and upload fields that stay null unless a caller fills them
 * in.
 */
using System.Text.Json.Serialization;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Only State and Detail are required, and every later parameter defaults to null, so callers can
/// set just the parts they have by name. A with-expression makes a changed copy. Equality compares
/// every member, and AutoDismissedDialogs is compared with the list's own Equals rather than item
/// by item.
/// </summary>
public sealed record BridgeBuildStatus(
    BridgeBuildState State,
    string Detail,
    string? Stage = null,
    string? Code = null,
    string? BlueprintId = null,
    BridgePerfReadout? Perf = null,
    string? Optimizations = null,
    string? BundlePath = null,
    long? BundleSizeBytes = null,
    BridgeCaptureSummary? Captures = null,
    BridgeDecimationSummary? Decimation = null,
    BridgePhysBoneMergeSummary? PhysBoneMerge = null,
    BridgePhysBoneTrimSummary? PhysBoneTrim = null,
    BridgeSkinnedMeshMergeSummary? SkinnedMeshMerge = null,
    BridgeHeightSummary? Height = null,
    BridgeBootDefaultsSummary? BootDefaults = null,
    BridgeBuildProgress? Progress = null,
    BridgeNdmfReportSummary? NdmfReport = null,
    IReadOnlyList<BridgeDismissedDialog>? AutoDismissedDialogs = null,
    BridgeFreedParameters? FreedParameters = null,
    BridgeLegacyDpsLightsSummary? LegacyDpsLights = null,
    BridgeAudioVariantTrimSummary? AudioVariantTrim = null,
    BridgeSocketBudgetSummary? SocketBudget = null,
    BridgeOffAtRestSummary? OffAtRest = null,
    bool? Reserved = null,
    string? TargetRank = null,
    string? RecordName = null,
    BridgeParticleBudgetSummary? ParticleBudget = null,
    string? UploadCause = null,
    int? UploadStatus = null,
    string? BuildCause = null,
    bool? TransferStarted = null);
