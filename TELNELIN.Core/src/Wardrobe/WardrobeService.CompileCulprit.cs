using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Telemetry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TELNELIN.Core.Wardrobe;

public sealed partial class WardrobeService : IWardrobeService
{
    /// <summary>Remove the files of a still-pending import that broke
    /// compilation. The asset must be catalog-known and neither the base
    /// nor a worn outfit; roots another pending import pins are left
    /// alone.</summary>
    public async Task<WardrobeRollbackResult> RemoveCompileCulpritAsync(
        Guid projectId,
        CompileCulprit culprit,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(culprit);
        using var busy = _busyTracker?.Begin();
        var project = RequireProject(projectId);
        RequireUnityProject(project);

        var pending = _pendingImports?.Read(project.Id);
        // Every condition must hold, or nothing is deleted: the culprit is flagged removable, a
        // pending import with at least one entry exists for this very asset, the catalog still
        // knows it, and it is neither the base nor worn. An empty or missing pending import
        // refuses.
        if (!culprit.Removable
            || pending?.AssetId is not { } recordedAsset
            || pending.Entries is not { Count: > 0 }
            || culprit.AssetId != recordedAsset
            || _assets.Find(recordedAsset) is null
            || project.BaseAssetId == recordedAsset
            || project.AppliedOutfits.Any(o => o.AssetId == recordedAsset))
        {
            throw new InvalidOperationException(
                "this compile culprit is not removable");
        }
        // Entries under roots pinned by another pending import are dropped; if that leaves the
        // list empty, the rollback simply has nothing to remove.
        var pinned = ImportLedger.PinnedRoots(project.UnityProjectPath!);
        IReadOnlyList<string> entries = [
            .. pending.Entries.Where(e =>
                !pinned(TELNELIN.Core.Setup.ProjectRoots.OwningRoot(e)))];
        return await RemoveCulpritFilesAsync(
            project, recordedAsset, pending.PackagePath, entries,
            RollbackCauseCulprit, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Take a broken installed outfit off the avatar and remove its
    /// own files. Every check that can refuse runs before any file is
    /// deleted, and a refusal keeps the files. The journal carries
    /// CompileCulpritTakeOffStarted before the outfit is taken off.</summary>
    public async Task<WardrobeRollbackResult> TakeOffCompileCulpritAsync(
        Guid projectId,
        CompileCulprit culprit,
        IProgress<WardrobeStage>? progress = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(culprit);
        // The refusal checks run on a worker thread before the journalling wrapper, so a refusal
        // thrown here reaches the caller without being journalled as WardrobeRemoveFailed.
        var (assetId, own, guids) = await Task.Run(
            () => TakeOffPreconditions(projectId, culprit),
            cancellationToken).ConfigureAwait(false);
        var stages = new StageTracker(progress);
        return await JournalingFailuresAsync(
            "WardrobeRemoveFailed", "Outfit", stages,
            () => TakeOffCompileCulpritCoreAsync(
                projectId, assetId, own, guids, stages, cancellationToken))
            .ConfigureAwait(false);
    }

    /// <summary>The refusals a compile-culprit take-off decides before
    /// anything is destroyed (CompileCulpritStale / CompileCulpritInUse):
    /// the asset is still catalog-known and still applied, its own files
    /// are known, their metas are readable, and those files are not
    /// referenced anywhere else in the project nor by the applied
    /// recipe.</summary>
    private (Guid AssetId, (string Package, IReadOnlyList<string> Entries) Own, IReadOnlySet<string> Guids)
        TakeOffPreconditions(Guid projectId, CompileCulprit culprit)
    {
        var project = RequireProject(projectId);
        RequireUnityProject(project);
        if (!culprit.TakeOff || culprit.AssetId is not { } assetId
            || _assets.Find(assetId) is null
            || project.BaseAssetId == assetId
            || !project.AppliedOutfits.Any(o => o.AssetId == assetId)
            || OwnFilesOf(project, assetId) is not { } own)
        {
            throw CompileCulpritRefusal(
                WardrobeError.CompileCulpritStale, "stale");
        }
        bool readable;
        var guids = ProjectReferenceScan.GuidsOf(
            project.UnityProjectPath!, own.Entries, out readable);
        // A meta that cannot be read means the GUID set is incomplete, so the reference scan would
        // miss uses; this refuses as in-use instead of scanning.
        if (!readable)
        {
            throw CompileCulpritRefusal(
                WardrobeError.CompileCulpritInUse, "metaUnreadable");
        }
        var verdict = ProjectReferenceScan.Scan(
            project.UnityProjectPath!, own.Entries, guids, false, out _);
        if (verdict != ProjectReferenceVerdict.Clear)
        {
            throw CompileCulpritRefusal(
                WardrobeError.CompileCulpritInUse,
                verdict == ProjectReferenceVerdict.Referenced ? "referenced" : "unreadable");
        }
        // The reference scan cannot see what the applied recipe itself
        // assigns; a file the recipe still uses keeps the files.
        if (RecipeUsesFiles(project, assetId, own.Entries))
        {
            throw CompileCulpritRefusal(
                WardrobeError.CompileCulpritInUse, "recipe");
        }
        return (assetId, own, guids);
    }

    private async Task<WardrobeRollbackResult> TakeOffCompileCulpritCoreAsync(
        Guid projectId,
        Guid assetId,
        (string Package, IReadOnlyList<string> Entries) own,
        IReadOnlySet<string> guids,
        StageTracker progress,
        CancellationToken cancellationToken)
    {
        using var busy = _busyTracker?.Begin();
        var project = RequireProject(projectId);
        // Roots are deduplicated case-insensitively, since several entries usually share one
        // owning root and paths are compared without case.
        IReadOnlyCollection<string> ownRoots = [
            .. own.Entries.Select(TELNELIN.Core.Setup.ProjectRoots.OwningRoot)
                .Distinct(StringComparer.OrdinalIgnoreCase)];
        await EnsureEditorAsync(
            project, progress, cancellationToken, ownRoots).ConfigureAwait(false);
        await EnsureSceneMatchesRecipeAsync(
            project, progress, cancellationToken).ConfigureAwait(false);
        // Every worn piece must resolve to exactly one instance in the
        // scene: a missing or ambiguous instance refuses the take-off and
        // keeps the files.
        foreach (var entry in project.AppliedOutfits
                     .Where(o => o.AssetId == assetId).ToList())
        {
            var query = await _bridge.QueryObjectByNameAsync(
                entry.InstanceName, project.BaseInstanceName,
                cancellationToken).ConfigureAwait(false);
            BridgeObjectMatch? match;
            try
            {
                match = ResolveSingleInstance(
                    query, entry, project.BaseInstanceName);
            }
            catch (WardrobeException e)
                when (e.Error == WardrobeError.SceneAmbiguous)
            {
                throw CompileCulpritRefusal(
                    WardrobeError.CompileCulpritNotInScene, "ambiguous");
            }
            if (match is null)
            {
                throw CompileCulpritRefusal(
                    WardrobeError.CompileCulpritNotInScene, "notFound");
            }
        }
        _journal?.Record(JournalEventKind.Action, "CompileCulpritTakeOffStarted", new Dictionary<string, string>
        {
            ["pieces"] = project.AppliedOutfits.Count(o => o.AssetId == assetId)
                .ToString(CultureInfo.InvariantCulture),
        });
        // A worn piece whose instance was already gone when taken off refuses here, after the
        // outfit is off but before any delete, so the files are kept.
        if ((await RemoveOutfitCoreAsync(
                projectId, assetId, progress, cancellationToken, ownRoots)
                .ConfigureAwait(false)).Any(t => t.Target is null))
        {
            throw CompileCulpritRefusal(
                WardrobeError.CompileCulpritFilesKept, "instanceGone");
        }
        // The project is read again because taking the outfit off changed its applied outfits and
        // recipe.
        project = RequireProject(projectId);
        // Re-scan once the outfit is off: nothing has been deleted yet, so
        // a refusal here keeps the files.
        var verdict = ProjectReferenceScan.Scan(
            project.UnityProjectPath!, own.Entries, guids, true, out _);
        if (verdict != ProjectReferenceVerdict.Clear)
        {
            throw CompileCulpritRefusal(
                WardrobeError.CompileCulpritFilesKept,
                verdict == ProjectReferenceVerdict.Referenced ? "sceneReferenced" : "sceneUnreadable");
        }
        // Roots another pending import pins are left alone; the removal is
        // recorded as unfinished before any file is deleted.
        var pinned = ImportLedger.PinnedRoots(
            project.UnityProjectPath!);
        // Pinned roots are filtered again here because another import may have pinned a root since
        // the pre-checks ran.
        own = (
            own.Package,
            [.. own.Entries.Where(e =>
                !pinned(TELNELIN.Core.Setup.ProjectRoots.OwningRoot(e)))]);
        // Written before any file is deleted, so a crash mid-delete still leaves a record; false
        // means nothing was written, either because there is no pending store or because another
        // item or package owns the entry.
        var recorded = RecordUnfinishedRemoval(
            project, assetId, own.Package, own.Entries);
        progress.Report(WardrobeStage.RollingBackImport);
        var result = await RemoveCulpritFilesAsync(
            project, assetId, own.Package, own.Entries,
            RollbackCauseCulpritTakeOff, cancellationToken)
            .ConfigureAwait(false);
        // Roots whose delete failed keep an unfinished-removal record, so
        // a later cycle still finds them.
        if (result.FailedRoots.Count > 0 && recorded)
        {
            var failed = result.FailedRoots.ToHashSet(StringComparer.OrdinalIgnoreCase);
            RecordUnfinishedRemoval(
                project, assetId, own.Package,
                [.. own.Entries.Where(e =>
                    failed.Contains(TELNELIN.Core.Setup.ProjectRoots.OwningRoot(e)))]);
        }
        return result;
    }

    /// Every culprit refusal is journalled as an action with its error and
    /// reason before it is thrown.
    private WardrobeException CompileCulpritRefusal(
        WardrobeError error, string reason)
    {
        // The refusal is journalled when it is built, so each thrown culprit refusal has exactly
        // one CompileCulpritRefused entry.
        _journal?.Record(JournalEventKind.Action, "CompileCulpritRefused", new Dictionary<string, string>
        {
            ["error"] = error.ToString(),
            ["reason"] = reason,
        });
        return new WardrobeException(
            error, $"the compile culprit is not taken off: {reason}");
    }

    /// <summary>Whether this failure is a compile-culprit refusal.</summary>
    private static bool IsCompileCulpritRefusal(Exception exception) =>
        exception is WardrobeException
        {
            Error: WardrobeError.CompileCulpritInUse
                or WardrobeError.CompileCulpritStale
                or WardrobeError.CompileCulpritNotInScene
                or WardrobeError.CompileCulpritFilesKept,
        };

    /// <summary>Whether the applied recipe's material customizations for
    /// this asset still name any of the asset's own files; such a file
    /// stays in place.</summary>
    private static bool RecipeUsesFiles(
        AvatarProject project, Guid assetId, IReadOnlyList<string> entries)
    {
        // Backslashes become forward slashes and case is ignored, so an entry like Assets\A\b.mat
        // matches a recipe naming assets/a/b.mat.
        var files = entries
            .Select(e => e.Replace('\\', '/'))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // These scene paths are computed but the result below depends only on material and
        // material-group customizations for this asset.
        var instances = project.AppliedOutfits
            .Where(o => o.AssetId == assetId)
            .Select(o => o.ScenePath())
            .Where(p => p.Length > 0).ToList();
        return project.MaterialCustomizations.Any(m =>
                m.MaterialAssetId == assetId
                    && RecipeExport.MentionsOrNamesFile(
                        RecipeExport.MaterialFiles(m), files))
            || project.MaterialGroupCustomizations.Any(m =>
                m.MaterialAssetId == assetId
                    && RecipeExport.MentionsOrNamesFile(
                        RecipeExport.MaterialFiles(m), files));
    }

    /// <summary>Record a removal as a pending import for this asset, so an
    /// interrupted delete is found again. A pending entry that belongs to
    /// another item or package is kept and nothing is written.</summary>
    private bool RecordUnfinishedRemoval(
        AvatarProject project, Guid assetId, string packagePath, IReadOnlyList<string> entries)
    {
        if (_pendingImports is null) return false;
        var existing = _pendingImports.Read(project.Id);
        if (existing is not null
            && (existing.AssetId != assetId
                || !string.Equals(existing.PackagePath, packagePath, StringComparison.OrdinalIgnoreCase)))
        {
            _journal?.Record(JournalEventKind.Action, "PendingImportKept", new Dictionary<string, string>
            {
                ["why"] = "otherItem",
            });
            return false;
        }
        _pendingImports.Write(new PendingImport(
            project.Id, packagePath, entries, _time.GetUtcNow(), assetId));
        return true;
    }

    /// <summary>The asset's own files and their package: the pending
    /// import's entries when it belongs to this asset, otherwise the import
    /// ledger's record. Pinned roots are left out; null when nothing
    /// remains.</summary>
    private (string Package, IReadOnlyList<string> Entries)? OwnFilesOf(
        AvatarProject project, Guid assetId)
    {
        if (project.UnityProjectPath is not { } projectPath) return null;
        var pinned = ImportLedger.PinnedRoots(projectPath);
        var pending = _pendingImports?.Read(project.Id);
        if (pending?.AssetId is { } pendingAsset
            && pending.Entries is { Count: > 0 }
            && pendingAsset == assetId)
        {
            IReadOnlyList<string> entries = [
                .. pending.Entries.Where(e =>
                    !pinned(TELNELIN.Core.Setup.ProjectRoots.OwningRoot(e)))];
            if (entries.Count == 0) return null;
            return (pending.PackagePath, entries);
        }
        var records = ImportLedger.Read(projectPath);
        if (records is null) return null;
        var files = ImportLedger.OwnFiles(records, assetId, pinned);
        if (files is not { Count: > 0 }) return null;
        // The package comes from the first ledger record for this asset; OwnFiles returned
        // entries, so such a record is expected to exist.
        return (records.First(r => r.AssetId == assetId).PackagePath, files);
    }

    /// <summary>Roll the files back and clear the pending import once every
    /// root was removed.</summary>
    private async Task<WardrobeRollbackResult> RemoveCulpritFilesAsync(
        AvatarProject project,
        Guid assetId,
        string packagePath,
        IReadOnlyList<string> entries,
        string cause,
        CancellationToken cancellationToken)
    {
        var editorAlive = _editorHost.IsTrackedEditorAlive(project.UnityProjectPath!);
        // The rollback is told whether the tracked editor is alive for this project, read just
        // before the delete starts.
        var result = await RollbackImportAsync(
            project.UnityProjectPath!, entries, cause, cancellationToken, editorAlive)
            .ConfigureAwait(false);
        // The pending import is cleared only when every root was removed; a single failed root
        // leaves it in place so the removal can be found and resumed.
        if (result.FailedRoots.Count == 0)
            _pendingImports?.Clear(project.Id, packagePath);
        return result;
    }

    /// <summary>Save the active scene, reporting the SavingScene
    /// stage.</summary>
    private async Task SaveSceneAsync(
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken)
    {
        progress?.Report(WardrobeStage.SavingScene);
        if (!(await _bridge.SaveSceneAsync(cancellationToken).ConfigureAwait(false)).Saved)
            throw new BridgeException(BridgeErrorCode.CommandFailed, "the editor did not save the scene", method: "saveScene");
    }

    /// <summary>The recipe names the base instance; the active scene must
    /// contain it. When it does not and the workspace scene is not active,
    /// the workspace scene is opened once and checked again; otherwise this
    /// refuses with a reason tied to the active scene class.</summary>
    private async Task EnsureSceneMatchesRecipeAsync(
        AvatarProject project,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken)
    {
        // A project with no base instance name skips the scene check entirely.
        if (project.BaseInstanceName is null) return;
        progress?.Report(WardrobeStage.Verifying);
        var roots = await _bridge.ListSceneRootsAsync(cancellationToken)
            .ConfigureAwait(false);
        if (roots.Roots.Contains(
            project.BaseInstanceName, StringComparer.Ordinal)) return;
        // Open the workspace scene once and look again; the outcome is
        // journalled either way.
        var sceneClass = roots.ActiveScene;
        // When the active scene is already the workspace scene, reopening it cannot help, so the
        // refusal follows directly.
        if (sceneClass != "telnelinScene")
        {
            var step = await WorkspaceScene.EnsureActiveAsync(
                _bridge, cancellationToken).ConfigureAwait(false);
            sceneClass = step.SceneClass ?? sceneClass;
            var found = false;
            if (step.Outcome == WorkspaceSceneOutcome.Opened)
            {
                roots = await _bridge.ListSceneRootsAsync(cancellationToken)
                    .ConfigureAwait(false);
                found = roots.Roots.Contains(
                    project.BaseInstanceName, StringComparer.Ordinal);
                // After a successful open, an unreported active scene is treated as the workspace
                // scene, so the miss reason names that class.
                sceneClass = roots.ActiveScene ?? "telnelinScene";
            }
            _journal?.Record(JournalEventKind.Milestone, "SceneCheckReopened",
                step.AddTo(new Dictionary<string, string>
                {
                    ["found"] = found ? "true" : "false",
                }));
            if (found) return;
        }
        var why = SceneMissReason.For(sceneClass);
        throw new WardrobeException(
            WardrobeError.SceneOutOfSync,
            $"the recipe says base '{project.BaseInstanceName}' is applied but the active " +
            $"scene does not contain it ({why ?? "active scene unknown"})")
        {
            Reason = why,
        };
    }

    /// <summary>Instantiate the plan's prefab. A NotFound that a refresh may
    /// heal gets one refresh, a restore of the asset's own missing files
    /// when the prefab itself is missing, and a second try; when no restore
    /// ran yet, one more own-file restore may fund a last try. Legacy
    /// materials are upgraded afterwards when the plan asks for it.</summary>
    private async Task<TELNELIN.Core.Bridge.BridgeInstantiatedPrefab> InstantiatePlanAsync(
        AvatarProject project,
        ApplyPlan plan,
        string? parentName,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken)
    {
        progress?.Report(WardrobeStage.Instantiating);
        BridgeInstantiatedPrefab instance;
        try
        {
            instance = await _bridge.InstantiatePrefabAsync(
                plan.PrefabPath, parentName, cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException first)
            when (first.Code == BridgeErrorCode.NotFound
                  && InstantiateRefusals.RefreshMayHeal(InstantiateRefusals.From(first)))
        {
            var refreshWaited = await _bridge.RefreshAssetsAndWaitAsync(
                cancellationToken).ConfigureAwait(false);
            _journal?.Record(JournalEventKind.Action, "InstantiateHealing", JournalError.WithReason(new Dictionary<string, string>
            {
                ["refreshWaited"] = refreshWaited ? "true" : "false",
            }, first));
            // A missing prefab gets the isolated own-file restore exactly
            // once, before the plan is made instantiable again.
            var trigger = InstantiateRefusals.From(first);
            // restoreTried blocks the second own-file restore below, so a missing prefab is
            // restored at most once across both attempts.
            var restoreTried = trigger == InstantiateRefusal.PrefabMissing;
            if (restoreTried)
                _ = await RestoreOwnMissingFilesAsync(
                    project, plan, first, progress, cancellationToken)
                    .ConfigureAwait(false);
            // The plan is rebuilt after the refresh and restore because the prefab path it named
            // may have changed or only now resolve.
            plan = await EnsureInstantiableAsync(
                project, plan, progress, cancellationToken).ConfigureAwait(false);
            progress?.Report(WardrobeStage.Instantiating);
            try
            {
                instance = await _bridge.InstantiatePrefabAsync(
                    plan.PrefabPath, parentName, cancellationToken).ConfigureAwait(false);
            }
            catch (BridgeException again)
                when (!restoreTried
                      && again.Code == BridgeErrorCode.NotFound
                      && InstantiateRefusals.OwnFilesMayHeal(InstantiateRefusals.From(again)))
            {
                // Only when the own-file restore funded files is the
                // instantiation tried once more; otherwise the second
                // refusal is final.
                if (!await RestoreOwnMissingFilesAsync(
                        project, plan, again, progress, cancellationToken)
                        .ConfigureAwait(false))
                    throw;
                progress?.Report(WardrobeStage.Instantiating);
                instance = await _bridge.InstantiatePrefabAsync(
                    plan.PrefabPath, parentName, cancellationToken).ConfigureAwait(false);
            }
        }
        if (plan.MayNeedPoiyomiUpgrade)
        {
            progress?.Report(WardrobeStage.UpdatingMaterials);
            await UpgradeLegacyMaterialsAsync(
                project, parentName ?? instance.Name, parentName is null ? string.Empty : instance.Name, cancellationToken)
                .ConfigureAwait(false);
        }
        return instance;
    }

    /// <summary>The isolated own-file repair: the cached package is
    /// stripped, the asset's own missing files are planned from it
    /// (OwnFileRestore), a copy holding only those entries is imported
    /// through the guarded import and settled. True only when files were
    /// actually funded; a false return keeps the refusal final, so the
    /// branch can never loop.</summary>
    private async Task<bool> RestoreOwnMissingFilesAsync(
        AvatarProject project,
        ApplyPlan plan,
        BridgeException refusal,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken)
    {
        var trigger = refusal.Reason;
        var projectPath = project.UnityProjectPath!;
        OwnFileRestorePlan? repair = null;
        string? copy = null;
        string token;
        if (plan.PackageAbsolutePath is not { } packagePath
            || !File.Exists(packagePath))
            token = "packageMissing";
        else
        {
            // Any package read trouble is the same asset fact — the
            // instantiated paths are GUIDs, which only a readable package
            // can map back to own-tree files.
            try
            {
                var strippedPath = UnityPackageStripper.Strip(
                    packagePath, plan.StripRoots, StrippedPackageCacheDirectory);
                repair = OwnFileRestore.Plan(
                    projectPath, strippedPath, plan.PrefabPath);
                if (repair.Outcome == OwnFileRestoreOutcome.Restore)
                    copy = UnityPackageStripper.KeepOnlyEntries(
                        strippedPath,
                        [.. repair.Entries.Select(e => e.AssetGuid)],
                        StrippedPackageCacheDirectory);
            }
            catch (IOException)
            {
                repair = null;
            }
            catch (InvalidDataException)
            {
                repair = null;
            }
            catch (UnauthorizedAccessException)
            {
                repair = null;
            }
            token = repair?.Token ?? "packageUnreadable";
        }
        // A missing plan, non-ready outcome, missing landing or missing copy all skip the restore;
        // conflicts are journalled when the plan counted any.
        if (repair is null
            || repair.Outcome != OwnFileRestoreOutcome.Restore
            || repair.Landing is null
            || copy is null)
        {
            var skipped = new Dictionary<string, string>
            {
                ["trigger"] = trigger,
                ["why"] = token,
            };
            if (repair is not null && repair.Conflicts > 0)
                skipped["conflicts"] = repair.Conflicts.ToString(
                    CultureInfo.InvariantCulture);
            _journal?.Record(JournalEventKind.Action,
                "OwnFilesRestoreSkipped", skipped);
            return false;
        }
        _journal?.Record(JournalEventKind.Milestone, "OwnFilesRestored",
            new Dictionary<string, string>
            {
                ["trigger"] = trigger,
                ["files"] = repair.Files.ToString(CultureInfo.InvariantCulture),
                ["folders"] = repair.Folders.ToString(CultureInfo.InvariantCulture),
                ["metasKept"] = repair.MetasKept.ToString(CultureInfo.InvariantCulture),
            });
        var package = plan.PackageAbsolutePath!;
        progress?.Report(WardrobeStage.ImportingPackage);
        var outcome = await ImportCopyAsync(
            project, package, copy,
            ImportGuarding.For(repair.Landing), cancellationToken).ConfigureAwait(false);
        // An import that produced no path counts as no files funded, so the caller's refusal stays
        // final.
        if (outcome.ImportedPath is null) return false;
        await SettleImportAsync(
            project, package, outcome, repair.Landing,
            progress, cancellationToken, rollBack: true)
            .ConfigureAwait(false);
        // Both cached copies are dropped once the import has settled, so
        // repairs do not pile up packages.
        DropSettledCopy(project, outcome.GuardedCopy, package);
        DropSettledCopy(project, copy, package);
        return true;
    }
}
