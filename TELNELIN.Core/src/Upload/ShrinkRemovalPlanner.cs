using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.Core.Upload;

// Planning half of the shrink skip: choose which dormant renderers' shrink
// shapes an optional executor may zero. A candidate is a shrink shape on an
// active renderer that no applied outfit owns, which no recipe or FX ability
// drives, on a renderer no toggle could expose.
public static class ShrinkRemovalPlanner
{
    // Below it, a shape is a decay remnant rather than a dormant driven shape.
    internal const float WeightThreshold = 99.5f;

    // TELNELIN_AvatarRemoveSet's `section` strings: "Shrink" is the optional
    // full-strip section. A NAME that merely mentions "Shrink" ("Left Shrink
    // in head", "Head Shrink_R-L", "Breast ShrinkL/R") still carries design
    // weight, so the section label decides rather than a `token:Shrink` match.
    private const string SectionLabel = "Shrink";
    /// <summary>
    /// Matched case-insensitively as prefixes, so "shrink_Arm" and "HIDE_x" qualify regardless of
    /// section.
    /// </summary>
    private static readonly string[] NamePrefixes = ["Shrink_", "Hide_", "kisekae_"];

    /// <summary>
    /// Returns one of four outcomes: no trace, a blocking menu toggle, no candidates at all, or
    /// entries; poisoned renderers are counted but never planned.
    /// </summary>
    public static ShrinkRemovalPlan Plan(
        IReadOnlyList<BridgeRendererBlendshapeState> renderers,
        IReadOnlyList<BridgeAvatarPart> parts,
        IReadOnlyList<AppliedOutfit> appliedOutfits,
        IReadOnlyList<AbilityToggle> toggles,
        IReadOnlyList<BridgeFxAbility>? fxAbilities,
        ShippedToggleExemptions shippedExemptions)
    {
        ArgumentNullException.ThrowIfNull(renderers);
        ArgumentNullException.ThrowIfNull(parts);
        ArgumentNullException.ThrowIfNull(appliedOutfits);
        ArgumentNullException.ThrowIfNull(toggles);
        ArgumentNullException.ThrowIfNull(shippedExemptions);

        // No FX trace → no cross-check possible. Blocks the same way the
        // other executors block on missing facts.
        if (fxAbilities is null)
            return new ShrinkRemovalPlan(
                System.Array.Empty<ShrinkRemovalEntry>(),
                ShrinkRemovalSkipReason.TraceUnavailable, null,
                ShrinkRemovalExclusions.None, 0);

        // The whole plan is declined while anything could expose a shrink
        // renderer: one menu toggle with target assets blocks every detail,
        // because any of them may back the mesh revealed here.
        AbilityToggle? menuToggle = toggles.FirstOrDefault(t => t.TargetAssetIds.Count > 0);
        if (menuToggle is not null)
            return new ShrinkRemovalPlan(
                System.Array.Empty<ShrinkRemovalEntry>(),
                ShrinkRemovalSkipReason.ClothingToggleable, menuToggle.MenuPath,
                ShrinkRemovalExclusions.None, 0);

        // Poisons: targets a toggle may show, which would stop masking a
        // renderer the optional strip also zeroes.
        var poisons = CollectPoisons(toggles, appliedOutfits, fxAbilities, shippedExemptions);

        // TryAdd keeps the first part at a duplicated path, so later duplicates never change the
        // HiddenByTelnelin decision.
        var pathToPart = new Dictionary<string, BridgeAvatarPart>(StringComparer.Ordinal);
        foreach (BridgeAvatarPart part in parts)
            pathToPart.TryAdd(part.Path, part);

        // Recipe-driven shapes are never candidates even when disabled: a
        // dormant one is the wearer's own setting, distinguishable from
        // shrink only by membership in a recipe's toggle blendshape set.
        var recipeDriven = new HashSet<string>(
            toggles.SelectMany(t => t.Blendshapes).Select(b => b.Name),
            StringComparer.Ordinal);

        var entries = new List<ShrinkRemovalEntry>();
        var exclusions = new ExclusionCounts();
        var candidateSeen = false;
        int poisoned = 0;
        string? firstPoisonDetail = null;

        foreach (BridgeRendererBlendshapeState renderer in renderers)
        {
            // Inactive renderers, renderers an applied outfit owns and parts
            // TELNELIN itself hides are clothing selections, not this feature.
            if (!renderer.Active) continue;
            // Checked before shapes are collected, so owned renderers add nothing to the exclusion
            // tallies.
            if (OutfitOwnership.Owner(appliedOutfits, renderer.Path) is not null) continue;
            if (pathToPart.TryGetValue(renderer.Path, out var part) && part.HiddenByTelnelin) continue;

            var candidates = CollectShapes(renderer, recipeDriven, fxAbilities, exclusions);
            if (candidates.Count == 0) continue;
            candidateSeen = true;

            // Any single poison blocks the renderer; only the first poison's detail is kept for
            // the report, while every poisoned renderer is counted.
            if (poisons
                .FirstOrDefault(p => p.Poisons(renderer.Path, parts)) is { } poison)
            {
                poisoned++;
                firstPoisonDetail ??= poison.Detail;
                continue;
            }
            entries.Add(new ShrinkRemovalEntry(renderer.Path, candidates));
        }

        var counts = exclusions.ToRecord();
        if (entries.Count > 0)
            return new ShrinkRemovalPlan(entries, ShrinkRemovalSkipReason.None, null, counts, poisoned);
        // Candidates existed but every one sat under a poison, so the skip is reported as toggle
        // exposure with the first poison's detail instead of "no candidates".
        if (!candidateSeen)
            return new ShrinkRemovalPlan(
                System.Array.Empty<ShrinkRemovalEntry>(),
                ShrinkRemovalSkipReason.NoCandidates, null, counts, poisoned);
        return new ShrinkRemovalPlan(
            System.Array.Empty<ShrinkRemovalEntry>(),
            ShrinkRemovalSkipReason.ClothingToggleable, firstPoisonDetail, counts, poisoned);
    }

