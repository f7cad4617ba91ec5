/*
 * Wears a base or an outfit onto an avatar project. Each apply checks the project's state, makes
 * the asset's payload available, resolves which prefab or scene and package to import, brings the
 * editor up, places the instance, and then writes the result back onto the project record. The
 * public entry points wrap their core methods in JournalingFailuresAsync with a StageTracker, so a
 * failure is journaled. Per-project scratch state lives in concurrent dictionaries keyed by
 * project id and is cleared at the start of each apply. When the detection offers a base path in
 * several packages, BaseTie, PlanTiedImport and RecordTiedImport work together to judge and record
 * which package supplied it.
 */
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Import;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;
using System.Collections.Concurrent;

namespace TELNELIN.Core.Wardrobe;

/// <summary>Wears bases and outfits on a project: imports each payload's package, places the prefab in the
/// editor, and keeps the project record in step with what is worn.</summary>
public sealed partial class WardrobeService : IWardrobeService
{
    private const string ShippedInside = "inside";
    private const int ProbeDeleteAttempts = 3;
    private const int MaxFailureTextLength = 1000;
    private const int MaxResendAttempts = 3;

    private const string RollbackCauseCompile = "compile";
    private const string RollbackCausePromotion = "promotion";
    private const string RollbackCauseNoDescriptor = "noDescriptor";
    private const string RollbackCauseCulprit = "culprit";
    private const string RollbackCauseImportFailed = "importFailed";
    private const string RollbackCauseImportCancelled = "importCancelled";
    private const string RollbackCauseLandingMissing = "landingMissing";
    private const string RollbackCauseCulpritTakeOff = "culpritTakeOff";
    private const string RollbackCauseEditorTool = "editorTool";

    private readonly PendingImportStore _pendingImports; // the host's interrupted-import trail (null without app paths)

    /// <summary>
    /// Keys compare case-insensitively, so paths that differ only in letter case share one
    /// footprint.
    /// </summary>
    private readonly ConcurrentDictionary<string, ImportFootprint> _footprints = new(StringComparer.OrdinalIgnoreCase);
    private readonly BridgeClientOptions _options;
    private readonly TimeProvider _time;
    private readonly IProjectCommitter _committer;
    private readonly KnownGoodVersions _versions;
    private readonly PrefabStructureBackfill _structures;
    /// <summary>
    /// Cleared for the project at the start of every base or outfit apply, so nothing is carried
    /// over from an earlier attempt.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, int> _legacyUpgrades = new();

    /// <summary>
    /// Cleared when a base starts being worn and consumed by HoldBaseNotices, so a reported count
    /// belongs only to the current wear.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, int> _strippedMissingScripts = new();
    /// <summary>
    /// The same list instance stays in the dictionary across AddOrUpdate calls, so any change to it
    /// or read of it locks the list itself.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, List<PostApplyNotice>> _heldBaseNotices = new();
    internal PostApplyNotices PostApplyNotices { get; }

    /// <summary>
    /// Settable and set to EditorToolRule.Judge by the constructor, so the verdict rule can be
    /// swapped per instance.
    /// </summary>
    internal Func<string, IReadOnlyList<BridgeCompileError>, int, IReadOnlyList<string>, string, EditorToolVerdict> EditorToolJudge { get; set; }
    private readonly ConcurrentDictionary<string, string> _utsUnreadableNamed = new(StringComparer.OrdinalIgnoreCase);

