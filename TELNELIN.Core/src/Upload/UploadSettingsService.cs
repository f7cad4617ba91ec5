using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Upload;

/// <summary>
/// The per-project records behind the avatar wizard's upload step, sole owner of
/// each.
///
/// <para>Every write here names its subject and goes through the project committer, so each change
/// lands in the project's history; an edit that changes nothing is skipped.</para>
/// </summary>
public sealed class UploadSettingsService(
    IAvatarProjectRepository projects,
    TimeProvider? timeProvider = null,
    IProjectCommitter? committer = null,
    IAssetRepository? assets = null) : IUploadSettingsService
{
    // Without a committer passed in, a private one over a fresh history ring; callers that pass
    // the same committer to several services make them share one ring.
    private readonly IProjectCommitter _committer = committer ?? new ProjectCommitter(projects, new ProjectHistories(), timeProvider);

    /// <summary>
    /// The upload-time mesh decimation switch -- reduce a mesh before it is
    /// sent.
    ///
    /// <para>Skipped when it changes nothing, because a no-op commit would rewrite the project for
    /// an edit that changed nothing.</para>
    /// </summary>
    /// <param name="projectId">The project whose record changes.</param>
    /// <param name="enabled">The new value.</param>
    /// <returns>Whether the switch was applied and saved -- false when no such project is in the list, or it already held <paramref name="enabled"/>.</returns>
    public bool SetOptimizeOnUpload(Guid projectId, bool enabled) => Edit(projectId, new HistoryStep(HistoryStepKind.UploadOptionSet, "OptimizeOnUpload", ""), project =>
    {
        // Returning false here stops the commit in Edit, so flipping a switch to its current value
        // adds no history entry.
        if (project.OptimizeOnUpload == enabled) { return false; }

        project.OptimizeOnUpload = enabled;
        return true;
    });

    /// <summary>
    /// The PhysBone-trim upload switch.
    /// </summary>
    /// <param name="projectId">The project whose record changes.</param>
    /// <param name="enabled">The new value.</param>
    /// <returns>Whether the switch was applied and saved.</returns>
    public bool SetPhysBoneTrimOnUpload(Guid projectId, bool enabled) => Edit(projectId, new HistoryStep(HistoryStepKind.UploadOptionSet, "PhysBoneTrimOnUpload", ""), project =>
    {
        // Same rule as the other switches: an unchanged value returns false, which skips both the
        // save and the history entry.
        if (project.PhysBoneTrimOnUpload == enabled) { return false; }

        project.PhysBoneTrimOnUpload = enabled;
        return true;
    });

    /// <summary>
    /// The skinned-merge upload switch -- combines skinned meshes that share one
    /// skeleton at upload.
    /// </summary>
    /// <param name="projectId">The project whose record changes.</param>
    /// <param name="enabled">The new value.</param>
    /// <returns>Whether the switch was applied and saved.</returns>
    public bool SetSkinnedMeshMergeOnUpload(Guid projectId, bool enabled) => Edit(projectId, new HistoryStep(HistoryStepKind.UploadOptionSet, "SkinnedMeshMergeOnUpload", ""), project =>
    {
        // The step's subject is the property name, so undo history labels this entry by that name.
        if (project.SkinnedMeshMergeOnUpload == enabled) { return false; }

        project.SkinnedMeshMergeOnUpload = enabled;
        return true;
    });

    /// <summary>
    /// The legacy lighting upload switch.
    /// </summary>
    /// <param name="projectId">The project whose record changes.</param>
    /// <param name="enabled">The new value.</param>
    /// <returns>Whether the switch was applied and saved.</returns>
    public bool SetLegacyDpsLightsOnUpload(Guid projectId, bool enabled) => Edit(projectId, new HistoryStep(HistoryStepKind.UploadOptionSet, "LegacyDpsLightsOnUpload", ""), project =>
    {
        // Unchanged value means no commit and no history entry.
        if (project.LegacyDpsLightsOnUpload == enabled) { return false; }

        project.LegacyDpsLightsOnUpload = enabled;
        return true;
    });

    /// <summary>
    /// The audio-variant trim upload switch.
    /// </summary>
    /// <param name="projectId">The project whose record changes.</param>
    /// <param name="enabled">The new value.</param>
    /// <returns>Whether the switch was applied and saved.</returns>
    public bool SetAudioVariantTrimOnUpload(Guid projectId, bool enabled) => Edit(projectId, new HistoryStep(HistoryStepKind.UploadOptionSet, "AudioVariantTrimOnUpload", ""), project =>
    {
        // Unchanged value means no commit and no history entry.
        if (project.AudioVariantTrimOnUpload == enabled) { return false; }

        project.AudioVariantTrimOnUpload = enabled;
        return true;
    });

    /// <summary>
    /// The attachment-socket budget upload switch.
    /// </summary>
    /// <param name="projectId">The project whose record changes.</param>
    /// <param name="enabled">The new value.</param>
    /// <returns>Whether the switch was applied and saved.</returns>
    public bool SetSocketBudgetOnUpload(Guid projectId, bool enabled) => Edit(projectId, new HistoryStep(HistoryStepKind.UploadOptionSet, "SocketBudgetOnUpload", ""), project =>
    {
        // Unchanged value means no commit and no history entry.
        if (project.SocketBudgetOnUpload == enabled) { return false; }

        project.SocketBudgetOnUpload = enabled;
        return true;
    });

    /// <summary>
    /// The off-at-rest upload switch.
    /// </summary>
    /// <param name="projectId">The project whose record changes.</param>
    /// <param name="enabled">The new value.</param>
    /// <returns>Whether the switch was applied and saved.</returns>
    public bool SetOffAtRestOnUpload(Guid projectId, bool enabled) => Edit(projectId, new HistoryStep(HistoryStepKind.UploadOptionSet, "OffAtRestOnUpload", ""), project =>
    {
        // Unchanged value means no commit and no history entry.
        if (project.OffAtRestOnUpload == enabled) { return false; }

        project.OffAtRestOnUpload = enabled;
        return true;
    });

    /// <summary>
    /// The skip-dormant PhysBones upload switch.
    /// </summary>
    /// <param name="projectId">The project whose record changes.</param>
    /// <param name="enabled">The new value.</param>
    /// <returns>Whether the switch was applied and saved.</returns>
    public bool SetDormantPhysBonesOnUpload(Guid projectId, bool enabled) => Edit(projectId, new HistoryStep(HistoryStepKind.UploadOptionSet, "DormantPhysBonesOnUpload", ""), project =>
    {
        // Unchanged value means no commit and no history entry.
        if (project.DormantPhysBonesOnUpload == enabled) { return false; }

        project.DormantPhysBonesOnUpload = enabled;
        return true;
    });

    /// <summary>
    /// The texture-compression upload switch.
    /// </summary>
    /// <param name="projectId">The project whose record changes.</param>
    /// <param name="enabled">The new value.</param>
    /// <returns>Whether the switch was applied and saved.</returns>
    public bool SetCompressTexturesOnUpload(Guid projectId, bool enabled) => Edit(projectId, new HistoryStep(HistoryStepKind.UploadOptionSet, "CompressTexturesOnUpload", ""), project =>
    {
        // Unchanged value means no commit and no history entry.
        if (project.CompressTexturesOnUpload == enabled) { return false; }

        project.CompressTexturesOnUpload = enabled;
        return true;
    });

    /// <summary>
    /// The triangle target this upload aims decimation at; null is the exact budget.
    /// </summary>
    /// <param name="projectId">The project whose record changes.</param>
    /// <param name="targetTriangles">The target, or null for the exact budget.</param>
    /// <returns>Whether the record was applied and saved.</returns>
    public bool SetDecimationTarget(Guid projectId, int? targetTriangles) => Edit(projectId, new HistoryStep(HistoryStepKind.UploadOptionSet, "DecimationTargetTriangles", ""), project =>
    {
        // Compared by effective value, so null and the exact budget's own number are one state.
        if (DecimationPresets.EffectiveTarget(project.DecimationTargetTriangles) == DecimationPresets.EffectiveTarget(targetTriangles)) { return false; }

        // The raw value is stored, not its effective target. So moving from null to the budget's
        // own number counts as no change and keeps null in the record.
        project.DecimationTargetTriangles = targetTriangles;
        return true;
    });

    /// <summary>
    /// The target height recorded for the upload, in metres; null clears it.
    /// </summary>
    /// <param name="projectId">The project whose record changes.</param>
    /// <param name="metres">The height, or null.</param>
    /// <returns>Whether the record was applied and saved.</returns>
    public bool SetTargetHeight(Guid projectId, double? metres) => Edit(projectId, new HistoryStep(HistoryStepKind.UploadOptionSet, "TargetHeightMeters", ""), project =>
    {
        // Nullable comparison: null against null counts as unchanged, while null against a number
        // counts as changed and commits.
        if (project.TargetHeightMeters == metres) { return false; }

        project.TargetHeightMeters = metres;
        return true;
    });

    /// <summary>
    /// The decimation bias of one renderer.
    /// </summary>
    public bool SetDecimationBias(Guid projectId, string rendererPath, double bias) => Edit(
        projectId,
        project => new HistoryStep(HistoryStepKind.UploadBiasSet, SubjectFor(project, rendererPath), "DecimationBiases"),
        project => UploadSettingEdits.ApplyDecimationBias(project.DecimationBiases, rendererPath, bias));

    /// <summary>
    /// The decimation hold mark for one renderer.
    /// </summary>
    /// <param name="projectId">The project whose record changes.</param>
    /// <param name="rendererPath">The renderer, by path.</param>
    /// <param name="hold">Whether this mesh keeps its geometry through decimation.</param>
    /// <returns>Whether the mark was applied and saved.</returns>
    public bool SetDecimationHold(Guid projectId, string rendererPath, bool hold) => Edit(
        projectId,
        project => new HistoryStep(HistoryStepKind.UploadBiasSet, SubjectFor(project, rendererPath), "DecimationBiases"),
        project => UploadSettingEdits.ApplyDecimationHold(project.DecimationBiases, rendererPath, hold));

    /// <summary>
    /// The texture tradeoff weight of one map slot.
    /// </summary>
    /// <param name="projectId">The project whose record changes.</param>
    /// <param name="rendererPath">The renderer, by path.</param>
    /// <param name="slot">The texture slot.</param>
    /// <param name="bias">The weight.</param>
    /// <returns>Whether the record was applied and saved.</returns>
    public bool SetTextureBias(Guid projectId, string rendererPath, int slot, double bias) => Edit(
        projectId,
        project => new HistoryStep(HistoryStepKind.UploadBiasSet, SubjectFor(project, rendererPath), "TextureBiases"),
        project => UploadSettingEdits.ApplyTextureBias(project.TextureBiases, rendererPath, slot, bias));

    /// <summary>
    /// The physbone upload weight of one bone set and whether it has been deliberately set.
    /// </summary>
    public bool SetPhysBoneWeight(Guid projectId, string rootPath, double weight, bool handTuned) => Edit(
        projectId,
        project => new HistoryStep(HistoryStepKind.UploadBiasSet, SubjectFor(project, rootPath), "PhysBoneWeights"),
        project => UploadSettingEdits.ApplyPhysBoneWeight(project.PhysBoneWeights, rootPath, weight, handTuned));

    /// <summary>
    /// The attachment-socket score of one absolute hierarchy path and whether it has been
    /// deliberately set.
    /// </summary>
    public bool SetSocketWeight(Guid projectId, string path, double weight, bool owned) => Edit(
        projectId,
        project => new HistoryStep(HistoryStepKind.UploadBiasSet, SubjectFor(project, path), "SocketWeights"),
        project => UploadSettingEdits.ApplySocketWeight(project.SocketWeights, path, weight, owned));

    /// <summary>
    /// Finds the project by identifier, runs its edit and commits if the edit applied. <c>false</c> when the
    /// identifier does not match a project, because then <paramref name="edit" /> never runs, or when the edit
    /// changed nothing.
    /// </summary>
    /// <param name="projectId">The project whose record changes.</param>
    /// <param name="step">What changed, for the edit ring.</param>
    /// <param name="edit">The record change.</param>
    /// <returns>Whether <paramref name="edit"/> ran and changed something.</returns>
    private bool Edit(Guid projectId, HistoryStep step, Func<AvatarProject, bool> edit) => Edit(projectId, project => step, edit);

    /// <summary>
    /// Finds the project by identifier, runs its edit and commits if the edit applied. <c>false</c> when the
    /// identifier does not match a project, because then <paramref name="edit" /> never runs, or when the edit
    /// changed nothing.
    /// </summary>
    /// <param name="projectId">The project whose record changes.</param>
    /// <param name="step">What changed, for the edit ring, named from the edited project — so the label draws the item's own name rather than a path a renamed item could never be found by.</param>
    /// <param name="edit">The record change.</param>
    /// <returns>Whether <paramref name="edit" /> ran and changed something.</returns>
    private bool Edit(Guid projectId, Func<AvatarProject, HistoryStep> step, Func<AvatarProject, bool> edit)
    {
        // The edit mutates the loaded project in place. When it returns false nothing is
        // committed, so an edit must report false only when it truly left the record untouched.
        if (projects.Find(projectId) is not { } project || !edit(project)) { return false; }

        // The step is built after the edit has run, so the subject is named from the project as
        // edited, not as loaded.
        _committer.Commit(project, step(project));
        return true;
    }

    /// <summary>
    /// What a costing or weighting edit is about, for naming its entry: the outfit item that
    /// owns the path, by that item's own name, else the path.
    /// </summary>
    /// <param name="project">The project holding the path.</param>
    /// <param name="path">The path as recorded.</param>
    private string SubjectFor(AvatarProject project, string path) => OutfitOwnership.ItemRootName(project, path, assets) ?? HistorySubjects.Leaf(path);
}
