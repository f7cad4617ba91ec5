using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Wardrobe;

public sealed partial class WardrobeService
{
    /// <summary>Brings the remembered blendshape weights back onto the worn outfit's live renderers.</summary>
    private async Task<bool> CarryShapesAsync(AvatarProject project, AppliedOutfit worn, string root, DateTimeOffset now,
        CancellationToken cancellationToken)
    {
        var live = await _bridge.ListBlendshapeStateAsync(root, cancellationToken).ConfigureAwait(false);
        return RecordCarried("shapes", ColorwayCarry.Adopt(project, worn, live, now));
    }

    /// <summary>Brings the remembered transform edits back onto the worn outfit's objects, read where they land.</summary>
    private async Task<bool> CarryTransformsAsync(AvatarProject project, AppliedOutfit worn, string root, DateTimeOffset now,
        CancellationToken cancellationToken)
    {
        var live = new Dictionary<string, BridgeTransformInfo>(StringComparer.Ordinal);
        foreach (var path in ColorwayCarry.TransformTargets(project, worn))
        {
            try
            {
                live[path] = await _bridge.GetTransformAsync(root, path, cancellationToken).ConfigureAwait(false);
            }
            catch (BridgeException e) when (e.Code == BridgeErrorCode.NotFound)
            {
                // An object the new colorway doesn't have keeps its memory for a later wear.
            }
        }

        return RecordCarried("transforms", ColorwayCarry.AdoptTransforms(project, worn, live, now));
    }

    /// <summary>
    /// Attaches the worn outfit's carriers where their remembered attachments were, and records
    /// them. True when the scene changed, so the carry ends with a save.
    /// </summary>
    private async Task<bool> CarryAttachmentsAsync(AvatarProject project, AppliedOutfit worn, string root, DateTimeOffset now,
        CancellationToken cancellationToken)
    {
        var carriers = await _bridge.ListAttachablesAsync(root, string.Empty, cancellationToken).ConfigureAwait(false);
        var moved = false;
        var carried = 0;
        foreach (var plan in ColorwayCarry.PlanAttachments(project, worn, carriers))
        {
            var landed = plan.Path;
            if (!plan.AlreadyThere)
            {
                var result = await _bridge.AttachToAnchorAsync(root, plan.Path, plan.AnchorId, plan.BonePath, cancellationToken)
                    .ConfigureAwait(false);
                FollowedOverrides.Adopt(project, result.Followed, now, _assets);
                landed = result.Path;
                moved = true;
            }

            ColorwayCarry.CommitAttachment(project, worn, plan, landed);
            carried++;
        }

        if (carried > 0)
        {
            project.AttachmentsRevision++;
            RecordCarried("attachments", new ColorwayCarryResult(carried, 0));
        }

        return moved;
    }

    /// <summary>Brings the remembered PhysBone selections back onto the worn outfit's live bone chains.</summary>
    private async Task<bool> CarryPhysicsAsync(AvatarProject project, AppliedOutfit worn, string root, DateTimeOffset now,
        CancellationToken cancellationToken)
    {
        var chains = await _bridge.ListBoneChainsAsync(root, cancellationToken).ConfigureAwait(false);
        return RecordCarried("physics", ColorwayCarry.AdoptPhysics(project, worn, chains, now));
    }

    /// <summary>Saves the scene the carry changed.</summary>
    private async Task<bool> SaveCarriedSceneAsync(AvatarProject project, IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken)
    {
        await SaveSceneAsync(progress, cancellationToken).ConfigureAwait(false);
        return true;
    }
}
