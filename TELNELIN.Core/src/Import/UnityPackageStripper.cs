using System.Formats.Tar;
using System.IO.Compression;

namespace TELNELIN.Core.Import;

/// <summary>Removes paths from a <c>.unitypackage</c> and inline-converts the UTS2 materials it carries to lilToon. The source
/// package is never modified; the filtered archive is written to a cache directory.</summary>
/// <remarks>The members of a .unitypackage are keyed by asset GUID and carry no directory names, so a selection is expressed
/// as the set of GUIDs to drop, decided from each member's project path.</remarks>
public static partial class UnityPackageStripper
{
    private const string UnchangedSuffix = ".unchanged";

    private const int MaterialPeekLength = 128;

    /// <summary>
    /// Eight MiB ceiling on an asset member's size for the material scan; larger assets are never
    /// read as text, so a material above this size is never converted.
    /// </summary>
    private const int MaterialReadLimit = 8388608;

    /// <summary>Version of the strip logic, included in the cache file name so a changed rule does not reuse old caches.</summary>
    private const int LogicVersion = 1;

    /// <summary>
    /// A path containing any of these markers, in any case, is never stripped by WouldStrip, even
    /// when it sits under a strip root.
    /// </summary>
    private static readonly string[] RetainMarkers = ["OptimizedShaders", "_LockedShaderCache"];

    /// <summary>Default directory for stripped package caches.</summary>
    public static string DefaultCacheDirectory { get; } = Path.Combine(Path.GetTempPath(), "telnelin-stripped-packages");

    /// <param name="packagePath">The package to read.</param><param name="stripRoots">Project-relative roots to exclude; a file
    /// matches when its project path equals a root or sits beneath it.</param><param name="cacheDirectory">Where the stripped
    /// archive is cached, keyed by the package path and the roots.</param>
    /// <returns>The path of the archive to import in the package's place.</returns>
    public static string Strip(string packagePath, IReadOnlyList<string> stripRoots, string cacheDirectory)
    {
        ArgumentException.ThrowIfNullOrEmpty(packagePath);
        ArgumentNullException.ThrowIfNull(stripRoots);
        ArgumentException.ThrowIfNullOrEmpty(cacheDirectory);

        // The empty mode keeps strip caches apart from "keep" and "entries" caches of the same
        // package and roots.
        return Filter(packagePath, CachePathFor(packagePath, stripRoots, cacheDirectory, string.Empty), stripRoots.Count == 0,
                      (scan, boundShaderGuids) => StrippedGuids(scan, stripRoots, boundShaderGuids), false);
    }

    /// <summary>Keeps only the paths UNDER the given roots - the inverse selection to <see cref="Strip"/> - and inline-converts
    /// the UTS2 materials that are kept.</summary>
    /// <returns>The path of the archive to import.</returns>
    public static string KeepOnly(string packagePath, IReadOnlyList<string> keepRoots, string cacheDirectory)
    {
        ArgumentException.ThrowIfNullOrEmpty(packagePath);
        ArgumentNullException.ThrowIfNull(keepRoots);
        ArgumentException.ThrowIfNullOrEmpty(cacheDirectory);

        if (keepRoots.Count == 0)
        {
            throw new ArgumentException("at least one root to keep is required", nameof(keepRoots));
        }

        return Filter(packagePath, CachePathFor(packagePath, keepRoots, cacheDirectory, "keep"), false,
                      (scan, _) => new HashSet<string>(from pair in scan.Paths where !IsUnder(pair.Value, keepRoots) select pair.Key,
                                                       StringComparer.OrdinalIgnoreCase), false);
    }

