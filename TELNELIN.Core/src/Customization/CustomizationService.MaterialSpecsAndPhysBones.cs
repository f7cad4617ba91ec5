/*
 * Turns stored material overrides into bridge specs, drops overrides and material swaps that no
 * longer fit the avatar, and manages PhysBones preset selections per bone-chain group. Material
 * pruning and clearing edit the project's MaterialCustomizations and MaterialGroupCustomizations
 * lists in place and report what they removed as readable strings. PhysBone calls share one order:
 * RequireProject, RequireBase and RequireProvisioned, then the editor is started or adopted,
 * chains are read through the bridge, and the project's selections are changed. SetPhysBonePreset
 * and RemovePhysBonePreset only change project data. SyncPhysBonesAsync pushes the selections
 * through the bridge and records which PhysBones revision and scene generation it applied.
 */
using System.Globalization;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.Core.Customization;

public sealed partial class CustomizationService : ICustomizationService
{
    /// <summary>
    /// Each skipped item is read as "path[slot].prop", for example "Body/Mesh[2]._Color" gives path
    /// "Body/Mesh", slot 2 and prop "_Color". Items that don't parse are ignored. A matching
    /// per-slot entry is pruned first; otherwise groupSlots maps the (path, slot) pair to the
    /// material group entry that covers it.
    /// </summary>
    private static void PruneSkippedProps(
        AvatarProject project,
        IReadOnlyList<string> skipped,
        List<string> pruned,
        Dictionary<(string Path, int Slot), string> groupSlots)
    {
        foreach (string item in skipped)
        {
            // Despite its name, colon holds the index of the last "]." pair, so a property name
            // that itself contains '[' or ']' still splits at the final one.
            int colon = item.LastIndexOf("].", StringComparison.Ordinal);
            // The '[' is searched backwards from that "]." so only the index bracket just before
            // the property is used. With NumberStyles.None, signs, spaces or an empty index such
            // as "[]" or "[-1]" fail to parse and the item is skipped.
            int bracket = colon < 0 ? -1 : item.LastIndexOf('[', colon);
            if (bracket < 0 || !int.TryParse(
                    item.AsSpan(bracket + 1, colon - bracket - 1),
                    NumberStyles.None,
                    CultureInfo.InvariantCulture,
                    out int slot))
                continue;
            string path = item[..bracket];
            string prop = item[(colon + 2)..];
            MaterialCustomization? slotEntry = project.MaterialCustomizations.FirstOrDefault(c =>
                string.Equals(c.RendererPath, path, StringComparison.Ordinal) && c.Slot == slot);
            if (slotEntry is null)
            {
                // No per-slot entry: the skipped prop came from a material group entry that
                // covers this slot — prune it from that group entry.
                if (groupSlots.TryGetValue((path, slot), out string? groupMaterial)
                    && FindGroupCustomization(project, groupMaterial) is { } groupEntry
                    && RemoveOverriddenProp(groupEntry, prop))
                {
                    // Group entries are reported by material name, unlike per-slot entries, which
                    // show renderer name and slot.
                    pruned.Add($"{groupEntry.MaterialName} {prop}");
                    // A group entry left with nothing to apply is removed from the project so it
                    // no longer takes part in later specs.
                    if (IsEmptyEntry(groupEntry))
                        project.MaterialGroupCustomizations.Remove(groupEntry);
                }
                continue;
            }
            // The per-slot entry stays in the project here even if this removal leaves it empty,
            // and the item is reported whatever RemoveOverriddenProp returns.
            RemoveOverriddenProp(slotEntry, prop);
            pruned.Add($"{slotEntry.RendererName} [{slot}] {prop}");
        }
    }

