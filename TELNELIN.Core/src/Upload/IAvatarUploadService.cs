using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Upload;

/// <summary>
/// Publishes a dressed avatar copy from the open Editor. The user's project is
/// never the upload root: we make a throwaway copy, clean it, stamp it, build
/// from that, and delete it. VRC-editor-only operations run only against an
/// isolated throwaway project to avoid any permanent changes such as auth
/// prompts, restart loops, loss of unsaved work, or stray builds. Build and
/// publish never run against the live editor session or the project.
/// </summary>
public interface IAvatarUploadService
{
    /// <summary>True while one of this service's operations is in flight.</summary>
    bool IsUploading { get; }

    /// <summary>What the combined build allows, read once from the editor.</summary>
    Task<BridgeUploadAgreement> GetAgreementAsync(CancellationToken cancellationToken = default);

    /// <summary>Read renderer thumbnails from the selected body (avatars only).</summary>
    Task<string?> CaptureThumbnailAsync(Guid projectId, CancellationToken cancellationToken = default);

    /// <summary>
    /// A clean build and publish from a throwaway copy of the project, preserving
    /// the user's saved work and current play position.
    /// </summary>
    Task<AvatarUploadResult> UploadAsync(
        Guid projectId,
        AvatarUploadOptions options,
        IProgress<AvatarUploadProgress>? progress = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Update the listing's metadata and thumbnail by publishing a throwaway copy presented as the
    /// avatar. The SDK withholds the byte-for-byte check from a presented upload, so the package travels
    /// as received and the listing's own version carries on. Taking it byte-for-byte would hold the
    /// update against a difference nobody asked for. Defenses turn off for this too since the throwaway
    /// exists only to be deleted.
    /// </summary>
    Task<AvatarUploadResult> UpdateMetadataAsync(
        Guid projectId,
        AvatarUploadOptions options,
        IProgress<AvatarUploadProgress>? progress = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Answers synchronously, so it can be called before starting an upload and its UploadPlan
    /// inspected without awaiting anything.
    /// </summary>
    UploadPlan PlanUpload(Guid projectId);
    /// <summary>
    /// Takes its own token, separate from the one passed to the operation it cancels, so a caller
    /// can still bound how long the cancel request waits.
    /// </summary>
    Task CancelAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Bring the body's files running and the project running before anything is edited.
    /// Assigning an avatar with the Editor off used to clear the assignment and orphan
    /// the selected files. This is a half-step, not a gate. Running the Wardrobe
    /// afterwards restarts the editor, so the user must be warned it will.
    /// </summary>
    Task EnsureEditorReadyAsync(Guid projectId, CancellationToken cancellationToken = default);
}
