using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Avatar-height output from the bridge. The JSON names keep the plain
/// (PascalCase) casing instead of following the serializer's naming policy.
/// </summary>
public sealed record BridgeAvatarHeight(
    [property: JsonPropertyName("TotalHeight")] double TotalHeight,
    [property: JsonPropertyName("EyeHeight")] double? EyeHeight,
    [property: JsonPropertyName("RendererCount")] int RendererCount);

/// <summary>
/// A physics bone path paired with its weight.
/// </summary>
public sealed record BridgePhysBoneWeight(
    [property: JsonPropertyName("Path")] string Path,
    [property: JsonPropertyName("Weight")] double Weight);

/// <summary>
/// A renderer path and the blendshape names to remove from it.
/// </summary>
public sealed record BridgeRemoveMeshSpec(
    [property: JsonPropertyName("Path")] string Path,
    [property: JsonPropertyName("Shapes")] IReadOnlyList<string> Shapes);

/// <summary>
/// Candidate and occluder paths for hidden-geometry detection, with optional
/// animated blendshapes.
/// </summary>
public sealed record BridgeHiddenGeometrySpec(
    [property: JsonPropertyName("Candidates")] IReadOnlyList<string> Candidates,
    [property: JsonPropertyName("Occluders")] IReadOnlyList<string> Occluders,
    [property: JsonPropertyName("AnimatedShapes")] IReadOnlyList<BridgeAnimatedShapesSpec>? AnimatedShapes = null);

/// <summary>
/// A renderer path and the names of its animated blendshapes.
/// </summary>
public sealed record BridgeAnimatedShapesSpec(
    [property: JsonPropertyName("Path")] string Path,
    [property: JsonPropertyName("Shapes")] IReadOnlyList<string> Shapes);

/// <summary>
/// Parameters kept out of saved state, with optional driven toggles and
/// parameters to unsync.
/// </summary>
public sealed record BridgeNonSavedSpec(
    [property: JsonPropertyName("Parameters")] IReadOnlyList<string> Parameters,
    [property: JsonPropertyName("FuryToggles")] IReadOnlyList<BridgeFuryToggleFlip>? FuryToggles = null,
    [property: JsonPropertyName("UnsyncParameters")] IReadOnlyList<string>? UnsyncParameters = null);

/// <summary>
/// Pairs a toggle component path with its menu path.
/// </summary>
public sealed record BridgeFuryToggleFlip(
    [property: JsonPropertyName("ComponentPath")] string ComponentPath,
    [property: JsonPropertyName("MenuPath")] string MenuPath);
