using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Customization;

public sealed partial class CustomizationService
{
    /// <summary>Detaches every outfit attached to <paramref name="anchorId"/>, one avatar-side move per attachment, adopting the transforms the editor reports as followed.</summary>
    /// <remarks>A not-found or command-failed reply does not stop the detach: the attachment record clears either way.</remarks>
    public async Task<IReadOnlyList<string>> DetachAllAsync(
        Guid projectId,
        Guid anchorId,
        CancellationToken cancellationToken = default)
    {
        var project = RequireProject(projectId);
        var avatarRoot = RequireBase(project);
        RequireProvisioned(project);

        var attached = project.AppliedOutfits
            .SelectMany(outfit => outfit.Attachments
                .Where(attachment => attachment.AnchorId == anchorId)
                .Select(attachment => (Outfit: outfit, Attachment: attachment)))
            .ToList();
        if (attached.Count == 0)
        {
            return Array.Empty<string>();
        }

        // Checked only after finding attachments, so detaching from an anchor with none succeeds
        // without an editor.
        if (!await _editorHost.TryAdoptAsync(project.UnityProjectPath, cancellationToken).ConfigureAwait(false))
        {
            throw new CustomizationException(CustomizationError.EditorNotRunning, "the avatar's editor is not running");
        }

        var names = new List<string>();
        foreach (var (outfit, attachment) in attached)
        {
            // An attachment with an empty path falls back to the outfit's scene path.
            var sourcePath = attachment.Path.Length > 0 ? attachment.Path : outfit.ScenePath();
            try
            {
                // Null targets move the source back to the avatar side; the call is made once per
                // attachment, in record order.
                var result = await _bridge.AttachToAnchorAsync(avatarRoot, sourcePath, null, null, cancellationToken).ConfigureAwait(false);
                FollowedOverrides.Adopt(project, result.Followed, _time.GetUtcNow(), _assets);
            }
            catch (BridgeException exception) when (exception.Code is BridgeErrorCode.CommandFailed or BridgeErrorCode.NotFound)
            {
                // Gone already, or refused this time. The record clears either way.
            }

            // Removed even after a swallowed not-found or command-failed reply; any other
            // exception stops the loop with earlier removals kept in memory.
            outfit.Attachments.Remove(attachment);
            var name = OutfitDisplayName(project, outfit);
            // Several attachments of one outfit produce its name once, in first-seen order.
            if (!names.Contains(name, StringComparer.Ordinal))
            {
                names.Add(name);
            }
        }

        // One revision bump and one history step cover the whole batch.
        project.AttachmentsRevision++;
        Touch(project, new HistoryStep(
            HistoryStepKind.Detach,
            project.Anchors.FirstOrDefault(anchor => anchor.Id == anchorId)?.Name ?? string.Empty,
            ""));

        return names;
    }

    /// <summary>The applied outfit record that owns the scene object at <paramref name="path"/>.</summary>
    private static AppliedOutfit? OutfitOwning(AvatarProject project, string path)
    {
        return OutfitOwnership.Owner(project, path);
    }

    /// <summary>The display name of an applied outfit, formatted with a suffix when names collide.</summary>
    private string OutfitDisplayName(AvatarProject project, AppliedOutfit outfit)
    {
        return OutfitOwnership.DisplayName(project, outfit, _assets, "{0} ({1})");
    }

