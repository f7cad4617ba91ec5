using System.Globalization;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Import;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Wardrobe;

public sealed partial class WardrobeService : IWardrobeService
{
    private async Task RemoveBaseCoreAsync(
        Guid projectId, StageTracker progress, CancellationToken cancellationToken)
    {
        using var busy = _busyTracker?.Begin();
        var project = RequireProject(projectId);
        var baseName = project.BaseAssetId is { } baseId ? _assets.Find(baseId)?.Name : null;
        baseName ??= project.BaseInstanceName ?? string.Empty;
        // The base name is worked out before this guard. The base is missing only when both the
        // asset id and the instance name are null, so a base with just an instance name can still
        // be removed.
        if (project.BaseAssetId == null && project.BaseInstanceName == null)
            throw new WardrobeException(
                WardrobeError.BaseNotApplied, "the recipe has no base to remove");

        // The count and the outfit list are captured here because TakeOffBaseAsync clears
        // AppliedOutfits.
        var discardedOutfits = project.AppliedOutfits.Count;
        var outfits = project.AppliedOutfits.ToList();
        var removedInstances = outfits.Select(o => o.InstanceName).ToList();
        // The base key is read while the base fields are still set, because TakeOffBaseAsync nulls
        // them before ColorwayCarry uses the key.
        var baseKey = ColorwayCarry.BaseKey(project);
        // Captured BEFORE the strip: removing the GameObject strands every BlendShape driver keyed to it, and the pruning inside TakeOffBaseAsync erases that trace. The shapes come from the assets the project wears; a missing asset yields none and only the driver's own name(MA SwitchAmmo1rsh) vouches.
        var strandedAbilities = OutfitAbilities.Find(project.Toggles, Array.Empty<AppliedOutfit>(), removedInstances);
        IReadOnlyCollection<string>? pieceShapes = null;
        // Piece shapes are looked up only when something is stranded and the Unity project folder
        // exists. Otherwise they stay null, and RememberAbilities receives null.
        if (strandedAbilities.Count > 0 && project.BaseInstanceName != null
            && project.UnityProjectPath != null && Directory.Exists(project.UnityProjectPath))
        {
            // Editor must be up to name the shapes — a live editor blocks TakeOffBaseAsync's undo scope.
            await EnsureEditorAsync(project, progress, cancellationToken).ConfigureAwait(false);
            pieceShapes = await PieceShapesAsync(project, outfits, cancellationToken).ConfigureAwait(false);
        }
        await TakeOffBaseAsync(project, progress, cancellationToken).ConfigureAwait(false);
        ColorwayCarry.Remember(project, outfits, baseKey);
        ColorwayCarry.RememberAbilities(project, strandedAbilities, outfits, pieceShapes, baseKey);
        // The carried colourways and abilities are recorded before the recipe forgets the outfits
        // and Prune drops their toggles. Both read the same outfit snapshot taken above.
        ForgetInRecipe(project, outfits);
        var (orphanedToggles, strippedToggles) = OutfitAbilities.Prune(project, removedInstances);
        Touch(project, new HistoryStep(HistoryStepKind.BaseRemoved, baseName, ""));
        _journal?.Record(JournalEventKind.Milestone, "BaseRemoved", new Dictionary<string, string>
        {
            ["discardedOutfits"] = discardedOutfits.ToString(CultureInfo.InvariantCulture),
            ["orphanedToggles"] = orphanedToggles.ToString(CultureInfo.InvariantCulture),
            ["strippedToggles"] = strippedToggles.ToString(CultureInfo.InvariantCulture)
        });
    }

