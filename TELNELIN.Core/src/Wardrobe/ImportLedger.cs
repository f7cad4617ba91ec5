using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using TELNELIN.Core.Setup;

namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// What one import package put into the project. It is recorded per package at the moment of the
/// import rather than guessed at afterwards.
/// </summary>
/// <param name="PackagePath">The *.unitypackage* exactly as the user gave it. It names this record and is
/// how <see cref="IWardrobeService.ReplayAsync"/> finds the file again, so it is stored verbatim.</param>
/// <param name="AssetId">The asset the package was imported for. It is unset for a package that was not
/// imported for one.</param>
/// <param name="Created">Every path the import added, both files and folders.</param>
/// <param name="Entries">All the archive paths the package contained, whether new or already present.</param>
/// <param name="EntriesUnknown">The ledger could not list what the package contained.</param>
public sealed record ImportLedgerRecord(
    string PackagePath,
    Guid? AssetId,
    IReadOnlyList<string> Created,
    IReadOnlyList<string> Entries,
    bool EntriesUnknown = false);

/// <summary>
/// The automatic import ledger, one JSON file per package under <c>Library/TELNELIN/imports/</c>. It records
/// what each package import added to the project, so that a later removal can take exactly those files
/// and nothing that another package still needs.
/// </summary>
public static class ImportLedger
{
    /// <summary>
    /// Compact output; one record per file needs no indentation.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = false };

    /// <summary>
    /// The folder that holds this project's automatic import records, one JSON file each, named by the package
    /// path it records (see <see cref="Record" />).
    /// </summary>
    public static string DirectoryFor(string projectPath) => Path.Combine(projectPath, "Library", "TELNELIN", "imports");

    /// <summary>
    /// The file that says the ledger could not be written in full. While it exists, <see cref="Read" />
    /// answers "no record".
    /// </summary>
    private static string UnknownMark(string projectPath) => Path.Combine(DirectoryFor(projectPath), "unknown");

    /// <summary>
    /// Records one import's outcome. A second import of the same package adds to its earlier record.
    /// </summary>
    /// <param name="projectPath">The project the import went into. The ledger lives under this project.</param>
    /// <param name="packagePath">Exactly what the user gave. It is also how the file is found again.</param>
    /// <param name="assetId">The asset the package was imported for, if any. When it is unset, the earlier
    /// record's asset is kept.</param>
    /// <param name="created">The paths this import added.</param>
    /// <param name="entries">This archive's own entries. An empty list is recorded as an unknown listing.</param>
    public static void Record(
        string projectPath,
        string packagePath,
        Guid? assetId,
        IReadOnlyList<string> created,
        IReadOnlyList<string> entries)
    {
        // These checks sit outside the try, so a bad argument reaches the caller instead of being
        // turned into an unknown ledger by the catch below.
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        ArgumentException.ThrowIfNullOrEmpty(packagePath);
        ArgumentNullException.ThrowIfNull(created);
        ArgumentNullException.ThrowIfNull(entries);
        try
        {
            var file = FileFor(projectPath, packagePath);
            ImportLedgerRecord? earlier = null;
            // If an earlier record exists but will not parse, the ledger is marked unknown rather
            // than overwritten. Overwriting would silently drop that record's Created paths, and a
            // later removal would then leave them behind.
            if (File.Exists(file))
            {
                earlier = ReadFile(file);
                if (earlier is null) { MarkUnknown(projectPath); return; }
            }
            // An unset asset id keeps the earlier one. EntriesUnknown is sticky: once any import
            // of this package had no listing, the record stays unknown.
            var record = new ImportLedgerRecord(
                packagePath,
                assetId ?? earlier?.AssetId,
                Union(earlier?.Created, created),
                Union(earlier?.Entries, entries),
                earlier?.EntriesUnknown == true || entries.Count == 0);
            Write(file, record);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or JsonException or ArgumentException or NotSupportedException)
        {
            // Any failure makes the whole ledger untrustworthy. From then on Read returns null, so
            // no removal is planned from a partial ledger.
            MarkUnknown(projectPath);
        }
    }

    private static void MarkUnknown(string projectPath)
    {
        try
        {
            Directory.CreateDirectory(DirectoryFor(projectPath));
            File.WriteAllText(UnknownMark(projectPath), string.Empty);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            // Best effort only: if even the marker cannot be written, there is nothing more to do.
        }
    }

