/*
 * Creates new avatar projects either from a bundle zip or by copying a catalog project's folder.
 * ImportAsync first runs Inspect on the caller's thread. Only a readable manifest with a supported
 * format version goes on to a background task, which unpacks the bundle. CopyAsync first checks
 * the source through RequireSource, then copies its files on a background task. Both paths give
 * the clone a fresh id and a folder named after it, and finish in Land, which saves the project
 * and writes a journal milestone. On any failure, Abandon removes the folder before the exception
 * is rethrown.
 */
using System.IO.Compression;
using System.Text.Json;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Export;
using TELNELIN.Core.Ledger;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Import;

/// <summary>
/// Brings avatar projects in: unpacks a <c>.lasavatar</c> bundle (<see cref="AvatarProjectExporter"/>'s
/// layout: the project tree, <see cref="AvatarExportManifest.ThumbnailsFolder"/> and the manifest) into
/// a new project folder, or copies a catalog project's folder into a new one. Either way the new
/// project gets its own id and folder, and never shares a Blueprint id with a project already in the
/// catalog.
/// </summary>
public sealed class AvatarProjectImporter : IAvatarProjectImporter
{
    /// <summary>Set on an exception's Data when the half-written folder could not be removed.</summary>
    public const string CleanupDeferredKey = "TELNELIN.CleanupDeferred";

    /// <summary>
    /// Clone round-trips through JSON with these options, so the new project is a separate object
    /// whose id, name and paths can change without touching the source or the manifest.
    /// </summary>
    private static readonly JsonSerializerOptions CloneOptions = new(JsonSerializerDefaults.Web);

    private readonly AppPaths _paths;
    private readonly IAvatarProjectRepository _projects;
    private readonly IAssetRepository _assets;
    /// <summary>
    /// Optional; when null, Land records no milestone.
    /// </summary>
    private readonly ISessionJournal? _journal;

    public AvatarProjectImporter(AppPaths paths, IAvatarProjectRepository projects, IAssetRepository assets, ISessionJournal? journal = null)
    {
        _paths = paths;
        _projects = projects;
        _assets = assets;
        _journal = journal;
    }

    /// <inheritdoc />
    public AvatarBundleInspection Inspect(string bundlePath)
    {
        ArgumentException.ThrowIfNullOrEmpty(bundlePath);
        try
        {
            using var zip = ZipFile.OpenRead(bundlePath);
            // A zip without the manifest entry is treated as something else, not as a damaged
            // bundle.
            if (zip.GetEntry(AvatarExportManifest.FileName) is not { } entry)
            {
                return new AvatarBundleInspection(AvatarImportOutcome.NotATelnelinBundle, null);
            }

            using var reader = new StreamReader(entry.Open());
            if (AvatarExportManifest.FromJson(reader.ReadToEnd()) is not { } manifest)
            {
                return new AvatarBundleInspection(AvatarImportOutcome.NotATelnelinBundle, null);
            }

            // Only a newer format is refused: with a current version of 2, a bundle at 3 gives
            // NewerFormat, while one at 1 or 2 imports.
            return new AvatarBundleInspection(
                manifest.FormatVersion > AvatarExportManifest.CurrentFormatVersion ? AvatarImportOutcome.NewerFormat : AvatarImportOutcome.Imported,
                manifest);
        }
        catch (Exception e) when (e is InvalidDataException or IOException or UnauthorizedAccessException)
        {
            // A corrupt or unreadable zip gets the same outcome as a missing manifest instead of
            // throwing.
            return new AvatarBundleInspection(AvatarImportOutcome.NotATelnelinBundle, null);
        }
    }

    /// <inheritdoc />
    public Task<AvatarImportResult> ImportAsync(string bundlePath, IProgress<AvatarImportProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var inspection = Inspect(bundlePath);
        // A refusal returns an already completed task, so no folder is ever created for it.
        if (inspection is not { Outcome: AvatarImportOutcome.Imported, Manifest: { } manifest })
        {
            return Task.FromResult(AvatarImportResult.Refused(inspection.Outcome));
        }

        return Task.Run(() =>
        {
            var project = Clone(manifest.Project);
            // The id is assigned before the folder is made, because the folder is named after it.
            var folder = NewFolder(project.Id = Guid.NewGuid());
            try
            {
                Unpack(bundlePath, folder, project, progress, cancellationToken);
                return Land(project, folder, "bundle");
            }
            catch (Exception e)
            {
                // Abandon may set CleanupDeferredKey on the exception; AvatarCopyFailures.Classify
                // reads that key to report LeftBehind.
                Abandon(folder, e);
                throw;
            }
        }, cancellationToken);
    }

