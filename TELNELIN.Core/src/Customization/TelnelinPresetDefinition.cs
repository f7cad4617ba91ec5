using System.Collections.Generic;

namespace TELNELIN.Core.Customization;

/// <summary>A named preset and the property values it lands on each shader family.</summary>
public sealed record TelnelinPresetDefinition(string Id, IReadOnlyDictionary<ShaderFamily, TelnelinPresetSurface> Surfaces)
{
    /// <summary>
    /// A family with no entry in Surfaces is skipped by this preset, not given empty values.
    /// </summary>
    public bool AppliesTo(ShaderFamily family) => Surfaces.ContainsKey(family);
}
