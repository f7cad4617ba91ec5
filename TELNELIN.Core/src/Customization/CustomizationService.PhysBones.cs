using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Customization;

public sealed partial class CustomizationService
{
    /// <summary>
    /// Applies the given selections in one scene edit. The editor is confirmed running first and every
    /// preset is resolved before the bridge call; the selections are stored only once the bridge has
    /// applied them, so a refused or failed apply leaves the project unchanged. The scene is not saved.
    /// </summary>
    public async Task<PhysBoneApplyResult> ApplyPhysBonesAsync(
        Guid projectId,
        IReadOnlyList<PhysBoneSelection> physBones,
        IProgress<CustomizationStage>? progress = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(physBones);
        AvatarProject project = RequireProject(projectId);
        string avatarRoot = RequireBase(project);
        RequireProvisioned(project);
        progress?.Report(CustomizationStage.StartingEditor);
        if (!await _editorHost.TryAdoptAsync(project.UnityProjectPath, cancellationToken).ConfigureAwait(false))
            throw new CustomizationException(CustomizationError.EditorNotRunning, "the avatar's editor is not running");

        // One bad preset id fails the apply before any bridge call.
        List<BridgePhysBonePresetSpec> specs = physBones
            .Select(s => PhysBonePresetCatalog.ToSpec(s)
                ?? throw new CustomizationException(CustomizationError.UnknownPreset, $"unknown PhysBones preset '{s.PresetId}'"))
            .ToList();
        long sceneWrites = _sceneTracker.Generation(projectId);
        progress?.Report(CustomizationStage.Syncing);
        BridgeSyncPhysBonesResult result = await _bridge.SyncPhysBonePresetsAsync(
            avatarRoot, specs, cancellationToken).ConfigureAwait(false);

        // Persisted only after the bridge applied them; the scene edit is left unsaved.
        AvatarProject current = RequireProject(projectId);
        current.PhysBoneSelections = physBones.ToList();
        current.PhysBonesRevision++;
        current.PhysBonesSyncedRevision = current.PhysBonesRevision;
        _sceneTracker.Record(current, SceneEditAreas.PhysBones, false, sceneWrites);
        Touch(current);
        return new PhysBoneApplyResult(result.Applied, result.DisabledAssetBones, result.ReenabledAssetBones);
    }
}
