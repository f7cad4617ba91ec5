/*
 * Rebuilds a project's recorded recipe in a fresh scene and resolves what wearing an asset
 * imports. ReplayCoreAsync checks that no base instance is already present and builds import plans
 * for the base and every outfit entry. It runs one combined package sweep, then places the base
 * and each entry under it. It then pushes the recorded customizations, reconciles attachments and
 * saves the scene. The project is changed in place throughout, and per-project notice state is
 * cleared at the start and released at the end. ResolveApplyPlan and its helpers turn an asset's
 * detection into an ApplyPlan.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Import;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Telemetry;
using TELNELIN.Core.Toggles;

namespace TELNELIN.Core.Wardrobe;

public sealed partial class WardrobeService : IWardrobeService
{
    /// <summary>
    /// The order of steps matters: plans are resolved before the package sweep, the base is
    /// instantiated before any outfit because outfits are parented to its instance name, and
    /// customizations run only after every entry is placed and the scene is first saved.
    /// </summary>
    private async Task ReplayCoreAsync(
        Guid projectId,
        StageTracker? progress,
        CancellationToken cancellationToken)
    {
        // The guard is disposed when the method exits, whether it returns or throws, so the whole
        // replay counts as one busy span; a null tracker gives a null guard, which the using
        // statement accepts.
        using var editorGuard = _busyTracker?.Begin();
        var project = RequireProject(projectId);
        // Both a base asset id and a base prefab path are required; the pattern also binds baseId
        // for the planning below.
        if (project.BaseAssetId is not { } baseId || project.BasePrefabPath is null)
        {
            throw new WardrobeException(
                WardrobeError.BaseNotApplied,
                "the recipe has no base to replay");
        }

        await EnsureEditorAsync(project, progress, cancellationToken).ConfigureAwait(false);

        // Replay targets a freshly created project: a base instance already in the scene refuses it.
        if (project.BaseInstanceName is not null)
        {
            // Looks up the recorded base instance name in the scene; finding it aborts the replay
            // before anything is imported or placed.
            var existing = await _bridge.QueryObjectAtPathAsync(
                project.BaseInstanceName,
                string.Empty,
                cancellationToken).ConfigureAwait(false);
            if (existing.Exists)
            {
                // A child counts as an existing recipe entry when its name equals an entry's
                // instance name or starts with that name plus '#': for entry "Jacket", children
                // "Jacket" and "Jacket#2" match, "JacketLong" does not.
                var children = existing.Matches[0].ChildNames;
                var taken = project.AppliedOutfits
                    .Select(a => a.InstanceName)
                    .Where(name => children.Any(c =>
                        string.Equals(c, name, StringComparison.Ordinal) ||
                        c.StartsWith(name + "#", StringComparison.Ordinal)))
                    .ToList();
                // The suffix is added only when some entries were found: one match reads "1 recipe
                // entry", two read "2 recipe entries", followed by the comma-joined names.
                throw new WardrobeException(
                    WardrobeError.DuplicateSlot,
                    $"the scene already contains '{project.BaseInstanceName}'" +
                    (taken.Count <= 0
                        ? string.Empty
                        : $" (with {taken.Count} recipe entr" +
                          $"{(taken.Count == 1 ? "y" : "ies")} already present: {string.Join(", ", taken)})") +
                    " — replay targets a freshly created project");
            }
        }

        // Resolve the base's import plan, tied to the package its placement was recorded from,
        // then each outfit's plan.
        var baseAsset = RequireAsset(baseId);
        // The payload is materialized before planning, because the plan builds package paths from
        // the asset's extraction or archive.
        await EnsurePayloadMaterializedAsync(baseAsset, progress, cancellationToken).ConfigureAwait(false);
        // The tie's second item is compared with the recorded package path, and only an exact
        // ordinal match passes that path on as the tied package. The lambda builds the plan for
        // whatever package PlanTiedImport settles on, with the scene root marked as coming from
        // the recipe. baseOnDisk is kept for the write-back after instantiation.
        var baseTie = BaseTie(baseAsset, project.BasePrefabPath, project.BaseSceneRoot, project.BasePackagePath);
        var (basePlan, baseOnDisk) = PlanTiedImport(project, baseAsset, baseTie, false,
            baseTie is not null &&
            string.Equals(baseTie.Value.Item2, project.BasePackagePath, StringComparison.Ordinal)
                ? project.BasePackagePath
                : null,
            p => ResolveApplyPlan(
                project, baseAsset, project.BasePrefabPath, p, project.BaseSceneRoot, "recipe"));
        // Every outfit plan is resolved up front so that all their packages can join the single
        // sweep below. Each entry's recorded prefab and package serve as overrides.
        var outfitPlans = new List<(AppliedOutfit Entry, Asset Asset, ApplyPlan Plan)>();
        foreach (var entry in project.AppliedOutfits)
        {
            var asset = RequireAsset(entry.AssetId);
            await EnsurePayloadMaterializedAsync(asset, progress, cancellationToken).ConfigureAwait(false);
            outfitPlans.Add((entry, asset, ResolveApplyPlan(
                project, asset, entry.PrefabPath, entry.PackagePath)));
        }

        // One combined package sweep for the whole batch, with the standard-socket and GoGoLoco
        // packages last.
        if (await EnsurePackagesAsync(project,
            [
                basePlan.Packages,
                .. outfitPlans.Select(p => p.Plan.Packages),
                StandardSocketPackagePlan(project),
                GoGoLocoPackagePlan(project),
            ],
            progress, cancellationToken).ConfigureAwait(false))
        {
            // When the sweep reports true, the editor is ensured again before any instantiation.
            await EnsureEditorAsync(project, progress, cancellationToken).ConfigureAwait(false);
        }
        // Clears any stripped-missing-script and held-notice state stored under this project id,
        // so the replay starts with none for it.
        _ = _strippedMissingScripts.TryRemove(project.Id, out _);
        _ = _heldBaseNotices.TryRemove(project.Id, out _);
        // EnsureInstantiableAsync may return a different plan, so its prefab path and scene root
        // are written back to the project and become the recorded base.
        basePlan = await EnsureInstantiableAsync(project, basePlan, progress, cancellationToken).ConfigureAwait(false);
        project.BasePrefabPath = basePlan.PrefabPath;
        project.BaseSceneRoot = basePlan.Scene?.Root;
        // The base is instantiated with no parent; its returned name becomes BaseInstanceName and
        // the parent of every outfit below.
        project.BaseInstanceName = (await InstantiatePlanAsync(
            project, basePlan, null, progress, cancellationToken).ConfigureAwait(false)).Name;
        // Keeps the recorded package path when PlanTiedImport reported no on-disk package.
        project.BasePackagePath = baseOnDisk ?? project.BasePackagePath;
        RecordTiedImport(project, baseAsset, baseTie, basePlan.Imported);
        // Notices held here stay held until ReleaseHeldNotices at the end of a replay that
        // completes.
        HoldBaseNotices(project, baseAsset, keptEarlierFiles: false);

        // Entries are placed in recipe order, each importing its own package and then
        // instantiating under the base. A failure stops the loop, so entries already placed stay
        // in the scene and later ones are never placed.
        foreach (var (entry, asset, plan) in outfitPlans)
        {
            _ = await EnsurePackageImportedAsync(
                project, plan, progress, cancellationToken).ConfigureAwait(false);
            var instanceName = (await InstantiatePlanAsync(
                project, plan, project.BaseInstanceName, progress, cancellationToken).ConfigureAwait(false)).Name;
            // Plug entries go through RelinkPlugAsync; every other category goes through Setup
            // Outfit.
            if (entry.Category == AssetCategory.Plug)
            {
                // Plugs are linked, never run through Setup Outfit.
                await RelinkPlugAsync(
                    project, entry, asset, instanceName, progress, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                progress?.Report(WardrobeStage.RunningSetupOutfit);
                try
                {
                    _ = await _bridge.SetupOutfitAsync(
                        instanceName, project.BaseInstanceName!, cancellationToken).ConfigureAwait(false);
                }
                catch (BridgeException setupProblem)
                {
                    // A refused Setup Outfit falls back to linking the outfit through its primary
                    // attachment's bone; if that fails too, the instance is deleted and the replay stops.
                    var linkTarget = entry.Attachments.FirstOrDefault(static a => a.Path.Length > 0 && !a.Path.Contains('/'));
                    // The link target is the first attachment with a non-empty path containing no
                    // '/': "Hips" qualifies, "Armature/Hips" does not; with none, a null bone path
                    // is passed.
                    var (snapshotFit, rescueRefusal) = await LinkUnwiredOutfitAsync(
                        project, asset, instanceName, setupProblem, linkTarget?.BonePath, progress, cancellationToken).ConfigureAwait(false);
                    // A null fit means the fallback link also failed, so the instance is removed
                    // and the failure carries both the Setup Outfit error and the refusal.
                    if (snapshotFit is null)
                    {
                        await TryDeleteInstanceAsync(project, instanceName).ConfigureAwait(false);
                        Touch(project);
                        throw SetupFailure(setupProblem, rescueRefusal,
                            $"replay stopped at '{asset.Name}': Setup Outfit failed for '{instanceName}'");
                    }
                }
            }
            // The instance name is recorded only after the entry succeeds.
            entry.InstanceName = instanceName;
        }

        // The first save covers the placed base and outfits before any customization is pushed.
        await SaveSceneAsync(progress, cancellationToken).ConfigureAwait(false);

        // Built-in overrides replay onto the base against its live parts.
        if (project.BuiltInOverrides.Count > 0)
        {
            // Overrides are pushed against the parts reported by the live base instance.
            var parts = await _bridge.ListAvatarPartsAsync(project.BaseInstanceName!, cancellationToken).ConfigureAwait(false);
            if (await PushBuiltInOverridesAsync(project, parts, cancellationToken).ConfigureAwait(false) > 0)
            {
                // The revision advances only when the push reports at least one change; the synced
                // revision is then set equal to it either way.
                project.BuiltInsRevision++;
            }
            project.BuiltInsSyncedRevision = project.BuiltInsRevision;
        }

        if (project.BlendshapeCustomizations.Count > 0)
        {
            _ = await PushBlendshapeWeightsAsync(project, cancellationToken).ConfigureAwait(false);
            // The push result is discarded; the blendshape revision is marked synced once the push
            // completes.
            project.BlendshapesSyncedRevision = project.BlendshapesRevision;
        }
        if (project.Anchors.Count > 0)
        {
            // Anchors are rebuilt into spec lists and synced onto the base; the result is
            // discarded.
            _ = await _bridge.SyncAnchorsAsync(
                project.BaseInstanceName!, AnchorSpecLists.Build(project.Anchors), cancellationToken).ConfigureAwait(false);
        }

        if (project.StandardSocketSet is { } standardSet)
        {
            // The standard sockets are added only when the project records a set; the spec list is
            // built from that set and the project.
            _ = await _bridge.AddStandardSocketsAsync(
                project.BaseInstanceName!,
                StandardSocketSpecLists.Build(standardSet, project),
                cancellationToken).ConfigureAwait(false);
        }

        if (project.GoGoLoco is { } goGoLoco)
        {
            try
            {
                // Only a Precondition error with reason "goGoLocoMissing" is swallowed, and only
                // while GoGoLocoCopy reports a conflicting source for this variant; any other
                // bridge error ends the replay.
                _ = await _bridge.SetGoGoLocoAsync(
                    project.BaseInstanceName!, goGoLoco, cancellationToken).ConfigureAwait(false);
            }
            catch (BridgeException gogoMiss)
                when (gogoMiss.Code == BridgeErrorCode.Precondition &&
                      gogoMiss.Reason == "goGoLocoMissing" &&
                      GoGoLocoCopy.SourceFor(project.UnityProjectPath, goGoLoco) ==
                          GoGoLocoSource.Conflict)
            {
                // A conflicting copy in the project skips the step; the journal records why.
                _journal?.Record(
                    JournalEventKind.Action, "GoGoLocoReplaySkipped",
                        new Dictionary<string, string>
                        {
                            ["variant"] = GoGoLocoPackage.ToWire(goGoLoco),
                            ["reason"] = "copyConflict",
                        });
            }
        }

        foreach (var lollipop in project.LollipopSetups)
        {
            try
            {
                // Each recorded lollipop setup is replayed by its path. A StateConflict or
                // Precondition error skips that one setup and moves to the next; other error codes
                // propagate.
                _ = await _bridge.SetupLollipopAsync(
                    project.BaseInstanceName!, lollipop.Path, LollipopRows.ReplayRequestOf(lollipop), cancellationToken).ConfigureAwait(false);
            }
            catch (BridgeException setupProblem)
                when (setupProblem.Code is BridgeErrorCode.StateConflict or BridgeErrorCode.Precondition)
            {
            }
        }

        // Matching runs once, after every setup has been attempted.
        await MatchLollipopsAsync(project, null, true, cancellationToken).ConfigureAwait(false);

        // Icons are staged when there are sockets or socket overrides; the same map is passed to
        // SyncSocketsAsync and PushTransformFamilyAsync and stays null when neither exists.
        Dictionary<Guid, string?>? iconPaths = null;
        if (project.Sockets.Count > 0 || project.SocketOverrides.Count > 0)
        {
            iconPaths = await StageSocketIconsAsync(project, cancellationToken).ConfigureAwait(false);
        }
        if (project.Sockets.Count > 0)
        {
            _ = await _bridge.SyncSocketsAsync(
                project.BaseInstanceName!,
                SocketSpecLists.Build(project.Sockets, iconPaths),
                cancellationToken).ConfigureAwait(false);
        }

        await PushTransformFamilyAsync(
            project, false, null,
            cancellationToken, iconPaths).ConfigureAwait(false);

        // Reconciliation plans from the project, executes them on the bridge against the base,
        // then applies the outcomes back to the project stamped with the current time.
        var reconcilePlans = AttachmentReconciler.Plan(project, null);
        var reconcileOutcomes = await AttachmentReconciler.ExecuteAsync(
            _bridge, project.BaseInstanceName!, reconcilePlans, _journal, cancellationToken).ConfigureAwait(false);
        AttachmentReconciler.Apply(
            project, reconcileOutcomes, _time.GetUtcNow(), _assets);
        // The transforms revision is marked synced only when some anchor, socket or override data
        // exists.
        if (project.Anchors.Count > 0 ||
            project.Sockets.Count > 0 ||
            project.TransformOverrides.Count > 0 ||
            project.SocketOverrides.Count > 0 ||
            project.PlugOverrides.Count > 0)
        {
            project.TransformsSyncedRevision = project.TransformsRevision;
        }

        // Probe anchors are matched against the instance names of all applied outfits.
        await MatchProbeAnchorsAsync(project, [.. project.AppliedOutfits.Select(o => o.InstanceName)], cancellationToken).ConfigureAwait(false);
        // The second save captures the customizations; only after it are attachments marked
        // synced, the replay recorded in history and held notices released.
        await SaveSceneAsync(progress, cancellationToken).ConfigureAwait(false);
        project.AttachmentsSyncedRevision = project.AttachmentsRevision;
        Touch(project, new HistoryStep(HistoryStepKind.Replayed, string.Empty, string.Empty));
        ReleaseHeldNotices(projectId, true);
    }

    /// <summary>Links a replayed plug through its primary attachment's bone when it has no link
    /// yet. A failure deletes the instance and stops the replay.</summary>
    private async Task RelinkPlugAsync(
        TELNELIN.Core.Domain.AvatarProject project,
        TELNELIN.Core.Domain.AppliedOutfit entry,
        TELNELIN.Core.Domain.Asset asset,
        string instanceName,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken)
    {
        // Describes the placed plug under the base by its escaped scene-path segment; only a plug
        // with no attachment mechanism is linked, through its first top-level attachment's bone.
        progress?.Report(WardrobeStage.LinkingPlug);
        try
        {
            var state = await _bridge.DescribeAttachmentAsync(
                project.BaseInstanceName!,
                TELNELIN.Core.Bridge.ScenePathSegments.Escape(instanceName),
                cancellationToken).ConfigureAwait(false);
            if (state.Mechanism == TELNELIN.Core.Bridge.BridgeAttachmentMechanism.None)
            {
                var primary = entry.Attachments.FirstOrDefault(static a => a.Path.Length > 0 && !a.Path.Contains('/'));
                await LinkPlugRootAsync(project,
                    Bridge.ScenePathSegments.Escape(instanceName), primary?.BonePath,
                    cancellationToken).ConfigureAwait(false);
            }
        }
        catch (WardrobeException)
        {
            // A WardrobeException from linking is rethrown unchanged after the instance is
            // removed.
            await TryDeleteInstanceAsync(project, instanceName).ConfigureAwait(false);
            Touch(project);
            throw;
        }
        catch (BridgeException linkProblem)
        {
            // A bridge error is wrapped by PlugLinkFailure, after the instance is removed, with a
            // message naming the asset and instance.
            await TryDeleteInstanceAsync(project, instanceName).ConfigureAwait(false);
            Touch(project);
            throw PlugLinkFailure(linkProblem,
                $"replay stopped at '{asset.Name}': linking '{instanceName}' to the hips failed: {linkProblem.Message}");
        }
    }

    /// <summary>Stages the icons of the project's sockets and socket overrides into the project
    /// and waits for them to be imported; an icon that never appears stops with a timeout.</summary>
    private async Task<Dictionary<Guid, string?>?> StageSocketIconsAsync(
        AvatarProject project,
        CancellationToken cancellationToken)
    {
        // Sockets contribute their name and overrides their path alongside id and icon source. The
        // returned map is keyed by id.
        var (iconPaths, _, anyIcon) = IconStaging.Prepare(
            project.UnityProjectPath,
            project.Sockets.Select(static s => (s.Id, s.IconSourcePath, s.Name))
                .Concat(project.SocketOverrides.Select(static o => (o.Id, o.IconSourcePath, o.Path))));
        // With no icon to stage, the map is returned without waiting for any import.
        if (anyIcon)
        {
            // A single deadline, the current time plus the scene command timeout, bounds the wait
            // for all icons together.
            var deadline = _time.GetUtcNow() + _options.SceneCommandTimeout;
            var stuck = await IconStaging.ImportAsync(
                _bridge, _time, deadline, iconPaths.Values, cancellationToken).ConfigureAwait(false);
            // A non-null result names the first icon still missing at the deadline.
            if (stuck is not null)
            {
                throw new WardrobeException(
                    WardrobeError.ImportTimedOut,
                    $"icon '{stuck}' never appeared in the AssetDatabase after a refresh");
            }
        }
        return iconPaths;
    }

    public OutfitCompatibility EvaluateCompatibility(Asset outfit, Asset baseAsset) =>
        WardrobeCompatibility.Evaluate(outfit, baseAsset);

    public IReadOnlyList<Asset> FindSlotConflicts(AvatarProject project, Asset candidate)
    {
        // Null arguments throw before any lookup.
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(candidate);

        // Only outfit candidates can clash; every other category gets an empty list.
        if (candidate.Category != AssetCategory.Outfit)
        {
            return Array.Empty<Asset>();
        }

        // Outfits that are whole items in an outfit switch never clash.
        var inSwitch = TELNELIN.Core.Toggles.OutfitSwitch.WholeItemsInSwitch(project);
        // Applied asset ids are deduplicated, the candidate itself and whole switch items are
        // dropped, ids missing from the catalog fall away through OfType, and only outfits remain.
        // For applied A, A and B with B in a switch, outfit candidate C yields [A].
        return project.AppliedOutfits
            .Select(a => a.AssetId)
            .Distinct()
            .Where(id => id != candidate.Id && !inSwitch.Contains(id))
            .Select(_assets.Find)
            .OfType<Asset>()
            .Where(a => a.Category == candidate.Category)
            .ToList();
    }

    /// <summary>Resolves what wearing an asset imports: the main prefab (an explicit override,
    /// else the detection's) or the detected scene, its package, each companion package and the
    /// linked companions, with their embedded-package decisions and strip roots.</summary>
    private ApplyPlan ResolveApplyPlan(
        AvatarProject project,
        Asset asset,
        string? prefabOverride,
        string? packageOverride = null,
        string? sceneRoot = null,
        string sceneRootSource = "picked")
    {
        // Builds an ApplyPlan from the asset's detection and the optional overrides; the replay
        // calls it for the base through PlanTiedImport and directly for each outfit entry.
        var detection = asset.Detection;
        var projectAssemblyGuids = ProjectAssemblyGuidsFor(project);
        // An asset whose detection records a main scene wears through the scene unless a prefab
        // was picked without a scene root.
        SceneSource? scene = null;
        string resolvedPrefab = prefabOverride ?? detection?.MainPrefabPath ?? string.Empty;
        // The scene path wins when the detection has a main scene and either a scene root was
        // given or no prefab was picked. A picked prefab with no scene root falls through to the
        // prefab path.
        if (detection?.HasSceneMain() == true && (sceneRoot is not null || prefabOverride is null))
        {
            var resolvedSceneRoot = sceneRoot ?? detection.MainSceneRoot;
            // The root source is the caller's label for an explicit root, "detection" for a
            // non-empty detected root, and "none" otherwise.
            var rootSource = sceneRoot is not null
                ? sceneRootSource
                : resolvedSceneRoot is { Length: > 0 } ? "detection" : "none";
            scene = new SceneSource(
                detection.MainScenePath!, resolvedSceneRoot, rootSource,
                asset.Id, SceneRootsOf(detection).Count);
            // In the scene case the prefab stays empty unless one was explicitly picked.
            resolvedPrefab = prefabOverride ?? string.Empty;
        }
        else if (string.IsNullOrEmpty(resolvedPrefab))
        {
            // Only the prefab path can fail here: a scene-backed asset never needs a prefab.
            throw new WardrobeException(
                WardrobeError.NoPrefab,
                $"no prefab is known for '{asset.Name}' — detection found nothing to instantiate");
        }
        // Package precedence: the override, then for a prefab the detection's package for that
        // prefab and then its main prefab package, or for a scene the main scene package.
        var resolvedPackage = packageOverride ??
            (scene is null ? detection?.PackageFor(resolvedPrefab) ?? detection?.MainPrefabPackage
                : detection?.MainScenePackage);
        string? packageFull = null;
        if (resolvedPackage is not null)
        {
            // With an extraction, the full path combines it with the relative package; without
            // one, the archive itself is used.
            packageFull = asset.ExtractedPath is not null
                ? Path.Combine(asset.ExtractedPath, resolvedPackage)
                : asset.ArchivePath;
        }
        var companions = new List<CompanionImport>();
        // Bundled companions are taken only from an extracted asset, and any companion equal to
        // the main package, ignoring case, is skipped.
        if (detection is not null && asset.ExtractedPath is not null)
        {
            for (var i = 0; i < detection.CompanionPackages.Count; i++)
            {
                var companionPath = detection.CompanionPackages[i];
                if (string.Equals(companionPath, resolvedPackage, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                var companionDecisions = EmbeddedDecisionsFor(
                    detection, companionPath, projectAssemblyGuids);
                // The probe asset is matched by index and is null when the probe list is shorter
                // than the companion list.
                companions.Add(new CompanionImport(
                    companionPath,
                    Path.Combine(asset.ExtractedPath, companionPath),
                    i < detection.CompanionPackageProbeAssets.Count
                        ? detection.CompanionPackageProbeAssets[i]
                        : null,
                    StripRootsFor(companionPath, detection, companionDecisions),
                    companionDecisions));
            }
        }
        if (detection is not null)
        {
            // Companions linked from other catalog assets are appended after the asset's own.
            companions.AddRange(ResolveLinkedCompanions(detection, projectAssemblyGuids));
        }
        var embedded = EmbeddedDecisionsFor(detection, resolvedPackage, projectAssemblyGuids);
        var shaderDependencies = PayloadPackagePolicy.PlanFor(
            detection, _versions, projectAssemblyGuids);
        return new ApplyPlan(
            resolvedPrefab,
            scene,
            resolvedPackage,
            packageFull,
            StripRootsFor(resolvedPackage, detection, embedded),
            embedded,
            companions,
            shaderDependencies,
            ShaderDependencyPolicy.MayNeedPoiyomiUpgrade(detection, _versions.VpmPackages));
    }

    /// <summary>The assembly definition guids of the project; empty when the project path is
    /// unset or does not exist.</summary>
    private static IReadOnlySet<string> ProjectAssemblyGuidsFor(AvatarProject project)
    {
        // The returned set ignores case, matching the comparer used for the empty fallback.
        var path = project.UnityProjectPath;
        if (path is null || !Directory.Exists(path))
        {
            return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }
        return TELNELIN.Core.Import.AssemblyDefinitions.ProjectGuids(path);
    }

    /// <summary>The embedded-package decisions of one package; empty when the package path is absent.</summary>
    private IReadOnlyList<EmbeddedPackageDecision> EmbeddedDecisionsFor(
        DetectionResult? detection, string? packageRelativePath, IReadOnlySet<string> projectAssemblyGuids) =>
        packageRelativePath is null
            ? []
            : EmbeddedPackagePolicy.DecideFor(detection, packageRelativePath, projectAssemblyGuids, _versions);

    /// <summary>The roots stripped from one package's import: the shader dependency roots and the
    /// embedded-package roots, distinct and ordered, case-insensitively.</summary>
    private static IReadOnlyList<string> StripRootsFor(
        string? packageRelativePath, DetectionResult? detection,
        IReadOnlyList<EmbeddedPackageDecision> embedded) =>
        [.. ShaderDependencyPolicy.StripRootsFor(packageRelativePath, detection)
                .Concat(EmbeddedPackagePolicy.StripRootsFor(embedded))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Order(StringComparer.OrdinalIgnoreCase)];

    /// <summary>The companion packages the detection links from other catalog assets, skipping
    /// any whose asset or package file is no longer there.</summary>
    private List<CompanionImport> ResolveLinkedCompanions(
        DetectionResult detection, IReadOnlySet<string> projectAssemblyGuids)
    {
        // Each linked companion is resolved through its source asset; a source missing from the
        // catalog or a package file absent on disk is skipped.
        var extras = new List<CompanionImport>();
        foreach (var linked in detection.LinkedCompanions)
        {
            var source = _assets.Find(linked.AssetId);
            if (source is null)
            {
                continue;
            }
            var packagePath = ResolveCompanionPackagePath(source, linked.PackagePath);
            if (packagePath is null || !File.Exists(packagePath))
            {
                continue;
            }
            // Embedded decisions and strip roots come from the source asset's detection, not from
            // the wearing asset's.
            var decisions = EmbeddedDecisionsFor(source.Detection, linked.PackagePath, projectAssemblyGuids);
            extras.Add(new CompanionImport(
                linked.PackagePath, packagePath, linked.ProbeAsset,
                StripRootsFor(linked.PackagePath, source.Detection, decisions),
                decisions));
        }
        return extras;
    }

    private static string? ResolveCompanionPackagePath(Asset source, string packagePath)
    {
        // The package path is used only with an extraction; otherwise the result rests on the
        // archive alone.
        if (source.ExtractedPath is null)
        {
            // Without an extraction only an archive that is itself a '.unitypackage' qualifies.
            var archive = source.ArchivePath;
            return archive is not null && archive.EndsWith(".unitypackage", StringComparison.OrdinalIgnoreCase)
                ? archive
                : null;
        }
        return Path.Combine(source.ExtractedPath, packagePath);
    }
}