    private async Task TakeOffBaseAsync(
        AvatarProject project, IProgress<WardrobeStage>? progress, CancellationToken cancellationToken)
    {
        if (project.BaseInstanceName != null
            && project.UnityProjectPath != null && Directory.Exists(project.UnityProjectPath))
        {
            await EnsureEditorAsync(project, progress, cancellationToken).ConfigureAwait(false);
            progress?.Report(WardrobeStage.Removing);
            // The root is the addressing base: its transform edits reach the recipe and the avatar may no longer wear a copy — removing it unaddressed would TRASH that user work. The exists-check happens under a LIVE editor, not for the editor's sake but because EnsureEditorAsync may itself have just RECOVERED from a lost reply that LANDED after the caller's 30 s budget (Unity's undo stack holds it across a domain reload), and the object may therefore not exist YET — the probe keeps that reconciliation this remove's job instead of deleting nothing.
            var found = await _bridge.QueryObjectAtPathAsync(project.BaseInstanceName, "", cancellationToken)
                                     .ConfigureAwait(false);
            // A match count above one stops the remove before anything is deleted. A null count
            // skips this check, so the existence probe alone decides.
            if (found.RootMatchCount is > 1)
                throw new WardrobeException(
                    WardrobeError.SceneAmbiguous,
                    $"{found.RootMatchCount} scene roots are named '{project.BaseInstanceName}' — the scene has duplicates (edited in Unity?); rename or delete the extras in Unity, then retry");
            // 1.2.4/OF4 conditions this delete on exactly one existing root. If multiple roots claim the remembered address, Unity stops before choosing one rather than deleting a shadow while reporting success.
            if (found.Exists)
                try
                {
                    await _bridge.DeleteObjectAtPathAsync(project.BaseInstanceName, "", cancellationToken)
                                 .ConfigureAwait(false);
                }
                catch (BridgeException ex) when (ex.Code == BridgeErrorCode.NotFound)
                {
                    // The probe saw it but the delete did not: it was already gone. The end state is what was asked for.
                }
            // The scene is saved whether or not a root was found, so a remove that found nothing
            // still leaves a saved scene.
            await SaveSceneAsync(progress, cancellationToken).ConfigureAwait(false);
        }
        // The base root is also a PARENT: 1.x parents every outfit piece under it, so removing it detached the clothes (breast plates floating at the right place, AvatarRootTransform null). Clear the outfit table with the base, in the recipe — the store writes both.
        project.BaseAssetId = null;
        // Clearing the base fields and the outfit table runs even when there is no Unity project
        // path or the folder is missing, so the recipe always ends with no base and no outfits,
        // whether or not the scene was touched.
        project.BasePrefabPath = null;
        project.BasePackagePath = null;
        project.BaseInstanceName = null;
        project.AppliedOutfits.Clear();
        // Every reset below MOVES its signal: revision markers guard recipe composition caches, so erasing overrides without one can compose stale data into a later apply.
        if (project.Toggles.Count > 0) project.TogglesRevision++;
        if (project.MaterialCustomizations.Count > 0
            || project.LollipopSetups.Count > 0) project.MaterialsRevision++;
        if (project.BlendshapeCustomizations.Count > 0) project.BlendshapesRevision++;
        if (project.PhysBoneSelections.Count > 0) project.PhysBonesRevision++;
        if (project.BuiltInOverrides.Count > 0) project.BuiltInsRevision++;
        if (project.TransformOverrides.Count > 0
            || project.Anchors.Count > 0) project.TransformsRevision++;
    }

    public Task RestoreWardrobeAsync(
        Guid projectId,
        WardrobeChanges changes,
        IProgress<WardrobeStage>? progress = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(changes);
        var stages = new StageTracker(progress);
        return JournalingFailuresAsync(
            "WardrobeRestoreFailed", "Restore", stages,
            () => RestoreWardrobeCoreAsync(projectId, changes, stages, cancellationToken));
    }

