using TELNELIN.Core.Domain;

namespace TELNELIN.Core.History;

/// <summary>
/// Compares two saved projects and extracts what has to change for one into the other.
/// </summary>
public static class WardrobeDiff
{
    /// <param name="pickedPackage">
    /// Resolves the package path of a picked package of the base asset, or <c>null</c> to use the
    /// stored package path as it is.
    /// </param>
    public static WardrobeChanges Compare(AvatarProject current, AvatarProject target,
        Func<Guid, string, string?>? pickedPackage = null)
    {
        ArgumentNullException.ThrowIfNull(current);
        ArgumentNullException.ThrowIfNull(target);

        // When a resolver is given and the project has a base asset, the package path goes through
        // it, so two projects whose stored paths differ can still count as the same base.
        string? PackageOf(AvatarProject project) => pickedPackage is not null && project.BaseAssetId is { } id
            ? pickedPackage(id, project.BasePackagePath!)
            : project.BasePackagePath;

        var baseChanged = current.BaseAssetId != target.BaseAssetId
                          || !string.Equals(current.BasePrefabPath, target.BasePrefabPath, StringComparison.Ordinal)
                          || !string.Equals(PackageOf(current), PackageOf(target), StringComparison.Ordinal);

        // A base is removed only if the current project actually has one, judged by asset id or
        // instance name.
        var removeBase = baseChanged && HasBase(current);

        // A target without a base asset id yields no base to set, so a base change then only
        // removes the old base.
        var baseToSet = baseChanged && target.BaseAssetId is { } targetBase
            ? new BaseWear(targetBase, target.BasePrefabPath!, target.BaseSceneRoot, target.BasePackagePath)
            : null;

        // After a base change nothing is detached one by one, because removing the base takes its
        // outfits with it.
        var detach = baseChanged
            ? new List<AppliedOutfit>()
            : current.AppliedOutfits.Where(o => !target.AppliedOutfits.Any(t => SameOutfit(t, o))).Select(RecipeDiff.Clone).ToList();

        // Base change: every target outfit is attached to the new base. Across the same base only
        // the outfits that are truly missing are enqueued.
        var attach = baseChanged
            ? (baseToSet is null ? new List<AppliedOutfit>() : target.AppliedOutfits.Select(RecipeDiff.Clone).ToList())
            : target.AppliedOutfits.Where(t => !current.AppliedOutfits.Any(o => SameOutfit(o, t))).Select(RecipeDiff.Clone).ToList();

        // Returning the shared None instance lets callers treat an unchanged pair as a single
        // known value.
        return detach.Count == 0 && attach.Count == 0 && !removeBase && baseToSet is null
            ? WardrobeChanges.None
            : new WardrobeChanges(removeBase, baseToSet, detach, attach);
    }

    /// <summary>
    /// One physical clothing item: same asset and same prefab path.
    /// </summary>
    public static bool SameOutfit(AppliedOutfit a, AppliedOutfit b)
    {
        ArgumentNullException.ThrowIfNull(a);
        ArgumentNullException.ThrowIfNull(b);
        // Ordinal comparison, so prefab paths that differ only in case count as different items.
        return a.AssetId == b.AssetId && string.Equals(a.PrefabPath, b.PrefabPath, StringComparison.Ordinal);
    }

    private static bool HasBase(AvatarProject project) =>
        project.BaseAssetId is not null || project.BaseInstanceName is not null;
}
