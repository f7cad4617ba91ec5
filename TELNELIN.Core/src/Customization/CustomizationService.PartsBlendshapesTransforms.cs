/*
 * Keeps the avatar's edit records for built-in parts (removed or rest shown/hidden), blendshape
 * weights, transform edits and anchors, and pushes the first two into the Unity editor through the
 * bridge. Each edit changes a list on the project, then a Touch helper raises that area's revision
 * counter and passes an optional history step on to Touch. The two sync methods take the revision
 * and scene-tracker generation before any await, send the lists to the bridge, and may save the
 * scene. They then fetch the project again, store the earlier revision as synced and drop entries
 * the bridge reported stale. Reading the parts starts the editor and retires rest overrides that
 * the authored state already matches.
 */
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.Core.Customization;

public sealed partial class CustomizationService : ICustomizationService
{
    /// <summary>
    /// Starts the editor, reads every part under the avatar root, retires matching rest overrides,
    /// then builds one view per part with its override and owning outfit name, matched on the exact
    /// path.
    /// </summary>
    public async Task<IReadOnlyList<AvatarPartView>> GetAvatarPartsAsync(
        Guid projectId,
        IProgress<CustomizationStage>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // These checks run before the editor is started, so a project without a base or
        // provisioning goes no further.
        var project = RequireProject(projectId);
        var avatarRoot = RequireBase(project);
        RequireProvisioned(project);
        progress?.Report(CustomizationStage.StartingEditor);
        await _editorHost.StartAsync(project.UnityProjectPath, cancellationToken: cancellationToken).ConfigureAwait(false);
        progress?.Report(CustomizationStage.Reading);
        var parts = await _bridge.ListAvatarPartsAsync(avatarRoot, cancellationToken).ConfigureAwait(false);
        // Fetched again after the awaits, so edits made while the editor started or the parts
        // were read stay when the retired overrides are saved.
        project = RequireProject(projectId);
        // A rest override that the part's authored state already matches is retired.
        var syncedByRenderer = parts
            .Where(p =>
            {
                // Kept only when the override is a rest kind, has no pre-switch rest recorded, and
                // its shown/hidden choice equals AuthoredActive. For example, RestShown on an
                // authored-active part is retired, and so is RestHidden on an authored-inactive
                // part (false == false). RestHidden on an authored-active part stays.
                var ov = FindOverride(project, p.Path);
                return ov is { Kind: not BuiltInPartOverrideKind.Removed }
                    && ov.RestBeforeOutfitSwitch is null
                    && ov.Kind is BuiltInPartOverrideKind.RestShown == p.AuthoredActive;
            })
            .Select(p => FindOverride(project, p.Path)!)
            .ToList();
        // Only a real retirement bumps the revision, so a plain read of the parts leaves
        // BuiltInsRevision unchanged.
        if (syncedByRenderer.Count > 0)
        {
            foreach (var ov in syncedByRenderer)
            {
                // The matches were put into a list first, so removing them here does not change
                // the override list while the query still reads it.
                project.BuiltInOverrides.Remove(ov);
            }

            TouchBuiltIns(project);
        }
        // Views are built after retirement, so a retired part shows no override.
        var views = new List<AvatarPartView>();
        views.AddRange(parts.Select(part => new AvatarPartView(
            part.Path,
            part.Name,
            part.ActiveSelf,
            part.ActiveInHierarchy,
            part.HiddenByTelnelin,
            part.RendererType,
            FindOverride(project, part.Path),
            OutfitNameFor(project, part.Path),
            part.AuthoredActive)));
        return views.AsReadOnly();
    }

    private string? OutfitNameFor(AvatarProject project, string path)
        => OutfitOwnership.NameFor(project, path, _assets);

    /// <summary>
    /// History label for a part: the owning outfit item's root name in the "{0} ({1})" format, or
    /// the leaf of the path when no outfit item is found.
    /// </summary>
    private string SubjectFor(AvatarProject project, string path)
        => OutfitOwnership.ItemRootName(project, path, _assets, "{0} ({1})") ?? HistorySubjects.Leaf(path);

    /// <summary>
    /// Transform history label, built from the entry's stored path and display name.
    /// </summary>
    private string SubjectFor(AvatarProject project, TransformOverride entry)
        => OutfitOwnership.StoredObjectName(project, entry.Path, entry.DisplayName, _assets, "{0} ({1})");

