namespace TELNELIN.Core.Storage;

using TELNELIN.Core.Bridge;

/// <summary>
/// Renders and consumes the pair of 3D-viewport thumbnails (full body and face)
/// kept for a project's avatar. Capture goes through the bridge's
/// <see cref="IUnityBridgeClient.CaptureViewportAsync"/>; the files live in
/// <see cref="AppPaths.AvatarThumbnailsDirectory"/>, keyed by project id.
/// </summary>
public sealed class AvatarThumbnailService : IAvatarThumbnailService
{
    private readonly IAvatarProjectRepository _projects;
    private readonly IUnityBridgeClient _bridge;
    private readonly AppPaths _paths;
    private readonly Telemetry.ISessionJournal? _journal;

    public AvatarThumbnailService(
        IAvatarProjectRepository projects,
        IUnityBridgeClient bridge,
        AppPaths paths,
        Telemetry.ISessionJournal? journal = null)
    {
        _projects = projects;
        _bridge = bridge;
        _paths = paths;
        _journal = journal;
    }

    private const int HeroWidth = 700;
    private const int HeroHeight = 640;

    private const int FaceWidth = 452;
    private const int FaceHeight = 256;

    /// <summary>
    /// Captures the full-body and face viewport thumbnails for a project's
    /// avatar. Each capture is written to a pending file and then moved into
    /// place. No-ops for a project that doesn't exist; if the project is gone
    /// once both captures finished, the files just written are removed.
    /// </summary>
    public async Task CaptureAsync(
        Guid projectId, CancellationToken cancellationToken = default)
    {
        // Checked before capturing so no bridge work is spent on an unknown project.
        if (_projects.Find(projectId) is null)
        {
            return;
        }

        await CaptureOneAsync(
            HeroPathFor(_paths, projectId), BridgeViewportPreset.FullBody,
            HeroWidth, HeroHeight, cancellationToken).ConfigureAwait(false);
        await CaptureOneAsync(
            FacePathFor(_paths, projectId), BridgeViewportPreset.Face,
            FaceWidth, FaceHeight, cancellationToken).ConfigureAwait(false);

        // Checked again because the project can be deleted while the two awaits run; without this
        // the freshly moved files would be orphaned.
        if (_projects.Find(projectId) is null)
        {
            DeleteFilesFor(_paths, projectId, _journal);
        }
    }

    /// <summary>
    /// A project counts as captured only when both images exist; one alone is treated as none.
    /// </summary>
    public bool HasCapture(Guid projectId) =>
        File.Exists(HeroPathFor(_paths, projectId)) &&
        File.Exists(FacePathFor(_paths, projectId));

    private async Task CaptureOneAsync(
        string finalPath, BridgeViewportPreset preset,
        int width, int height, CancellationToken cancellationToken)
    {
        // The bridge writes to a side file so a half-written capture never occupies the committed
        // name that loaders read.
        var pendingDestination = finalPath + ".pending";
        var result = await _bridge.CaptureViewportAsync(
            width, height, pendingDestination, preset, cancellationToken)
            .ConfigureAwait(false);

        // Move the finished capture over the committed slot, replacing any prior one.
        File.Move(result.Path, finalPath, overwrite: true);
    }

    public static string HeroPathFor(AppPaths paths, Guid projectId) =>
        Path.Combine(paths.AvatarThumbnailsDirectory, $"{projectId:N}-full.png");

    public static string FacePathFor(AppPaths paths, Guid projectId) =>
        Path.Combine(paths.AvatarThumbnailsDirectory, $"{projectId:N}-face.png");

    /// <summary>
    /// Removes this project's saved viewport thumbnails and any leftover
    /// pending files from a capture that never completed its move into place.
    /// </summary>
    public static void DeleteFilesFor(AppPaths paths, Guid projectId, Telemetry.ISessionJournal? journal = null)
    {
        // Deletes both committed files and both pending siblings, so cleanup also covers a capture
        // interrupted between write and move.
        foreach (var path in new[] { HeroPathFor(paths, projectId), FacePathFor(paths, projectId) })
        {
            BestEffortDelete.File(path, "homeCapture", journal);
            BestEffortDelete.File(path + ".pending", "homeCapture", journal);
        }
    }
}
