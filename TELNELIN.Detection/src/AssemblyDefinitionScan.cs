using System.Text.RegularExpressions;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;

namespace TELNELIN.Detection;

/// <summary>A package's own code ships as Unity assembly definitions; this
/// collects, per embedded package, the GUIDs those definitions reference.</summary>
public static partial class AssemblyDefinitionScan
{
    public const int MaxDefinitionsPerPackage = 32;
    public const int MaxEmbeddedPackages = 16;

    public const int MaxAssemblyDefinitionGuids = 64;

    private static readonly HashSet<string> ManifestFiles = new(StringComparer.OrdinalIgnoreCase)
    {
        "manifest.json", "vpm-manifest.json", "packages-lock.json",
    };

    /// <summary>The embedded package a project path belongs to — its
    /// <c>Packages/&lt;id&gt;</c> root — or null for a shallower path.</summary>
    public static string? EmbeddedPackageId(string projectPath)
    {
        // Backslashes are normalised so that Windows-style paths match the slash-only pattern.
        var match = EmbeddedRootPattern().Match(projectPath.Replace('\\', '/'));
        if (!match.Success) return null;

        var id = match.Groups[1].Value;

        // A manifest file directly under Packages is no package.
        return match.Groups[2].Success || !ManifestFiles.Contains(id) ? id : null;
    }

    public static IReadOnlyList<string> ReferenceGuids(Stream definition) =>
        AssemblyDefinitions.ReferenceGuids(definition);

    /// <summary>One entry per embedded package root among the paths.</summary>
    public static IReadOnlyList<EmbeddedPackage> EmbeddedPackages(
        string packageRelativePath,
        IReadOnlyDictionary<string, string> paths,
        IReadOnlyDictionary<string, IReadOnlyList<string>> definitionReferences)
    {
        ArgumentNullException.ThrowIfNull(packageRelativePath);
        ArgumentNullException.ThrowIfNull(paths);
        ArgumentNullException.ThrowIfNull(definitionReferences);

        var packages = new Dictionary<string, EmbeddedPackage>(StringComparer.OrdinalIgnoreCase);

        foreach (var (guid, projectPath) in paths)
        {
            var id = EmbeddedPackageId(projectPath);
            if (id is null) continue;

            // Ids are compared ignoring case, so "Com.A" and "com.a" count as one package and keep
            // the first id seen.
            if (!packages.TryGetValue(id, out var package))
                packages[id] = package = new EmbeddedPackage { Id = id, PackagePath = packageRelativePath };

            package.EntryCount++;
            if (projectPath.EndsWith(".cs", StringComparison.OrdinalIgnoreCase)) package.ScriptCount++;

            // A definition adds its GUID only when the caller has supplied its references. A
            // definition left out of the lookup still counts as an entry.
            if (AssemblyDefinitions.IsDefinition(projectPath) && definitionReferences.TryGetValue(guid, out var refs))
            {
                package.AssemblyGuids.Add(guid.ToLowerInvariant());
                // References keep their incoming case and are deduplicated with an exact match,
                // while definition GUIDs are lowercased.
                foreach (var reference in refs)
                    if (!package.AssemblyReferenceGuids.Contains(reference, StringComparer.Ordinal))
                        package.AssemblyReferenceGuids.Add(reference);
            }
        }

        // Sorting happens after the loop because dictionary order is not stable. This keeps the
        // output repeatable for the same input.
        foreach (var p in packages.Values)
        {
            p.AssemblyGuids = [.. p.AssemblyGuids.Order(StringComparer.Ordinal)];
            p.AssemblyReferenceGuids = [.. p.AssemblyReferenceGuids.Order(StringComparer.Ordinal)];
        }

        // The cap is applied after sorting by id, so the same first 16 packages are kept on every
        // run.
        return [.. packages.Values
            .OrderBy(r => r.Id, StringComparer.OrdinalIgnoreCase)
            .Take(MaxEmbeddedPackages)];
    }

    /// <summary>GUIDs of the assembly definitions among the paths — the keys a
    /// caller reads definitions for. Capped at <see cref="MaxDefinitionsPerPackage"/>.</summary>
    public static HashSet<string> DefinitionGuids(IReadOnlyDictionary<string, string> paths) =>
        paths.Where(kv => AssemblyDefinitions.IsDefinition(kv.Value))
            .Take(MaxDefinitionsPerPackage)
            .Select(kv => kv.Key)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Group 1 is the id: at least two characters, starting and ending with a letter or digit.
    /// Group 2 matches only when a slash follows, so "Packages/com.x.y/a.cs" is inside a package
    /// while "Packages/manifest.json" is a bare file.
    /// </summary>
    [GeneratedRegex(@"^Packages/([a-z0-9][a-z0-9._\-]*[a-z0-9])(?:(/)|$)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)]
    private static partial Regex EmbeddedRootPattern();
}
