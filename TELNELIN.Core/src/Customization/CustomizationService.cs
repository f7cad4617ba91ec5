/*
 * Reads an avatar project's renderer materials through the Unity bridge and turns each filled slot
 * into a view that pairs live shader values with any stored override. It keeps per-renderer and
 * per-original-material override lists on the project, and pushes previews to live materials
 * without saving. Each bridge-facing call resolves the project, checks it is provisioned, then
 * starts the editor host before it talks to the bridge. Edits change the project's customization
 * lists in place, then call TouchMaterials with a history step. Override lookup follows a fixed
 * order: a per-renderer entry for (renderer path, slot) wins, otherwise the group entry keyed by
 * the slot's original material path applies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Customization;

/// <summary>
/// The per-avatar material customization pipeline. Reads a provisioned project's renderer
/// materials and recognised colour properties (<see cref="IUnityBridgeClient.ListMaterialsAsync"/>),
/// maintains per-avatar <see cref="MaterialCustomization"/> and <see cref="MaterialGroupCustomization"/>
/// entries, and previews them live on the slots' materials.
/// </summary>
public sealed partial class CustomizationService : ICustomizationService
{
    private readonly BridgeClientOptions _options;
    private readonly IAvatarProjectRepository _projects;
    private readonly KnownGoodVersions _versions;
    private readonly IUnityBridgeClient _bridge;
    private readonly IUnityEditorHost _editorHost;
    private readonly IAssetRepository? _assets;
    private readonly ISessionJournal? _journal;
    private readonly TimeProvider _time;
    private readonly AppPaths? _appPaths;
    private readonly IProjectCommitter _committer;
    private readonly TransformSyncLedger _syncLedger;
    private readonly UnsavedSceneTracker _sceneTracker;
    private const string TextureFolder = "Assets/TELNELIN/Textures";

    /// <summary>
    /// Only the repository, bridge client and editor host are required; every other collaborator
    /// falls back to a default built here.
    /// </summary>
    public CustomizationService(
        IAvatarProjectRepository projects,
        IUnityBridgeClient bridge, IUnityEditorHost editorHost,
        BridgeClientOptions? bridgeOptions = null, TimeProvider? timeProvider = null,
        IAssetRepository? assets = null,
        IProjectCommitter? committer = null,
        ISessionJournal? journal = null,
        KnownGoodVersions? versions = null, AppPaths? appPaths = null,
        UnsavedSceneTracker? sceneTracker = null)
    {
        _projects = projects;
        _bridge = bridge;
        _editorHost = editorHost;
        _assets = assets;
        _journal = journal;
        _appPaths = appPaths;
        _options = bridgeOptions ?? new BridgeClientOptions();
        _versions = versions ?? KnownGoodVersions.Load();
        _time = timeProvider ?? TimeProvider.System;
        // The default committer wraps the same project repository with a new ProjectHistories
        // instance.
        _committer = committer ?? new ProjectCommitter(projects, new ProjectHistories(), timeProvider);
        // The sync ledger cannot be injected, so each service instance starts with its own empty
        // ledger.
        _syncLedger = new TransformSyncLedger();
        _sceneTracker = sceneTracker ?? new UnsavedSceneTracker();
    }

    /// <summary>
    /// Accepts six or eight hex digits with an optional leading '#': "#FF8800" and "ff8800cc"
    /// match, "#FFF" and "#FF88" do not.
    /// </summary>
    [GeneratedRegex("^#?[0-9a-fA-F]{6}([0-9a-fA-F]{2})?$")]
    private static partial Regex HexColorPattern();

    // The material read returns renderer paths already hierarchy-qualified ("Armature/Body").
    // ── reads ───────────────────────────────────────────────────────────

    public async Task<IReadOnlyList<MaterialSlotView>> GetMaterialsAsync(
        Guid projectId, IProgress<CustomizationStage>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // The checks run in this order before the editor is started, so a missing or unprovisioned
        // project fails without launching Unity.
        var project = RequireProject(projectId);
        var avatarRoot = RequireBase(project);
        RequireProvisioned(project);
        // Progress reports StartingEditor and then Reading, so a caller can tell editor start-up
        // time apart from the material read.
        progress?.Report(CustomizationStage.StartingEditor);
        await _editorHost.StartAsync(project.UnityProjectPath, cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        progress?.Report(CustomizationStage.Reading);
        // The three property lists from ShaderFamilies.Query become the bridge query, so the
        // bridge only returns the base, colour and float properties that the shader families
        // recognise.
        var (baseProps, colors, floats) = ShaderFamilies.Query();
        // The read runs with the hierarchy flag on, so each renderer row carries its full
        // ancestry path — the avatar-relative coordinate shared by material overrides.
        var renderers = await _bridge.ListMaterialsAsync(avatarRoot,
            new BridgeMaterialPropertyQuery(baseProps, colors, floats, true), cancellationToken)
            .ConfigureAwait(false);

        var views = new List<MaterialSlotView>();
        foreach (var renderer in renderers)
        {
            // Every mesh in an imported Assets/Outfit/<X>/ folder shares outfit name X; loose
            // meshes (Body included) get null.
            var outfitName = OutfitNameFor(project, renderer.Path);
            foreach (var slot in renderer.Slots)
            {
                // Skip empty/missing slots (no material to customize).
                if (slot.MaterialName is null) { continue; }

                // The lookup key is the hierarchy-qualified renderer path plus the slot index, the
                // same pair that UpsertMaterialCustomization stores.
                var entry = FindCustomization(project, renderer.Path, slot.Slot);
                // The group entry is looked up only when the slot has no per-renderer entry; with
                // entry null, OriginalPathFor derives the key from the slot row alone.
                var group = entry is null ? FindGroupCustomization(project, OriginalPathFor(slot, entry)) : null;
                // BuildView always sets OutfitName to null, so the with-expression fills it in
                // afterwards from the renderer's path.
                views.Add(BuildView(renderer, slot, entry, group) with { OutfitName = outfitName });
            }
        }

        return views;
    }

    public async Task<BridgeMaterialDescription> GetMaterialDescriptionAsync(
        Guid projectId, string rendererPath, int slot,
        CancellationToken cancellationToken = default)
    {
        // Unlike the preset and project-material calls, this one also needs the avatar root,
        // because the description is addressed by renderer path and slot under that root.
        var project = RequireProject(projectId);
        var avatarRoot = RequireBase(project);
        RequireProvisioned(project);
        await _editorHost.StartAsync(project.UnityProjectPath, cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        return await _bridge.DescribeMaterialAsync(avatarRoot, rendererPath, slot, cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<BridgeShaderPreset>> GetShaderPresetsAsync(
        Guid projectId, ShaderFamily family, CancellationToken cancellationToken = default)
    {
        var project = RequireProject(projectId);
        RequireProvisioned(project);
        await _editorHost.StartAsync(project.UnityProjectPath, cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        // Only two families map to a bridge preset id; the ids are passed to the bridge exactly as
        // written here.
        var familyId = family switch
        {
            ShaderFamily.LilToon => "lilToon",
            ShaderFamily.Poiyomi => "poiyomi",
            // Any other family has no preset source.
            _ => throw new CustomizationException(
                CustomizationError.InvalidEntry, $"no shader presets for family {family}"),
        };
        return await _bridge.ListShaderPresetsAsync(familyId, cancellationToken).ConfigureAwait(false);
    }

    public async Task<BridgeShaderPresetDiff> ReadShaderPresetAsync(
        Guid projectId, string presetAssetPath, CancellationToken cancellationToken = default)
    {
        var project = RequireProject(projectId);
        RequireProvisioned(project);
        await _editorHost.StartAsync(project.UnityProjectPath, cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        return await _bridge.ReadShaderPresetAsync(presetAssetPath, cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<BridgeProjectMaterial>> GetProjectMaterialsAsync(
        Guid projectId, CancellationToken cancellationToken = default)
    {
        var project = RequireProject(projectId);
        RequireProvisioned(project);
        await _editorHost.StartAsync(project.UnityProjectPath, cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        return await _bridge.ListProjectMaterialsAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Locking is addressed by material asset path rather than by renderer and slot, so the lock
    /// state belongs to the material asset and is not tied to one renderer slot.
    /// </summary>
    public async Task<BridgeMaterialLockState> SetMaterialLockedAsync(
        Guid projectId, string materialPath, bool locked,
        CancellationToken cancellationToken = default)
    {
        var project = RequireProject(projectId);
        RequireProvisioned(project);
        await _editorHost.StartAsync(project.UnityProjectPath, cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        return await _bridge.SetMaterialLockedAsync(materialPath, locked, cancellationToken)
            .ConfigureAwait(false);
    }

    private static MaterialSlotView BuildView(
        BridgeRendererMaterials renderer,
        BridgeMaterialSlot slot,
        MaterialCustomization? entry,
        MaterialGroupCustomization? group)
    {
        // The family chosen from the shader name decides whether the colour list follows the
        // family palette or lists every colour the slot reports.
        var family = ShaderFamilies.Classify(slot.ShaderName);
        // The row's identity path (hierarchy coordinate): the customizer's group key.
        var originalPath = OriginalPathFor(slot, entry);
        // The cast gives both sides of ?? a common type; a per-renderer entry hides the group
        // entry completely, and the two are never merged.
        MaterialOverrideSet? effective = entry ?? (MaterialOverrideSet?)group;
        var colorValues = new List<MaterialColorView>();
        if (family != ShaderFamily.Unknown)
        {
            // The palette order sets the list order, and a palette colour the live slot does not
            // report is left out; for a known family, slot colours outside the palette are also
            // left out.
            foreach (var palette in ShaderFamilies.ColorsFor(family))
            {
                if (!slot.Colors.TryGetValue(palette.Name, out var liveHex)) { continue; }
                colorValues.Add(new MaterialColorView(
                    palette.Name, palette.Role, liveHex, OverrideHexFor(effective, palette.Name)));
            }
        }
        else
        {
            // A colour property on an unrecognised shader stays editable (role Other).
            foreach (var (name, liveHex) in slot.Colors)
            {
                colorValues.Add(new MaterialColorView(
                    name, ColorRole.Other, liveHex, OverrideHexFor(effective, name)));
            }
        }

        MaterialHueView? hue = null;
        var hueInfo = ShaderFamilies.HueFor(family);
        // A hue view appears only when the family defines a hue property and the slot reports that
        // float; if the override has no float with that exact name, the override value is null.
        if (hueInfo is not null && slot.Floats.TryGetValue(hueInfo.Property, out var liveHue))
        {
            hue = new MaterialHueView(
                hueInfo.Property, hueInfo.From, hueInfo.To,
                hueInfo.Gates ?? [], liveHue, effective?.Floats.FirstOrDefault(f =>
                    string.Equals(f.Name, hueInfo.Property, StringComparison.Ordinal))?.Value);
        }

        MaterialTextureView? texture = null;
        if (slot.Textures.TryGetValue("_MainTex", out var liveTexture))
        {
            // The override's texture reference: null = none, path = assigned, "" = explicit clear.
            var entryTexture = effective?.Textures.FirstOrDefault(t =>
                string.Equals(t.Name, "_MainTex", StringComparison.Ordinal));
            // Traced: an entry with Clear set gives ""; an entry with AssetPath "Assets/a.png"
            // gives that path; an entry without Clear and with an empty AssetPath gives null, the
            // same as having no entry at all.
            var overridePath = entryTexture is null
                ? null
                : entryTexture.Clear
                    ? string.Empty
                    : !string.IsNullOrEmpty(entryTexture.AssetPath) ? entryTexture.AssetPath : null;
            texture = new MaterialTextureView("_MainTex", liveTexture, overridePath);
        }

        // Linked is true whenever there is no per-renderer entry, whether or not a group entry
        // supplies the effective values. The override dictionaries use ToDictionary, which throws
        // if the effective set repeats a property name.
        return new MaterialSlotView(
            renderer.Path, renderer.Name, slot.Slot, slot.MaterialName!,
            originalPath, family, slot.Locked, colorValues,
            hue, texture, effective?.Id, RendererActive: renderer.Active,
            LiveColors: slot.Colors, LiveFloats: slot.Floats, LiveTextures: slot.Textures,
            OverrideColors: effective?.Colors.ToDictionary(c => c.Name, c => c.Hex, StringComparer.Ordinal),
            OverrideFloats: effective?.Floats.ToDictionary(f => f.Name, f => f.Value, StringComparer.Ordinal),
            OverrideEntry: effective,
            OutfitName: null,
            ShaderName: slot.ShaderName,
            Linked: entry is null);
    }

    /// <summary>
    /// A slot's original-material identity (the hierarchy key): on an TELNELIN working copy the
    /// slot's recorded original path, falling back to the customization entry's recorded
    /// original; on a live prefab (nothing recorded) the slot's own material is the identity.
    /// </summary>
    private static string OriginalPathFor(BridgeMaterialSlot slot, MaterialCustomization? entry)
        => !slot.TelnelinCopy
            ? slot.MaterialPath
            : !string.IsNullOrEmpty(slot.OriginalPath)
                ? slot.OriginalPath!
                : entry?.OriginalMaterialPath ?? slot.MaterialPath;

    /// <summary>The stored override color (#RRGGBBAA) for a property, or null when the effective set doesn't set it.</summary>
    private static string? OverrideHexFor(MaterialOverrideSet? entry, string property)
        => entry?.Colors.FirstOrDefault(c =>
            string.Equals(c.Name, property, StringComparison.Ordinal))?.Hex;

    // ── customization CRUD ──────────────────────────────────────────────

    public MaterialCustomization UpsertMaterialCustomization(Guid projectId, MaterialCustomization entry)
    {
        ArgumentNullException.ThrowIfNull(entry);

        var project = RequireProject(projectId);
        // Validation runs before anything is looked up or changed, so a rejected entry leaves the
        // project untouched.
        ValidateEntry(entry);

        var existing = FindCustomization(project, entry.RendererPath, entry.Slot);
        // Hex values are normalised in place on the caller's objects, and this happens before the
        // entry is stored or returned.
        foreach (var color in entry.Colors) { color.Hex = NormalizeHex(color.Hex); }

        if (existing is not null)
        {
            // The replacement takes over the stored Id and CreatedAt and goes into the same list
            // index, so its identity and its position in the list both stay stable across edits.
            entry.Id = existing.Id;
            entry.CreatedAt = existing.CreatedAt;
            project.MaterialCustomizations[project.MaterialCustomizations.IndexOf(existing)] = entry;
        }
        else
        {
            project.MaterialCustomizations.Add(entry);
        }

        // UpdatedAt is stamped on both the insert path and the replace path; on insert, CreatedAt
        // keeps whatever value the caller supplied.
        entry.UpdatedAt = _time.GetUtcNow();
        // The history step records the renderer name and the slot formatted with the invariant
        // culture, so slot 2 is always recorded as "2".
        TouchMaterials(project, new HistoryStep(
            HistoryStepKind.MaterialEdit, entry.RendererName,
            entry.Slot.ToString(CultureInfo.InvariantCulture)));
        return entry;
    }

    public void RemoveMaterialCustomization(Guid projectId, Guid customizationId)
    {
        var project = RequireProject(projectId);
        // An id that is not on this project throws CustomizationNotFound rather than being
        // ignored.
        var entry = project.MaterialCustomizations.FirstOrDefault(c => c.Id == customizationId)
            ?? throw new CustomizationException(
                CustomizationError.CustomizationNotFound,
                $"customization {customizationId} is not on this avatar");
        project.MaterialCustomizations.Remove(entry);
        // The step kind is MaterialRelink because, once the per-renderer entry is gone, BuildView
        // reports the slot as Linked and the group entry (if any) becomes its effective override.
        TouchMaterials(project, new HistoryStep(HistoryStepKind.MaterialRelink,
            entry.RendererName, entry.Slot.ToString(CultureInfo.InvariantCulture)));
    }

    // ── group customizations (per original material) ────────────────────

    public MaterialGroupCustomization UpsertMaterialGroupCustomization(
        Guid projectId, MaterialGroupCustomization entry)
    {
        ArgumentNullException.ThrowIfNull(entry);

        var project = RequireProject(projectId);
        ValidateGroupEntry(entry);

        // Group entries are keyed only by original material path, so a second entry for the same
        // path replaces the first.
        var existing = FindGroupCustomization(project, entry.OriginalMaterialPath);
        // All-empty = clear: remove rather than store a pointless empty row.
        if (IsEmptyEntry(entry))
        {
            // Clearing a path that has no stored entry changes nothing and records no history; the
            // entry is still returned to the caller.
            if (existing is not null)
            {
                project.MaterialGroupCustomizations.Remove(existing);
                TouchMaterials(project, new HistoryStep(HistoryStepKind.MaterialReset,
                    existing.MaterialName, ""));
            }

            return entry;
        }

        // Normalisation happens only after the empty check, so an empty entry is never mutated.
        foreach (var color in entry.Colors) { color.Hex = NormalizeHex(color.Hex); }

        if (existing is not null)
        {
            entry.Id = existing.Id;
            entry.CreatedAt = existing.CreatedAt;
            // As in the per-renderer upsert, the replacement keeps the stored Id, CreatedAt and
            // list position.
            project.MaterialGroupCustomizations[project.MaterialGroupCustomizations.IndexOf(existing)] = entry;
        }
        else
        {
            project.MaterialGroupCustomizations.Add(entry);
        }

        entry.UpdatedAt = _time.GetUtcNow();
        // Group steps record the material name with an empty detail, because a group entry is not
        // tied to any one slot.
        TouchMaterials(project, new HistoryStep(
            HistoryStepKind.MaterialEdit, entry.MaterialName, ""));
        return entry;
    }

    public MaterialGroupCustomization? FindMaterialGroupCustomization(
        Guid projectId, string originalMaterialPath)
        => FindGroupCustomization(RequireProject(projectId), originalMaterialPath);

    public void RemoveMaterialGroupCustomization(Guid projectId, Guid customizationId)
    {
        var project = RequireProject(projectId);
        var entry = project.MaterialGroupCustomizations.FirstOrDefault(c => c.Id == customizationId)
            ?? throw new CustomizationException(
                CustomizationError.CustomizationNotFound,
                $"customization {customizationId} is not on this avatar");
        project.MaterialGroupCustomizations.Remove(entry);
        TouchMaterials(project, new HistoryStep(HistoryStepKind.MaterialReset, entry.MaterialName, ""));
    }

    /// <summary>
    /// The effective override record at apply time: the per-renderer override wins
    /// outright; otherwise the group override for the copy's original material.
    /// </summary>
    public static MaterialOverrideSet? ResolveOverrideSet(
        AvatarProject project, string rendererPath, int slot, string? originalMaterialPath)
        => FindCustomization(project, rendererPath, slot)
            ?? (MaterialOverrideSet?)FindGroupCustomization(project, originalMaterialPath);

    // ── preview (no save) ───────────────────────────────────────────────

    /// <summary>
    /// Live preview: writes each entry's colours, floats, vectors and texture tiling straight to
    /// the slot's live material, no save. An empty entry makes the preview unfeasible and asks
    /// for a full sync. Editor "not ready" conditions drop the preview instead of throwing.
    /// </summary>
    public async Task<MaterialPreviewOutcome> PreviewMaterialsAsync(
        Guid projectId, IReadOnlyList<MaterialCustomization> entries,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(entries);

        var project = RequireProject(projectId);
        var avatarRoot = RequireBase(project);
        RequireProvisioned(project);

        // Entries are sent one at a time in order, and the first empty entry or mapped bridge
        // failure returns at once; entries already sent stay applied on their live materials.
        foreach (var entry in entries)
        {
            if (IsEmptyEntry(entry)) { return MaterialPreviewOutcome.NeedsFullSync; }

            // An empty collection becomes null, so the bridge call receives null for any kind of
            // property the entry does not touch.
            var colors = entry.Colors.Count > 0
                ? entry.Colors.ToDictionary(c => c.Name, c => c.Hex, StringComparer.Ordinal) : null;
            var floats = entry.Floats.Count > 0
                ? entry.Floats.ToDictionary(f => f.Name, f => f.Value, StringComparer.Ordinal) : null;
            // Vectors are packed as [X, Y, Z, W]; each texture with tiling is packed as [ScaleX,
            // ScaleY, OffsetX, OffsetY], keyed by texture property name.
            var vectors = entry.Vectors.Count > 0
                ? entry.Vectors.ToDictionary(v => v.Name,
                    IReadOnlyList<double> (v) => [v.X, v.Y, v.Z, v.W], StringComparer.Ordinal) : null;
            var textureTransforms = entry.Textures.Where(t => t.HasTiling).ToList();
            var tileScaleOffsets = textureTransforms.Count > 0
                ? textureTransforms.ToDictionary(
                    t => t.Name,
                    IReadOnlyList<double> (t) => [t.ScaleX!.Value, t.ScaleY!.Value, t.OffsetX!.Value, t.OffsetY!.Value],
                    StringComparer.Ordinal)
                : null;
            // An entry that passed the empty check but has nothing the preview call can write is
            // skipped without a bridge call.
            if (colors is null && floats is null && vectors is null && tileScaleOffsets is null)
            {
                continue;
            }

            BridgeMaterialPreviewResult result;
            try
            {
                result = await _bridge.PreviewMaterialPropsAsync(
                    avatarRoot, entry.RendererPath, entry.Slot, colors, floats, vectors,
                    tileScaleOffsets, cancellationToken).ConfigureAwait(false);
            }
            catch (BridgeException ex) when (ex.Code is BridgeErrorCode.None
                or BridgeErrorCode.SlotNotFound or BridgeErrorCode.InvalidTarget)
            {
                // Preview is best-effort: copy-resolution failures and transport failures
                // without a bridge code escalate to a full sync for the slot.
                return MaterialPreviewOutcome.NeedsFullSync;
            }
            catch (BridgeException ex) when (ex.Code is BridgeErrorCode.CompileInProgress
                or BridgeErrorCode.PlayMode or BridgeErrorCode.Reloading)
            {
                // These codes mean the editor is busy, so the whole batch is abandoned without
                // asking for a full sync. Any other bridge code and any non-bridge exception
                // propagate to the caller.
                return MaterialPreviewOutcome.Dropped;
            }
        }

        // Applied is returned only when every entry was either sent or skipped.
        return MaterialPreviewOutcome.Applied;
    }

    /// <summary>Expand each group-customized slot without its own override into a per-renderer spec.</summary>
    private async Task<Dictionary<(string Renderer, int Slot), string>> ExpandGroupSpecsAsync(
        AvatarProject project, string avatarRoot, List<BridgeMaterialOverrideSpec> specs,
        CancellationToken cancellationToken)
    {
        // The map goes from (renderer path, slot) to the group's original material path, so a
        // caller can tell which specs came from group entries.
        var members = new Dictionary<(string, int), string>();
        // Without group entries there is nothing to expand, and the bridge read is skipped.
        if (project.MaterialGroupCustomizations.Count == 0) { return members; }
        // This read requests no properties and passes false for the flag that GetMaterialsAsync
        // sets to true.
        var renderers = await _bridge.ListMaterialsAsync(avatarRoot,
            new BridgeMaterialPropertyQuery(null, null, null, false), cancellationToken).ConfigureAwait(false);
        foreach (var renderer in renderers)
        {
            foreach (var slotRow in renderer.Slots)
            {
                if (slotRow.MaterialName is null) { continue; }
                // Slots with their own per-renderer entry are skipped, which matches the
                // precedence in ResolveOverrideSet.
                if (FindCustomization(project, renderer.Path, slotRow.Slot) is not null) { continue; }
                var group = FindGroupCustomization(
                    project, OriginalPathFor(slotRow, null));
                if (group is null) { continue; }
                // Specs are appended to the caller's list, so anything the caller added earlier
                // stays in front of the expanded group specs.
                specs.Add(ToBridgeSpec(group, renderer.Path, slotRow.Slot));
                // The indexer assignment overwrites rather than throws if the same renderer and
                // slot appear twice.
                members[(renderer.Path, slotRow.Slot)] = group.OriginalMaterialPath;
            }
        }

        return members;
    }

    /// <summary>
    /// Whether an apply may have wiped a hue-linked recolor: true when the avatar has hue-linked
    /// renderers and either something was restored or a spec targets one of those renderers.
    /// </summary>
    private static bool WipesHueLockSafety(
        AvatarProject project, IReadOnlyList<BridgeMaterialOverrideSpec> specs, int restored)
    {
        // Hue renderer paths from every toggle are pooled and compared by ordinal match.
        var huePaths = project.Toggles
            .SelectMany(t => t.HueRendererPaths)
            .ToHashSet(StringComparer.Ordinal);
        // Traced: with no hue paths the result is false whatever else holds; with hue path "Body",
        // a spec for "Body" or a restored count of 1 makes it true.
        return huePaths.Count > 0
            && (restored > 0 || specs.Any(s => huePaths.Contains(s.RendererPath)));
    }
}
