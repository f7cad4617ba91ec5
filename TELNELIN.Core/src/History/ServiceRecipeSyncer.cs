/*
 * Forwards each sync that a history revert needs to the customization, toggle or wardrobe service,
 * passing ids, progress and cancellation straight through. It keeps no state and imposes no order
 * of its own; any sequencing between these calls is left to the caller. Its one piece of local
 * logic is the avatar root lookup, which reads the stored project.
 */
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Toggles;
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.Core.History;

/// <summary>
/// Passes each revert step on to the service that owns that part of the project.
/// </summary>
public sealed class ServiceRecipeSyncer : IRecipeSyncer
{
    ICustomizationService customization;
    IToggleService toggles;
    IWardrobeService wardrobe;
    /// <summary>
    /// Optional. When it is null, EffectiveAvatarRootAsync returns null. It also returns null when
    /// no project is stored under the id or the project has no base instance name. The lookup runs
    /// synchronously and is wrapped in a completed task.
    /// </summary>
    IAvatarProjectRepository? projects;

    public ServiceRecipeSyncer(
        ICustomizationService customization,
        IToggleService toggles,
        IWardrobeService wardrobe,
        IAvatarProjectRepository? projects = null)
    {
        this.customization = customization;
        this.toggles = toggles;
        this.wardrobe = wardrobe;
        this.projects = projects;
    }

    /// <summary>
    /// Wardrobe changes go to the wardrobe service's restore call, which reports stages through the
    /// given progress and honours the token.
    /// </summary>
    public Task SyncWardrobeAsync(
        Guid projectId,
        WardrobeChanges changes,
        IProgress<WardrobeStage> progress,
        CancellationToken cancellationToken)
        => wardrobe.RestoreWardrobeAsync(projectId, changes, progress, cancellationToken);

    public Task<BaseEditionScene> ReadBaseSceneAsync(Guid projectId, CancellationToken cancellationToken)
        => wardrobe.ReadBaseEditionAsync(projectId, null, cancellationToken: cancellationToken);

    /// <summary>
    /// The worn base's instance name, which is the avatar root every other sync names too.
    /// </summary>
    public Task<string?> EffectiveAvatarRootAsync(Guid projectId, CancellationToken cancellationToken)
        => Task.FromResult(projects?.Find(projectId)?.BaseInstanceName);

    /// <summary>
    /// The tell flag is passed on unchanged; what happens to the held notices is up to the wardrobe
    /// service.
    /// </summary>
    public void ReleaseWardrobeNotices(Guid projectId, bool tell)
        => wardrobe.ReleaseHeldNotices(projectId, tell);

    /// <summary>
    /// Materials, built-ins, blendshapes, physbones and transforms are all synced with saveScene set,
    /// so each call saves as well as pushing state to its service.
    /// </summary>
    public Task SyncMaterialsAsync(Guid projectId, CancellationToken cancellationToken)
        => customization.SyncMaterialsAsync(projectId, saveScene: true, cancellationToken: cancellationToken);

    public Task SyncBuiltInsAsync(Guid projectId, CancellationToken cancellationToken)
        => customization.SyncBuiltInsAsync(projectId, saveScene: true, cancellationToken: cancellationToken);

    public Task SyncBlendshapesAsync(Guid projectId, CancellationToken cancellationToken)
        => customization.SyncBlendshapesAsync(projectId, saveScene: true, cancellationToken: cancellationToken);

    public Task SyncPhysBonesAsync(Guid projectId, CancellationToken cancellationToken)
        => customization.SyncPhysBonesAsync(projectId, saveScene: true, cancellationToken: cancellationToken);

    /// <summary>
    /// Unlike the customization syncs, this passes positional null and false to the toggle service
    /// rather than a named saveScene flag.
    /// </summary>
    public Task SyncTogglesAsync(Guid projectId, CancellationToken cancellationToken)
        => toggles.SyncAsync(projectId, null, false, cancellationToken);

    public Task SyncTransformsAsync(Guid projectId, CancellationToken cancellationToken)
        => customization.SyncTransformsAsync(projectId, saveScene: true, cancellationToken: cancellationToken);

    /// <summary>
    /// This method and GoGoLoco call the customization service's restore methods rather than its
    /// sync methods. They pass no saveScene flag, so whether they save is left to that service.
    /// Sockets are restored against the previous set supplied by the caller.
    /// </summary>
    public Task SyncStandardSocketsAsync(Guid projectId, StandardSocketSet previous,
        CancellationToken cancellationToken)
        => customization.RestoreStandardSocketsAsync(projectId, previous, cancellationToken);

    public Task SyncGoGoLocoAsync(Guid projectId, CancellationToken cancellationToken)
        => customization.RestoreGoGoLocoAsync(projectId, cancellationToken);
}