    /// <summary>
    /// Any existing override for the path becomes Removed, whatever its kind. Only a change of kind
    /// bumps the revision and records a PartHide step. An entry that is already Removed comes back
    /// as it is, but its switch flags are still cleared.
    /// </summary>
    public BuiltInPartOverride HidePart(Guid projectId, string path, string partName)
    {
        var project = RequireProject(projectId);
        // Only the path is checked; partName is stored as given.
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new CustomizationException(CustomizationError.InvalidEntry, "hiding a part needs its renderer path");
        }

        var existing = FindOverride(project, path);
        if (existing is not null)
        {
            // An explicit Hide wins over any install-driven flag.
            existing.ShippedByOutfitSwitch = false;
            ForgetSwitchRest(existing);
            if (existing.Kind != BuiltInPartOverrideKind.Removed)
            {
                existing.Kind = BuiltInPartOverrideKind.Removed;
                TouchBuiltIns(project, step: new HistoryStep(HistoryStepKind.PartHide, existing.PartName));
            }

            return existing;
        }

        // No Kind is set here, so a new hide entry keeps the initial Kind of BuiltInPartOverride.
        var entry = new BuiltInPartOverride { Path = path, PartName = partName };
        project.BuiltInOverrides.Add(entry);
        TouchBuiltIns(project, step: new HistoryStep(HistoryStepKind.PartHide, partName));
        return entry;
    }

    // An explicit state written onto an override drops the rest state an outfit switch recorded.
    private static void ForgetSwitchRest(BuiltInPartOverride entry)
    {
        // Clearing RestBeforeOutfitSwitch also makes a rest override eligible for retirement the
        // next time the parts are read.
        entry.RestByOutfitSwitch = false;
        entry.RestBeforeOutfitSwitch = null;
    }

    /// <summary>
    /// Deletes the override matched by id, whatever its kind, so the part is left with no override.
    /// An unknown id throws PartOverrideNotFound.
    /// </summary>
    public void ShowPart(Guid projectId, Guid overrideId)
    {
        var project = RequireProject(projectId);
        var entry = project.BuiltInOverrides.FirstOrDefault(o => o.Id == overrideId)
            ?? throw new CustomizationException(CustomizationError.PartOverrideNotFound, $"part override {overrideId} is not on this avatar");
        project.BuiltInOverrides.Remove(entry);
        TouchBuiltIns(project, step: new HistoryStep(HistoryStepKind.PartShow, entry.PartName));
    }

    /// <summary>
    /// Creates or changes the rest override for a path. A Removed entry is refused, and asking for
    /// the kind the entry already has returns it untouched. Example: shown = true on a RestHidden
    /// entry clears the switch flags, sets RestShown and records a PartRest step with the detail
    /// "shown".
    /// </summary>
    public BuiltInPartOverride SetPartRest(Guid projectId, string path, string partName, bool shown)
    {
        var project = RequireProject(projectId);
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new CustomizationException(CustomizationError.InvalidEntry, "setting a part's rest state needs its renderer path");
        }

        var kind = shown ? BuiltInPartOverrideKind.RestShown : BuiltInPartOverrideKind.RestHidden;
        var existing = FindOverride(project, path);
        if (existing is not null)
        {
            if (existing.Kind == BuiltInPartOverrideKind.Removed)
            {
                // A removed part has no rest state; include it first, then set its rest.
                throw new CustomizationException(CustomizationError.InvalidEntry, "a removed part has no rest state; include it first");
            }

            // This early return leaves ShippedByOutfitSwitch and the switch-rest fields as they
            // were, and bumps nothing.
            if (existing.Kind == kind)
            {
                return existing;
            }

            // An explicit edit wins over any install-driven flag.
            existing.ShippedByOutfitSwitch = false;
            ForgetSwitchRest(existing);
            existing.Kind = kind;
            TouchBuiltIns(project, step: new HistoryStep(HistoryStepKind.PartRest, existing.PartName, shown ? "shown" : "hidden"));
            return existing;
        }

        var entry = new BuiltInPartOverride { Path = path, PartName = partName, Kind = kind };
        project.BuiltInOverrides.Add(entry);
        TouchBuiltIns(project, step: new HistoryStep(HistoryStepKind.PartRest, partName, shown ? "shown" : "hidden"));
        return entry;
    }

    /// <summary>
    /// Pushes the override lists to the editor and brings the results back onto the project.
    /// </summary>
    public async Task<BuiltInSyncResult> SyncBuiltInsAsync(
        Guid projectId,
        bool saveScene = true,
        IProgress<CustomizationStage>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var project = RequireProject(projectId);
        var avatarRoot = RequireBase(project);
        RequireProvisioned(project);
        progress?.Report(CustomizationStage.StartingEditor);
        // Unlike reading the parts, this only adopts an editor. If adoption fails, an empty result
        // comes back and the project is left unchanged.
        if (!await _editorHost.TryAdoptAsync(project.UnityProjectPath, cancellationToken).ConfigureAwait(false))
        {
            return new BuiltInSyncResult(0, 0, Array.Empty<string>(), Array.Empty<RefusedBuiltInPart>());
        }
        progress?.Report(CustomizationStage.Syncing);

        // Taken before the awaits, so an edit made during the sync raises BuiltInsRevision past
        // the value stored as synced below. Example: snapshot 7, a hide during the await makes it
        // 8, and synced stays 7.
        var revision = project.BuiltInsRevision;
        var sceneWrites = _sceneTracker.Generation(projectId);
        // The hidden list also gets outfit roots derived from the overrides, the paths the avatar
        // has now, and the instance names of the applied outfits.
        var (hiddenPaths, restHiddenPaths, restShownPaths) = BuiltInOverrideLists.Split(project.BuiltInOverrides);
        var avatarPaths = (await _bridge.ListAvatarPartsAsync(avatarRoot, cancellationToken).ConfigureAwait(false)).Select(p => p.Path);
        hiddenPaths.AddRange(
            BuiltInOverrideLists.DeriveHiddenOutfitRoots(
                project.BuiltInOverrides,
                avatarPaths,
                project.AppliedOutfits.Select(o => o.InstanceName)));

        var result = await _bridge.SyncBuiltinOverridesAsync(
            avatarRoot, hiddenPaths, restHiddenPaths, restShownPaths, cancellationToken).ConfigureAwait(false);

        // The scene is saved here, not by the bridge.
        if (saveScene)
        {
            await SaveSceneAfterSyncAsync("syncBuiltinOverrides", cancellationToken).ConfigureAwait(false);
        }

        // The project is fetched again after the awaits, and every later write goes to this
        // instance.
        var fresh = RequireProject(projectId);
        fresh.BuiltInsSyncedRevision = revision;
        _sceneTracker.Record(fresh, SceneEditAreas.BuiltIns, saveScene, sceneWrites);
        // Apply receives the project, the bridge result and the journal. A refused part with no
        // name is labelled through SubjectFor.
        var refused = BuiltInSyncOutcome.Apply(fresh, result, _journal)
            .Select(r => r.PartName is { Length: > 0 } ? r : r with { PartName = SubjectFor(fresh, r.Path) })
            .ToList();
        if (refused.Count > 0)
        {
            // A refusal bumps the revision after the synced value was set to the snapshot, so the
            // two no longer match.
            fresh.BuiltInsRevision++;
        }

        // A stale entry is an object the avatar no longer has.
        var removedNames = new List<string>();
        if (result.StalePaths.Count > 0)
        {
            // The predicate treats a path as still present unless the bridge listed it as stale,
            // comparing ordinally.
            var stale = EditionCarryOver.StaleBuiltIns(
                fresh.BuiltInOverrides,
                path => !result.StalePaths.Contains(path, StringComparer.Ordinal));
            foreach (var entry in stale)
            {
                fresh.BuiltInOverrides.Remove(entry);
                removedNames.Add(entry.PartName is { Length: > 0 } ? entry.PartName : SubjectFor(fresh, entry.Path));
            }

            // The revision is bumped only when an entry was actually dropped.
            if (removedNames.Count > 0)
            {
                fresh.BuiltInsRevision++;
            }
        }
        // Touch is called here without a history step.
        Touch(fresh);
        return new BuiltInSyncResult(result.Hidden, result.Restored, removedNames, refused);
    }

    public BuiltInPartOverride? FindPartOverride(Guid projectId, string path)
        => FindOverride(RequireProject(projectId), path);

    /// <summary>
    /// Matches on the exact, case-sensitive path and returns the first match. HidePart and
    /// SetPartRest reuse that match, so they never add a second entry for a path.
    /// </summary>
    private static BuiltInPartOverride? FindOverride(AvatarProject project, string path)
        => project.BuiltInOverrides.FirstOrDefault(o => string.Equals(o.Path, path, StringComparison.Ordinal));

    /// <summary>
    /// Every built-in edit goes through here, so BuiltInsRevision is raised before Touch runs.
    /// </summary>
    private void TouchBuiltIns(AvatarProject project, HistoryStep? step = null)
    {
        project.BuiltInsRevision++;
        Touch(project, step);
    }

    /// <summary>
    /// Keyed by RendererPath and ShapeName (ordinal). RendererPath only has to be non-null, while
    /// ShapeName must be non-empty. The weight must lie in 0..100 inclusive, so NaN, 100.5 and both
    /// infinities are refused, and 0 is accepted.
    /// </summary>
    public BlendshapeCustomization UpsertBlendshapeCustomization(Guid projectId, BlendshapeCustomization entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        var project = RequireProject(projectId);
        if (entry.RendererPath is null || string.IsNullOrEmpty(entry.ShapeName))
        {
            throw new CustomizationException(CustomizationError.InvalidEntry, "a blendshape edit needs its renderer path and shape name");
        }

        if (double.IsNaN(entry.Weight) || entry.Weight is < 0 or > 100)
        {
            throw new CustomizationException(CustomizationError.InvalidEntry, $"blendshape weight {entry.Weight} is outside 0..100");
        }

        var existing = FindBlendshape(project, entry.RendererPath, entry.ShapeName);
        if (existing is not null)
        {
            // Only RendererName and Weight are copied onto the stored entry. The incoming object,
            // with its Id, is dropped.
            existing.RendererName = entry.RendererName;
            existing.Weight = entry.Weight;
            // From here on, entry is the stored object, so UpdatedAt and the return value belong
            // to it.
            entry = existing;
        }
        else
        {
            project.BlendshapeCustomizations.Add(entry);
        }

        entry.UpdatedAt = _time.GetUtcNow();
        TouchBlendshapes(project, step: new HistoryStep(HistoryStepKind.BlendshapeSet, entry.ShapeName, entry.RendererName));
        return entry;
    }

    /// <summary>
    /// Removes by id. An unknown id throws CustomizationNotFound.
    /// </summary>
    public void RemoveBlendshapeCustomization(Guid projectId, Guid customizationId)
    {
        var project = RequireProject(projectId);
        var entry = project.BlendshapeCustomizations.FirstOrDefault(c => c.Id == customizationId)
            ?? throw new CustomizationException(CustomizationError.CustomizationNotFound, $"customization {customizationId} is not on this avatar");
        project.BlendshapeCustomizations.Remove(entry);
        TouchBlendshapes(project, step: new HistoryStep(HistoryStepKind.BlendshapeReset, entry.ShapeName, entry.RendererName));
    }

    /// <summary>
    /// Same shape as SyncBuiltInsAsync: snapshot, bridge call, optional save, then a fresh project,
    /// the synced revision and removal of stale entries.
    /// </summary>
    public async Task<BlendshapeSyncResult> SyncBlendshapesAsync(
        Guid projectId,
        bool saveScene = true,
        IProgress<CustomizationStage>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var project = RequireProject(projectId);
        var avatarRoot = RequireBase(project);
        RequireProvisioned(project);
        progress?.Report(CustomizationStage.StartingEditor);
        if (!await _editorHost.TryAdoptAsync(project.UnityProjectPath, cancellationToken).ConfigureAwait(false))
        {
            return new BlendshapeSyncResult(0, 0, Array.Empty<string>());
        }
        progress?.Report(CustomizationStage.Syncing);

        var revision = project.BlendshapesRevision;
        var sceneWrites = _sceneTracker.Generation(projectId);
        // One spec per renderer path. For example, two edits on "Body" and one on "Face" give two
        // specs, and Body carries two weights. The non-null assertion relies on the upsert
        // refusing a null RendererPath.
        var byRenderer = project.BlendshapeCustomizations
            .GroupBy(c => c.RendererPath!, StringComparer.Ordinal)
            .Select(g =>
            {
                var weights = new List<BridgeBlendshapeWeightSpec>();
                // Weights are stored as double and narrowed to float for the bridge.
                weights.AddRange(g.Select(c => new BridgeBlendshapeWeightSpec(c.ShapeName, (float)c.Weight)));
                return new BridgeBlendshapeRendererSpec(g.Key, weights.AsReadOnly());
            })
            .ToList();
        var result = await _bridge.SyncBlendshapeWeightsAsync(avatarRoot, byRenderer, cancellationToken).ConfigureAwait(false);

        if (saveScene)
        {
            await SaveSceneAfterSyncAsync("syncBlendshapeWeights", cancellationToken).ConfigureAwait(false);
        }

        var fresh = RequireProject(projectId);
        fresh.BlendshapesSyncedRevision = revision;
        _sceneTracker.Record(fresh, SceneEditAreas.Blendshapes, saveScene, sceneWrites);
        var removed = new List<string>();
        if (result.Stale.Count > 0)
        {
            foreach (var stale in result.Stale)
            {
                // A stale pair with no matching entry is skipped, for example when it was removed
                // during the await.
                var entry = FindBlendshape(fresh, stale.Path, stale.Name);
                if (entry is null)
                {
                    continue;
                }

                fresh.BlendshapeCustomizations.Remove(entry);
                // Label is "renderer: shape", such as "Body: smile", or just the shape name when
                // the renderer name is empty.
                removed.Add(entry.RendererName is { Length: > 0 } rn ? $"{rn}: {entry.ShapeName}" : entry.ShapeName);
            }

            if (removed.Count > 0)
            {
                fresh.BlendshapesRevision++;
            }
        }
        Touch(fresh);
        return new BlendshapeSyncResult(result.Applied, result.Restored, removed);
    }

    private static BlendshapeCustomization? FindBlendshape(AvatarProject project, string rendererPath, string shapeName)
        => project.BlendshapeCustomizations.FirstOrDefault(c =>
            string.Equals(c.RendererPath, rendererPath, StringComparison.Ordinal)
            && string.Equals(c.ShapeName, shapeName, StringComparison.Ordinal));

    private void TouchBlendshapes(AvatarProject project, HistoryStep? step = null)
    {
        project.BlendshapesRevision++;
        Touch(project, step);
    }

    /// <summary>
    /// Checks run in order: path, at least one component, anchor/socket path, finite components,
    /// finite surface offset. The first failure throws InvalidEntry.
    /// </summary>
    public TransformOverride UpsertTransformOverride(Guid projectId, TransformOverride entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        var project = RequireProject(projectId);
        if (string.IsNullOrEmpty(entry.Path))
        {
            throw new CustomizationException(CustomizationError.InvalidEntry, "a transform edit needs the path of the object it moves");
        }

        if (!entry.HasAnyComponent())
        {
            throw new CustomizationException(CustomizationError.InvalidEntry, "a transform edit needs at least one component; remove the entry to restore everything");
        }

        if (OwnedObjectNames.IsOwnedPath(entry.Path))
        {
            throw new CustomizationException(
                CustomizationError.InvalidEntry,
                $"'{entry.Path}' is an TELNELIN anchor or socket; its pose is its own record, not a transform edit");
        }

        // A non-finite value is refused here the same way an out-of-range blendshape weight is.
        if (!IsFiniteOrNull(entry.Position) || !IsFiniteOrNull(entry.Rotation) || !IsFiniteOrNull(entry.Scale))
        {
            throw new CustomizationException(CustomizationError.InvalidEntry, $"transform edit for '{entry.Path}' carries a non-finite component");
        }

        if (!double.IsFinite(entry.SurfaceOffset))
        {
            throw new CustomizationException(CustomizationError.InvalidEntry, $"transform edit for '{entry.Path}' carries a non-finite surface offset");
        }

        var existing = FindTransformOverride(project, entry.Path);
        if (existing is not null)
        {
            // Every field is copied, including null components. Upserting with Position unset
            // therefore clears a stored position, while the stored Id stays.
            existing.DisplayName = entry.DisplayName;
            existing.Position = entry.Position;
            existing.Rotation = entry.Rotation;
            existing.Scale = entry.Scale;
            existing.SurfaceUp = entry.SurfaceUp;
            existing.SurfaceOffset = entry.SurfaceOffset;
            existing.SurfaceKeepRotation = entry.SurfaceKeepRotation;
            entry = existing;
        }
        else
        {
            project.TransformOverrides.Add(entry);
        }

        entry.UpdatedAt = _time.GetUtcNow();
        // The label is taken after the merge, so it uses the stored entry's path and the display
        // name just copied.
        TouchTransforms(project, step: new HistoryStep(HistoryStepKind.TransformEdit, SubjectFor(project, entry)));
        return entry;
    }

    public void RemoveTransformOverride(Guid projectId, Guid overrideId)
    {
        var project = RequireProject(projectId);
        var entry = project.TransformOverrides.FirstOrDefault(o => o.Id == overrideId)
            ?? throw new CustomizationException(CustomizationError.CustomizationNotFound, $"transform edit {overrideId} is not on this avatar");
        project.TransformOverrides.Remove(entry);
        TouchTransforms(project, step: new HistoryStep(HistoryStepKind.TransformReset, SubjectFor(project, entry)));
    }

    /// <summary>
    /// Returns how many entries were removed.
    /// </summary>
    public int ClearTransformOverrides(Guid projectId)
    {
        var project = RequireProject(projectId);
        var cleared = project.TransformOverrides.Count;
        if (cleared == 0)
        {
            // Nothing to wipe: no phantom revision bump, no phantom journal entry.
            return 0;
        }

        project.TransformOverrides.Clear();
        TouchTransforms(project, step: new HistoryStep(HistoryStepKind.TransformResetAll, ""));
        return cleared;
    }

    /// <summary>
    /// Clears one component of the entry matched by id. An unknown component throws before anything
    /// changes. Example: an entry with Position and Scale loses Position, stays, and comes back.
    /// Resetting Scale afterwards removes it and returns null.
    /// </summary>
    public TransformOverride? ResetTransformComponent(Guid projectId, Guid overrideId, TransformComponent component)
    {
        var project = RequireProject(projectId);
        var entry = project.TransformOverrides.FirstOrDefault(o => o.Id == overrideId)
            ?? throw new CustomizationException(CustomizationError.CustomizationNotFound, $"transform edit {overrideId} is not on this avatar");

        // Resetting a component withdraws only that edit; the entry survives while any
        // other component is still edited. Resetting the last component removes the
        // entry - which is what restores the object to the imported value.
        switch (component)
        {
            case TransformComponent.Position:
                entry.Position = null;
                break;
            case TransformComponent.Rotation:
                entry.Rotation = null;
                break;
            case TransformComponent.Scale:
                entry.Scale = null;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(component), component, null);
        }

        if (!entry.HasAnyComponent())
        {
            // The removal path does not set UpdatedAt; the entry is no longer on the project.
            project.TransformOverrides.Remove(entry);
            TouchTransforms(project, step: new HistoryStep(HistoryStepKind.TransformResetComponent, SubjectFor(project, entry), component.ToString()));
            return null;
        }

        entry.UpdatedAt = _time.GetUtcNow();
        TouchTransforms(project, step: new HistoryStep(HistoryStepKind.TransformResetComponent, SubjectFor(project, entry), component.ToString()));
        return entry;
    }

    /// <summary>
    /// Anchors are matched by Id, not by name. Position, Rotation and Scale must all be present and
    /// finite. Anchor edits raise the transform revision, the same counter that transform edits
    /// use.
    /// </summary>
    public Anchor UpsertAnchor(Guid projectId, Anchor anchor)
    {
        ArgumentNullException.ThrowIfNull(anchor);
        var project = RequireProject(projectId);
        if (string.IsNullOrWhiteSpace(anchor.Name) || string.IsNullOrEmpty(anchor.BonePath))
        {
            throw new CustomizationException(CustomizationError.InvalidEntry, "an anchor needs a name and the path of the bone it sits on");
        }

        if (anchor.Position is null || anchor.Rotation is null || anchor.Scale is null
            || !anchor.Position.IsFinite() || !anchor.Rotation.IsFinite() || !anchor.Scale.IsFinite())
        {
            throw new CustomizationException(CustomizationError.InvalidEntry, $"anchor '{anchor.Name}' carries a non-finite component");
        }

        var existing = project.Anchors.FirstOrDefault(a => a.Id == anchor.Id);
        // The name comes from UniqueAnchorName, given the requested name and the matched anchor
        // (null for a new one). It is worked out before either branch writes it.
        var name = UniqueAnchorName(project, anchor.Name, existing);
        if (existing is not null)
        {
            existing.Name = name;
            existing.BonePath = anchor.BonePath;
            existing.BoneDisplayName = anchor.BoneDisplayName;
            existing.Position = anchor.Position;
            existing.Rotation = anchor.Rotation;
            existing.Scale = anchor.Scale;
            anchor = existing;
        }
        else
        {
            anchor.Name = name;
            project.Anchors.Add(anchor);
        }

        anchor.UpdatedAt = _time.GetUtcNow();
        // The history step records the name after UniqueAnchorName, which may differ from the one
        // requested.
        TouchTransforms(project, step: new HistoryStep(HistoryStepKind.AnchorSet, anchor.Name));
        return anchor;
    }
}
