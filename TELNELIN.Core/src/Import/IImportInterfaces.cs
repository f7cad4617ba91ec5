using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Import;

/// <summary>The store pages the user viewed lately, to match a finished download to its page.</summary>
public interface IRecentPageTracker
{
    /// <summary>Notes that the page was viewed.</summary>
    void Record(StorePageMetadata page);

    /// <summary>The pages viewed within <paramref name="maxAge"/>.</summary>
    IReadOnlyList<StorePageMetadata> GetRecent(TimeSpan maxAge);

    /// <summary>Forgets every page.</summary>
    void Clear();
}

/// <summary>Matches a downloaded file to the store page it most likely came from.</summary>
public interface IDownloadCorrelator
{
    /// <summary>The best match among <paramref name="recentPages"/>, with how sure it is.</summary>
    CorrelationResult Correlate(string fileName, DateTimeOffset completedAt, IReadOnlyList<StorePageMetadata> recentPages);
}

/// <summary>Watches the downloads folder for finished archives.</summary>
public interface IDownloadFolderWatcher : IDisposable
{
    /// <summary>Raised once for each archive that finished downloading.</summary>
    event EventHandler<ArchiveReadyEventArgs>? ArchiveReady;

    /// <summary>True while a folder is watched.</summary>
    bool IsRunning { get; }

    /// <summary>Starts watching <paramref name="folder"/>.</summary>
    void StartWatching(string folder);

    /// <summary>Stops watching.</summary>
    void StopWatching();
}

/// <summary>Records where detection needed help, so it can be improved.</summary>
public interface IDetectionTelemetry
{
    /// <summary>Records the user's answer to a detection that needed review.</summary>
    void RecordResolution(DetectionResult verdict, DetectionResolution resolution);

    /// <summary>Records a user's change of an asset's category or base.</summary>
    void RecordReassignment(DetectionResult verdict, DetectionResolution resolution);

    /// <summary>Records the shaders a detected package depends on.</summary>
    void RecordShaderDependencies(DetectionResult verdict);

    /// <summary>Records one detection's outcome.</summary>
    void RecordDetection(DetectionResult verdict, bool redetected);
}

/// <summary>
/// The extracted files of library assets: put back from the stored archive when they are gone,
/// and held while a caller works with them.
/// </summary>
public interface IExtractionCache
{
    /// <summary>Makes sure the asset's extracted files are on disk, re-extracting its stored
    /// archive when they are gone.</summary>
    Task<EnsureExtractedResult> EnsureExtractedAsync(Guid assetId, CancellationToken cancellationToken = default);

    /// <summary>Marks the asset's extracted files as in use until the result is disposed.</summary>
    IDisposable Pin(Guid assetId);
}

/// <summary>How <see cref="IExtractionCache.EnsureExtractedAsync"/> ended.</summary>
public enum EnsureExtractedOutcome
{
    /// <summary>The files were there already.</summary>
    Present,

    /// <summary>The files were put back from the archive.</summary>
    Rebuilt,

    /// <summary>The asset is not in the library any more.</summary>
    AssetGone,

    /// <summary>The asset has no stored archive to rebuild from.</summary>
    ArchiveMissing,

    /// <summary>The archive did not extract, or not to the files its baseline records.</summary>
    ArchiveCorrupt,

    /// <summary>The files extracted but could not be put in place.</summary>
    RebuildBlocked,
}

/// <summary>The outcome of <see cref="IExtractionCache.EnsureExtractedAsync"/>, with the failure
/// code of a failed rebuild.</summary>
public sealed record EnsureExtractedResult(EnsureExtractedOutcome Outcome, string? FailureCode = null)
{
    /// <summary>True when the asset's extracted files are on disk.</summary>
    public bool IsUsable => Outcome is EnsureExtractedOutcome.Present or EnsureExtractedOutcome.Rebuilt;
}

/// <summary>Unpacks a downloaded archive (.zip and the other archive formats, .unitypackage).</summary>
public interface IArchiveExtractor
{
    /// <summary>Extracts <paramref name="archivePath"/> into <paramref name="destination"/>; what came of it.</summary>
    Task<ExtractionOutcome> ExtractAsync(string archivePath, string destination, string? password = null, CancellationToken cancellationToken = default);
}

/// <summary>Reads a store product page's name, id and thumbnail.</summary>
public interface IStoreMetadataFetcher
{
    /// <summary>The page's metadata, or null when it could not be read.</summary>
    Task<StorePageMetadata?> FetchAsync(Uri productUrl, CancellationToken cancellationToken = default);
}
