using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Import;

/// <summary>
/// The library's intake: takes downloaded and hand-picked archives in as import items, extracts
/// them and makes them into library assets.
/// </summary>
public interface IImportIntakeService
{
    /// <summary>Raised when an item is added to the queue.</summary>
    event EventHandler<ImportItemEventArgs>? ItemAdded;

    /// <summary>Raised when a stored item changes.</summary>
    event EventHandler<ImportItemEventArgs>? ItemChanged;

    /// <summary>Raised when an item leaves the queue.</summary>
    event EventHandler<ImportItemEventArgs>? ItemRemoved;

    /// <summary>Raised when what the intake does with an item changes.</summary>
    event EventHandler<ImportItemActivityEventArgs>? ItemActivityChanged;

    /// <summary>Raised when a browser download reports progress.</summary>
    event EventHandler<ImportItemDownloadProgressEventArgs>? ItemDownloadProgressChanged;

    /// <summary>Raised when a mesh asset and its material package were paired.</summary>
    event EventHandler<CompanionPairedEventArgs>? CompanionPaired;

    /// <summary>Starts watching the downloads folder for finished archives.</summary>
    void StartWatching();

    /// <summary>Takes in a file the user picked; the new item.</summary>
    ImportItem RecordManualImport(string path);

    /// <summary>Opens an item for a browser download that is starting into <paramref name="path"/>.</summary>
    ImportItem BeginBrowserDownload(string path, StorePageMetadata? page);

    /// <summary>Notes the progress of the item's browser download.</summary>
    void ReportDownloadProgress(Guid itemId, long bytesReceived, long? totalBytes);

    /// <summary>The browser download into <paramref name="path"/> finished; its item is extracted.</summary>
    void CompleteBrowserDownload(string path, StorePageMetadata? page);

    /// <summary>The browser download into <paramref name="path"/> was interrupted; its item is dropped.</summary>
    void ReleaseBrowserDownload(string path);

    /// <summary>What the intake is doing with the item now.</summary>
    ImportActivity GetActivity(Guid itemId);

    /// <summary>The item's download progress, or null when it is not downloading.</summary>
    DownloadProgress? GetDownloadProgress(Guid itemId);

    /// <summary>Removes a finished or failed item from the queue.</summary>
    void Dismiss(ImportItem item);

    /// <summary>Removes the queued items whose archive is gone from disk.</summary>
    void RemoveMissing();

    /// <summary>Extracts every stored item that was left before extraction finished.</summary>
    Task ExtractPendingAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Imports the archive with a detection already settled: stores it in the library, extracts it
    /// and makes it an asset. The item, with its asset id when that worked; null when the file
    /// could not be taken in.
    /// </summary>
    Task<ImportItem?> ImportPreResolvedAsync(string path, DetectionResolution resolution,
        Action<Asset>? onBeforeStore = null, CancellationToken cancellationToken = default);

    /// <summary>Gives an asset the category or base the user chose; false when the asset is gone.</summary>
    bool Reassign(Guid assetId, DetectionResolution resolution);

    /// <summary>Runs detection on the asset again and stores the verdict unless the asset changed
    /// meanwhile; null when detection is not joined or the asset is gone.</summary>
    Task<RedetectOutcome?> RedetectAsync(Guid assetId, CancellationToken cancellationToken = default);

    /// <summary>Ranks the asset's prefabs again for the category it now has; false when nothing
    /// was stored.</summary>
    Task<bool> RankStaleAsync(Guid assetId, CancellationToken cancellationToken = default);
}