    private async Task RestoreWardrobeCoreAsync(
        Guid projectId, WardrobeChanges changes, StageTracker progress, CancellationToken cancellationToken)
    {
        using var busy = _busyTracker?.Begin();
        // Any notices held from an earlier step for this project are dropped before the restore
        // starts, so only this restore's notices can be released at the end.
        _heldBaseNotices.TryRemove(projectId, out _);
        var project = RequireProject(projectId);
        int removed = 0, worn = 0;
        // Base removal runs only when a base is present, so replaying a removal against a recipe
        // that already has no base changes nothing.
        if (changes.RemovesBase && (project.BaseAssetId != null || project.BaseInstanceName != null))
        {
            await TakeOffBaseAsync(project, progress, cancellationToken).ConfigureAwait(false);
            // Each step is committed as it completes. A failure partway through keeps the steps
            // already done instead of rolling back the whole restore.
            _committer.CommitInFlight(project);
            removed++;
        }
        // Quiet diff removals carry the exact container id found against the current scene. A historical step can be much older than a user's newer outfit with the same asset/piece pair; matching ambiguous fields is how an oak toggle fed the Thigh tree's DisableObjects list before. The remembered address remains only the best fallback for an unknown historical container.
        var pieces = changes.Removals
            .Select(r => project.AppliedOutfits.FirstOrDefault(o => WardrobeDiff.SameOutfit(o, r)))
            .OfType<AppliedOutfit>()
            .ToList();
        if (pieces.Count > 0)
        {
            // The editor health check FIRST. TakeOffOutfitAsync's query runs under the outfit's recipe address, and that address is only the recipe's word for WHERE the outfit is: a dead editor answers its retries with CommandFailed (the EDIT1 that muted this) with no attempt to recover, the restore then strips the BASE — every step kind diffs to another apply — and the second restart delegate lands against the already-healthy bridge with nothing to rescue.
            await EnsureEditorAsync(project, progress, cancellationToken).ConfigureAwait(false);
            // The editor and the scene are checked once for the whole batch of removals, not once
            // per piece.
            await EnsureSceneMatchesRecipeAsync(project, progress, cancellationToken).ConfigureAwait(false);
            var targets = new List<(AppliedOutfit Recipe, BridgeObjectMatch Match)>();
            foreach (var piece in pieces)
            {
                targets.Add((piece, await TakeOffOutfitAsync(project, piece, progress, cancellationToken)
                    .ConfigureAwait(false)));
                _committer.CommitInFlight(project);
                removed++;
            }
            // A LIVE editor says whether the take-off and save really left the scene clean. Keep the handles the successful take-offs proved: the verifier needs their content signatures and otherwise cannot tell the original controlled duplicate from one the apply reintroduced.
            await VerifyRemovedAsync(project, targets, progress, cancellationToken).ConfigureAwait(false);
        }
        // A base is worn only when none is set, which includes a base removed just above.
        if (changes.WearsBase is { } wear && project.BaseInstanceName == null)
        {
            var asset = RequireAsset(wear.AssetId);
            // A remode of the OLD base carries ITS OWN release's package expectation — wearing it at the recipe's recorded prefab puts a new-release avatar into an old-release project(batch 13's 8.6 arm). "edition" = the release that made this prefab; the caller's opt-in is why the editions exist.
            await WearBaseAsync(
                project, asset, wear.PrefabPath, wear.SceneRoot, wear.PackagePath,
                wear.PickedNow, progress, cancellationToken, "recipe").ConfigureAwait(false);
            _committer.CommitInFlight(project);
            worn++;
        }
        foreach (var piece in changes.Wears)
        {
            // A piece already worn is skipped, so replaying the same wear twice adds no duplicate.
            if (project.AppliedOutfits.Any(o => WardrobeDiff.SameOutfit(o, piece))) continue;
            // Wearing an outfit needs a base, which may come from the restore step above. Without
            // one the restore throws, keeping the removals already committed.
            if (project.BaseInstanceName == null)
                throw new WardrobeException(
                    WardrobeError.BaseNotApplied, "the recipe has no base to put the outfit back on");
            var asset = RequireAsset(piece.AssetId);
            await EnsurePayloadMaterializedAsync(
                asset, progress, cancellationToken, structuresNow: false).ConfigureAwait(false);
            // The wear's own recorded prefab remembers a DIFFERENT root than this piece's replay, so its package expectation cannot be the plan's; the picked-now arm it could have derived from therefore has no basis here either.
            var restorePlan = ResolveApplyPlan(
                project, asset, piece.PrefabPath, piece.PackagePath, sceneRoot: null, "picked");
            var (returned, _) = await WearOutfitAsync(
                project, asset, restorePlan, recordLollipops: true, progress, cancellationToken)
                .ConfigureAwait(false);
            // The restored outfit keeps its historical apply time rather than the time of the
            // replay.
            returned.AppliedAt = piece.AppliedAt;
            _committer.CommitInFlight(project);
            worn++;
        }
        _journal?.Record(JournalEventKind.Milestone, "WardrobeRestored", new Dictionary<string, string>
        {
            ["removed"] = removed.ToString(CultureInfo.InvariantCulture),
            ["worn"] = worn.ToString(CultureInfo.InvariantCulture)
        });
        // A carried hold lets a later step ship the collected heads in ONE sheet — and a hold that dies with a swallowed lost-reply becomes PERMANENT: the next apply overwrites the same memory and the heads file forever. The caller ships what it carried; a direct restore releases on the spot.
        if (!changes.HoldNotices) ReleaseHeldNotices(projectId, tell: true);
    }

