namespace TELNELIN.Core.Wardrobe;

using TELNELIN.Core.Domain;

public sealed partial class WardrobeService : IWardrobeService
{
    /// <summary>
    /// Builds the failure for a base prefab that is not a usable avatar. The half-made
    /// instance is deleted and the copy this apply imported is rolled back first; the
    /// returned exception then tells a legacy VRChat SDK2 avatar apart from a prefab with
    /// no VRC Avatar Descriptor, and carries what the rollback removed.
    /// </summary>
    private async Task<WardrobeException> NotAnAvatarFailureAsync(
        AvatarProject project,
        string instanceName,
        ApplyPlan plan,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken,
        Asset asset)
    {
        // The half-made instance is removed before any rollback or probing, so every failure
        // returned here leaves no instance behind.
        await TryDeleteInstanceAsync(project, instanceName).ConfigureAwait(false);

        WardrobeRollbackResult? rollback = null;
        if (plan.ImportedCopy is { } importedCopy && project.UnityProjectPath is { } unityProjectPath)
        {
            // Rollback only runs when this apply imported a copy and the project has a Unity path;
            // otherwise the result stays null and the message reports nothing rolled back.
            progress?.Report(WardrobeStage.RollingBackImport);
            var footprint = FootprintOf(project, importedCopy);
            rollback = await RollbackImportAsync(
                unityProjectPath, footprint.Created, RollbackCauseNoDescriptor, cancellationToken, true, footprint.Kept)
                .ConfigureAwait(false);
            // Footprints are dropped after the rollback so a later apply does not reuse records of
            // files that were just removed.
            ForgetFootprints(project);
        }

        // Only a prefab that never resolved to a scene is probed for the SDK2 base.
        var legacySdk2 = plan.Scene is null
            && await TryRecognizeLegacySdk2Async(asset, plan.PrefabPath, cancellationToken).ConfigureAwait(false);
        var rolledBack = rollback is null
            ? "nothing rolled back"
            : $"rolled back {rollback.RemovedRoots.Count} root(s)";

        // Any prefab not recognized as SDK2, including one that resolved to a scene, is reported
        // as lacking a descriptor.
        if (!legacySdk2)
        {
            return new WardrobeException(WardrobeError.BaseNotAvatar,
                $"'{plan.PrefabPath}' has no VRC Avatar Descriptor on its root, {rolledBack}", null)
            {
                Rollback = rollback,
            };
        }

        return new WardrobeException(WardrobeError.LegacySdk2Base,
            $"'{plan.PrefabPath}' is a VRChat SDK2 avatar, which VRChat no longer accepts, {rolledBack}", null)
        {
            Rollback = rollback,
        };
    }
}
