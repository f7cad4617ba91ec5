using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// Searches by file <b>names</b> only, never by what the files contain.
/// </summary>
public static class LibrarySearch
{
    /// <summary>
    /// The file names an asset's search may match, one per line. They come from its archive, its source and
    /// every package its detection names. Each name is given with and without its extension, and each
    /// appears only once.
    /// </summary>
    public static string FileSearchTermsFor(Asset asset)
    {
        ArgumentNullException.ThrowIfNull(asset);
        var terms = new List<string>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        void Add(string? path)
        {
            if (string.IsNullOrWhiteSpace(path)) { return; }
            // Cuts at either separator whatever the platform. "Assets\Hat.unitypackage" yields
            // "Hat.unitypackage", then "Hat".
            var name = path[(path.LastIndexOfAny(['/', '\\']) + 1)..];
            foreach (var term in new[] { name, Path.GetFileNameWithoutExtension(name) })
            {
                // The seen set ignores case, so the first spelling of a name wins and later case
                // variants are dropped.
                if (!string.IsNullOrWhiteSpace(term) && seen.Add(term)) { terms.Add(term); }
            }
        }
        Add(asset.ArchivePath);
        Add(asset.SourcePath);
        if (asset.Detection is { } detection)
        {
            Add(detection.MainPrefabPackage);
            Add(detection.MainScenePackage);
            foreach (var path in detection.CandidatePrefabPackages) { Add(path); }
            foreach (var path in detection.CompanionPackages) { Add(path); }
            // Embedded Packages are added by their own file names, so filtering by one finds its asset.
            foreach (var package in detection.EmbeddedPackages) { Add(package.PackagePath); }
        }
        // Names are joined by newlines, so a filter without a newline matches inside one name and
        // not across two.
        return string.Join('\n', terms);
    }

    // Every predicate the searches apply, in one place.
    public static bool Matches(string? filter, string name, string baseTerms, string fileTerms)
        => string.IsNullOrEmpty(filter)
            || name.Contains(filter, StringComparison.OrdinalIgnoreCase)
            || baseTerms.Contains(filter, StringComparison.CurrentCultureIgnoreCase)
            || fileTerms.Contains(filter, StringComparison.OrdinalIgnoreCase);
}