    // Poisons come from two sources:
    //  - every toggle's piece targets, resolved through the applied outfit's
    //    binding when the target names an outfit asset;
    //  - each FX ability outside the shipped-toggle exemptions, one poison per
    //    toggled object path, which only counts with a renderer beneath it.
    private static List<Poison> CollectPoisons(
        IReadOnlyList<AbilityToggle> toggles,
        IReadOnlyList<AppliedOutfit> appliedOutfits,
        IReadOnlyList<BridgeFxAbility> fxAbilities,
        ShippedToggleExemptions shippedExemptions)
    {
        var poisons = new List<Poison>();
        foreach (AbilityToggle toggle in toggles)
        {
            foreach (AbilityPieceTarget target in toggle.PieceTargets)
            {
                // A null result from the resolver becomes a null-path poison, which blocks every
                // renderer.
                string? path = target.OutfitAssetId is { } id
                    ? OutfitPieceResolution.Resolve(appliedOutfits, id, target.Path)
                    : target.Path;
                poisons.Add(new Poison(path, false, toggle.MenuPath));
            }
        }
        foreach (BridgeFxAbility ability in fxAbilities)
        {
            // Exempt abilities add no poison, but their blendshapes still exclude shapes through
            // IsFxDriven.
            if (shippedExemptions.IsExempt(ability)) continue;
            foreach (string target in ability.ToggledObjects)
                poisons.Add(new Poison(target, true,
                    ability.MenuPath ?? ability.LayerName ?? ability.ComponentPath ?? target));
        }
        return poisons;
    }

    // `path` null: unresolved outfit piece binding — poisons everything.
    private sealed record Poison(string? Path, bool RequiresRendererBeneath, string Detail)
    {
        // RequiresRendererBeneath: an ancestor target stops mattering when the
        // only descendant is the candidate itself.
        public bool Poisons(string candidatePath, IReadOnlyList<BridgeAvatarPart> parts)
        {
            if (Path is null) return true;
            // A target exactly at the candidate never poisons it; only other objects a toggle
            // could show matter.
            if (string.Equals(Path, candidatePath, StringComparison.Ordinal)) return false;
            if (!RequiresRendererBeneath) return true;
            // A hierarchy FX target poisons only when some visible part other than the candidate
            // sits at or below it; the "/" suffix stops "Body" from matching "Body2".
            return parts.Any(part => !part.HiddenByTelnelin
                && !string.Equals(part.Path, candidatePath, StringComparison.Ordinal)
                && (string.Equals(part.Path, Path, StringComparison.Ordinal)
                    || part.Path.StartsWith(Path + "/", StringComparison.Ordinal)));
        }
    }