    /// <summary>
    /// The non-short-circuit '|' makes all four lists get purged even after an earlier match, so a
    /// name stored as both a float and a texture loses both; the result is true when any list lost
    /// an item.
    /// </summary>
    private static bool RemoveOverriddenProp(MaterialOverrideSet entry, string prop)
        => entry.Colors.RemoveAll(c => string.Equals(c.Name, prop, StringComparison.Ordinal)) > 0
           | entry.Floats.RemoveAll(f => string.Equals(f.Name, prop, StringComparison.Ordinal)) > 0
           | entry.Vectors.RemoveAll(v => string.Equals(v.Name, prop, StringComparison.Ordinal)) > 0
           | entry.Textures.RemoveAll(t => string.Equals(t.Name, prop, StringComparison.Ordinal)) > 0;

    /// <summary>True when the entry applies nothing.</summary>
    private static bool IsEmptyEntry(MaterialOverrideSet entry)
        => entry.Colors.Count == 0 && entry.Floats.Count == 0 && entry.Vectors.Count == 0
           && entry.Textures.Count == 0 && entry.KeywordsOn.Count == 0
           && entry.KeywordsOff.Count == 0 && entry.ShaderName is null
           && entry.RenderQueue is null && string.IsNullOrEmpty(entry.SwapMaterialPath);

    /// <summary>
    /// Makes one sequential bridge existence check per entry that has a swap path. A per-slot entry
    /// only loses its swap path, while a group entry that becomes empty is also dropped from the
    /// project.
    /// </summary>
    private async Task<List<string>> ClearMissingSwapsAsync(
        AvatarProject project,
        CancellationToken cancellationToken)
    {
        List<string> cleared = [];

        // A null or empty path counts as not missing and never reaches the bridge.
        async Task<bool> AssetMissing(string? path)
            => !string.IsNullOrEmpty(path)
               && !await _bridge.AssetExistsAsync(path, cancellationToken).ConfigureAwait(false);

        foreach (MaterialCustomization entry in project.MaterialCustomizations)
        {
            if (await AssetMissing(entry.SwapMaterialPath).ConfigureAwait(false))
            {
                entry.SwapMaterialPath = null;
                cleared.Add($"{entry.RendererName} [{entry.Slot}] swap");
            }
        }

        // Iterates over a ToList copy because matching group entries may be removed from the live
        // list inside the loop.
        foreach (MaterialGroupCustomization group in project.MaterialGroupCustomizations.ToList())
        {
            if (!await AssetMissing(group.SwapMaterialPath).ConfigureAwait(false)) continue;
            group.SwapMaterialPath = null;
            cleared.Add($"{group.MaterialName} swap");
            if (IsEmptyEntry(group)) project.MaterialGroupCustomizations.Remove(group);
        }

        return cleared;
    }

    /// <summary>
    /// Every stored entry whose slot the avatar's current materials no longer have.
    /// </summary>
    private async Task<List<MaterialCustomization>> FindStaleCustomizationsAsync(
        AvatarProject project,
        string avatarRoot,
        CancellationToken cancellationToken)
    {
        IReadOnlyList<BridgeRendererMaterials> current = await _bridge.ListMaterialsAsync(
            avatarRoot,
            new BridgeMaterialPropertyQuery(null, null, null, false),
            cancellationToken).ConfigureAwait(false);

        // Only slots that currently report a material name count as present, so an entry on a slot
        // whose MaterialName is null comes back as stale.
        HashSet<(string Path, int Slot)> currentSlots = [];
        foreach (BridgeRendererMaterials renderer in current)
        foreach (BridgeMaterialSlot slot in renderer.Slots)
            if (slot.MaterialName is not null) currentSlots.Add((renderer.Path, slot.Slot));

        return [.. EditionCarryOver.StaleMaterials(project.MaterialCustomizations, currentSlots)];
    }

    /// <summary>
    /// Per-slot entries carry their own renderer path and slot; the overload below takes them as
    /// arguments so any MaterialOverrideSet can be addressed to a slot.
    /// </summary>
    private static BridgeMaterialOverrideSpec ToBridgeSpec(MaterialCustomization entry) =>
        ToBridgeSpec(entry, entry.RendererPath, entry.Slot);

