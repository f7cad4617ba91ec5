using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Ledger;

/// <summary>
/// The ledger's knowledge layer: the queries about asset use and presence,
/// and the one delete transaction — recycle the payload, tombstone the name.
/// </summary>
public interface IAssetLedgerService
{
    /// <summary>Projects whose base, outfits or toggles reference this asset.</summary>
    IReadOnlyList<AvatarProject> FindDependents(Guid assetId);

    /// <summary>
    /// The whole library's dependency map in one pass over the projects; keys
    /// are the referenced asset ids.
    /// </summary>
    IReadOnlyDictionary<Guid, IReadOnlyList<AvatarProject>> MapDependents();

    /// <summary>Cheap presence: does the payload still resolve (archive or extracted folder)? No deep scan.</summary>
    AssetPresence CheckPresence(Asset asset);

    /// <summary>
    /// Presence for the whole library in one sweep.
    /// </summary>
    IReadOnlyList<AssetStatus> CheckLibrary();

    /// <summary>
    /// Integrity of one imported asset against its own baseline:
    /// every recorded file's existence and length, and — <paramref name="deep"/>
    /// only — its SHA-256. Archive-backed assets whose extracted folder is gone
    /// are checked against the recorded archive length and digest.
    /// Read-only: nothing moves, no store changes.
    /// </summary>
    AssetIntegrityReport Verify(Asset asset, bool deep, CancellationToken cancellationToken = default);

    /// <summary>Referenced ids whose asset is gone or unresolvable (deleted record vs. missing files).</summary>
    IReadOnlyList<MissingAssetReference> FindMissingReferences(AvatarProject project);

    /// <summary>
    /// The one delete transaction: payload → recycle bin, name →
    /// tombstone, row → gone; the references projects hold remain —
    /// nothing nulls them.
    /// </summary>
    Task DeleteAsync(Guid assetId);
}
