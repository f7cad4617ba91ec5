/*
 * Takes archives in from three routes (a file picked by hand, a download in the store browser, and
 * a finished file the downloads-folder watcher reports), records each as an ImportItem, extracts
 * it under the shared ExtractionGate and, when an analyzer is supplied, detects what it is and
 * promotes it to an Asset. Background work runs StartExtraction, then ExtractAsync, then
 * DetectAndPromoteAsync, then PromoteAsync. ImportPreResolvedAsync goes straight to PromoteAsync
 * with the user's resolution. Each item change goes through Add, Save or Remove, which write the
 * repository and then raise the matching event. Activity and download progress live only in two
 * in-memory dictionaries keyed by item id.
 */
using System.Collections.Concurrent;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Ledger;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Import;

/// <summary>
/// The library's intake. Archives come in three ways — picked by hand, downloaded in the store
/// browser, or found finished in the downloads folder — and each becomes an
/// <see cref="ImportItem"/> that is extracted into the extraction cache. An import with its
/// detection already settled (<see cref="ImportPreResolvedAsync"/>) is stored in the library, one
/// folder per asset, extracted there and made into an <see cref="Asset"/> at once.
/// </summary>
public sealed class ImportIntakeService : IImportIntakeService, IDisposable
{
    /// <summary>
    /// Compared case-insensitively by IsUnityPackage; such a package is never extracted and is used
    /// as the payload as it is.
    /// </summary>
    private const string UnityPackageExtension = ".unitypackage";

    private readonly AppPaths _paths;
    private readonly IAppSettingsService _settings;
    private readonly IImportItemRepository _items;
    private readonly IAssetRepository _assets;
    private readonly IArchiveExtractor _extractor;
    private readonly ExtractionGate _gate;
    private readonly IDownloadFolderWatcher _watcher;
    private readonly IDownloadCorrelator _correlator;
    private readonly IRecentPageTracker _pages;
    private readonly IDetectionTelemetry _detectionTelemetry;
    private readonly ISessionJournal _journal;
    private readonly TimeProvider _time;
    /// <summary>
    /// Optional. Without it, a new base name in a resolution is ignored and resolution.TargetBase
    /// is used.
    /// </summary>
    private readonly IBaseRegistrar? _userBases;
    /// <summary>
    /// Optional. Without it, items stop at Extracted and are never made into assets, RedetectAsync
    /// returns null and RankStaleAsync returns false.
    /// </summary>
    private readonly IAssetAnalyzer? _analyzer;
    /// <summary>
    /// Optional. Without it, PairCompanions returns at once and no asset is paired.
    /// </summary>
    private readonly ICompanionPairing? _pairing;
    /// <summary>
    /// Holds only activities other than None. SetActivity removes the entry when an item goes idle,
    /// so a missing key reads as None.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, ImportActivity> _activity = new();
    /// <summary>
    /// Latest progress of each browser download, dropped when the download completes or is
    /// released.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, DownloadProgress> _downloads = new();

    public ImportIntakeService(
        AppPaths paths,
        IAppSettingsService settings,
        IImportItemRepository items,
        IAssetRepository assets,
        IArchiveExtractor extractor,
        ExtractionGate gate,
        IDownloadFolderWatcher watcher,
        IDownloadCorrelator correlator,
        IRecentPageTracker pages,
        IDetectionTelemetry detectionTelemetry,
        ISessionJournal journal,
        TimeProvider time,
        IBaseRegistrar? userBases = null,
        IAssetAnalyzer? analyzer = null,
        ICompanionPairing? pairing = null)
    {
        _paths = paths;
        _settings = settings;
        _items = items;
        _assets = assets;
        _extractor = extractor;
        _gate = gate;
        _watcher = watcher;
        _correlator = correlator;
        _pages = pages;
        _detectionTelemetry = detectionTelemetry;
        _journal = journal;
        _time = time;
        _userBases = userBases;
        _analyzer = analyzer;
        _pairing = pairing;
    }

    public event EventHandler<ImportItemEventArgs>? ItemAdded;
    public event EventHandler<ImportItemEventArgs>? ItemChanged;
    public event EventHandler<ImportItemEventArgs>? ItemRemoved;
    public event EventHandler<ImportItemActivityEventArgs>? ItemActivityChanged;
    public event EventHandler<ImportItemDownloadProgressEventArgs>? ItemDownloadProgressChanged;

    public event EventHandler<CompanionPairedEventArgs>? CompanionPaired;

