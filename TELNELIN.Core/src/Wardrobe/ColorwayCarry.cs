/*
 * Saves an outfit's customizations when it is taken off and puts them back when the same asset is
 * worn again on the same base. Remember and RememberAbilities move recipe entries and orphaned
 * abilities into three memory lists on the project: shape, piece and ability memories. Each memory
 * is keyed by asset id, base key and instance name, and stores paths relative to the instance
 * root. Remember reads the live recipe lists, so it has to run before ForgetInRecipe strips them,
 * and before RememberAbilities, whose fresh rows it would otherwise prune. Kinds and HasSource
 * report what is waiting. The Adopt methods, AdoptSamePrefab, CommitAttachment and AdoptAbilities
 * replay memories under the worn instance's path and then remove the memories they used.
 */
using TELNELIN.Core.Domain;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.History;
using TELNELIN.Core.Toggles;

namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// Remembers the customizations that belonged to an outfit when it is taken off, so that
/// wearing it again on the same base can bring them back.
/// </summary>
public static class ColorwayCarry
{
    /// <summary>
    /// `baseKey` is the base the outfit was taken off. Left unset, it is read from the
    /// project's current base.
    /// </summary>
    public static void Remember(AvatarProject project, IReadOnlyCollection<AppliedOutfit> takenOff, string? baseKey = null)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(takenOff);
        // An empty collection returns here, before any base key is read or any memory list is
        // replaced.
        if (takenOff.Count == 0)
        {
            return;
        }
        // The fallback reads the project's base at call time, so memories are filed under whatever
        // base the project holds when this runs.
        baseKey ??= BaseKey(project);

        // Pairs of asset id and prefab path, used only for the ability pruning at the end. That
        // pruning matches by prefab, not by instance name.
        var takenOffPrefabs = takenOff.Select(o => (o.AssetId, o.PrefabPath)).ToHashSet();
        // A memory counts as taken when it is on the same base (compared by SameBase, which
        // ignores the asset id part), has the same asset id and has exactly the same instance
        // name. Memories from other bases or other instances are kept.
        bool Taken(Guid assetId, string? memoryBase, string instanceName) =>
            SameBase(memoryBase, baseKey) && takenOff.Any(o => o.AssetId == assetId && string.Equals(o.InstanceName, instanceName, StringComparison.Ordinal));

        // Replace rather than append: taking the same outfit off more than once must leave
        // one set of memories, not stacked copies of it.
        var shapes = project.ColorwayMemory.Where(m => !Taken(m.AssetId, m.BaseKey, m.InstanceName)).ToList();
        // Piece memories are filtered with the same rule as shape memories, so a repeated take-off
        // replaces both lists consistently.
        var pieces = project.ColorwayPieceMemory.Where(m => !Taken(m.AssetId, m.BaseKey, m.InstanceName)).ToList();

        // Every recipe entry whose path lies under the outfit's instance root becomes a memory.
        // Its path is reduced to the part below the root, so it can be replayed under an instance
        // with a different name.
        foreach (var piece in takenOff)
        {
            // A shape memory keeps both the full renderer path and the relative path. Adopt
            // matches on the relative path and uses the full path to find entries left behind at
            // the old location.
            foreach (var shape in project.BlendshapeCustomizations.Where(c => IsInside(c.RendererPath, piece.InstanceName)))
            {
                shapes.Add(new TakenOffShapeSetting
                {
                    AssetId = piece.AssetId, BaseKey = baseKey, InstanceName = piece.InstanceName,
                    RendererPath = shape.RendererPath, RendererName = shape.RendererName,
                    RelativePath = RelativePath(shape.RendererPath), ShapeName = shape.ShapeName,
                    Weight = shape.Weight,
                });
            }

            foreach (var part in project.BuiltInOverrides.Where(o => IsInside(o.Path, piece.InstanceName)))
            {
                // PieceSetting fills the shared key fields, and the lambda sets exactly one
                // payload on the new memory. The payload is a RecipeDiff.Clone of the entry, not
                // the recipe entry itself.
                pieces.Add(PieceSetting(piece, baseKey, part.Path, t => t.Part = RecipeDiff.Clone(part)));
            }
            foreach (var edit in project.TransformOverrides.Where(o => IsInside(o.Path, piece.InstanceName)))
            {
                pieces.Add(PieceSetting(piece, baseKey, edit.Path, t => t.Transform = RecipeDiff.Clone(edit)));
            }
            foreach (var selection in project.PhysBoneSelections.Where(s => IsInside(s.RootPath, piece.InstanceName)))
            {
                pieces.Add(PieceSetting(piece, baseKey, selection.RootPath, t => t.Physics = RecipeDiff.Clone(selection)));
            }
            // Attachments come from the outfit's own list, not from the project recipe. They need
            // no IsInside filter, and only those with an empty path are skipped.
            foreach (var attachment in piece.Attachments.Where(a => a.Path.Length > 0))
            {
                pieces.Add(PieceSetting(piece, baseKey, attachment.Path, t => t.Attachment = RecipeDiff.Clone(attachment)));
            }
            // Kinds maps only Part, Transform, Physics and Attachment payloads to their own flags.
            // The material, socket, plug, weight and bias payloads recorded from here on are
            // handled by AdoptSamePrefab.
            foreach (var material in project.MaterialCustomizations.Where(c => IsInside(c.RendererPath, piece.InstanceName)))
            {
                pieces.Add(PieceSetting(piece, baseKey, material.RendererPath, t => t.Material = RecipeDiff.Clone(material)));
            }
            foreach (var socket in project.SocketOverrides.Where(o => IsInside(o.Path, piece.InstanceName)))
            {
                pieces.Add(PieceSetting(piece, baseKey, socket.Path, t => t.SocketOverride = RecipeDiff.Clone(socket)));
            }
            foreach (var plug in project.PlugOverrides.Where(o => IsInside(o.Path, piece.InstanceName)))
            {
                pieces.Add(PieceSetting(piece, baseKey, plug.Path, t => t.PlugOverride = RecipeDiff.Clone(plug)));
            }
            foreach (var weight in project.PhysBoneWeights.Where(w => IsInside(w.RootPath, piece.InstanceName)))
            {
                pieces.Add(PieceSetting(piece, baseKey, weight.RootPath, t => t.PhysBoneWeight = RecipeDiff.Clone(weight)));
            }
            foreach (var weight in project.SocketWeights.Where(w => IsInside(w.Path, piece.InstanceName)))
            {
                pieces.Add(PieceSetting(piece, baseKey, weight.Path, t => t.SocketWeight = RecipeDiff.Clone(weight)));
            }
            foreach (var bias in project.DecimationBiases.Where(b => IsInside(b.Path, piece.InstanceName)))
            {
                pieces.Add(PieceSetting(piece, baseKey, bias.Path, t => t.DecimationBias = RecipeDiff.Clone(bias)));
            }
            foreach (var bias in project.TextureBiases.Where(b => IsInside(b.RendererPath, piece.InstanceName)))
            {
                pieces.Add(PieceSetting(piece, baseKey, bias.RendererPath, t => t.TextureBias = RecipeDiff.Clone(bias)));
            }
        }

