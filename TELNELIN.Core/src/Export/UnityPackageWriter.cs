using System.Buffers;
using System.Formats.Tar;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Export;

/// <summary>
/// Packs a Unity project's Assets folder into a standard .unitypackage - a gzipped tar
/// where every asset is stored as &lt;guid&gt;/pathname, &lt;guid&gt;/asset, &lt;guid&gt;/asset.meta,
/// the layout the Unity editor itself writes.
/// </summary>
public sealed partial class UnityPackageWriter : IUnityPackageWriter
{
    // Guid appears in every Unity .meta on its own "guid: <32 hex>" line.
    [GeneratedRegex(@"^guid:\s*([0-9a-fA-F]{32})\s*$", RegexOptions.Multiline | RegexOptions.CultureInvariant)]
    private static partial Regex GuidLine();
    private readonly ISessionJournal? journal;

    /// <param name="journal">Where a pending export file that could not be removed after a failed write is recorded. Optional.</param>
    public UnityPackageWriter(ISessionJournal? journal = null) => this.journal = journal;

    /// <summary>
    /// Arguments are checked before Task.Run, so bad input throws from this call rather than from
    /// the awaited task.
    /// </summary>
    public Task<UnityPackageWriteResult> WriteAsync(string projectPath, string destinationFile, IProgress<AvatarExportProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        ArgumentException.ThrowIfNullOrEmpty(destinationFile);

        string assetsPath = Path.Combine(projectPath, "Assets");
        if (!Directory.Exists(assetsPath))
        {
            throw new DirectoryNotFoundException("Assets folder not found: " + assetsPath);
        }

        // Refused so the package is never written into the project tree it packs.
        if (PathScope.IsUnder(destinationFile, projectPath))
        {
            throw new ArgumentException("The export destination cannot be inside the avatar's project folder.", nameof(destinationFile));
        }
        // Compressing a full avatar project can take a while; keep the UI responsive.
        return Task.Run(() => Write(projectPath, assetsPath, destinationFile, progress, cancellationToken), cancellationToken);
    }

