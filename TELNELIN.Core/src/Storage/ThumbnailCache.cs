/*
 * Fetches store thumbnails over HTTP, or copies local images, into one cache folder, naming each
 * file by the caller's key plus the source's extension. GetOrFetchAsync reuses an import item's
 * thumbnail file while it is still on disk, and otherwise fetches its page's thumbnail under a key
 * built from the item id. Failed fetches come back as null, not exceptions.
 */
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Storage;

/// <summary>
/// Store thumbnails kept as files in <see cref="AppPaths.ThumbnailCacheDirectory"/>, named by
/// the caller's key and the image's own extension.
/// </summary>
public sealed class ThumbnailCache(AppPaths paths, HttpClient http) : IThumbnailCache
{
    /// <inheritdoc />
    public async Task<string?> FetchAsync(Uri imageUrl, Uri? pageUrl, string key, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(imageUrl);
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, imageUrl);
            // Store image hosts serve their thumbnails to their own pages.
            request.Headers.Referrer = pageUrl;
            using var response = await http.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var bytes = await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
            // The extension comes from the URL path without its query, so ".../pic.png?w=200"
            // gives ".png"; a path with no extension is stored as ".img".
            var file = PathFor(key, Path.GetExtension(imageUrl.AbsolutePath));
            await File.WriteAllBytesAsync(file, bytes, cancellationToken).ConfigureAwait(false);
            return file;
        }
        catch (Exception error) when (error is HttpRequestException or IOException or UnauthorizedAccessException
            || error is TaskCanceledException && !cancellationToken.IsCancellationRequested)
        {
            // A cancellation the caller did not ask for, such as an HttpClient timeout, yields
            // null; the caller's own cancellation still propagates.
            return null;
        }
    }

    /// <inheritdoc />
    public Task<string?> GetOrFetchAsync(ImportItem item, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(item);
        // A recorded path whose file has since been deleted falls through and is fetched again.
        if (!string.IsNullOrEmpty(item.ThumbnailPath) && File.Exists(item.ThumbnailPath))
        {
            return Task.FromResult<string?>(item.ThumbnailPath);
        }

        return item.Page?.ThumbnailUrl is { } url
            ? FetchAsync(url, item.Page.Url, $"item-{item.Id:N}", cancellationToken)
            : Task.FromResult<string?>(null);
    }

    /// <inheritdoc />
    public string StoreLocal(string sourceFile, string key)
    {
        var file = PathFor(key, Path.GetExtension(sourceFile));
        File.Copy(sourceFile, file, overwrite: true);
        return file;
    }

    private string PathFor(string key, string extension) =>
        Path.Combine(paths.ThumbnailCacheDirectory, key + (string.IsNullOrEmpty(extension) ? ".img" : extension));
}
