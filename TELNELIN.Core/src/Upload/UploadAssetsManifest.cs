using System.Diagnostics;
using System.Security.Cryptography;
using System.Text.Json;

namespace TELNELIN.Core.Upload;

/// <summary>
/// The per-asset content hashes of a project's last stamped build. The server never reads it and
/// never sees a hash. It is the saved input of <see cref="UploadBuildFingerprint"/>, the same way
/// the previous batch is the saved input of a request.
/// </summary>
/// <remarks>
/// The manifest is a cache. A missing or unreadable file reads as no manifest, so deleting it can
/// only slow the build, never fail it.
/// </remarks>
internal static class UploadAssetsManifest
{
    /// <summary>Written under <c>Library/TELNELIN/</c> in the project folder.</summary>
    public static string PathFor(string projectPath)
        => Path.Combine(projectPath, "Library", "TELNELIN", "upload-assets.json");

    /// <summary>
    /// Writes the manifest for <paramref name="files"/>. An asset is carried from the previous
    /// manifest when it still has the same size and modification time; otherwise it is hashed,
    /// smallest first, while <paramref name="hashBudgetBytes"/> lasts, and left without a hash
    /// when the budget is spent or the file cannot be read.
    /// </summary>
    internal static StampStats Write(
        string projectPath,
        string assets,
        IReadOnlyList<UploadBuildFingerprint.AssetFile> files,
        long hashBudgetBytes)
    {
        Stopwatch stopwatch = Stopwatch.StartNew();
        Record? previous = Read(projectPath);
        // Duplicate paths in the old file keep their first entry rather than throwing.
        // OnlyRewrittenAsIs rejects the same duplicates outright.
        Dictionary<string, Entry>? previousByPath = previous?.Files
            .GroupBy(entry => entry.Path, StringComparer.Ordinal)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.Ordinal);

        Dictionary<string, string?> hashes = new(StringComparer.Ordinal);
        int reused = 0, hashed = 0, unhashed = 0;
        long hashedBytes = 0;

        // First from the manifest already on disk, where size and modification time still match.
        List<UploadBuildFingerprint.AssetFile> missing = [];
        foreach (UploadBuildFingerprint.AssetFile file in files)
        {
            // Reuse also carries a null hash forward, so an entry left unhashed stays unhashed
            // until its size or time changes. Such an entry is counted as both reused and
            // unhashed.
            if (previousByPath is not null
                && previousByPath.TryGetValue(file.Path, out Entry? prior)
                && prior.Length == file.Length
                && prior.Ticks == file.Ticks)
            {
                hashes[file.Path] = prior.Sha256;
                reused++;
                if (prior.Sha256 is null)
                {
                    unhashed++;
                }
                continue;
            }

            missing.Add(file);
        }

        // The path breaks ties between files of equal length, so the same inputs always spend the
        // budget on the same files.
        foreach (UploadBuildFingerprint.AssetFile file in missing.OrderBy(file => file.Length).ThenBy(file => file.Path, StringComparer.Ordinal))
        {
            string? sha = null;
            // The budget is charged before hashing, so a file that later fails to read still uses
            // up its share. Ordering by size first means many small files get hashed before a
            // single large one can spend the budget. For example, with 256 MiB and files of 10,
            // 100 and 200 MiB, the first two are hashed and the third stays unhashed.
            if (hashedBytes + file.Length <= hashBudgetBytes)
            {
                hashedBytes += file.Length;
                sha = HashAsListed(file);
            }

            hashes[file.Path] = sha;
            if (sha is null)
            {
                unhashed++;
            }
            else
            {
                hashed++;
            }
        }

        // Entries follow the order of files, not the hashing order. Every file has a key in
        // hashes, set either by the reuse pass or by the hashing pass.
        var record = new Record(
            Format,
            assets,
            files.Select(file => new Entry(file.Path, file.Length, file.Ticks, hashes[file.Path]))
                .ToList());

        bool written = Save(projectPath, record);

