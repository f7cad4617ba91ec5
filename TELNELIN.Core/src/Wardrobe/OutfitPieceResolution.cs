using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// Where a piece toggle's child names a renderer inside each worn copy of its outfit.
///
/// A path that already sits under a worn copy is used as it stands. Otherwise, with exactly one worn
/// copy, the path is re-rooted under that copy; with several, no single copy is named.
/// </summary>
public static class OutfitPieceResolution
{
    /// <returns>
    /// The switch entry's action child: the renderer as recorded when it sits under a worn copy, the
    /// path re-rooted under the only worn copy otherwise, or <c>null</c> when no copy is worn or several
    /// are and none holds it.
    /// </returns>
    public static string? Resolve(IEnumerable<AppliedOutfit> appliedOutfits, Guid assetId, string piecePath)
    {
        ArgumentNullException.ThrowIfNull(appliedOutfits);
        ArgumentNullException.ThrowIfNull(piecePath);

        // An outfit worn more than once has one applied entry per copy, all sharing the asset id.
        var copies = appliedOutfits.Where(o => o.AssetId == assetId).ToList();
        // Nothing of this asset is worn, so there is no renderer to name.
        if (copies.Count == 0) return null;

        // Under any copy as it stands, copies being identical bone for bone.
        if (copies.Any(o => ScenePathSegments.IsWithin(piecePath, o.ScenePath())))
            return piecePath;

        // Several copies and none holds the path: no single copy is named.
        if (copies.Count > 1) return null;

        // Captured under another root: re-root it under the one worn copy.
        return ScenePathSegments.Rebase(piecePath, copies[0].ScenePath());
    }
}