    /// <summary>Pushes every anchor, socket, socket override, plug override, and transform override the app holds for a provisioned avatar to its open editor, then records what the editor reported.</summary>
    /// <remarks>
    /// Lists that already landed on the same editor skip their sync. Entries the editor reports as stale drop from the record, and blocked anchors the record lacks are adopted.
    /// </remarks>
    public async Task<TransformSyncResult> SyncTransformsAsync(
        Guid projectId,
        bool saveScene = true,
        IProgress<CustomizationStage>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var project = RequireProject(projectId);
        var avatarRoot = RequireBase(project);
        RequireProvisioned(project);

        // Deliberately no StartAsync here: without a running editor the sync returns an empty result.
        progress?.Report(CustomizationStage.StartingEditor);
        if (!await _editorHost.TryAdoptAsync(project.UnityProjectPath, cancellationToken).ConfigureAwait(false))
        {
            // All-zero counts and empty lists; nothing in the record changes.
            return new TransformSyncResult(0, 0, Array.Empty<string>(), Array.Empty<BlockedAnchor>(), 0);
        }

        progress?.Report(CustomizationStage.Syncing);
        // Revisions and the scene generation are read before any await, so edits made while the
        // sync runs stay newer than the synced revision and sync again later.
        var revision = project.TransformsRevision;
        var sceneWrites = _sceneTracker.Generation(projectId);
        var attachmentsRevision = project.AttachmentsRevision;

        // Icons are staged before the socket and socket override specs are built, since both take
        // the staged paths.
        var iconPaths = await StageSocketIconsAsync(project, cancellationToken).ConfigureAwait(false);

        // Lists that already landed on the same editor process, generation and composition skip their sync.
        var landed = await LandedTransformListsAsync(project, cancellationToken).ConfigureAwait(false);
        BridgeSyncAnchorsResult anchors;
        BridgeSyncSocketsResult sockets;
        BridgeSyncTransformsResult result;
        BridgeSyncSocketOverridesResult socketOverrides;
        BridgeSyncPlugOverridesResult plugOverrides;
        List<string> ownedPathEntries;
        try
        {
            anchors = await SyncUnlessLandedAsync(
                landed, TransformSyncLedger.Verb.Anchors, AnchorSpecLists.Build(project.Anchors),
                new BridgeSyncAnchorsResult(0, 0, 0, 0, 0, Array.Empty<BridgeAnchorPath>(), Array.Empty<BridgeAnchorInfo>(), Array.Empty<BridgeStaleAnchor>(), null),
                specsValue => _bridge.SyncAnchorsAsync(avatarRoot, specsValue, cancellationToken)).ConfigureAwait(false);
            sockets = await SyncUnlessLandedAsync(
                landed, TransformSyncLedger.Verb.Sockets, SocketSpecLists.Build(project.Sockets, iconPaths),
                new BridgeSyncSocketsResult(0, 0, 0, 0, 0, Array.Empty<BridgeSocketPath>(), Array.Empty<BridgeStaleSocket>(), Array.Empty<BridgeMissingIcon>()),
                specsValue => _bridge.SyncSocketsAsync(avatarRoot, specsValue, cancellationToken)).ConfigureAwait(false);
            // Captured before the send so the same owned paths are removed from the refreshed
            // record after the save.
            ownedPathEntries = project.TransformOverrides
                .Where(o => OwnedObjectNames.IsOwnedPath(o.Path)).Select(o => o.Path).ToList();
            var specs = TransformSpecLists.Build(project.TransformOverrides.Where(o => !OwnedObjectNames.IsOwnedPath(o.Path)));
            // Transform overrides are always sent, never skipped through the ledger, and
            // owned-object paths are kept out of the specs because they are dropped from the
            // record below instead.
            result = await _bridge.SyncTransformsAsync(avatarRoot, specs, cancellationToken).ConfigureAwait(false);
            socketOverrides = await SyncUnlessLandedAsync(
                landed, TransformSyncLedger.Verb.SocketOverrides, SocketOverrideSpecLists.Build(project.SocketOverrides, iconPaths),
                new BridgeSyncSocketOverridesResult(0, 0, 0, 0, string.Empty, Array.Empty<string>(), Array.Empty<BridgeMissingIcon>()),
                specsValue => _bridge.SyncSocketOverridesAsync(avatarRoot, specsValue, cancellationToken)).ConfigureAwait(false);
            plugOverrides = await SyncUnlessLandedAsync(
                landed, TransformSyncLedger.Verb.PlugOverrides, PlugOverrideSpecLists.Build(project.PlugOverrides),
                new BridgeSyncPlugOverridesResult(0, 0, 0, 0, string.Empty, Array.Empty<string>()),
                specsValue => _bridge.SyncPlugOverridesAsync(avatarRoot, specsValue, cancellationToken)).ConfigureAwait(false);
        }
        catch
        {
            // A failed delivery claims nothing: the next save re-sends every list from scratch, so a half-applied list cannot slip through as landed.
            _syncLedger.Forget(projectId);
            throw;
        }

        // Attachment reconciliation outcomes, applied to the record after the save.
        IReadOnlyList<AttachmentReconciler.Outcome>? attachableOutcomes = null;

        // Stale anchors drop from the record, and their attachments with them.
        var anchorsChanged = PruneStaleAnchors(project, anchors.Stale);
        if (project.AttachmentsDirty || anchorsChanged)
        {
            var sources = await _bridge.ListAttachablesAsync(avatarRoot, string.Empty, cancellationToken).ConfigureAwait(false);
            var plans = AttachmentReconciler.Plan(project, sources);
            attachableOutcomes = await AttachmentReconciler.ExecuteAsync(_bridge, avatarRoot, plans, _journal, cancellationToken).ConfigureAwait(false);
        }

        // With saveScene false nothing is saved here, but pruning and adoption still update the
        // record.
        if (saveScene)
        {
            await SaveSceneAfterSyncAsync("syncTransforms", cancellationToken).ConfigureAwait(false);
        }

        // The project is fetched again after the awaits and save; every record change from here on
        // goes to this fresh copy.
        var refreshed = RequireProject(projectId);
        refreshed.TransformsSyncedRevision = revision;
        _sceneTracker.Record(refreshed, SceneEditAreas.Transforms, saveScene, sceneWrites);
        var pruned = new List<string>();

        // Overrides on paths the editor reported missing, and on owned objects, drop from the record.
        foreach (var stalePath in result.StalePaths.Concat(ownedPathEntries))
        {
            var stale = FindTransformOverride(refreshed, stalePath);
            if (stale is not null)
            {
                refreshed.TransformOverrides.Remove(stale);
                pruned.Add(SubjectFor(refreshed, stale));
            }
        }

        // Anchors were already pruned from the first copy; this second pass removes them from the
        // refreshed record and collects their names for the result.
        var socketsChanged = PruneStaleAnchors(refreshed, anchors.Stale, pruned);
        foreach (var stale in sockets.Stale)
        {
            var socket = refreshed.Sockets.FirstOrDefault(s => s.Id == stale.Id);
            if (socket is not null)
            {
                refreshed.Sockets.Remove(socket);
                pruned.Add(socket.Name);
            }
        }

        foreach (var stalePath in socketOverrides.StalePaths)
        {
            var stale = FindSocketOverride(refreshed, stalePath);
            if (stale is not null)
            {
                refreshed.SocketOverrides.Remove(stale);
                pruned.Add(SubjectFor(refreshed, stale.Path));
            }
        }

        foreach (var stalePath in plugOverrides.StalePaths)
        {
            var stale = FindPlugOverride(refreshed, stalePath);
            if (stale is not null)
            {
                refreshed.PlugOverrides.Remove(stale);
                pruned.Add(SubjectFor(refreshed, stale.Path));
            }
        }

        // Blocked anchors the record lacks are adopted with the editor's values.
        var blocked = new List<BlockedAnchor>();
        var anchorsAdopted = false;
        foreach (var blockedAnchor in anchors.Blocked)
        {
            // A blocked anchor without an id cannot be matched to a record, so it is neither
            // adopted nor reported.
            if (blockedAnchor.Id is not { } anchorGuid)
            {
                continue;
            }

            if (refreshed.Anchors.All(a => a.Id != anchorGuid))
            {
                var now = _time.GetUtcNow();
                refreshed.Anchors.Add(new Anchor
                {
                    Id = anchorGuid,
                    Name = UniqueAnchorName(refreshed, blockedAnchor.Name, existing: null),
                    BonePath = blockedAnchor.BonePath,
                    BoneDisplayName = ScenePathSegments.Leaf(blockedAnchor.BonePath),
                    Position = TransformVector.Of(blockedAnchor.Position.X, blockedAnchor.Position.Y, blockedAnchor.Position.Z),
                    Rotation = TransformVector.Of(blockedAnchor.Rotation.X, blockedAnchor.Rotation.Y, blockedAnchor.Rotation.Z),
                    Scale = TransformVector.Of(blockedAnchor.Scale.X, blockedAnchor.Scale.Y, blockedAnchor.Scale.Z),
                    CreatedAt = now,
                    UpdatedAt = now
                });
                anchorsAdopted = true;
            }

            // Reported whether adopted now or already in the record.
            blocked.Add(new BlockedAnchor(anchorGuid, blockedAnchor.Name, blockedAnchor.Dependents.Select(d => d.Name).ToArray()));
        }

        // Pruned records or adopted anchors bump the revision so the change persists.
        if (pruned.Count > 0 | anchorsAdopted)
        {
            refreshed.TransformsRevision++;
        }

        if (attachableOutcomes is not null)
        {
            AttachmentReconciler.Apply(refreshed, attachableOutcomes, _time.GetUtcNow(), _assets);
            if (saveScene)
            {
                // The attachments revision counts as synced only when the scene was saved; an
                // unsaved reconciliation leaves it behind so a later save retries.
                refreshed.AttachmentsSyncedRevision = attachmentsRevision;
            }
        }
        else if (socketsChanged)
        {
            // No reconciliation ran: the pruned attachments still bump the attachments revision.
            refreshed.AttachmentsRevision++;
        }

        FollowedOverrides.Adopt(refreshed, anchors.Followed, _time.GetUtcNow(), _assets);
        FollowedOverrides.Adopt(refreshed, result.Followed, _time.GetUtcNow(), _assets);

        Touch(refreshed);
        return new TransformSyncResult(
            result.Applied,
            result.Restored,
            pruned,
            blocked,
            attachableOutcomes?.Count ?? 0);
    }

