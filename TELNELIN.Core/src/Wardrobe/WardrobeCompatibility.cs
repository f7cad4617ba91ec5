using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Wardrobe;

/// <summary>The one place the application understands a wardrobe package's owner.</summary>
public static class WardrobeCompatibility
{
    /// <summary>The base slug an asset names as its owner, or <c>null</c> when it names none.</summary>
    /// <remarks>The detection's target base comes first, then the asset's own target base.</remarks>
    public static string? BaseSlug(Asset? asset) => asset?.Detection?.TargetBase ?? asset?.TargetBase;

    /// <summary>Every rig <paramref name="asset"/> names it could live among, strongest first: its              base slug, then the detection's candidates.</summary>
    /// <remarks>
    /// A universal target base is excluded outright: a bottom authored for one fits every body.
    /// </remarks>
    public static IReadOnlyList<string> FilingSlugs(Asset? asset)
    {
        // The detection's target base wins over the asset's own whenever it is non-null, even if
        // the asset names a different one.
        var slug = BaseSlug(asset);
        // A universal owner makes the asset fit every body, so it files under no particular rig.
        if (TargetBases.IsUniversal(slug)) return [];

        // Candidates are consulted only for non-base assets whose slug is missing or was taken
        // from the project; for a base asset, or a slug the detection set some other way, the slug
        // stands alone.
        var placement = asset?.Category != AssetCategory.Base
            && (string.IsNullOrEmpty(slug) || asset?.Detection?.TargetBaseFromProject == true)
            ? asset?.Detection?.TargetBaseCandidates ?? []
            : [];
        // The slug always leads; empty and universal entries are dropped and duplicates differing
        // only in case collapse to the first, e.g. slug "A" with candidates ["a", "B"] gives ["A",
        // "B"].
        return
        [
            .. new[] { slug }
                .Concat(placement)
                .Where(s => !string.IsNullOrEmpty(s) && !TargetBases.IsUniversal(s))
                .Select(s => s!)
                .Distinct(StringComparer.OrdinalIgnoreCase),
        ];
    }

    /// <summary>Whether <paramref name="asset"/> names no base slug but more than one candidate rig.</summary>
    public static bool FitsSeveralBases(Asset? asset) =>
        string.IsNullOrEmpty(BaseSlug(asset)) && FilingSlugs(asset).Count > 1;

    /// <summary>Whether <paramref name="asset"/> names no rig at all.</summary>
    public static bool IsUnattributed(Asset? asset) =>
        string.IsNullOrEmpty(BaseSlug(asset)) && FilingSlugs(asset).Count == 0;

    /// <summary>
    /// Whether <paramref name="outfit"/> was authored against <paramref name="baseAsset"/>'s structure.
    /// </summary>
    public static OutfitCompatibility Evaluate(Asset outfit, Asset? baseAsset)
    {
        // A null base is allowed, but the outfit itself is required.
        ArgumentNullException.ThrowIfNull(outfit);
        // Checked before the base, so a universal outfit is compatible even with no base chosen.
        if (TargetBases.IsUniversal(BaseSlug(outfit))) return OutfitCompatibility.Compatible;

        // With no base slug, or a universal one, there is nothing specific to compare against.
        var baseSlug = BaseSlug(baseAsset);
        if (string.IsNullOrEmpty(baseSlug) || TargetBases.IsUniversal(baseSlug))
            return OutfitCompatibility.Unknown;

        // Matching ignores case, so a candidate only differing in case from the base slug counts
        // as compatible; an outfit naming no rig stays Unknown rather than Incompatible.
        var filing = FilingSlugs(outfit);
        return filing.Count == 0 ? OutfitCompatibility.Unknown
            : filing.Contains(baseSlug, StringComparer.OrdinalIgnoreCase)
                ? OutfitCompatibility.Compatible : OutfitCompatibility.Incompatible;
    }
}
