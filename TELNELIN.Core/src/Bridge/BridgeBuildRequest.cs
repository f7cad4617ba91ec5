using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// The build request wire format (<c>build/run</c>) handed to the bridge process.
/// Every optional step defaults to off or omitted.
/// </summary>
public sealed record BridgeBuildRequest(
    string AvatarRoot,
    bool Optimize = true,
    IReadOnlyList<BridgeRemoveMeshSpec>? RemoveMeshByBlendShape = null,
    BridgeHiddenGeometrySpec? HiddenGeometry = null,
    BridgeNonSavedSpec? NonSaved = null,
    BridgeCaptureSpec? Capture = null,
    BridgeDecimationSpec? Decimation = null,
    bool? PhysBoneMerge = null,
    // Post-merge trim of unreferenced PhysBones. Own key, default off.
    bool? PhysBoneTrim = null,
    bool? SkinnedMeshMerge = null,
    BridgeTextureQualitySpec? TextureQuality = null,
    // Each of the following is additive and defaults off:
    bool? LegacyDpsLights = null,
    bool? DormantPhysBones = null,
    bool? AudioVariantTrim = null,
    bool? SocketBudget = null,
    IReadOnlyList<BridgeSocketWeight>? SocketWeights = null,
    // Bake the project's OffAtRest state onto the uploaded avatar. Default off; a project opts in.
    bool? OffAtRest = null);