    public WardrobeService(
        IAvatarProjectRepository projects,
        IAssetRepository assets,
        IUnityBridgeClient bridge,
        IUnityEditorHost editorHost,
        BridgeClientOptions bridgeOptions = null,
        TimeProvider timeProvider = null,
        ISessionJournal journal = null,
        IExtractionCache extractionCache = null,
        IEditorBusyTracker busyTracker = null,
        KnownGoodVersions versions = null,
        IPayloadPackageScanner packageScanner = null,
        IProjectCommitter committer = null,
        AppPaths appPaths = null,
        PrefabStructureBackfill structureBackfill = null,
        PendingImportStore pendingImports = null,
        PostApplyNotices postApplyNotices = null)
    {
        _projects = projects;
        _assets = assets;
        _bridge = bridge;
        _editorHost = editorHost;
        _journal = journal;
        _extractionCache = extractionCache;
        _busyTracker = busyTracker;
        _packageScanner = packageScanner;
        _appPaths = appPaths;
        // An explicit store wins; otherwise one is built from the app paths, and with neither the
        // store stays null.
        _pendingImports = pendingImports ?? (_appPaths == null ? null : new PendingImportStore(_appPaths));
        _options = bridgeOptions ?? new BridgeClientOptions();
        _time = timeProvider ?? TimeProvider.System;
        // The default committer gets project histories capped at 64 and receives the constructor's
        // timeProvider argument as passed, which may be null, rather than the defaulted _time.
        _committer = committer ?? new ProjectCommitter(_projects,
            new ProjectHistories(cap: 64), timeProvider);
        _versions = versions ?? KnownGoodVersions.Load();
        // The default backfill shares this service's asset repository, scanner and journal, and
        // any of the last two may be null.
        _structures = structureBackfill ?? new PrefabStructureBackfill(_assets, _packageScanner, _journal);
        PostApplyNotices = postApplyNotices ?? new PostApplyNotices();
        EditorToolJudge = EditorToolRule.Judge;
    }

    private readonly IAvatarProjectRepository _projects;
    private readonly IAssetRepository _assets;
    private readonly IUnityBridgeClient _bridge;
    private readonly IUnityEditorHost _editorHost;
    private readonly ISessionJournal _journal;
    private readonly IExtractionCache _extractionCache;
    private readonly IEditorBusyTracker _busyTracker;
    private readonly IPayloadPackageScanner _packageScanner;
    private readonly AppPaths _appPaths;

    // --- bases ------------------------------------------------------------------------------------------------

    /// <summary>Wears an asset as the project's base; a failure is journaled like a failed apply.</summary>
    public Task ApplyBaseAsync(Guid projectId, Guid assetId, string prefabPath = null, string sceneRoot = null,
        string packagePath = null, IProgress<WardrobeStage> progress = null, CancellationToken cancellationToken = default)
    {
        var stages = new StageTracker(progress);
        return JournalingFailuresAsync("WardrobeApplyFailed", "Base", stages, () =>
            ApplyBaseCoreAsync(projectId, assetId, prefabPath, sceneRoot, packagePath, stages, cancellationToken));
    }

    private async Task ApplyBaseCoreAsync(
        Guid projectId,
        Guid assetId,
        string prefabPath,
        string sceneRoot,
        string packagePath,
        StageTracker progress,
        CancellationToken cancellationToken)
    {
        // Disposed when the method leaves, including on a throw; a missing tracker yields null,
        // which the using statement skips.
        using var busy = _busyTracker?.Begin();
        _legacyUpgrades.TryRemove(projectId, out _);
        // Dropping notices held by an earlier attempt keeps them from being released along with
        // this one's.
        _heldBaseNotices.TryRemove(projectId, out _);
        var project = RequireProject(projectId);
        // A project holds one base; a second apply fails here, before the asset is even looked up.
        if (project.BaseAssetId.HasValue)
            throw new WardrobeException(WardrobeError.BaseAlreadyApplied, $"project '{project.Name}' already has a base applied");
        var asset = RequireAsset(assetId);

        // pickedNow is true only when the caller names a package; a null package is treated as a
        // replayed intent by PlanTiedImport.
        bool? hasDescriptor = await WearBaseAsync(project, asset, prefabPath, sceneRoot, packagePath,
            pickedNow: packagePath != null, progress, cancellationToken).ConfigureAwait(false);
        Touch(project, new HistoryStep(HistoryStepKind.BaseWorn, asset.Name));
        // WearBaseAsync throws when the verdict is false, so only true or null reach here, and
        // null is written as "unknown".
        _journal?.Record(JournalEventKind.Milestone, "BaseApplied",
            new Dictionary<string, string> { ["descriptor"] = hasDescriptor == true ? "true" : "unknown" });
        // Notices are told only after the project is touched and the milestone journaled, so a
        // failed apply never reports them.
        ReleaseHeldNotices(projectId, tell: true);
    }

