/*
 * Drives three kinds of avatar customization through the Unity Editor bridge: standard sockets,
 * the GoGo Loco variant, and lollipop setups. Most public calls follow the same order: check the
 * project, start the Editor host, make the bridge call, save the scene, then re-read the project
 * before recording the result, a history step and a journal event. The restore methods reuse the
 * bridge calls but change only the scene and the journal; they leave the project record as it is.
 * GoGo Loco and socket additions install their package first when needed. ReconcileLollipopsAsync
 * replays recorded lollipops that no longer match what the scene shows.
 */
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Customization;

public sealed partial class CustomizationService : ICustomizationService
{
    /// <summary>
    /// Removes the recorded standard sockets from the avatar's project and clears the recorded set.
    /// A name the Editor does not remove comes back as kept on the result.
    /// </summary>
    public async Task<StandardSocketRemoveResult> RemoveStandardSocketsAsync(
        Guid projectId,
        IProgress<CustomizationStage>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // The project checks run before the Editor is started, so a project without a base avatar
        // or without provisioning stops the call before any Editor work.
        var project = RequireProject(projectId);
        var avatarRoot = RequireBase(project);
        RequireProvisioned(project);

        // A null set and a set with zero names both count as nothing to remove and throw, so the
        // Editor is never started for an empty request.
        if (project.StandardSocketSet is not { Names.Count: > 0 } recorded)
            throw new CustomizationException(CustomizationError.CustomizationNotFound, "the project holds no standard socket set to remove");

        // The recorded set goes out in canonical order.
        var names = StandardSocketSet.AllNames.Where(recorded.Names.Contains).ToList();

        // Progress is reported before each slow step; a null progress is allowed and skips the
        // reports.
        progress?.Report(CustomizationStage.StartingEditor);
        await _editorHost.StartAsync(project.UnityProjectPath!, cancellationToken: cancellationToken).ConfigureAwait(false);

        progress?.Report(CustomizationStage.Syncing);
        // The bridge reports which names it removed and which it kept, and whether the
        // sound-effects toggle and the holder went with them; these flags are passed through
        // unchanged.
        var result = await _bridge.RemoveStandardSocketsAsync(avatarRoot, names, false, cancellationToken).ConfigureAwait(false);

        // The removal exists only in the open scene until this save; the project record is updated
        // only after it.
        await SaveSceneAfterSyncAsync("removeStandardSockets", cancellationToken).ConfigureAwait(false);

        // The project is re-read after the awaits so that the update does not overwrite changes
        // made in the meantime with the snapshot taken at the start.
        var fresh = RequireProject(projectId);
        // The recorded set is cleared even when some names were kept, so a kept name lives on in
        // the scene but not in the set.
        fresh.StandardSocketSet = null;
        // Only rows for names the bridge reports as removed are pruned; the count of pruned rows
        // goes into the journal and the result.
        var pruned = PruneStandardSocketRows(fresh, result.Removed);
        // The history subject is the removed count written in the invariant culture; for example,
        // 3 of 4 names removed gives "3".
        Touch(fresh, new HistoryStep(HistoryStepKind.StandardSocketsRemove, result.Removed.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        _journal?.Record(JournalEventKind.Action, "StandardSocketsRemoved", new Dictionary<string, string>
        {
            ["requested"] = names.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["removed"] = result.Removed.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["kept"] = result.Kept.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["rowsPruned"] = pruned.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["soundEffectsRemoved"] = result.SfxToggleRemoved ? "true" : "false",
            ["holderRemoved"] = result.HolderRemoved ? "true" : "false",
        });
        // Removed, kept and the two flags come from the bridge; only the pruned-row count comes
        // from this side.
        return new StandardSocketRemoveResult(result.Removed, result.Kept, result.SfxToggleRemoved, result.HolderRemoved, pruned);
    }

    /// <summary>
    /// Writes the diff from one standard-socket set to another back onto an avatar project: socket
    /// host objects for names the current selection holds, and removal for names the current
    /// selection does not hold but <paramref name="previous"/> did.
    /// </summary>
    /// <param name="previous">The set to move from; the current one is the project's, as it stands.</param>
    public async Task RestoreStandardSocketsAsync(
        Guid projectId,
        StandardSocketSet? previous,
        CancellationToken cancellationToken = default)
    {
        // The method moves the scene from previous to the project's current set, so the caller
        // must have already written the target set onto the project.
        var project = RequireProject(projectId);
        var avatarRoot = RequireBase(project);
        RequireProvisioned(project);

        // A null set on either side counts as empty; with both null, both diffs are empty and the
        // method returns early.
        var before = previous?.Names ?? new List<string>();
        var after = project.StandardSocketSet?.Names ?? new List<string>();
        // Both diffs are walked in the AllNames order. For example, before {A, B} and after {B, C}
        // give toRemove [A] and toAdd [C], while B is left alone.
        var toRemove = StandardSocketSet.AllNames.Where(name => before.Contains(name) && !after.Contains(name)).ToList();
        var toAdd = StandardSocketSet.AllNames.Where(name => after.Contains(name) && !before.Contains(name)).ToList();
        // When the diffs are empty, the method returns before any package check, Editor start or
        // save.
        if (toRemove.Count == 0 && toAdd.Count == 0) return;

        // Additions need the Configurator package; removals need none.
        if (toAdd.Count > 0) await EnsureConfiguratorAsync(project, cancellationToken).ConfigureAwait(false);
        // The Editor starts after the package install, so when it opens it already sees the
        // Configurator.
        await _editorHost.StartAsync(project.UnityProjectPath!, cancellationToken: cancellationToken).ConfigureAwait(false);

        // These counts record what the bridge reports doing, which can be fewer than the names
        // requested.
        var removed = 0;
        var added = 0;
        if (toRemove.Count > 0)
        {
            // Removals run before additions, so if a name ever landed in both lists it would end
            // up added.
            var removal = await _bridge.RemoveStandardSocketsAsync(avatarRoot, toRemove, false, cancellationToken).ConfigureAwait(false);
            removed = removal.Removed.Count;
        }
        if (toAdd.Count > 0)
        {
            // The specs are built from the current set, only for the names being added, with the
            // project as context.
            var addition = await _bridge.AddStandardSocketsAsync(avatarRoot, StandardSocketSpecLists.Build(project.StandardSocketSet, toAdd, project), cancellationToken).ConfigureAwait(false);
            added = addition.Created.Count;
        }

        // Unlike RemoveStandardSocketsAsync, this path writes nothing back to the project and adds
        // no history step; only the scene and the journal change.
        await SaveSceneAfterSyncAsync("restoreStandardSockets", cancellationToken).ConfigureAwait(false);
        _journal?.Record(JournalEventKind.Action, "StandardSocketsRestored", new Dictionary<string, string>
        {
            ["requestedRemove"] = toRemove.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["removed"] = removed.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["requestedAdd"] = toAdd.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["added"] = added.ToString(System.Globalization.CultureInfo.InvariantCulture),
        });
    }

    /// <summary>
    /// Sets an avatar project's GoGo Loco to the given variant, installing the package first when
    /// the variant needs one and no copy in the project's Assets provides it.
    /// </summary>
    public async Task<GoGoLocoSetResult> SetGoGoLocoAsync(
        Guid projectId,
        GoGoLocoVariant variant,
        IProgress<CustomizationStage>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // A value cast from an integer outside the enum is refused here, before the project is
        // even looked up.
        if (!Enum.IsDefined(variant)) throw new CustomizationException(CustomizationError.InvalidEntry, "not a GoGo Loco variant");
        var project = RequireProject(projectId);
        var avatarRoot = RequireBase(project);
        RequireProvisioned(project);
        // The source is resolved before any install or Editor start, so an Assets copy that
        // conflicts refuses the call with nothing changed.
        var source = RequireGoGoLocoSource(project, variant);

        var installed = false;
        // None needs no files, and an Assets copy supplies its own files, so only a Package source
        // with a real variant installs anything.
        if (variant != GoGoLocoVariant.None && source == GoGoLocoSource.Package)
        {
            progress?.Report(CustomizationStage.InstallingPackages);
            installed = await EnsureGoGoLocoAsync(project, cancellationToken).ConfigureAwait(false);
        }

        progress?.Report(CustomizationStage.StartingEditor);
        // The Editor starts after the install so that it loads the package when it opens.
        await _editorHost.StartAsync(project.UnityProjectPath!, cancellationToken: cancellationToken).ConfigureAwait(false);

        progress?.Report(CustomizationStage.Syncing);
        // This goes through the wrapper, so a GoGo Loco that is still missing after install shows
        // up as an install failure and not as a bridge precondition error.
        var result = await SetGoGoLocoInSceneAsync(avatarRoot, variant, cancellationToken).ConfigureAwait(false);

        // Nothing to persist when nothing changed.
        if (!result.Unchanged) await SaveSceneAfterSyncAsync("setGoGoLoco", cancellationToken).ConfigureAwait(false);

        // Re-read the row rather than writing the stale snapshot back.
        var fresh = RequireProject(projectId);
        // The variant and a history step are recorded even when the scene was unchanged; only the
        // save is skipped in that case.
        fresh.GoGoLoco = variant;
        Touch(fresh, new HistoryStep(HistoryStepKind.GoGoLocoSet, GoGoLocoPackage.ToWire(variant)));
        _journal?.Record(JournalEventKind.Action, "GoGoLocoSet", new Dictionary<string, string>
        {
            ["variant"] = GoGoLocoPackage.ToWire(variant),
            ["removed"] = result.Removed.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["disabled"] = result.Disabled.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["unchanged"] = result.Unchanged ? "true" : "false",
            ["packageInstalled"] = installed ? "true" : "false",
            ["source"] = source == GoGoLocoSource.AssetsCopy ? "assets" : "package",
        });
        // The caller receives counts, not the lists of removed and disabled items.
        return new GoGoLocoSetResult(variant, result.Unchanged, result.Removed.Count, result.Disabled.Count);
    }

    /// <summary>
    /// Puts a project's GoGo Loco back to the variant the project recorded, or to its shipped setup
    /// when it never recorded one.
    /// </summary>
    public async Task RestoreGoGoLocoAsync(Guid projectId, CancellationToken cancellationToken = default)
    {
        var project = RequireProject(projectId);
        // A project that never recorded a variant goes to the shipped setup, which does its own
        // base check and quietly does nothing when there is no avatar.
        if (project.GoGoLoco is not { } variant)
        {
            await RestoreShippedGoGoLocoAsync(project, cancellationToken).ConfigureAwait(false);
            return;
        }
        var avatarRoot = RequireBase(project);
        RequireProvisioned(project);

        // This is the same install rule as SetGoGoLocoAsync, but the install result is not kept
        // because restore journals no install flag.
        if (variant != GoGoLocoVariant.None && RequireGoGoLocoSource(project, variant) == GoGoLocoSource.Package)
            await EnsureGoGoLocoAsync(project, cancellationToken).ConfigureAwait(false);

        await _editorHost.StartAsync(project.UnityProjectPath!, cancellationToken: cancellationToken).ConfigureAwait(false);
        // The variant already stored on the project is applied again; the project record and its
        // history stay untouched.
        var result = await SetGoGoLocoInSceneAsync(avatarRoot, variant, cancellationToken).ConfigureAwait(false);
        if (!result.Unchanged) await SaveSceneAfterSyncAsync("restoreGoGoLoco", cancellationToken).ConfigureAwait(false);

        _journal?.Record(JournalEventKind.Action, "GoGoLocoRestored", new Dictionary<string, string>
        {
            ["variant"] = GoGoLocoPackage.ToWire(variant),
            ["removed"] = result.Removed.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["disabled"] = result.Disabled.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["unchanged"] = result.Unchanged ? "true" : "false",
        });
    }

    /// <summary>
    /// Puts a project's GoGo Loco back to its shipped setup; does nothing while the project has no
    /// avatar.
    /// </summary>
    private async Task RestoreShippedGoGoLocoAsync(AvatarProject project, CancellationToken cancellationToken)
    {
        // This branch is reached only when no variant is recorded; with no base instance yet, it
        // returns without starting the Editor or journaling.
        if (project.BaseInstanceName is not { } avatarRoot) return;                                   // no avatar yet, nothing for it to restore
        RequireProvisioned(project);

        await _editorHost.StartAsync(project.UnityProjectPath!, cancellationToken: cancellationToken).ConfigureAwait(false);
        // The bridge reports removed, restored and stale items separately; the journal keeps each
        // count, and the save runs only when something changed.
        var result = await _bridge.RestoreShippedGoGoLocoAsync(avatarRoot, cancellationToken).ConfigureAwait(false);
        if (!result.Unchanged) await SaveSceneAfterSyncAsync("restoreGoGoLoco", cancellationToken).ConfigureAwait(false);

        _journal?.Record(JournalEventKind.Action, "GoGoLocoRestored", new Dictionary<string, string>
        {
            ["variant"] = "shipped",
            ["removed"] = result.Removed.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["restored"] = result.Restored.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["stale"] = result.Stale.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["unchanged"] = result.Unchanged ? "true" : "false",
        });
    }

    /// <summary>
    /// Where the variant's files have to come from: the package, or a copy of GoGo Loco in the
    /// project's Assets. A copy that conflicts with the package is refused.
    /// </summary>
    private static GoGoLocoSource RequireGoGoLocoSource(AvatarProject project, GoGoLocoVariant variant)
    {
        // None needs no files, so the Assets folder is not scanned and Package is returned as a
        // neutral answer that the callers never act on for None.
        if (variant == GoGoLocoVariant.None) return GoGoLocoSource.Package;
        // A null folder means the project's Assets hold no GoGo Loco copy.
        var folder = GoGoLocoCopy.FindAssetsCopy(project.UnityProjectPath!);
        if (folder is null) return GoGoLocoSource.Package;                                              // no copy: the package is the source
        var source = folder.SourceFor(variant);
        // Of the folder's answers, only Conflict is refused; Package and AssetsCopy pass through
        // to decide whether to install.
        if (source == GoGoLocoSource.Conflict)
            throw new CustomizationException(
                CustomizationError.GoGoLocoCopyConflict,
                $"{folder.Folder} carries its own copy of GoGo Loco without the VRCFury prefab; installing gogoloco would duplicate its asset GUIDs");
        return source;
    }

    /// <summary>
    /// Sets the variant in the scene, reporting a GoGo Loco the Editor cannot find after its install
    /// as a failed install.
    /// </summary>
    private async Task<BridgeGoGoLocoSetResult> SetGoGoLocoInSceneAsync(string avatarRoot, GoGoLocoVariant variant, CancellationToken cancellationToken)
    {
        try
        {
            // Only a Precondition error with the reason goGoLocoMissing is translated; every other
            // bridge error reaches the caller unchanged.
            return await _bridge.SetGoGoLocoAsync(avatarRoot, variant, cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException e) when (e.Code == BridgeErrorCode.Precondition && e.Reason == "goGoLocoMissing")
        {
            throw new CustomizationException(CustomizationError.GoGoLocoInstallFailed, $"gogoloco is not loaded in the project after its install: {e.Message}", e);
        }
    }

    /// <summary>
    /// Reads without starting the Editor or saving, and pairs the bridge's live state with a Clone
    /// of the recorded row, or null when the path has no row.
    /// </summary>
    public async Task<LollipopState> GetLollipopStateAsync(Guid projectId, string path, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        var project = RequireProject(projectId);
        var avatarRoot = RequireBase(project);
        RequireProvisioned(project);

        // An empty or null path has already thrown, so the bridge is always asked about a real
        // path.
        var state = await _bridge.GetLollipopStateAsync(avatarRoot, path, cancellationToken).ConfigureAwait(false);
        var recorded = LollipopRows.Find(project, path)?.Clone();
        return new LollipopState(state, recorded);
    }

    /// <summary>
    /// Sets up the lollipop at the path in "easy" mode with no explicit colors, keeps any body pick
    /// from its recorded row, saves the scene, and records the row under "easy".
    /// </summary>
    public async Task<LollipopSetupResult> MatchLollipopSkinAsync(
        Guid projectId,
        string path,
        IProgress<CustomizationStage>? progress = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        var project = RequireProject(projectId);
        var avatarRoot = RequireBase(project);
        RequireProvisioned(project);

        progress?.Report(CustomizationStage.StartingEditor);
        await _editorHost.StartAsync(project.UnityProjectPath!, cancellationToken: cancellationToken).ConfigureAwait(false);

        progress?.Report(CustomizationStage.Syncing);
        var recorded = LollipopRows.Find(project, path);
        // The null colors leave the palette to the easy setup; BodyPickOf is given the recorded
        // row, or null when the path has none.
        var result = await _bridge.SetupLollipopAsync(
            avatarRoot, path, new BridgeLollipopSetupRequest("easy", null, LollipopRows.BodyPickOf(recorded)), cancellationToken).ConfigureAwait(false);

        // Without saving the scene the setup is gone on restart.
        await SaveSceneAfterSyncAsync("wholesomeSetup", cancellationToken).ConfigureAwait(false);

        // The project is re-read after the Editor and bridge awaits, and Record writes onto this
        // fresh copy, stamped with the injected clock.
        var fresh = RequireProject(projectId);
        var entry = LollipopRows.Record(fresh, path, result, "easy", _time.GetUtcNow());
        Touch(fresh, new HistoryStep(HistoryStepKind.LollipopMatch, SubjectFor(fresh, path)));
        LollipopRows.Journal(_journal, "LollipopSkinMatched", result);
        // The caller receives a Clone of the stored row together with the raw bridge result.
        return new LollipopSetupResult(entry.Clone(), result);
    }

    /// <summary>
    /// Recolors a lollipop in the mode it already has. A preview changes the scene but records and
    /// saves nothing.
    /// </summary>
    public async Task<LollipopSetupResult> SetLollipopColorsAsync(
        Guid projectId,
        string path,
        BridgeLollipopColors colors,
        bool preview = false,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        var project = RequireProject(projectId);
        var avatarRoot = RequireBase(project);
        RequireProvisioned(project);

        // Recolor in the mode the lollipop already has.
        var recorded = LollipopRows.Find(project, path);
        // A path with no recorded row is recolored in "generic" mode.
        var mode = recorded?.Mode ?? "generic";
        // A preview skips the Editor start, the save, the project write and the history step, and
        // passes the extra true flag to the bridge request.
        if (preview)
        {
            var p = await _bridge.SetupLollipopAsync(
                avatarRoot, path, new BridgeLollipopSetupRequest(mode, colors, LollipopRows.BodyPickOf(recorded), true), cancellationToken).ConfigureAwait(false);
            // The returned row is the recorded one or a bare one holding only Path and Mode; the
            // previewed colors travel in the bridge result beside it.
            var candidate = recorded?.Clone() ?? new LollipopSetup { Path = path, Mode = mode };
            return new LollipopSetupResult(candidate, p);
        }
        // The null check on colors applies only to the saved path, after the preview branch has
        // returned.
        ArgumentNullException.ThrowIfNull(colors);

        // The saved path starts the Editor before its setup call; the preview path above makes its
        // call without doing so.
        await _editorHost.StartAsync(project.UnityProjectPath!, cancellationToken: cancellationToken).ConfigureAwait(false);
        var result = await _bridge.SetupLollipopAsync(
            avatarRoot, path, new BridgeLollipopSetupRequest(mode, colors, LollipopRows.BodyPickOf(recorded)), cancellationToken).ConfigureAwait(false);
        await SaveSceneAfterSyncAsync("wholesomeSetup", cancellationToken).ConfigureAwait(false);

        // Record the palette only once the scene is saved: a preview must never be recorded.
        var fresh = RequireProject(projectId);
        // The row is recorded in the mode that was used for the setup, so a recolor keeps an easy
        // row as easy.
        var entry = LollipopRows.Record(fresh, path, result, mode, _time.GetUtcNow());
        Touch(fresh, new HistoryStep(HistoryStepKind.LollipopColors, SubjectFor(fresh, path)));
        LollipopRows.Journal(_journal, "LollipopColorsSet", result);
        return new LollipopSetupResult(entry.Clone(), result);
    }

    /// <summary>
    /// Records lollipops the app applied but never saved: each unrecorded plug on the avatar's bone
    /// list is recorded from its live state, or set up and recorded when nothing is applied yet.
    /// Returns how many were adopted; no adoption is not a failure.
    /// </summary>
    public async Task<int> AdoptLollipopsAsync(Guid projectId, CancellationToken cancellationToken = default)
    {
        // Returns 0 without error when there is no avatar, the project path is null or its folder
        // is missing, or the Editor host cannot be adopted; no Editor is started here.
        var project = RequireProject(projectId);
        var avatarRoot = project.BaseInstanceName;
        if (avatarRoot is null || project.UnityProjectPath is null || !Directory.Exists(project.UnityProjectPath)) return 0;
        if (!await _editorHost.TryAdoptAsync(project.UnityProjectPath, cancellationToken).ConfigureAwait(false)) return 0;

        IReadOnlyList<string> unrecorded;
        BridgeBoneList bones;
        // If the bones cannot be listed, the skip is journaled and the method returns 0, so
        // adoption never fails its caller.
        try
        {
            bones = await _bridge.ListBonesAsync(avatarRoot, false, cancellationToken).ConfigureAwait(false);
            // Only plugs from the bone list that have no recorded row are considered.
            unrecorded = LollipopRows.Unrecorded(project, bones.Plugs);
        }
        catch (BridgeException e) { LollipopRows.JournalSkipped(_journal, e, _appPaths); return 0; }

        // Each found plug carries either its live State, to be recorded from that state, or Baked,
        // the result of a fresh easy setup; never both.
        var found = new List<(string Path, BridgeLollipopState? State, BridgeLollipopSetupResult? Baked)>();
        var skipped = 0;
        foreach (var path in unrecorded)
        {
            try
            {
                var state = await _bridge.GetLollipopStateAsync(avatarRoot, path, cancellationToken).ConfigureAwait(false);
                // A plug is skipped when it is unavailable, has no Configurator, or is applied in
                // a way its state cannot be recorded from.
                if (!state.Available || !state.Configurator || (state.Applied && !LollipopRows.CanRecordFromState(state))) { skipped++; continue; }
                // The state is copied with its Path set to the plug path that was queried, so the
                // row is recorded under that path.
                if (state.Applied) { found.Add((path, state with { Path = path }, null)); continue; }
                // An unapplied plug gets a default easy setup now, which changes the scene.
                var setup = await _bridge.SetupLollipopAsync(avatarRoot, path, new BridgeLollipopSetupRequest("easy"), cancellationToken).ConfigureAwait(false);
                found.Add((path, null, setup));
            }
            catch (BridgeException e) { LollipopRows.JournalSkipped(_journal, e, _appPaths); skipped++; }
        }
        // The scene is saved only when a setup was baked; adopting from live state changes nothing
        // in the scene.
        if (found.Any(f => f.Baked is not null)) await SaveSceneAfterSyncAsync("wholesomeSetup", cancellationToken).ConfigureAwait(false);

        // Re-read the project: the awaits above may have left the snapshot stale.
        var fresh = RequireProject(projectId);
        var now = _time.GetUtcNow();
        var adopted = new List<string>();
        var baked = 0;
        foreach (var (path, liveState, result) in found)
        {
            // A row that appeared after the first read wins, and the plug is left out of the
            // adopted count.
            if (LollipopRows.Find(fresh, path) is not null) continue;                           // recorded after the read
            if (result is not null)
            {
                LollipopRows.Record(fresh, path, result, "easy", now);
                baked++;
                adopted.Add(path);
            }
            else if (liveState is not null && LollipopRows.RecordFromState(fresh, liveState, now) is not null)
                adopted.Add(path);
        }
        // When nothing is adopted there is no history step and no journal entry, so the skipped
        // count goes unrecorded.
        if (adopted.Count == 0) return 0;
        // One history step covers the whole batch, named after the first adopted path.
        Touch(fresh, new HistoryStep(HistoryStepKind.LollipopMatch, SubjectFor(fresh, adopted[0])));
        _journal?.Record(JournalEventKind.Action, "LollipopsAdopted", new Dictionary<string, string>
        {
            ["adopted"] = adopted.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["baked"] = baked.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["skipped"] = skipped.ToString(System.Globalization.CultureInfo.InvariantCulture),
        });
        return adopted.Count;
    }

    // MARK: setup reconcile

    /// <summary>
    /// Replays every recorded lollipop setup whose live state differs from its record. Returns how
    /// many entries got applied, the paths whose setups are gone, and which applied paths came back
    /// with a Poiyomi fallback.
    /// </summary>
    private async Task<(int Applied, List<string> Stale, List<(string Path, bool Poiyomi)> Fallbacks)> ReconcileLollipopsAsync(
        AvatarProject project,
        string avatarRoot,
        CancellationToken cancellationToken)
    {
        // Applied counts only setups replayed without error; stale paths are returned for the
        // caller to handle, and this method removes no rows.
        var applied = 0;
        var stale = new List<string>();
        var fallbacks = new List<(string Path, bool Poiyomi)>();
        // The loop walks a snapshot of the rows, so the list is not enumerated across the bridge
        // awaits.
        foreach (var entry in project.LollipopSetups.ToList())
        {
            BridgeLollipopState state;
            // A NotFound from the bridge marks the path stale; other bridge errors leave this
            // method.
            try { state = await _bridge.GetLollipopStateAsync(avatarRoot, entry.Path, cancellationToken).ConfigureAwait(false); }
            catch (BridgeException e) when (e.Code == BridgeErrorCode.NotFound) { stale.Add(entry.Path); continue; }
            // An unavailable state is neither stale nor replayed; the row is left for a later
            // pass.
            if (!state.Available) continue;
            // A path without a Configurator counts as gone.
            if (!state.Configurator) { stale.Add(entry.Path); continue; }
            // A row is skipped only when the live state is applied, not previewing, matches easy
            // versus generic, has the same Poiyomi fallback flag, and reports colors equal to the
            // row's four recorded colors; missing colors force a replay.
            if (state.Applied && !state.Previewing && state.Specific == entry.IsEasy &&
                LollipopRows.IsPoiyomiFallback(state.BodyFallback) == entry.BodyFallback &&
                state.Colors is { } have && entry.SameColors(have.Base, have.Highlight, have.Shadow, have.Tip)) continue;

            try
            {
                // The replay request is built from the row, and each successful replay records
                // whether the body fell back to Poiyomi.
                var result = await _bridge.SetupLollipopAsync(avatarRoot, entry.Path, LollipopRows.ReplayRequestOf(entry), cancellationToken).ConfigureAwait(false);
                fallbacks.Add((entry.Path, LollipopRows.IsPoiyomiFallback(result.BodyFallback)));
                applied++;
            }
            // a failed precondition leaves the entry as it is
            catch (BridgeException e) when (e.Code == BridgeErrorCode.Precondition) { }
        }
        // The journal entry is written only when something was replayed or found stale; the rows
        // count is the project's full list.
        if (applied > 0 || stale.Count > 0)
            _journal?.Record(JournalEventKind.Action, "LollipopsReconciled", new Dictionary<string, string>
            {
                ["rows"] = project.LollipopSetups.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
                ["applied"] = applied.ToString(System.Globalization.CultureInfo.InvariantCulture),
                ["pruned"] = stale.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            });
        return (applied, stale, fallbacks);
    }

    // MARK: package provisioning

    private async Task<bool> EnsureConfiguratorAsync(AvatarProject project, CancellationToken cancellationToken)
    {
        // Returns whatever EnsurePackagesAsync returns for the Configurator package list built
        // from the injected versions.
        var packages = StandardSocketSpecLists.ConfiguratorPackage(_versions);
        // Only invalid-operation, IO and HTTP errors become PackageInstallFailed; cancellation and
        // other exceptions reach the caller unwrapped.
        try { return await _editorHost.EnsurePackagesAsync(project.UnityProjectPath!, packages, cancellationToken).ConfigureAwait(false); }
        catch (Exception e) when (e is InvalidOperationException or IOException or HttpRequestException)
        {
            throw new CustomizationException(CustomizationError.PackageInstallFailed, $"could not install wholesomevr.sps-configurator into the project: {e.Message}", e);
        }
    }

    private async Task<bool> EnsureGoGoLocoAsync(AvatarProject project, CancellationToken cancellationToken)
    {
        // This mirrors EnsureConfiguratorAsync, but failures map to GoGoLocoInstallFailed, the
        // same error SetGoGoLocoInSceneAsync uses for a package that is still missing after
        // install.
        var packages = GoGoLocoPackage.Package(_versions);
        try { return await _editorHost.EnsurePackagesAsync(project.UnityProjectPath!, packages, cancellationToken).ConfigureAwait(false); }
        catch (Exception e) when (e is InvalidOperationException or IOException or HttpRequestException)
        {
            throw new CustomizationException(CustomizationError.GoGoLocoInstallFailed, $"could not install gogoloco into the project: {e.Message}", e);
        }
    }
}