    /// <summary>The ledger entry for the editor the avatar's project currently talks to, keyed by its process, generation and the project's composition. An editor that does not answer, or reports no process, yields nothing and every list syncs.</summary>
    private async Task<TransformSyncLedger.Entry?> LandedTransformListsAsync(AvatarProject project, CancellationToken cancellationToken)
    {
        BridgeHello hello;
        try
        {
            hello = await _bridge.HelloAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException)
        {
            // The editor no longer answers: every list syncs.
            _syncLedger.Forget(project.Id);
            return null;
        }

        // A non-positive process id cannot key the ledger, so the entry is forgotten and every
        // list syncs.
        if (hello.ProcessId <= 0)
        {
            _syncLedger.Forget(project.Id);
            return null;
        }

        // The key includes the process, generation and composition, so a restarted editor or a
        // changed composition finds no matching landed lists.
        return _syncLedger.On(project.Id, new TransformSyncLedger.SceneKey(hello.ProcessId, hello.Generation, TransformSyncLedger.CompositionOf(project)));
    }

    private static async Task<TResult> SyncUnlessLandedAsync<TSpec, TResult>(
        TransformSyncLedger.Entry? landed, TransformSyncLedger.Verb verb,
        IReadOnlyList<TSpec> specs, TResult nothing, Func<IReadOnlyList<TSpec>, Task<TResult>> send)
    {
        // A list whose specs match what already landed on this editor skips the send and returns
        // the empty result, so its stale, blocked and followed lists are empty and nothing is
        // pruned or adopted for it this run.
        if (landed is not null && landed.Unchanged(verb, specs))
        {
            return nothing;
        }

        var result = await send(specs).ConfigureAwait(false);
        // The ledger claims a list only after its send returned; with no ledger entry (editor gave
        // no process) nothing is remembered and every list sends again next time.
        landed?.Landed(verb, specs);
        return result;
    }

