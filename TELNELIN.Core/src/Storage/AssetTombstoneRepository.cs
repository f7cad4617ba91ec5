using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Storage;

/// <summary>What is remembered of deleted assets, in the <c>asset_tombstones</c> collection.</summary>
public sealed class AssetTombstoneRepository(TelnelinDatabase database)
    : StoredCollection<AssetTombstone>(database, "asset_tombstones"), IAssetTombstoneRepository
{
}
