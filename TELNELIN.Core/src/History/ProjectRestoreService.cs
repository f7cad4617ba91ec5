/*
 * Moves an avatar project to another stored version (undo, redo, or a jump to any reachable
 * history index) or switches its base to another edition, then records the result through the
 * committer. Undo and Redo only pick the cursor's neighbour and hand over to RestoreAsync.
 * RestoreAsync compares the current project with the target snapshot. When the move crosses a base
 * edition change, it uses MoveOrGoBackAsync, which can roll back. SwitchBaseEditionAsync builds a
 * copied target with the new prefab and package paths, records a BaseEditionChanged step, and
 * prunes whatever the new scene cannot carry before the move lands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.Core.History;

/// <summary>
/// The stored edit — bring a saved snapshot back as the current one, or switch the project's base edition.
/// </summary>
public sealed partial class ProjectRestoreService : IProjectRestoreService
{
    private readonly IAvatarProjectRepository projects;
    private readonly IProjectHistories histories;
    private readonly IProjectCommitter committer;
    private readonly IRecipeSyncer syncer;
    /// <summary>
    /// Optional: when absent, asset lookups and PickedPackage yield null, and an edition switch
    /// falls back to the edition's own prefab path.
    /// </summary>
    private readonly IAssetRepository? assets;

    public ProjectRestoreService(IAvatarProjectRepository projects, IProjectHistories histories,
        IProjectCommitter committer, IRecipeSyncer syncer, IAssetRepository? assets = null)
    {
        this.projects = projects;
        this.histories = histories;
        this.committer = committer;
        this.syncer = syncer;
        this.assets = assets;
    }

    public event EventHandler<ProjectRestoredEventArgs>? Restored;

    /// <summary>
    /// Returns null instead of throwing when there is nothing to undo; with the cursor at 3 this
    /// restores version 2.
    /// </summary>
    public async Task<RestoreResult?> UndoAsync(Guid projectId, IProgress<WardrobeStage>? progress = null, CancellationToken cancellationToken = default)
    {
        var history = histories.HistoryOf(projectId);
        return history.CanUndo ? await RestoreAsync(projectId, history.Cursor - 1, progress, cancellationToken).ConfigureAwait(false) : null;
    }

    /// <summary>
    /// Mirror of UndoAsync: null when nothing lies ahead, otherwise it restores the cursor's next
    /// version.
    /// </summary>
    public async Task<RestoreResult?> RedoAsync(Guid projectId, IProgress<WardrobeStage>? progress = null, CancellationToken cancellationToken = default)
    {
        var history = histories.HistoryOf(projectId);
        return history.CanRedo ? await RestoreAsync(projectId, history.Cursor + 1, progress, cancellationToken).ConfigureAwait(false) : null;
    }

    /// <summary>
    /// Move the project to the version at <paramref name="index"/> — any reachable one, before or beyond the cursor.
    /// </summary>
    public async Task<RestoreResult> RestoreAsync(Guid projectId, int index, IProgress<WardrobeStage>? progress = null, CancellationToken cancellationToken = default)
    {
        var history = histories.HistoryOf(projectId);
        // Checked before the project is loaded, so an unreachable index fails without touching
        // anything.
        if (!history.IsReachable(index))
            throw new ArgumentOutOfRangeException(nameof(index), $"history step {index} is not reachable (count {history.Count})");

        // Getting back to where you are costs nothing — no recipe moved, so there is nothing to bring it back into line with either.
        if (index == history.Cursor)
            return new RestoreResult(index, Array.Empty<RecipeDomain>(), Array.Empty<RecipeDomain>());

        var project = Require(projectId);
        var target = history.Snapshot(index);
        // PickedPackage lets the comparison resolve a package through the base asset's detection
        // data.
        var wardrobe = WardrobeDiff.Compare(project, target, PickedPackage);
        // Records the restored state at the chosen index and reports that index as the cursor the
        // result lands on.
        Func<AvatarProject, int> commit = landed => { committer.CommitRestored(landed, index); return index; };

        // Both conditions are needed: the diff must involve wearing the base, and some step in the
        // range must have changed the edition. Copy(project) serves as the state to go back to.
        if (wardrobe.WearsBase is { } wear && CrossesPackageSwitch(history, index, target))
        {
            // The move crosses a base edition change, so it lands on the package it was made against and goes back if it fails.
            wardrobe = wardrobe with { WearsBase = wear with { PickedNow = true } };
            return await MoveOrGoBackAsync(projectId, project, Copy(project), target, wardrobe, commit, pickedNow: true, progress, cancellationToken).ConfigureAwait(false);
        }

        return await MoveAsync(projectId, project, target, wardrobe, commit, foldFailure: true, progress, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>True when a step between the cursor and <paramref name="index"/> changed the base edition.</summary>
    private static bool CrossesPackageSwitch(ProjectHistory history, int index, AvatarProject target)
    {
        // A target with no base cannot land on any base package, so no edition change matters.
        if (target.BaseAssetId is null)
            return false;

        // Both directions check the same steps, those above the lower version up to the higher
        // one: cursor 2 to index 5 checks steps 3, 4 and 5, and cursor 5 to index 2 checks the
        // same three.
        var (from, to) = index >= history.Cursor ? (history.Cursor + 1, index) : (index + 1, history.Cursor);
        var steps = history.Steps;
        // The Count bound keeps an index beyond the recorded steps from reading out of range.
        for (var i = from; i <= to && i < steps.Count; i++)
        {
            if (steps[i].Kind == HistoryStepKind.BaseEditionChanged)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Switch the project's base to another edition, carrying the wardrobe across and going back if the switch cannot finish.
    /// </summary>
    public async Task<RestoreResult> SwitchBaseEditionAsync(Guid projectId, BaseVersionRow edition, IProgress<WardrobeStage>? progress = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(edition);

        var project = Require(projectId);
        // Both the base asset id and the instance name must be present; either one missing means
        // no base is applied.
        if (project.BaseAssetId is not { } baseAssetId || project.BaseInstanceName is null)
            throw new WardrobeException(WardrobeError.BaseNotApplied, "the avatar has no base whose edition could change", null);

        var asset = assets?.Find(baseAssetId);
        // The switch edits a separate copy, so the loaded project stays as it was until the move
        // commits.
        var target = Copy(project);
        var detection = asset?.Detection;
        // With detection data, BaseVersionChoices picks the prefab. Otherwise the edition's prefab
        // path is used, or the current one when the edition names none.
        target.BasePrefabPath = detection is null
            ? edition.PrefabPath ?? project.BasePrefabPath
            : BaseVersionChoices.PrefabFor(edition, detection, project);
        target.BasePackagePath = edition.PackagePath ?? project.BasePackagePath;

        var history = histories.HistoryOf(projectId);
        var wardrobe = WardrobeDiff.Compare(project, target, PickedPackage);
        // If the new paths leave the worn base unchanged, nothing is moved or recorded and the
        // cursor stays put.
        if (wardrobe.WearsBase is not { } wear)
            return new RestoreResult(history.Cursor, Array.Empty<RecipeDomain>(), Array.Empty<RecipeDomain>());

        // PickedNow is set only when the edition names its own package.
        var pickedNow = edition.PackagePath is not null;
        wardrobe = wardrobe with { WearsBase = wear with { PickedNow = pickedNow } };
        // The step is labelled with the asset name (empty when no asset is found) and the
        // edition's display name.
        var step = new HistoryStep(HistoryStepKind.BaseEditionChanged, asset?.Name ?? string.Empty, EditionName(edition, target.BasePrefabPath));

        // An empty history is seeded with a copy of the current project so there is a snapshot at
        // the cursor to go back to.
        if (history.IsEmpty)
            history.Seed(Copy(project), DateTimeOffset.UtcNow);
        var before = history.Snapshot(history.Cursor);

        // Filled by the hook below; it stays null if pruning never ran or found no base scene.
        EditionLoss? dropped = null;
        var result = await MoveOrGoBackAsync(projectId, project, before, target, wardrobe,
            landed =>
            {
                committer.Commit(landed, step);
                // The cursor is read after Commit, so it reflects the step just recorded.
                return histories.HistoryOf(projectId).Cursor;
            },
            pickedNow, progress, cancellationToken,
            async (copyTarget, ct) =>
            {
                try
                {
                    dropped = await PruneWhatDidNotCarryAsync(projectId, copyTarget, ct).ConfigureAwait(false);
                    return null;
                }
                catch (Exception exception) when (exception is not OperationCanceledException)
                {
                    // A pruning failure is returned rather than thrown, while cancellation still
                    // propagates.
                    return exception;
                }
            }).ConfigureAwait(false);

        // Dropped is attached only when the switch succeeded.
        return result.Error is not null ? result : result with { Dropped = dropped };
    }

    // Moves to the target; when that move fails, moves back to where the project was before it began.
    private async Task<RestoreResult> MoveOrGoBackAsync(Guid projectId, AvatarProject current, AvatarProject before, AvatarProject target,
        WardrobeChanges wardrobe, Func<AvatarProject, int> commit, bool pickedNow, IProgress<WardrobeStage>? progress, CancellationToken cancellationToken,
        Func<AvatarProject, CancellationToken, Task<Exception?>>? beforeCopy = null)
    {
        // Notices are held during the move, so they can be announced on success or released
        // silently after a rollback.
        var outcome = await MoveAsync(projectId, current, target, wardrobe with { HoldNotices = true }, commit,
            foldFailure: false, progress, cancellationToken, beforeCopy).ConfigureAwait(false);

        if (outcome.Error is not { } moved)
        {
            // Success: held notices are released and announced.
            syncer.ReleaseWardrobeNotices(projectId, tell: true);
            return outcome;
        }

        // No new version: the project is back where it was before the move began, step included. Going back is a repair and says it is one.
        var landed = Require(projectId);

        // The project is reread, because a failed move may have left it partly changed. The diff
        // then leads from that state back to the snapshot taken before the move.
        var recovery = WardrobeDiff.Compare(landed, before, PickedPackage) with { HoldNotices = true };
        // The rollback keeps the same PickedNow choice as the forward move, so it returns to the
        // package it left.
        if (pickedNow && recovery.WearsBase is { } recoveryWear)
            recovery = recovery with { WearsBase = recoveryWear with { PickedNow = true } };

        // The rollback commits at the existing cursor and adds no new step.
        var returned = await MoveAsync(projectId, landed, before, recovery, landedBack =>
        {
            var cursor = histories.HistoryOf(projectId).Cursor;
            committer.CommitRestored(landedBack, cursor);
            return cursor;
        }, foldFailure: true, progress, cancellationToken).ConfigureAwait(false);
        // Notices collected during the failed attempt are released without being announced.
        syncer.ReleaseWardrobeNotices(projectId, tell: false);

        // If going back also fails, both errors are combined into EditionSwitchIncomplete.
        // Otherwise the original error is kept, and Changed and Failed come from the rollback.
        return returned.Error is { } returnedError
            ? outcome with { Error = new WardrobeException(WardrobeError.EditionSwitchIncomplete, $"the move stopped half-way ({moved.Message}) and going back failed too ({returnedError.Message})", new AggregateException(moved, returnedError)) }
            : outcome with { Changed = returned.Changed, Failed = returned.Failed };
    }

    /// <summary>
    /// Applies to <paramref name="target"/> what the new edition's scene cannot carry over. Null when there is no base scene to read.
    /// </summary>
    private async Task<EditionLoss?> PruneWhatDidNotCarryAsync(Guid projectId, AvatarProject target, CancellationToken cancellationToken)
    {
        var scene = await syncer.ReadBaseSceneAsync(projectId, cancellationToken).ConfigureAwait(false);

        // No base scene means nothing can be measured, so the target stays untouched.
        if (scene is null) return null;

        // The loss is planned against the scene first, then applied to the target, which is the
        // copy SwitchBaseEditionAsync is about to land.
        var loss = EditionCarryOver.Plan(target, scene);
        EditionCarryOver.Apply(target, loss);
        return loss;
    }

    /// <summary>
    /// Round-trips through the database mapper's document form, producing a separate object that
    /// edits do not share with the original.
    /// </summary>
    private static AvatarProject Copy(AvatarProject project) => TelnelinDatabase.Mapper.ToObject<AvatarProject>(TelnelinDatabase.Mapper.ToDocument(project));

    private string? PickedPackage(Guid assetId, string package) => assets?.Find(assetId)?.Detection?.PickedPackage(package);

    /// <summary>The prefab's file name, followed by the package's display name when the edition names a package.</summary>
    private static string EditionName(BaseVersionRow edition, string? prefabPath)
    {
        // A null path yields an empty name. For "Assets/Base/Body.prefab" with a package the
        // result is "Body (<package display name>)"; with an empty prefab name only the display
        // name remains.
        var prefab = Path.GetFileNameWithoutExtension(prefabPath) ?? string.Empty;
        var package = edition.PackagePath;

        return package is null
            ? prefab
            : prefab.Length > 0 ? $"{prefab} ({PackageChoice.DisplayName(package)})" : PackageChoice.DisplayName(package);
    }

    /// <summary>
    /// Throws ProjectNotFound rather than returning null, so callers can use the result directly.
    /// </summary>
    private AvatarProject Require(Guid projectId)
        => projects.Find(projectId)
           ?? throw new CustomizationException(CustomizationError.ProjectNotFound, $"project {projectId} not found", null);

    /// <summary>
    /// Yields, in a fixed order, each recipe domain the project has any data for. A project with no
    /// customizations yields nothing. Menu overrides and GoGoLoco count as Toggles, and anchors
    /// count as Transforms.
    /// </summary>
    private static IEnumerable<RecipeDomain> SceneDomainsOf(AvatarProject project)
    {
        if (project.MaterialCustomizations.Count > 0 || project.MaterialGroupCustomizations.Count > 0)
            yield return RecipeDomain.Materials;
        if (project.BuiltInOverrides.Count > 0)
            yield return RecipeDomain.BuiltIns;
        if (project.BlendshapeCustomizations.Count > 0)
            yield return RecipeDomain.Blendshapes;
        if (project.PhysBoneSelections.Count > 0)
            yield return RecipeDomain.PhysBones;
        if (project.Toggles.Count > 0 || project.MenuOverrides.Count > 0 || project.GoGoLoco.HasValue)
            yield return RecipeDomain.Toggles;
        if (project.TransformOverrides.Count > 0 || project.Anchors.Count > 0)
            yield return RecipeDomain.Transforms;
    }

    /// <summary>
    /// Compares the name sets ordinally, ignoring order and duplicates; a null set counts as empty.
    /// </summary>
    private static bool SameNames(StandardSocketSet? a, StandardSocketSet? b)
        => new HashSet<string>(a?.Names ?? new List<string>(), StringComparer.Ordinal).SetEquals(b?.Names ?? new List<string>());

    /// <summary>
    /// Runs the syncer call or calls for one domain. Some domains share a case and get extra steps
    /// first.
    /// </summary>
    private async Task SyncAsync(Guid projectId, RecipeDomain domain, StandardSocketSet? standardSetBefore, bool standardSetChanged, bool goGoLocoSync, CancellationToken cancellationToken)
    {
        switch (domain)
        {
            case RecipeDomain.Materials:
                await syncer.SyncMaterialsAsync(projectId, cancellationToken).ConfigureAwait(false);
                break;
            case RecipeDomain.BuiltIns:
                await syncer.SyncBuiltInsAsync(projectId, cancellationToken).ConfigureAwait(false);
                break;
            case RecipeDomain.Blendshapes:
                await syncer.SyncBlendshapesAsync(projectId, cancellationToken).ConfigureAwait(false);
                break;
            case RecipeDomain.PhysBones:
                await syncer.SyncPhysBonesAsync(projectId, cancellationToken).ConfigureAwait(false);
                break;
            case RecipeDomain.Toggles:
            case RecipeDomain.MenuOverrides:
                // GoGoLoco is synced before toggles, and only when the caller asks for it.
                if (goGoLocoSync)
                    await syncer.SyncGoGoLocoAsync(projectId, cancellationToken).ConfigureAwait(false);
                await syncer.SyncTogglesAsync(projectId, cancellationToken).ConfigureAwait(false);
                break;
            case RecipeDomain.Transforms:
            case RecipeDomain.Attachments:
                // Standard sockets are synced against the set from before the change, ahead of
                // transforms, and only when that set changed.
                if (standardSetChanged)
                    await syncer.SyncStandardSocketsAsync(projectId, standardSetBefore, cancellationToken).ConfigureAwait(false);
                await syncer.SyncTransformsAsync(projectId, cancellationToken).ConfigureAwait(false);
                break;
            // These domains have nothing to sync in this method.
            case RecipeDomain.Base:
            case RecipeDomain.Outfits:
            case RecipeDomain.UploadSettings:
                break;
            // Any domain value not listed here throws instead of being skipped.
            default:
                throw new ArgumentOutOfRangeException(nameof(domain), domain, null);
        }
    }
}