    /// <summary>Wears an asset as this project's base, like an outfit minus the link and the colours, and saves
    /// the scene. Returns the body's Avatar-descriptor verdict (null when it stayed unknown).</summary>
    private async Task<bool?> WearBaseAsync(
        AvatarProject project,
        Asset asset,
        string prefabPath,
        string sceneRoot,
        string packagePath,
        bool pickedNow,
        IProgress<WardrobeStage> progress,
        CancellationToken cancellationToken,
        string sceneRootSource = "picked")
    {
        // The whole-asset SDK2 verdict and the requested prefab are both checked before any
        // download or editor work starts.
        if (asset.Detection?.IsLegacySdk2Base() == true) throw LegacySdk2Base(asset.Name);
        if (IsLegacySdk2Prefab(asset, prefabPath)) throw LegacySdk2Base(prefabPath);
        _strippedMissingScripts.TryRemove(project.Id, out _);

        await EnsurePayloadMaterializedAsync(asset, progress, cancellationToken).ConfigureAwait(false);
        var entryDetection = asset.Detection;
        // Roots are captured before the rescan so a root picked against the old scan can be
        // remapped onto the new one.
        var rootsBefore = entryDetection == null ? Array.Empty<string>() : SceneRootsOf(entryDetection);
        await RefreshSceneScanAsync(asset, cancellationToken).ConfigureAwait(false);
        if (sceneRootSource == "picked") sceneRoot = RemapPickedRoot(sceneRoot, rootsBefore, asset.Detection);

        var tie = BaseTie(asset, prefabPath, sceneRoot, packagePath);
        // Worked cases: packages [A, B] with B picked gives requested B; with C picked, BaseTie
        // falls back to A and requested is null; with no tie, requested is null.
        string requested = (tie is { } t) && string.Equals(t.sole, packagePath, StringComparison.Ordinal) ? packagePath : null;
        var (plan, onDisk) = PlanTiedImport(project, asset, tie, pickedNow, package: requested,
            resolve: p => ResolveApplyPlan(project, asset, prefabPath, p, sceneRoot, sceneRootSource));
        // Resolution may have picked a different prefab, so the SDK2 check is repeated for prefab
        // plans; scene plans skip it.
        if (plan.Scene == null && IsLegacySdk2Prefab(asset, plan.PrefabPath))
            throw LegacySdk2Base(plan.PrefabPath);

        // Order matters: packages first, then the editor, then an instantiability check that may
        // rewrite the plan, and only then the instance.
        await EnsurePackagesAsync(project, [plan.Packages], progress, cancellationToken).ConfigureAwait(false);
        await EnsureEditorAsync(project, progress, cancellationToken).ConfigureAwait(false);
        plan = await EnsureInstantiableAsync(project, plan, progress, cancellationToken).ConfigureAwait(false);
        var instance = await InstantiatePlanAsync(project, plan, parentName: null, progress, cancellationToken).ConfigureAwait(false);
        // An unknown verdict (null) is let through; only an explicit false aborts as not an
        // avatar.
        if (instance.HasDescriptor == false)
            throw await NotAnAvatarFailureAsync(project, instance.Name, plan, progress, cancellationToken, asset).ConfigureAwait(false);
        // The scene is saved before the project record changes, so the record only ever describes
        // a saved scene.
        await SaveSceneAsync(progress, cancellationToken).ConfigureAwait(false);

        project.BaseAssetId = asset.Id;
        project.BasePrefabPath = plan.PrefabPath;
        project.BaseSceneRoot = plan.Scene?.Root;
        // True when there is a tie, nothing was imported now, and the tied record is missing or
        // has an empty package; the pattern excludes only a record with a non-empty package.
        bool keptEarlierFiles = tie is { } tiePlan && !plan.Imported
            && TiedRecord(project, asset, tiePlan.prefabPath) is not { Package: not "" };
        // Otherwise the package forced from a replayed record wins, then the requested one, and
        // either may be null.
        project.BasePackagePath = keptEarlierFiles ? null : (onDisk ?? requested);
        project.BaseInstanceName = instance.Name;
        RecordTiedImport(project, asset, tie, plan.Imported);
        // The earlier-files notice is held only on a fresh pick, not on a replay.
        HoldBaseNotices(project, asset, keptEarlierFiles: keptEarlierFiles && pickedNow);
        return instance.HasDescriptor;
    }