    private static BridgeMaterialOverrideSpec ToBridgeSpec(
        MaterialOverrideSet entry, string rendererPath, int slot)
    {
        // ToDictionary throws ArgumentException if two floats share a name, so names are expected
        // to be unique within an entry.
        Dictionary<string, double>? floats = entry.Floats.Count == 0
            ? null
            : entry.Floats.ToDictionary(f => f.Name, f => f.Value, StringComparer.Ordinal);
        // Keywords derived from the float values by the shader-family and module gates are forced
        // on in addition to the entry's explicit KeywordsOn.
        List<string> derived = new();
        if (floats is not null)
        {
            if (ShaderFamilies.GateKeywords(floats) is { } gateKeywords)
                derived.AddRange(gateKeywords);
            if (UnifiedModules.GateKeywords(floats) is { } moduleGates)
                derived.AddRange(moduleGates);
        }
        // Stays null when there are no explicit or derived keywords. Otherwise explicit keywords
        // come first, then derived ones, without duplicates: KeywordsOn ["A"] with derived
        // ["A","B"] gives ["A","B"].
        List<string>? keywordsOn = null;
        foreach (string keyword in entry.KeywordsOn.Concat(derived))
        {
            keywordsOn ??= [];
            if (!keywordsOn.Contains(keyword, StringComparer.Ordinal))
                keywordsOn.Add(keyword);
        }
        // On wins over Off: KeywordsOff ["A","C"] with KeywordsOn ["A"] or a derived "A" sends
        // only ["C"] to be turned off.
        List<string> keywordsOff = entry.KeywordsOff
            .Where(k => !derived.Contains(k, StringComparer.Ordinal)
                        && !entry.KeywordsOn.Contains(k, StringComparer.Ordinal))
            .ToList();
        // Only textures that set an asset or explicitly clear one are written; a cleared texture
        // is sent as an empty string.
        List<MaterialTextureEntry> texturesToWrite = entry.Textures
            .Where(t => t.Clear || !string.IsNullOrEmpty(t.AssetPath))
            .ToList();
        // Tiling textures are sent as [scaleX, scaleY, offsetX, offsetY]; HasTiling must imply all
        // four values are set, or the Value reads below throw InvalidOperationException.
        List<MaterialTextureEntry> tilingTextures = entry.Textures.Where(t => t.HasTiling).ToList();

        // Every empty collection and an empty swap path become null in the spec.
        return new BridgeMaterialOverrideSpec(
            rendererPath, slot, entry.OriginalMaterialPath,
            entry.Colors.Count == 0
                ? null
                : entry.Colors.ToDictionary(c => c.Name, c => c.Hex, StringComparer.Ordinal),
            floats,
            texturesToWrite.Count == 0
                ? null
                : texturesToWrite.ToDictionary(t => t.Name,
                    t => t.Clear ? string.Empty : t.AssetPath!, StringComparer.Ordinal),
            keywordsOn,
            entry.ShaderName,
            entry.Vectors.Count == 0
                ? null
                : entry.Vectors.ToDictionary(v => v.Name, v => (IReadOnlyList<double>)[v.X, v.Y, v.Z, v.W], StringComparer.Ordinal),
            tilingTextures.Count == 0
                ? null
                : tilingTextures.ToDictionary(t => t.Name,
                    t => (IReadOnlyList<double>)[t.ScaleX!.Value, t.ScaleY!.Value, t.OffsetX!.Value, t.OffsetY!.Value],
                    StringComparer.Ordinal),
            keywordsOff.Count > 0 ? keywordsOff : null,
            entry.RenderQueue,
            string.IsNullOrEmpty(entry.SwapMaterialPath) ? null : entry.SwapMaterialPath);
    }

