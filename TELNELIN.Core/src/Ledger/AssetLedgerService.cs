using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Ledger;

/// <summary>
/// The ledger's knowledge layer: the dependents queries, the integrity and
/// presence checks, and the one delete transaction — recycle the payload, tombstone
/// the name, drop the row.
/// </summary>
public sealed class AssetLedgerService : IAssetLedgerService
{
    private readonly IAssetRepository assets;
    private readonly IAvatarProjectRepository projects;
    private readonly IAssetTombstoneRepository tombstones;
    private readonly IRecycleBin recycleBin;
    private readonly IThumbnailJanitor? thumbnailJanitor;
    private readonly IImportItemRepository? items;

    public AssetLedgerService(
        IAssetRepository assets,
        IAvatarProjectRepository projects,
        IAssetTombstoneRepository tombstones,
        IRecycleBin recycleBin,
        IThumbnailJanitor? thumbnailJanitor = null,
        IImportItemRepository? items = null)
    {
        this.assets = assets;
        this.projects = projects;
        this.tombstones = tombstones;
        this.recycleBin = recycleBin;
        this.thumbnailJanitor = thumbnailJanitor;
        this.items = items;
    }

    public IReadOnlyList<AvatarProject> FindDependents(Guid assetId) =>
        projects.GetAll().Where(p => References(p, assetId)).ToList();

    public IReadOnlyDictionary<Guid, IReadOnlyList<AvatarProject>> MapDependents()
    {
        var map = new Dictionary<Guid, List<AvatarProject>>();
        foreach (var project in projects.GetAll())
        {
            foreach (var id in ReferencedAssetIds(project))
            {
                // ReferencedAssetIds yields each id once per project, so a project appears at most
                // once in any bucket.
                if (!map.TryGetValue(id, out var bucket)) map[id] = bucket = [];
                bucket.Add(project);
            }
        }

        return map.ToDictionary(pair => pair.Key, pair => (IReadOnlyList<AvatarProject>)pair.Value);
    }

    public AssetPresence CheckPresence(Asset asset)
    {
        ArgumentNullException.ThrowIfNull(asset);
        return IsPayloadPresent(asset) ? AssetPresence.Present : AssetPresence.Missing;
    }

    public IReadOnlyList<AssetStatus> CheckLibrary() =>
        assets.GetAll().Select(asset => new AssetStatus(asset, CheckPresence(asset))).ToList();

    public AssetIntegrityReport Verify(Asset asset, bool deep, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(asset);

        // The extracted folder is preferred; the archive is the target only when nothing was
        // extracted.
        var target = asset.ExtractedPath ?? asset.ArchivePath;
        if (target is null || !IsPayloadPresent(asset))
            return AssetIntegrityReport.Of(IntegrityStatus.PayloadMissing);

        // An extracted path is recorded but its folder is gone, so the payload can only be the
        // archive, and it is checked against the archive baseline instead.
        if (asset.ExtractedPath is { } folder && !Directory.Exists(folder))
            return VerifyArchive(asset, deep, cancellationToken);

        var baseline = asset.Integrity;
        if (baseline?.Files is not { Count: > 0 })
            return AssetIntegrityReport.Of(IntegrityStatus.NoBaseline);

        // When the target is the archive file, recorded paths resolve against the archive's
        // directory.
        var payloadRoot = Directory.Exists(target) ? target : Path.GetDirectoryName(target)!;
        var issues = new List<IntegrityIssue>();

        foreach (var record in baseline.Files)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Record paths are relative to the payload root.
            var disk = Path.Combine(payloadRoot, record.Path);
            if (!File.Exists(disk))
            {
                issues.Add(new IntegrityIssue(record.Path, IntegrityIssueKind.MissingFile));
                continue;
            }

            try
            {
                // Length first: a size change can't be a pass, and the
                // digest is only worth its read for files that already match on size.
                if (new FileInfo(disk).Length != record.Length)
                {
                    issues.Add(new IntegrityIssue(record.Path, IntegrityIssueKind.SizeMismatch));
                    continue;
                }

                // HashFile is only reached when the lengths match; a shallow check stops at
                // existence and length.
                if (deep && !string.Equals(IntegrityBaseline.HashFile(disk), record.Sha256,
                        StringComparison.OrdinalIgnoreCase))
                {
                    issues.Add(new IntegrityIssue(record.Path, IntegrityIssueKind.HashMismatch));
                }
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                issues.Add(new IntegrityIssue(record.Path, IntegrityIssueKind.Unreadable));
            }
        }