    // MARK: - Explicit base edition

    public async Task<BaseEditionScene?> ReadBaseEditionAsync(
        Guid projectId, BaseVersionRow? edition,
        IProgress<WardrobeStage>? progress = null, CancellationToken cancellationToken = default)
    {
        var project = RequireProject(projectId);
        // Null means there is no base to read: either the asset id or the worn instance name is
        // missing.
        if (project.BaseAssetId is not { } baseId || project.BaseInstanceName is not { } worn) return null;
        // Only the multi-scene packaging scans for table rows. Keep composition/editor work off every other project so current apply flows remain unchanged.
        if (edition == null)
        {
            await EnsureEditorAsync(project, progress, cancellationToken).ConfigureAwait(false);
            return await BaseEditionScene.ReadAsync(_bridge, worn, cancellationToken).ConfigureAwait(false);
        }
        var detection = RequireAsset(baseId).Detection;
        // Only a detection that exists and reports no main scene goes further. A null detection or
        // a main scene returns null.
        if (detection?.HasSceneMain() != false) return null;
        var prefab = BaseVersionChoices.PrefabFor(edition, detection, project);
        // A missing prefab, or the prefab already worn, gives nothing new to preview.
        if (prefab == null || prefab.Length == 0 || string.Equals(prefab, project.BasePrefabPath, StringComparison.Ordinal))
            return null;
        using var busy = _busyTracker?.Begin();
        await EnsureEditorAsync(project, progress, cancellationToken).ConfigureAwait(false);
        // Only INSTANTIATE the prefab edition (asset + probe create — the operation that proves identity without changing the avatar). Packages for it are ensured by the REAL apply's materialization, before that apply's own lost-reply guard restart — ensuring them here instead spends a restart on a project that may then back out, and a backed-out probe can never sweep the project's others anyway(the project-wide import(c29cb71) and its revert(b59fb8c) live in git history).
        if (!await _bridge.AssetExistsAsync(prefab, cancellationToken).ConfigureAwait(false)) return null;
        var stem = Path.GetFileNameWithoutExtension(prefab);
        // Existing scene roots share the probe's base name. Remove by name only the roots this read added and still using the source stem/duplicate pattern — never a pre-existing duplicate.
        var rootsBefore = (await _bridge.ListSceneRootsAsync(cancellationToken).ConfigureAwait(false)).Roots.ToHashSet(StringComparer.Ordinal);
        string probe;
        try
        {
            probe = (await _bridge.InstantiatePrefabAsync(prefab, parentName: null, cancellationToken).ConfigureAwait(false)).Name;
        }
        catch (BridgeException)
        {
            // If instantiation fails, it may still have landed in Unity. Stray probes are swept
            // before the original error is rethrown.
            await RemoveStrayProbesAsync(rootsBefore, stem).ConfigureAwait(false);
            throw;
        }
        try { return await BaseEditionScene.ReadAsync(_bridge, probe, cancellationToken).ConfigureAwait(false); }
        finally { await RemoveProbeAsync(probe).ConfigureAwait(false); }
    }

    // Any transport failure after our read is a lost-reply state: wait for Unity to return, list the scene, and remove a root Unity still claims to have written. Other roots are never guessed at.
    private async Task RemoveStrayProbesAsync(
        HashSet<string> before, string stem)
    {
        IReadOnlyList<string> roots;
        try
        {
            // Cleanup ignores the caller's token so that a cancelled read still gets its leftover
            // instance removed.
            await _bridge.WaitForBridgeAsync(CleanupBridgeDeadline, CancellationToken.None).ConfigureAwait(false);
            roots = (await _bridge.ListSceneRootsAsync(CancellationToken.None).ConfigureAwait(false)).Roots;
        }
        catch (BridgeException ex)
        {
            // The preview could not even be INSPECTED: the caller's restart rebuilds the scene from the saved state, converging the leftover if a lost reply left one behind. A swallowed timeout instead stranded the editor behind a dirty lock until the app restarted.
            throw new WardrobeException(
                WardrobeError.EditionPreviewLeftover, "after a lost reply, the scene could not be checked for a preview instance: " + ex.Message, ex);
        }
        // A root matches only if it was not present before and is named either exactly the stem or
        // the stem followed by " (", the pattern of a numbered duplicate.
        foreach (var root in roots.Where(
            r => !before.Contains(r) && (string.Equals(r, stem, StringComparison.Ordinal)
                || r.StartsWith(stem + " (", StringComparison.Ordinal))))
            await RemoveProbeAsync(root).ConfigureAwait(false);
    }

