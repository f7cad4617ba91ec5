using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.Core.History;

/// <summary>
/// The authored-state commit pipeline: each tab's apply or convert ends in
/// one of these calls, which syncs the authored state into the scene.
/// </summary>
public interface IRecipeSyncer {
    /// <summary>
    /// Progress may be null. Each stage of a wardrobe sync is reported through it.
    /// </summary>
    Task SyncWardrobeAsync(
        Guid projectId,
        WardrobeChanges changes,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken);
    /// <summary>
    /// The following syncs each push one area of the authored state for the project into the scene;
    /// they are awaited one at a time by the tab that commits.
    /// </summary>
    Task SyncMaterialsAsync(Guid projectId, CancellationToken cancellationToken);
    Task SyncBuiltInsAsync(Guid projectId, CancellationToken cancellationToken);
    Task SyncBlendshapesAsync(Guid projectId, CancellationToken cancellationToken);
    Task SyncPhysBonesAsync(Guid projectId, CancellationToken cancellationToken);

    Task SyncTogglesAsync(Guid projectId, CancellationToken cancellationToken);
    Task SyncTransformsAsync(Guid projectId, CancellationToken cancellationToken);

    /// <summary>
    /// Applies the selected standard socket bundles to the scene and removes
    /// those of cleared standards; <paramref name="previous" /> is the set that
    /// was in effect before this sync.
    /// </summary>
    Task SyncStandardSocketsAsync(Guid projectId, StandardSocketSet previous, CancellationToken cancellationToken);

    Task SyncGoGoLocoAsync(Guid projectId, CancellationToken cancellationToken);

    /// <summary>
    /// Reads the scene's current base-model edition. The default reports none.
    /// </summary>
    public Task<BaseEditionScene?> ReadBaseSceneAsync(
        Guid projectId,
        CancellationToken cancellationToken) => Task.FromResult<BaseEditionScene?>(null);

    /// <summary>
    /// The scene root the avatar test builds: the worn base's instance; null when no base is worn.
    /// </summary>
    Task<string?> EffectiveAvatarRootAsync(Guid projectId, CancellationToken cancellationToken);

    /// <summary>
    /// Releases the project's suppressed wardrobe notices; <paramref name="tell"/>
    /// says whether the release is announced. The default does nothing.
    /// </summary>
    public void ReleaseWardrobeNotices(Guid projectId, bool tell) { }
}
