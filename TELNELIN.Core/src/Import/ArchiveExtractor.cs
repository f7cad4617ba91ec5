using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace TELNELIN.Core.Import;

/// <summary>
/// Unpacks zip, 7z and rar archives with SharpCompress. The archive is extracted into a staging
/// folder beside the destination and moved into place only when every entry came out, so a
/// half-extracted folder never takes the destination's name.
/// </summary>
public sealed class ArchiveExtractor : IArchiveExtractor
{
    /// <inheritdoc />
    public Task<ExtractionOutcome> ExtractAsync(string archivePath, string destination, string? password = null,
        CancellationToken cancellationToken = default) => Task.Run(() =>
    {
        var staging = destination + ".partial";
        try
        {
            if (Directory.Exists(staging))
            {
                Directory.Delete(staging, recursive: true);
            }

            using (var archive = ArchiveFactory.OpenArchive(archivePath, new ReaderOptions { Password = password }))
            {
                // An encrypted entry with no password given is the prompt case, not a failure.
                if (password is null && archive.Entries.Any(e => e.IsEncrypted))
                {
                    return ExtractionOutcome.PasswordRequired;
                }

                Directory.CreateDirectory(staging);
                foreach (var entry in archive.Entries.Where(e => !e.IsDirectory))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    entry.WriteToDirectory(staging, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
                }
            }

            if (Directory.Exists(destination))
            {
                Directory.Delete(destination, recursive: true);
            }

            Directory.Move(staging, destination);
            return ExtractionOutcome.Success;
        }
        catch (CryptographicException)
        {
            TryDelete(staging);
            return ExtractionOutcome.PasswordRequired;
        }
        catch (Exception error) when (error is not OperationCanceledException)
        {
            TryDelete(staging);
            return ExtractionOutcome.Failed;
        }
    }, cancellationToken);

    private static void TryDelete(string folder)
    {
        try
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, recursive: true);
            }
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // Left for the next attempt, which clears it first.
        }
    }
}
