using System.Formats.Tar;
using System.IO.Compression;
using System.Text;
using TELNELIN.Core.Import;

namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// What becomes of one package entry when it is laid into a project:
/// new, already in the project under the same GUID, held elsewhere under the
/// same GUID, a genuine collision, or undecidable.
/// </summary>
public enum ImportEntryVerdict
{
    /// <summary>Nothing is at this path yet; writing it is safe.</summary>
    Write,

    /// <summary>
    /// The project already holds this entry's GUID, but at another path.
    /// </summary>
    Moved,

    /// <summary>Exists at this path under a different GUID — writing it would over-write someone else's work.</summary>
    Occupied,

    /// <summary>
    /// The project already holds this asset under the same GUID at this path.
    /// Reinstalling is safe: nothing of this project's is overwritten.
    /// </summary>
    Present,

    /// <summary>
    /// Neither verdict is provable: presence unknown (disk read failed), or an
    /// unreadable `.meta` over this path could hold any GUID. Distinct
    /// from <see cref="Occupied"/> so an installer failing on an I/O hiccup
    /// says so instead of declaring a collision, and distinct from
    /// <see cref="Write"/> so it can never reach the overwriting import.
    /// </summary>
    Unknown,
}

/// <summary>The verdict on one package entry.</summary>
public sealed record ImportGuardEntry(
    string AssetGuid,
    string ProjectPath,
    bool IsFolder,
    ImportEntryVerdict Verdict,
    string? Blocker = null);

/// <summary>
/// The whole of this project's verdict on a package: whether the package could be
/// read, the verdict on each entry, and the meta files the project's index could
/// not read.
/// </summary>
public sealed record ImportGuardPlan(
    bool Readable,
    IReadOnlyList<ImportGuardEntry> Entries,
    IReadOnlyList<string> Unreadable)
{
    /// <summary>
    /// Entries that will be written, tar order —
    /// <see cref="ImportEntryVerdict.Write"/> only.
    /// </summary>
    public IReadOnlyList<ImportGuardEntry> Writes =>
        [.. Entries.Where(e => e.Verdict == ImportEntryVerdict.Write)];

    /// <summary>True when the package was readable and every entry is new to the project.</summary>
    public bool WritesAll => Readable && Entries.All(e => e.Verdict == ImportEntryVerdict.Write);

    /// <summary>How many entries carry the given verdict.</summary>
    public int Count(ImportEntryVerdict verdict) => Entries.Count(e => e.Verdict == verdict);

    /// <summary>The entry landing at this project path (ordinal, case and separator insensitive), or null.</summary>
    public ImportGuardEntry? EntryAt(string projectPath) =>
        Entries.FirstOrDefault(e => string.Equals(Normalize(e.ProjectPath), Normalize(projectPath), StringComparison.OrdinalIgnoreCase));

    /// <summary>The verdict of the entry landing at this project path, or null.</summary>
    public ImportEntryVerdict? VerdictOf(string projectPath) => EntryAt(projectPath)?.Verdict;

    /// <summary>
    /// Trailing separators are dropped so that "a/b/" and "a\\b" match the same entry.
    /// </summary>
    static string Normalize(string path) => path.Replace('\\', '/').TrimEnd('/');
}

