using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Storage;

/// <summary>The stored lighting presets, in the <c>lighting_presets</c> collection.</summary>
public sealed class LightingPresetRepository(TelnelinDatabase database)
    : StoredCollection<LightingPreset>(database, "lighting_presets"), ILightingPresetRepository
{
}
