using TELNELIN.Core.Bridge;
using TELNELIN.Core.Import;

namespace TELNELIN.Core.Wardrobe;

/// <summary>Admits an import set that compiles against the editor it was built in as a
/// self-contained tool folder, identified by asserting identity rather than translating it.</summary>
public static class EditorToolRule
{
    /// <summary>
    /// Folder names too common to identify a tool; the display name skips past them to the first
    /// distinctive segment.
    /// </summary>
    private static readonly HashSet<string> GenericNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "Editor", "Editors", "Scripts", "Script", "Src", "Source", "Code", "Plugins", "Standard Assets",
    };

    /// <summary>The assemblies whose output is editor-only in every project shape Unity ships: the
    /// implicit editor assembly and its first-pass pair. No other name is special-cased — a wardrobe
    /// editor folder outside these is admitted through its own definition.</summary>
    public static IReadOnlySet<string> EditorAssemblies { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        "Assembly-CSharp-Editor", "Assembly-CSharp-Editor-firstpass",
    };

    /// <summary>
    /// Admits a tool only when every reported error lies in a newly created file, all errors
    /// resolve to one outermost folder, the landing point is outside it, its definitions are read
    /// definitely and nothing else in the project references it in either scan pass.
    /// </summary>
    public static EditorToolVerdict Judge(
        string projectPath, IReadOnlyList<BridgeCompileError> errors, int errorCount, IReadOnlyList<string> created, string? landing)
    {
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        ArgumentNullException.ThrowIfNull(errors);
        ArgumentNullException.ThrowIfNull(created);

        // Only a compile we parsed in full may be judged: a trimmed list must not under-determine the
        // tool, and a nameless record could be a line that failed to parse, not a disclosed compile.
        if (errorCount <= 0 || errors.Count < errorCount || errors.Any(e => string.IsNullOrWhiteSpace(e.File)))
        {
            return Declined("unnamed");
        }

        // Each error contributes the folder it resolves to and whether that came from an Editor
        // folder or from a definition.
        var folders = new List<(string Folder, string Owner)>();

        var entries = created.Select(Normalize).ToList();
        var set = entries.ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Shared cache of definition identities, so each definition file is read at most once
        // across the error loop and the definition check.
        var identities = new Dictionary<string, (string Name, bool Definite)?>(StringComparer.OrdinalIgnoreCase);
        foreach (var error in errors)
        {
            var file = Normalize(error.File);
            // An error in a file that already existed cannot be blamed on this import.
            if (!set.Contains(file))
            {
                return Declined("notCreated");
            }

            // The build says exactly which assembly produced each error: the implicit editor
            // assemblies are placed by their Editor folder, every other assembly by the definition
            // that names it.
            var folder = EditorAssemblies.Contains(error.Assembly)
                ? EditorFolderOf(file)
                : DefinitionFolderOf(projectPath, file, error.Assembly, entries, identities);
            if (folder is null)
            {
                return Declined("runtime");
            }

            folders.Add((folder, EditorAssemblies.Contains(error.Assembly) ? "editorFolder" : "editorAssembly"));
        }

        // Keeps only folders not nested inside another reported folder, so errors in "A/Editor"
        // and "A/Editor/Sub" collapse to "A/Editor"; two unrelated folders leave two roots and
        // decline.
        var roots = folders.Where(f => !folders.Any(o => IsUnder(f.Folder, o.Folder) && !string.Equals(f.Folder, o.Folder, StringComparison.OrdinalIgnoreCase)))
            .DistinctBy(f => f.Folder, StringComparer.OrdinalIgnoreCase).ToList();
        if (roots.Count != 1)
        {
            return Declined("folders");
        }

        var (toolFolder, owner) = roots[0];
        // A landing point inside the tool folder would make the tool hold more of the import than
        // its own files.
        if (landing is not null && IsUnder(Normalize(landing), toolFolder))
        {
            return Declined("landing");
        }

        var paths = new List<string>();
        paths.AddRange(entries.Where(e => IsUnder(e, toolFolder)));
        // Everything created under the tool folder is treated as the tool's contents.
        var imported = paths;

        // `.asmref` defers definition to another definition and therefore counts as one. A definition
        // is kept only when its identity is read definitely; an unverified identity declines the tool.
        var notMine = new HashSet<string>(StringComparer.Ordinal);
        foreach (var entry in imported)
        {
            if (entry.EndsWith(".asmref", StringComparison.OrdinalIgnoreCase))
            {
                return Declined("definition");
            }

            if (AssemblyDefinitions.IsDefinition(entry) && IdentityOf(projectPath, entry, identities) is (var name, true))
            {
                notMine.Add(name);
            }
            else if (AssemblyDefinitions.IsDefinition(entry))
            {
                return Declined("definition");
            }
        }

        // The scan runs only once every reference identifier of the tool's files has been read; a
        // partial read declines.
        var references = ProjectReferenceScan.GuidsOf(projectPath, imported, out var readable);
        if (!readable)
        {
            return Declined("unreadable");
        }

        // Both scan modes must come back clear; any other verdict from either pass declines at
        // once.
        foreach (var overImport in new[] { false, true })
        {
            var verdict = ProjectReferenceScan.Scan(projectPath, imported, references, overImport, out var cause, notMine);
            switch (verdict)
            {
                case ProjectReferenceVerdict.Clear:
                    continue;
                case ProjectReferenceVerdict.Referenced:
                    return Declined("referenced");
                default:
                    return Declined("unreadable");
            }
        }

        return new EditorToolVerdict(new EditorTool(toolFolder, imported, owner, DisplayName(toolFolder)), null);
    }

    /// <summary>The folder up to the nearest `Editor` segment of the path, or <c>null</c> where there is none.</summary>
    private static string? EditorFolderOf(string file)
    {
        var segments = file.Split('/');
        // Index 0 and 1 are never matched and the last segment is the file itself, so
        // "Assets/Editor/X.cs" yields null while "Assets/Tool/Editor/X.cs" yields
        // "Assets/Tool/Editor".
        for (var i = segments.Length - 2; i >= 2; i--)
        {
            if (segments[i].Equals("Editor", StringComparison.OrdinalIgnoreCase))
            {
                return string.Join('/', segments[..(i + 1)]);
            }
        }

        return null;
    }

    /// <summary>The folder of the definition the build named, provided it names the same assembly — an
    /// owner that does not is stale or foreign and is no answer, never a guess.</summary>
    private static string? DefinitionFolderOf(
        string projectPath, string file, string assembly, IReadOnlyList<string> own,
        Dictionary<string, (string Name, bool Definite)?> identities)
    {
        // Among created definitions in a folder deeper than two segments that contains the file,
        // the innermost one naming the build's assembly wins.
        var owner = own.Where(AssemblyDefinitions.IsDefinition).Select(d => (Definition: d, Folder: ParentOf(d)))
            .Where(d => d.Folder.Split('/').Length > 2 && IsUnder(file, d.Folder))
            .OrderByDescending(d => d.Folder.Length).FirstOrDefault(d => IdentityOf(projectPath, d.Definition, identities) is (var name, _) && string.Equals(name, assembly, StringComparison.Ordinal));
        // A matching name read only tentatively is not enough; the identity must also be definite.
        return owner.Definition is not null && identities[owner.Definition] is (_, true) ? owner.Folder : null;
    }

    private static (string Name, bool Definite)? IdentityOf(
        string projectPath, string entry, Dictionary<string, (string Name, bool Definite)?> identities)
    {
        if (!identities.TryGetValue(entry, out var identity))
        {
            identity = AssemblyDefinitions.ReadIdentity(Path.Combine(projectPath, entry.Replace('/', Path.DirectorySeparatorChar)));
            identities[entry] = identity;
        }

        return identity;
    }

    /// <summary>The innermost folder name of the path that is not one of the generic names, or
    /// <c>null</c> where every such segment is generic.</summary>
    internal static string? DisplayName(string folder)
    {
        var segments = folder.Split('/');
        // Stops at index 2, so the two leading segments are never offered as a name.
        for (var i = segments.Length - 1; i >= 2; i--)
        {
            if (!GenericNames.Contains(segments[i]))
            {
                return segments[i];
            }
        }

        return null;
    }

    private static EditorToolVerdict Declined(string reason) => new(null, reason);
    private static string Normalize(string path) => path.Replace('\\', '/').Trim('/');
    /// <summary>
    /// An entry with no slash has an empty parent.
    /// </summary>
    private static string ParentOf(string entry) => entry[..Math.Max(0, entry.LastIndexOf('/'))];
    /// <summary>
    /// Matches on a whole segment, so "Assets/Tool2" is not under "Assets/Tool".
    /// </summary>
    private static bool IsUnder(string path, string folder) =>
        string.Equals(path, folder, StringComparison.OrdinalIgnoreCase) || path.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase);
}
