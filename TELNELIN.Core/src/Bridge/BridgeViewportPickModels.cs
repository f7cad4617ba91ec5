/*
 * Immutable records carrying a viewport's modal-operation state and a pick result with hit point,
 * normal, bone weights and optional slot, material and depth data; they hold values only and
 * compare by value.
 */
using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

public sealed record BridgeViewportModalState(
    bool Live,
    BridgeModalKind? Kind,
    string? Path,
    BridgeModalAxis? Axis,
    bool Plane,
    BridgeGizmoSpace? Space,
    double? Amount,
    bool Consumed,
    string? Reason = null);

public sealed record BridgeBoneWeight(
    string Path,
    double Weight);

/// <summary>
/// Omitted trailing arguments leave Slot, Slots, MaterialPath, Item and Distance null, and Depth
/// and DepthCount zero.
/// </summary>
public sealed record BridgeViewportPick(
    bool Hit,
    string? Path,
    BridgeVector3 Point,
    BridgeVector3 Normal,
    int Triangle,
    string? Bone,
    IReadOnlyList<BridgeBoneWeight> BoneWeights,
    int? Slot = null,
    IReadOnlyList<int>? Slots = null,
    string? MaterialPath = null,
    string? Item = null,
    double? Distance = null,
    int Depth = 0,
    int DepthCount = 0);
