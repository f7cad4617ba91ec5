using System.Security.Cryptography;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Ledger;

/// <summary>
/// The single place an asset's integrity payload is captured: the payload's total
/// size and each file under it as seen on disk right now. <see cref="Capture"/> reads what is there at
/// that moment — it is not a before/after comparison.
/// </summary>
public static class IntegrityBaseline
{
    /// <summary>
    /// <see cref="Capture"/> for callers where the baseline is decoration around an install that
    /// otherwise succeeded: null rather than an exception when the payload cannot be read.
    /// </summary>
    public static AssetIntegrity? TryCapture(string payloadPath)
    {
        // A null path counts as unreadable, so it gives null here rather than the argument
        // exception Capture would throw.
        if (payloadPath is null) return null;
        try { return Capture(payloadPath); }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // FileNotFoundException is an IOException, so a payload that has vanished also ends
            // here as null. Other exceptions still propagate.
            return null;
        }
    }

    /// <summary>
    /// The payload at <paramref name="payloadPath"/> — its file, or every file under it — with a size and
    /// SHA-256 each. Ordinally sorted, so the baseline is stable and diffable. This is the only place an
    /// <see cref="AssetIntegrity"/> is constructed.
    /// </summary>
    public static AssetIntegrity Capture(string payloadPath)
    {
        ArgumentException.ThrowIfNullOrEmpty(payloadPath);

        // An empty directory yields no records and a TotalBytes of 0, not an error.
        var files = new List<AssetFileRecord>();
        if (File.Exists(payloadPath))
        {
            files.Add(Record(payloadPath, Path.GetFileName(payloadPath)));
        }
        else if (Directory.Exists(payloadPath))
        {
            // An ordinal sort of full paths makes the record order independent of culture and of
            // the order the file system returns entries.
            foreach (var file in Directory.EnumerateFiles(payloadPath, "*", SearchOption.AllDirectories)
                                          .OrderBy(f => f, StringComparer.Ordinal))
            {
                // Separators are normalised to '/', so a baseline captured on Windows compares
                // equal to one captured elsewhere.
                files.Add(Record(file, Path.GetRelativePath(payloadPath, file).Replace('\\', '/')));
            }
        }
        else
        {
            throw new FileNotFoundException($"integrity payload not found: {payloadPath}", payloadPath);
        }

        return new AssetIntegrity
        {
            TotalBytes = files.Sum(f => f.Length),
            Files = files,
        };
    }

    /// <summary>
    /// Records the container the asset came from onto its <see cref="AssetIntegrity"/> —
    /// <see cref="AssetIntegrity.ArchiveLength"/> and <see cref="AssetIntegrity.ArchiveSha256"/>: hashing
    /// the container is what <see cref="ArchiveFingerprint"/> compares, so the next import of the same
    /// download replaces this asset's record under <c>--on-exists=replace</c> instead of
    /// landing on top of it. A no-op when the container is no longer there — the baseline then simply
    /// carries no fingerprint.
    /// </summary>
    public static void TryStampArchive(AssetIntegrity? baseline, string archivePath)
    {
        // A missing container leaves ArchiveLength and ArchiveSha256 untouched, so any earlier
        // stamp stays in place.
        if (baseline is null || archivePath is null || !File.Exists(archivePath)) return;
        try
        {
            // If hashing fails after the length is set, the baseline keeps a length with no hash.
            // ArchiveFingerprint then treats it as having no stamp.
            baseline.ArchiveLength = new FileInfo(archivePath).Length;
            baseline.ArchiveSha256 = HashFile(archivePath);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Decoration, not the thing the import promised — the baseline keeps what was read.
        }
    }

    /// <summary>
    /// The container fingerprint stamped onto an asset's integrity baseline — the length and
    /// SHA-256 of the archive the asset was installed from — or null when no such container is recorded
    /// (imported before v0.11.0, or an asset that was never installed from one). One place owns the rule.
    /// </summary>
    public static (long Length, string Sha256)? ArchiveFingerprint(Asset asset)
    {
        ArgumentNullException.ThrowIfNull(asset);
        var integrity = asset.Integrity;
        // Both fields must be non-null. A half-written stamp falls through to the legacy rule
        // below.
        if (integrity is { ArchiveLength: { } length, ArchiveSha256: { } sha256 })
        {
            return (length, sha256);
        }
        // Assets imported before the integrity baseline grew a container stamp still record the file; the
        // payload and the container are the same bytes when nothing was extracted.
        if (integrity?.Files is { Count: 1 } legacy && legacy[0] is { } record && asset.ExtractedPath is null)
        {
            return (record.Length, record.Sha256);
        }
        return null;
    }

    /// <summary>The SHA-256 of a file on disk, hex-encoded.</summary>
    internal static string HashFile(string path)
    {
        using var stream = File.OpenRead(path);
        // Uppercase hex, 64 characters. Comparisons against stored hashes rely on this exact
        // casing.
        return Convert.ToHexString(SHA256.HashData(stream));
    }

    private static AssetFileRecord Record(string path, string relativePath) => new()
    {
        Path = relativePath,
        Length = new FileInfo(path).Length,
        Sha256 = HashFile(path),
    };
}
