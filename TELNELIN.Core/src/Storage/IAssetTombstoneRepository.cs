using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Storage;

/// <summary>What is remembered of deleted assets, so projects that still name one can say which.</summary>
public interface IAssetTombstoneRepository
{
    /// <summary>The tombstone of the asset with this id, or null when none is stored.</summary>
    AssetTombstone? Find(Guid id);

    /// <summary>Inserts the tombstone or replaces the stored one with the same id.</summary>
    void Upsert(AssetTombstone tombstone);
}
