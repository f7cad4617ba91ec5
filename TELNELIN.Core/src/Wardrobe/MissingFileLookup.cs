using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// Reads the missing-file references out of a build refusal and answers, for every reference it
/// can, which library asset's package carries it. A package lays its files out at the asset's
/// paths inside itself, so a reference is matched by its project path or, lacking one, by its
/// asset guid. The library scan is bounded by a time budget. Anything that could not be read
/// is answered as unknown, never as a guess.
/// </summary>
public sealed class MissingFileLookup : IMissingFileLookup
{
    /// <summary>
    /// Bounds one whole library scan when the constructor is given no budget. The scan stops at the
    /// first check made after it runs out.
    /// </summary>
    public static readonly TimeSpan DefaultBudget = TimeSpan.FromSeconds(20);

    private readonly IAssetRepository _assets;
    private readonly TimeProvider _time;
    private readonly Func<string, CancellationToken, IReadOnlyList<(string Guid, string Entry)>> _readEntries;
    private readonly Func<string, IReadOnlyList<ImportLedgerRecord>> _readLedger;
    private readonly TimeSpan _budget;

    public MissingFileLookup(
        IAssetRepository assets,
        TimeProvider? timeProvider = null,
        Func<string, CancellationToken, IReadOnlyList<(string Guid, string Entry)>>? readEntries = null,
        Func<string, IReadOnlyList<ImportLedgerRecord>>? readLedger = null,
        TimeSpan? budget = null)
    {
        _assets = assets;
        _time = timeProvider ?? TimeProvider.System;
        _readEntries = readEntries ?? Import.UnityPackageStripper.ReadEntryPaths;
        _readLedger = readLedger ?? ImportLedger.Read;
        _budget = budget ?? DefaultBudget;
    }

    // Only a missing-files refusal with at least one parsable reference is placed. A list that
    // arrived incomplete is marked unread; a complete one is read against the library.
    public Task<BuildRefusal?> PlaceAsync(BuildRefusal? refusal, AvatarProject project,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(project);
        // A null refusal, or one with any other cause, is handed back unchanged and unplaced.
        if (refusal is null || refusal.Cause != "furyMissingFiles")
        {
            return Task.FromResult(refusal);
        }
        // References that do not parse are dropped. If none parse, the refusal is returned without
        // a placement.
        if (refusal.MissingFiles.Select(MissingFileRef.Parse)
            .OfType<MissingFileRef>().ToList() is not { Count: > 0 } refs)
        {
            return Task.FromResult(refusal);
        }
        if (!refusal.MissingFilesComplete)
        {
            // The reference list arrived cut short, so no verdict is asserted for any of them.
            return Task.FromResult<BuildRefusal?>(refusal.Placed(MissingFilesPlace.Combine(
                refs.Select(_ => MissingFileReading.Unknown).ToList(), false, 0)));
        }
        // Cancellation is seen inside the scan, not by the task. A cancelled caller therefore
        // still gets a placed refusal, with unreached assets counted as unread, rather than a
        // cancelled task.
        return Task.Run(() => refusal.Placed(Place(refs, project, cancellationToken)),
            CancellationToken.None);
    }

    internal MissingFilesPlace Place(
        IReadOnlyList<MissingFileRef> refs, AvatarProject project, CancellationToken cancellationToken)
    {
        // For each reference: library assets whose package carries it, with the package file it
        // was read out of. One library pass answers the whole list.
        var hits = new List<Hit>[refs.Count];
        // Keys match without regard to case. A reference with a project path is indexed only by
        // that path, and its guid is indexed only when it has no path.
        var byPath = new Dictionary<string, List<int>>(StringComparer.OrdinalIgnoreCase);
        var byGuid = new Dictionary<string, List<int>>(StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i < refs.Count; i++)
        {
            hits[i] = [];
            if (refs[i].ProjectPath is { } path)
            {
                Add(byPath, path, i);
            }
            else if (refs[i].AssetGuid is { } guid)
            {
                Add(byGuid, guid, i);
            }
        }

        var projectPath = project.UnityProjectPath;
        // With no project path there is no ledger, and every reading below is Unknown.
        var ledger = projectPath is null ? null : ReadLedger(projectPath);
        var onAvatar = OnAvatar(project, ledger);

        // Each package is read once for all references.
        var unread = 0;
        var started = _time.GetTimestamp();
        // The timer runs on the injected clock so a test clock can fire it. It is linked with the
        // caller's token so either one stops the scan.
        using var budget = new CancellationTokenSource(_budget, _time);
        using var scan = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, budget.Token);

