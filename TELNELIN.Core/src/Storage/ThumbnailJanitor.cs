using System.IO;

namespace TELNELIN.Core.Storage;

/// <summary>
///  Keeps the thumbnail cache from growing monotonically: unreferenced cache files are
///  removed once they are past a grace period, and by-id texture thumbnails once they
///  have not been written for a long time.
/// </summary>
public sealed class ThumbnailJanitor(
    AppPaths paths,
    IAssetRepository assets,
    IImportItemRepository items,
    TimeProvider? timeProvider = null) : IThumbnailJanitor
{
    private readonly TimeProvider _time = timeProvider ?? TimeProvider.System;

    /// <summary>
    /// Files newer than this are kept even when unreferenced, so a thumbnail written just before
    /// its asset or item record is saved survives a sweep.
    /// </summary>
    private static readonly TimeSpan ReconcileGrace = TimeSpan.FromHours(1);

    private static readonly TimeSpan TextureThumbnailMaxAge = TimeSpan.FromDays(30);

    /// <summary>
    /// Null, empty or out-of-cache paths are ignored, so a path shared with or outside the cache is
    /// never deleted here.
    /// </summary>
    public void DeleteIfUnreferenced(string? thumbnailPath)
    {
        if (string.IsNullOrEmpty(thumbnailPath) || !IsInsideCache(thumbnailPath, out string fullPath))
        {
            return;
        }

        // Rebuilds the referenced set from every asset and item on each call; the comparison is on
        // full paths, case-insensitive.
        if (!ReferencedThumbnailPaths().Contains(fullPath))
        {
            TryDelete(fullPath);
        }
    }

    public Task SweepAsync(CancellationToken cancellationToken = default) => Task.Run(
        () =>
        {
            DateTimeOffset now = _time.GetUtcNow();
            HashSet<string> referenced = ReferencedThumbnailPaths();
            foreach (string file in TryEnumerateFiles(paths.ThumbnailCacheDirectory))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Both sides are normalised with GetFullPath so relative and absolute spellings of
                // one file match.
                if (!referenced.Contains(Path.GetFullPath(file)) &&
                    now - GetLastWriteTimeUtc(file) > ReconcileGrace)
                {
                    TryDelete(file);
                }
            }

            // Texture thumbnails are not referenced by any asset or item, so they are
            // cleaned by age alone: only files not written within the bound are removed.
            foreach (string file in TryEnumerateFiles(paths.TextureThumbnailsDirectory))
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (now - GetLastWriteTimeUtc(file) > TextureThumbnailMaxAge)
                {
                    TryDelete(file);
                }
            }
        },
        cancellationToken);

    private HashSet<string> ReferencedThumbnailPaths()
    {
        // Case-insensitive to match the OrdinalIgnoreCase prefix check in IsInsideCache.
        HashSet<string> referenced = new(StringComparer.OrdinalIgnoreCase);
        foreach (string? thumbnailPath in assets.GetAll().Select(a => a.ThumbnailPath)
                     .Concat(items.GetAll().Select(i => i.ThumbnailPath)))
        {
            if (!string.IsNullOrEmpty(thumbnailPath))
            {
                referenced.Add(Path.GetFullPath(thumbnailPath));
            }
        }

        return referenced;
    }

    private bool IsInsideCache(string path, out string fullPath)
    {
        fullPath = Path.GetFullPath(path);
        string cache = Path.GetFullPath(paths.ThumbnailCacheDirectory);
        // The trailing separator keeps a sibling such as "cache2" from passing as inside "cache",
        // and rejects the cache directory itself.
        return fullPath.StartsWith(cache + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
    }

    private static IEnumerable<string> TryEnumerateFiles(string directory)
    {
        try
        {
            // Enumeration is lazy, so errors raised while iterating are not caught here and reach
            // the sweep's task.
            return Directory.EnumerateFiles(directory);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Thumbnail sweep is best-effort maintenance, never a data source.
            return [];
        }
    }

    private static DateTimeOffset GetLastWriteTimeUtc(string file)
    {
        try
        {
            // For a missing file this returns a fixed early time rather than throwing, which makes
            // it old enough to pass the age checks.
            return File.GetLastWriteTimeUtc(file);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A file we cannot stat is never eligible for cleanup.
            return DateTimeOffset.MaxValue;
        }
    }

    private static void TryDelete(string file)
    {
        try
        {
            File.Delete(file);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // In use — the next sweep retries.
        }
    }
}
