using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Storage;

/// <summary>The stored material presets, in the <c>material_presets</c> collection.</summary>
public sealed class MaterialPresetRepository(TelnelinDatabase database)
    : StoredCollection<MaterialPreset>(database, "material_presets"), IMaterialPresetRepository
{
}