    /// <summary>
    /// Needs a provisioned project with a base avatar and starts the editor if needed, which makes
    /// it usable before any sync. Each chain view carries the chain's classification, the stored
    /// selection whose RootPath matches the chain path (or null), and the catalog presets for that
    /// category.
    /// </summary>
    public async Task<IReadOnlyList<BoneChainView>> GetBoneChainsAsync(
        Guid projectId,
        IProgress<CustomizationStage>? progress = null,
        CancellationToken cancellationToken = default)
    {
        AvatarProject project = RequireProject(projectId);
        string avatarRoot = RequireBase(project);
        RequireProvisioned(project);
        progress?.Report(CustomizationStage.StartingEditor);
        await _editorHost.StartAsync(project.UnityProjectPath, null, null, cancellationToken)
            .ConfigureAwait(false);
        progress?.Report(CustomizationStage.Reading);

        IReadOnlyList<BridgeBoneChain> chains =
            await ListRealBoneChainsAsync(avatarRoot, cancellationToken).ConfigureAwait(false);

        List<BoneChainView> views = new();
        views.AddRange(chains.Select(chain =>
        {
            ChainCategory category = ChainClassifier.Classify(chain.Path, chain.Name);
            return new BoneChainView(
                chain.Path,
                chain.Name,
                category,
                chain.Joints,
                chain.Depth,
                chain.Chains,
                chain.HasAssetPhysBone,
                chain.AssetDisabledByTelnelin,
                chain.HasTelnelinPreset,
                project.PhysBoneSelections.FirstOrDefault(s => string.Equals(s.RootPath, chain.Path, StringComparison.Ordinal)),
                PhysBonePresetCatalog.For(category));
        }));
        return views;
    }

    private async Task<IReadOnlyList<BridgeBoneChain>> ListRealBoneChainsAsync(
        string avatarRoot,
        CancellationToken cancellationToken)
    {
        IReadOnlyList<BridgeBoneChain> chains = await _bridge.ListBoneChainsAsync(avatarRoot, cancellationToken)
            .ConfigureAwait(false);
        // Our own "TELNELIN " containers hold generated bones and are hidden so they never read as
        // avatar chains.
        return chains.Where(c => !IsTelnelinContainerPath(c.Path)).ToList();
    }

    /// <summary>
    /// True for paths whose top-level object is one of our own "TELNELIN " containers.
    /// </summary>
    private static bool IsTelnelinContainerPath(string path)
    {
        // The top-level name is the part before the first '/', or the whole path when it has none;
        // "TELNELIN Foo/Hair" matches, "Body/TELNELIN X" does not.
        int firstSeparator = path.IndexOf('/', StringComparison.Ordinal);
        string top = firstSeparator < 0 ? path : path[..firstSeparator];
        // The trailing space in the prefix matters: "TELNELIN Foo" matches, while "TELNELINFoo" or
        // a bare "TELNELIN" do not.
        return top.StartsWith("TELNELIN ", StringComparison.Ordinal);
    }

