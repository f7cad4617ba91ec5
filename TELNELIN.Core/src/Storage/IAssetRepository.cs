using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Storage;

/// <summary>The library's stored assets.</summary>
public interface IAssetRepository
{
    /// <summary>Every stored asset.</summary>
    IReadOnlyList<Asset> GetAll();

    /// <summary>The asset with this id, or null when none is stored.</summary>
    Asset? Find(Guid id);

    /// <summary>Inserts the asset or replaces the stored one with the same id.</summary>
    void Upsert(Asset asset);

    /// <summary>Removes the asset; false when none was stored.</summary>
    bool Delete(Guid id);
}