    private void HoldBaseNotices(AvatarProject project, Asset asset, bool keptEarlierFiles)
    {
        var lines = new List<PostApplyNotice>();
        if (_strippedMissingScripts.TryRemove(project.Id, out var stripped) && stripped > 0)
            lines.Add(new MissingScriptsStrippedNotice(project.Id, project.Name, asset.Name, stripped));
        if (keptEarlierFiles)
            lines.Add(new EarlierBaseFilesKeptNotice(project.Id, project.Name, asset.Name));
        // Nothing is stored when there is no notice; an existing list is extended under its own
        // lock.
        if (lines.Count > 0)
            _heldBaseNotices.AddOrUpdate(project.Id, lines, (_, held) => { lock (held) held.AddRange(lines); return held; });
    }

    public void ReleaseHeldNotices(Guid projectId, bool tell)
    {
        // The held list is removed even when tell is false, which discards it without reporting.
        if (!_heldBaseNotices.TryRemove(projectId, out var held) || !tell) return;
        List<PostApplyNotice> copy;
        // A copy is taken under the lock and reported outside it, so Report never runs while the
        // list is locked.
        lock (held) copy = held.ToList();
        foreach (var notice in copy) PostApplyNotices.Report(notice);
    }

    /// <summary>The prefab or scene a base wears and the package it comes from, when the detection offers that
    /// path in more than one package; null otherwise. A picked package that offers it wins, else the first.</summary>
    private static (string prefabPath, string sole)? BaseTie(Asset asset, string prefabPath, string sceneRoot, string packagePath)
    {
        var detection = asset.Detection;
        if (detection == null) return null;
        // A scene is worn only when the detection has a main scene and the caller did not ask for
        // a prefab without a root. Example: main scene present, sceneRoot null, prefabPath "X"
        // gives "X"; a root supplied gives the main scene path.
        var prefab = !detection.HasSceneMain() || sceneRoot == null && prefabPath != null
            ? prefabPath ?? detection.MainPrefabPath : detection.MainScenePath;
        var packages = detection.PackagesFor(prefab);
        // A path offered by fewer than two packages has no tie to judge.
        if (packages.Count < 2) return null;
        // The picked package wins only if it is listed for this path, compared ordinally;
        // otherwise the first listed package is used.
        var sole = packagePath != null && packages.Contains(packagePath, StringComparer.Ordinal) ? packagePath : packages[0];
        return (prefab, sole);
    }

    /// <summary>The import decision for a base, tie included (null = no tie to judge). Without a record, or when the
    /// record already holds the wanted package, the plan resolves as asked. A replayed intent keeps the recorded
    /// package; a fresh pick of another package forces the import past the record.</summary>
    private static (ApplyPlan plan, string onDisk) PlanTiedImport(AvatarProject project, Asset asset, (string prefabPath, string sole)? tie,
        bool pickedNow, string package, Func<string, ApplyPlan> resolve)
    {
        if (tie is not ({ } wanted))
            return (resolve(package), null);
        var record = TiedRecord(project, asset, wanted.prefabPath);
        // An empty package on a completed record means nothing was imported earlier, so there is
        // nothing to judge against.
        if (record == null || (record.Package.Length == 0 && !record.Interrupted))
            return (resolve(package), null);
        if (!record.Interrupted && string.Equals(record.Package, wanted.sole, StringComparison.Ordinal))
            return (resolve(package), null);
        // On a replay, a completed record's package is reused for resolution only if the detection
        // still lists it for the path, yet it is returned as onDisk either way; an interrupted
        // record forces nothing.
        if (!pickedNow)
        {
            var forced = record.Interrupted ? null : record.Package;
            var folder = forced != null && asset.Detection?.PackagesFor(wanted.prefabPath).Contains(forced, StringComparer.Ordinal) == true;
            return (resolve(folder ? forced : package), forced);
        }
        // The GUID check covers only a fresh pick over a completed import; an interrupted record,
        // a missing choice, or a choice with the same GUIDs lets the swap through.
        if (!record.Interrupted)
        {
            var choice = asset.Detection?.PackageChoices.FirstOrDefault(c => string.Equals(c.Path, wanted.prefabPath, StringComparison.Ordinal));
            if (choice is { SameGuids: false })
                throw new WardrobeException(WardrobeError.PackageSwapUnsafe, $"'{PackageChoice.DisplayName(wanted.sole)}' gives '{wanted.prefabPath}' other Unity GUIDs than '{PackageChoice.DisplayName(record.Package)}', already in this project — set it up in a new avatar project");
        }
        // The plan carries the old record so the import runs even though the record exists.
        return (resolve(package) with { ForceImport = true, ForceRecord = record }, null);
    }

