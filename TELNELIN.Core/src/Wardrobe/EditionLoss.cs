/*
 * Holds the customizations a new base edition discarded, grouped into five lists by kind.
 */
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Wardrobe;

/// <summary>The warn-and-discard report: what the new base made gone, by kind.</summary>
public sealed record EditionLoss(
    IReadOnlyList<BuiltInPartOverride> HiddenParts,
    IReadOnlyList<PhysBoneSelection> PhysBones,
    IReadOnlyList<BlendshapeCustomization> Blendshapes,
    IReadOnlyList<MaterialCustomization> Materials,
    IReadOnlyList<AbilityOrphan> Abilities)
{
    /// <summary>
    /// Sums the five counts, so this is true only when every list is empty.
    /// </summary>
    public bool IsEmpty =>
        HiddenParts.Count + PhysBones.Count + Blendshapes.Count + Materials.Count +
        Abilities.Count == 0;

    /// <summary>
    /// Shared instance with five empty lists, for which IsEmpty is true.
    /// </summary>
    public static readonly EditionLoss None =
        new([], [], [], [], []);
}
