using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Storage;

/// <summary>The library's stored assets, in the <c>assets</c> collection.</summary>
public sealed class AssetRepository(TelnelinDatabase database)
    : StoredCollection<Asset>(database, "assets"), IAssetRepository
{
}