    /// <inheritdoc />
    public void StartWatching()
    {
        // Throws when the settings name no downloads folder, before any handler is attached.
        var folder = DownloadsFolder.Resolve(_settings.Current, _paths)
            ?? throw new ArgumentException("no downloads folder is configured for this instance");
        // Removing first means a second StartWatching call does not attach the handler twice,
        // which would take each finished archive in twice.
        _watcher.ArchiveReady -= OnArchiveReady;
        _watcher.ArchiveReady += OnArchiveReady;
        _watcher.StartWatching(folder);
    }

    /// <inheritdoc />
    public ImportItem RecordManualImport(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        // The item starts as Downloaded. Extraction runs in the background on this same instance,
        // so the returned object keeps changing after the call returns.
        var item = NewItem(path, ImportSource.Manual);
        Add(item);
        StartExtraction(item);
        return item;
    }

    /// <inheritdoc />
    public ImportItem BeginBrowserDownload(string path, StorePageMetadata? page)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        var item = NewItem(path, ImportSource.BrowserDownload);
        // Downloading keeps the item out of ExtractPendingAsync and RemoveMissing. It also makes
        // OnArchiveReady skip the watcher's report of the same path. Nothing is extracted until
        // CompleteBrowserDownload.
        item.Status = ImportStatus.Downloading;
        item.ManagedArchive = true;
        item.Page = page;
        item.MetadataConfidence = page is null ? MetadataConfidence.None : MetadataConfidence.Confirmed;
        Add(item);
        return item;
    }

    /// <inheritdoc />
    public void ReportDownloadProgress(Guid itemId, long bytesReceived, long? totalBytes)
    {
        // Overwrites any earlier figure; only the most recent report is kept.
        var progress = new DownloadProgress(bytesReceived, totalBytes);
        _downloads[itemId] = progress;
        ItemDownloadProgressChanged?.Invoke(this, new ImportItemDownloadProgressEventArgs(itemId, progress));
    }

    /// <inheritdoc />
    public void CompleteBrowserDownload(string path, StorePageMetadata? page)
    {
        // Only a pending item still in Downloading status matches. A repeated completion for the
        // same path therefore finds nothing, because the first call set it to Downloaded.
        if (Downloading(path) is not { } item)
        {
            return;
        }

        _downloads.TryRemove(item.Id, out _);
        item.Status = ImportStatus.Downloaded;
        // A null page keeps the page given when the download began.
        item.Page = page ?? item.Page;
        // Size is read now because at BeginBrowserDownload the file was still partial. It is 0
        // when the file is gone.
        item.SizeBytes = File.Exists(path) ? new FileInfo(path).Length : 0;
        Save(item);
        StartExtraction(item);
    }

    /// <inheritdoc />
    public void ReleaseBrowserDownload(string path)
    {
        if (Downloading(path) is { } item)
        {
            _downloads.TryRemove(item.Id, out _);
            Remove(item);
        }
    }

    /// <inheritdoc />
    public ImportActivity GetActivity(Guid itemId) =>
        _activity.TryGetValue(itemId, out var activity) ? activity : ImportActivity.None;

    /// <inheritdoc />
    public DownloadProgress? GetDownloadProgress(Guid itemId) =>
        _downloads.TryGetValue(itemId, out var progress) ? progress : null;

    /// <inheritdoc />
    public void Dismiss(ImportItem item)
    {
        ArgumentNullException.ThrowIfNull(item);
        Remove(item);
    }

    /// <inheritdoc />
    public void RemoveMissing()
    {
        foreach (var item in _items.GetPending())
        {
            // The archive path is preferred; a folder payload counts as present. Items with
            // neither path set, and items still downloading, are kept.
            var payload = item.ArchivePath ?? item.SourcePath;
            if (item.Status != ImportStatus.Downloading && payload is not null && !File.Exists(payload) && !Directory.Exists(payload))
            {
                Remove(item);
            }
        }
    }

    /// <inheritdoc />
    public async Task ExtractPendingAsync(CancellationToken cancellationToken = default)
    {
        // Only Downloaded items are taken. Items left at Extracted, Detected or NeedsPassword are
        // not run again. Each item is awaited before the next starts.
        foreach (var item in _items.GetPending().Where(i => i.Status == ImportStatus.Downloaded))
        {
            await ExtractAsync(item, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <inheritdoc />
    public async Task<ImportItem?> ImportPreResolvedAsync(string path, DetectionResolution resolution,
        Action<Asset>? onBeforeStore = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(resolution);
        // File.Exists is false for a folder, so this route only ever promotes a file and
        // PromoteAsync never uses a folder in place from here.
        if (!File.Exists(path))
        {
            return null;
        }

        var item = NewItem(path, ImportSource.Manual);
        Add(item);
        // The item is recorded as Ready with no asset id and nothing extracted.
        if (resolution.NotAnAsset)
        {
            item.Status = ImportStatus.Ready;
            Save(item);
            return item;
        }

        // Stands in until PromoteAsync runs the analyzer. When an analyzer is present, its verdict
        // replaces this whole object, Confidence included.
        var detection = new DetectionResult
        {
            Category = resolution.Category ?? AssetCategory.Unknown,
            MainPrefabPath = resolution.MainPrefabPath,
            Confidence = 1,
            ResolvedByUser = true,
        };
        return await PromoteAsync(item, path, detection, resolution, onBeforeStore, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Makes the item an asset: the archive is stored in the library, one folder per asset, and
    /// extracted there (a .unitypackage stays as it is, a folder is used in place); the asset
    /// carries <paramref name="detection"/>, with the category and base the resolution settles
    /// when there is one. The same download taken in again replaces its earlier asset rather than
    /// landing beside it.
    /// </summary>
    private async Task<ImportItem> PromoteAsync(ImportItem item, string path, DetectionResult detection,
        DetectionResolution? resolution, Action<Asset>? onBeforeStore, CancellationToken cancellationToken)
    {
        SetActivity(item.Id, ImportActivity.Promoting);
        try
        {
            // A folder is its own extraction: no archive, no fingerprint, and a fresh asset id.
            var inPlace = Directory.Exists(path);
            var assetId = Guid.NewGuid();
            if (!inPlace)
            {
                // Length plus file hash. An existing asset whose archive fingerprint matches lends
                // its id, so taking the same download in twice gives the same id and the later
                // Upsert replaces that asset.
                var fingerprint = (new FileInfo(path).Length, IntegrityBaseline.HashFile(path));
                assetId = _assets.GetAll().FirstOrDefault(a => IntegrityBaseline.ArchiveFingerprint(a) == fingerprint)?.Id ?? assetId;
            }

            var settings = _settings.Current;
            string? archive = inPlace ? null : path;
            string? extracted = inPlace ? path : null;
            if (archive is not null)
            {
                // AppOwned archives are already in library storage and stay where they are. Any
                // other archive is copied into the folder for this asset id.
                var location = LibraryStorage.Classify(archive, settings, _paths);
                if (location != PayloadLocation.AppOwned)
                {
                    archive = LibraryStorage.DestinationFor(LibraryStorage.Resolve(settings, _paths), assetId, Path.GetFileName(path));
                    LibraryStorage.CopyIn(path, archive);
                    // A browser download is the program's own copy: it moves rather than stays twice.
                    if (location == PayloadLocation.DownloadCache)
                    {
                        // Only a download-cache source is deleted after the copy. A file the user
                        // picked elsewhere stays where it was.
                        TryDelete(path);
                    }
                }

                if (!IsUnityPackage(archive))
                {
                    // The content folder sits beside the stored archive. For example,
                    // ".../Hair.zip" extracts into ".../Hair-content".
                    extracted = Path.Combine(Path.GetDirectoryName(archive)!, Path.GetFileNameWithoutExtension(archive) + "-content");
                    SetActivity(item.Id, ImportActivity.Extracting);
                    var outcome = await ExtractUnderGateAsync(archive, extracted, cancellationToken).ConfigureAwait(false);
                    if (outcome != ExtractionOutcome.Success)
                    {
                        // The item is marked failed, or password-needing, and returned with no
                        // asset stored.
                        Fail(item, archive, outcome);
                        return item;
                    }
                }
            }

            // Null when called from DetectAndPromoteAsync, whose analyzer verdict is used
            // unchanged.
            if (resolution is not null)
            {
                // May register a new user base from the extracted files. When it yields null, the
                // detection's own base is kept.
                detection.TargetBase = TargetBaseOf(resolution, extracted ?? archive) ?? detection.TargetBase;
                if (_analyzer is not null)
                {
                    // Detection reads what the resolution leaves open, ranked for its category.
                    var verdict = await _analyzer.AnalyzeAsync(new AnalysisRequest
                    {
                        Path = (extracted ?? archive)!,
                        DisplayName = item.Page?.Title ?? Path.GetFileNameWithoutExtension(item.FileName),
                        PreferredBase = detection.TargetBase,
                        RankAs = resolution.Category,
                    }, cancellationToken).ConfigureAwait(false);
                    // Each choice the user made wins over the analyzer. Fields the user left null
                    // take the analyzer's reading.
                    verdict.Category = resolution.Category ?? verdict.Category;
                    verdict.TargetBase = detection.TargetBase ?? verdict.TargetBase;
                    verdict.MainPrefabPath = resolution.MainPrefabPath ?? verdict.MainPrefabPath;
                    verdict.ResolvedByUser = true;
                    detection = verdict;
                }
            }

            detection.AssetId = assetId;
            // The integrity baseline is taken over the extracted folder, or over the archive when
            // there is none. ExtractionCacheService later checks a rebuilt extraction against this
            // baseline.
            var integrity = IntegrityBaseline.TryCapture((extracted ?? archive)!);
            if (archive is not null)
            {
                IntegrityBaseline.TryStampArchive(integrity, archive);
            }

            var asset = new Asset
            {
                Id = assetId,
                Name = item.Page?.Title ?? Path.GetFileNameWithoutExtension(Path.TrimEndingDirectorySeparator(path)),
                Category = detection.Category,
                TargetBase = detection.TargetBase,
                Store = item.Page?.Store ?? AssetStore.Local,
                ProductId = item.Page?.ProductId,
                ProductUrl = item.Page?.Url,
                ArchivePath = archive,
                ExtractedPath = extracted,
                SourcePath = inPlace ? path : null,
                ManagedArchive = archive is not null,
                Integrity = integrity,
                Detection = detection,
                ThumbnailPath = item.ThumbnailPath,
            };
            // Runs just before the store, so the caller can change the asset and those changes are
            // saved.
            onBeforeStore?.Invoke(asset);
            _assets.Upsert(asset);

            // The library holds its own extraction now; a cache copy made for detection goes.
            if (item.ExtractedPath is { } cached && cached != extracted && PathScope.IsUnder(cached, _paths.ExtractionDirectory))
            {
                TryDeleteFolder(cached);
            }

            item.ArchivePath = archive;
            item.ManagedArchive = archive is not null;
            item.ExtractedPath = extracted;
            item.Detection = detection;
            item.AssetId = asset.Id;
            item.Status = ImportStatus.Ready;
            Save(item);
            // Format reads "folder" for an in-place folder, "unitypackage" for a package, and
            // otherwise the archive's format.
            _journal.Record(JournalEventKind.Milestone, "ImportFinished", new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["category"] = asset.Category.ToString(),
                ["format"] = archive is null ? "folder" : IsUnityPackage(archive) ? "unitypackage" : ArchiveDiagnosis.FormatOf(archive),
                ["size"] = ArchiveDiagnosis.SizeClass(item.SizeBytes),
            });
            try
            {
                // Runs only after the asset and item are both saved, so a pairing error cannot
                // undo the import.
                PairCompanions(asset);
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException or InvalidDataException)
            {
                // An unreadable partner leaves the new asset unpaired; the import itself stands.
            }

            return item;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // Any IO or access error during promotion fails the item. Its code is read from the
            // path the import started from, not the library copy. Cancellation is not caught here
            // and propagates.
            item.Status = ImportStatus.Failed;
            item.FailureReason = ArchiveDiagnosis.FailureCode(path, error);
            Save(item);
            _journal.Record(JournalEventKind.Failure, "ImportFailed", new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["outcome"] = "error",
                ["code"] = item.FailureReason,
            });
            return item;
        }
        finally
        {
            // Runs on every exit, cancellation included, so the item never stays shown as
            // Promoting.
            SetActivity(item.Id, ImportActivity.None);
        }
    }

    /// <inheritdoc />
    public bool Reassign(Guid assetId, DetectionResolution resolution)
    {
        ArgumentNullException.ThrowIfNull(resolution);
        if (_assets.Find(assetId) is not { } asset)
        {
            return false;
        }

        // A null category leaves the asset's category unchanged, and the same holds for a null
        // base below.
        if (resolution.Category is { } category)
        {
            asset.Category = category;
        }

        if (TargetBaseOf(resolution, asset.ExtractedPath ?? asset.ArchivePath) is { } targetBase)
        {
            asset.TargetBase = targetBase;
        }

        if (asset.Detection is { } detection)
        {
            // Telemetry sees the detection before it is changed, then the detection is made to
            // mirror the asset. RankedAs is left as it was, so a changed category makes
            // NeedsRanking true and RankStaleAsync can rank again.
            _detectionTelemetry.RecordReassignment(detection, resolution);
            detection.Category = asset.Category;
            detection.TargetBase = asset.TargetBase;
            detection.ResolvedByUser = true;
        }

        _assets.Upsert(asset);
        return true;
    }

    /// <summary>True when the stored prefab ranking was made for another category than the
    /// detection now names (a reassigned asset, or one ranked before ranking existed).</summary>
    public static bool NeedsRanking(DetectionResult detection)
    {
        ArgumentNullException.ThrowIfNull(detection);
        // For example, a detection with Category Hair that was ranked as Outfit needs ranking. One
        // that was never ranked also needs it whenever RankedAs differs from Category.
        return detection.RankedAs != detection.Category;
    }

    /// <inheritdoc />
    public async Task<RedetectOutcome?> RedetectAsync(Guid assetId, CancellationToken cancellationToken = default)
    {
        if (_analyzer is null || _assets.Find(assetId) is not { } asset || (asset.ExtractedPath ?? asset.ArchivePath) is not { } payload)
        {
            return null;
        }

        // No preferred base or rank category is passed, so the analyzer reads the asset afresh.
        var verdict = await _analyzer.AnalyzeAsync(new AnalysisRequest { Path = payload, DisplayName = asset.Name }, cancellationToken).ConfigureAwait(false);
        // Recorded even when the verdict is then discarded as a conflict.
        _detectionTelemetry.RecordDetection(verdict, redetected: true);
        // The asset may have been changed or deleted while detection ran; then nothing is stored.
        if (_assets.Find(assetId) is not { } current || current.Category != asset.Category
            || !string.Equals(current.TargetBase, asset.TargetBase, StringComparison.Ordinal))
        {
            // The category and base returned are those read before analysis, so the caller can
            // compare them with the verdict. Only category and base are compared, so other edits
            // made during analysis go unnoticed.
            return new RedetectOutcome(RedetectStatus.Conflict, verdict, asset.Category, asset.TargetBase);
        }

        verdict.AssetId = assetId;
        // The verdict replaces the category and base, including ones the user had chosen.
        current.Detection = verdict;
        current.Category = verdict.Category;
        current.TargetBase = verdict.TargetBase;
        _assets.Upsert(current);
        return new RedetectOutcome(RedetectStatus.Completed, verdict, asset.Category, asset.TargetBase);
    }

    /// <inheritdoc />
    public async Task<bool> RankStaleAsync(Guid assetId, CancellationToken cancellationToken = default)
    {
        // False when there is no analyzer, no asset, no stored detection, nothing stale, or no
        // payload path.
        if (_analyzer is null || _assets.Find(assetId) is not { Detection: { } stored } asset
            || !NeedsRanking(stored) || (asset.ExtractedPath ?? asset.ArchivePath) is not { } payload)
        {
            return false;
        }

        // Ranked for the stored category with the asset's current base as the preferred base.
        var ranked = await _analyzer.AnalyzeAsync(new AnalysisRequest
        {
            Path = payload,
            DisplayName = asset.Name,
            PreferredBase = asset.TargetBase,
            RankAs = stored.Category,
        }, cancellationToken).ConfigureAwait(false);
        // Re-read after the await because the asset may have been deleted during analysis.
        if (_assets.Find(assetId) is not { Detection: { } current } fresh)
        {
            return false;
        }

        // The fresh reading is kept with the category and base the asset already has.
        ranked.AssetId = assetId;
        ranked.Category = current.Category;
        ranked.TargetBase = current.TargetBase;
        ranked.ResolvedByUser = current.ResolvedByUser;
        // Marks the ranking as made for the current category, so NeedsRanking is false until the
        // category changes again.
        ranked.RankedAs = current.Category;
        fresh.Detection = ranked;
        _assets.Upsert(fresh);
        return true;
    }

    /// <summary>
    /// Only detaches the handler; the watcher itself is not stopped or disposed here.
    /// </summary>
    public void Dispose() => _watcher.ArchiveReady -= OnArchiveReady;

    /// <summary>The base the resolution names: a new base is registered first, from the asset's
    /// own files, and its slug stamped.</summary>
    private string? TargetBaseOf(DetectionResolution resolution, string? payload) =>
        resolution.NewBaseName is { Length: > 0 } name && _userBases is not null && payload is not null
            ? _userBases.Register(name, payload)
            : resolution.TargetBase;

    /// <summary>A finished file in the downloads folder: matched to the store page it most
    /// likely came from, then taken in.</summary>
    private void OnArchiveReady(object? sender, ArchiveReadyEventArgs e)
    {
        // A browser download of this program's own store browser already has its item.
        if (_items.GetPending().Any(i => PathScope.AreSame(i.ArchivePath, e.Path)))
        {
            return;
        }

        // Pages viewed within the correlation window are the only candidates. The best match, the
        // other candidates and the match's confidence are all kept on the item.
        var item = NewItem(e.Path, ImportSource.FolderWatch);
        var match = _correlator.Correlate(Path.GetFileName(e.Path), e.CompletedAt, _pages.GetRecent(DownloadCorrelator.CorrelationWindow));
        item.Page = match.Match;
        item.CandidatePages = [.. match.Candidates];
        item.MetadataConfidence = match.Confidence;
        Add(item);
        StartExtraction(item);
    }

    /// <summary>
    /// ArchivePath and SourcePath both start as the given path. Size is 0 for a folder or a missing
    /// file.
    /// </summary>
    private ImportItem NewItem(string path, ImportSource source) => new()
    {
        FileName = Path.GetFileName(Path.TrimEndingDirectorySeparator(path)),
        ArchivePath = path,
        SourcePath = path,
        Source = source,
        Status = ImportStatus.Downloaded,
        SizeBytes = File.Exists(path) ? new FileInfo(path).Length : 0,
        CreatedAt = _time.GetUtcNow(),
    };

    /// <summary>
    /// Fire-and-forget on the thread pool with no cancellation. Callers return once the item is
    /// stored and follow progress only through events and the saved status.
    /// </summary>
    private void StartExtraction(ImportItem item) =>
        _ = Task.Run(() => ExtractAsync(item, CancellationToken.None));

    /// <summary>Extracts the item into the extraction cache (a .unitypackage needs none; a folder
    /// picked by hand is used in place), then, where detection is joined, reads what it is and
    /// makes it a library asset.</summary>
    private async Task ExtractAsync(ImportItem item, CancellationToken cancellationToken)
    {
        var archive = item.ArchivePath;
        // A null path, a folder or a .unitypackage needs no extraction. Only a folder gets an
        // ExtractedPath, namely itself; a package gets null.
        if (archive is null || Directory.Exists(archive) || IsUnityPackage(archive))
        {
            item.ExtractedPath = archive is not null && Directory.Exists(archive) ? archive : null;
            item.Status = ImportStatus.Extracted;
            Save(item);
        }
        else
        {
            SetActivity(item.Id, ImportActivity.Extracting);
            try
            {
                // One cache folder per item, named by its id in the "N" form (32 hex digits, no
                // hyphens).
                var destination = Path.Combine(_paths.ExtractionDirectory, item.Id.ToString("N"));
                var outcome = await ExtractUnderGateAsync(archive, destination, cancellationToken).ConfigureAwait(false);
                if (outcome != ExtractionOutcome.Success)
                {
                    Fail(item, archive, outcome);
                    return;
                }

                item.ExtractedPath = destination;
                item.Status = ImportStatus.Extracted;
                Save(item);
            }
            finally
            {
                // Clears Extracting even when extraction throws.
                SetActivity(item.Id, ImportActivity.None);
            }
        }

        // Without an analyzer the item rests at Extracted. A null ArchivePath also skips
        // detection.
        if (_analyzer is not null && archive is not null)
        {
            await DetectAndPromoteAsync(item, archive, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>Runs detection over the extracted item and stores it as an asset with the
    /// verdict; the library's review then works on that asset.</summary>
    private async Task DetectAndPromoteAsync(ImportItem item, string archive, CancellationToken cancellationToken)
    {
        SetActivity(item.Id, ImportActivity.Analyzing);
        DetectionResult verdict;
        try
        {
            // Reads the cache extraction when there is one, otherwise the archive or package
            // itself.
            verdict = await _analyzer!.AnalyzeAsync(new AnalysisRequest
            {
                Path = item.ExtractedPath ?? archive,
                DisplayName = item.Page?.Title ?? Path.GetFileNameWithoutExtension(item.FileName),
            }, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception error) when (error is not OperationCanceledException)
        {
            item.Status = ImportStatus.Failed;
            item.FailureReason = "detection-failed";
            Save(item);
            _journal.Record(JournalEventKind.Failure, "ImportFailed", new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["outcome"] = "error",
                ["code"] = item.FailureReason,
                ["errorType"] = error.GetType().Name,
            });
            return;
        }
        finally
        {
            SetActivity(item.Id, ImportActivity.None);
        }

        // Saved as Detected before promotion, so the verdict is on record even if promotion fails.
        item.Detection = verdict;
        item.Status = ImportStatus.Detected;
        Save(item);
        _detectionTelemetry.RecordDetection(verdict, redetected: false);
        // Passes the original archive path, so PromoteAsync copies it into library storage and
        // extracts it again there. The cache folder made at 924 is then deleted, because it
        // differs from the library extraction and lies under the extraction directory.
        await PromoteAsync(item, archive, verdict, null, null, cancellationToken).ConfigureAwait(false);
    }

    private async Task<ExtractionOutcome> ExtractUnderGateAsync(string archive, string destination, CancellationToken cancellationToken)
    {
        // The gate has a single slot shared with ExtractionCacheService, so import extraction and
        // cache rebuilds never run at the same time. The slot is released when the using block
        // ends, even on failure.
        using (await _gate.EnterAsync(cancellationToken).ConfigureAwait(false))
        {
            // No password is ever passed, so a protected archive comes back as PasswordRequired.
            return await _extractor.ExtractAsync(archive, destination, null, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>Marks the item as needing a password or failed, and journals a failure with the
    /// code <see cref="ArchiveDiagnosis"/> reads from the file.</summary>
    private void Fail(ImportItem item, string archive, ExtractionOutcome outcome)
    {
        // A password-protected archive is not a failure: it gets no failure reason and no journal
        // entry.
        if (outcome == ExtractionOutcome.PasswordRequired)
        {
            item.Status = ImportStatus.NeedsPassword;
            item.PasswordProtectedArchive = true;
            Save(item);
            return;
        }

        item.Status = ImportStatus.Failed;
        // The code reflects what opening the file does now, not the extractor's own error.
        item.FailureReason = ArchiveDiagnosis.FailureCode(archive, OpenFailure(archive));
        item.FailureFormat = ArchiveDiagnosis.FormatOf(archive);
        Save(item);
        _journal.Record(JournalEventKind.Failure, "IntakeExtractionFailed", new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["code"] = item.FailureReason,
            ["format"] = item.FailureFormat,
            ["size"] = ArchiveDiagnosis.SizeClass(item.SizeBytes),
            ["source"] = item.Source.ToString(),
        });
    }

    /// <summary>The error opening the archive gives now (another process holding it, say), or a
    /// plain invalid-data error when it opens.</summary>
    private static Exception OpenFailure(string archive)
    {
        try
        {
            // Opened with FileShare.Read, so a process holding the file for writing makes this
            // throw. That error then becomes the failure code, while a file that opens yields a
            // plain invalid-data error. A missing file throws FileNotFoundException, which is an
            // IOException and is returned the same way.
            using var probe = new FileStream(archive, FileMode.Open, FileAccess.Read, FileShare.Read);
            return new InvalidDataException("the archive could not be extracted");
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            return error;
        }
    }

    /// <summary>
    /// Pairs the new asset with the library items it is a mesh or material half of, where
    /// pairing is joined: the mesh keeps the linked companions, the material remembers its mesh.
    /// Then with the same product's items that supply models to it or get them from it.
    /// </summary>
    private void PairCompanions(Asset asset)
    {
        // Nothing is paired unless pairing is joined and the new asset has both a detection and a
        // payload path.
        if (_pairing is null || PairingOf(asset) is not { } subject)
        {
            return;
        }

        // Candidates are every other asset that has a detection and a path.
        var candidates = _assets.GetAll().Where(a => a.Id != asset.Id).Select(PairingOf).OfType<PairingItem>().ToList();
        foreach (var pair in _pairing.FindPairs(subject, candidates))
        {
            // Both halves are read back from the repository. A pair is skipped when either half is
            // gone or has no detection.
            if (_assets.Find(pair.MeshAssetId) is not { Detection: { } meshDetection } mesh
                || _assets.Find(pair.MaterialAssetId) is not { Detection: { } materialDetection } material)
            {
                continue;
            }

            // Walks backwards so RemoveAt does not shift entries not yet visited. Earlier links to
            // this material are cleared, so pairing again replaces them rather than duplicating
            // them.
            for (var i = meshDetection.LinkedCompanions.Count - 1; i >= 0; i--)
            {
                if (meshDetection.LinkedCompanions[i].AssetId == material.Id)
                {
                    meshDetection.LinkedCompanions.RemoveAt(i);
                }
            }

            foreach (var companion in pair.Companions)
            {
                meshDetection.LinkedCompanions.Add(companion);
            }

            // The mesh id is added only once, however often the pair is found.
            if (!materialDetection.CompanionOfAssetIds.Contains(mesh.Id))
            {
                materialDetection.CompanionOfAssetIds.Add(mesh.Id);
            }

            _assets.Upsert(mesh);
            _assets.Upsert(material);
            // Raised for each pair, after both halves are saved.
            CompanionPaired?.Invoke(this, new CompanionPairedEventArgs(mesh.Id, material.Id));
        }

        // The needy asset keeps the companions that supply its models, and its prefabs they
        // repair no longer read as missing a model (the ledger raises that again on unlinking).
        foreach (var supply in _pairing.FindModelSuppliers(subject, candidates))
        {
            if (_assets.Find(supply.NeedyAssetId) is not { Detection: { } needyDetection } needy)
            {
                continue;
            }

            // Only model-supplying links to these same suppliers are cleared before re-adding.
            // Other links stay.
            for (var i = needyDetection.LinkedCompanions.Count - 1; i >= 0; i--)
            {
                var link = needyDetection.LinkedCompanions[i];
                if (link.SuppliesModels && supply.Companions.Any(c => c.AssetId == link.AssetId))
                {
                    needyDetection.LinkedCompanions.RemoveAt(i);
                }
            }

            foreach (var companion in supply.Companions)
            {
                needyDetection.LinkedCompanions.Add(companion);
            }

            // Each repaired prefab is looked up in the candidate list. For example, resolved ["A"]
            // against candidates ["B","A"] gives index 1, so health[1] becomes Ok. Paths not found
            // give -1, and indexes past the health list are skipped.
            foreach (var index in supply.ResolvedPrefabPaths.Select(needyDetection.CandidatePrefabPaths.IndexOf))
            {
                if (index >= 0 && index < needyDetection.CandidatePrefabHealth.Count)
                {
                    needyDetection.CandidatePrefabHealth[index] = PrefabHealth.Ok;
                }
            }

            _assets.Upsert(needy);
        }
    }

    /// <summary>
    /// Null when the asset has no detection or no payload path, so it is left out of pairing.
    /// </summary>
    private static PairingItem? PairingOf(Asset asset) =>
        asset.Detection is { } detection && (asset.ExtractedPath ?? asset.ArchivePath) is { } path
            ? new PairingItem { AssetId = asset.Id, Path = path, Detection = detection, Store = asset.Store.ToString(), ProductId = asset.ProductId }
            : null;

    /// <summary>
    /// Best effort; a locked or protected file is left behind and the caller carries on.
    /// </summary>
    private static void TryDelete(string file)
    {
        try
        {
            File.Delete(file);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // Left for the download cache to age out.
        }
    }

    private static void TryDeleteFolder(string folder)
    {
        try
        {
            Directory.Delete(folder, recursive: true);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // Left in the extraction cache.
        }
    }

    /// <summary>
    /// The first pending item still downloading whose archive path is the same file as the given
    /// path.
    /// </summary>
    private ImportItem? Downloading(string path) =>
        _items.GetPending().FirstOrDefault(i => i.Status == ImportStatus.Downloading && PathScope.AreSame(i.ArchivePath, path));

    /// <summary>
    /// Case-insensitive, so "Pack.UnityPackage" also counts.
    /// </summary>
    private static bool IsUnityPackage(string path) => path.EndsWith(UnityPackageExtension, StringComparison.OrdinalIgnoreCase);

    private void SetActivity(Guid itemId, ImportActivity activity)
    {
        // The dictionary is updated before the event, so a handler calling GetActivity sees the
        // new value. The event is raised for None as well.
        if (activity == ImportActivity.None)
        {
            _activity.TryRemove(itemId, out _);
        }
        else
        {
            _activity[itemId] = activity;
        }

        ItemActivityChanged?.Invoke(this, new ImportItemActivityEventArgs(itemId, activity));
    }

    private void Add(ImportItem item)
    {
        // Add and Save write the repository the same way. Only the event differs.
        _items.Upsert(item);
        ItemAdded?.Invoke(this, new ImportItemEventArgs(item));
    }

    private void Save(ImportItem item)
    {
        _items.Upsert(item);
        ItemChanged?.Invoke(this, new ImportItemEventArgs(item));
    }

    private void Remove(ImportItem item)
    {
        // Deleted by id; the event still carries the item object.
        _items.Delete(item.Id);
        ItemRemoved?.Invoke(this, new ImportItemEventArgs(item));
    }
}
