using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Minimal positional DTOs exchanged with the bridge. Optional members
/// are nullable so the caller can distinguish "field missing" from a
/// set value.
/// </summary>
public sealed record BridgePlugOverrideSpec(
    string Path,
    bool? Removed = null,
    bool? Deformation = null,
    bool? Autorig = null,
    bool? Overrun = null,
    bool? AutoLength = null,
    double? Length = null,
    bool? AutoRadius = null,
    double? Radius = null,
    bool? HipAvoidance = null);

/// <summary>
/// Counts returned after syncing overrides; StalePaths lists paths reported back by the sync, and
/// Container names where the overrides were written.
/// </summary>
public sealed record BridgeSyncPlugOverridesResult(
    int Applied,
    int Restored,
    int Removed,
    int Readded,
    string Container,
    IReadOnlyList<string> StalePaths);

/// <summary>
/// Position, Rotation and Scale are nullable so a null component leaves that part of the transform
/// unchanged.
/// </summary>
public sealed record BridgeTransformSpec(
    string Path,
    BridgeVector3? Position = null,
    BridgeVector3? Rotation = null,
    BridgeVector3? Scale = null);

/// <summary>
/// Readback of a node: the first three vectors are local, the World ones world-space; Authored
/// stays null when absent.
/// </summary>
public sealed record BridgeTransformInfo(
    string Path,
    string Name,
    string ParentPath,
    string HumanBone,
    BridgeVector3 Position,
    BridgeVector3 Rotation,
    BridgeVector3 Scale,
    BridgeVector3 WorldPosition,
    BridgeVector3 WorldRotation,
    BridgeVector3 WorldScale,
    BridgeAuthoredTransform? Authored = null);