    /// <summary>
    /// Every record this project's folder holds. The result is <c>null</c> if the folder cannot be read
    /// <b>in full</b>: a file that exists but will not parse, a folder that exists but cannot be listed, or
    /// a ledger marked as unknown. Records are sorted by file name, so the order is deterministic.
    /// </summary>
    public static IReadOnlyList<ImportLedgerRecord>? Read(string projectPath)
    {
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        try
        {
            var folder = DirectoryFor(projectPath);
            // A project that never recorded an import has no folder, and that reads as "no
            // records" rather than unknown. The marker lives inside the folder, so it is only
            // checked here.
            if (!Directory.Exists(folder)) { return Array.Empty<ImportLedgerRecord>(); }
            if (File.Exists(UnknownMark(projectPath))) { return null; }
            var records = new List<ImportLedgerRecord>();
            // Sorting case-insensitively gives the same order on every file system.
            foreach (var file in Directory.EnumerateFiles(folder, "*.json").Order(StringComparer.OrdinalIgnoreCase))
            {
                var record = ReadFile(file);
                // One unreadable record makes the whole answer null. A partial list could let
                // OwnFiles claim a file that the missing record also needs.
                if (record is null) { return null; }
                records.Add(record);
            }
            return records;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Removes the paths in <paramref name="removed" /> from every record's <c>Created</c> list. A record's
    /// <c>Entries</c> are never touched.
    /// </summary>
    public static void Forget(string projectPath, IReadOnlyList<string> removed)
    {
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        ArgumentNullException.ThrowIfNull(removed);
        // Nothing to forget, so the folder is not touched.
        if (removed.Count == 0) { return; }
        var gone = removed.ToHashSet(StringComparer.OrdinalIgnoreCase);
        try
        {
            var folder = DirectoryFor(projectPath);
            if (!Directory.Exists(folder)) { return; }
            foreach (var file in Directory.EnumerateFiles(folder, "*.json"))
            {
                var record = ReadFile(file);
                // Unreadable records are skipped here rather than marked unknown. Only records
                // that actually lose a path are rewritten.
                if (record is null || !record.Created.Any(gone.Contains)) { continue; }
                Write(file, record with { Created = [.. record.Created.Where(created => !gone.Contains(created))] });
            }
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or JsonException)
        {
            // Forgetting is tidiness: a record left unforgotten at worst repeats the entry in a later preview.
        }
    }

    /// <summary>
    /// The paths that the imports recorded for <paramref name="assetId" /> created and that belong to that
    /// asset alone. A path is left out when another record's package also contains it, or when it is an
    /// Embedded Package root that another package ships into.
    /// </summary>
    /// <param name="isPinnedRoot">When given, keeps out every path whose owning root it names
    /// (see <see cref="PinnedRoots" />).</param>
    public static IReadOnlyList<string> OwnFiles(
        IReadOnlyList<ImportLedgerRecord> records,
        Guid assetId,
        Func<string, bool>? isPinnedRoot = null)
    {
        ArgumentNullException.ThrowIfNull(records);
        // Another package whose listing is unknown could share any of these files, so none is claimed.
        if (records.Any(r => r.AssetId != assetId && r.EntriesUnknown)) { return Array.Empty<string>(); }
        var others = records.Where(r => r.AssetId != assetId).SelectMany(r => r.Entries).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // These are the Embedded Package roots that some other package ships files into.
        var otherRoots = others.Select(ProjectRoots.OwningRoot).Where(ProjectRoots.IsEmbeddedPackageRoot).ToHashSet(StringComparer.OrdinalIgnoreCase);
        return
        [
            .. records
                .Where(r => r.AssetId == assetId)
                .SelectMany(r => r.Created)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Where(created => !others.Contains(created) && (!ProjectRoots.IsEmbeddedPackageRoot(created) || !otherRoots.Contains(created)))
                .Where(created => isPinnedRoot is null || !isPinnedRoot(ProjectRoots.OwningRoot(created)))
        ];
    }

    /// <summary>
    /// A test, for <see cref="OwnFiles" />, of whether a root belongs to one of this project's pinned
    /// packages. Each root's answer is looked up once and then remembered.
    /// </summary>
    public static Func<string, bool> PinnedRoots(string projectPath)
    {
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        var known = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        return root =>
        {
            // The dictionary belongs to this one returned function, so the cache lasts only as
            // long as the function does.
            if (!known.TryGetValue(root, out var pinned))
            {
                pinned = known[root] = PinnedPackages.IdOfRoot(root, projectPath, null) is not null;
            }
            return pinned;
        };
    }

    private static string FileFor(string projectPath, string packagePath)
    {
        // The *file* name is a hash of the path rather than the path itself, because a package path may
        // hold characters that a file name may not.
        var key = Path.GetFullPath(packagePath).ToUpperInvariant();
        // Keeps the first 24 hex characters, which is 96 bits of the SHA-256, as the file name.
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key)))[..24].ToLowerInvariant();
        return Path.Combine(DirectoryFor(projectPath), hash + ".json");
    }

    private static ImportLedgerRecord? ReadFile(string file)
    {
        try
        {
            // An IOException from reading is not caught here, so it reaches the caller's own
            // catch.
            var record = JsonSerializer.Deserialize<ImportLedgerRecord>(File.ReadAllText(file), Json);
            // `Created` and `Entries` are arrays this writer always fills; one missing is a file this
            // reader cannot vouch for, the same answer it gives to one that will not parse.
            return record is null || record.PackagePath is null || record.Created is null || record.Entries is null ? null : record;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static void Write(string file, ImportLedgerRecord record)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        // Writes to a side file and then moves it into place, so a reader never sees a
        // half-written record. The ".writing" name does not match "*.json".
        var temporary = file + ".writing";
        File.WriteAllText(temporary, JsonSerializer.Serialize(record, Json));
        File.Move(temporary, file, overwrite: true);
    }

    // A second import of the same package adds to the record rather than replacing it. Order is kept,
    // with earlier entries first.
    private static IReadOnlyList<string> Union(IReadOnlyList<string>? earlier, IReadOnlyList<string> now)
        => earlier is null ? [.. now.Distinct(StringComparer.OrdinalIgnoreCase)] : [.. earlier.Concat(now).Distinct(StringComparer.OrdinalIgnoreCase)];
}
