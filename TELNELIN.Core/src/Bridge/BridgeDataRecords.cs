using System;
using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

/// <summary>ボーンリストに対応するブリッジ DTO。未指定の一覧は空配列になる。</summary>
public sealed record BridgeBoneList(
    bool Humanoid,
    IReadOnlyList<BridgeBone> Bones,
    IReadOnlyList<BridgeAnchorInfo>? Anchors = null,
    IReadOnlyList<BridgeSocketInfo>? Sockets = null,
    IReadOnlyList<BridgePlugInfo>? Plugs = null,
    IReadOnlyList<BridgeItemBone>? ItemBones = null)
{
    /// <summary>
    /// Redeclaring the positional parameter as a non-null property makes a null or omitted list
    /// read back as an empty array, so callers can enumerate without null checks.
    /// </summary>
    public IReadOnlyList<BridgeAnchorInfo> Anchors { get; init; } = Anchors ?? Array.Empty<BridgeAnchorInfo>();

    /// <summary>
    /// Unlike the positional parameter, a with-expression or initializer that sets null here
    /// bypasses the fallback and stores null.
    /// </summary>
    public IReadOnlyList<BridgeSocketInfo> Sockets { get; init; } = Sockets ?? Array.Empty<BridgeSocketInfo>();

    public IReadOnlyList<BridgePlugInfo> Plugs { get; init; } = Plugs ?? Array.Empty<BridgePlugInfo>();

    /// <summary>
    /// Equality on this record compares these lists by reference, not by their elements, so two
    /// separately built lists never compare equal.
    /// </summary>
    public IReadOnlyList<BridgeItemBone> ItemBones { get; init; } = ItemBones ?? Array.Empty<BridgeItemBone>();
}

/// <summary>アンカー 1 件を表すブリッジ DTO。</summary>
public sealed record BridgeAnchorInfo(
    Guid? Id,
    string? Name,
    string? Path,
    string? BonePath,
    BridgeVector3? Position,
    BridgeVector3? Rotation,
    BridgeVector3? Scale,
    BridgeVector3? WorldPosition,
    BridgeVector3? WorldRotation,
    BridgeVector3? WorldScale,
    IReadOnlyList<BridgeAnchorDependent>? Dependents);

/// <summary>アンカーの参照先情報。</summary>
public sealed record BridgeAnchorDependent(
    string? Path,
    string? Name,
    BridgeAnchorDependentMechanism Mechanism);

/// <summary>アンカー生成仕様。</summary>
public sealed record BridgeAnchorSpec(
    Guid Id,
    string? Name,
    string? BonePath,
    BridgeVector3? Position,
    BridgeVector3? Rotation,
    BridgeVector3? Scale);
