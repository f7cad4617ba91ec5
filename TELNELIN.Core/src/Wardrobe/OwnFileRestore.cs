using System.Formats.Tar;
using System.IO.Compression;
using System.Text.RegularExpressions;
using TELNELIN.Core.Import;

namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// Brings a reinstalled wardrobe item back where it was: the files its own .unitypackage
/// gave the project once, when it came in.
///
/// A purge keeps the package -- its record says "still downloaded, just not extracted" --
/// but the project records nothing about what the item put there. What went is what its
/// package still says, and what it says is whose. So the package is the guarantee, the
/// way <see cref="LatestContentPurge"/>'s refetch is. And like every other thing it writes
/// into a project it does so only when it may:
///
///  - Only a project's own files come back. We never owned the rest of the project, so what
///    the package holds but the project has begun to own differently is left untouched.
///  - It is nondestructive. An entry already on disk is never replaced, not even if it is the
///    same where it is from -- the journal that lets a Reinstall be undone counts what it put
///    there, and a file it inherited is not one of those.
///  - Nothing outside the project's own full path is ever written, whatever a package claims.
///  - Asset records never, standalone records only, and only where their file came in.
///
/// All of this is reading. The resource store is never touched.
/// </summary>
public static partial class OwnFileRestore
{
    // What the item's own files reference, followed through its own package. The limit is
    // for files even a prefab's files never reach.
    private const int MaxPackagePasses = 8;

    public static OwnFileRestorePlan Plan(string projectPath, string packagePath, string prefabPath)
    {
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        ArgumentException.ThrowIfNullOrEmpty(packagePath);
        // An empty prefab path is allowed through. It then matches no package entry and yields
        // NotOwnPackage.
        ArgumentNullException.ThrowIfNull(prefabPath);

        try
        {
            return PlanCore(projectPath, packagePath, prefabPath);
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException
            or UnauthorizedAccessException or FormatException)
        {
            // Any read or parse failure anywhere in planning becomes one outcome that carries no
            // entries.
            return new(OwnFileRestoreOutcome.PackageUnreadable, [], 0, 0);
        }
    }

    private static OwnFileRestorePlan PlanCore(
        string projectPath, string packagePath, string prefabPath)
    {
        Dictionary<string, PackageEntry> entries = ReadEntries(packagePath);

        // What the item is called where it is from, keyed by that path.
        Dictionary<string, string> byPath = new(StringComparer.OrdinalIgnoreCase);
        foreach (var (guid, entry) in entries)
            byPath.TryAdd(Normalize(entry.Path), guid);

        // Its own record is what says it is this one. A package whose prefab the project
        // does not hold the record of is somebody else's, or ours already come back -- and
        // restoring over what is there would be the wrong thing to restore with.
        if (!byPath.TryGetValue(Normalize(prefabPath), out var prefabGuid))
            return new(OwnFileRestoreOutcome.NotOwnPackage, [], 0, 0);

        Disk prefabOnDisk = DiskState(projectPath, prefabPath);
        // A prefab path that cannot be resolved, or a prefab on disk whose meta GUID differs from
        // the package's, means the package is not this item's.
        if (prefabOnDisk == Disk.Unknown ||
            (prefabOnDisk == Disk.Present &&
             !string.Equals(
                 ProjectMetaIndex.ReadGuid(FullPath(projectPath, prefabPath) + ".meta"),
                 prefabGuid,
                 StringComparison.OrdinalIgnoreCase)))
            return new(OwnFileRestoreOutcome.NotOwnPackage, [], 0, 0);

        // An asset's own .meta sits under the same GUID in every package it came from, so a
        // package read here may hold one of a different version of an asset -- and what
        // restoring has brought back should stay that way, not be made over as it passes.
        Dictionary<string, byte[]> packageMetas = new(StringComparer.OrdinalIgnoreCase);
        List<string> restore = Walk(projectPath, packagePath, entries, prefabGuid,
            packageMetas, out HashSet<string> reached);
        if (restore.Count == 0)
            return new(OwnFileRestoreOutcome.NothingMissing, [], 0, 0);

        List<OwnFileEntry> entriesToWrite = restore
            .Select(g => new OwnFileEntry(g, entries[g].Path, entries[g].IsFolder))
            .ToList();

        // Folders are worked out only after the file list is final, because they are derived from
        // its paths.
        List<OwnFileEntry> folders = MissingFolders(projectPath, entriesToWrite,
            byPath, entries);
        if (folders.Count > 0)
        {
            // A file's own .meta is not among the folder's children, so it is read: what it
            // points at is reached too, and one may itself name a folder's .meta.
            ReadPackageMembers(packagePath,
                new HashSet<string>(folders.Select(f => f.AssetGuid), StringComparer.OrdinalIgnoreCase),
                packageMetas, found: null);
            entriesToWrite.AddRange(folders);
        }

        int onDisk = 0, wouldOverwrite = 0;
        foreach (OwnFileEntry entry in entriesToWrite)
        {
            Meta meta = MetaOnDisk(projectPath, entry, packageMetas);

            switch (meta)
            {
                case Meta.Absent: break;
                // Identical metas already in place are reported through onDisk but do not block
                // the restore. Any Different blocks it.
                case Meta.Same: onDisk++; break;
                case Meta.Different: wouldOverwrite++; break;
            }
        }

        // What the project already has a record of under one of these GUIDs is not up to us
        // either. It can be unreadable -- and a real corpus carried page control files whose
        // .meta read as neither an asset nor a valid file -- so its GUID never reached the
        // index above and the project looks free to take it, then has its GUID restored under
        // another path. Read again at disk level, not only from the files that came back: the
        // whole point of this guard is that nothing can account for them.
        wouldOverwrite += GuidsElsewhere(projectPath, entriesToWrite);

        // An overwrite conflict returns no entries at all, so nothing is restored in part.
        return wouldOverwrite == 0
            ? new(OwnFileRestoreOutcome.Restore, entriesToWrite, onDisk, 0)
            : new(OwnFileRestoreOutcome.WouldOverwrite, [], onDisk, wouldOverwrite);
    }

