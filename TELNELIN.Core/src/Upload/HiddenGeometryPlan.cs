using System.Collections.Generic;

namespace TELNELIN.Core.Upload;

/// <summary>
/// Animated casters a <see cref="HiddenGeometryPlan"/> names by shape:
/// skinned renderers and <c>Animator</c>-driven <c>MeshRenderer</c>s.
/// </summary>
/// <param name="Path">Path from <c>root</c>.</param>
/// <param name="Shapes">
/// <c>"Skinned"</c> or <c>"Mesh"</c>.
/// </param>
public sealed record HiddenGeometryAnimatedShapes(string Path, IReadOnlyList<string> Shapes);

/// <summary>
/// The named hidden-geometry plan the engine consumes: the
/// renderer-disable candidates and the occluders captured together
/// in one pass, so every question about the plan concerns one
/// instant.
/// </summary>
public sealed record HiddenGeometryPlan(
    IReadOnlyList<string> Candidates,
    IReadOnlyList<string> Occluders,
    // Animated casters the plan names by shape, so a planned dome on an
    // animated tile opts in explicitly.
    IReadOnlyList<HiddenGeometryAnimatedShapes> AnimatedShapes,
    HiddenGeometrySkipReason SkipReason,
    // Detail tokens the engine appends to the skip reason.
    string Detail,
    // Occluders excluded from the plan, surfaced beside the raw count.
    int ExcludedOccluders);