    /// <inheritdoc />
    public AvatarCopyEstimate EstimateCopy(Guid sourceId, string name)
    {
        var (_, sourcePath) = RequireSource(sourceId);
        var snapshot = ProjectSnapshot.Collect(sourcePath);
        // This sums the snapshot's files. The Library size is measured separately and is 0 when
        // that folder is absent.
        long bytes = snapshot.Files.Sum(f => new FileInfo(f).Length);
        var library = Path.Combine(sourcePath, "Library");
        long rebuild = Directory.Exists(library)
            ? new DirectoryInfo(library).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length)
            : 0;
        long? free;
        try
        {
            // Measures free space on the drive holding the projects directory; it stays null when
            // that drive cannot be worked out.
            free = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(_paths.ProjectsDirectory))!).AvailableFreeSpace;
        }
        catch (Exception e) when (e is IOException or ArgumentException or UnauthorizedAccessException)
        {
            free = null;
        }

        return new AvatarCopyEstimate(bytes, snapshot.Files.Count, free, rebuild);
    }

    /// <inheritdoc />
    public Task<AvatarImportResult> CopyAsync(Guid sourceId, string name, IProgress<AvatarImportProgress>? progress = null,
        CancellationToken cancellationToken = default) =>
        CopyAsync(sourceId, name, prepare: null, progress, cancellationToken);

    /// <inheritdoc />
    public Task<AvatarImportResult> CopyAsync(Guid sourceId, string name, Action<AvatarProject>? prepare,
        IProgress<AvatarImportProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        // Runs before Task.Run, so a missing project or a binary scene throws from CopyAsync
        // itself rather than faulting the returned task.
        var (source, sourcePath) = RequireSource(sourceId);
        return Task.Run(() =>
        {
            var copy = Clone(source);
            copy.Name = name;
            var folder = NewFolder(copy.Id = Guid.NewGuid());
            try
            {
                var snapshot = ProjectSnapshot.Collect(sourcePath);
                var total = snapshot.Files.Count;
                var done = 0;
                // The file loop only creates folders that hold files, so empty folders are
                // recreated here first.
                foreach (var directory in snapshot.EmptyDirectories)
                {
                    Directory.CreateDirectory(Path.Combine(folder, Path.GetRelativePath(sourcePath, directory)));
                }

                foreach (var file in snapshot.Files)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var target = Path.Combine(folder, Path.GetRelativePath(sourcePath, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                    using (var from = ProjectSnapshot.OpenRead(file))
                    using (var to = File.Create(target))
                    {
                        from.CopyTo(to);
                    }

                    // Progress counts files, not bytes: after the third file of ten, it reports
                    // (3, 10).
                    progress?.Report(new AvatarImportProgress(++done, total));
                }

                // Runs after every file is copied but before Land, so its changes are saved by
                // Upsert; if it throws, the folder is abandoned.
                prepare?.Invoke(copy);
                return Land(copy, folder, "copy");
            }
            catch (Exception e)
            {
                Abandon(folder, e);
                throw;
            }
        }, cancellationToken);
    }

    /// <summary>The source project and its folder; a binary scene refuses the copy before it starts.</summary>
    private (AvatarProject Project, string Path) RequireSource(Guid sourceId)
    {
        var source = _projects.Find(sourceId) ?? throw new InvalidOperationException($"avatar project {sourceId} does not exist");
        if (source.UnityProjectPath is not { Length: > 0 } path || !Directory.Exists(path))
        {
            throw new DirectoryNotFoundException($"Avatar project folder not found: {source.UnityProjectPath}");
        }

        // Only this one scene path is checked, and a project without that file is never refused.
        var scene = Path.Combine(path, "Assets", "TELNELIN.unity");
        if (File.Exists(scene) && !IsTextScene(scene))
        {
            throw new AvatarCopyException(AvatarCopyRefusal.BinaryScene,
                "the project's scene is saved in Unity's binary format, which a copy can't rewrite");
        }

        return (source, path);
    }

    /// <summary>Writes every entry but the manifest into the folder, and the thumbnails where the app keeps them.</summary>
    private void Unpack(string bundlePath, string folder, AvatarProject project, IProgress<AvatarImportProgress>? progress,
        CancellationToken cancellationToken)
    {
        using var zip = ZipFile.OpenRead(bundlePath);
        var entries = zip.Entries.Where(e => e.FullName != AvatarExportManifest.FileName).ToList();
        // The trailing separator stops a sibling folder sharing the prefix, such as "abcd" next to
        // "abc", from passing the containment check below.
        var root = Path.GetFullPath(folder) + Path.DirectorySeparatorChar;
        var thumbnails = AvatarExportManifest.ThumbnailsFolder + "/";
        var done = 0;
        // The manifest's upload thumbnail path is dropped. It is set again only when the bundle
        // carries upload.png.
        project.UploadThumbnailPath = null;
        foreach (var entry in entries)
        {
            cancellationToken.ThrowIfCancellationRequested();
            string target;
            if (entry.FullName.StartsWith(thumbnails, StringComparison.Ordinal))
            {
                // Only these three file names are placed. Any other name, nested paths, and the
                // thumbnails folder entry itself map to an empty target and are skipped.
                target = entry.FullName[thumbnails.Length..] switch
                {
                    "hero.png" => AvatarThumbnailService.HeroPathFor(_paths, project.Id),
                    "face.png" => AvatarThumbnailService.FacePathFor(_paths, project.Id),
                    "upload.png" => project.UploadThumbnailPath = Path.Combine(_paths.UploadThumbnailsDirectory, project.Id.ToString("N") + ".png"),
                    _ => string.Empty,
                };
            }
            else
            {
                // An entry that would land outside the new folder is not written.
                target = Path.GetFullPath(Path.Combine(folder, entry.FullName));
                // This is an ordinal, case-sensitive prefix test on the fully resolved path, so
                // "../" segments are caught after resolution.
                if (!target.StartsWith(root, StringComparison.Ordinal))
                {
                    target = string.Empty;
                }
            }

            if (target.Length > 0)
            {
                // Zip entries ending in '/' are folders.
                if (entry.FullName.EndsWith('/'))
                {
                    Directory.CreateDirectory(target);
                }
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                    entry.ExtractToFile(target, overwrite: true);
                }
            }

            // Skipped entries are reported too, so the count still reaches entries.Count.
            progress?.Report(new AvatarImportProgress(++done, entries.Count));
        }
    }

    /// <summary>Records the new project in its folder, detaching a Blueprint id another catalog project holds.</summary>
    private AvatarImportResult Land(AvatarProject project, string folder, string kind)
    {
        project.UnityProjectPath = folder;
        var detached = false;
        // The match is ordinal, and the project's own id is excluded. When it matches, the upload
        // history tied to that Blueprint is cleared along with it.
        if (project.BlueprintId is { Length: > 0 } blueprint
            && _projects.GetAll().Any(p => p.Id != project.Id && string.Equals(p.BlueprintId, blueprint, StringComparison.Ordinal)))
        {
            project.BlueprintId = null;
            project.LastUploadedAt = null;
            project.KeptSharedBlueprint = null;
            detached = true;
        }

        // Collects the base asset and each outfit asset. Null ids are dropped, and an asset used
        // twice is listed once. Any id the asset repository cannot find is reported as a deleted
        // record.
        var missing = new[] { project.BaseAssetId }
            .Concat(project.AppliedOutfits.Select(o => (Guid?)o.AssetId))
            .OfType<Guid>()
            .Distinct()
            .Where(id => _assets.Find(id) is null)
            .Select(id => new MissingAssetReference(id, NameOf(project, id), MissingAssetReason.RecordDeleted))
            .ToList();
        _projects.Upsert(project);
        _journal?.Record(JournalEventKind.Milestone, "AvatarProjectImported", new Dictionary<string, string>
        {
            ["kind"] = kind,
            ["missingAssets"] = missing.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["blueprintDetached"] = detached ? "true" : "false",
        });
        return new AvatarImportResult(AvatarImportOutcome.Imported, project, missing, null, detached);
    }

    /// <summary>
    /// Uses the first outfit's instance name for the asset. The base asset, or an outfit with no
    /// name, falls back to the id in "N" form.
    /// </summary>
    private static string NameOf(AvatarProject project, Guid assetId) =>
        project.AppliedOutfits.FirstOrDefault(o => o.AssetId == assetId)?.InstanceName is { Length: > 0 } name ? name : assetId.ToString("N");

    private string NewFolder(Guid projectId)
    {
        var folder = Path.Combine(_paths.ProjectsDirectory, projectId.ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>Takes a failed import's folder away again; when that fails too, the exception says so.</summary>
    private static void Abandon(string folder, Exception failure)
    {
        try
        {
            if (Directory.Exists(folder))
            {
                // Only I/O and access errors are caught here; in that case the folder stays on
                // disk and the failure is flagged instead.
                Directory.Delete(folder, recursive: true);
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            failure.Data[CleanupDeferredKey] = true;
        }
    }

    private static bool IsTextScene(string scene)
    {
        using var stream = File.OpenRead(scene);
        var head = new byte[5];
        // A text scene starts with "%YAML". Any other start, or a file shorter than five bytes,
        // counts as binary.
        return stream.Read(head, 0, head.Length) == head.Length && head.AsSpan().SequenceEqual("%YAML"u8);
    }

    private static AvatarProject Clone(AvatarProject project) =>
        JsonSerializer.Deserialize<AvatarProject>(JsonSerializer.Serialize(project, CloneOptions), CloneOptions)!;
}
