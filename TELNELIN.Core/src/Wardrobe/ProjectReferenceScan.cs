using System.Text.RegularExpressions;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// Meta files under one project root, read fully by the scan, by prefix under
/// the header search. One neighbouring project's corrupt or oversized file
/// must not lose the current asset a reference it still holds, so a failure
/// is remembered beside the successes rather than ending the index.
/// </summary>
internal sealed class ProjectMetaIndex
{
    /// <summary>
    /// Guid to meta paths, compared without regard to case; one guid can be held by several metas.
    /// </summary>
    private readonly Dictionary<string, List<string>> _byGuid;
    /// <summary>
    /// Folders already walked, shared with the walk, so a folder reached twice is enumerated only
    /// once.
    /// </summary>
    private readonly HashSet<string> _seen;
    private readonly IReadOnlySet<string>? _skip;
    private List<string> _unreadable;

    private ProjectMetaIndex(IReadOnlySet<string>? skip)
    {
        _byGuid = new(StringComparer.OrdinalIgnoreCase);
        _seen = new(StringComparer.OrdinalIgnoreCase);
        // Holds both unreadable meta files and folders that could not be walked; UnreadableOver
        // tells them apart by the ".meta" suffix.
        _unreadable = [];
        _skip = skip;
    }

    public IReadOnlyList<string> Unreadable => _unreadable;

    /// <summary>Empty for an unheld guid.</summary>
    public IReadOnlyList<string> PathsOf(string guid) =>
        _byGuid.TryGetValue(guid, out var paths) ? paths : [];

    /// <summary>
    /// The unreadable entry that blocks what <paramref name="fullPath"/> names:
    /// any meta that could not be read, the path itself, or any path inside a
    /// tree that could not be walked.
    /// </summary>
    public string? UnreadableOver(string fullPath) => _unreadable.FirstOrDefault(
        u => u.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)
            || string.Equals(u, fullPath, StringComparison.OrdinalIgnoreCase)
            || fullPath.StartsWith(
                System.IO.Path.TrimEndingDirectorySeparator(u) + System.IO.Path.DirectorySeparatorChar,
                StringComparison.OrdinalIgnoreCase));

    public void Add(string guid, string fullMetaPath)
    {
        if (!_byGuid.TryGetValue(guid, out var list))
        {
            _byGuid[guid] = list = [];
        }
        // The same meta added twice, for example by Recheck after the build, keeps a single entry.
        if (!list.Contains(fullMetaPath, StringComparer.OrdinalIgnoreCase))
        {
            list.Add(fullMetaPath);
        }
    }

    /// Retries every recorded failure and empties the list: meta files the
    /// Unity Editor (re)imported since the build — metas are its record of
    /// imported folders — are served from imported data instead of raced.
    public void Recheck()
    {
        // The list is swapped before retrying, so failures that recur are collected fresh and not
        // read again within this loop.
        var pending = _unreadable;
        _unreadable = [];
        foreach (var p in pending)
        {
            // A meta that has since disappeared falls through to the folder branch and, unless it
            // now resolves as a folder, is kept as unreadable.
            if (p.EndsWith(".meta", StringComparison.OrdinalIgnoreCase) && File.Exists(p))
            {
                if (!TryReadGuid(p, out var guid))
                {
                    _unreadable.Add(p);
                }
                else if (guid is not null)
                {
                    Add(guid, p);
                }
            }
            else if (ProjectFolderWalk.Resolve(p) is { } dir)
            {
                // Marked as seen before the walk so the folder cannot be entered twice.
                _seen.Add(dir); Walk(p);
            }
            else
            {
                _unreadable.Add(p);
            }
        }
    }

    public static ProjectMetaIndex Build(string projectPath, IReadOnlySet<string>? skip = null)
    {
        var index = new ProjectMetaIndex(skip);
        foreach (var top in new[] { "Assets", "Packages" })
        {
            var rootPath = Path.Combine(projectPath, top);
            // The full path is trimmed before being added, so "Assets" and "Assets/" count as one
            // folder.
            if (Directory.Exists(rootPath)
                && index._seen.Add(
                    Path.TrimEndingDirectorySeparator(Path.GetFullPath(rootPath))))
            {
                index.Walk(rootPath);
            }
        }
        return index;
    }

    private void Walk(string root)
    {
        foreach (var meta in ProjectFolderWalk.Files(
            root, "*.meta", _unreadable,
            // Hidden and temp metas belong to paths Unity and Explorer never
            // show, and neither can be a prefab's meta.
            child => !IsIgnored(Path.GetFileName(child)), _seen))
        {
            var full = Path.GetFullPath(meta);
            // Skipped metas are neither indexed nor recorded as unreadable.
            if (_skip?.Contains(full) == true)
            {
                continue;
            }
            if (!TryReadGuid(meta, out var guid))
            {
                // The file could not be read; a readable one without a guid
                // holds no answer.
                _unreadable.Add(full);
            }
            else if (guid is not null)
            {
                Add(guid, full);
            }
        }
    }

    /// <summary>
    /// For example ".git" and "Docs~" are skipped.
    /// </summary>
    private static bool IsIgnored(string name) => name.StartsWith('.') || name.EndsWith('~');

    /// <summary>The guid of a meta file's content, or null when it holds none.</summary>
    public static string? ReadGuid(string metaPath) =>
        TryReadGuid(metaPath, out var guid) ? guid : null;

    /// <summary>The guid, or a failure to read the file at all. The guid sits
    /// in the first lines a real meta writes; Unity never indents it.</summary>
    internal static bool TryReadGuid(string metaPath, out string? guid)
    {
        guid = null;
        try
        {
            // Only the first four lines are read; a guid further down reads as "no guid", not as a
            // failure.
            foreach (var line in File.ReadLines(metaPath).Take(4))
            {
                if (line.StartsWith("guid:", StringComparison.Ordinal))
                {
                    // For example, "guid: 0123…" becomes the text after the colon, trimmed.
                    guid = line["guid:".Length..].Trim();
                    break;
                }
            }
            return true;
        }
        catch (Exception error)
            when (error is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }
}

