/*
 * Immutable data shapes for bridge messages: scene lighting and post-processing settings, viewport
 * marker flags, what the pointer hovers over, and a dragged transform that can carry other
 * transforms with it.
 */
using System.Numerics;
using System.Text.Json;

namespace TELNELIN.Core.Bridge;

public sealed record BridgeAmbientLight(string Sky, string Equator, string Ground, double Intensity);

public sealed record BridgePostFx(bool Enabled, double BloomIntensity, double BloomThreshold, string Tonemapper, double Saturation);

public readonly record struct BridgeViewportMarkerSet(
    BridgeViewportMarkers Rig, bool ItemBones = false)
{
    public static BridgeViewportMarkerSet None => new(BridgeViewportMarkers.None);

    /// <summary>
    /// Text is the rig markers' own string, with ",ItemBones" appended only when ItemBones is true.
    /// </summary>
    public override string ToString() => ItemBones ? $"{Rig},ItemBones" : Rig.ToString();
}

public sealed record BridgeViewportHover(
    BridgeViewportHitKind Kind,
    string Path,
    string Bone,
    string? Handle = null,
    string? Owner = null,
    BridgeViewportOwnerKind? OwnerKind = null,
    int? Slot = null,
    string? Item = null);

public sealed record BridgeDragTransform(
    string Path,
    BridgeVector3 Position,
    BridgeVector3 Rotation,
    BridgeVector3 Scale,
    IReadOnlyList<BridgeFollowedTransform>? Followed = null);

public sealed record BridgeFollowedTransform(
    string Path, BridgeVector3 Position, BridgeVector3 Rotation, BridgeVector3 Scale);
