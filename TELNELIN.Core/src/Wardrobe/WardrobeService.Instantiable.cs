using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Wardrobe;

public sealed partial class WardrobeService
{
    /// <summary>
    /// Makes the plan placeable: its package is imported when its landing asset is not in the
    /// project yet, and a scene placement is promoted into a prefab of the detected root. Returns the
    /// plan to instantiate, carrying what this step imported so a refused body can roll it back.
    /// </summary>
    private async Task<ApplyPlan> EnsureInstantiableAsync(
        AvatarProject project,
        ApplyPlan plan,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken)
    {
        var imported = await EnsurePackageImportedAsync(project, plan, progress, cancellationToken).ConfigureAwait(false);
        if (imported is not null)
        {
            plan = plan with { ImportedCopy = imported, Imported = true, ForceImport = false };
        }

        if (plan.Scene is not { } scene)
        {
            return plan;
        }

        progress?.Report(WardrobeStage.PromotingScene);
        BridgePromoteSceneAvatarResult promoted;
        try
        {
            promoted = await _bridge.PromoteSceneAvatarAsync(scene.ScenePath, scene.Root, cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException refusal) when (ScenePromotionRefusals.FromReason(refusal.Reason) is not null)
        {
            throw (await ScenePromotionFailureAsync(project, scene, plan.ImportedCopy, refusal, progress, cancellationToken)
                .ConfigureAwait(false))!;
        }

        // A promotion of some other root than the one detected is taken back rather than worn.
        if (!IsDetectionRoot(promoted, scene.Root))
        {
            await RemovePromotedAsync(project, promoted, cancellationToken).ConfigureAwait(false);
            throw new WardrobeException(
                WardrobeError.ScenePromotionFailed,
                $"promoting the avatar in '{scene.ScenePath}' placed '{promoted.Root}', not the detected root", null)
            {
                PromotionRefusal = ScenePromotionRefusal.AmbiguousRoot,
                SceneFacts = FactsOf(scene, promoted.Roots.Count, retried: false),
            };
        }

        if (promoted.StrippedMissingScripts > 0)
        {
            _strippedMissingScripts[project.Id] = promoted.StrippedMissingScripts;
        }

        return plan with { PrefabPath = promoted.PrefabPath };
    }
}
