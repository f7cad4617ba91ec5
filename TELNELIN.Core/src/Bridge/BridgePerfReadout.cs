/*
 * Defines immutable records that pair a before and an after performance snapshot, each holding a
 * rank plus optional metric counts.
 */
namespace TELNELIN.Core.Bridge;

using System.Collections.Generic;

public sealed record BridgePerfReadout(
    BridgePerfSnapshot Before,
    BridgePerfSnapshot After);

/// <summary>
/// Nullable metrics let a value be absent rather than reported as zero; the last three members
/// default to null when omitted.
/// </summary>
public sealed record BridgePerfSnapshot(
    string Rank,
    int? Triangles,
    double? TextureMemoryMB,
    int? MaterialSlots,
    int? SkinnedMeshes,
    int? Meshes,
    int? Bones,
    int? PhysBoneComponents,
    int? PhysBoneTransforms,
    int? PhysBoneColliders,
    int? PhysBoneCollisionChecks,
    int? Contacts,
    int? Constraints,
    IReadOnlyList<BridgePerfStat>? Stats = null,
    BridgePerfMaterials? Materials = null,
    BridgePerfContacts? ContactComponents = null);