    // MARK: - Carry every piece through a base remode

    public Task ReplayAsync(
        Guid projectId,
        IProgress<WardrobeStage>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var stages = new StageTracker(progress);
        return JournalingFailuresAsync(
            "WardrobeApplyFailed", "Replay", stages,
            () => ReplayCoreAsync(projectId, stages, cancellationToken));
    }

    // MARK: - Project-level package recovery

    public Task<bool> EnsureProjectPackagesAsync(
        Guid projectId,
        IProgress<WardrobeStage>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var stages = new StageTracker(progress);
        return JournalingFailuresAsync(
            "WardrobeApplyFailed", "ProjectPackages", stages,
            () => EnsureProjectPackagesCoreAsync(projectId, stages, cancellationToken));
    }

    private async Task<bool> EnsureProjectPackagesCoreAsync(
        Guid projectId, StageTracker progress, CancellationToken cancellationToken)
    {
        using var busy = _busyTracker?.Begin();
        var project = RequireProject(projectId);
        // With no base there are no assets to plan for, so the method returns false without doing
        // any work.
        if (project.BaseAssetId == null) return false;
        // Same collection-only rule as ReplayCoreAsync: complete payloads feed the planner, staged payloads ask the package-unaware scan for its in-flight package list.
        var plans = new List<PayloadPackagePlan>();
        var projectAssemblyGuids = ProjectAssemblyGuidsFor(project);
        foreach (var assetId in BuildAssetIds(project))
        {
            var asset = _assets.Find(assetId);
            if (asset == null) continue;
            // Each asset is materialized before its package scan is refreshed, so the plan is
            // built from the current detection.
            await MaterializeAsync(asset, required: true, progress, cancellationToken).ConfigureAwait(false);
            await RefreshPackageScanAsync(asset, cancellationToken).ConfigureAwait(false);
            plans.Add(PayloadPackagePolicy.PlanFor(asset.Detection, _versions, projectAssemblyGuids));
        }
        return await EnsurePackagesAsync(project, plans, progress, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Recorded dependencies TELNELIN cannot fetch reproducibly.</summary>
    public IReadOnlyList<string>? PackagesTelnelinCannotFetch(Guid projectId)
    {
        var project = _projects.Find(projectId);
        if (project == null) return null;
        var unrepairable = new List<PayloadPackagePlan>();
        foreach (var assetId in BuildAssetIds(project))
        {
            var d = _assets.Find(assetId)?.Detection;
            // Any asset that is missing, not yet scanned to level 2 when _packageScanner is set, or that
            // references 32 or more packages makes the whole answer null (unknown) rather than
            // partial.
            if (d == null || (_packageScanner is not null && d.PackageScan < DetectionResult.CurrentPackageScan)
                || d.ReferencedPackageIds.Count >= DetectionResult.MaxReferencedPackageIds)
                return null;
            unrepairable.Add(PayloadPackagePolicy.PlanFor(d, _versions, projectAssemblyGuids: null));
        }
        var unknown = PayloadPackagePlan.UnknownOf(unrepairable);
        // An empty unknown list is returned at once, without reading the project's held packages.
        if (unknown.Count == 0) return unknown;
        var held = ProjectPackages.Held(project.UnityProjectPath);
        // If the held packages cannot be read, the answer is null rather than the full unknown
        // list.
        if (held is null) return null;
        return [.. unknown.Where(id => !held.Contains(id))];
    }

    /// <summary>Every recorded avatar/outfit asset for package bookkeeping. A prefab deleted by an editor remains repairable only through its asset bytes and container manifest; requiring the prefab to survive would strand exactly those avatars.</summary>
    private static IEnumerable<Guid> BuildAssetIds(AvatarProject project)
    {
        if (project.BaseAssetId is not { } baseId) return [];
        // Distinct keeps an asset worn both as the base and as an outfit, or worn twice, from
        // being planned more than once.
        return new[] { baseId }.Concat(project.AppliedOutfits.Select(a => a.AssetId)).Distinct();
    }
}