    /// <summary>Keeps only the members whose asset GUID is in the given set.</summary>
    /// <returns>The path of the archive to import.</returns>
    public static string KeepOnlyEntries(string packagePath, IReadOnlyCollection<string> keepGuids, string cacheDirectory)
    {
        ArgumentException.ThrowIfNullOrEmpty(packagePath);
        ArgumentNullException.ThrowIfNull(keepGuids);
        ArgumentException.ThrowIfNullOrEmpty(cacheDirectory);

        if (keepGuids.Count == 0)
        {
            throw new ArgumentException("at least one entry to keep is required", nameof(keepGuids));
        }

        // Deduplicating case-insensitively first means GUIDs differing only in case or repeated
        // produce one cache key.
        var keep = new HashSet<string>(keepGuids, StringComparer.OrdinalIgnoreCase);
        return Filter(packagePath, CachePathFor(packagePath, [.. keep], cacheDirectory, "entries"), false,
                      (scan, _) => new HashSet<string>(from guid in scan.Paths.Keys where !keep.Contains(guid) select guid, StringComparer.OrdinalIgnoreCase), true);
    }

    /// <summary>True when <paramref name="projectPath"/> is excluded by the roots: it sits at or beneath a root and contains
    /// none of the retain markers. Decided from the path alone.</summary>
    public static bool WouldStrip(string projectPath, IReadOnlyList<string> stripRoots)
    {
        ArgumentNullException.ThrowIfNull(projectPath);
        ArgumentNullException.ThrowIfNull(stripRoots);
        // The marker test runs on the raw path, so a marker anywhere in the path, not only in the
        // root, retains the file.
        return !RetainMarkers.Any(marker => projectPath.Contains(marker, StringComparison.OrdinalIgnoreCase))
               && IsUnder(projectPath, stripRoots);
    }

    /// <summary>Reads the project-relative path of every member of the package.</summary>
    public static IReadOnlyList<string> ReadProjectPaths(string packagePath)
    {
        var paths = new List<string>();
        paths.AddRange(from entry in ReadEntryPaths(packagePath) select entry.Path);
        return paths;
    }

    /// <summary>Reads every member's asset GUID and project-relative path - no content, so this is cheap.</summary>
    public static IReadOnlyList<(string Guid, string Path)> ReadEntryPaths(string packagePath, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(packagePath);

        var entries = new List<(string Guid, string Path)>();
        using var source = File.OpenRead(packagePath);
        using var decompressed = new GZipStream(source, CompressionMode.Decompress);
        using var tar = new TarReader(decompressed, leaveOpen: false);
        while (tar.GetNextEntry() is { } entry)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (entry.EntryType is not (TarEntryType.RegularFile or TarEntryType.V7RegularFile))
            {
                continue;
            }

            // Only the "pathname" member carries the project path; asset, meta and preview members
            // of the same GUID are skipped here.
            if (!TrySplit(entry.Name, out var guid, out var member) || member != "pathname")
            {
                continue;
            }

            if (entry.DataStream is null)
            {
                continue;
            }

            // leaveOpen keeps the tar entry's stream under the reader's control; only the first
            // line is the path.
            using var reader = new StreamReader(entry.DataStream, System.Text.Encoding.UTF8, detectEncodingFromByteOrderMarks: true, -1, leaveOpen: true);
            var path = (reader.ReadLine() ?? string.Empty).Trim();
            // A member whose pathname is blank is left out of the result entirely.
            if (path.Length > 0)
            {
                entries.Add((guid, path));
            }
        }

