namespace TELNELIN.Core.Storage;

/// <summary>The hero and face pictures of an avatar project, captured from the editor.</summary>
public interface IAvatarThumbnailService
{
    /// <summary>Captures both pictures of the project's avatar.</summary>
    Task CaptureAsync(Guid projectId, CancellationToken cancellationToken = default);

    /// <summary>True when both pictures of the project exist.</summary>
    bool HasCapture(Guid projectId);
}
