using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.Core.Upload;

/// <summary>
/// Chooses which meshes the hide pass deactivates on a clean avatar. Candidates are the active
/// skinned meshes that are not already hidden and that no applied outfit owns. Any active part
/// reached by an avatar toggle or by an FX ability that is not exempt stays out of the occluders.
/// Toggles reach parts through their outfit instances and their piece targets. FX abilities reach
/// parts through their toggled objects. A toggle whose outfit is not applied is unscoped and keeps
/// everything. Pure — the companion decides and applies.
/// </summary>
public static class HiddenGeometryPlanner
{
    /// <summary>
    /// Only skinned meshes count as candidates; the match is ordinal and case-sensitive.
    /// </summary>
    private const string SkinnedRendererType = "skinnedMesh";

    /// <summary>One scope remover: a subtree root (`null` = the whole avatar) with its menu label.</summary>
    private sealed record UntrustedRoot(string? Path, string Detail)
    {
        /// <summary>
        /// The "/" suffix stops a root from covering a sibling whose name only shares a prefix. For
        /// example, "Body" covers "Body/Hair" but not "BodySuit".
        /// </summary>
        public bool Covers(string partPath) =>
            Path == null || string.Equals(Path, partPath, StringComparison.Ordinal)
            || partPath.StartsWith(Path + "/", StringComparison.Ordinal);
    }

    public static HiddenGeometryPlan Plan(
        IReadOnlyList<BridgeAvatarPart> parts,
        IReadOnlyList<AppliedOutfit> appliedOutfits,
        IReadOnlyList<AbilityToggle> toggles,
        IReadOnlyList<BridgeFxAbility>? fxAbilities,
        ShippedToggleExemptions shippedExemptions)
    {
        ArgumentNullException.ThrowIfNull(parts);
        ArgumentNullException.ThrowIfNull(appliedOutfits);
        ArgumentNullException.ThrowIfNull(toggles);
        ArgumentNullException.ThrowIfNull(shippedExemptions);

        // With no FX trace, nothing can say which parts animations reach, so the pass is skipped
        // rather than guessed.
        if (fxAbilities is null)
            return new HiddenGeometryPlan([], [], [], HiddenGeometrySkipReason.TraceUnavailable, null, 0);

        // Candidates come only from unowned active skinned meshes. Occluders take in every active,
        // unhidden part that no root covers, whatever its renderer type.
        var candidates = parts
            .Where(p => p.ActiveInHierarchy && !p.HiddenByTelnelin
                && string.Equals(p.RendererType, SkinnedRendererType, StringComparison.Ordinal)
                && OutfitOwnership.Owner(appliedOutfits, p.Path) == null)
            .Select(p => p.Path).ToList();
        if (candidates.Count == 0)
            return new HiddenGeometryPlan([], [], [], HiddenGeometrySkipReason.NoCandidates, null, 0);

        // If any root has a null path, it covers every part, so no occluders are left and the plan
        // is skipped as NoOccluders.
        var roots = CollectUntrustedRoots(toggles, appliedOutfits, fxAbilities, shippedExemptions);
        var occluders = new List<string>();
        int kept = 0;
        string? firstKeep = null;
        foreach (var part in parts)
        {
            if (!part.ActiveInHierarchy || part.HiddenByTelnelin) continue;
            // Only the first matching root's label is recorded. The order is toggles first, then
            // FX abilities.
            var keep = roots.FirstOrDefault(u => u.Covers(part.Path));
            // Each kept part counts once, even when several roots cover it.
            if (keep != null) { kept++; firstKeep ??= keep.Detail; continue; }
            occluders.Add(part.Path);
        }
        // When every part is kept, the skip still reports the first kept label and the kept count,
        // so the user can see which toggle blocked the pass.
        if (occluders.Count == 0)
            return new HiddenGeometryPlan([], [], [], HiddenGeometrySkipReason.NoOccluders, firstKeep, kept);

        var animated = CollectAnimatedShapes(toggles, fxAbilities, candidates, occluders);
        return new HiddenGeometryPlan(candidates, occluders, animated,
            HiddenGeometrySkipReason.None, firstKeep, kept);
    }

