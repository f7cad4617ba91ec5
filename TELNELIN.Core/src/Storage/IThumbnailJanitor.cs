namespace TELNELIN.Core.Storage;

/// <summary>Removes cached thumbnail files that nothing refers to any more.</summary>
public interface IThumbnailJanitor
{
    /// <summary>Deletes the thumbnail file unless an asset or import item still refers to it.</summary>
    void DeleteIfUnreferenced(string? thumbnailPath);

    /// <summary>Deletes every thumbnail file in the cache that nothing refers to.</summary>
    Task SweepAsync(CancellationToken cancellationToken = default);
}