    /// <summary>
    /// The prefab's own files, what its files reference, and so on -- restricted to what the
    /// package holds, and to what the project lost: an entry the project still has, on disk
    /// or in its record, is left as it stands.
    ///
    /// Standalone records are not followed. The package holds every standalone record of the
    /// project, whoever the version is from, and one no file refers to is not part of the
    /// item -- which is what keeps this from being the whole catalogue put back.
    /// </summary>
    private static List<string> Walk(string projectPath, string packagePath,
        Dictionary<string, PackageEntry> entries, string prefabGuid,
        Dictionary<string, byte[]> packageMetas, out HashSet<string> reached)
    {
        HashSet<string> visited = new(StringComparer.OrdinalIgnoreCase) { prefabGuid };
        Queue<string> queue = new([prefabGuid]);
        List<string> missing = [];
        HashSet<string> stillMissing = new(StringComparer.OrdinalIgnoreCase);
        int pass = 0;

        for (;;)
        {
            while (queue.TryDequeue(out string? guid))
            {
                string path = entries[guid].Path;

                switch (DiskState(projectPath, path))
                {
                    case Disk.Present:
                        // Its own file is there, so what it references is part of how the
                        // project is, not something that went and came back.
                        Follow(ReadDiskReferences(projectPath, path, guid), entries, visited, queue);
                        break;

                    // Add returns false for a GUID already recorded, so no entry lands in the
                    // restore list twice. An Unknown state falls through both cases and the entry
                    // is dropped without being followed.
                    case Disk.Missing when stillMissing.Add(guid):
                        missing.Add(guid);
                        break;
                }
                // An unreadable record is left out entirely: path bits one cannot be sure
                // about are not where to write.
            }

            // The walk ends when a pass turns up no newly missing entries, or after
            // MaxPackagePasses reads of the package. Anything still unvisited at that point is not
            // restored.
            if (stillMissing.Count == 0 || pass >= MaxPackagePasses)
            {
                // Reach relies on this set: it holds every GUID visited, present ones as well as
                // missing ones.
                reached = visited;
                return missing;
            }

            // Every reference here is itself a member of the package, and its own file a
            // string away if something it referenced was out of it -- which earlier packages
            // sometimes are. Read once for all of them.
            HashSet<string> found = new(StringComparer.OrdinalIgnoreCase);
            // One full read of the package per pass, covering every entry that went missing in it.
            // Their assets and metas are the only source of further references, since their files
            // are not on disk to read.
            ReadPackageMembers(packagePath, stillMissing, packageMetas, found);
            stillMissing.Clear();
            // References found this pass join the queue only if the package holds them and they
            // were never visited, so each GUID is examined at most once across all passes.
            Follow(found, entries, visited, queue);
            pass++;
        }
    }