    /// <summary>Records a PhysBones selection for a chain group — a catalog preset or custom hand-tuned values. No bridge work until the next save.</summary>
    public PhysBoneSelection SetPhysBonePreset(Guid projectId, PhysBoneSelection selection)
    {
        // Preset ids are compared ordinally, so only the exact lowercase "custom" takes the
        // hand-tuned path; every other id must exist in the catalog and carry no custom values.
        ArgumentNullException.ThrowIfNull(selection);
        AvatarProject project = RequireProject(projectId);
        if (string.IsNullOrWhiteSpace(selection.RootPath))
            throw new CustomizationException(CustomizationError.InvalidEntry, "a preset selection needs the chain group's root path");
        if (string.Equals(selection.PresetId, "custom", StringComparison.Ordinal))
        {
            ValidateCustomValues(selection);
        }
        else
        {
            if (PhysBonePresetCatalog.Find(selection.PresetId) is null)
                throw new CustomizationException(CustomizationError.UnknownPreset, $"unknown PhysBones preset '{selection.PresetId}'");
            if (selection.Custom is not null)
                throw new CustomizationException(CustomizationError.InvalidEntry, "hand-tuned values only ride the custom preset");
        }

        // One selection is kept per root path. A new selection for an existing root path takes
        // over the old Id and CreatedAt, replaces the old one at the same list position, and the
        // caller's object is changed in place.
        PhysBoneSelection? existing = project.PhysBoneSelections.FirstOrDefault(s =>
            string.Equals(s.RootPath, selection.RootPath, StringComparison.Ordinal));
        if (existing is not null)
        {
            selection.Id = existing.Id;
            selection.CreatedAt = existing.CreatedAt;
            project.PhysBoneSelections[project.PhysBoneSelections.IndexOf(existing)] = selection;
        }
        else
        {
            project.PhysBoneSelections.Add(selection);
        }
        // TouchPhysBones receives a history step naming the chain and the preset id.
        TouchPhysBones(project, new HistoryStep(
            HistoryStepKind.PhysicsPresetSet, selection.ChainName, selection.PresetId));
        return selection;
    }

    /// <summary>Range checks on hand-tuned values: pull/spring/immobile/gravity/radius 0..1, limit angle 0..90.</summary>
    private static void ValidateCustomValues(PhysBoneSelection selection)
    {
        // LimitAngle may be null and is then checked as 0, so it always passes. NaN is rejected
        // explicitly because any comparison with NaN is false; infinities fail the range check.
        // Example: gravity 1.2 throws "custom gravity must be between 0 and 1".
        PhysBoneCustomValues? v = selection.Custom;
        if (v is null)
            throw new CustomizationException(CustomizationError.InvalidEntry, "a custom selection needs its hand-tuned values");
        var fields = new (string Name, double Value, double Max)[]
        {
            ("pull", v.Pull, 1), ("spring", v.Spring, 1), ("immobile", v.Immobile, 1),
            ("gravity", v.Gravity, 1), ("radius", v.Radius, 1), ("limit angle", v.LimitAngle ?? 0, 90),
        };
        foreach ((string name, double value, double max) in fields)
        {
            if (double.IsNaN(value) || value < 0 || value > max)
                throw new CustomizationException(CustomizationError.InvalidEntry,
                    $"custom {name} must be between 0 and {max}");
        }
    }

    /// <summary>Forgets a chain group's preset. Applied assets stay until the next save disables or removes them.</summary>
    public void RemovePhysBonePreset(Guid projectId, Guid selectionId)
    {
        AvatarProject project = RequireProject(projectId);
        PhysBoneSelection removed = project.PhysBoneSelections.FirstOrDefault(s => s.Id == selectionId)
            ?? throw new CustomizationException(CustomizationError.SelectionNotFound, $"preset selection {selectionId} is not on this avatar");
        project.PhysBoneSelections.Remove(removed);
        // The remove history step carries an empty preset id because no preset replaces the old
        // one.
        TouchPhysBones(project, new HistoryStep(
            HistoryStepKind.PhysicsPresetRemove, removed.ChainName, ""));
    }

