/*
 * Plan checks a project's hidden parts, PhysBone picks, blendshape and material customizations and
 * toggle targets against the scene of the edition being switched to, and collects every entry that
 * no longer resolves into an EditionLoss. Apply then removes exactly those entries from the same
 * project. Entries whose paths lie inside an applied outfit instance are never counted as lost.
 * Apply relies on the loss coming from Plan on that project, because it removes entries by
 * equality with the ones Plan returned.
 */
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Wardrobe;

//On an edition switch, every target and material resolving only in the
//departing edition drops with a name, never silently.

public static class EditionCarryOver
{
    /// <summary>
    /// A selection is stale when its RootPath is not among the live chain roots. Input order is
    /// kept, and empty input gives an empty list.
    /// </summary>
    public static IReadOnlyList<PhysBoneSelection> StalePhysBones(
        IEnumerable<PhysBoneSelection> selections, IReadOnlySet<string> liveChainRoots)
    {
        ArgumentNullException.ThrowIfNull(selections);
        ArgumentNullException.ThrowIfNull(liveChainRoots);

        var stale = new List<PhysBoneSelection>();
        stale.AddRange(selections.Where(s => !liveChainRoots.Contains(s.RootPath)));
        return stale;
    }

    /// <summary>
    /// Plan passes scene.PartPaths.Contains as the predicate, so an override is stale when its path
    /// is not a part of the new scene.
    /// </summary>
    public static IReadOnlyList<BuiltInPartOverride> StaleBuiltIns(
        IEnumerable<BuiltInPartOverride> overrides, Func<string, bool> resolves)
    {
        ArgumentNullException.ThrowIfNull(overrides);
        ArgumentNullException.ThrowIfNull(resolves);

        var stale = new List<BuiltInPartOverride>();
        stale.AddRange(overrides.Where(o => !resolves(o.Path)));
        return stale;
    }

    //The same renderer at the same index is taken as the same part in the new
    //edition.
    public static IReadOnlyList<MaterialCustomization> StaleMaterials(
        IEnumerable<MaterialCustomization> customizations,
        IReadOnlySet<(string Renderer, int Slot)> liveSlots)
    {
        ArgumentNullException.ThrowIfNull(customizations);
        ArgumentNullException.ThrowIfNull(liveSlots);

        var stale = new List<MaterialCustomization>();
        stale.AddRange(customizations.Where(
            c => !liveSlots.Contains((c.RendererPath, c.Slot))));
        return stale;
    }

    public static EditionLoss Plan(AvatarProject project, BaseEditionScene scene)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(scene);

        // Empty instance names are dropped, so they never shield any path from the checks.
        var outfits = project.AppliedOutfits.Select(o => o.InstanceName)
            .Where(n => n.Length > 0).ToList();

        //Paths inside an applied outfit travel with the outfit, not with the
        //edition.
        bool InOutfit(string path) =>
            outfits.Any(i => ScenePathSegments.IsWithin(path, ScenePathSegments.Escape(i)));

        var hidden = StaleBuiltIns(
            project.BuiltInOverrides.Where(o => !InOutfit(o.Path)), scene.PartPaths.Contains);

        //An author outfit's pick names a chain root that may not exist outside
        //that outfit at all.
        var physBones = StalePhysBones(
            project.PhysBoneSelections.Where(s => !InOutfit(s.RootPath)), scene.ChainRoots);

        // A shape is lost if the scene has no entry for its renderer, or if the renderer exists
        // but lacks that shape name.
        var shapes = project.BlendshapeCustomizations.Where(b =>
            !InOutfit(b.RendererPath)
            && (!scene.ShapesByRenderer.TryGetValue(b.RendererPath, out var names)
                || !names.Contains(b.ShapeName))).ToList();

        var materials = StaleMaterials(
            project.MaterialCustomizations.Where(c => !InOutfit(c.RendererPath)),
            scene.MaterialSlots);

        var abilities = new List<AbilityOrphan>();
        foreach (var toggle in project.Toggles)
        {
            // Pieces that carry an outfit asset id are skipped here, so only base-body paths
            // count.
            var pieces = toggle.PieceTargets.Where(p =>
                !p.OutfitAssetId.HasValue && !InOutfit(p.Path) && !scene.PartPaths.Contains(p.Path)).ToList();
            var hue = toggle.HueRendererPaths.Where(p => !InOutfit(p) && !scene.PartPaths.Contains(p)).ToList();
            if (pieces.Count + hue.Count > 0)
            {
                // No asset ids are given because only piece and hue paths can be lost in an
                // edition switch.
                abilities.Add(new AbilityOrphan(toggle, Array.Empty<Guid>(), pieces, hue));
            }
        }

        return new EditionLoss(hidden, physBones, shapes, materials, abilities);
    }

    public static void Apply(AvatarProject project, EditionLoss loss)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(loss);

        // Each revision counter moves only when its category actually shrank, so an empty loss
        // leaves the project untouched.
        if (loss.HiddenParts.Count > 0)
        {
            // Removal matches by the element type's equality, so every entry equal to a lost one
            // is removed, duplicates included.
            project.BuiltInOverrides = project.BuiltInOverrides.Where(
                o => !loss.HiddenParts.Contains(o)).ToList();
            project.BuiltInsRevision++;
        }

        if (loss.PhysBones.Count > 0)
        {
            project.PhysBoneSelections = project.PhysBoneSelections.Where(
                s => !loss.PhysBones.Contains(s)).ToList();
            project.PhysBonesRevision++;
        }

        if (loss.Blendshapes.Count > 0)
        {
            project.BlendshapeCustomizations = project.BlendshapeCustomizations.Where(
                b => !loss.Blendshapes.Contains(b)).ToList();
            project.BlendshapesRevision++;
        }

        if (loss.Materials.Count > 0)
        {
            project.MaterialCustomizations = project.MaterialCustomizations.Where(
                c => !loss.Materials.Contains(c)).ToList();
            project.MaterialsRevision++;
        }

        if (loss.Abilities.Count > 0)
        {
            // Toggles are pruned through OutfitAbilities rather than filtered here, using the
            // orphan records Plan built.
            OutfitAbilities.PruneOrphans(project, loss.Abilities);
        }
    }
}
