using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Storage;

/// <summary>The stored lighting presets.</summary>
public interface ILightingPresetRepository
{
    /// <summary>Every stored preset.</summary>
    IReadOnlyList<LightingPreset> GetAll();

    /// <summary>The preset with this id, or null when none is stored.</summary>
    LightingPreset? Find(Guid id);

    /// <summary>Inserts the preset or replaces the stored one with the same id.</summary>
    void Upsert(LightingPreset preset);

    /// <summary>Removes the preset; false when none was stored.</summary>
    bool Delete(Guid id);
}