/// <summary>
/// How a candidate folder sits among other people's files.
///
/// Unity writes a folder's meta with its own guid, and guids are unique across
/// the project, so a prefab's guid names neither its own folder nor its origin:
/// a shared folder can copy its own author's avatar into many shells that then
/// open another avatar, and a copied folder can mesh one author's parts with
/// another author's avatar. A guid another file still held once decided
/// multi-avatar and registered that folder, and a folder no shell held embedded
/// nobody's corrections. Only files that carry YAML or a guid are searched:
/// most asset bytes are binary, a single folder can be 177 MB of it, and a guid
/// can appear there only as readable ASCII, so the approximation loses no real
/// holder while shedding the neighbouring projects that dominate a library. The
/// library's ~1,200 imports share few folders, so the scan stays bounded in
/// practice; a wall clock would complete differently under different load.
/// </summary>
public static class ProjectReferenceScan
{
    /// <summary>The guids of the meta files for <paramref name="ownEntries"/>, which
    /// may name folders whose walk stops at a sibling's nested project.</summary>
    /// <param name="complete">False when any folder's guid could not be read:
    /// an unreadable record means somebody else's identity goes unexcluded,
    /// and that decides the candidacy outright.</param>
    public static IReadOnlySet<string> GuidsOf(
        string projectPath, IEnumerable<string> ownEntries, out bool complete)
    {
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        ArgumentNullException.ThrowIfNull(ownEntries);
        var guids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        complete = true;
        foreach (var entry in ownEntries)
        {
            // Entries use '/' and get ".meta" appended; a folder entry names the meta Unity writes
            // beside that folder.
            var meta = Path.Combine(projectPath, entry.Replace('/', Path.DirectorySeparatorChar)) + ".meta";
            try
            {
                if (!File.Exists(meta))
                {
                    // A missing meta does not make the result incomplete; it has no guid to
                    // exclude.
                    continue;
                }
                // The whole file is read, unlike TryReadGuid, but the regex still needs an
                // unindented 32-hex guid line.
                var match = MetaGuid.Match(File.ReadAllText(meta));
                if (match.Success)
                {
                    guids.Add(match.Groups[1].Value);
                }
                else
                {
                    // A permission gap that catches only a prefab's own meta
                    // once let another author's guid survive as the identity.
                    complete = false;
                }
            }
            catch (Exception error)
                when (error is IOException or UnauthorizedAccessException)
            {
                complete = false;
            }
        }
        return guids;
    }

