using System.IO.Compression;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Export;

/// <summary>Progress of a running export.</summary>
public readonly record struct AvatarExportProgress(int Done, int Total);

/// <summary>Outcome of a finished export.</summary>
public sealed record AvatarExportResult(int FileCount, long TotalBytes);

/// <summary>
/// Packs a TELNELIN project into a <c>.lasavatar</c> bundle: the Unity project tree, the
/// thumbnails and a JSON manifest.
/// </summary>
public sealed class AvatarProjectExporter : IAvatarProjectExporter
{
    private readonly AppPaths _paths;
    private readonly ISessionJournal? _journal;
    private readonly TimeProvider _time;

    public AvatarProjectExporter(AppPaths paths, TimeProvider? timeProvider = null, ISessionJournal? journal = null)
    {
        _paths = paths;
        _journal = journal;
        _time = timeProvider ?? TimeProvider.System;
    }

    /// <param name="progress">Optional; reports files packed so far, not bytes.</param>
    /// <param name="cancellationToken">Cooperative cancellation point.</param>
    /// <exception cref="DirectoryNotFoundException">The project folder is gone.</exception>
    /// <exception cref="ArgumentException"><paramref name="destinationFile"/> sits inside the project folder.</exception>
    public Task<AvatarExportResult> ExportAsync(AvatarProject project, string destinationFile, string appVersion,
        IProgress<AvatarExportProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentException.ThrowIfNullOrEmpty(destinationFile);
        ArgumentException.ThrowIfNullOrEmpty(appVersion);

        var projectPath = project.UnityProjectPath;
        if (string.IsNullOrEmpty(projectPath) || !Directory.Exists(projectPath))
        {
            throw new DirectoryNotFoundException($"Avatar project folder not found: {projectPath}");
        }

        // An archive written into the tree it packs would capture itself mid-write — refuse it up
        // front with a usable message.
        if (PathScope.IsUnder(destinationFile, projectPath))
        {
            throw new ArgumentException("The export destination cannot be inside the avatar's project folder.",
                nameof(destinationFile));
        }

        // The walk and the compression run on the thread pool. A token that is already cancelled
        // stops the task before it starts.
        return Task.Run(() => Export(project, projectPath, destinationFile, appVersion, progress, cancellationToken),
            cancellationToken);
    }

    private AvatarExportResult Export(AvatarProject project, string projectPath, string destinationFile,
        string appVersion, IProgress<AvatarExportProgress>? progress, CancellationToken cancellationToken)
    {
        // The walk happens once, before anything is written, so total stays fixed for every
        // progress report.
        var snapshot = ProjectSnapshot.Collect(projectPath);

        // Collected up front so the archive holds exactly what was reported to the caller.
        var thumbnails = Thumbnails(project).ToList();
        var total = snapshot.Files.Count + thumbnails.Count;

        // Writing to a pending file and moving it over the destination only once the archive is
        // complete keeps an existing file at the destination intact when an export fails mid-way.
        var pendingFile = destinationFile + ".pending";
        try
        {
            var done = 0;
            long totalBytes = 0;

            // Disposing the archive writes its central directory. The move must come after this
            // block, or the destination gets an unreadable zip.
            using (var zip = ZipFile.Open(pendingFile, ZipArchiveMode.Create))
            {
                foreach (var directory in snapshot.EmptyDirectories)
                {
                    // A trailing slash marks a directory entry, so empty folders come back on
                    // import.
                    zip.CreateEntry(EntryName(projectPath, directory) + "/");
                }

                foreach (var file in snapshot.Files)
                {
                    // Cancellation is checked only between files. A large file already being
                    // copied is finished first.
                    cancellationToken.ThrowIfCancellationRequested();
                    totalBytes += AddFile(zip, EntryName(projectPath, file), file);
                    done++;
                    progress?.Report(new AvatarExportProgress(done, total));
                }

                foreach (var (sourceFile, entryName) in thumbnails)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    totalBytes += AddFile(zip, entryName, sourceFile);
                    done++;
                    progress?.Report(new AvatarExportProgress(done, total));
                }

                var manifest = new AvatarExportManifest
                {
                    FormatVersion = AvatarExportManifest.CurrentFormatVersion,
                    AppVersion = appVersion,
                    ExportedAt = _time.GetUtcNow(),
                    Project = project,
                };
                // The manifest is written last, after all files, and is not counted in the
                // progress total.
                using (var writer = new StreamWriter(zip.CreateEntry(AvatarExportManifest.FileName, CompressionLevel.Optimal).Open()))
                {
                    writer.Write(manifest.ToJson());
                }
            }

            File.Move(pendingFile, destinationFile, overwrite: true);
            // The +1 counts the manifest entry. For example, 120 project files and 2 thumbnails
            // give FileCount 123, while totalBytes covers only the 122 source files.
            return new AvatarExportResult(done + 1, totalBytes);
        }
        catch
        {
            // A failure or cancellation removes the partial pending file, then rethrows so the
            // caller still sees the original exception.
            BestEffortDelete.File(pendingFile, "exportBundle", _journal);
            throw;
        }
    }

    private IEnumerable<(string SourceFile, string EntryName)> Thumbnails(AvatarProject project)
    {
        (string SourceFile, string EntryName)[] candidates =
        [
            (AvatarThumbnailService.HeroPathFor(_paths, project.Id), $"{AvatarExportManifest.ThumbnailsFolder}/hero.png"),
            (AvatarThumbnailService.FacePathFor(_paths, project.Id), $"{AvatarExportManifest.ThumbnailsFolder}/face.png"),
            (project.UploadThumbnailPath!, $"{AvatarExportManifest.ThumbnailsFolder}/upload.png"),
        ];

        foreach (var (sourceFile, entryName) in candidates)
        {
            // A thumbnail that is missing is left out without an error, so a bundle may hold zero
            // to three of them.
            if (!string.IsNullOrEmpty(sourceFile) && File.Exists(sourceFile))
            {
                yield return (sourceFile, entryName);
            }
        }
    }

    /// <returns>Bytes packed for this file.</returns>
    private static long AddFile(ZipArchive zip, string entryName, string sourceFile)
    {
        var entry = zip.CreateEntry(entryName, CompressionLevel.Optimal);
        using var source = ProjectSnapshot.OpenRead(sourceFile);
        using var target = entry.Open();
        source.CopyTo(target);
        // The length is read after the copy, from the open stream, so it matches the bytes
        // actually packed even if the editor is writing to the file.
        return source.Length;
    }

    /// <summary>
    /// Zip entries use forward slashes whatever the host separator is. For example, Assets\a.png
    /// becomes Assets/a.png.
    /// </summary>
    private static string EntryName(string projectPath, string path) =>
        Path.GetRelativePath(projectPath, path).Replace('\\', '/');
}