    // Every excluded shape is tallied, so the report can say how much a `none` hides.
    private static List<string> CollectShapes(
        BridgeRendererBlendshapeState renderer,
        HashSet<string> recipeDriven,
        IReadOnlyList<BridgeFxAbility> fxAbilities,
        ExclusionCounts counts)
    {
        // Duplicates of real base-index shapes are host materialization noise:
        // an indexed name and its base name both count as duplicates.
        var realNames = new HashSet<string>(StringComparer.Ordinal);
        foreach (BridgeBlendshapeState real in renderer.Shapes)
        {
            // Only indexed names whose base differs are recorded, and both the indexed name and
            // its base go in, so plain names without an index are never marked duplicate.
            string baseName = ScenePathSegments.BaseName(real.Name);
            if (!string.Equals(baseName, real.Name, StringComparison.Ordinal))
            { realNames.Add(baseName); realNames.Add(real.Name); }
        }

        var sectionByShape = new Dictionary<string, string>(StringComparer.Ordinal);
        // TryAdd keeps the first section label for a name that appears in several sections.
        foreach (BlendshapeNameSection section in
                 BlendshapeSections.Split(renderer.Shapes.Select(s => s.Name).ToList()))
            foreach (string name in section.Names)
                sectionByShape.TryAdd(name, section.Label);

        var candidates = new List<string>();
        foreach (BridgeBlendshapeState shape in renderer.Shapes)
        {
            // Order fixes which tally a shape lands in: a reserved shape below the threshold
            // counts only as Reserved, so tallies never double-count.
            if (!IsShrinkName(shape.Name, sectionByShape)) continue;
            if (shape.Reserved) { counts.Reserved++; continue; }
            if (realNames.Contains(shape.Name)) { counts.Duplicate++; continue; }
            // With the 99.5 threshold, a shape at 99.6 stays a candidate while one at 99.4 is
            // counted under Weight.
            if (shape.Weight < WeightThreshold) { counts.Weight++; continue; }
            if (recipeDriven.Contains(shape.Name)) { counts.RecipeDriven++; continue; }
            if (IsFxDriven(shape.Name, renderer.Path, fxAbilities)) { counts.FxDriven++; continue; }
            candidates.Add(shape.Name);
        }
        return candidates;
    }

    // A shrink name either carries one of the known prefixes or sits in the
    // "Shrink" section.
    private static bool IsShrinkName(string name, Dictionary<string, string> sectionByShape) =>
        NamePrefixes.Any(p => name.StartsWith(p, StringComparison.OrdinalIgnoreCase))
        || (sectionByShape.TryGetValue(name, out var label)
            && string.Equals(label, SectionLabel, StringComparison.OrdinalIgnoreCase));

    // A shape an FX ability drives on this renderer, or on any renderer when
    // the ability names no path, is left alone.
    private static bool IsFxDriven(
        string name, string rendererPath, IReadOnlyList<BridgeFxAbility> fxAbilities) =>
        fxAbilities.Any(a =>
            a.Blendshapes.Any(b =>
                string.Equals(b.Name, name, StringComparison.Ordinal)
                && (b.Path is null || string.Equals(b.Path, rendererPath, StringComparison.Ordinal))));

    // Five independent exclusions, five tallies; the report sums them.
    private sealed class ExclusionCounts
    {
        public int Reserved;
        public int Duplicate;
        public int Weight;
        public int RecipeDriven;
        public int FxDriven;

        public ShrinkRemovalExclusions ToRecord() => new(Reserved, Duplicate, Weight, RecipeDriven, FxDriven);
    }
}
