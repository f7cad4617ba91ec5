using TELNELIN.Core.Settings;

namespace TELNELIN.Core.Storage;

/// <summary>
/// Moves managed archives that still sit in the download cache into the library, one subfolder
/// per asset (<see cref="LibraryStorage.DestinationFor"/>), and points their assets at the new
/// place. Run at start, before pending extractions resume.
/// </summary>
public sealed class ManagedStorageMigrator(AppPaths paths, IAppSettingsService settings, IAssetRepository assets)
{
    /// <summary>Moves every such archive; how many were moved. An archive that cannot be moved
    /// now stays where it is and is tried again on the next run.</summary>
    public Task<int> MigrateAsync(CancellationToken cancellationToken = default) => Task.Run(() =>
    {
        var current = settings.Current;
        var root = LibraryStorage.Resolve(current, paths);
        var moved = 0;
        foreach (var asset in assets.GetAll())
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!asset.ManagedArchive || string.IsNullOrEmpty(asset.ArchivePath) || !File.Exists(asset.ArchivePath)
                || LibraryStorage.Classify(asset.ArchivePath, current, paths) != PayloadLocation.DownloadCache)
            {
                continue;
            }

            var destination = LibraryStorage.DestinationFor(root, asset.Id, Path.GetFileName(asset.ArchivePath));
            try
            {
                LibraryStorage.CopyIn(asset.ArchivePath, destination);
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException)
            {
                continue;
            }

            var old = asset.ArchivePath;
            asset.ArchivePath = destination;
            assets.Upsert(asset);
            try
            {
                File.Delete(old);
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException)
            {
                // The library copy is the one in use; the cache copy is left for the cache to age out.
            }

            moved++;
        }

        return moved;
    }, cancellationToken);
}