        // Sorted so the package a reference is read from is the same on every run, rather than
        // whichever the repository hands out first.
        var library = _assets.GetAll()
            .OrderBy(a => a.Category == AssetCategory.Base ? 1 : 0)
            // Assets already on the avatar are read first.
            .ThenBy(a => onAvatar.Contains(a.Id) ? 0 : 1)
            .ToList();
        // Base-category assets sort after all others, so a budget cut reaches them last. Ties keep
        // repository order because OrderBy is stable.
        for (var s = 0; s < library.Count; s++)
        {
            var asset = library[s];
            // Every asset not reached within the budget counts as unread.
            if (scan.IsCancellationRequested || _time.GetElapsedTime(started) > _budget)
            {
                // For example, with 10 assets and the budget gone at s = 7, three more are added
                // to any unread already counted.
                unread += library.Count - s;
                break;
            }
            var packages = PackagesOf(asset);
            if (packages is null)
            {
                // The library cannot say which packages this asset has: unread, never a guess.
                unread++;
                continue;
            }
            foreach (var package in packages)
            {
                // The budget is checked again per package, so an asset with many packages can be
                // cut off partway.
                var entries = scan.IsCancellationRequested || _time.GetElapsedTime(started) > _budget
                    ? null
                    : ReadEntries(package, scan.Token);
                if (entries is null)
                {
                    // A package that was not read says nothing about which references it could
                    // have carried, so the asset counts as unread and its remaining packages are
                    // skipped.
                    unread++;
                    break;
                }
                foreach (var (guid, entry) in entries)
                {
                    // A reference matches by its guid or by its project path.
                    var normalized = entry.Replace('\\', '/');
                    // One asset carrying the same file in several packages gives several hits, all
                    // with the same asset id.
                    foreach (var line in Lines(byGuid, guid).Concat(Lines(byPath, normalized)))
                    {
                        hits[line].Add(new Hit(asset, package, guid, normalized));
                    }
                }
            }
        }