    /// <summary>Removes the records of anchors the editor no longer has and prunes attachments pointing at missing anchors; true when any attachment was removed.</summary>
    private static bool PruneStaleAnchors(
        AvatarProject project, IReadOnlyList<BridgeStaleAnchor> stale, List<string>? pruned = null)
    {
        foreach (var entry in stale)
        {
            var anchor = project.Anchors.FirstOrDefault(a => a.Id == entry.Id);
            if (anchor is not null)
            {
                project.Anchors.Remove(anchor);
                pruned?.Add(anchor.Name);
            }
        }

        var changed = false;
        foreach (var outfit in project.AppliedOutfits)
        {
            // Removes attachments naming an anchor no longer in the record, including ones stale
            // from earlier runs; attachments with no anchor id stay.
            changed |= outfit.Attachments.RemoveAll(a =>
                a.AnchorId is { } id && project.Anchors.All(x => x.Id != id)) > 0;
        }

        return changed;
    }

    /// <summary>An anchor name unused by any other named object, keeping <paramref name="name"/> when free.</summary>
    private static string UniqueAnchorName(AvatarProject project, string name, Anchor? existing) =>
        OwnedObjectNames.Unique(name, OwnedObjectNames.Taken(project, existing));

    /// <summary>Whether the vector holds only finite numbers (a null vector counts as fine).</summary>
    private static bool IsFiniteOrNull(TransformVector? vector) => vector is null || vector.IsFinite();

    private static TransformOverride? FindTransformOverride(AvatarProject project, string path)
    {
        return project.TransformOverrides.FirstOrDefault(o =>
            string.Equals(o.Path, path, StringComparison.Ordinal));
    }

    /// <summary>
    /// Bumps the transforms revision before touching, so every caller marks transforms as needing a
    /// sync.
    /// </summary>
    private void TouchTransforms(AvatarProject project, HistoryStep? step = null)
    {
        project.TransformsRevision++;
        Touch(project, step);
    }