        return new StampStats(
            Files: files.Count,
            Hashed: hashed,
            HashedBytes: hashedBytes,
            Reused: reused,
            Unhashed: unhashed,
            ElapsedMs: stopwatch.ElapsedMilliseconds,
            Written: written);
    }

    /// <summary>
    /// Whether <paramref name="files"/> still hold the bytes the manifest recorded for
    /// <paramref name="stampedAssets"/>. Every file must be recorded with its size; a file whose
    /// modification time changed must have a recorded hash that its current bytes still match,
    /// and those files together must fit in <paramref name="hashBudgetBytes"/>.
    /// Changed modification time is not a proof — the hash is.
    /// </summary>
    internal static bool OnlyRewrittenAsIs(
        string projectPath,
        string stampedAssets,
        IReadOnlyList<UploadBuildFingerprint.AssetFile> files,
        out int rewritten,
        long hashBudgetBytes = HashBudgetBytes)
    {
        rewritten = 0;
        Record? record = Read(projectPath);
        // The counts must match, and every listed file must resolve to a distinct recorded path.
        // Together these rule out a manifest that also lists files no longer present.
        if (record is null || record.Assets != stampedAssets || record.Files.Count != files.Count)
        {
            return false; // no proof the file describes these bytes, or not this manifest
        }

        Dictionary<string, Entry> recorded = new(StringComparer.Ordinal);
        foreach (Entry entry in record.Files)
        {
            if (!recorded.TryAdd(entry.Path, entry))
            {
                return false; // a manifest that cannot answer for two files is not ours to trust
            }
        }

        // Every asset holds its recorded bytes, except the ones whose file changed: those need
        // their recorded hash to be the hash of what is on disk, or this says nothing at all.
        List<(UploadBuildFingerprint.AssetFile File, string Sha256)> changed = [];
        foreach (UploadBuildFingerprint.AssetFile file in files)
        {
            // Size is a hard check even when the time matches. Any length change fails at once,
            // before any hashing is paid for.
            if (!recorded.TryGetValue(file.Path, out Entry? prior) || prior.Length != file.Length)
            {
                return false; // a file the manifest has never seen, or that changed size
            }

            if (prior.Ticks != file.Ticks)
            {
                if (prior.Sha256 is null)
                {
                    return false; // unhashed → its bytes were never pinned; taking them as-is says nothing
                }

                changed.Add((file, prior.Sha256));
            }
        }

        // The whole cost is summed before the first hash. This way the call either fits the budget
        // or hashes nothing, and never stops part way through.
        long changedBytes = changed.Sum(item => item.File.Length);
        if (changedBytes > hashBudgetBytes)
        {
            return false; // hashing it would cost more than the budget allows
        }

        // Smallest first means a mismatch in a cheap file ends the check before a large file is
        // read.
        foreach ((UploadBuildFingerprint.AssetFile file, string sha256) in changed.OrderBy(item => item.File.Length))
        {
            if (!string.Equals(HashAsListed(file), sha256, StringComparison.Ordinal))
            {
                return false; // the file is no longer what the build saw, so it must not be trusted
            }
        }

        rewritten = changed.Count;
        return true;
    }

    /// <summary>
    /// The SHA-256 of the file as an upper-case hex string, read through a stream that lets other
    /// writers and deleters share the file. Null when the file cannot be read or no longer has the
    /// listed size and modification time.
    /// </summary>
    private static string? HashAsListed(UploadBuildFingerprint.AssetFile file)
    {
        try
        {
            string sha;
            using (FileStream stream = new(
                file.FullPath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read | FileShare.Write | FileShare.Delete))
            {
                sha = Convert.ToHexString(SHA256.HashData(stream));
            }

            // The bytes must still be the ones the build read; a file that moved in between has
            // proved nothing, and an unhashed entry is the honest answer.
            FileInfo info = new(file.FullPath);
            // Hashing the stream proves nothing if the file changed while it was read, so size and
            // write time are checked again afterwards. A mismatch returns null, so a hash is never
            // recorded against bytes other than the listed ones.
            return info.Exists
                && info.Length == file.Length
                && info.LastWriteTimeUtc.Ticks == file.Ticks
                    ? sha
                    : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    sealed record Record(int Format, string Assets, List<Entry> Files);
    sealed record Entry(string Path, long Length, long Ticks, string? Sha256);

    public sealed record StampStats(
        int Files,
        int Hashed,
        long HashedBytes,
        int Reused,
        int Unhashed,
        long ElapsedMs,
        bool Written);

    /// <summary>The most bytes a single call will hash by default.</summary>
    public const long HashBudgetBytes = 256L * 1024 * 1024;
    public const int Format = 1;
    /// <summary>
    /// The plan check gets the same hashing budget as stamping.
    /// </summary>
    public const long PlanHashBudgetBytes = HashBudgetBytes;
    
    /// <summary>Best effort: a missing, unreadable or foreign manifest reads as none.</summary>
    static Record? Read(string projectPath)
    {
        try
        {
            string path = PathFor(projectPath);
            if (!File.Exists(path))
            {
                return null;
            }

            Record? record = JsonSerializer.Deserialize<Record>(File.ReadAllText(path), new JsonSerializerOptions());
            // Another format, an empty Assets, or an entry with no path counts as no manifest at
            // all, never as a partial one.
            return record?.Format == Format
                && record.Assets is { Length: >0 }
                && record.Files is not null
                && record.Files.All(entry => entry?.Path is not null)
                    ? record
                    : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or NotSupportedException)
        {
            return null;
        }
    }

    static bool Save(string projectPath, Record record)
    {
        string path = PathFor(projectPath);
        string tempPath = path + ".tmp";
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // The file is written under a temp name and moved over the old one, so a reader never
            // sees a half-written manifest.
            File.WriteAllText(tempPath, JsonSerializer.Serialize(record, new JsonSerializerOptions()));
            File.Move(tempPath, path, overwrite: true);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // After a failed save, the old manifest is deleted as well. It would no longer match
            // what this build stamped, and a missing manifest only costs time.
            try
            {
                File.Delete(tempPath);
                File.Delete(path);
            }
            catch (Exception cleanupEx) when (cleanupEx is IOException or UnauthorizedAccessException)
            {
                // Nothing more to clean up.
            }

            return false;
        }
    }
}