        return entries;
    }


    /// <summary>
    /// A cache copy counts as fresh only if written no earlier than the source package; an equal
    /// timestamp still counts.
    /// </summary>
    private static bool IsFresh(string path, FileInfo source)
    {
        var info = new FileInfo(path);
        return info.Exists && info.LastWriteTimeUtc >= source.LastWriteTimeUtc;
    }

    private static bool IsUnder(string projectPath, IEnumerable<string> roots)
    {
        var path = projectPath.Replace('\\', '/');
        // Trailing slashes are trimmed and "/" appended for the prefix test, so root "Assets/Foo/"
        // matches "Assets/Foo/a.png" but not "Assets/FooBar/a.png"; the ".meta" case also catches
        // the folder's own meta, "Assets/Foo.meta".
        return roots.Select(r => r.Replace('\\', '/').TrimEnd('/')).Any(root =>
            path.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase) ||
            path.Equals(root, StringComparison.OrdinalIgnoreCase) ||
            path.Equals(root + ".meta", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>One pass over the tar: project paths by asset GUID, and every material's text for the UTS2 binding scan.</summary>
    private static PackageScan Scan(string packagePath)
    {
        var paths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var materials = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        using var source = File.OpenRead(packagePath);
        using var decompressed = new GZipStream(source, CompressionMode.Decompress);
        using var tar = new TarReader(decompressed, leaveOpen: false);
        while (tar.GetNextEntry() is { } entry)
        {
            if (entry.EntryType is not (TarEntryType.RegularFile or TarEntryType.V7RegularFile) || !TrySplit(entry.Name, out var guid, out var member))
            {
                continue;
            }

            if (entry.DataStream is null)
            {
                continue;
            }

            if (member == "pathname")
            {
                using var reader = new StreamReader(entry.DataStream, System.Text.Encoding.UTF8, detectEncodingFromByteOrderMarks: true, -1, leaveOpen: true);
                // Unlike ReadEntryPaths, a blank pathname is stored here as an empty string, and a
                // later pathname for the same GUID overwrites the earlier one.
                paths[guid] = (reader.ReadLine() ?? string.Empty).Trim();
            }
            else if (member == "asset" && entry.Length is > 0 and <= MaterialReadLimit)
            {
                // A material is a small plain-text YAML Unity object. Its signature is checked on a bounded prefix first, so
                // textures and other large assets are rejected without being read whole.
                if (TryReadMaterial(entry.DataStream, (int)entry.Length, out var text))
                {
                    materials[guid] = text;
                }
            }
        }

        return new PackageScan(paths, materials);
    }

    private static readonly byte[] MaterialSignature = System.Text.Encoding.ASCII.GetBytes("--- !u!21 &");

    /// <remarks>Peeks at most <see cref="MaterialPeekLength"/> bytes for the material signature; only a match reads the rest.</remarks>
    private static bool TryReadMaterial(System.IO.Stream data, int length, out string text)
    {
        text = string.Empty;
        // For entries shorter than the peek window, only the entry's own bytes are requested.
        int peek = Math.Min(MaterialPeekLength, length);
        byte[] head = new byte[peek];
        // ReadAtLeast without throwing may return fewer bytes than asked; only the bytes actually
        // read are searched and carried over.
        int read = data.ReadAtLeast(head, peek, throwOnEndOfStream: false);
        // The signature is the YAML header of a material object; anything else is rejected after
        // at most 128 bytes.
        if (head.AsSpan(0, read).IndexOf(MaterialSignature) < 0)
        {
            return false;
        }

        // The buffer is sized to the declared entry length, at most MaterialReadLimit bytes.
        byte[] whole = new byte[length];
        head.AsSpan(0, read).CopyTo(whole);
        // A stream ending early yields text of the bytes actually received rather than an
        // exception.
        int rest = read + data.ReadAtLeast(whole.AsSpan(read), length - read, throwOnEndOfStream: false);
        text = System.Text.Encoding.UTF8.GetString(whole, 0, rest);
        return true;
    }

    /// <summary>Converts every material whose shader is UTS2 to lilToon, and reports the UTS2 shaders bound by materials that
    /// could not be converted.</summary>
    private static Dictionary<string, byte[]> PlanRewrites(PackageScan scan, out HashSet<string> boundShaderGuids)
    {
        var rewrites = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        boundShaderGuids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (guid, text) in scan.Materials)
        {
            // Materials that fail to parse or name no shader are left untouched and bind nothing.
            var material = UnityMaterialText.TryParse(text);
            if (material?.ShaderGuid is not { } shaderGuid)
            {
                continue;
            }

            TELNELIN.Core.Customization.UtsVariant variant;
            // A shader GUID recognised by UtsShaders takes precedence over recognising it by its
            // path in the package.
            if (TELNELIN.Core.Customization.UtsShaders.TryGet(shaderGuid, out var known))
            {
                variant = known.Variant;
            }
            else if (scan.Paths.TryGetValue(shaderGuid, out var shaderPath) && shaderPath.EndsWith(".shader", StringComparison.OrdinalIgnoreCase)
                     && TELNELIN.Core.Customization.UtsShaders.TryParse(shaderPath, out variant))
            {
                // A UTS2 shader shipped in the package itself, recognised by its path.
            }
            else
            {
                continue;
            }

            if (UtsToLilToon.Convert(material, variant) is not { } converted)
            {
                // Only failed conversions add to this set; a converted material no longer needs
                // its UTS2 shader.
                boundShaderGuids.Add(shaderGuid); // left unconverted, so the shader it binds must not be stripped
                continue;
            }

            // The rewrite is keyed by the material's GUID and applied to its "asset" member only.
            rewrites[guid] = System.Text.Encoding.UTF8.GetBytes(material.Write(converted));
        }

        return rewrites;
    }

    /// <summary>Every GUID the package excludes: a member matching the strip roots, unless it sits under a root that also holds
    /// a shader an unconverted material binds to.</summary>
    private static HashSet<string> StrippedGuids(PackageScan scan, IReadOnlyList<string> stripRoots, HashSet<string> boundShaderGuids)
    {
        var roots = stripRoots.Select(r => r.Replace('\\', '/').TrimEnd('/')).ToList();

        // A root that would strip a bound shader strips nothing, so the shader keeps what it depends on.
        var kept = roots.Where(root => boundShaderGuids.Any(g => scan.Paths.TryGetValue(g, out var p) && WouldStrip(p, [root]))).ToList();
        var strippedGuids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (guid, path) in scan.Paths)
        {
            // A path is stripped only if some root matches it and no kept root matches it.
            if (WouldStrip(path, roots) && !WouldStrip(path, kept))
            {
                strippedGuids.Add(guid);
            }
        }

        return strippedGuids;
    }

    private static void WriteFiltered(string packagePath, string targetPath,
                                      HashSet<string> strippedGuids, Dictionary<string, byte[]> rewrites)
    {
        using var source = File.OpenRead(packagePath);
        using var decompressed = new GZipStream(source, CompressionMode.Decompress);
        using var tar = new TarReader(decompressed, leaveOpen: false);
        using var target = File.Create(targetPath);
        // Fastest: the input is mostly already-compressed textures, so a higher level buys little.
        using var gzipped = new GZipStream(target, CompressionLevel.Fastest);
        using var writer = new TarWriter(gzipped);
        while (tar.GetNextEntry() is { } entry)
        {
            // Entries that are not "<guid>/member" are copied through unchanged and are never
            // stripped.
            if (!TrySplit(entry.Name, out var guid, out var member))
            {
                if (entry.DataStream is { CanSeek: false } raw)
                {
                    using var spooledRaw = Spool(raw, entry.Length);
                    entry.DataStream = spooledRaw;
                    writer.WriteEntry(entry);
                }
                else
                {
                    writer.WriteEntry(entry);
                }

                continue;
            }

            // Every member of a stripped GUID is dropped together, so no orphan meta or pathname
            // remains.
            if (strippedGuids.Contains(guid))
            {
                continue;
            }

            // A converted material is written with its new text.
            if (member == "asset" && rewrites.TryGetValue(guid, out var bytes))
            {
                // The new stream replaces the original data, so the written size follows the
                // converted bytes, not the original entry length.
                entry.DataStream = new MemoryStream(bytes);
                writer.WriteEntry(entry);
                continue;
            }

            // A non-seekable entry stream is buffered before it is written.
            if (entry.DataStream is { CanSeek: false } stream)
            {
                using var spooled = Spool(stream, entry.Length);
                entry.DataStream = spooled;
                writer.WriteEntry(entry);
            }
            else
            {
                writer.WriteEntry(entry);
            }
        }
    }

    /// <remarks>Small streams are buffered in memory sized to the entry; larger or unknown lengths go to a temp file that is
    /// deleted on close.</remarks>
    private static Stream Spool(Stream data, long length)
    {
        const int SmallStreamBytes = 4 * 1024 * 1024;
        // A negative, unknown length or one over 4 MiB goes to disk; the checked cast cannot
        // overflow because the length is already bounded.
        Stream spooled = length is >= 0 and <= SmallStreamBytes
            ? new MemoryStream(checked((int)length))
            : new FileStream(
                Path.Combine(Path.GetTempPath(), "telnelin-spool-" + Guid.NewGuid().ToString("N")),
                FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, bufferSize: 81920,
                FileOptions.DeleteOnClose | FileOptions.SequentialScan);
        try
        {
            data.CopyTo(spooled);
            spooled.Position = 0;
            return spooled;
        }
        catch
        {
            // Disposing the file variant also deletes it, since it was opened with DeleteOnClose.
            spooled.Dispose();
            throw;
        }
    }

    internal static bool TrySplit(string key, out string guid, out string member)
    {
        guid = member = string.Empty;
        if (string.IsNullOrEmpty(key))
        {
            return false;
        }

        // Backslashes are normalised and leading "." and "/" characters are stripped, so
        // "./0123…/asset" and "0123…/asset" split the same way.
        var normalized = key.Replace('\\', '/').TrimStart('.', '/');
        var slash = normalized.IndexOf('/', StringComparison.Ordinal);
        // A key with no slash, or one starting with it after trimming, has no GUID part.
        if (slash <= 0)
        {
            return false;
        }

        guid = normalized[..slash];
        member = normalized[(slash + 1)..];

        // Project members are exactly "<32 hex>/X" (pathname, asset, asset.meta, preview.png); other top-level entries are not.
        return guid.Length == 32 && guid.All(Uri.IsHexDigit);
    }

    private sealed record PackageScan(Dictionary<string, string> Paths, Dictionary<string, string> Materials);

    /// <summary>Cache path named by a truncated SHA-256 of the mode, the FULL input path and the normalised roots, so two
    /// packages that share a file name in different directories do not share a cache.</summary>
    internal static string CachePathFor(string packagePath, IReadOnlyList<string> roots, string cacheDirectory, string mode)
    {
        string full = Path.GetFullPath(packagePath);
        // Roots are normalised, upper-cased, deduplicated and sorted, so ["b/", "A", "a"] and
        // ["A", "B"] both give the key "A\nB".
        string rootKey = string.Join('\n', roots.Select(r => r.Replace('\\', '/').TrimEnd('/').ToUpperInvariant()).Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal));
        // The full path is upper-cased too, so paths differing only in case share one cache.
        string composite = (mode.Length > 0 ? mode + "\n" : string.Empty) + full.ToUpperInvariant() + "\n" + rootKey;
        // Only the first 12 hex characters, 48 bits of the hash, are kept in the name.
        string stamp = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(composite)))[..12];
        string modeTag = mode.Length > 0 ? mode + "-" : string.Empty;
        // Example name: "<stamp>-g1-keep-Body.unitypackage"; strip mode has no tag, giving
        // "<stamp>-g1-Body.unitypackage".
        return Path.Combine(cacheDirectory, $"{stamp}-g{LogicVersion}-{modeTag}{Path.GetFileName(packagePath)}");
    }

    /// <summary>Deletes keep-entries cache copies whose last write is at least <paramref name="olderThan"/> before
    /// <paramref name="now"/>; returns how many were removed.</summary>
    public static int SweepEntryCopies(string cacheDirectory, TimeSpan olderThan, DateTime now)
    {
        ArgumentException.ThrowIfNullOrEmpty(cacheDirectory);
        int removed = 0;
        try
        {
            if (!Directory.Exists(cacheDirectory))
            {
                return 0;
            }

            // The pattern matches the "entries-" tag CachePathFor puts in keep-entries cache
            // names.
            foreach (string file in Directory.EnumerateFiles(cacheDirectory, "*-entries-*"))
            {
                // A copy exactly olderThan old is deleted.
                if (now - File.GetLastWriteTimeUtc(file) < olderThan)
                {
                    continue;
                }

                TELNELIN.Core.Setup.TransientFiles.TryDelete(file);
                // A file is counted only if it is gone after the delete attempt, so failed deletes
                // are not reported as removed.
                if (!File.Exists(file))
                {
                    removed++;
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }

        return removed;
    }
}
