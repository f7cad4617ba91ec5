using TELNELIN.Core.Setup;

namespace TELNELIN.Core.Wardrobe;

/// <summary>What one apply actually wrote, by comparison with what stood before it: which extracted
/// paths came into existence and how many were already there.</summary>
public sealed record ImportFootprint(IReadOnlyList<string> Created, int Kept)
{
    /// <summary>A disclosed import carries no record of what was written, because nothing can disclose
    /// one on a project that cannot compile. It claims nothing and removes nothing.</summary>
    public static ImportFootprint Unknown { get; } = new([], 0);

    /// <summary>Splits the entries into those that did not exist before the extraction and a count of
    /// those that did, by themselves or by their <c>.meta</c>.</summary>
    public static ImportFootprint Measure(string projectPath, IReadOnlyList<string> entries)
    {
        ArgumentNullException.ThrowIfNull(entries);

        var created = new List<string>();
        var kept = 0;
        var roots = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // An embedded package root that did not exist before the extraction is recorded as created too.
        foreach (var entry in entries)
        {
            // An entry whose file or .meta already existed counts as kept; only wholly absent
            // entries are claimed as created.
            if (Exists(projectPath, entry) || Exists(projectPath, entry + ".meta"))
            {
                kept++;
            }
            else
            {
                created.Add(entry);
                var root = ProjectRoots.OwningRoot(entry);
                // The root is checked against disk before this import's writes, so a root that
                // already stood is never claimed.
                if (ProjectRoots.IsEmbeddedPackageRoot(root) && !Exists(projectPath, root))
                {
                    roots.Add(root);
                }
            }
        }

        // A root already listed as an entry is not added twice.
        foreach (var root in roots.Where(r => !created.Contains(r, StringComparer.OrdinalIgnoreCase)))
        {
            created.Add(root);
        }

        return new ImportFootprint(created, kept);
    }

    /// <summary>Whether any created path, or its <c>.meta</c>, is on disk; <c>null</c> where nothing was created.</summary>
    public bool? AnyOnDisk(string projectPath)
    {
        // Null tells an import that created nothing apart from one whose created paths are all
        // gone.
        if (Created.Count == 0)
        {
            return null;
        }

        foreach (var entry in Created)
        {
            try
            {
                var full = Path.GetFullPath(Path.Combine(projectPath, entry.Replace('/', Path.DirectorySeparatorChar)));
                if (File.Exists(full) || Directory.Exists(full) || File.Exists(full + ".meta"))
                {
                    return true;
                }
            }
            catch (Exception e) when (e is ArgumentException or IOException or NotSupportedException or UnauthorizedAccessException)
            {
                // An entry that cannot be checked is passed over.
            }
        }

        return false;
    }

    public static bool CreatedWholeRoot(IReadOnlyList<string> created, string root) =>
        created.Contains(root, StringComparer.OrdinalIgnoreCase);

    /// <summary>Whether every non-<c>.meta</c> file under the root is one of the created entries.</summary>
    public static bool HoldsOnlyCreated(string projectPath, string root, IReadOnlyList<string> created)
    {
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        ArgumentNullException.ThrowIfNull(created);

        var mine = created.Select(e => e.Replace('\\', '/')).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var folder = Path.Combine(projectPath, root.Replace('/', Path.DirectorySeparatorChar));
        try
        {
            if (!Directory.Exists(folder))
            {
                // A missing root holds nothing foreign, so it answers true.
                return true;
            }

            var project = Path.TrimEndingDirectorySeparator(Path.GetFullPath(projectPath));
            return Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
                .Where(file => !file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                .All(file => mine.Contains(Path.GetRelativePath(project, Path.GetFullPath(file)).Replace('\\', '/')));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // A tree that cannot be fully listed is not taken to hold only created files.
            return false;
        }
    }

    private static bool Exists(string projectPath, string entry)
    {
        // An entry with characters no path allows is answered as existing, so it is never claimed
        // as created.
        if (entry.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
        {
            return true;
        }

        // Once it cannot be checked it is answered with kept — which declines removal rather than
        // claiming to own what cannot be verified.
        try
        {
            var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(projectPath)) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(Path.Combine(projectPath, entry.Replace('/', Path.DirectorySeparatorChar)));
            // A path resolving outside the project root also answers as existing, so an entry
            // escaping through ".." is never claimed as created.
            return !full.StartsWith(root, StringComparison.OrdinalIgnoreCase) || File.Exists(full) || Directory.Exists(full);
        }
        catch (Exception e) when (e is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return true;
        }
    }
}