    /// <summary>
    /// What the item's own files -- and so the item -- put where it is from, or null when the
    /// package is not readable at all.
    ///
    /// A purge is what makes this matter: it deletes the extraction but keeps the package, and
    /// deleting the item is deleting what this says, not what the record of the extraction
    /// says. A project that was only ever registered -- never imported -- has no record here
    /// to go by, so this is read from what is on disk instead: what is there still belongs to
    /// the item, which is authoritative for that project, and this is what keeps a later
    /// delete from taking it with the package.
    /// </summary>
    public static IReadOnlySet<string>? Reach(
        string projectPath, string packagePath, string prefabPath)
    {
        try
        {
            Dictionary<string, PackageEntry> entries = ReadEntries(packagePath);

            // The prefab is looked up by normalized path. With no match, the package says nothing
            // about this item and null is returned.
            var asset = entries.FirstOrDefault(
                e => string.Equals(Normalize(e.Value.Path), Normalize(prefabPath),
                    StringComparison.OrdinalIgnoreCase));
            if (asset.Key is null)
                return null;

            // A throwaway meta dictionary is passed because only the reached set is used here.
            Walk(projectPath, packagePath, entries, asset.Key,
                new(StringComparer.OrdinalIgnoreCase), out HashSet<string> reached);
            return reached;
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException
            or UnauthorizedAccessException or FormatException)
        {
            return null;
        }
    }

