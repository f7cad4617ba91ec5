using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Customization;

public sealed partial class CustomizationService
{
    /// <summary>
    /// Applies the stored material overrides to the open avatar: per-slot entries, and group entries
    /// on every slot of their material without one of its own. Entries whose slot the avatar no
    /// longer has and swaps whose material is gone are dropped first; properties the editor skipped
    /// are pruned from the entries afterwards. Without an editor holding the project nothing runs.
    /// </summary>
    public async Task<MaterialSyncResult> SyncMaterialsAsync(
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
            return new MaterialSyncResult(0, 0, [], []);

        progress?.Report(CustomizationStage.Reading);
        // Edition carry-over first: entries on slots the avatar no longer has, and swaps to
        // materials the project no longer holds.
        var pruned = new List<string>();
        foreach (var stale in await FindStaleCustomizationsAsync(project, avatarRoot, cancellationToken).ConfigureAwait(false))
        {
            project.MaterialCustomizations.Remove(stale);
            pruned.Add($"{stale.RendererName} [{stale.Slot}]");
        }

        pruned.AddRange(await ClearMissingSwapsAsync(project, cancellationToken).ConfigureAwait(false));
        if (pruned.Count > 0)
            TouchMaterials(project);

        // What the bridge applies is this revision; edits made while the sync awaits stay newer.
        var revision = project.MaterialsRevision;
        var sceneWrites = _sceneTracker.Generation(projectId);
        var specs = project.MaterialCustomizations.Where(e => !IsEmptyEntry(e)).Select(ToBridgeSpec).ToList();
        var groupSlots = await ExpandGroupSpecsAsync(project, avatarRoot, specs, cancellationToken).ConfigureAwait(false);
        progress?.Report(CustomizationStage.Syncing);
        var result = await _bridge.SyncMaterialOverridesAsync(avatarRoot, specs, cancellationToken: cancellationToken).ConfigureAwait(false);
        if (saveScene)
            await SaveSceneAfterSyncAsync("syncMaterialOverrides", cancellationToken).ConfigureAwait(false);

        var current = RequireProject(projectId);
        current.MaterialsSyncedRevision = revision;
        if (result.SkippedProps is { Count: > 0 } skipped)
        {
            var prunedSkipped = new List<string>();
            PruneSkippedProps(current, skipped, prunedSkipped, groupSlots);
            pruned.AddRange(prunedSkipped);
        }

        _sceneTracker.Record(current, SceneEditAreas.Materials, saveScene, sceneWrites);
        Touch(current);
        return new MaterialSyncResult(result.Applied, result.Restored, pruned, result.RestoreFailures,
            WipesHueLockSafety(current, specs, result.Restored));
    }
}