/// <summary>
/// Tells redundancy from genuine collision before a package is laid into a project.
///
/// A <c>.unitypackage</c> assigns each asset a GUID, holds the asset under
/// <c>uid/asset</c>, its <c>.meta</c> under <c>uid/asset.meta</c>, and records the
/// destination in <c>uid/pathname</c>. Each entry is classified by what the
/// project holds there:
/// * nothing — written;
/// * the same GUID at the same path — present;
/// * the same GUID at another path — moved;
/// * a different GUID at that path — a genuine collision;
/// * anything that cannot be read — unknown.
/// </summary>
public static class ImportGuard
{
    /// <summary>
    /// Reads the package's per-GUID records, `pathname` paths and `asset.meta`
    /// bytes, judges each entry against the project, and hands the plan to the installer.
    /// <c>index</c> is invoked only when some entry would be written, so a caller
    /// may build it once for several packages.
    /// </summary>
    public static ImportGuardPlan Measure(
        string projectPath, string packagePath, Func<ProjectMetaIndexView>? index = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        ArgumentException.ThrowIfNullOrEmpty(packagePath);
        // The default builds a fresh index per call; callers measuring several packages pass one
        // shared view instead.
        index ??= () => ProjectMetaIndexView.Build(projectPath);

        var raw = new List<(string Guid, string Path, bool IsFolder, byte[]? Meta)>();
        var readable = true;
        List<ImportGuardEntry> entries;
        ProjectMetaIndexView view;

        try
        {
            ReadEntries(packagePath, raw);
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException or FormatException)
        {
            // A corrupt package is fatal; the entries collected before the fault are still judged.
            readable = false;
        }

        entries = raw.Select(e => Judge(projectPath, e.Guid, e.Path, e.IsFolder, e.Meta)).ToList();

        // For an unreadable package, the moved check and the unreadable-meta check are skipped,
        // and WritesAll is false whatever the entries say.
        if (!readable)
            return new ImportGuardPlan(false, entries, Array.Empty<string>());
        // When nothing is to be written, the index is never built, which keeps a shared or costly
        // index call off plans that cannot change.
        if (!entries.Any(e => e.Verdict == ImportEntryVerdict.Write))
            return new ImportGuardPlan(true, entries, Array.Empty<string>());

        // Only entries still to be written are checked against the project's meta
        // index: the same GUID at another path marks the entry moved.
        view = index();
        for (var i = 0; i < entries.Count; i++)
        {
            var entry = entries[i];
            if (entry.Verdict != ImportEntryVerdict.Write) continue;
            var full = FullPath(projectPath, entry.ProjectPath);
            // A null path was already judged Unknown in Judge, so it never reaches here as Write;
            // this only guards the index calls.
            if (full is null) continue;

            // An unreadable meta over this path could hold the same GUID; leave the
            // verdict open rather than write.
            var overBound = view.Index.UnreadableOver(full);
            if (overBound is not null)
            {
                entries[i] = entry with { Verdict = ImportEntryVerdict.Unknown, Blocker = overBound };
                continue;
            }

            var at = view.Index.PathsOf(entry.AssetGuid)
                .FirstOrDefault(p => !string.Equals(p, full + ".meta", StringComparison.OrdinalIgnoreCase));
            if (at is not null)
                entries[i] = entry with { Verdict = ImportEntryVerdict.Moved, Blocker = at };
        }

        return new ImportGuardPlan(true, entries, view.Index.Unreadable);
    }

    static ImportGuardEntry Judge(string projectPath, string guid, string path, bool isFolder, byte[]? packageMeta)
    {
        var entry = new ImportGuardEntry(guid, path, isFolder, ImportEntryVerdict.Write);
        var full = FullPath(projectPath, path);
        if (full is null) return entry with { Verdict = ImportEntryVerdict.Unknown, Blocker = path };

        // Something already there at this path: identity is the `.meta`'s GUID; an
        // unreadable GUID leaves the verdict unknown.
        switch (DiskState(full))
        {
            case Disk.Missing: break;
            case Disk.Unknown: return entry with { Verdict = ImportEntryVerdict.Unknown, Blocker = full };
            default:

                // A folder already there is taken as present
                return isFolder ? entry with { Verdict = ImportEntryVerdict.Present }
                    : !ProjectMetaIndex.TryReadGuid(full + ".meta", out var onDisk)
                        ? entry with { Verdict = ImportEntryVerdict.Unknown, Blocker = full + ".meta" }
                    : string.Equals(onDisk, guid, StringComparison.OrdinalIgnoreCase)
                        ? entry with { Verdict = ImportEntryVerdict.Present }
                        : entry with { Verdict = ImportEntryVerdict.Occupied, Blocker = full };
        }

        var metaPath = full + ".meta";

        switch (DiskState(metaPath))
        {
            case Disk.Missing: return entry;
            case Disk.Unknown: return entry with { Verdict = ImportEntryVerdict.Unknown, Blocker = metaPath };
        }

        // Only a leftover meta is there: its bytes must match the package's own.
        try
        {
            var diskMeta = File.ReadAllBytes(metaPath);
            // A leftover meta counts as present only when its bytes match the package's meta
            // exactly; a package with no meta for this GUID always gives Occupied.
            return packageMeta is not null && diskMeta.AsSpan().SequenceEqual(packageMeta)
                ? entry with { Verdict = ImportEntryVerdict.Present }
                : entry with { Verdict = ImportEntryVerdict.Occupied, Blocker = metaPath };
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return entry with { Verdict = ImportEntryVerdict.Unknown, Blocker = metaPath };
        }
    }

