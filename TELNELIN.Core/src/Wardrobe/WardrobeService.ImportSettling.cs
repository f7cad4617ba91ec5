/*
 * Brings Unity packages into an avatar project and settles the result. Companions are imported
 * first, then the plan's package, each as a stripped or guarded copy. The code then judges the
 * import's verdict, waits for its landing asset, rolls back what the import created when it failed
 * or its landing never appeared, and deletes the cache copy once settled. The same part turns
 * bridge refusals to promote an avatar in a scene into wardrobe errors, upgrades legacy materials
 * with a per-project tally, and builds the errors for occupied, unknown or unreadable import
 * targets. Footprints recorded per project tie an import to the roots it created; rollbacks read
 * them first and then forget them.
 */
using System.Globalization;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Wardrobe;

public sealed partial class WardrobeService : IWardrobeService
{
    /// <summary>
    /// Asks the bridge to upgrade legacy materials under the path. This step is best-effort: a
    /// bridge failure is journaled and the method returns without throwing, so the caller's apply
    /// goes on.
    /// </summary>
    private async Task UpgradeLegacyMaterialsAsync(AvatarProject project, string avatarRoot, string path, CancellationToken cancellationToken)
    {
        BridgeLegacyMaterialUpgrade result;
        try
        {
            // The result carries four counts: Found, Upgraded, Failed and Unlocked.
            result = await _bridge.UpgradeLegacyMaterialsAsync(avatarRoot, path, cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException e)
        {
            // Without an answer from the bridge there is nothing to upgrade.
            _journal?.Record(JournalEventKind.Action, "LegacyMaterialsUpgradeSkipped",
                new Dictionary<string, string> { ["reason"] = e.Reason ?? e.JournalCode });
            // The journal reason falls back to the exception's JournalCode when the bridge gave no
            // reason.
            return;
        }

        if (result.Found == 0)
        {
            // No legacy material - the common case after the first apply.
            return;
        }

        // Reached only when Found is above zero, so a run that found nothing leaves no milestone
        // in the journal.
        _journal?.Record(JournalEventKind.Milestone, "LegacyMaterialsUpgraded",
            new Dictionary<string, string>
            {
                ["upgraded"] = result.Upgraded.ToString(CultureInfo.InvariantCulture),
                ["failed"] = result.Failed.ToString(CultureInfo.InvariantCulture),
                ["unlocked"] = result.Unlocked.ToString(CultureInfo.InvariantCulture),
            });

        // Remembered only when it changed something.
        if (result.Upgraded > 0)
        {
            // Keeps a running sum per project. A first upgrade of 3 stores 3, and a later one of 2
            // makes it 5.
            _legacyUpgrades.AddOrUpdate(project.Id, result.Upgraded, (_, sum) => sum + result.Upgraded);
        }
    }

    /// <summary>
    /// Turns the bridge's refusal to promote the avatar in the scene into the wardrobe's error,
    /// first rolling back the import when the refusal is about its content.
    /// </summary>
    private async Task<WardrobeException?> ScenePromotionFailureAsync(
        AvatarProject project,
        SceneSource scene,
        string? importedCopy,
        BridgeException refusal,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken,
        bool retried = false)
    {
        // Callers pass only refusals whose Reason is recognised by FromReason, since the value is
        // read without a null check.
        var kind = ScenePromotionRefusals.FromReason(refusal.Reason)!.Value;

        // A refusal about the content takes back the import that brought it in.
        WardrobeRollbackResult? rollback = null;
        // A rollback needs three things: a refusal about the content, a copy imported in this run,
        // and a Unity project path. Without all three, nothing on disk is touched.
        if (ScenePromotionRefusals.IsContent(kind) && importedCopy is not null
            && project.UnityProjectPath is { } unityPath)
        {
            progress?.Report(WardrobeStage.RollingBackImport);
            // The footprint splits the imported copy's roots into those the import created, which
            // are rolled back, and those it kept, which are passed along so they are left in
            // place.
            var footprint = FootprintOf(project, importedCopy);
            rollback = await RollbackImportAsync(
                    unityPath, footprint.Created, RollbackCausePromotion, cancellationToken,
                    recheck: true, kept: footprint.Kept)
                .ConfigureAwait(false);
            // Clears the project's recorded footprints once they have been used for this rollback.
            ForgetFootprints(project);
        }

        // The message states how many roots were removed, or that no rollback took place.
        var rollbackText = rollback is null
            ? "nothing rolled back"
            : $"rolled back {rollback.RemovedRoots.Count} root(s)";
        // The exception keeps the refusal as its inner exception and carries the refusal kind, the
        // rollback result and the scene facts. The bridge root count is null in those facts here.
        return new WardrobeException(
            WardrobeError.ScenePromotionFailed,
            $"promoting the avatar in '{scene.ScenePath}' was refused ({refusal.Reason}), {rollbackText}: {refusal.Message}",
            refusal)
        {
            PromotionRefusal = kind,
            Rollback = rollback,
            SceneFacts = FactsOf(scene, bridgeRoots: null, retried),
        };
    }

    /// <summary>The scene's structural facts, assembled at every place a promotion is judged.</summary>
    private static ScenePromotionFacts FactsOf(SceneSource scene, int? bridgeRoots, bool retried)
        => new(
            scene.RootSource,
            scene.DetectionRoots,
            bridgeRoots,
            SceneRootPaths.QuotedInYaml(scene.Root),
            retried);

    /// <summary>
    /// Whether the bridge promoted the root the detection found.
    ///
    /// <para>The key is compared after <see cref="SceneRootPaths.Decoded"/>; without a root path
    /// from the bridge only the root's name is compared.</para>
    /// </summary>
    private static bool IsDetectionRoot(BridgePromoteSceneAvatarResult promoted, string detected)
    {
        // The detected key is decoded before any comparison, and both comparisons are ordinal, so
        // case differences count as a different root.
        var decoded = SceneRootPaths.Decoded(detected);
        return promoted.RootPath is null
            ? string.Equals(promoted.Root, SceneRootPaths.NameOf(decoded), StringComparison.Ordinal)
            : string.Equals(promoted.RootPath, decoded, StringComparison.Ordinal);
    }

    /// <summary>
    /// Removes the prefab file a promotion wrote, unless it replaced an existing one, and refreshes
    /// the assets when something was removed.
    ///
    /// <para>Best-effort: a failure is journaled and nothing is thrown.</para>
    /// </summary>
    private async Task RemovePromotedAsync(
        AvatarProject project,
        BridgePromoteSceneAvatarResult promoted,
        CancellationToken cancellationToken)
    {
        // A prefab that replaced an existing one is kept, because deleting it would remove an
        // asset that was there before the promotion. Nothing happens without a written path or a
        // Unity project path.
        if (promoted.Replaced || promoted.PrefabPath is not { } written
            || project.UnityProjectPath is not { } unityPath)
        {
            return;
        }

        try
        {
            // RemoveEntries returns the entries it actually deleted. The asset refresh is asked
            // for only when that list is not empty.
            var deleted = ProjectRootRemoval.RemoveEntries(unityPath, [written]);
            if (deleted.Count > 0)
            {
                await _bridge.RefreshAssetsAsync(cancellationToken).ConfigureAwait(false);
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException
             or ArgumentException or BridgeException)
        {
            // Only IO, access, argument and bridge failures are caught; any other exception still
            // propagates. Bridge failures are journaled by JournalCode, and others by their type
            // name.
            _journal?.Record(JournalEventKind.Error, "ScenePromotionRemoveFailed",
                new Dictionary<string, string> { ["error"] = e is BridgeException b ? b.JournalCode : e.GetType().Name });
        }
    }

    /// <summary>
    /// Imports the plan's package unless its landing asset is already there (then only missing
    /// embedded packages are restored). Companions are imported first.
    /// </summary>
    /// <returns>The path Unity imported, or null when nothing was imported.</returns>
    private async Task<string?> EnsurePackageImportedAsync(
        AvatarProject project,
        ApplyPlan plan,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken)
    {
        // Companions are imported in list order, before the main package, and any of them can
        // throw and stop the apply.
        foreach (var companion in plan.Companions)
        {
            await EnsureCompanionImportedAsync(project, companion, progress, cancellationToken)
                .ConfigureAwait(false);
        }

        // A forced import skips the probe. Otherwise an existing landing asset means only missing
        // embedded packages are brought back, and null signals that no new import happened.
        if (!plan.ForceImport
            && await ProbeAssetExistsAsync(plan.LandingAssetPath, cancellationToken).ConfigureAwait(false))
        {
            await RestoreMissingEmbeddedRootsAsync(
                    project, plan.PackageAbsolutePath, plan.EmbeddedPackages, progress, cancellationToken)
                .ConfigureAwait(false);
            return null;
        }

        // Both a null package path and an absent file end the apply here, before anything is
        // imported.
        if (plan.PackageAbsolutePath is null || !File.Exists(plan.PackageAbsolutePath))
        {
            throw new WardrobeException(
                WardrobeError.AssetFilesMissing,
                $"package for '{plan.LandingAssetPath}' is missing on disk ({plan.PackageAbsolutePath ?? "no package known"}) — re-import the asset");
        }

        progress?.Report(WardrobeStage.ImportingPackage);
        // A forced import is guarded explicitly; any other import is guarded by its landing asset
        // path.
        var outcome = await ImportStrippedAsync(
                project, plan.PackageAbsolutePath, plan.StripRoots, plan.EmbeddedPackages,
                guard: plan.ForceImport
                    ? ImportGuarding.Explicit
                    : ImportGuarding.For(plan.LandingAssetPath),
                cancellationToken)
            .ConfigureAwait(false);
        var importPath = outcome.ImportedPath;
        // A null imported path means the import step brought nothing in, so there is nothing to
        // settle.
        if (importPath is null)
        {
            return null;
        }

        // Forced imports are settled with rollBack off, so a failed forced import is not rolled
        // back.
        await SettleImportAsync(project, plan.PackageAbsolutePath, outcome, plan.LandingAssetPath, progress, cancellationToken, rollBack: !plan.ForceImport).ConfigureAwait(false);

        // Settling has either thrown already or succeeded, so the guarded cache copy is no longer
        // needed.
        DropSettledCopy(project, outcome.GuardedCopy, plan.PackageAbsolutePath);

        // Settled: the pending record of a forced import is no longer needed.
        if (plan.ForceImport)
        {
            // This runs after settling, so a forced import that threw keeps its pending record.
            _pendingImports?.Clear(project.Id, plan.PackageAbsolutePath);
        }

        return importPath;
    }

    /// <summary>
    /// Imports one companion package unless its probe asset already exists. It mirrors the main
    /// package's path: restore, then check the file, then strip, import and settle.
    /// </summary>
    private async Task EnsureCompanionImportedAsync(
        AvatarProject project,
        CompanionImport companion,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken)
    {
        // A companion with no probe path is never treated as present and is always imported.
        if (companion.ProbeAssetPath is not null
            && await ProbeAssetExistsAsync(companion.ProbeAssetPath, cancellationToken).ConfigureAwait(false))
        {
            await RestoreMissingEmbeddedRootsAsync(project, companion.AbsolutePath, companion.EmbeddedPackages, progress, cancellationToken)
                .ConfigureAwait(false);
            return;
        }

        // Unlike the main package, the absolute path is assumed non-null and only its existence is
        // checked.
        if (!File.Exists(companion.AbsolutePath))
        {
            throw new WardrobeException(
                WardrobeError.AssetFilesMissing,
                $"companion material package '{companion.RelativePath}' is missing on disk "
                + $"({companion.AbsolutePath}) — re-import the asset");
        }

        progress?.Report(WardrobeStage.ImportingPackage);
        // The guard is built from the probe path, which may be null here.
        var outcome = await ImportStrippedAsync(
                project, companion.AbsolutePath, companion.StripRoots, companion.EmbeddedPackages,
                guard: ImportGuarding.For(companion.ProbeAssetPath), cancellationToken)
            .ConfigureAwait(false);
        if (outcome.ImportedPath is null)
        {
            return;
        }

        // With a null probe path the landing is null, so settling only judges the verdict and does
        // not wait for an asset.
        await SettleImportAsync(project, companion.AbsolutePath, outcome, companion.ProbeAssetPath, progress, cancellationToken).ConfigureAwait(false);

        // Without a probe target the copy is not dropped here.
        if (companion.ProbeAssetPath is not null)
        {
            DropSettledCopy(project, outcome.GuardedCopy, companion.AbsolutePath);
        }
    }

    private async Task RestoreMissingEmbeddedRootsAsync(
        AvatarProject project,
        string? packagePath,
        IReadOnlyList<EmbeddedPackageDecision> embedded,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken)
    {
        // Only kept packages count as missing; stripped packages are expected to be absent.
        var missing = MissingKeptRoots(project, embedded);
        if (missing.Count == 0)
        {
            return;
        }

        // Each missing decision yields the project root path its package should occupy.
        var roots = missing.Select(d => d.Package.RootPath()).ToList();
        // A missing root can only be restored from the package that carried it, so an absent
        // package is an error that names every missing root.
        if (packagePath is null || !File.Exists(packagePath))
        {
            throw new WardrobeException(
                WardrobeError.AssetFilesMissing,
                string.Join(", ", roots) + " is missing from the project and the package "
                + "carrying it is missing on disk (" + (packagePath ?? "no package known") + ") — re-import the asset");
        }

        // Builds a cache copy of the package that holds only the missing roots.
        var restored = UnityPackageStripper.KeepOnly(packagePath, roots, StrippedPackageCacheDirectory);

        // The landing waited for is any path under one of the restored roots.
        var restoredPaths = UnityPackageStripper.ReadProjectPaths(restored);
        // A path counts only when it lies under a root followed by a slash. With root R, the path
        // R/a matches, but a sibling folder whose name merely starts with R does not. If the copy
        // holds no such path, the package no longer carries the roots.
        var landing =
            restoredPaths.FirstOrDefault(p => roots.Any(r => p.StartsWith(r + "/", StringComparison.OrdinalIgnoreCase)))
            ?? throw new WardrobeException(
                WardrobeError.AssetFilesMissing,
                $"'{Path.GetFileName(packagePath)}' no longer carries {string.Join(", ", roots)} "
                + "— re-import the asset");

        // Each restored package gets its own milestone, written before the import starts.
        foreach (var decision in missing)
        {
            _journal?.Record(JournalEventKind.Milestone, "EmbeddedPackageRestored",
                new Dictionary<string, string> { ["id"] = decision.Package.Id });
        }

        progress?.Report(WardrobeStage.ImportingPackage);
        // The restored copy is imported as is, without a second strip pass.
        var outcome = await ImportCopyAsync(
                project, packagePath, restored,
                guard: ImportGuarding.For(landing), cancellationToken)
            .ConfigureAwait(false);
        if (outcome.ImportedPath is null)
        {
            return;
        }

        // Here landing on disk means every missing root now has its folder under Packages,
        // re-checked against the same decisions.
        await SettleImportAsync(project, packagePath, outcome, landing, progress, cancellationToken,
                landedOnDisk: () => MissingKeptRoots(project, missing).Count == 0)
            .ConfigureAwait(false);

        // After a successful settle, the restored cache copy is dropped like any other copy.
        DropSettledCopy(project, outcome.GuardedCopy, packagePath);
    }

    /// <summary>
    /// Which of the kept embedded packages have no folder under the project's <c>Packages/</c>.
    /// </summary>
    private static List<EmbeddedPackageDecision> MissingKeptRoots(
        AvatarProject project,
        IEnumerable<EmbeddedPackageDecision> embedded)
        => project.UnityProjectPath is { } projectPath
            ? embedded.Where(d => !d.Stripped
                && !Directory.Exists(Path.Combine(projectPath, "Packages", d.Package.Id))).ToList()
            : new List<EmbeddedPackageDecision>();

    /// <summary>
    /// Strips the given roots into a cache copy, journals each stripped embedded package, then
    /// hands the copy to ImportCopyAsync.
    /// </summary>
    private async Task<ImportOutcome> ImportStrippedAsync(
        AvatarProject project,
        string packagePath,
        IReadOnlyList<string> stripRoots,
        IReadOnlyList<EmbeddedPackageDecision> embedded,
        ImportGuarding guard,
        CancellationToken cancellationToken)
    {
        // Strip returns the path that is actually imported, which may differ from the original
        // package path.
        var importPath = UnityPackageStripper.Strip(packagePath, stripRoots, StrippedPackageCacheDirectory);
        foreach (var decision in embedded.Where(d => d.Stripped))
        {
            _journal?.Record(JournalEventKind.Milestone, "EmbeddedPackageStripped",
                new Dictionary<string, string>
                {
                    ["id"] = decision.Package.Id,
                    ["reason"] = decision.Outcome.ToString(),
                    ["unresolved"] = decision.UnresolvedGuids.Count.ToString(CultureInfo.InvariantCulture),
                });
        }

        // The original package path is passed alongside the stripped copy.
        return await ImportCopyAsync(project, packagePath, importPath, guard, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Judges an import's outcome and either returns or throws with a rollback attached. Failed and
    /// cancelled verdicts always throw. Other verdicts wait for the landing when one is given, then
    /// deal with any compile failure.
    /// </summary>
    private async Task SettleImportAsync(
        AvatarProject project,
        string packagePath,
        ImportOutcome outcome,
        string? landing,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken,
        bool rollBack = true,
        Func<bool>? landedOnDisk = null)
    {
        // The imported path may be null, and rollback then finds an empty footprint.
        var imported = outcome.ImportedPath;
        var compile = outcome.Compile;

        // A landing inside an embedded package is checked on disk.
        landedOnDisk ??= LandedOnDisk(project, landing);

        // Failed and Cancelled share one branch; every other verdict goes to default.
        switch (outcome.Verdict)
        {
            case ImportVerdict.Failed:
            case ImportVerdict.Cancelled:
                // Runs before the landing check and before the rollback.
                await FailBrokenImportAsync(project, compile, progress, cancellationToken, rollBack).ConfigureAwait(false);

                // Whether the landing arrived is read before the rollback, so the journal records
                // whether the failed import had placed it. The on-disk check is tried first, then
                // the bridge probe.
                var landed = landing is not null && ((landedOnDisk?.Invoke() ?? false)
                    || await ProbeAssetExistsAsync(landing, cancellationToken).ConfigureAwait(false));

                // The rollback cause separates a cancelled import from a failed one.
                var cause = outcome.Verdict == ImportVerdict.Cancelled
                    ? RollbackCauseImportCancelled : RollbackCauseImportFailed;
                var rollback = await RollBackUnusableImportAsync(
                    project, imported, cause, rollBack, progress, cancellationToken).ConfigureAwait(false);
                // Always throws, whether or not a rollback ran.
                throw ImportRefused(outcome, packagePath, rollback, landed);

            // Any verdict other than Failed or Cancelled is treated as an import that may have
            // succeeded.
            default:
                if (landing is not null)
                {
                    try
                    {
                        // Only a missing landing is caught below; any other failure from the wait
                        // propagates unchanged.
                        await WaitForImportedAssetAsync(
                                landing, packagePath, outcome.Verdict, cancellationToken, landedOnDisk)
                            .ConfigureAwait(false);
                    }
                    catch (WardrobeException e) when (e.Error == WardrobeError.ImportLandingMissing)
                    {
                        // The import whose landing never showed up comes off the project again.
                        await FailBrokenImportAsync(project, compile, progress, cancellationToken, rollBack).ConfigureAwait(false);
                        // Rolls back with the landing-missing cause. With rollBack off this rolls
                        // nothing back, but the footprints are still forgotten.
                        var timedOut = await RollBackUnusableImportAsync(
                            project, imported, RollbackCauseLandingMissing, rollBack,
                            progress, cancellationToken).ConfigureAwait(false);
                        // The journal records landed as false here, since the wait ended without
                        // the landing.
                        JournalPackageImportFailed(RollbackCauseLandingMissing, error: null, landed: false);
                        // The new exception keeps the original error and message but drops the
                        // inner exception, and attaches the rollback.
                        throw new WardrobeException(e.Error, e.Message, inner: null) { Rollback = timedOut };
                    }

                    // When the outcome carried no compile result, a fallback is looked up after
                    // the landing arrived.
                    compile ??= await LostReplyCompileFailureAsync(project, packagePath, imported, cancellationToken)
                        .ConfigureAwait(false);
                }

                // A compile failure is first offered to the editor-tool rollback, and only when
                // rollBack is on. If that rollback handles it, settling ends here.
                if (compile is not null && rollBack
                    && await TryRollBackUnlistedEditorToolAsync(
                        project, packagePath, imported ?? packagePath, compile, landing, cancellationToken).ConfigureAwait(false))
                {
                    return;
                }

                // Reached without a compile failure too, with compile passed as null.
                await FailBrokenImportAsync(project, compile, progress, cancellationToken, rollBack).ConfigureAwait(false);
                break;
        }
    }

    /// <summary>
    /// For a landing inside an embedded package, a check that the landing file is on disk;
    /// otherwise null.
    /// </summary>
    private static Func<bool>? LandedOnDisk(AvatarProject project, string? landing)
    {
        // Only a landing whose owning root is an embedded package root gets a disk check; Assets
        // landings and landings without a project path rely on the bridge probe.
        if (landing is null
            || project.UnityProjectPath is not { } projectPath
            || !ProjectRoots.IsEmbeddedPackageRoot(ProjectRoots.OwningRoot(landing)))
        {
            return null;
        }

        // Turns the landing's forward slashes into the platform separator before joining it with
        // the project path. For example, a/b.asset becomes a\b.asset on Windows.
        return () => File.Exists(Path.Combine(projectPath, landing.Replace('/', Path.DirectorySeparatorChar)));
    }

    private WardrobeException ImportRefused(ImportOutcome outcome, string packagePath, WardrobeRollbackResult? rollback, bool landed)
    {
        // Only Failed and Cancelled reach this method, so a verdict that is not Cancelled is
        // Failed.
        var cancelled = outcome.Verdict == ImportVerdict.Cancelled;
        // The journal entry is written before the exception is built, with outcome "cancelled" or
        // "failed".
        JournalPackageImportFailed(cancelled ? "cancelled" : "failed", outcome.FailureText, landed);
        if (!cancelled)
        {
            // When the outcome gives no failure text, the message says the bridge did not say why.
            return new WardrobeException(
                WardrobeError.ImportFailed,
                "Unity could not import '" + Path.GetFileName(packagePath) + "': "
                + (outcome.FailureText ?? "the bridge did not say why"))
            {
                Rollback = rollback,
            };
        }

        return new WardrobeException(
            WardrobeError.ImportCancelled,
            "Unity cancelled the import of '" + Path.GetFileName(packagePath) + "'")
        {
            Rollback = rollback,
        };
    }

    private void JournalPackageImportFailed(string outcome, string? error, bool landed)
    {
        // A null error is stored as an empty string, and landed as the text "true" or "false", so
        // every key is always present.
        _journal?.Record(JournalEventKind.Milestone, "PackageImportFailed",
            new Dictionary<string, string>
            {
                ["outcome"] = outcome,
                ["error"] = error ?? string.Empty,
                ["landed"] = landed ? "true" : "false",
            });
    }

    /// <summary>
    /// Rolls back the roots created by an unusable import and returns null when no rollback runs.
    /// </summary>
    private async Task<WardrobeRollbackResult?> RollBackUnusableImportAsync(
        AvatarProject project,
        string? imported,
        string cause,
        bool rollBack,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken)
    {
        // The footprint is read before the footprints are forgotten. They are forgotten even when
        // the rollback is skipped.
        var footprint = FootprintOf(project, imported);
        ForgetFootprints(project);
        // No rollback runs when rollBack is off, when there is no Unity project path, or when the
        // import created nothing.
        if (!rollBack || project.UnityProjectPath is not { } unityPath || footprint.Created.Count == 0)
        {
            return null;
        }

        progress?.Report(WardrobeStage.RollingBackImport);
        // recheck is set and the kept roots are passed so that those roots stay in place.
        return await RollbackImportAsync(
                unityPath, footprint.Created, cause, cancellationToken,
                recheck: true, kept: footprint.Kept)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Deletes a settled copy from the package cache, unless a pending import still names it.
    /// </summary>
    private void DropSettledCopy(AvatarProject project, string? copy, string packagePath)
    {
        // Only a cache copy that differs from the package itself can be deleted. A copy a pending
        // import still names, compared case-insensitively, is kept for that import.
        if (copy is null
            || !IsCacheCopy(copy, packagePath)
            || string.Equals(_pendingImports?.Read(project.Id)?.PackagePath, copy, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // TryDelete is used, so a failed delete does not stop the caller.
        TransientFiles.TryDelete(copy);
    }

    /// <summary>
    /// A copy of the package holding only the judged entries; built again once when the copy
    /// does not hold exactly those entries.
    /// </summary>
    private static string GuardedCopy(string importPath, IReadOnlyList<ImportGuardEntry> writes)
    {
        // Each judged entry is a pair of GUID and project path, upper-cased so that the comparison
        // ignores case.
        var judged = new HashSet<(string, string)>(
            writes.Select(e => (e.AssetGuid.ToUpperInvariant(), e.ProjectPath.ToUpperInvariant())));
        var attempts = 0;
        while (true)
        {
            // The copy is built by GUID. It is then checked against the judged pairs, since
            // matching GUIDs alone does not prove the paths match.
            var copy = UnityPackageStripper.KeepOnlyEntries(
                importPath, [.. writes.Select(e => e.AssetGuid)], StrippedPackageCacheDirectory);
            var held = UnityPackageStripper.ReadEntryPaths(copy, CancellationToken.None)
                .Select(e => (e.Item1.ToUpperInvariant(), e.Item2.ToUpperInvariant()))
                .ToList();
            // The count check catches duplicates the set ignores. With 3 judged pairs, a copy
            // holding those 3 plus a repeat has 4 entries and fails.
            if (held.Count == judged.Count && judged.SetEquals(held))
            {
                return copy;
            }

            // A second mismatch throws, and so does a copy outside the cache or equal to the
            // input, since deleting that would remove a file that is not a cache copy.
            if (attempts > 0 || !IsCacheCopy(copy, importPath))
            {
                throw new WardrobeException(
                    WardrobeError.AssetArchiveCorrupt,
                    $"the guarded copy of '{Path.GetFileName(importPath)}' holds {held.Count} entries, not the {judged.Count} judged");
            }

            // Deletes the mismatched copy before the single rebuild.
            TransientFiles.TryDelete(copy);
            attempts++;
        }
    }

    private static bool IsCacheCopy(string copy, string importPath)
    {
        // The trailing separator makes the prefix match only at a folder boundary, so a cache
        // folder named C does not match a path under a folder named C2.
        var cacheRoot = Path.TrimEndingDirectorySeparator(Path.GetFullPath(StrippedPackageCacheDirectory))
            + Path.DirectorySeparatorChar;
        var fullCopy = Path.GetFullPath(copy);
        // The import path itself is excluded, even when it lies inside the cache.
        return fullCopy.StartsWith(cacheRoot, StringComparison.OrdinalIgnoreCase)
            && !string.Equals(fullCopy, Path.GetFullPath(importPath), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A package that cannot be read to its end is imported as it is only when the project holds
    /// nothing it could write over.
    /// </summary>
    private string UnreadablePackage(string projectPath, string importPath, string? landing, ImportGuardPlan plan)
    {
        // Any entry that is not Write names a project path the import could overwrite.
        var held = plan.Entries.FirstOrDefault(e => e.Verdict != ImportEntryVerdict.Write)?.ProjectPath;
        // Backslashes are normalised to slashes before and after taking the directory, so the
        // folder has the same form on every platform.
        var landingFolder = landing is null
            ? null
            : Path.GetDirectoryName(landing.Replace('\\', '/'))?.Replace('\\', '/');
        if (held is null && landingFolder is { Length: > 0 } && landingFolder.Contains('/', StringComparison.Ordinal))
        {
            // FullPath may return null, and the folder is then not treated as held.
            var folder = ImportGuard.FullPath(projectPath, landingFolder);
            if (folder is not null && Directory.Exists(folder))
            {
                held = landingFolder;
            }
        }

        // The journal records how many entries were read and whether the import was refused.
        _journal?.Record(JournalEventKind.Action, "ImportGuardUnreadable",
            new Dictionary<string, string>
            {
                ["read"] = plan.Entries.Count.ToString(CultureInfo.InvariantCulture),
                ["refused"] = held is null ? "false" : "true",
            });

        if (held is not null)
        {
            throw new WardrobeException(
                WardrobeError.AssetArchiveCorrupt,
                $"'{Path.GetFileName(importPath)}' cannot be read to its end and the project already holds '{held}': importing it blind could write over it");
        }

        // The unguarded package path is returned, so the package is imported as a whole.
        return importPath;
    }

    /// <summary>
    /// Builds the error for a guard entry that blocks an import. The subject is reported relative
    /// to the project when it can be, and the error names a folder to look at.
    /// </summary>
    private static WardrobeException Blocked(string projectPath, ImportGuardEntry entry, string message)
    {
        // The blocker is preferred as the subject. A blocker outside the project stays as a full
        // path.
        var subject = entry.Blocker is { } blocker
            ? ProjectRelative(projectPath, blocker)
            : entry.ProjectPath;

        // An Unknown verdict caused by an unreadable .meta file that is not the entry's own .meta
        // becomes an unreadable-file error, with the meta file as its subject.
        if (entry.Verdict == ImportEntryVerdict.Unknown
            && entry.Blocker is { } unreadable
            && unreadable.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(unreadable, ImportGuard.FullPath(projectPath, entry.ProjectPath) + ".meta", StringComparison.OrdinalIgnoreCase))
        {
            return new WardrobeException(
                WardrobeError.ProjectFileUnreadable,
                message + " (Unknown: '" + subject + "' could not be read)")
            {
                Subject = subject,
            };
        }

        string folder;
        // When the blocker is not an existing directory, the parent folder is reported.
        // Assets/Foo/a.mat gives Assets/Foo, and a subject with no parent stays as it is.
        if (entry.Blocker is null || !Directory.Exists(entry.Blocker))
        {
            var parent = Path.GetDirectoryName(subject.Replace('/', Path.DirectorySeparatorChar))
                ?.Replace(Path.DirectorySeparatorChar, '/');
            folder = parent is { Length: > 0 } ? parent : subject;
        }
        else
        {
            // A blocker that is a directory is reported as the folder itself.
            folder = subject;
        }

        // Unknown verdicts map to ImportTargetUnknown, and every other verdict maps to
        // ImportTargetOccupied.
        return new WardrobeException(
            entry.Verdict == ImportEntryVerdict.Unknown
                ? WardrobeError.ImportTargetUnknown
                : WardrobeError.ImportTargetOccupied,
            $"{message} ({entry.Verdict} at '{subject}')")
        {
            Subject = folder,
        };
    }

    private static string ProjectRelative(string projectPath, string fullPath)
    {
        // The separator is added so that only paths inside the project folder match, not a sibling
        // folder whose name starts the same way.
        var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(projectPath)) + Path.DirectorySeparatorChar;
        // A path outside the project is returned unchanged, as a full path.
        if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
        {
            return fullPath;
        }

        // With project C:\P, the path C:\P\Assets\a.mat becomes Assets/a.mat.
        return fullPath.Substring(root.Length).Replace('\\', '/');
    }
}