    /// <summary>
    /// The first record matching the asset id and the exact (ordinal) path.
    /// </summary>
    private static PackageImport TiedRecord(AvatarProject project, Asset asset, string path) =>
        project.PackageImports.FirstOrDefault(i => i.AssetId == asset.Id && string.Equals(i.Path, path, StringComparison.Ordinal));

    /// <summary>Records which package the tied path was imported from (empty when nothing was imported). An
    /// existing record is kept when nothing was imported, and replaced otherwise.</summary>
    private static void RecordTiedImport(AvatarProject project, Asset asset, (string prefabPath, string sole)? tie, bool imported)
    {
        if (tie is not ({ } wanted)) return;
        var record = TiedRecord(project, asset, wanted.prefabPath);
        // With nothing imported, an existing record is kept untouched; a new record with an empty
        // package is written only when none existed.
        if (!imported && record != null) return;
        if (record != null) project.PackageImports.Remove(record);
        project.PackageImports.Add(new PackageImport { AssetId = asset.Id, Path = wanted.prefabPath, Package = imported ? wanted.sole : "" });
    }

    private static WardrobeException LegacySdk2Base(string what) =>
        new(WardrobeError.LegacySdk2Base,
            $"'{what}' is a VRChat SDK2 avatar, which VRChat no longer accepts");

    /// <summary>
    /// A null path is never SDK2; matching ignores letter case.
    /// </summary>
    private static bool IsLegacySdk2Prefab(Asset asset, string prefabPath) =>
        prefabPath != null && asset.Detection?.LegacySdk2PrefabPaths.Contains(prefabPath, StringComparer.OrdinalIgnoreCase) == true;

