using System;
using System.Collections.Generic;

namespace TELNELIN.Core.Customization;

/// <summary>
/// One blendshape on a renderer: its clip name, the live weight applied today
/// (<see cref="CurrentWeight"/>), and the author's default weight
/// (<see cref="AuthorWeight"/>).
/// </summary>
/// <param name="Reserved">
/// The entry is held back from editing.
/// </param>
/// <param name="DrivenByToggle">
/// A toggle animation drives this clip.
/// </param>
public sealed record BlendshapeView(
    string Name,
    double CurrentWeight,
    double AuthorWeight,
    bool Reserved,
    bool DrivenByToggle,
    double? OverrideWeight,
    Guid? CustomizationId);

/// <summary>One renderer's blendshape set.</summary>
public sealed record RendererBlendshapesView(
    string RendererPath,
    string RendererName,
    bool RendererActive,
    IReadOnlyList<BlendshapeView> Shapes,
    string? OutfitName = null); // enclosing outfit name, null when none
