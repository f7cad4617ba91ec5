using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Customization;

/// <summary>Applies PhysBone selections into the project's Unity project
/// as real components, additions first then per-guid toggles. Mirrors the base
/// services' progress and state-invalidation rules exactly: the Unity editor
/// launches (or is confirmed running) first, verification runs through the
/// long-timeout bridge path before anything durable is persisted, and any scene
/// edit makes the Base, overlay, and utility usability checks stale because they share
/// the working scene. Finish never saves the scene — apply is left to the artist.</summary>
public partial interface ICustomizationService
{
    /// <summary>Applies every PhysBone target in one scene edit. Verification or
    /// confirmed per-component rollback leaves the project unchanged.</summary>
    Task<PhysBoneApplyResult> ApplyPhysBonesAsync(
        Guid projectId,
        IReadOnlyList<PhysBoneSelection> physBones,
        IProgress<CustomizationStage>? progress = null,
        CancellationToken cancellationToken = default);
}