    private static List<UntrustedRoot> CollectUntrustedRoots(
        IReadOnlyList<AbilityToggle> toggles,
        IReadOnlyList<AppliedOutfit> appliedOutfits,
        IReadOnlyList<BridgeFxAbility> fxAbilities,
        ShippedToggleExemptions shippedExemptions)
    {
        var roots = new List<UntrustedRoot>();
        foreach (var toggle in toggles)
        {
            // Outfit-linked targets cover each applied instance; an outfit that is not applied
            // leaves the toggle unscoped.
            foreach (var assetId in toggle.TargetAssetIds)
            {
                // One asset can be applied more than once, and each instance adds its own root.
                var instances = appliedOutfits.Where(o => o.AssetId == assetId).ToList();
                // An outfit that is not applied makes the toggle's scope unknowable, so it keeps
                // the whole avatar.
                if (instances.Count == 0) roots.Add(new(null, toggle.MenuPath));
                foreach (var instance in instances)
                    roots.Add(new(instance.ScenePath(), toggle.MenuPath));
            }
            // Piece targets resolve through their outfit; without one the path stands as is.
            foreach (var pt in toggle.PieceTargets)
                roots.Add(new(pt.OutfitAssetId is { } outfitId
                    ? OutfitPieceResolution.Resolve(appliedOutfits, outfitId, pt.Path)
                    : pt.Path, toggle.MenuPath));
        }
        foreach (var ability in fxAbilities)
        {
            // Exempt abilities add no roots, so the parts they toggle can still be hidden.
            if (shippedExemptions.IsExempt(ability)) continue;
            foreach (var path in ability.ToggledObjects)
                roots.Add(new(path, ability.MenuPath ?? ability.LayerName ?? ability.ComponentPath ?? path));
        }
        return roots;
    }

    /// <summary>For each candidate and occluder, the union of blendshape names animated on it:
    /// every toggle blendshape and every FX blendshape without a path apply to all meshes;
    /// FX blendshapes with a path add to that mesh only.</summary>
    private static List<HiddenGeometryAnimatedShapes> CollectAnimatedShapes(
        IReadOnlyList<AbilityToggle> toggles,
        IReadOnlyList<BridgeFxAbility> fxAbilities,
        IReadOnlyList<string> candidates,
        IReadOnlyList<string> occluders)
    {
        // Toggle blendshapes carry no path, so they are treated as applying to every tracked mesh.
        var ownerInsensitive = new HashSet<string>(StringComparer.Ordinal);
        foreach (var name in toggles.SelectMany(t => t.Blendshapes).Select(b => b.Name))
            ownerInsensitive.Add(name);
        var byPath = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
        foreach (var shape in fxAbilities.SelectMany(a => a.Blendshapes))
        {
            if (shape.Path == null) { ownerInsensitive.Add(shape.Name); continue; }
            if (!byPath.TryGetValue(shape.Path, out var names))
                byPath[shape.Path] = names = new HashSet<string>(StringComparer.Ordinal);
            names.Add(shape.Name);
        }

        // A path can be both a candidate and an occluder, so duplicates are removed so that it
        // yields one entry.
        var trackedPaths = candidates.Concat(occluders).Distinct(StringComparer.Ordinal);
        var result = new List<HiddenGeometryAnimatedShapes>();
        foreach (var path in trackedPaths)
        {
            var names = new HashSet<string>(ownerInsensitive, StringComparer.Ordinal);
            if (byPath.TryGetValue(path, out var own)) names.UnionWith(own);
            // Meshes with no animated shapes are left out, not listed empty.
            if (names.Count > 0)
                result.Add(new(path, names.OrderBy(n => n, StringComparer.Ordinal).ToList()));
        }
        return result;
    }
}
