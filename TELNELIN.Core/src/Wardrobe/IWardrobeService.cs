/*
 * Declares the wardrobe operations on a project identified by its Guid: putting on and taking off
 * a base and outfits, restoring and replaying changes, checking packages, preparing tests,
 * auditing materials, importing packages, and handling assets that break compilation. Most
 * long-running members return tasks, report WardrobeStage progress and accept cancellation, while
 * the synchronous members answer planning questions such as compatibility, slot conflicts and
 * which embedded packages to use.
 */
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Import;

namespace TELNELIN.Core.Wardrobe;

public interface IWardrobeService
{
    /// <summary>
    /// Only the project and asset ids are required; the prefab, scene root and package path default
    /// to null when the caller does not supply them.
    /// </summary>
    Task ApplyBaseAsync(Guid projectId, Guid assetId, string? prefabPath = null, string? sceneRoot = null, string? packagePath = null, IProgress<WardrobeStage>? progress = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike ApplyBaseAsync, this returns a WornOutfit for the outfit it put on.
    /// </summary>
    Task<WornOutfit> ApplyOutfitAsync(Guid projectId, Guid assetId, string? prefabPath = null, IProgress<WardrobeStage>? progress = null, CancellationToken cancellationToken = default);

    Task RemoveOutfitAsync(Guid projectId, Guid assetId, IProgress<WardrobeStage>? progress = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike RemoveOutfitAsync, this takes only the project id and no asset id.
    /// </summary>
    Task RemoveBaseAsync(Guid projectId, IProgress<WardrobeStage>? progress = null, CancellationToken cancellationToken = default);

    Task RestoreWardrobeAsync(Guid projectId, WardrobeChanges changes, IProgress<WardrobeStage>? progress = null, CancellationToken cancellationToken = default);

    Task<BaseEditionScene> ReadBaseEditionAsync(Guid projectId, BaseVersionRow edition, IProgress<WardrobeStage>? progress = null, CancellationToken cancellationToken = default);

    Task ReplayAsync(Guid projectId, IProgress<WardrobeStage>? progress = null, CancellationToken cancellationToken = default);

    Task<bool> EnsureProjectPackagesAsync(Guid projectId, IProgress<WardrobeStage>? progress = null, CancellationToken cancellationToken = default);

    IReadOnlyList<string> PackagesTelnelinCannotFetch(Guid projectId);

    /// <summary>Gets the project ready for an avatar test: its packages are installed, and the test is told which library items the avatar wears and which worn files are gone.</summary>
    Task<WardrobeTestPreparation> PrepareForTestAsync(Guid projectId, IProgress<WardrobeStage>? progress = null, CancellationToken cancellationToken = default);

    IReadOnlyList<EmbeddedPackageDecision> PlanEmbeddedPackages(Guid projectId, Guid assetId);

    Task<MaterialAuditResult> AuditMaterialsAsync(Guid projectId, CancellationToken cancellationToken = default);

    Task ImportLinkedCompanionsAsync(Guid projectId, Guid assetId, IProgress<WardrobeStage>? progress = null, CancellationToken cancellationToken = default);

    Task ImportAssetPackageAsync(Guid projectId, Guid assetId, string packageRelativePath, string probeAssetPath, IProgress<WardrobeStage>? progress = null, CancellationToken cancellationToken = default);

    OutfitCompatibility EvaluateCompatibility(Asset outfit, Asset baseAsset);

    IReadOnlyList<Asset> FindSlotConflicts(AvatarProject project, Asset candidate);

    CompileCulprit FindCompileCulprit(Guid projectId, IReadOnlyList<string> brokenPaths);

    /// <summary>
    /// Takes the same CompileCulprit type that FindCompileCulprit returns and reports no progress,
    /// unlike TakeOffCompileCulpritAsync.
    /// </summary>
    Task<WardrobeRollbackResult> RemoveCompileCulpritAsync(Guid projectId, CompileCulprit culprit, CancellationToken cancellationToken = default);

    Task<WardrobeRollbackResult> TakeOffCompileCulpritAsync(Guid projectId, CompileCulprit culprit, IProgress<WardrobeStage>? progress = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// This default body does nothing, so an implementer that holds no notices need not define this
    /// method.
    /// </summary>
    public void ReleaseHeldNotices(Guid projectId, bool tell)
    {
    }
}