    /// <summary>
    /// Streams the tarball in one pass: each <c>asset</c> entry
    /// adds its GUID; each <c>asset.meta</c> its bytes; each <c>pathname</c> a record —
    /// assembled at the very end, since tar need not order them. A pathname
    /// without an asset entry is a folder.
    /// </summary>
    static void ReadEntries(string packagePath, List<(string Guid, string Path, bool IsFolder, byte[]? Meta)> entries)
    {
        var guids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var metas = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        var paths = new List<(string Guid, string Path)>();
        try
        {
            using var file = File.OpenRead(packagePath);
            using var gzip = new GZipStream(file, CompressionMode.Decompress);
            using var tar = new TarReader(gzip, leaveOpen: false);
            TarEntry? entry;
            // copyData is false, so each DataStream reads straight from the gzip stream and is
            // only valid until the next GetNextEntry; meta bytes and pathname text must be taken
            // inside this iteration, never kept for later.
            while ((entry = tar.GetNextEntry(copyData: false)) is not null)
            {
                // Only regular files carry asset, meta and pathname data; directory and link
                // entries are skipped.
                if (entry.EntryType is not (TarEntryType.V7RegularFile or TarEntryType.RegularFile)) continue;
                // Names that do not split into a GUID and a part are ignored rather than failing
                // the scan.
                if (!UnityPackageStripper.TrySplit(entry.Name, out var guid, out var part)) continue;
                if (entry.DataStream is not { } data) continue;
                switch (part)
                {
                    case "asset":
                        guids.Add(guid);
                        break;
                    case "asset.meta":
                        // Later meta entries for the same GUID replace earlier ones.
                        using (var buffer = new MemoryStream()) { data.CopyTo(buffer); metas[guid] = buffer.ToArray(); }
                        break;
                    case "pathname":
                        using (var reader = new StreamReader(data, Encoding.UTF8, leaveOpen: true))
                        {
                            // Only the first line of pathname is the destination; a blank or empty
                            // record adds no entry, so that GUID is dropped from the plan.
                            var line = (reader.ReadLine() ?? string.Empty).Trim();
                            if (line.Length > 0) paths.Add((guid, line));
                        }
                        break;
                }
            }

            return;
        }
        finally
        {
            // A torn tail keeps the entries collected before it — emitted
            // once, after the scan, whatever ended it
            foreach (var (guid, path) in paths)
                entries.Add((guid, path, !guids.Contains(guid), metas.GetValueOrDefault(guid)));
        }
    }

    enum Disk
    {
        Present,
        Missing,
        Unknown,
    }

    static Disk DiskState(string full)
    {
        try
        {
            // Any readable attributes mean something exists, whether a file or a directory.
            File.GetAttributes(full);
            return Disk.Present;
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            return Disk.Missing;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            // Access or path errors leave presence undecidable, so the entry cannot be written
            // safely.
            return Disk.Unknown;
        }
    }

    // The full path of a package path inside the project, or null when it is
    // invalid or escapes the project.
    internal static string? FullPath(string projectPath, string path)
    {
        // Invalid characters give null here instead of an exception, and Judge turns that null
        // into Unknown with the raw path as blocker.
        if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0) return null;
        try
        {
            var trimmed = Path.TrimEndingDirectorySeparator(Path.GetFullPath(projectPath));
            var root = trimmed + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(Path.Combine(projectPath, path.Replace('/', Path.DirectorySeparatorChar)));
            // The trailing separator on root keeps a sibling such as "ProjectX" from passing as
            // inside "Project", and rejects a path that resolves to the root itself. Example: root
            // "/p/Proj/" with "../Proj2/a" gives "/p/Proj2/a", which does not start with the root,
            // so the result is null.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? full : null;
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return null;
        }
    }
}

/// <summary>
/// An index of a project's meta files, built once and shareable across the
/// measurements of several packages.
/// </summary>
public sealed class ProjectMetaIndexView
{
    ProjectMetaIndexView(ProjectMetaIndex index) => Index = index;

    internal ProjectMetaIndex Index { get; }

    public static ProjectMetaIndexView Build(string projectPath) =>
        new(ProjectMetaIndex.Build(projectPath, skip: null));
}