    /// <summary>
    /// Provisions the selected presets and records what the sync found. Assets already applied on
    /// a chain group are replaced automatically (not skipped) — switching presets is the common
    /// case, not the exception.
    /// </summary>
    public async Task<PhysBoneSyncResult> SyncPhysBonesAsync(
        Guid projectId,
        bool saveScene = true,
        IProgress<CustomizationStage>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // Unlike GetBoneChainsAsync, this only adopts an editor through TryAdoptAsync. If that
        // fails, it returns zero counts and an empty pruned list, and nothing in the project
        // changes.
        AvatarProject project = RequireProject(projectId);
        string avatarRoot = RequireBase(project);
        RequireProvisioned(project);
        progress?.Report(CustomizationStage.StartingEditor);
        if (!await _editorHost.TryAdoptAsync(project.UnityProjectPath, cancellationToken).ConfigureAwait(false))
            return new PhysBoneSyncResult(0, 0, 0, []);

        progress?.Report(CustomizationStage.Reading);
        // ToDictionary would throw if the bridge reported two chains with the same path.
        Dictionary<string, BridgeBoneChain> chainsByPath = (await ListRealBoneChainsAsync(avatarRoot, cancellationToken)
                .ConfigureAwait(false))
            .ToDictionary(c => c.Path, StringComparer.Ordinal);
        // Fetched again after the awaits, so edits made while the editor was adopted or the
        // chains were read stay when the carry-over is saved.
        project = RequireProject(projectId);

        // Edition carry-over first: drop selections whose chain the avatar no longer has.
        List<string> pruned = [];
        foreach (PhysBoneSelection selection in EditionCarryOver.StalePhysBones(
                     project.PhysBoneSelections, chainsByPath.Keys.ToHashSet(StringComparer.Ordinal)))
        {
            project.PhysBoneSelections.Remove(selection);
            // A pruned selection is reported by chain name, or by root path when the name is null
            // or empty.
            pruned.Add(selection.ChainName is { Length: > 0 } n ? n : selection.RootPath);
        }
        if (pruned.Count > 0)
            TouchPhysBones(project, null);

        // A chain group that already carries an asset PhysBone gets it replaced.
        bool pruneAssets = false;
        foreach (PhysBoneSelection selection in project.PhysBoneSelections)
        {
            // The indexer throws KeyNotFoundException for a root path that isn't a current chain,
            // so this relies on the carry-over above having removed every such selection.
            if (chainsByPath[selection.RootPath].HasAssetPhysBone && !selection.ReplaceAsset)
            {
                selection.ReplaceAsset = true;
                pruneAssets = true;
            }
        }
        // Persist the implicit replacements before the bridge work.
        if (pruneAssets)
            TouchPhysBones(project, null);

        // Read after both possible touches, so the revision marked as synced includes the
        // carry-over and the implicit replacements.
        int revision = project.PhysBonesRevision;
        // Snapshot the scene generation before the bridge work, so edits made while this sync
        // awaits stay newer and read as unsaved.
        long sceneWrites = _sceneTracker.Generation(projectId);
        // A selection whose preset the catalog can't map fails the whole sync before any bridge
        // call is made.
        List<BridgePhysBonePresetSpec> specs = project.PhysBoneSelections
            .Select(s => PhysBonePresetCatalog.ToSpec(s)
                ?? throw new CustomizationException(CustomizationError.UnknownPreset, $"unknown PhysBones preset '{s.PresetId}'"))
            .ToList();
        progress?.Report(CustomizationStage.Syncing);
        BridgeSyncPhysBonesResult result = await _bridge.SyncPhysBonePresetsAsync(
            avatarRoot, specs, cancellationToken).ConfigureAwait(false);
        // With saveScene false, the bridge changes stay unsaved in the editor scene and the scene
        // tracker is told so below.
        if (saveScene)
            await SaveSceneAfterSyncAsync("syncPhysBonePresets", cancellationToken).ConfigureAwait(false);

        // Re-read: edits during the sync may have Touched past the revision we applied.
        AvatarProject current = RequireProject(projectId);
        // The revision captured before the bridge work is stored, not the current one, so a
        // selection edited during the sync still reads as not yet synced.
        current.PhysBonesSyncedRevision = revision;
        _sceneTracker.Record(current, SceneEditAreas.PhysBones, saveScene, sceneWrites);
        Touch(current);
        // The pruned list holds only selections dropped by the carry-over; the counts come
        // straight from the bridge result.
        return new PhysBoneSyncResult(
            result.Applied, result.DisabledAssetBones, result.ReenabledAssetBones, pruned);
    }
}