        var baseAsset = project.BaseAssetId is { } baseId ? _assets.Find(baseId) : null;
        var reads = new List<MissingFileReading>(refs.Count);
        for (var i = 0; i < refs.Count; i++)
        {
            // No hits counts as Nowhere only when every asset was read. A single unread asset
            // might carry the file, so the verdict stays Unknown.
            reads.Add(!refs[i].IsKnown || project.UnityProjectPath is null
                ? MissingFileReading.Unknown
                : hits[i].Count == 0
                    ? unread == 0 ? new MissingFileReading(MissingFileVerdict.Nowhere, null, null) : MissingFileReading.Unknown
                    : Read(project.UnityProjectPath, hits[i], onAvatar, ledger, baseAsset, unread));
        }
        // true marks a complete list, in contrast to the cut-short case in PlaceAsync.
        return MissingFilesPlace.Combine(reads, true, unread);
    }

    /// <summary>
    /// Reads one line's hits: the position their files hold and what they are found to be,
    /// or <see cref="MissingFileReading.Unknown"/> when either is not a single statement.
    /// </summary>
    static MissingFileReading Read(
        string projectPath, List<Hit> hits, HashSet<Guid> onAvatar, IReadOnlyList<ImportLedgerRecord>? ledger,
        Asset? baseAsset, int unread)
    {
        // The hits must agree on one guid and one path; anything else is no statement at all.
        if (hits.Select(h => h.Guid).Distinct(StringComparer.OrdinalIgnoreCase).Count() != 1
            || hits.Select(h => h.Path).Distinct(StringComparer.OrdinalIgnoreCase).Count() != 1
            || ImportGuard.FullPath(projectPath, hits[0].Path) is not { } full)
        {
            // Also Unknown when the path gives no full project position.
            return MissingFileReading.Unknown;
        }
        var guid = hits[0].Guid;
        var path = hits[0].Path;
        try
        {
            var metaPath = full + ".meta";
            // Once any hit is on the avatar, the verdict is HeldBack or Unknown, never OtherItem.
            var held = hits.Where(h => onAvatar.Contains(h.Asset.Id)).ToList();
            if (held.Count > 0)
            {
                // The asset is on the avatar: its file is held back when the project's meta at
                // this position names a different guid and the ledger records the package as
                // imported without this entry.
                var heldHere = File.Exists(metaPath) ? ProjectMetaIndex.ReadGuid(metaPath) : null;
                // A ledger record with unknown entries cannot show that the path was left out, so
                // it does not count.
                return held.Select(h => h.Asset.Id).Distinct().Count() == 1
                    && heldHere is not null
                    && !string.Equals(heldHere, guid, StringComparison.OrdinalIgnoreCase)
                    && ledger is not null
                    && held.Any(h => ledger.Any(r =>
                        SamePackage(r.PackagePath, h.Package) && !r.EntriesUnknown
                        && !r.Entries.Contains(path, StringComparer.OrdinalIgnoreCase)))
                    ? new MissingFileReading(
                        MissingFileVerdict.HeldBack, ItemOf(held[0].Asset, baseAsset), FolderOf(path))
                    : MissingFileReading.Unknown;
            }

            return hits.Select(h => h.Asset.Id).Distinct().Count() == 1
                    // Without the ledger there is no reading of what was imported.
                    && ledger is not null
                    // Only a single asset, a fully read library and nothing on disk at the
                    // position make the file another item's.
                    && unread == 0
                    && !File.Exists(metaPath) && !File.Exists(full) && !Directory.Exists(full)
                ? new MissingFileReading(MissingFileVerdict.OtherItem, ItemOf(hits[0].Asset, baseAsset), null)
                : MissingFileReading.Unknown;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // A failed existence check or meta read makes this line Unknown rather than failing
            // the placement.
            return MissingFileReading.Unknown;
        }
    }

    /// <summary>
    /// The flag is true only for wearable or retexture assets that Evaluate does not find
    /// incompatible with the base.
    /// </summary>
    static MissingFileItem ItemOf(Asset asset, Asset? baseAsset) =>
        new(asset.Id, asset.Name,
            (asset.Category.IsWearable()
             || asset.Category == AssetCategory.Retexture)
            && WardrobeCompatibility.Evaluate(asset, baseAsset) != OutfitCompatibility.Incompatible);

    /// <summary>
    /// Comparing full paths lets a relative and an absolute spelling of one file match. A relative
    /// path resolves against the current directory. A path that GetFullPath rejects matches
    /// nothing.
    /// </summary>
    static bool SamePackage(string recorded, string read)
    {
        try
        {
            return string.Equals(Path.GetFullPath(recorded), Path.GetFullPath(read),
                StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception e) when (e is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return false;
        }
    }

    HashSet<Guid> OnAvatar(AvatarProject project, IReadOnlyList<ImportLedgerRecord>? ledger)
    {
        var held = new HashSet<Guid>();
        if (project.BaseAssetId is { } baseId)
        {
            held.Add(baseId);
        }
        foreach (var outfit in project.AppliedOutfits)
        {
            held.Add(outfit.AssetId);
        }
        // The companions an asset on the avatar links to are on the avatar through it.
        foreach (var assetId in held.ToList())
        {
            foreach (var link in _assets.Find(assetId)?.Detection?.LinkedCompanions
                     ?? new List<LinkedCompanion>())
            {
                held.Add(link.AssetId);
            }
        }
        foreach (var record in ledger ?? [])
        {
            if (record.AssetId is { } assetId)
            {
                held.Add(assetId);
            }
        }
        return held;
    }

    /// <summary>
    /// A library item's packages, or null where the library cannot say. An empty list is an
    /// item with no package.
    /// </summary>
    static List<string>? PackagesOf(Asset asset)
    {
        try
        {
            if (asset.ExtractedPath is { Length: > 0 } dir && Directory.Exists(dir))
            {
                // ToList enumerates here, so errors from the recursive walk are caught below.
                var found = Directory.EnumerateFiles(dir, "*.unitypackage", SearchOption.AllDirectories).ToList();
                // A directory holding files but no package gives no evidence either way.
                return found.Count == 0 && Directory.EnumerateFileSystemEntries(dir).Any() ? null : found;
            }
            // An extracted directory wins over the archive. An archive that is not itself a
            // .unitypackage is not opened, so the asset counts as unread.
            return asset.ArchivePath is { Length: > 0 } a
                && a.EndsWith(".unitypackage", StringComparison.OrdinalIgnoreCase)
                && File.Exists(a)
                ? [a]
                : null;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return null;
        }
    }

    IReadOnlyList<(string Guid, string Entry)>? ReadEntries(string package, CancellationToken cancellationToken)
    {
        try
        {
            // Cancellation by budget or caller and unreadable packages both give null, which makes
            // the whole asset unread. Other exception types propagate.
            return _readEntries(package, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            return null;
        }
        catch (Exception e) when (e is IOException or InvalidDataException or UnauthorizedAccessException or FormatException
            or NotSupportedException or ArgumentException)
        {
            return null; // a package that will not produce its entries says
                         // nothing this reference could answer for
        }
    }

    // A project whose ledger cannot be read has no ledger.
    IReadOnlyList<ImportLedgerRecord>? ReadLedger(string projectPath)
    {
        try
        {
            // Only I/O and access failures are absorbed; other exceptions propagate out of Place.
            return _readLedger(projectPath);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>The folder a file's path names — the same position, a level up.</summary>
    static string FolderOf(string path)
    {
        // "Assets/A/b.prefab" gives "Assets/A". A path with no slash, or whose only slash is
        // first, comes back unchanged.
        var cut = path.LastIndexOf('/');
        return cut > 0 ? path[..cut] : path;
    }

    static void Add(Dictionary<string, List<int>> index, string key, int line)
    {
        // A repeated key appends its line, so duplicate references each collect the same hits.
        if (!index.TryGetValue(key, out var lines))
        {
            index[key] = lines = new();
        }
        lines.Add(line);
    }

    /// <summary>
    /// A missing key gives a fresh empty list that is not stored.
    /// </summary>
    static List<int> Lines(Dictionary<string, List<int>> index, string key) =>
        index.TryGetValue(key, out var lines) ? lines : [];

    /// <summary>
    /// Path holds the slash-normalised entry, which is the form Read compares and reports.
    /// </summary>
    sealed record Hit(Asset Asset, string Package, string Guid, string Path);
}