    /// <summary>Scans the asset's packages on disk for SDK 2 prefabs and records the verdict on the stored asset
    /// (<see cref="WardrobeError.LegacySdk2Base"/>). Best-effort: a failed scan is journaled and answers false.</summary>
    private async Task<bool> TryRecognizeLegacySdk2Async(Asset asset, string prefabPath, CancellationToken cancellationToken)
    {
        // Without a scanner, a path or a detection, the answer is false without any scan.
        if (_packageScanner == null || prefabPath == null || asset.Detection is not { } detection)
            return false;
        try
        {
            return await RecognizeLegacySdk2Async(asset, detection, prefabPath, _packageScanner, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception failure)
        {
            _journal?.Record(JournalEventKind.Milestone, "LegacySdk2ScanFailed",
                new Dictionary<string, string> { ["exception"] = failure.GetType().Name });
            return false;
        }
    }

    private async Task<bool> RecognizeLegacySdk2Async(Asset asset, DetectionResult detection, string prefabPath,
        IPayloadPackageScanner scanner, CancellationToken cancellationToken)
    {
        var (_, onDisk) = PackageFilesFor(asset, detection);
        // Candidates are the main prefab, the requested one and the detection's candidates, with
        // null and empty paths dropped and duplicates removed ignoring case.
        var prefabs = new[] { detection.MainPrefabPath, prefabPath }.Concat(detection.CandidatePrefabPaths)
            .OfType<string>().Where(p => p.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        if (onDisk.Count == 0) return false;
        // The scan runs on the thread pool over the package files found on disk.
        var legacy = await Task.Run(() => scanner.LegacySdk2Prefabs(onDisk, prefabs, cancellationToken), cancellationToken).ConfigureAwait(false);
        // Only a hit on the requested prefab counts; other hits found in the same scan are then
        // not recorded.
        if (!legacy.Contains(prefabPath)) return false;
        // The verdict is merged into the repository's copy of the asset, unioned ignoring case and
        // sorted ordinally so the stored list has a stable order.
        var stored = _assets.Find(asset.Id);
        if (stored?.Detection is { } record)
        {
            record.LegacySdk2PrefabPaths = record.LegacySdk2PrefabPaths
                .Union(legacy, StringComparer.OrdinalIgnoreCase).Order(StringComparer.Ordinal).ToList();
            _assets.Upsert(stored);
        }
        _journal?.Record(JournalEventKind.Milestone, "LegacySdk2Recognized",
            new Dictionary<string, string> { ["prefabs"] = legacy.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) });
        return true;
    }

    // --- outfits ----------------------------------------------------------------------------------------------

    public Task<WornOutfit> ApplyOutfitAsync(
        Guid projectId,
        Guid assetId,
        string prefabPath = null,
        IProgress<WardrobeStage> progress = null,
        CancellationToken cancellationToken = default)
    {
        var stages = new StageTracker(progress);
        return JournalingFailuresAsync("WardrobeApplyFailed", "Outfit", stages, () =>
            ApplyOutfitCoreAsync(projectId, assetId, prefabPath, stages, cancellationToken));
    }

    private async Task<WornOutfit> ApplyOutfitCoreAsync(
        Guid projectId,
        Guid assetId,
        string prefabPath,
        StageTracker progress,
        CancellationToken cancellationToken)
    {
        using var busy = _busyTracker?.Begin();
        _legacyUpgrades.TryRemove(projectId, out _);
        var project = RequireProject(projectId);
        // The check is on the base instance name, which is set only after a base is fully worn.
        if (project.BaseInstanceName == null)
            throw new WardrobeException(WardrobeError.BaseNotApplied, "apply a base before applying outfits");
        var asset = RequireAsset(assetId);

        // a payload missing from storage is fetched back first; forced when the colourway memory names this asset
        await EnsurePayloadMaterializedAsync(asset, progress, cancellationToken,
            structuresNow: project.ColorwayAbilityMemory.Any(m => m.AssetId == assetId)).ConfigureAwait(false);
        var plan = ResolveApplyPlan(project, asset, prefabPath, packageOverride: null,
            sceneRoot: null, sceneRootSource: "picked");
        // The duplicate check runs after resolution, so a null prefab path is compared by the path
        // it resolves to, ordinally, within the same asset.
        if (project.AppliedOutfits.Any(a => a.AssetId == assetId && string.Equals(a.PrefabPath, plan.PrefabPath, StringComparison.Ordinal)))
            throw new WardrobeException(WardrobeError.AlreadyApplied, $"prefab '{plan.PrefabPath}' of asset {assetId} is already applied");

        var (entry, fitting) = await WearOutfitAsync(project, asset, plan, recordLollipops: true, progress, cancellationToken).ConfigureAwait(false);
        // The colourway is carried only after the outfit is worn, and it uses the new entry.
        await CarryColorwayAsync(project, entry, progress, cancellationToken).ConfigureAwait(false);
        Touch(project, new HistoryStep(HistoryStepKind.OutfitWorn, asset.Name));
        // The milestone name and its data come from the fitting result rather than from a fixed
        // event.
        _journal?.Record(JournalEventKind.Milestone, fitting.Milestone, fitting.Data);
        return new WornOutfit(entry, fitting.AutoLinkedHumanBone, fitting.SetupOutfit, fitting.Path);
    }
}