    /// <summary>
    /// Whether any other file in the project names one of the guids. Metas and
    /// YAML files are searched for a guid reference; when the caller supplies
    /// assembly names, .asmdef and .asmref files also count when they name one
    /// of them or one of the guids. A YAML-typed file without a YAML header
    /// cannot be examined and makes the verdict unreadable, lighting data
    /// excepted.
    /// </summary>
    public static ProjectReferenceVerdict Scan(
        string projectPath,
        IReadOnlyCollection<string> ownEntries,
        IReadOnlySet<string> guids,
        bool scenes,
        out string? hit,
        IReadOnlySet<string>? assemblyNames = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        ArgumentNullException.ThrowIfNull(ownEntries);
        ArgumentNullException.ThrowIfNull(guids);
        hit = null;
        // With no guids, only the assembly-name check on .asmdef/.asmref files can find a
        // reference.
        var noGuids = guids.Count == 0;
        if (noGuids && (assemblyNames is null || assemblyNames.Count == 0))
        {
            return ProjectReferenceVerdict.Clear;
        }

        // Folders belong to what they hold: checking only the meta file Unity
        // writes beside a folder let nested references under one past the scan.
        var own = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in ownEntries)
        {
            // Both separator styles are folded to '/' so they match the relative paths computed
            // below.
            own.Add(entry.Replace('\\', '/'));
            own.Add(entry.Replace('\\', '/') + ".meta");
        }