        // A baseline with only passing files reports Intact with no issues list.
        return issues.Count == 0
            ? AssetIntegrityReport.Of(IntegrityStatus.Intact)
            : new AssetIntegrityReport(IntegrityStatus.Corrupt, issues);
    }

    public IReadOnlyList<MissingAssetReference> FindMissingReferences(AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(project);

        var missing = new List<MissingAssetReference>();
        foreach (var id in ReferencedAssetIds(project))
        {
            var asset = assets.Find(id);
            if (asset is null)
            {
                missing.Add(new MissingAssetReference(id, tombstones.Find(id)?.Name,
                    MissingAssetReason.RecordDeleted));
            }
            else if (!IsPayloadPresent(asset))
            {
                missing.Add(new MissingAssetReference(id, asset.Name, MissingAssetReason.FilesMissing));
            }
        }

        return missing;
    }

    public async Task DeleteAsync(Guid assetId)
    {
        var asset = assets.Find(assetId);
        if (asset is null) return; // already gone

        // Only an archive the library manages is recycled; an archive it does not manage stays
        // where it is.
        var managedArchive = asset.ManagedArchive ? asset.ArchivePath : null;
        // A null or empty entry is skipped below, so an asset with only one of the two paths still
        // works.
        var doomed = new[] { asset.ExtractedPath, managedArchive };

        // Disk first: the payload goes to the recycle bin, then the managed
        // archive's directory is pruned if it is left empty.
        await Task.Run(() =>
        {
            foreach (var path in doomed)
            {
                if (!string.IsNullOrEmpty(path))
                    recycleBin.MoveToRecycleBin(path);
            }

            // Pruning comes after the archive has been moved out, otherwise its directory is never
            // empty.
            if (managedArchive is not null) TryPruneManagedDirectory(managedArchive);
        }).ConfigureAwait(false);

        // The name outlives the content; dependents are the caller's to
        // warn about — nothing nulls their codes.
        tombstones.Upsert(new AssetTombstone { Id = asset.Id, Name = asset.Name });
        assets.Delete(asset.Id);
        // Companion links are cleaned after the row is gone; this loop skips the deleted asset
        // because it is no longer returned by GetAll.
        UnlinkCompanionPairs(asset.Id);

        // Drop the deleted asset's colorway entries from every project; only
        // projects that changed are saved.
        foreach (var project in projects.GetAll())
        {
            if (TELNELIN.Core.Wardrobe.ColorwayCarry.ForgetItem(project, asset.Id)) projects.Upsert(project);
        }

        // The thumbnail goes only if nothing else still references it.
        thumbnailJanitor?.DeleteIfUnreferenced(asset.ThumbnailPath);
    }

    /// <summary>
    /// Every asset that pointed at the deleted one drops the pair; one that lost
    /// a companion supplying its models re-raises the missing-model health check.
    /// Changed assets are saved, and their import item gets the updated detection.
    /// </summary>
    private void UnlinkCompanionPairs(Guid deletedId)
    {
        foreach (var other in assets.GetAll())
        {
            var detection = other.Detection;
            if (detection is null) continue;
            var changed = detection.CompanionOfAssetIds.Remove(deletedId);
            var lostModels = false;
            // The loop runs backwards so RemoveAt does not shift entries that have not been
            // visited yet.
            for (var i = detection.LinkedCompanions.Count - 1; i >= 0; i--)
            {
                if (detection.LinkedCompanions[i].AssetId != deletedId) continue;
                lostModels |= detection.LinkedCompanions[i].SuppliesModels;
                detection.LinkedCompanions.RemoveAt(i);
                changed = true;
            }

            // The health check is raised again only when a removed link supplied models; its
            // result counts as a change.
            if (lostModels) changed |= detection.ReraiseMissingModelHealth();

            if (!changed) continue;
            assets.Upsert(other);

            // Only the first import item for the asset receives the updated detection.
            var item = items?.GetAll().FirstOrDefault(i => i.AssetId == other.Id);
            if (item is not null)
            {
                item.Detection = detection;
                items!.Upsert(item);
            }
        }
    }

    /// <summary>
    /// A project references an asset through its base, its applied outfits
    /// or its toggles' targets.
    /// </summary>
    private static bool References(AvatarProject project, Guid assetId)
    {
        return project.BaseAssetId == assetId
               || project.AppliedOutfits.Any(o => o.AssetId == assetId)
               || project.Toggles.Any(t => t.TargetAssetIds.Contains(assetId));
    }

    // Base, outfit and toggle target ids, each once.
    private static IEnumerable<Guid> ReferencedAssetIds(AvatarProject project)
    {
        var seen = new HashSet<Guid>();
        // The HashSet dedupes ids across base, outfits and toggles, so an id used twice is yielded
        // once.
        if (project.BaseAssetId is { } baseId && seen.Add(baseId)) yield return baseId;
        foreach (var id in project.AppliedOutfits.Select(o => o.AssetId)
                     .Concat(project.Toggles.SelectMany(t => t.TargetAssetIds)))
        {
            if (seen.Add(id)) yield return id;
        }
    }

    /// <summary>
    /// Prune the managed archive's directory once its archive is gone —
    /// <see cref="Directory.Delete(string, bool)"/> non-recursive removes only
    /// an *empty* directory, so any unexpected leftover stays; a non-empty
    /// refusal is swallowed too.
    /// </summary>
    private static void TryPruneManagedDirectory(string archivePath)
    {
        try
        {
            var directory = Path.GetDirectoryName(archivePath);
            // A non-recursive delete fails on a non-empty directory, which leaves any other files
            // in place.
            if (directory is not null) Directory.Delete(directory, recursive: false);
        }
        catch (IOException) { } // not empty / in use — an accumulation beats data loss
        catch (UnauthorizedAccessException) { }
    }

    /// <summary>
    /// The archived shape of <see cref="Verify"/>: the recorded archive length
    /// against disk and, deep, its SHA-256 against the baseline's own digest.
    /// No recorded archive length → NoBaseline.
    /// </summary>
    private static AssetIntegrityReport VerifyArchive(Asset asset, bool deep, CancellationToken cancellationToken)
    {
        var archive = asset.ArchivePath;
        if (archive is null || !File.Exists(archive))
            return AssetIntegrityReport.Of(IntegrityStatus.PayloadMissing);

        var baseline = asset.Integrity;
        // With no recorded archive length the result is NoBaseline, even if a digest was recorded.
        if (baseline?.ArchiveLength is not { } length)
            return AssetIntegrityReport.Of(IntegrityStatus.NoBaseline);

        var name = Path.GetFileName(archive);
        try
        {
            // Cancellation is checked once, before the single length and hash check.
            cancellationToken.ThrowIfCancellationRequested();
            if (new FileInfo(archive).Length != length)
                return new AssetIntegrityReport(IntegrityStatus.Corrupt,
                    [new IntegrityIssue(name, IntegrityIssueKind.SizeMismatch)]);

            // An archive without a recorded sha skips the deep check.
            if (deep && baseline.ArchiveSha256 is { } sha &&
                !string.Equals(IntegrityBaseline.HashFile(archive), sha, StringComparison.OrdinalIgnoreCase))
                return new AssetIntegrityReport(IntegrityStatus.Corrupt,
                    [new IntegrityIssue(name, IntegrityIssueKind.HashMismatch)]);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return new AssetIntegrityReport(IntegrityStatus.Corrupt,
                [new IntegrityIssue(name, IntegrityIssueKind.Unreadable)]);
        }

        return AssetIntegrityReport.Of(IntegrityStatus.Intact);
    }

    /// <summary>
    /// The payload is present when the archive file exists or, failing that,
    /// the extracted folder exists. Public so other sweeps share the one definition.
    /// </summary>
    public static bool IsPayloadPresent(Asset asset)
    {
        // An existing archive alone counts as present, even when the extracted folder is gone.
        if (asset.ArchivePath is { } archive && File.Exists(archive)) return true;
        return asset.ExtractedPath is { } folder && Directory.Exists(folder);
    }
}