        // New lists are assigned rather than the old ones being edited in place.
        project.ColorwayMemory = shapes;
        // The ability pruning below drops rows on this base whose asset id and any prefab path
        // match a taken-off outfit. Removing one instance of a prefab therefore clears ability
        // rows recorded by another instance of that prefab.
        project.ColorwayPieceMemory = pieces;

        // Ability memories recorded on this base under any of the taken-off prefabs are dropped.
        project.ColorwayAbilityMemory = project.ColorwayAbilityMemory
            .Where(m => !SameBase(m.BaseKey, baseKey) || !m.PrefabPaths.Any(p => takenOffPrefabs.Contains((m.AssetId, p)))).ToList();
    }

    /// <summary>
    /// Removes every recipe entry that lies under one of the taken-off instances and reports
    /// which domains lost entries.
    /// </summary>
    public static FreshInstanceDomains ForgetInRecipe(AvatarProject project, IReadOnlyCollection<AppliedOutfit> takenOff)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(takenOff);

        // Null or empty paths never match. An entry is removed if it lies under any of the
        // taken-off instances.
        bool Inside(string? path) => !string.IsNullOrEmpty(path) && takenOff.Any(p => IsInside(path, p.InstanceName));

        // The result starts empty. A flag is set only for domains where at least one entry was
        // actually removed.
        var domains = FreshInstanceDomains.None;
        if (RemoveWhere(project.BlendshapeCustomizations, c => Inside(c.RendererPath)))
        {
            domains |= FreshInstanceDomains.Shapes;
        }
        if (RemoveWhere(project.BuiltInOverrides, o => Inside(o.Path)))
        {
            domains |= FreshInstanceDomains.Parts;
        }
        // The non-short-circuit | makes all three removals run. With || the socket and plug lists
        // would be left untouched whenever a transform entry was removed.
        if (RemoveWhere(project.TransformOverrides, o => Inside(o.Path))
            | RemoveWhere(project.SocketOverrides, o => Inside(o.Path))
            | RemoveWhere(project.PlugOverrides, o => Inside(o.Path)))
        {
            domains |= FreshInstanceDomains.Transforms;
        }
        if (RemoveWhere(project.PhysBoneSelections, s => Inside(s.RootPath)))
        {
            domains |= FreshInstanceDomains.Physics;
        }
        if (RemoveWhere(project.MaterialCustomizations, c => Inside(c.RendererPath)))
        {
            domains |= FreshInstanceDomains.Materials;
        }
        // Weights and biases are removed as well, but no domain flag reports them.
        RemoveWhere(project.PhysBoneWeights, w => Inside(w.RootPath));
        RemoveWhere(project.SocketWeights, w => Inside(w.Path));
        RemoveWhere(project.DecimationBiases, b => Inside(b.Path));
        RemoveWhere(project.TextureBiases, b => Inside(b.RendererPath));
        return domains;
    }

    /// <summary>
    /// Forgets everything remembered for one item, on every base.
    /// </summary>
    public static bool ForgetItem(AvatarProject project, Guid assetId)
    {
        ArgumentNullException.ThrowIfNull(project);
        // | rather than || purges all three memory lists. The method returns true if any list lost
        // an entry, whatever its base.
        return RemoveWhere(project.ColorwayMemory, m => m.AssetId == assetId)
            | RemoveWhere(project.ColorwayPieceMemory, m => m.AssetId == assetId)
            | RemoveWhere(project.ColorwayAbilityMemory, m => m.AssetId == assetId);
    }

    /// <summary>
    /// Puts back what this outfit left under an absent instance of the same prefab, where the
    /// recipe has no entry for that path yet. Returns how many entries were added.
    /// </summary>
    public static int AdoptSamePrefab(AvatarProject project, AppliedOutfit worn)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(worn);
        // Only piece memories that SamePrefabOnly accepts and whose prefab path equals the worn
        // outfit's are considered.
        var sources = SamePrefabSources(project, worn);
        int adopted = 0;
        // Iterating from the end processes the most recently appended memory first. Because
        // AddIfAbsent refuses a key that is already present, the latest memory for a key wins. For
        // example, two material memories for the same renderer and slot at list indexes 2 and 5:
        // index 5 is added, and index 2 finds the key taken and adds nothing.
        for (int i = sources.Count - 1; i >= 0; i--)
        {
            var source = sources[i];
            // The remembered relative path is appended to the worn instance's scene path,
            // rebuilding the full path under the new root.
            var path = worn.ScenePath() + source.RelativePath;
            // The switch takes the first payload that is set, in the listed order. A memory that
            // carries none of these seven payloads yields false and adds nothing.
            bool matched = ((Func<bool>)(() =>
            {
                switch (source)
                {
                    case { Material: { } v }:
                        // Material and texture bias entries are keyed by renderer path plus slot,
                        // so different slots on one renderer stay separate. The other kinds are
                        // keyed by path alone. With stores a clone with its path rewritten,
                        // leaving the memory unchanged.
                        return AddIfAbsent(project.MaterialCustomizations, c => c.RendererPath == path && c.Slot == v.Slot, () => With(v, c => c.RendererPath = path));
                    case { SocketOverride: { } v }:
                        return AddIfAbsent(project.SocketOverrides, x => x.Path == path, () => With(v, x => x.Path = path));
                    case { PlugOverride: { } v }:
                        return AddIfAbsent(project.PlugOverrides, x => x.Path == path, () => With(v, x => x.Path = path));
                    case { PhysBoneWeight: { } v }:
                        return AddIfAbsent(project.PhysBoneWeights, x => x.RootPath == path, () => With(v, x => x.RootPath = path));
                    case { SocketWeight: { } v }:
                        return AddIfAbsent(project.SocketWeights, x => x.Path == path, () => With(v, x => x.Path = path));
                    case { DecimationBias: { } v }:
                        return AddIfAbsent(project.DecimationBiases, x => x.Path == path, () => With(v, x => x.Path = path));
                    case { TextureBias: { } v }:
                        return AddIfAbsent(project.TextureBiases, x => x.RendererPath == path && x.Slot == v.Slot, () => With(v, x => x.RendererPath = path));
                }
                return false;
            }))();
            // Only entries actually added are counted. A memory refused because the key already
            // exists still counts toward nothing.
            if (matched) adopted++;
        }
        // Every source is spent, whether or not it was added.
        var used = new HashSet<TakenOffPieceSetting>(sources, ReferenceEqualityComparer.Instance);
        project.ColorwayPieceMemory = project.ColorwayPieceMemory.Where(m => !used.Contains(m)).ToList();
        return adopted;
    }

    /// <summary>
    /// Records, for each outfit taken off, the abilities it leaves orphaned, so they can be
    /// rebuilt when it is worn again.
    /// </summary>
    public static void RememberAbilities(
        AvatarProject project,
        IReadOnlyList<AbilityOrphan> orphans,
        IReadOnlyCollection<AppliedOutfit> takenOff,
        IReadOnlyCollection<string>? partPaths = null,
        string? baseKey = null)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(orphans);
        ArgumentNullException.ThrowIfNull(takenOff);

        // The default base key is read from the project at call time, as in Remember.
        baseKey ??= BaseKey(project);
        // Every orphan is paired with every taken-off outfit. The per-outfit filters below narrow
        // each row to what lay under that instance, and rows left with no targets are dropped at
        // the add.
        foreach (var piece in takenOff)
        {
            foreach (var orphan in orphans)
            {
                // Deleted holds a snapshot only when orphan.NothingLeft is true. AdoptAbilities
                // can re-insert a toggle whose id is gone only from a row that has this snapshot.
                var row = new TakenOffAbility
                {
                    AssetId = piece.AssetId, BaseKey = baseKey, ToggleId = orphan.Toggle.Id,
                    Deleted = orphan.NothingLeft ? orphan.Toggle.Clone() : null,
                    // Where the ability sat, so it can be put back there.
                    Index = project.Toggles.IndexOf(orphan.Toggle),
                    PrefabPaths = [piece.PrefabPath],
                    Shapes = partPaths is null ? [] : [new TakenOffPieceShape
                    {
                        // The renderer paths are stored relative to the root and, with the prefab
                        // path, form the source shape that IsSibling compares. With partPaths
                        // null, Shapes is empty and IsSibling compares prefab paths alone.
                        PrefabPath = piece.PrefabPath,
                        RendererPaths = [.. partPaths.Where(p => IsInside(p, piece.InstanceName)).Select(RelativePath)],
                    }],
                    Folders = [.. project.Toggles
                        .Where(t => t.Kind == ToggleKind.Menu && t.MenuPath.Length > 0 && MenuPaths.IsSelfOrDescendant(orphan.Toggle.Page, t.MenuPath))
                        .Select(t => t.MenuPath)],
                    WholeItem = orphan.DeadAssetIds.Contains(piece.AssetId),
                    Pieces = orphan.DeadPieces.Where(p => p.OutfitAssetId == piece.AssetId && IsInside(p.Path, piece.InstanceName))
                        .Select(p => new AbilityPieceTarget { OutfitAssetId = p.OutfitAssetId, Path = p.Path, DisplayName = p.DisplayName })
                        .ToList(),
                    HuePaths = orphan.DeadHuePaths.Where(p => IsInside(p, piece.InstanceName)).ToList(),
                };
                // Rows are appended, not merged. Remember prunes ability rows for the same asset,
                // prefab and base, so this method must run after Remember, or its rows are lost.
                if (row.HasTargets()) project.ColorwayAbilityMemory.Add(row);
            }
        }
    }

    /// <summary>
    /// Whether anything is remembered for this outfit.
    /// </summary>
    public static bool HasSource(AvatarProject project, AppliedOutfit worn)
    {
        // Throws for null arguments through Kinds.
        return Kinds(project, worn) != ColorwayCarryKinds.None;
    }

    /// <summary>
    /// Which kinds of memory exist for this outfit on the current base.
    /// </summary>
    public static ColorwayCarryKinds Kinds(AvatarProject project, AppliedOutfit worn)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(worn);

        // Shape and piece sources exclude memories whose instance name is still worn by another
        // applied outfit. The ability sources at the end do not exclude them.
        var kinds = Sources(project, worn).Count > 0 ? ColorwayCarryKinds.Shapes : ColorwayCarryKinds.None;
        foreach (var source in PieceSources(project, worn))
        {
            // A memory contributes the flag of its first set payload, checked in the order Part,
            // Transform, Physics, Attachment. Any other payload adds nothing here and can only
            // show up through the SamePrefab flag.
            kinds |= source switch
            {
                { Part: not null } => ColorwayCarryKinds.Parts,
                { Transform: not null } => ColorwayCarryKinds.Transforms,
                { Physics: not null } => ColorwayCarryKinds.Physics,
                { Attachment: not null } => ColorwayCarryKinds.Attachments,
                _ => ColorwayCarryKinds.None,
            };
        }
        if (SamePrefabSources(project, worn).Count > 0) kinds |= ColorwayCarryKinds.SamePrefab;
        if (AbilitySources(project, worn).Count > 0) kinds |= ColorwayCarryKinds.Abilities;
        return kinds;
    }

    /// <summary>
    /// Restores remembered blendshape weights onto renderers the bridge reports as live under the
    /// worn instance. It adds a customization only where none exists for that renderer and shape,
    /// and it removes customizations still sitting at the memories' old full paths.
    /// </summary>
    public static ColorwayCarryResult Adopt(
        AvatarProject project,
        AppliedOutfit worn,
        IReadOnlyList<BridgeRendererBlendshapeState> live,
        DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(worn);
        ArgumentNullException.ThrowIfNull(live);

        var sources = Sources(project, worn);
        // Without sources the result is default, and no memory or recipe entry is touched.
        if (sources.Count == 0) return default;

        int adopted = 0, removed = 0;
        var used = new HashSet<TakenOffShapeSetting>(ReferenceEqualityComparer.Instance);
        // Live renderers outside the worn instance root are ignored.
        foreach (var renderer in live.Where(r => IsInside(r.Path, worn.InstanceName)))
        {
            var relative = RelativePath(renderer.Path);
            foreach (var shape in renderer.Shapes)
            {
                // A renderer at the instance root has no relative path, so its name has to
                // match as well.
                var matching = sources.Where(m =>
                    string.Equals(m.RelativePath, relative, StringComparison.Ordinal)
                    && string.Equals(m.ShapeName, shape.Name, StringComparison.Ordinal)
                    && (relative.Length > 0 || string.Equals(m.RendererName, renderer.Name, StringComparison.Ordinal))).ToList();
                if (matching.Count == 0) continue;
                // Every matching memory is spent, even when the recipe already has an entry and
                // nothing is added.
                used.UnionWith(matching);

                // An existing customization for this renderer and shape is never overwritten.
                if (Find(project, renderer.Path, shape.Name) == null)
                {
                    // The last match is the most recently recorded one. OriginalWeight is taken
                    // from the live shape, not from the memory.
                    var last = matching[^1];
                    project.BlendshapeCustomizations.Add(new BlendshapeCustomization
                    {
                        RendererPath = renderer.Path, RendererName = renderer.Name,
                        ShapeName = shape.Name, Weight = last.Weight, OriginalWeight = shape.Weight,
                        CreatedAt = now, UpdatedAt = now,
                    });
                    adopted++;
                }
                // A memory recorded under another instance name has a different full path. For
                // example, a memory from an instance named Coat now worn as Coat2: the Coat2
                // renderer gets the weight, and any customization still at the Coat path for that
                // shape is removed.
                foreach (var remembered in matching.Where(m => !string.Equals(m.RendererPath, renderer.Path, StringComparison.Ordinal)))
                {
                    if (Find(project, remembered.RendererPath, shape.Name) is { } stale)
                    {
                        project.BlendshapeCustomizations.Remove(stale);
                        removed++;
                    }
                }
            }
        }

        // Spent memories leave the list by reference identity. Memories that matched no live shape
        // stay for a later adoption.
        project.ColorwayMemory = project.ColorwayMemory.Where(m => !used.Contains(m)).ToList();
        return new ColorwayCarryResult(adopted, removed);
    }

    /// <summary>
    /// Brings back remembered built-in part overrides for the live parts of this outfit.
    /// </summary>
    public static ColorwayCarryResult AdoptParts(AvatarProject project, AppliedOutfit worn, IEnumerable<string> liveParts, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(worn);
        ArgumentNullException.ThrowIfNull(liveParts);

        // AdoptPaths picks the latest matching memory for each live part path. The clone gets a
        // fresh Id, the new path and a CreatedAt of now.
        return AdoptPaths(project, worn, liveParts,
            s => s.Part, project.BuiltInOverrides, o => o.Path,
            (part, path) =>
            {
                var edit = RecipeDiff.Clone(part);
                edit.Id = Guid.NewGuid();
                edit.Path = path;
                edit.CreatedAt = now;
                return edit;
            });
    }

    /// <summary>
    /// The scene paths a remembered transform of this outfit would land on.
    /// </summary>
    public static IReadOnlyList<string> TransformTargets(AvatarProject project, AppliedOutfit worn)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(worn);

        // Root-level memories count only when the instance name is the same. This mirrors the rule
        // in Matches, so these are the paths AdoptTransforms can fill.
        return PieceSources(project, worn)
            .Where(s => s.Transform is not null && (s.RelativePath.Length > 0 || SameRoot(s, worn)))
            .Select(s => worn.ScenePath() + s.RelativePath)
            .Distinct(StringComparer.Ordinal)
            .ToList();
    }

    /// <param name="live">The live transforms of the scene, keyed by path.</param>
    public static ColorwayCarryResult AdoptTransforms(AvatarProject project, AppliedOutfit worn, IReadOnlyDictionary<string, BridgeTransformInfo> live, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(worn);
        ArgumentNullException.ThrowIfNull(live);

        // The live dictionary's keys supply the candidate paths. AdoptPaths filters them to the
        // worn instance.
        return AdoptPaths(project, worn, live.Keys,
            s => s.Transform, project.TransformOverrides, o => o.Path,
            (edit, path) =>
            {
                // The path comes from live.Keys through AdoptPaths, so this lookup finds an entry.
                var info = live[path];
                var copy = RecipeDiff.Clone(edit);
                copy.Id = Guid.NewGuid();
                copy.Path = path;
                // The originals are read from where the edit lands.
                copy.OriginalPosition = Vector(info.Authored?.Position ?? info.Position);
                copy.OriginalRotation = Vector(info.Authored?.Rotation ?? info.Rotation);
                copy.OriginalScale = Vector(info.Authored?.Scale ?? info.Scale);
                copy.CreatedAt = now;
                copy.UpdatedAt = now;
                return copy;
            });
    }

    /// <summary>
    /// Brings back remembered bone selections for the live bone chains of this outfit.
    /// </summary>
    public static ColorwayCarryResult AdoptPhysics(AvatarProject project, AppliedOutfit worn, IReadOnlyList<BridgeBoneChain> chains, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(worn);
        ArgumentNullException.ThrowIfNull(chains);

        return AdoptPaths(project, worn, chains.Select(c => c.Path),
            s => s.Physics, project.PhysBoneSelections, s => s.RootPath,
            (selection, path) =>
            {
                var copy = RecipeDiff.Clone(selection);
                copy.Id = Guid.NewGuid();
                copy.RootPath = path;
                // ReplaceAsset stays true if the remembered selection had it. Otherwise it becomes
                // true when the live chain at this path reports an asset phys bone.
                copy.ReplaceAsset = copy.ReplaceAsset || chains.Any(c => string.Equals(c.Path, path, StringComparison.Ordinal) && c.HasAssetPhysBone);
                copy.CreatedAt = now;
                return copy;
            });
    }

    /// <summary>
    /// Plans where remembered attachments of this outfit go, one plan per attachable carrier
    /// that has a memory. Attachments to an anchor that no longer exists are left out.
    /// </summary>
    public static IReadOnlyList<ColorwayAttachmentPlan> PlanAttachments(AvatarProject project, AppliedOutfit worn, IReadOnlyList<BridgeAttachmentInfo> carriers)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(worn);
        ArgumentNullException.ThrowIfNull(carriers);

        // Only piece memories with an attachment payload are considered. Planning changes nothing
        // in the project; memories are spent only by CommitAttachment.
        var sources = PieceSources(project, worn).Where(s => s.Attachment is not null).ToList();
        var plans = new List<ColorwayAttachmentPlan>();
        // Only carriers marked attachable and lying under the worn instance get a plan.
        foreach (var carrier in carriers.Where(c => c.IsAttachable && IsInside(c.Path, worn.InstanceName)))
        {
            var matching = Matches(sources, carrier.Path, worn);
            // The latest matching memory decides where the carrier goes.
            var attachment = matching.LastOrDefault()?.Attachment;
            if (attachment is null) continue;
            // The memory's anchor no longer exists in the project, so no plan is made. The memory
            // stays unspent.
            if (attachment.AnchorId is { } anchorId && project.Anchors.All(a => a.Id != anchorId)) continue;

            // For an anchor attachment, the carrier is already in place when its target anchor id
            // matches. For a bone attachment, it must have no target anchor and the same bone
            // path.
            bool inPlace = attachment.IsAnchor
                ? carrier.TargetAnchorId == attachment.AnchorId
                : carrier.TargetAnchorId is null && string.Equals(carrier.Target, attachment.BonePath, StringComparison.Ordinal);
            plans.Add(new ColorwayAttachmentPlan(carrier.Path, attachment.AnchorId, attachment.BonePath, matching, inPlace));
        }
        return plans;
    }

    /// <summary>
    /// Records a planned attachment where it landed and spends the memories behind it.
    /// </summary>
    public static void CommitAttachment(AvatarProject project, AppliedOutfit worn, ColorwayAttachmentPlan plan, string landedPath)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(worn);
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentException.ThrowIfNullOrEmpty(landedPath);

        // Entries at the planned path and at the landed path are both cleared first, so the outfit
        // keeps one attachment record for this carrier.
        worn.Attachments.RemoveAll(a => string.Equals(a.Path, plan.Path, StringComparison.Ordinal) || string.Equals(a.Path, landedPath, StringComparison.Ordinal));
        worn.Attachments.Add(new OutfitAttachment { Path = landedPath, AnchorId = plan.AnchorId, BonePath = plan.BonePath });

        // The plan's matching memories are spent only now, after the caller has placed the
        // attachment.
        var used = new HashSet<TakenOffPieceSetting>(plan.Sources, ReferenceEqualityComparer.Instance);
        project.ColorwayPieceMemory = project.ColorwayPieceMemory.Where(m => !used.Contains(m)).ToList();
    }

    /// <summary>
    /// Whether an ability memory of this outfit came from another prefab and has parts,
    /// pieces or hues that must be found on the live outfit.
    /// </summary>
    public static bool AbilitiesNeedParts(AvatarProject project, AppliedOutfit worn)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(worn);

        // Rows from the worn prefab never need relocation. Only rows from other prefabs that name
        // shapes, pieces or hues do.
        return AbilitySources(project, worn).Any(r =>
            !r.PrefabPaths.Contains(worn.PrefabPath, StringComparer.Ordinal)
            && (r.Shapes.Count > 0 || r.Pieces.Count > 0 || r.HuePaths.Count > 0));
    }

    /// <summary>
    /// Whether taking this asset off would delete abilities that a sibling outfit could
    /// bring back.
    /// </summary>
    public static bool PromisesAbilitiesBack(AvatarProject project, Asset asset)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(asset);

        var worn = project.AppliedOutfits.Where(o => o.AssetId == asset.Id).ToList();
        // Nothing is worn for this asset, or the asset has no detection result, so nothing can be
        // promised.
        if (worn.Count == 0 || asset.Detection is not { } detection)
        {
            return false;
        }

        // Orphans are found as if every instance of this asset were gone, measured against the
        // outfits that would remain.
        var orphans = OutfitAbilities.Find(
            project.Toggles,
            [.. project.AppliedOutfits.Where(o => o.AssetId != asset.Id)],
            [.. worn.Select(o => o.InstanceName)]);
        // Both conditions must hold: some orphaned ability would be left with nothing, and the
        // detection result shows a sibling of the worn prefabs.
        return orphans.Any(o => o.NothingLeft)
            && ColorwaySiblings.HasSibling(detection, [.. worn.Select(o => o.PrefabPath)]);
    }

    /// <summary>
    /// Rebuilds the abilities remembered for this outfit on the current base. Rows from the
    /// same prefab are withheld; rows from a sibling prefab have their pieces and hue paths
    /// found again on the live outfit, checked against the coverage gate and validated
    /// before the toggle is updated or put back.
    /// </summary>
    public static ColorwayAbilityResult AdoptAbilities(
        AvatarProject project,
        AppliedOutfit worn,
        IReadOnlyCollection<string>? liveParts,
        DetectionResult? detection = null,
        IReadOnlyCollection<string>? structure = null,
        Func<AvatarProject, AbilityToggle, IReadOnlyDictionary<string, PieceCoverage>>? coverage = null)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(worn);

        // Rows are matched by asset and base only. Rows recorded by instances that are still worn
        // are included.
        var sources = AbilitySources(project, worn);
        if (sources.Count == 0) return default;

        // Other outfits are found by reference, so a different outfit object with the same
        // instance name still counts as another outfit.
        var others = project.AppliedOutfits.Where(o => !ReferenceEquals(o, worn)).ToList();
        // A null liveParts is treated as empty, so no piece or hue can be relocated.
        var live = (liveParts ?? Array.Empty<string>()).Where(p => IsInside(p, worn.InstanceName)).ToList();
        // The structure list, when given, describes the worn outfit's shape for sibling checks.
        // Otherwise the live parts serve that purpose.
        var structurePaths = structure ?? liveParts;
        // Both lists null leaves the shape with no paths. The sibling check then has only the
        // prefab path.
        IReadOnlyCollection<string>? ownPaths = structurePaths is null
            ? null
            : [.. structurePaths.Where(p => IsInside(p, worn.InstanceName)).Select(RelativePath)];
        var shape = new ColorwaySiblings.Shape(worn.PrefabPath, ownPaths);

        // A remembered path found again on the live outfit by its path under the root.
        string? Relocate(string path)
        {
            // Relocation refuses a path that lies under another worn outfit. It also refuses a
            // root-level path from an instance with a different name, because its empty relative
            // path would match any root. Otherwise it returns the first live part with the same
            // relative path, or null.
            var relative = RelativePath(path);
            if (others.Any(o => IsInside(path, o.InstanceName)) || (relative.Length == 0 && !IsInside(path, worn.InstanceName)))
            {
                return null;
            }
            return live.FirstOrDefault(p => string.Equals(RelativePath(p), relative, StringComparison.Ordinal));
        }

        int adopted = 0, inserted = 0, refused = 0, withheld = 0, droppedPieces = 0;
        var taken = new List<TakenOffAbility>();
        foreach (var row in sources)
        {
            // Rows from neither the same prefab nor a sibling prefab are left in memory untouched.
            bool samePrefab = row.PrefabPaths.Contains(worn.PrefabPath, StringComparer.Ordinal);
            if (!samePrefab && !IsSibling(row, shape, detection)) continue;

            // The row leaves memory before it is tried, so a refused or withheld row is not
            // offered again. It still joins taken, so DropStrandedRests sees its pieces.
            project.ColorwayAbilityMemory.Remove(row);
            taken.Add(row);
            if (samePrefab)
            {
                withheld++;
                continue;
            }

            // Pieces that cannot be relocated are dropped silently and do not count in
            // droppedPieces. Placed pieces are retargeted to the worn asset id.
            var placed = row.Pieces
                .Select(p => (Piece: p, Path: Relocate(p.Path)))
                .Where(x => x.Path is not null)
                .Select(x => new AbilityPieceTarget { OutfitAssetId = worn.AssetId, Path = x.Path!, DisplayName = x.Piece.DisplayName })
                .ToList();
            // A missing toggle means the ability was deleted, so the row's Deleted snapshot is the
            // only way to rebuild it.
            var toggle = project.Toggles.FirstOrDefault(t => t.Id == row.ToggleId);
            // Coverage is read only when pieces were placed and a callback was given. Draft
            // overlays the placed pieces on the live toggle or on the snapshot.
            var map = placed.Count == 0 || coverage is null ? null : coverage(project, Draft(toggle ?? row.Deleted, row.ToggleId, placed));
            // Each placed piece is checked against the gate on its own. Blocked pieces are dropped
            // and counted.
            var kept = placed
                .Where(p => PieceSwitchGate.Plan(project, [new PieceSwitchPiece(p.Path, p.DisplayName)], map, null).Blocked.Count == 0)
                .ToList();
            droppedPieces += placed.Count - kept.Count;
            var hues = row.HuePaths.Select(Relocate).OfType<string>().ToList();

            // Pieces were found but the gate blocked all of them, and there is neither a
            // whole-item target nor a hue to carry the row, so it is refused.
            if (!row.WholeItem && kept.Count == 0 && hues.Count == 0 && placed.Count > 0)
            {
                refused++;
                continue;
            }

            // For example, a row with no pieces, no hues and no whole-item target has nothing to
            // add. The check above does not fire for it because nothing was placed, so it is
            // withheld here.
            bool hasTargets = row.WholeItem || kept.Count > 0 || hues.Count > 0;
            bool foldersStand = row.Folders.All(f => project.Toggles.Any(t => t.Kind == ToggleKind.Menu && string.Equals(t.MenuPath, f, StringComparison.Ordinal)));
            // A deleted toggle can be rebuilt only from a snapshot, and only while every
            // remembered menu folder still exists as a menu toggle.
            if (!hasTargets || (toggle is null && (row.Deleted is null || !foldersStand)))
            {
                withheld++;
                continue;
            }

            // A live toggle is cloned. A snapshot has its targets emptied, so only the relocated
            // targets end up on it.
            var candidate = toggle?.Clone() ?? EmptyCopy(row.Deleted!);
            int added = 0;
            if (row.WholeItem && !candidate.TargetAssetIds.Contains(worn.AssetId))
            {
                candidate.TargetAssetIds.Add(worn.AssetId);
                added++;
            }
            // Targets already present at the same path are skipped, so added counts only new
            // targets.
            foreach (var piece in kept.Where(p => !candidate.PieceTargets.Any(t => string.Equals(t.Path, p.Path, StringComparison.Ordinal))))
            {
                candidate.PieceTargets.Add(piece);
                added++;
            }
            foreach (var hue in hues.Where(h => !candidate.HueRendererPaths.Contains(h, StringComparer.Ordinal)))
            {
                candidate.HueRendererPaths.Add(hue);
                added++;
            }

            try
            {
                // Validation runs on the candidate. The project is changed only after it passes.
                ToggleService.Validate(project, candidate, candidate.Id);
            }
            catch (ToggleException)
            {
                // The candidate is discarded, and the row is gone from memory because it was
                // removed above.
                refused++;
                continue;
            }

            adopted += added;
            if (toggle is not null)
            {
                // The live toggle is replaced at its own index, keeping its position.
                project.Toggles[project.Toggles.IndexOf(toggle)] = candidate;
                ToggleService.MirrorDefaultOnToRest(project, candidate);
            }
            else
            {
                // A re-inserted default-on toggle with an exclusive tag first turns off every
                // other default-on toggle with that tag.
                if (candidate.DefaultOn && candidate.ExclusiveTag is { Length: > 0 } tag)
                {
                    foreach (var other in project.Toggles.Where(t => t.DefaultOn && string.Equals(t.ExclusiveTag, tag, StringComparison.Ordinal)))
                    {
                        other.DefaultOn = false;
                        ToggleService.MirrorDefaultOnToRest(project, other);
                    }
                }
                // Clamp keeps the insert inside the list. An Index of -1, which IndexOf gives for
                // a toggle that was not found, inserts at 0. An index beyond the current count
                // appends.
                project.Toggles.Insert(Math.Clamp(row.Index, 0, project.Toggles.Count), candidate);
                ToggleService.MirrorDefaultOnToRest(project, candidate);
                inserted++;
            }
        }

        // The revision is bumped only when a toggle actually changed or was inserted.
        if (adopted > 0 || inserted > 0)
        {
            project.TogglesRevision++;
        }
        // Stranded rests are cleared for every row taken from memory, including withheld and
        // refused ones.
        int restsDropped = DropStrandedRests(project, worn, taken);
        if (restsDropped > 0)
        {
            project.BuiltInsRevision++;
        }
        // The parameter budget is checked only when a toggle was inserted; changes to existing
        // toggles never set this flag.
        bool overBudget = inserted > 0 && ParameterBudget.ProjectedCost(project.Toggles) > ParameterBudget.DefaultMaxBits;
        return new ColorwayAbilityResult(adopted, inserted, refused, withheld, overBudget, droppedPieces, restsDropped);
    }

    /// <summary>
    /// Clears rest state on the outfit's parts that no toggle refers to any more, and removes
    /// rest-hidden overrides no toggle targets. Returns how many overrides were removed.
    /// </summary>
    private static int DropStrandedRests(AvatarProject project, AppliedOutfit worn, IReadOnlyList<TakenOffAbility> rows)
    {
        // Remembered piece paths are rebuilt under the worn instance, the same way AdoptSamePrefab
        // rebuilds paths.
        var instancePath = worn.ScenePath();
        int dropped = 0;
        foreach (var path in rows.SelectMany(r => r.Pieces).Select(p => instancePath + RelativePath(p.Path)).Distinct(StringComparer.Ordinal))
        {
            var part = project.BuiltInOverrides.FirstOrDefault(o => string.Equals(o.Path, path, StringComparison.Ordinal));
            // The outfit-switch rest state is cleared when no look-entry toggle targets this path
            // any more.
            if (part is not null && part.RestByOutfitSwitch
                && !project.Toggles.Any(t => OutfitSwitch.IsLookEntry(t) && t.PieceTargets.Any(p => string.Equals(p.Path, path, StringComparison.Ordinal))))
            {
                part.RestByOutfitSwitch = false;
                part.RestBeforeOutfitSwitch = null;
            }
            // A rest-hidden override not shipped by an outfit switch is removed when no toggle of
            // any kind targets the path. Both checks can apply to the same part in one pass.
            if (part is not null && part.Kind == BuiltInPartOverrideKind.RestHidden && !part.ShippedByOutfitSwitch
                && !project.Toggles.Any(t => t.PieceTargets.Any(p => string.Equals(p.Path, path, StringComparison.Ordinal))))
            {
                project.BuiltInOverrides.Remove(part);
                dropped++;
            }
        }
        return dropped;
    }

    /// <summary>
    /// The toggle a coverage read is made against: the source's pieces with the placed
    /// pieces in place of any at the same path.
    /// </summary>
    private static AbilityToggle Draft(AbilityToggle? source, Guid id, IReadOnlyList<AbilityPieceTarget> placed)
    {
        // For example, with existing pieces at paths P and Q and a placed piece at Q, the draft
        // holds P and the placed Q. A null source gives a plain toggle that is off by default.
        var existing = source?.PieceTargets ?? new List<AbilityPieceTarget>();
        return new AbilityToggle
        {
            Id = id,
            Kind = source?.Kind ?? ToggleKind.Toggle,
            DefaultOn = source?.DefaultOn ?? false,
            PieceTargets = [.. existing.Where(p => !placed.Any(x => string.Equals(x.Path, p.Path, StringComparison.Ordinal))), .. placed],
        };
    }

    private static AbilityToggle EmptyCopy(AbilityToggle deleted)
    {
        // The clone keeps the snapshot's settings. Its target lists are emptied so that
        // AdoptAbilities adds only targets it relocated.
        var copy = deleted.Clone();
        copy.TargetAssetIds = [];
        copy.PieceTargets = [];
        copy.HueRendererPaths = [];
        return copy;
    }

    private static bool IsSibling(TakenOffAbility row, ColorwaySiblings.Shape worn, DetectionResult? detection)
    {
        // Without recorded shapes, each remembered prefab path is compared with no renderer paths.
        if (row.Shapes.Count <= 0)
        {
            return row.PrefabPaths.Any(p => ColorwaySiblings.AreSiblings(new ColorwaySiblings.Shape(p, null), worn, detection));
        }
        return row.Shapes.Any(s => ColorwaySiblings.AreSiblings(new ColorwaySiblings.Shape(s.PrefabPath, [.. s.RendererPaths]), worn, detection));
    }

    /// <summary>
    /// Adds the latest remembered entry at each live path of the outfit where the recipe has
    /// none, and removes recipe entries still sitting at the remembered entries' old paths.
    /// Shared by AdoptParts, AdoptTransforms and AdoptPhysics.
    /// </summary>
    private static ColorwayCarryResult AdoptPaths<T>(
        AvatarProject project,
        AppliedOutfit worn,
        IEnumerable<string> live,
        Func<TakenOffPieceSetting, T?> payloadOf,
        IList<T> recipe,
        Func<T, string> pathOf,
        Func<T, string, T> placeAt) where T : class
    {
        // Only memories carrying this payload kind are used. Without any, the result is default
        // and nothing is spent.
        var sources = PieceSources(project, worn).Where(s => payloadOf(s) is not null).ToList();
        if (sources.Count == 0) return default;

        int adopted = 0, removed = 0;
        var used = new HashSet<TakenOffPieceSetting>(ReferenceEqualityComparer.Instance);
        // Distinct stops a live path that is listed twice from being processed twice.
        foreach (var path in live.Where(p => IsInside(p, worn.InstanceName)).Distinct(StringComparer.Ordinal))
        {
            var matching = Matches(sources, path, worn);
            if (matching.Count == 0) continue;
            used.UnionWith(matching);

            // An entry already at this path is kept. Only an empty path receives the latest
            // memory's payload.
            if (!recipe.Any(e => string.Equals(pathOf(e), path, StringComparison.Ordinal)))
            {
                recipe.Add(placeAt(payloadOf(matching[^1])!, path));
                adopted++;
            }
            // Memories recorded under another instance name left entries at their old full path,
            // and every such entry is removed and counted.
            foreach (var old in matching.Select(m => pathOf(payloadOf(m)!)).Where(p => !string.Equals(p, path, StringComparison.Ordinal)))
            {
                foreach (var stale in recipe.Where(e => string.Equals(pathOf(e), old, StringComparison.Ordinal)).ToList())
                {
                    recipe.Remove(stale);
                    removed++;
                }
            }
        }

        // Every memory matched to a live path is spent, whether or not it was added.
        project.ColorwayPieceMemory = project.ColorwayPieceMemory.Where(m => !used.Contains(m)).ToList();
        return new ColorwayCarryResult(adopted, removed);
    }

    /// <summary>
    /// Sources recorded at the same path under the root. At the root itself the relative path
    /// is empty, so the instance name has to match too.
    /// </summary>
    private static List<TakenOffPieceSetting> Matches(List<TakenOffPieceSetting> sources, string path, AppliedOutfit worn)
    {
        // For a root-level path the relative path is empty, so SameRoot must also hold.
        var relative = RelativePath(path);
        return sources.Where(s => string.Equals(s.RelativePath, relative, StringComparison.Ordinal)
            && (relative.Length > 0 || SameRoot(s, worn))).ToList();
    }

    /// <summary>
    /// True when the record came from an instance of the same name.
    /// </summary>
    private static bool SameRoot(TakenOffPieceSetting source, AppliedOutfit worn)
    {
        return string.Equals(source.InstanceName, worn.InstanceName, StringComparison.Ordinal);
    }

    /// <summary>
    /// The payload action sets the single payload field on the new memory.
    /// </summary>
    private static TakenOffPieceSetting PieceSetting(AppliedOutfit piece, string baseKey, string path, Action<TakenOffPieceSetting> payload)
    {
        var memory = new TakenOffPieceSetting
        {
            AssetId = piece.AssetId, BaseKey = baseKey, InstanceName = piece.InstanceName,
            PrefabPath = piece.PrefabPath, RelativePath = RelativePath(path),
        };
        payload(memory);
        return memory;
    }

    /// <summary>
    /// Shape memories for this outfit on the current base, from instances that are no longer worn.
    /// </summary>
    private static List<TakenOffShapeSetting> Sources(AvatarProject project, AppliedOutfit worn)
    {
        // Memories from instance names still worn by another outfit are excluded, so they cannot
        // be taken by a second instance.
        var instances = InstancesOn(project, worn);
        var baseKey = BaseKey(project);
        return project.ColorwayMemory.Where(r =>
            r.AssetId == worn.AssetId && SameBase(r.BaseKey, baseKey) && !instances.Contains(r.InstanceName)).ToList();
    }

    /// <summary>
    /// Piece memories only an instance of the same prefab can take back.
    /// </summary>
    private static List<TakenOffPieceSetting> SamePrefabSources(AvatarProject project, AppliedOutfit worn)
    {
        return PieceSources(project, worn).Where(s =>
            s.SamePrefabOnly() && string.Equals(s.PrefabPath, worn.PrefabPath, StringComparison.Ordinal)).ToList();
    }

    /// <summary>
    /// Returns false without calling make when an entry with the same key exists.
    /// </summary>
    private static bool AddIfAbsent<T>(IList<T> recipe, Func<T, bool> sameKey, Func<T> make)
    {
        if (recipe.Any(sameKey)) return false;
        recipe.Add(make());
        return true;
    }

    private static T With<T>(T value, Action<T> change)
    {
        // The change applies to a clone, so the remembered value keeps its old path.
        var copy = RecipeDiff.Clone(value);
        change(copy);
        return copy;
    }

    private static bool RemoveWhere<T>(IList<T> list, Func<T, bool> doomed)
    {
        // Matches are collected first, so the list is not changed while it is being enumerated.
        var removed = list.Where(doomed).ToList();
        foreach (var item in removed) list.Remove(item);
        return removed.Count > 0;
    }

    private static List<TakenOffPieceSetting> PieceSources(AvatarProject project, AppliedOutfit worn)
    {
        var instances = InstancesOn(project, worn);
        var baseKey = BaseKey(project);
        // Same instance and base rules as Sources, applied to piece memories.
        return project.ColorwayPieceMemory.Where(r =>
            r.AssetId == worn.AssetId && SameBase(r.BaseKey, baseKey) && !instances.Contains(r.InstanceName)).ToList();
    }

    private static List<TakenOffAbility> AbilitySources(AvatarProject project, AppliedOutfit worn)
    {
        var baseKey = BaseKey(project);
        // Unlike the shape and piece sources, this does not exclude instances that are still worn.
        return project.ColorwayAbilityMemory.Where(r =>
            r.AssetId == worn.AssetId && SameBase(r.BaseKey, baseKey)).ToList();
    }

    private static HashSet<string> InstancesOn(AvatarProject project, AppliedOutfit worn) =>
        project.AppliedOutfits.Where(o => !ReferenceEquals(o, worn)).Select(o => o.InstanceName).ToHashSet(StringComparer.Ordinal);

    /// <summary>
    /// Identity of the base the project is on: asset id, prefab path and scene root.
    /// </summary>
    internal static string BaseKey(AvatarProject project) =>
        $"{project.BaseAssetId:N}|{project.BasePrefabPath}|{project.BaseSceneRoot}";

    /// <summary>
    /// For example, stored "a|Prefab|Root" and current "b|Prefab|Root" both reduce to
    /// "|Prefab|Root" and count as the same base. A null stored key never matches.
    /// </summary>
    internal static bool SameBase(string? stored, string current)
    {
        // The asset id before the first '|' is left out: the same prefab path and scene
        // root are the same base.
        static string Placed(string key)
        {
            // A key without '|' is compared whole.
            var at = key.IndexOf('|', StringComparison.Ordinal);
            return at < 0 ? key : key[at..];
        }

        return stored is not null && string.Equals(Placed(stored), Placed(current), StringComparison.Ordinal);
    }

    /// <summary>
    /// Returns the first customization with exactly this renderer path and shape name, compared
    /// ordinally, or null.
    /// </summary>
    private static BlendshapeCustomization? Find(AvatarProject project, string rendererPath, string shapeName) =>
        project.BlendshapeCustomizations.FirstOrDefault(c =>
            string.Equals(c.RendererPath, rendererPath, StringComparison.Ordinal) && string.Equals(c.ShapeName, shapeName, StringComparison.Ordinal));

    private static TransformVector Vector(BridgeVector3 vector) => TransformVector.Of(vector.X, vector.Y, vector.Z);

    /// <summary>
    /// Whether a scene path lies under the named instance root, compared by segment on the
    /// escaped name.
    /// </summary>
    private static bool IsInside(string path, string instanceName) =>
        ScenePathSegments.IsWithin(path, ScenePathSegments.Escape(instanceName));

    /// <summary>
    /// Drops the first path segment, so a path at the instance root gives an empty string.
    /// </summary>
    private static string RelativePath(string path) => path[ScenePathSegments.First(path).Length..];
}

/// <summary>What is remembered for an outfit, by kind.</summary>
[Flags]
public enum ColorwayCarryKinds
{
    /// <summary>
    /// Each value is a distinct power of two, so kinds combine with | as Kinds does.
    /// </summary>
    None = 0,
    Shapes = 1,
    Parts = 2,
    Transforms = 4,
    Physics = 8,
    Attachments = 16,
    Abilities = 32,
    /// <summary>Memories only an instance of the same prefab can take back.</summary>
    SamePrefab = 64,
}