        var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(projectPath));
        var unreadable = new List<string>();
        // Packages can resolve back into Assets; walk each canonical folder once.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var top in new[] { "Assets", "Packages" })
        {
            var folder = Path.Combine(root, top);
            if (!Directory.Exists(folder))
            {
                continue;
            }
            foreach (var path in ProjectFolderWalk.Files(
                folder, "*", unreadable,
                sub => !IsIgnoredName(Path.GetFileName(sub)) && !IsBuildOutput(root, sub), seen))
            {
                var relative = Path.GetRelativePath(root, path).Replace('\\', '/');
                if (own.Contains(relative))
                {
                    continue;
                }
                var extension = Path.GetExtension(path);
                var isMeta = extension.Equals(".meta", StringComparison.OrdinalIgnoreCase);
                var isScene = extension.Equals(".unity", StringComparison.OrdinalIgnoreCase);
                // Assembly files are checked only in the non-scene pass, and only when names are
                // supplied.
                var isAssemblyDefinition = assemblyNames is not null && !scenes && (
                    extension.Equals(".asmdef", StringComparison.OrdinalIgnoreCase) ||
                    extension.Equals(".asmref", StringComparison.OrdinalIgnoreCase));
                // The scene flag splits the work: one pass reads only .unity files, the other
                // reads every other YAML type plus metas.
                if (
                    !(isMeta || isAssemblyDefinition || YamlExtensions.Contains(extension))
                    || (!isMeta && isScene != scenes)
                    // A .meta is one short text file; its guid line carries no YAML header.
                    || (isMeta && scenes)
                )
                {
                    continue;
                }

                string text;
                try
                {
                    text = File.ReadAllText(path);
                }
                catch (Exception error)
                    when (error is IOException or UnauthorizedAccessException)
                {
                    // The first unreadable file ends the scan at once; a later reference would not
                    // change the answer.
                    hit = relative;
                    return ProjectReferenceVerdict.Unreadable;
                }

                if (isAssemblyDefinition)
                {
                    // A guid inside an .asmdef/.asmref is matched without regard to case, unlike
                    // YAML files, where the match is exact.
                    if (!References(text, guids, StringComparison.OrdinalIgnoreCase)
                        && !assemblyNames!.Any(name =>
                            text.Contains($"\"{name}\"", StringComparison.Ordinal)))
                    {
                        continue;
                    }
                    hit = relative;
                    return ProjectReferenceVerdict.Referenced;
                }

                // A text-serialized Unity asset starts with "%YAML"; without it the contents
                // cannot be searched for a guid.
                if (!isMeta && !text.StartsWith("%YAML", StringComparison.Ordinal))
                {
                    if (Path.GetFileName(path).Equals("LightingData.asset", StringComparison.OrdinalIgnoreCase))
                    {
                        // Lightmap provenance belongs to one baked scene, not the project root.
                        continue;
                    }
                    hit = relative;
                    return ProjectReferenceVerdict.Unreadable;
                }
                if (References(text, guids, StringComparison.Ordinal))
                {
                    hit = relative;
                    return ProjectReferenceVerdict.Referenced;
                }
            }
        }

        // Reached only when no file gave a verdict; folders that could not be walked still make
        // the result inconclusive.
        if (unreadable.Count > 0)
        {
            // An unwalkable folder is exactly where another project's nested
            // copy would hide, and this project is being deleted.
            hit = Path.GetRelativePath(root, unreadable[0]).Replace('\\', '/');
            return ProjectReferenceVerdict.Unreadable;
        }
        return ProjectReferenceVerdict.Clear;
    }

    private static bool References(
        string text, IReadOnlySet<string> guids, StringComparison comparison)
    {
        var from = 0;
        while ((from = text.IndexOf("guid:", from, comparison)) >= 0)
        {
            from += "guid:".Length;
            while (from < text.Length && text[from] == ' ')
            {
                from++;
            }
            // A guid is exactly 32 characters after "guid:" and any spaces; a shorter tail at the
            // end of the text cannot match.
            if (from + 32 <= text.Length && guids.Contains(text.Substring(from, 32)))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// For example ".git" and "Samples~" are never descended into.
    /// </summary>
    private static bool IsIgnoredName(string name) => name.EndsWith('~') || name.StartsWith('.');

    // Generated build output of avatar tools may mention a guid without
    // holding the model.
    private static readonly string[] BuildOutputFolders =
    [
        "Packages/com.vrcfury.temp/Builds",
        "Packages/nadena.dev.ndmf/__Generated",
    ];

    private static bool IsBuildOutput(string root, string folder)
    {
        var relative = Path.GetRelativePath(root, folder).Replace('\\', '/');
        // Only the exact folder is matched; walking stops there, so anything below it is excluded
        // as well.
        return BuildOutputFolders.Any(output =>
            relative.Equals(output, StringComparison.OrdinalIgnoreCase));
    }

    public static IReadOnlySet<string> YamlExtensions { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        ".unity", ".prefab", ".mat", ".controller", ".overrideController", ".anim", ".asset", ".mask",
    };

    // Line-anchored so only the meta's own top-level guid line matches.
    private static readonly Regex MetaGuid = new(
        @"^guid:\s*([0-9a-fA-F]{32})\s*$",
        RegexOptions.Multiline | RegexOptions.CultureInvariant);
}

/// <summary>The outcome of asking whether anything still needs a project's bytes.</summary>
public enum ProjectReferenceVerdict
{
    /// No surviving reference; the project's assets can be removed.
    Clear,
    /// A file still holds one of the project's paths or guids.
    Referenced,
    /// A file could not be examined, so its references are unknown; the
    /// project must not be removed on inconclusive evidence.
    Unreadable,
}