    private UnityPackageWriteResult Write(
        string projectPath,
        string assetsPath,
        string destinationFile,
        IProgress<AvatarExportProgress>? progress,
        CancellationToken cancellationToken)
    {
        var items = new List<Item>();
        int skipped = 0;
        // Case-insensitive: GUIDs that differ only in hex case count as one. The first found in
        // walk order is kept and the later one is skipped.
        var seenGuids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        Collect(projectPath, assetsPath, items, seenGuids, ref skipped);

        // Writing to "<destination>.pending" and moving it afterwards means an existing
        // destination is replaced only by a finished archive. A failed or cancelled write leaves
        // it untouched.
        string temporaryFile = destinationFile + ".pending";
        try
        {
            int exported = 0;
            // Disposal runs tar, then gzip, then file, so the tar end blocks and the gzip footer
            // are flushed and the file is closed before the Move below.
            using (var output = new FileStream(temporaryFile, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var zip = new GZipStream(output, CompressionLevel.Optimal))
            using (var tar = new TarWriter(zip, TarEntryFormat.Ustar, leaveOpen: false))
            {
                foreach (Item item in items)
                {
                    // Cancellation is checked between items. The resulting exception goes through
                    // the catch below, so the partial file is removed.
                    cancellationToken.ThrowIfCancellationRequested();
                    // pathname and asset.meta are always written; asset only for files,
                    // directories carry none.
                    WriteText(tar, item.Guid + "/pathname", item.ProjectRelativePath);
                    if (item.AssetFile != null)
                    {
                        WriteFile(tar, item.Guid + "/asset", item.AssetFile);
                    }
                    WriteFile(tar, item.Guid + "/asset.meta", item.MetaFile);

                    exported++;
                    // Progress counts items, not bytes, out of the total collected before writing
                    // began.
                    progress?.Report(new AvatarExportProgress(exported, items.Count));
                }
            }

            File.Move(temporaryFile, destinationFile, overwrite: true);
            return new UnityPackageWriteResult(exported, skipped);
        }
        catch
        {
            // Tries to remove the partial package before rethrowing. The journal, when given, is
            // where a leftover file is recorded.
            BestEffortDelete.File(temporaryFile, "exportPackage", journal);
            throw;
        }
    }

    // Walks the tree depth-first: every folder and every non-.meta file becomes an
    // item when its .meta carries a GUID not seen before; anything else counts as
    // skipped. Reparse points (symlinks, junctions) are not followed.
    private static void Collect(string projectPath, string directory, List<Item> items, ISet<string> seenGuids, ref int skipped)
    {
        // Folders come before files, and each folder is added before its contents, so a parent
        // always precedes its children. A reparse point is neither added, walked nor counted as
        // skipped.
        foreach (string folder in Directory.EnumerateDirectories(directory))
        {
            var folderInfo = new DirectoryInfo(folder);
            if ((folderInfo.Attributes & FileAttributes.ReparsePoint) != 0)
            {
                continue;
            }

            AddItem(projectPath, folder, assetFile: null, items, seenGuids, ref skipped);
            Collect(projectPath, folder, items, seenGuids, ref skipped);
        }

        foreach (string file in Directory.EnumerateFiles(directory))
        {
            // A .meta is never an item of its own; it travels as its owner's asset.meta. A .meta
            // whose owner is gone is dropped without counting as skipped.
            if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            AddItem(projectPath, file, file, items, seenGuids, ref skipped);
        }
    }

    private static void AddItem(string projectPath, string path, string? assetFile, List<Item> items, ISet<string> seenGuids, ref int skipped)
    {
        // Both files and folders take a sibling meta: "Assets/Hat.fbx" uses "Assets/Hat.fbx.meta"
        // and "Assets/Models" uses "Assets/Models.meta".
        string metaFile = path + ".meta";
        string? guid = TryReadGuid(metaFile);
        // A missing .meta, one without a guid line, or a repeated GUID all count as skipped. The
        // null check runs first, so null is never added to the set.
        if (guid != null && seenGuids.Add(guid))
        {
            items.Add(new Item(guid, EntryPath(projectPath, path), assetFile, metaFile));
        }
        else
        {
            skipped++;
        }
    }

    // Only the first 4 KB of the .meta is searched for the "guid:" line.
    private static string? TryReadGuid(string metaFile)
    {
        if (!File.Exists(metaFile))
        {
            return null;
        }

        using var reader = new StreamReader(metaFile, Encoding.UTF8);
        // Rent can return a larger array, so the span caps the read at exactly 4096 chars. A guid
        // line past that point is not found.
        char[] buffer = ArrayPool<char>.Shared.Rent(4096);
        try
        {
            var span = buffer.AsSpan(0, 4096);
            // ReadBlock keeps reading until the span is full or the stream ends. An empty .meta
            // gives count 0, an empty string and no match.
            int count = reader.ReadBlock(span);
            Match match = GuidLine().Match(new string(span[..count]));
            return match.Success ? match.Groups[1].Value : null;
        }
        finally
        {
            // Returned in finally so an I/O or decoding error does not leak the pooled buffer.
            ArrayPool<char>.Shared.Return(buffer);
        }
    }

    private static void WriteText(TarWriter tar, string entryName, string content)
    {
        // The pathname entry is the UTF-8 path with no trailing newline.
        using var data = new MemoryStream(Encoding.UTF8.GetBytes(content));
        // Ustar allows entry names of up to 100 chars. These names fit: 32 hex plus "/asset.meta"
        // is 43 chars.
        tar.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, entryName) { DataStream = data });
    }

    private static void WriteFile(TarWriter tar, string entryName, string sourceFile)
    {
        // ReadWrite and Delete sharing lets files held open by another process still be read.
        using var data = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        tar.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, entryName) { DataStream = data });
    }

    /// <summary>
    /// Relative to the project root, so paths start with "Assets/". Separators become "/" on every
    /// platform: "Assets\Models\Hat.fbx" becomes "Assets/Models/Hat.fbx".
    /// </summary>
    private static string EntryPath(string projectPath, string path) =>
        Path.GetRelativePath(projectPath, path).Replace('\\', '/');

    // One project file or folder to carry across: <guid>/pathname names it for Unity,
    // and a null AssetFile marks a directory, which carries no `asset` entry.
    private sealed record Item(string Guid, string ProjectRelativePath, string? AssetFile, string MetaFile);
}
