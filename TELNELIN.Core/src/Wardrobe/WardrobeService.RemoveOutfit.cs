using System.Globalization;
using System.IO;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Wardrobe;

/// <inheritdoc/>
public sealed partial class WardrobeService : IWardrobeService
{
    /// <summary>
    /// Send the project's blendshape weights to the avatar, one spec per
    /// renderer path.
    /// </summary>
    private Task<BridgeSyncBlendshapesResult> PushBlendshapeWeightsAsync(AvatarProject project, CancellationToken cancellationToken) =>
        _bridge!.SyncBlendshapeWeightsAsync(
            project.BaseInstanceName!,
            [.. project.BlendshapeCustomizations
                .GroupBy(c => c.RendererPath, StringComparer.Ordinal)
                .Select(g => new BridgeBlendshapeRendererSpec(
                    g.Key,
                    [.. g.Select(c => new BridgeBlendshapeWeightSpec(c.ShapeName, (float)c.Weight))]))],
            cancellationToken);

    /// <inheritdoc/>
    public async Task<MaterialAuditResult> AuditMaterialsAsync(Guid projectId, CancellationToken cancellationToken = default)
    {
        var project = RequireProject(projectId);
        if (project.BaseInstanceName is null)
        {
            throw new WardrobeException(WardrobeError.BaseNotApplied, "apply a base before auditing materials");
        }
        await EnsureEditorAsync(project, null, cancellationToken).ConfigureAwait(false);
        // The scene must match the recipe before listing, or empty slots could be attributed to
        // outfits the recipe no longer lists.
        await EnsureSceneMatchesRecipeAsync(project, null, cancellationToken).ConfigureAwait(false);
        var renderers = await _bridge!.ListMaterialsAsync(
            project.BaseInstanceName, new BridgeMaterialPropertyQuery(), cancellationToken).ConfigureAwait(false);
        var audited = MaterialAudit.Run(renderers);
        // TryRemove both reads and clears the pending upgrade record, so the upgrade is reported
        // by one audit only; a second audit reports none.
        _legacyUpgrades.TryRemove(projectId, out var upgraded);
        return audited with
        {
            MissingMaterials = BuildMissingMaterialFindings(project, audited.EmptySlots),
            LegacyMaterialsUpgraded = upgraded,
        };
    }

    /// <summary>
    /// Build a per-asset finding for every outfit whose slot went empty,
    /// naming the most actionable reason. Base slots attribute to the base
    /// asset; a slot whose owner isn't among the applied outfits is skipped.
    /// </summary>
    private List<MissingMaterialFinding> BuildMissingMaterialFindings(
        AvatarProject project,
        IReadOnlyList<MaterialAuditIssue> emptySlots)
    {
        var findings = new List<MissingMaterialFinding>();
        if (emptySlots.Count == 0)
        {
            return findings;
        }
        var countByOwner = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var slot in emptySlots)
        {
            // OutfitOwnership may return null for renderers on the base itself; the empty string
            // stands for "base" here, so an outfit instance must never be named with an empty
            // string.
            var owner = OutfitOwnership.Owner(project, slot.RendererPath)?.InstanceName ?? string.Empty;
            countByOwner[owner] = countByOwner.GetValueOrDefault(owner) + 1;
        }

        MissingMaterialFinding FindingFor(Guid assetId, string instanceName, int emptyCount)
        {
            var asset = _assets!.Find(assetId);
            var (evidence, companion) = MissingMaterialEvidenceFor(asset?.Detection);
            return new MissingMaterialFinding(assetId, asset?.Name, instanceName, emptyCount, evidence, companion);
        }