    /// <summary>Scans the provisioned avatar and resolves every standard socket's placement, without changing anything.</summary>
    public async Task<BridgeStandardSocketPlan> PlanStandardSocketsAsync(
        Guid projectId,
        IProgress<CustomizationStage>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var project = RequireProject(projectId);
        var avatarRoot = RequireBase(project);
        RequireProvisioned(project);

        progress?.Report(CustomizationStage.StartingEditor);
        // Unlike the sync, this starts the editor when it is not running.
        await _editorHost.StartAsync(project.UnityProjectPath, null, null, cancellationToken).ConfigureAwait(false);

        progress?.Report(CustomizationStage.Reading);
        return await _bridge.PlanStandardSocketsAsync(avatarRoot, StandardSocketSpecLists.ExcludedPaths(project), cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Adds the chosen standard sockets to the provisioned avatar, installing the configurator package when needed, saves the scene, and records the set.</summary>
    public async Task<StandardSocketSetResult> AddStandardSocketsAsync(
        Guid projectId,
        StandardSocketSet request,
        IProgress<CustomizationStage>? progress = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var project = RequireProject(projectId);
        var avatarRoot = RequireBase(project);
        RequireProvisioned(project);

        // Selection order is irrelevant: the catalog order is the canonical membership order.
        var names = StandardSocketSet.AllNames
            .Where(name => request.Names.Contains(name, StringComparer.Ordinal))
            .ToList();
        // Rejects an empty result and any name outside the catalog, even if other names are valid.
        if (names.Count == 0 || request.Names.Any(name => !StandardSocketSet.AllNames.Contains(name, StringComparer.Ordinal)))
        {
            throw new CustomizationException(CustomizationError.InvalidEntry, "the standard socket set must name one or more of the twelve standard sockets");
        }

        progress?.Report(CustomizationStage.InstallingPackages);
        // Runs before the editor starts so a newly installed package is present when it loads.
        var installed = await EnsureConfiguratorAsync(project, cancellationToken).ConfigureAwait(false);

        progress?.Report(CustomizationStage.StartingEditor);
        await _editorHost.StartAsync(project.UnityProjectPath, null, null, cancellationToken).ConfigureAwait(false);

        progress?.Report(CustomizationStage.Syncing);
        var specs = StandardSocketSpecLists.Build(request, names, project);
        var result = await _bridge.AddStandardSocketsAsync(avatarRoot, specs, cancellationToken).ConfigureAwait(false);

        // Persist the scene before recording the set.
        await SaveSceneAfterSyncAsync("addStandardSockets", cancellationToken).ConfigureAwait(false);

        var refreshed = RequireProject(projectId);
        var current = refreshed.StandardSocketSet ?? new StandardSocketSet();
        // The stored set grows as a union: names chosen earlier stay even when not requested
        // again.
        var chosen = new HashSet<string>(current.Names, StringComparer.Ordinal);
        foreach (var name in names)
        {
            chosen.Add(name);
        }

        // Rewritten in catalog order so membership order never depends on selection history.
        current.Names = StandardSocketSet.AllNames.Where(chosen.Contains).ToList();
        // A reply without a version falls back to the configured package version; the lookup
        // throws if that key is absent.
        current.Version = result.Version ?? StandardSocketSpecLists.ConfiguratorPackage(_versions)["wholesomevr.sps-configurator"];
        // Sound effects, once on, stay on; the mesh paths and blendshapes are overwritten by each
        // request.
        current.SoundEffects = current.SoundEffects || request.SoundEffects;
        current.BodyMeshPath = request.BodyMeshPath;
        current.HeadMeshPath = request.HeadMeshPath;
        current.BlowjobBlendshape = request.BlowjobBlendshape;
        current.PussyBlendshape = request.PussyBlendshape;
        current.AnalBlendshape = request.AnalBlendshape;
        current.AddedAt = _time.GetUtcNow();
        refreshed.StandardSocketSet = current;

        Touch(refreshed, new HistoryStep(HistoryStepKind.StandardSocketsAdd, result.Created.Count.ToString(System.Globalization.CultureInfo.InvariantCulture), ""));
        _journal?.Record(JournalEventKind.Action, "StandardSocketsAdded", new Dictionary<string, string>
        {
            ["requested"] = names.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["created"] = result.Created.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["skipped"] = result.Skipped.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["fallbacks"] = result.Fallbacks.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["soundEffects"] = result.SoundEffects ? "true" : "false",
            ["packageInstalled"] = installed ? "true" : "false"
        });

        // A clone is returned so callers cannot change the stored set.
        return new StandardSocketSetResult(current.Clone(), result.Created, result.Skipped, result.Fallbacks, result.SoundEffects);
    }
}
