using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Storage;

/// <summary>Local copies of store thumbnails, kept in the thumbnail cache folder.</summary>
public interface IThumbnailCache
{
    /// <summary>Downloads the image at <paramref name="imageUrl"/> into the cache under
    /// <paramref name="key"/>; the stored path, or null when it could not be fetched.</summary>
    Task<string?> FetchAsync(Uri imageUrl, Uri? pageUrl, string key, CancellationToken cancellationToken = default);

    /// <summary>The import item's cached thumbnail, fetched from its store page's thumbnail when
    /// not cached yet; null when it has none.</summary>
    Task<string?> GetOrFetchAsync(ImportItem item, CancellationToken cancellationToken = default);

    /// <summary>Copies a local image file into the cache under <paramref name="key"/>; the stored path.</summary>
    string StoreLocal(string sourceFile, string key);
}
