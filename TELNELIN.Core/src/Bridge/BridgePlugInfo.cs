using System;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// A plug reported by the bridge, with its bone path, local and world transforms,
/// rigging options and the values resolved for it.
/// </summary>
public sealed record BridgePlugInfo(
    string Path,
    string Name,
    string BonePath,
    string ItemRoot,
    BridgeVector3 Position,
    BridgeVector3 Rotation,
    BridgeVector3 Scale,
    BridgeVector3 WorldPosition,
    BridgeVector3 WorldRotation,
    BridgeVector3 WorldScale,
    bool Deformation,
    bool Autorig,
    bool Overrun,
    bool AutoLength,
    double Length,
    bool AutoRadius,
    double Radius,
    bool UnitsInMeters,
    bool HipAvoidance,
    bool ClosestBoneIsHips,
    bool AutoRenderer,
    int Version,
    BridgePlugResolved Resolved,
    BridgeAuthoredTransform Authored = null,
    BridgePlugShipped Shipped = null,
    string ConfiguratorPath = null,
    string Owner = null) : IEquatable<BridgePlugInfo>
{
    /// <summary>
    /// 1 when units are already metres; otherwise the world scale's X component when it is
    /// finite and positive, else 1.
    /// </summary>
    public double MetresPerUnit => UnitsInMeters ? 1.0 : WorldScale.X is var s && double.IsFinite(s) && s > 0
        ? s : 1.0;
}
