using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Storage;

/// <summary>The stored material presets.</summary>
public interface IMaterialPresetRepository
{
    /// <summary>Every stored preset.</summary>
    IReadOnlyList<MaterialPreset> GetAll();

    /// <summary>The preset with this id, or null when none is stored.</summary>
    MaterialPreset? Find(Guid id);

    /// <summary>Inserts the preset or replaces the stored one with the same id.</summary>
    void Upsert(MaterialPreset preset);

    /// <summary>Removes the preset; false when none was stored.</summary>
    bool Delete(Guid id);
}