    /// <summary>
    /// Pathname entries by GUID, with whether the entry ships an .asset.
    ///
    /// Unity itself judges by that: a folder has a pathname and nothing else.
    /// <see cref="UnityPackageStripper"/> names what is wrong with a package, and why --
    /// this is only here to know where a file belongs, not to strip one.
    /// </summary>
    private static Dictionary<string, PackageEntry> ReadEntries(string packagePath)
    {
        Dictionary<string, string> paths = new(StringComparer.OrdinalIgnoreCase);
        HashSet<string> withAsset = new(StringComparer.OrdinalIgnoreCase);

        using FileStream file = File.OpenRead(packagePath);
        using GZipStream gzip = new(file, CompressionMode.Decompress);
        using TarReader tar = new(gzip, leaveOpen: false);

        while (tar.GetNextEntry() is { } entry)
        {
            // Only regular-file tar entries whose names split into a GUID and a member are
            // considered. Directories, links and other names are skipped.
            if ((entry.EntryType is TarEntryType.V7RegularFile or TarEntryType.RegularFile) &&
                UnityPackageStripper.TrySplit(entry.Name, out string guid, out string member))
            {
                if (entry.DataStream is not null)
                {
                    if (member == "asset")
                        withAsset.Add(guid);
                    else if (member == "pathname")
                    {
                        using StreamReader reader = new(entry.DataStream, leaveOpen: true);
                        // Only the first line of a pathname member counts, trimmed. An empty one
                        // leaves the GUID with no entry.
                        string value = (reader.ReadLine() ?? string.Empty).Trim();
                        if (value.Length > 0)
                            paths[guid] = value;
                    }
                }
            }
        }

        // An entry with a pathname but no asset member is a folder. A GUID with an asset but no
        // pathname is dropped.
        return paths.ToDictionary(
            p => p.Key,
            p => new PackageEntry(p.Value, IsFolder: !withAsset.Contains(p.Key)),
            StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Every asset and meta the package holds whose GUID is in <paramref name="guids"/>, with
    /// the GUIDs each holds being returned -- and, when <paramref name="found"/> is given,
    /// what it references into it. A GUID the package does not hold has nothing to return and
    /// nothing to follow. Metas are kept, so what the project's GUIDs end up being is what
    /// the package says they are.
    /// </summary>
    private static void ReadPackageMembers(string packagePath, HashSet<string> guids,
        Dictionary<string, byte[]> metas, HashSet<string>? found)
    {
        using FileStream file = File.OpenRead(packagePath);
        using GZipStream gzip = new(file, CompressionMode.Decompress);
        using TarReader tar = new(gzip, leaveOpen: false);

        while (tar.GetNextEntry() is { } entry)
        {
            if ((entry.EntryType is not (TarEntryType.V7RegularFile or TarEntryType.RegularFile)) ||
                !UnityPackageStripper.TrySplit(entry.Name, out string guid, out string member))
                continue;

            if (entry.DataStream is not { } data)
                continue;

            // Only what we do not yet have: otherwise a prefab pulled in for its own meta
            // would have its documents read as well, which is the whole package again.
            if (!guids.Contains(guid))
                continue;

            if (member == "asset.meta")
            {
                using MemoryStream memory = new();
                data.CopyTo(memory);
                byte[] bytes = memory.ToArray();
                // The meta bytes are stored whether or not references are wanted, because
                // MetaOnDisk compares against them later.
                metas[guid] = bytes;

                if (found is not null)
                {
                    // A .meta is text in every format Unity writes (and when it is not, every
                    // line of it is read, which over-collects rather than misses: what is not
                    // a member of the package is never brought out).
                    using StreamReader reader = new(new MemoryStream(bytes), System.Text.Encoding.UTF8);
                    CollectReferences(reader, guid, found);
                }
            }
            else if (member == "asset" && found is not null && IsYaml(data))
            {
                using StreamReader reader = new(data, System.Text.Encoding.UTF8, detectEncodingFromByteOrderMarks: true, bufferSize: -1, leaveOpen: true);
                CollectReferences(reader, guid, found);
            }
        }
    }

    /// <summary>
    /// What the project's own .meta files and YAML assets already hold, collected from both
    /// formats -- so that it is the project's own world, rather than the package's memory of
    /// which index a folder went to last.
    /// </summary>
    private static HashSet<string> ReadDiskReferences(string projectPath, string path, string ownGuid)
    {
        HashSet<string> found = new(StringComparer.OrdinalIgnoreCase);
        string? full = FullPath(projectPath, path);
        if (full is null)
            return found;

        foreach (string candidate in new[] { full, full + ".meta" })
        {
            try
            {
                if (!File.Exists(candidate))
                    continue;

                using FileStream stream = File.OpenRead(candidate);
                // A meta is always scanned. Another file is scanned only when it starts with
                // "%YAML".
                if (!candidate.EndsWith(".meta", StringComparison.OrdinalIgnoreCase) && !IsYaml(stream))
                    continue;

                using StreamReader reader = new(stream);
                CollectReferences(reader, ownGuid, found);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // An unreadable file references nothing we can see; the ones it pointed at
                // are simply not followed.
            }
        }

        return found;
    }

    private static void Follow(IEnumerable<string> references,
        Dictionary<string, PackageEntry> entries, HashSet<string> visited, Queue<string> queue)
    {
        foreach (string guid in references)
            if (entries.ContainsKey(guid) && visited.Add(guid))
                queue.Enqueue(guid);
    }

    private static void CollectReferences(TextReader text, string ownGuid, HashSet<string> found)
    {
        for (string? line = text.ReadLine(); line is not null; line = text.ReadLine())
            foreach (Match match in GuidReference().Matches(line))
            {
                string guid = match.Groups[1].Value;
                // A file's own GUID appears in its own meta, and excluding it stops the file from
                // referencing itself.
                if (!guid.Equals(ownGuid, StringComparison.OrdinalIgnoreCase))
                    found.Add(guid);
            }
    }

    private static bool IsYaml(Stream data)
    {
        Span<byte> head = stackalloc byte[5];
        // A stream shorter than five bytes is not YAML. No exception is thrown at end of stream.
        return data.ReadAtLeast(head, head.Length, throwOnEndOfStream: false) == head.Length &&
               head.SequenceEqual("%YAML"u8);
    }

    /// <summary>
    /// Every folder the restore needs that the project holds no record of, walked up from each
    /// entry until a folder that is on disk. Each one's own .meta is what this is allowed to
    /// bring back -- without one the child would be put away under a folder the project has
    /// never heard of.
    /// </summary>
    private static List<OwnFileEntry> MissingFolders(string projectPath,
        List<OwnFileEntry> restore, Dictionary<string, string> byPath,
        Dictionary<string, PackageEntry> entries)
    {
        HashSet<string> covered = new(
            restore.Select(e => e.AssetGuid), StringComparer.OrdinalIgnoreCase);
        List<OwnFileEntry> folders = [];

        // ToList iterates over a snapshot of the list, separate from the folders being collected.
        foreach (OwnFileEntry entry in restore.ToList())
        {
            string path = Normalize(entry.ProjectPath);
            int slash = path.LastIndexOf('/');

            // The loop climbs one folder at a time. For "Assets/A/b.png" it checks "Assets/A" and
            // then "Assets". It stops at the first folder not known to be missing, or once no
            // slash is left.
            while (slash > 0)
            {
                path = path[..slash];

                if (DiskState(projectPath, path) != Disk.Missing)
                    break;

                // Only a path the package records as a folder is added, and covered keeps a folder
                // shared by several files from being added twice.
                if (byPath.TryGetValue(path, out string? guid) && entries[guid].IsFolder &&
                    covered.Add(guid))
                {
                    folders.Add(new(guid, entries[guid].Path, IsFolder: true));
                }

                slash = path.LastIndexOf('/');
            }
        }

        return folders;
    }

    private static Meta MetaOnDisk(string projectPath, OwnFileEntry entry,
        Dictionary<string, byte[]> packageMetas)
    {
        string metaPath = entry.ProjectPath + ".meta";

        switch (DiskState(projectPath, metaPath))
        {
            case Disk.Missing:
                return Meta.Absent;

            // An undeterminable meta path counts against the restore, the same as a conflicting
            // one.
            case Disk.Unknown:
                // Not certain it is ours, so not proven ours -- whatever is there, somebody
                // else may also bring one back legitimately.
                return Meta.Different;

            default:
                try
                {
                    // Same requires the package's own meta bytes and an exact byte match. With no
                    // meta read for the GUID, the entry counts as Different.
                    bool same = packageMetas.TryGetValue(entry.AssetGuid, out byte[]? meta) &&
                                File.ReadAllBytes(FullPath(projectPath, metaPath)!).AsSpan()
                                    .SequenceEqual(meta);
                    return same ? Meta.Same : Meta.Different;
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    return Meta.Different;
                }
        }
    }

    /// <summary>
    /// What any of the files to come back would bring into the project -- under its GUID and
    /// with its pathname -- that the project already holds a record of, readably or not.
    /// What it is doing is collision-proofing the undo journal, not accounting for the
    /// files -- and what the project already has a record of under one of these GUIDs is
    /// somebody else's, however well it read.
    /// </summary>
    private static int GuidsElsewhere(string projectPath, List<OwnFileEntry> restore)
    {
        // Only the metas the restore would create are passed as candidates, for checking
        // unreadable records over those exact paths.
        HashSet<string> candidates = new(
            restore.Select(e => FullPath(projectPath, e.ProjectPath + ".meta"))
                .OfType<string>(),
            StringComparer.OrdinalIgnoreCase);

        ProjectMetaIndex index = ProjectMetaIndex.Build(projectPath, candidates);

        // An unreadable record over a file's path counts, and so does every path the project
        // already holds under one of these GUIDs.
        return restore.Count(e => FullPath(projectPath, e.ProjectPath) is { } full &&
                                  index.UnreadableOver(full) is not null) +
               restore.Sum(e => index.PathsOf(e.AssetGuid).Count);
    }

    /// <summary>
    /// Whether the path is on disk, known to be absent, or not something that can be told --
    /// outside the project, unreadable, or not a valid path.
    /// </summary>
    private static Disk DiskState(string projectPath, string path)
    {
        string? full = FullPath(projectPath, path);
        if (full is null)
            return Disk.Unknown;

        try
        {
            // GetAttributes succeeds for files and directories alike, so folders are found present
            // too.
            File.GetAttributes(full);
            return Disk.Present;
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            // Only a not-found error proves the path is absent. Every other failure is Unknown,
            // and Unknown is never written to.
            return Disk.Missing;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
            or ArgumentException or NotSupportedException)
        {
            return Disk.Unknown;
        }
    }

    /// <summary>
    /// The path as the host holds it, or null when it is not somewhere a restore would ever
    /// write: absolute, rooted, or able to climb out of the project.
    /// </summary>
    private static string? FullPath(string projectPath, string path)
    {
        // Invalid characters make the path unusable, so it is treated as unknowable instead of
        // throwing later.
        if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            return null;

        try
        {
            // The separator is appended so that a sibling such as "C:\Proj2" does not pass as
            // being inside "C:\Proj".
            string root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(projectPath))
                          + Path.DirectorySeparatorChar;
            // Path.Combine returns the second path as is when it is rooted, and GetFullPath
            // resolves "..". With a project at "C:\Proj", "../x" becomes "C:\x", which fails the
            // prefix test and yields null.
            string full = Path.GetFullPath(Path.Combine(
                projectPath, path.Replace('/', Path.DirectorySeparatorChar)));

            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? full : null;
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException
            or PathTooLongException)
        {
            return null;
        }
    }

    /// <summary>
    /// Forward slashes, no trailing slash: the form byPath keys and folder walking both rely on.
    /// </summary>
    private static string Normalize(string path) =>
        path.Replace('\\', '/').TrimEnd('/');

    private enum Disk
    {
        Present,
        Missing,
        Unknown,
    }

    private enum Meta
    {
        Absent,
        Same,
        Different,
    }

    private sealed record PackageEntry(string Path, bool IsFolder);

    /// <summary>
    /// A file's YAML is everything Unity's own references appear in, as
    /// {fileID: N, guid: X, type: T}. Written the way Unity writes them; anything else in
    /// that shape names a guid and is followed too, which can only make the set larger --
    /// and larger is the side this refuses on.
    /// </summary>
    [GeneratedRegex(@"guid: ([0-9a-fA-F]{32})", RegexOptions.CultureInvariant)]
    private static partial Regex GuidReference();
}
