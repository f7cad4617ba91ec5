/*
 * Holds immutable upload request data: one required avatar root string plus optional metadata,
 * flags, lists and spec objects. Being records, instances compare by value and can be copied with
 * changes through with-expressions.
 */
using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

public sealed record BridgeUploadRequest(
    string AvatarRoot,
    string? Name = null,
    string? Description = null,
    string? ReleaseStatus = null,
    string? ThumbnailPath = null,
    bool CopyrightAttested = false,
    bool Optimize = true,
    IReadOnlyList<BridgeRemoveMeshSpec>? RemoveMeshByBlendShape = null,
    BridgeHiddenGeometrySpec? HiddenGeometry = null,
    BridgeNonSavedSpec? NonSaved = null,
    BridgeDecimationSpec? Decimation = null,
    bool? PhysBoneMerge = null,
    bool? PhysBoneTrim = null,
    IReadOnlyList<BridgePhysBoneWeight>? PhysBoneWeights = null,
    bool? SkinnedMeshMerge = null,
    BridgeTextureQualitySpec? TextureQuality = null,
    BridgeAvatarHeightSpec? TargetHeight = null,
    bool? LegacyDpsLights = null,
    bool? AudioVariantTrim = null,
    bool? SocketBudget = null,
    IReadOnlyList<BridgeSocketWeight>? SocketWeights = null,
    bool? OffAtRest = null,
    bool? DormantPhysBones = null,
    IReadOnlyList<string>? OffAtRestKeep = null,
    IReadOnlyList<string>? ForeignBlueprintIds = null,
    string? TargetRank = null,
    string? NewRecordName = null);

/// <summary>
/// Pairs a height in meters with an optional Basis string, so new BridgeAvatarHeightSpec(1.6)
/// leaves Basis null.
/// </summary>
public sealed record BridgeAvatarHeightSpec(double Meters, string? Basis = null);