        // Empty slots whose renderer has no outfit owner are counted under the empty-string key
        // and attributed to the base asset, but only when the project records a base asset id.
        if (countByOwner.TryGetValue(string.Empty, out var baseEmpty) && project.BaseAssetId is { } baseAssetId)
        {
            findings.Add(FindingFor(baseAssetId, project.BaseInstanceName, baseEmpty));
        }
        // Owners that are not in AppliedOutfits never get a finding, so their counts are silently
        // dropped; the base finding, when present, always comes first.
        foreach (var applied in project.AppliedOutfits)
        {
            if (countByOwner.TryGetValue(applied.InstanceName, out var empty))
            {
                findings.Add(FindingFor(applied.AssetId, applied.InstanceName, empty));
            }
        }
        return findings;
    }

    /// <summary>
    /// The most actionable reason a recorded asset's materials aren't
    /// available: a linked companion whose package can't be found is a
    /// broken link; otherwise material references the detection couldn't
    /// resolve are reported as unresolved.
    /// </summary>
    private (MissingMaterialEvidence Evidence, string? CompanionPath) MissingMaterialEvidenceFor(DetectionResult? detection)
    {
        if (detection is null)
        {
            return (MissingMaterialEvidence.None, null);
        }
        // The first linked companion whose package file is missing wins and stops the scan; a
        // broken link outranks unresolved references because relinking the companion is the more
        // actionable step.
        foreach (var linked in detection.LinkedCompanions)
        {
            var companionAsset = _assets!.Find(linked.AssetId);
            var companionPath = companionAsset is null
                ? null
                : ResolveCompanionPackagePath(companionAsset, linked.PackagePath);
            // A companion asset that is not in the store is reported the same way as a package
            // path that is not on disk.
            if (companionPath is null || !File.Exists(companionPath))
            {
                return (MissingMaterialEvidence.BrokenCompanionLink, Path.GetFileName(linked.PackagePath));
            }
        }
        return detection.MissingMaterialGuids.Count > 0
            ? (MissingMaterialEvidence.UnresolvedReferences, null)
            : (MissingMaterialEvidence.None, null);
    }

    /// <inheritdoc/>
    public Task RemoveOutfitAsync(
        Guid projectId,
        Guid assetId,
        IProgress<WardrobeStage>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var stages = new StageTracker(progress);
        return JournalingFailuresAsync<IReadOnlyList<(AppliedOutfit Entry, BridgeObjectMatch? Target)>>(
            "WardrobeRemoveFailed",
            "Outfit",
            stages,
            () => RemoveOutfitCoreAsync(projectId, assetId, stages, cancellationToken));
    }

    private async Task<IReadOnlyList<(AppliedOutfit Entry, BridgeObjectMatch? Target)>> RemoveOutfitCoreAsync(
        Guid projectId,
        Guid assetId,
        StageTracker progress,
        CancellationToken cancellationToken,
        IReadOnlyCollection<string>? acceptCompileErrorsIn = null)
    {
        using var busy = _busyTracker?.Begin();
        var project = RequireProject(projectId);
        var entries = project.AppliedOutfits.Where(a => a.AssetId == assetId).ToList();
        if (entries.Count == 0)
        {
            throw new WardrobeException(WardrobeError.NotApplied, $"asset {assetId} is not applied");
        }

        var sceneName = _assets!.Find(assetId)?.Name ?? entries[0].InstanceName;
        var step = new HistoryStep(HistoryStepKind.OutfitRemoved, sceneName);
        await EnsureEditorAsync(project, progress, cancellationToken, acceptCompileErrorsIn).ConfigureAwait(false);
        await EnsureSceneMatchesRecipeAsync(project, progress, cancellationToken).ConfigureAwait(false);

        // Read the avatar's structure while the departing pieces still stand;
        // a failed read only loses the carried abilities.
        var instances = await PieceShapesAsync(project, entries, cancellationToken).ConfigureAwait(false);

        var targets = new List<(AppliedOutfit Entry, BridgeObjectMatch? Target)>();
        try
        {
            foreach (var entry in entries)
            {
                targets.Add((entry, await TakeOffOutfitAsync(project, entry, progress, cancellationToken).ConfigureAwait(false)));
            }
        }
        catch (Exception) when (targets.Count > 0)
        {
            // Some pieces already came off: remember and forget what they
            // carried so a half-removed outfit can't snap back on a retry.
            ColorwayCarry.Remember(project, [.. targets.Select(t => t.Entry)]);
            // These pieces are already out of the scene and removed from AppliedOutfits, so the
            // recipe rows tied to them must go too, or a retry would push their values back onto
            // the avatar.
            ForgetInRecipe(project, [.. targets.Select(t => t.Entry)]);
            Touch(project, step);
            throw;
        }

        ColorwayCarry.Remember(project, [.. targets.Select(t => t.Entry)]);
        // The names of the removed pieces are passed as the set to look up, the same list
        // PieceShapesAsync built, so both Find calls ask about the same instances.
        var wornAfter = entries.Select(e => e.InstanceName).ToList();
        ColorwayCarry.RememberAbilities(project, OutfitAbilities.Find(project.Toggles, project.AppliedOutfits.ToArray(), wornAfter), entries, instances);
        var (orphaned, stripped) = OutfitAbilities.Prune(project, wornAfter);
        foreach (var setup in project.LollipopSetups
                     .Where(l => entries.Any(e => ScenePathSegments.IsWithin(l.Path, e.ScenePath())))
                     .ToList())
        {
            project.LollipopSetups.Remove(setup);
        }
        // The in-step snapshot is taken before ForgetInRecipe bumps revisions; taken afterwards,
        // every forgotten domain would look out of step and would never be stamped synced.
        var inStep = InStep(project);
        var forgotten = ForgetInRecipe(project, entries);
        Touch(project, step);
        // Push the dropped rows to the scene for the domains that were in
        // step before the removal.
        await PushForgottenAsync(project, forgotten, inStep, progress, cancellationToken).ConfigureAwait(false);
        _journal?.Record(
            JournalEventKind.Milestone,
            "OutfitRemoved",
            new Dictionary<string, string>
            {
                ["orphanedToggles"] = orphaned.ToString(CultureInfo.InvariantCulture),
                ["pieces"] = entries.Count.ToString(CultureInfo.InvariantCulture),
                ["strippedToggles"] = stripped.ToString(CultureInfo.InvariantCulture),
            });

        // Verification runs after the recipe is saved and the scene is written, so a failure here
        // means scene and recipe disagree; rerunning remove reconciles, since the recipe no longer
        // lists what was removed.
        await VerifyRemovedAsync(project, targets, progress, cancellationToken).ConfigureAwait(false);
        return targets;
    }

    /// <summary>
    /// Drop the recipe rows the removed outfits invalidated and bump the
    /// revision of every domain that changed, so the next apply pushes them.
    /// Saves nothing.
    /// </summary>
    private static FreshInstanceDomains ForgetInRecipe(
        AvatarProject project,
        IReadOnlyCollection<AppliedOutfit> cameOff)
    {
        var forgotten = ColorwayCarry.ForgetInRecipe(project, cameOff);
        // Each changed domain gets its revision bumped so it differs from its synced revision,
        // which marks the domain for the next push; for example a synced revision of 4 and a
        // revision of 4 become 4 and 5.
        if (forgotten.HasFlag(FreshInstanceDomains.Shapes))
        {
            project.BlendshapesRevision++;
        }
        if (forgotten.HasFlag(FreshInstanceDomains.Parts))
        {
            project.BuiltInsRevision++;
        }
        if (forgotten.HasFlag(FreshInstanceDomains.Transforms))
        {
            project.TransformsRevision++;
        }
        if (forgotten.HasFlag(FreshInstanceDomains.Physics))
        {
            project.PhysBonesRevision++;
        }
        if (forgotten.HasFlag(FreshInstanceDomains.Materials))
        {
            project.MaterialsRevision++;
        }
        return forgotten;
    }

    /// <summary>
    /// Whether the blendshape, built-in and transform revisions each match
    /// their last synced revision.
    /// </summary>
    private static (bool Shapes, bool Parts, bool Transforms) InStep(AvatarProject project) =>
        (project.BlendshapesRevision == project.BlendshapesSyncedRevision,
         project.BuiltInsRevision == project.BuiltInsSyncedRevision,
         project.TransformsRevision == project.TransformsSyncedRevision);

    /// <summary>
    /// Write what <see cref="ForgetInRecipe"/> dropped to the scene for the
    /// blendshape, built-in and transform domains, then save the scene if
    /// anything was written. Projects without a base write nothing.
    /// </summary>
    private async Task PushForgottenAsync(
        AvatarProject project,
        FreshInstanceDomains forgotten,
        (bool Shapes, bool Parts, bool Transforms) inStep,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken)
    {
        if (project.BaseInstanceName is null)
        {
            return;
        }

        var now = _time.GetUtcNow();
        var wrote = false;
        var stamped = false;
        foreach (var (domain, wasInStep) in new[]
                 {
                     (FreshInstanceDomains.Shapes, inStep.Shapes),
                     (FreshInstanceDomains.Parts, inStep.Parts),
                     (FreshInstanceDomains.Transforms, inStep.Transforms),
                 })
        {
            if (!forgotten.HasFlag(domain))
            {
                continue;
            }

            // Stamp the domain synced only if it was in step before the
            // removal and the push left its revision unchanged.
            var revision = RevisionOf(project, domain);
            var pushed = await PushSceneDomainsAsync(
                project,
                domain,
                null,
                true,
                now,
                cancellationToken).ConfigureAwait(false);
            wrote |= pushed;
            // The revision is compared before and after the push because the push itself may bump
            // it; a domain only counts as synced when nothing moved during the write.
            if (pushed && wasInStep && RevisionOf(project, domain) == revision)
            {
                StampSynced(project, domain);
                stamped = true;
            }
        }

        // Stamping changes the project, so it is touched again; a push that only wrote to the
        // scene leaves the recipe as it is.
        if (stamped)
        {
            Touch(project);
        }
        // The scene is saved once after every domain has been pushed, not once per domain, and
        // only when at least one push actually wrote.
        if (wrote)
        {
            await CarryKindAsync(
                async () =>
                {
                    await SaveSceneAsync(progress, cancellationToken).ConfigureAwait(false);
                    return true;
                },
                new[] { "save" }).ConfigureAwait(false);
        }
    }

    /// <summary>The project-value revision a synced-back domain stamps against.</summary>
    private static int RevisionOf(AvatarProject project, FreshInstanceDomains domain)
        => domain == FreshInstanceDomains.Shapes
            ? project.BlendshapesRevision
            : domain == FreshInstanceDomains.Parts ? project.BuiltInsRevision : project.TransformsRevision;

    /// <summary>Advance one domain's sync stamp to its revision.</summary>
    private static void StampSynced(AvatarProject project, FreshInstanceDomains domain)
    {
        switch (domain)
        {
            case FreshInstanceDomains.Shapes:
                project.BlendshapesSyncedRevision = project.BlendshapesRevision;
                break;
            case FreshInstanceDomains.Parts:
                project.BuiltInsSyncedRevision = project.BuiltInsRevision;
                break;
            // The default branch stands for Transforms; Physics and Materials never reach here
            // because PushForgottenAsync does not push them.
            default:
                project.TransformsSyncedRevision = project.TransformsRevision;
                break;
        }
    }

    /// <summary>
    /// Read the avatar's part structure before the departing pieces are
    /// removed, when <see cref="OutfitAbilities.Find"/> reports abilities to
    /// carry — the read feeds <see cref="ColorwayCarry.RememberAbilities"/>.
    /// Null when there is nothing to carry or the bridge read fails.
    /// </summary>
    private async Task<IReadOnlyCollection<string>?> PieceShapesAsync(
        AvatarProject project,
        IReadOnlyList<AppliedOutfit> entries,
        CancellationToken cancellationToken)
    {
        var after = entries.Select(e => e.InstanceName).ToList();
        var baseInstance = project.BaseInstanceName;
        if (baseInstance is null
            || OutfitAbilities.Find(project.Toggles, project.AppliedOutfits.Where(o => !entries.Contains(o)).ToArray(), after).Count == 0)
        {
            return null;
        }
        try
        {
            return ColorwaySiblings.StructureOf(await _bridge!.ListAvatarPartsAsync(baseInstance, cancellationToken).ConfigureAwait(false));
        }
        catch (BridgeException exception)
        {
            _journal?.Record(
                JournalEventKind.Action,
                "ColorwayCarrySkipped",
                JournalError.WithBridgeCall(
                    JournalError.WithReason(
                        new Dictionary<string, string> { ["error"] = exception.JournalCode, ["kind"] = "abilities" },
                        exception),
                    exception));
            return null;
        }
    }

    /// <summary>
    /// Find the outfit in the scene, delete it, re-match probe anchors for
    /// the outfits that remain (<see cref="MatchProbeAnchorsAsync"/>), save,
    /// and drop it from the recipe.
    /// </summary>
    private async Task<BridgeObjectMatch?> TakeOffOutfitAsync(
        AvatarProject project,
        AppliedOutfit entry,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken)
    {
        progress?.Report(WardrobeStage.Removing);
        var query = await _bridge!.QueryObjectByNameAsync(entry.InstanceName, project.BaseInstanceName, cancellationToken).ConfigureAwait(false);
        var target = ResolveSingleInstance(query, entry, project.BaseInstanceName);
        if (target is not null)
        {
            await _bridge.DeleteObjectAtPathAsync(target.Root, target.Path, cancellationToken).ConfigureAwait(false);
        }

        // The outfits still worn once this piece comes off.
        var remaining = project.AppliedOutfits.Where(o => !ReferenceEquals(o, entry)).Select(o => o.InstanceName).ToList();
        await MatchProbeAnchorsAsync(project, remaining, cancellationToken).ConfigureAwait(false);

        await SaveSceneAsync(progress, cancellationToken).ConfigureAwait(false);
        // The entry leaves the recipe only after the delete and the save succeed; if either
        // throws, the entry stays listed and the caller's catch handles only the pieces already
        // taken off.
        project.AppliedOutfits.Remove(entry);
        return target;
    }

    /// <summary>
    /// Confirm every removed instance is actually gone (nothing resolves at
    /// its Root/Path anymore) and the avatar root still stands. Runs after
    /// the save and recipe removal — if the scene still says otherwise the
    /// recipe and scene just diverged, so the failure says so; rerunning
    /// remove reconciles, since the recipe no longer lists what's gone.
    /// </summary>
    private async Task VerifyRemovedAsync(
        AvatarProject project,
        IReadOnlyList<(AppliedOutfit Entry, BridgeObjectMatch? Target)> targets,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken)
    {
        progress?.Report(WardrobeStage.Verifying);
        foreach (var (entry, target) in targets)
        {
            // With no match, the query falls back to the base root with an empty path, so only the
            // check that the avatar root still stands applies.
            var root = target?.Root ?? project.BaseInstanceName;
            if (root is null)
            {
                continue;
            }
            var after = await _bridge!.QueryObjectAtPathAsync(root, target?.Path ?? "", cancellationToken).ConfigureAwait(false);
            if (target is not null && after.Exists)
            {
                throw new WardrobeException(
                    WardrobeError.VerificationFailed,
                    $"'{entry.InstanceName}' still resolves at '{target.Root}/{target.Path}' after deletion (the recipe was updated)");
            }
            // A missing or zero RootMatchCount means the base root itself disappeared, for example
            // when the delete hit the wrong object.
            if (project.BaseInstanceName is not null && after.RootMatchCount is null or < 1)
            {
                throw new WardrobeException(
                    WardrobeError.VerificationFailed,
                    $"avatar root '{project.BaseInstanceName}' is missing from the scene after removal (the recipe was updated)");
            }
        }
    }

    /// <summary>
    /// Pick the one object a scene lookup should hit. Exact-name queries
    /// return every object with that name under the search root — more than
    /// one means the scene has duplicates, and guessing would delete the
    /// wrong instance, so the user is asked to resolve it in Unity. A query
    /// that overflowed <see cref="BridgeMethodContracts.MaxQueryObjectMatches"/>
    /// is treated as ambiguous: the reported matches are only the first ones
    /// found, and duplicates may sit unseen behind them.
    /// </summary>
    private static BridgeObjectMatch? ResolveSingleInstance(
        BridgeObjectQueryResult found,
        AppliedOutfit entry,
        string? baseInstanceName)
    {
        // Under a base, the avatar root itself (empty path) never counts and
        // direct children are preferred over deeper matches.
        var candidates = found.Matches;
        bool overflowed;
        if (baseInstanceName is not null)
        {
            var searchable = found.Matches.Where(m => m.Path.Length > 0).ToList();
            var topLevel = searchable.Where(m => !m.Path.Contains('/')).ToList();
            candidates = topLevel.Count > 0 ? topLevel : searchable;
            // With a base, overflow is judged against all reported matches, including the avatar
            // root and deeper ones that were filtered out, so a capped result stays ambiguous even
            // when the filtered list holds a single candidate.
            overflowed = found.MatchCount > found.Matches.Count;
        }
        else
        {
            overflowed = found.MatchCount > found.Matches.Count;
        }
        if (!overflowed)
        {
            // Matches found only inside prefab contents are not scene objects that can be deleted;
            // if every candidate is one, the outfit counts as already gone and null is returned,
            // which the caller treats as nothing to delete.
            var unopened = candidates.Where(m => !m.FromPrefabContents).ToList();
            if (unopened.Count == 0)
            {
                return null;
            }
            candidates = unopened;

            // Among several scene copies, the recorded prefab picks one only
            // when exactly one copy comes from it.
            if (unopened.Count > 1 && entry.PrefabPath.Length > 0)
            {
                var ofComponent = unopened
                    .Where(m => string.Equals(m.PrefabPath, entry.PrefabPath, StringComparison.OrdinalIgnoreCase))
                    .ToList();
                // Two or more copies from the same prefab stay ambiguous and fall through to the
                // duplicate error below, rather than picking one at random.
                if (ofComponent.Count == 1)
                {
                    return ofComponent[0];
                }
            }
        }
        if (candidates.Count == 0)
        {
            return null;
        }
        // An overflowed query throws here even with one visible candidate, because the unseen
        // matches past the cap may be duplicates of it.
        if (candidates.Count > 1 || overflowed)
        {
            throw new WardrobeException(
                WardrobeError.SceneAmbiguous,
                $"{found.MatchCount} scene objects are named '{entry.InstanceName}'" +
                (baseInstanceName is null ? "" : $" under '{baseInstanceName}'") +
                " — the scene has duplicates (edited in Unity?); rename or delete the extras in Unity, then retry");
        }
        return candidates[0];
    }

    /// <inheritdoc/>
    public Task RemoveBaseAsync(
        Guid projectId,
        IProgress<WardrobeStage>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var stages = new StageTracker(progress);
        return JournalingFailuresAsync(
            "WardrobeRemoveFailed",
            "Base",
            stages,
            () => RemoveBaseCoreAsync(projectId, stages, cancellationToken));
    }
}
